using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using DraveDor;
using CydaNex;
using CydaNex.CydaNexService;
using DraveDor.Mx5Profile;
using Mx5Cpp;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        #region Serial RFID Support

        public class SrlRfidSettingUI
        { //Serial RFID tab controls
            /// <summary>
            /// Starts with UpdateUiFlag set and no profile, so SettingsChanged does nothing until
            /// UpdateUI has run after bindProfile.
            /// </summary>
            public SrlRfidSettingUI(Button btnSaveDeviceSettings, TabPage SrlRfidTabPage, Label SrlRfidDeviceStatusLabel,
                                    Label SrlRfidChannelLabel, ComboBox SrlRfidDataFormatComboBox,
                                    NumericUpDown SrlRfidAntennaGainNumericUpDown,
                                    CheckedListBox SrlRfidAutoReadCheckedListBox, CheckBox SrlRfidSsCheckBox,
                                    ComboBox SrlRfidSsComboBox, CheckBox SrlRfidEsCheckBox,
                                    ComboBox SrlRfidEsComboBox, CheckBox SrlRfidSendCRCheckBox,
                                    ComboBox SrlRfidWiegandDataSizeComboBox, RadioButton SrlRfidDecimalRadioButton,
                                    RadioButton SrlRfidHexRadioButton, ComboBox SrlRfidPaddingTruncationComboBox,
                                    ComboBox SrlRfidAvailableCommandsComboBox,
                                    ComboBox SrlRfidAlignShiftAdjustmentComboBox, Button SrlRfidAddToListButton,
                                    Button SrlRfidClearListButton, ListBox SrlRfidInstructionListListBox)
            {
                this.btnSaveDeviceSettings = btnSaveDeviceSettings;

                //serial rfid
                this.SrlRfidTabPage = SrlRfidTabPage;
                this.SrlRfidDeviceStatusLabel = SrlRfidDeviceStatusLabel;
                this.SrlRfidChannelLabel = SrlRfidChannelLabel;
                this.SrlRfidDataFormatComboBox = SrlRfidDataFormatComboBox;
                this.SrlRfidAntennaGainNumericUpDown = SrlRfidAntennaGainNumericUpDown;
                this.SrlRfidAutoReadCheckedListBox = SrlRfidAutoReadCheckedListBox;
                this.SrlRfidSsCheckBox = SrlRfidSsCheckBox;
                this.SrlRfidSsComboBox = SrlRfidSsComboBox;
                this.SrlRfidEsCheckBox = SrlRfidEsCheckBox;
                this.SrlRfidEsComboBox = SrlRfidEsComboBox;
                this.SrlRfidSendCRCheckBox = SrlRfidSendCRCheckBox;
                this.SrlRfidWiegandDataSizeComboBox = SrlRfidWiegandDataSizeComboBox;
                this.SrlRfidDecimalRadioButton = SrlRfidDecimalRadioButton;
                this.SrlRfidHexRadioButton = SrlRfidHexRadioButton;
                this.SrlRfidPaddingTruncationComboBox = SrlRfidPaddingTruncationComboBox;
                this.SrlRfidAvailableCommandsComboBox = SrlRfidAvailableCommandsComboBox;
                this.SrlRfidAlignShiftAdjustmentComboBox = SrlRfidAlignShiftAdjustmentComboBox;
                this.SrlRfidAddToListButton = SrlRfidAddToListButton;
                this.SrlRfidClearListButton = SrlRfidClearListButton;
                this.SrlRfidInstructionListListBox = SrlRfidInstructionListListBox;

                UpdateUiFlag = true;
                instructionList = new List<byte>();
                profile = null;
            }


            private Button btnSaveDeviceSettings = null;

            //serial rfid
            private TabPage SrlRfidTabPage = null;
            private Label SrlRfidDeviceStatusLabel = null;
            private Label SrlRfidChannelLabel = null;
            private ComboBox SrlRfidDataFormatComboBox = null;
            private NumericUpDown SrlRfidAntennaGainNumericUpDown = null;
            private CheckedListBox SrlRfidAutoReadCheckedListBox = null;
            private CheckBox SrlRfidSsCheckBox = null;
            private ComboBox SrlRfidSsComboBox = null;
            private CheckBox SrlRfidEsCheckBox = null;
            private ComboBox SrlRfidEsComboBox = null;
            private CheckBox SrlRfidSendCRCheckBox = null;
            private ComboBox SrlRfidWiegandDataSizeComboBox = null;
            private RadioButton SrlRfidDecimalRadioButton = null;
            private RadioButton SrlRfidHexRadioButton = null;
            private ComboBox SrlRfidPaddingTruncationComboBox = null;
            private ComboBox SrlRfidAvailableCommandsComboBox = null;
            private ComboBox SrlRfidAlignShiftAdjustmentComboBox = null;
            private Button SrlRfidAddToListButton = null;
            private Button SrlRfidClearListButton = null;
            private ListBox SrlRfidInstructionListListBox = null;


            byte[] b1;
            byte[] commands1;
            byte[] commands2;
            byte[] b2;
            byte[] currentSettings;
            int cmdAmount;
            List<byte> instructionList;
            /// <summary>
            /// Four entries, matching the four auto-read flags at b1[0..3].
            /// </summary>
            string[] cardTypes = new string[] { "ISO 14443A", "ISO 14443B", "ISO 15693", "ISO 18092" };
            string[] paddingDec = new string[] { "Auto", "10 Digit Zero Padding", "13 Digit Zero Padding", "17 Digit Zero Padding" };
            string[] paddingHex = new string[] { "Auto", "8 Hex Zero Padding", "14 Hex Zero Padding", "16 Hex Zero Padding" };
            /// <summary>
            /// The order gives command codes 1 to 6; only codes 3 to 6 use a shift amount.
            /// </summary>
            string[] availCmds = new string[] { "Reverse By Byte", "Reverse By Bit", "Left Shift Bit", "Right Shift Bit", "Left Shift Byte", "Right Shift Byte" };

            public ModuleSettingUI Host = null;
            private bool UpdateUiFlag;
            private CydaNexClient CliClient;
            private Mx5SRLProfile profile = null;

            public void UpdateClient(CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
            }
            /// <summary>
            /// Must run before UpdateUI, which reads b1, b2 and the command arrays. The first four
            /// RFID_SETTINGS arrays are joined in the same order as UpdateSettings uses, so
            /// SettingsChanged can compare them byte by byte.
            /// </summary>
            public void bindProfile(Mx5SRLProfile profile)
            {
                this.profile = profile;
                b1 = profile.RFID_SETTINGS.ElementAt(0);
                commands1 = profile.RFID_SETTINGS.ElementAt(1);
                commands2 = profile.RFID_SETTINGS.ElementAt(2);
                b2 = profile.RFID_SETTINGS.ElementAt(3);
                currentSettings = new byte[b1.Length + commands1.Length + commands2.Length + b2.Length];
                Buffer.BlockCopy(b1, 0, currentSettings, 0, b1.Length);
                Buffer.BlockCopy(commands1, 0, currentSettings, b1.Length, commands1.Length);
                Buffer.BlockCopy(commands2, 0, currentSettings, b1.Length + commands1.Length, commands2.Length);
                Buffer.BlockCopy(b2, 0, currentSettings, b1.Length + commands1.Length + commands2.Length, b2.Length);
            }

            public bool isTabSelected()
            {
                if (Host.getDeviceTabControl().SelectedTab == this.SrlRfidTabPage)
                    return true;
                return false;
            }

            public void BlinkLED()
            {
                if (profile != null)
                    profile.SRLMASTER.UtilityLed(true);
            }

            /// <summary>
            /// Update the Serial RFID config UI
            /// </summary>
            public void UpdateUI()
            {
                // Raised while the controls are filled, so change events fired by the code itself
                // do not count as user edits.
                UpdateUiFlag = true;
                SrlRfidDataFormatComboBox.Items.Clear();
                SrlRfidDataFormatComboBox.Items.Add("4/7 Byte UID");
                SrlRfidDataFormatComboBox.SelectedIndex = 0;

                SrlRfidSsCheckBox.Checked = Convert.ToBoolean(b2[0]);
                SrlRfidEsCheckBox.Checked = Convert.ToBoolean(b2[2]);
                SrlRfidAntennaGainNumericUpDown.Value = Convert.ToInt32(b1[4]); ;
                SrlRfidAutoReadCheckedListBox.Items.Clear();
                SrlRfidSsComboBox.Items.Clear();
                SrlRfidEsComboBox.Items.Clear();
                // Lists all 256 byte values so any stored sentinel byte can be selected.
                for (int i = 0; i < 256; i++)
                {
                    string byteString = DraveDorApi.Hex2String((byte)i);
                    SrlRfidSsComboBox.Items.Add(byteString);
                    SrlRfidEsComboBox.Items.Add(byteString);
                }
                SrlRfidSendCRCheckBox.Checked = Convert.ToBoolean(b2[4]);
                SrlRfidAvailableCommandsComboBox.Items.Clear();
                SrlRfidAlignShiftAdjustmentComboBox.Items.Clear();
                // Shift amounts 1 to 7; the index plus one is the amount stored in the
                // instruction.
                for (int i = 0; i < 7; i++)
                {
                    SrlRfidAlignShiftAdjustmentComboBox.Items.Add((i + 1).ToString());
                }
                foreach (string cmd in availCmds)
                {
                    SrlRfidAvailableCommandsComboBox.Items.Add(cmd);
                }
                SrlRfidAlignShiftAdjustmentComboBox.Enabled = false;
                
                clearInstructionList();
                // The stored command count carries on, so later additions are counted on top of
                // it.
                cmdAmount = b1[7];
                // b1[6] is the decimal padding choice and b1[5] the hex one; a nonzero value
                // selects that radix, and the value minus one is the padding index.
                SrlRfidDecimalRadioButton.Checked = Convert.ToBoolean(b1[6]);
                SrlRfidHexRadioButton.Checked = Convert.ToBoolean(b1[5]);

                // Must follow the radio buttons, because it picks which padding list to load.
                InitPadding();
                if (SrlRfidDecimalRadioButton.Checked)
                {
                    // A stored value of 1..4 maps to index 0..3; a value outside that range makes
                    // SelectedIndex throw.
                    SrlRfidPaddingTruncationComboBox.SelectedIndex = b1[6]-1;
                }
                else if (SrlRfidHexRadioButton.Checked)
                {
                    SrlRfidPaddingTruncationComboBox.SelectedIndex = b1[5]-1;
                }

                UpdateInstructionList();

                SrlRfidSsComboBox.SelectedItem = DraveDorApi.Hex2String(b2[1]);
                SrlRfidEsComboBox.SelectedItem = DraveDorApi.Hex2String(b2[3]);

                foreach (string cardType in cardTypes)
                {
                    SrlRfidAutoReadCheckedListBox.Items.Add(cardType);
                }
                for (int i = 0; i < 4; i++)
                {
                    // Each stored byte is cast to CheckState, so 0 is unchecked, 1 checked and 2
                    // indeterminate.
                    SrlRfidAutoReadCheckedListBox.SetItemCheckState(i, (CheckState)Convert.ToInt32(b1[i]));
                }
                SrlRfidWiegandDataSizeComboBox.Enabled = false;

                UpdateDeviceStatus();
                // Cleared last so that only later user changes rebuild the settings.
                UpdateUiFlag = false;
            }

            /// <summary>
            /// Update serial RFID device Status label
            /// </summary>
            public void UpdateDeviceStatus()
            {
                // Index 3 of DEVICE_STATUS and CHANNEL_OUTPUTS is the RFID part.
                if (profile.DEVICE_STATUS[3] > 0)
                {
                    SrlRfidDeviceStatusLabel.Text = "Enabled";
                    SrlRfidDeviceStatusLabel.ForeColor = System.Drawing.Color.Green;
                }
                else
                {
                    SrlRfidDeviceStatusLabel.Text = "Disabled";
                    SrlRfidDeviceStatusLabel.ForeColor = System.Drawing.Color.Red;
                }
                string channel = "";
                if (profile.CHANNEL_PID == "9117")
                {
                    string portname = CliClient.GetComPortName(0);
                    if (portname != string.Empty && portname.Contains("COM"))
                    {
                        int start = portname.IndexOf("(") + 1;
                        int end = portname.IndexOf(")");
                        string port = end > start ? portname.Substring(start, end - start) : portname;
                        channel = "(" + port + ")";
                    }
                }
                switch (profile.CHANNEL_OUTPUTS[3])
                {
                    case 0: SrlRfidChannelLabel.Text = "VRS1 " + channel; break;
                    case 1: SrlRfidChannelLabel.Text = "BT_COM"; break;
                    case 2: SrlRfidChannelLabel.Text = "BT_KB"; break;
                    default: SrlRfidChannelLabel.Text = " "; break;
                }
            }

            /// <summary>
            /// Initializes padding
            /// </summary>
            public void InitPadding()
            {
                SrlRfidPaddingTruncationComboBox.Items.Clear();
                if (SrlRfidDecimalRadioButton.Checked)
                { 
                    foreach(string dec in paddingDec)
                    {
                        SrlRfidPaddingTruncationComboBox.Items.Add(dec);
                    }
                }
                else if (SrlRfidHexRadioButton.Checked)
                {
                    foreach (string hex in paddingHex)
                    {
                        SrlRfidPaddingTruncationComboBox.Items.Add(hex);
                    }
                }
            }

            /// <summary>
            /// Updates padding
            /// </summary>
            public void UpdatePadding()
            {
                // Keeps the chosen index across the radix switch, so "10 Digit Zero Padding"
                // becomes "8 Hex Zero Padding".
                int padIndex = SrlRfidPaddingTruncationComboBox.SelectedIndex;
                InitPadding();
                SrlRfidPaddingTruncationComboBox.SelectedIndex = padIndex;
            }

            /// <summary>
            /// updates the sentinel controls as enabled/disabled
            /// </summary>
            public void UpdateSentinels()
            {
                SrlRfidSsComboBox.Enabled = SrlRfidSsCheckBox.Checked;
                SrlRfidEsComboBox.Enabled = SrlRfidEsCheckBox.Checked;
            }

            /// <summary>
            /// Updates the Adjust Output controls as enabled/disabled
            /// </summary>
            public void UpdateOutputManip()
            {
                // Only shift commands, index 2 and up, take an amount; the two reverse commands do
                // not.
                SrlRfidAlignShiftAdjustmentComboBox.Enabled = SrlRfidAvailableCommandsComboBox.SelectedIndex > 1;
                if (SrlRfidAlignShiftAdjustmentComboBox.Enabled)
                    SrlRfidAlignShiftAdjustmentComboBox.SelectedIndex = 0;
                else
                    SrlRfidAlignShiftAdjustmentComboBox.SelectedIndex = -1;
            }

            /// <summary>
            /// Updates on clicking the Add To List Button, and adds instruction to list.
            /// </summary>
            public void Update_SrlRfidAddToListButton_Clicked()
            {
                if (SrlRfidAvailableCommandsComboBox.SelectedIndex == -1) return;
                // Codes are 1-based. When no amount is selected, adjust becomes 0.
                int cmd = SrlRfidAvailableCommandsComboBox.SelectedIndex +1;
                int adjust = SrlRfidAlignShiftAdjustmentComboBox.SelectedIndex +1;
                cmdAmount++;
                addInstruction(cmd,adjust);
                SrlRfidAvailableCommandsComboBox.SelectedIndex = -1;
                SrlRfidAlignShiftAdjustmentComboBox.SelectedIndex = -1;
                // Sixteen instructions fill both 8-byte command arrays.
                if (cmdAmount >= 16)
                {
                    SrlRfidAddToListButton.Enabled = false;
                }
            }

            /// <summary>
            /// Clears instructionList. List of Instructions to be sent to device.
            /// </summary>
            public void clearInstructionList()
            {
                cmdAmount = 0;
                instructionList.Clear();
                SrlRfidAddToListButton.Enabled = true;
                SrlRfidInstructionListListBox.Items.Clear();

            }

            /// <summary>
            /// Add an instruction to the list.
            /// </summary>
            /// <param name="cmd">Command to add</param>
            /// <param name="adjust">Byte or Bit Resolution</param>
            private void addInstruction(int cmd, int adjust)
            {
                string instruction = null;
                // Command in the high nibble and amount in the low nibble: Left Shift 3 Bits is (3
                // << 4) | 3 = 0x33.
                byte configureByte = (byte)((cmd << 4) | adjust);
                instructionList.Add(configureByte);
                switch (cmd)
                {
                    case 1: instruction = "Reverse By Byte"; break;
                    case 2: instruction = "Reverse By Bit"; break;
                    case 3: instruction = "Left Shift " + adjust.ToString() + " Bit(s)"; break;
                    case 4: instruction = "Right Shift " + adjust.ToString() + " Bit(s)"; break;
                    case 5: instruction = "Left Shift " + adjust.ToString() + " Byte(s)"; break;
                    case 6: instruction = "Right Shift " + adjust.ToString() + " Byte(s)"; break;
                    // Unknown codes are still stored in instructionList but are not listed.
                    default: return;
                }
                SrlRfidInstructionListListBox.Items.Add(instruction);
            }

            /// <summary>
            /// Updates the instruction list with commands depending on the amount of commands currently sent to device basket 1 and 2;
            /// </summary>
            private void UpdateInstructionList()
            {
                // Reads the first b1[7] bytes of the two arrays, the commands the unit holds.
                if (b1[7] > 0)
                {
                    for (int i = 0; i < commands1.Length && i < b1[7]; i++)
                    {
                        int cmd = profile.getCmd(commands1[i]);
                        int adjust = profile.getCmdAdjust(commands1[i]);
                        addInstruction(cmd, adjust);
                    }
                    for (int i = 0; i < commands2.Length && i + commands1.Length < b1[7]; i++)
                    {
                        int cmd = profile.getCmd(commands2[i]);
                        int adjust = profile.getCmdAdjust(commands2[i]);
                        addInstruction(cmd, adjust);
                    }
                }
            }

            /// <summary>
            /// Enable save settings button if settings are different
            /// </summary>
            /// 
            public void SettingsChanged()
            {
                byte[] setting = UpdateSettings();
                if (setting == null) return;
                // The profile arrays may differ from the 32 bytes built here; when the lengths
                // differ the save button is left unchanged.
                if (currentSettings.Length != setting.Length) return;
                if (!currentSettings.SequenceEqual(setting)) btnSaveDeviceSettings.Enabled = true;
                else btnSaveDeviceSettings.Enabled = false;
            }

            /// <summary>
            /// Updates settings, returns settings as byte[] in order of {Settings1, Settings2, commands1, commands2}.
            /// </summary>
            /// <returns>byte[] representing settings.</returns>
            public byte[] UpdateSettings()
            {
                if (UpdateUiFlag == false)
                {
                    #region Profile Settings

                    // These locals hide the fields of the same name; only b2[5] below is read from
                    // the bound profile.
                    byte[] b1 = new byte[8];
                    byte[] commands1 = new byte[8];
                    byte[] commands2 = new byte[8];
                    byte[] b2 = new byte[8];
                    //goutput config

                    for (int i = 0; i < this.SrlRfidAutoReadCheckedListBox.Items.Count; i++)
                    {
                        b1[i] = Convert.ToByte(this.SrlRfidAutoReadCheckedListBox.GetItemChecked(i));
                    }
                    b1[4] = Convert.ToByte(SrlRfidAntennaGainNumericUpDown.Value);
                    if (this.SrlRfidHexRadioButton.Checked){
                        // The byte for the radix not chosen is written as 0.
                        b1[5] = Convert.ToByte(SrlRfidPaddingTruncationComboBox.SelectedIndex + 1);
                        b1[6] = Convert.ToByte(!this.SrlRfidHexRadioButton.Checked);
                    }
                    else if (this.SrlRfidDecimalRadioButton.Checked){
                        b1[6] = Convert.ToByte(SrlRfidPaddingTruncationComboBox.SelectedIndex + 1);
                        b1[5] = Convert.ToByte(!this.SrlRfidDecimalRadioButton.Checked);
                    }
                    b1[7] = Convert.ToByte(cmdAmount);

                    //goutput array 
                    for (int i = 0; i < instructionList.Count; i++)
                    {
                        // Instructions 0..7 go to commands1 and 8..15 to commands2; a 17th
                        // instruction would throw.
                        if (i > 7) { commands2[i - 8] = instructionList.ElementAt(i);}
                        else { commands1[i] = instructionList.ElementAt(i); }
                    }

                    //rfid config
                    b2[0] = Convert.ToByte(this.SrlRfidSsCheckBox.Checked);
					b2[1] = DraveDorApi.String2Hex((string)SrlRfidSsComboBox.SelectedItem);
                    b2[2] = Convert.ToByte(this.SrlRfidEsCheckBox.Checked);
					b2[3] = DraveDorApi.String2Hex((string)SrlRfidEsComboBox.SelectedItem);
                    b2[4] = Convert.ToByte(this.SrlRfidSendCRCheckBox.Checked);
                    // Not shown in the UI, so it is copied from the device to keep the comparison
                    // equal.
                    b2[5] = this.b2[5];

                    // 32 bytes in the order b1, commands1, commands2, b2, matching currentSettings
                    // from bindProfile.
                    byte[] setting = new byte[b1.Length + commands1.Length + commands2.Length + b2.Length];
                    Buffer.BlockCopy(b1, 0, setting, 0, b1.Length);
                    Buffer.BlockCopy(commands1, 0, setting, b1.Length, commands1.Length);
                    Buffer.BlockCopy(commands2, 0, setting, b1.Length + commands1.Length, commands2.Length);
                    Buffer.BlockCopy(b2, 0, setting, b1.Length + commands1.Length + commands2.Length, b2.Length);
                    #endregion
                    return setting;
                }
                else // not really settings
                {
                    return null;
                }
            }
        }

        #endregion
    }
}
