/*
 * Mirrors the EM settings objects into the EM tab controls and copies edits back. Each UpdateUI
 * overload stores one settings object and fills its controls with UpdateUiFlag raised, so change
 * events fired by that filling are ignored by UpdateSetting. UpdateSetting reads the controls back
 * into EmDump, EmDataPadding and EmOps, calls Refresh on them and then the host's
 * UpdateSaveButton; it needs EmDump and EmOps to have been supplied first. The custom padding list
 * is usable only once EmDataPadding is set and the main padding choice is index 0, so supplying
 * EmDataPadding before EmDump lets the list enable on load.
 */
using DraveDor;
using Mx5Manager.Mx5Settings;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        public class EmSettingUI
        {
            TabPage EmTabPage;

            GroupBox EmChannelGroupBox;
            Label EmChannelLabel;

            GroupBox EmDeviceStatusGroupBox;
            Label EmDeviceStatusLabel;

            GroupBox EmUidSettingsGroupBox;

            GroupBox EmOutputManipulationGroupBox;
            ListBox EmInstructionListListBox;
            Button EmClearListButton;
            Button EmAddToListButton;
            ComboBox EmAlignShiftAdjustmentComboBox;
            ComboBox EmAvailableCommandsComboBox;

            GroupBox EmOutputOptionsGroupBox;
            RadioButton EmHexRadioButton;
            RadioButton EmDecimalRadioButton;
            ComboBox EmPaddingTruncationComboBox;
            ComboBox EmCustomPaddingTruncationComboBox;
            CheckBox EmSendCRCheckBox;
            ComboBox EmEsComboBox;
            CheckBox EmEsCheckBox;
            ComboBox EmSsComboBox;
            CheckBox EmSsCheckBox;


            /// <summary>
            /// Notified after each UpdateSetting so the save button can reflect the change.
            /// </summary>
            public GarneRixForm.ModuleSettingUI Host;
            /// <summary>
            /// Its APPSETTINGS and GetComPortName feed the channel label in UpdateUI(Fns, Cns).
            /// </summary>
            private CydaNex.CydaNexService.CydaNexClient CliClient;

            /// <summary>
            /// Raised during each UpdateUI overload; while set, UpdateSetting returns without
            /// writing anything.
            /// </summary>
            bool UpdateUiFlag;

            /// <summary>
            /// Stored only; no control is filled from it in this class.
            /// </summary>
            Mx5SettingEmDataFormat EmDataFormat;
            /// <summary>
            /// May stay null; while it is, the custom padding list stays disabled and holds only
            /// "Auto".
            /// </summary>
            Mx5SettingEmDataPadding EmDataPadding;
            Mx5SettingEmDump EmDump;
            Mx5SettingEmOps EmOps;

            public EmSettingUI(TabPage EmTabPage,
                               GroupBox EmChannelGroupBox, Label EmChannelLabel,
                               GroupBox EmDeviceStatusGroupBox, Label EmDeviceStatusLabel,
                               GroupBox EmUidSettingsGroupBox,
                               GroupBox EmOutputManipulationGroupBox, ListBox EmInstructionListListBox, Button EmClearListButton, Button EmAddToListButton, ComboBox EmAlignShiftAdjustmentComboBox, ComboBox EmAvailableCommandsComboBox,
                               GroupBox EmOutputOptionsGroupBox,
                               RadioButton EmHexRadioButton, RadioButton EmDecimalRadioButton, ComboBox EmPaddingTruncationComboBox, ComboBox EmCustomPaddingTruncationComboBox, CheckBox EmSendCRCheckBox, ComboBox EmEsComboBox, CheckBox EmEsCheckBox, ComboBox EmSsComboBox, CheckBox EmSsCheckBox)
            {
                this.EmTabPage = EmTabPage;
                this.EmChannelGroupBox = EmChannelGroupBox;
                this.EmChannelLabel = EmChannelLabel;
                this.EmDeviceStatusGroupBox = EmDeviceStatusGroupBox;
                this.EmDeviceStatusLabel = EmDeviceStatusLabel;
                this.EmUidSettingsGroupBox = EmUidSettingsGroupBox;
                this.EmOutputManipulationGroupBox = EmOutputManipulationGroupBox;
                this.EmInstructionListListBox = EmInstructionListListBox;
                this.EmClearListButton = EmClearListButton;
                this.EmAddToListButton = EmAddToListButton;
                this.EmAlignShiftAdjustmentComboBox = EmAlignShiftAdjustmentComboBox;
                this.EmAvailableCommandsComboBox = EmAvailableCommandsComboBox;
                this.EmOutputOptionsGroupBox = EmOutputOptionsGroupBox;
                this.EmHexRadioButton = EmHexRadioButton;
                this.EmDecimalRadioButton = EmDecimalRadioButton;
                this.EmPaddingTruncationComboBox = EmPaddingTruncationComboBox;
                this.EmCustomPaddingTruncationComboBox = EmCustomPaddingTruncationComboBox;
                // Starts disabled; it is enabled later only when padding data exists and the main
                // padding choice is index 0.
                this.EmCustomPaddingTruncationComboBox.Enabled = false;
                this.EmSendCRCheckBox = EmSendCRCheckBox;
                this.EmEsComboBox = EmEsComboBox;
                this.EmEsCheckBox = EmEsCheckBox;
                this.EmSsComboBox = EmSsComboBox;
                this.EmSsCheckBox = EmSsCheckBox;
            }

            public void UpdateClient(CydaNex.CydaNexService.CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
            }

            public void UpdateUI()
            {
            }

            public void UpdateUI(Mx5SettingEmDataFormat EmDataFormat)
            {
                UpdateUiFlag = true;

                this.EmDataFormat = EmDataFormat;
                
                UpdateUiFlag = false;
            }
            public void UpdateUI(Mx5SettingEmDataPadding EmDataPadding)
            {
                UpdateUiFlag = true;

                this.EmDataPadding = EmDataPadding;

                UpdateUiFlag = false;
            }

            /// <summary>
            /// Appends items without clearing; UpdateCustomPaddingComboBox clears the list and adds
            /// "Auto" first, so item index equals padding length (index 5 is "5 Hex Zero Padding").
            /// </summary>
            private void generateCustomPaddingList()
            {
                #region modify the dropdown list
                if (this.EmHexRadioButton.Checked)
                {
                    // Hex
                    for (int paddingLength = 1; paddingLength <= 16 && paddingLength <= this.EmDataPadding.HEX_OPTION_LIMIT; paddingLength++)
                        this.EmCustomPaddingTruncationComboBox.Items.Add(paddingLength + " Hex Zero Padding");
                    // Hex: up to 16 plain padding lengths, then custom entries numbered from 1.
                    // With HEX_OPTION_LIMIT 20 this gives 16 padding items and "Custom Hex option
                    // 1" to 4, because this loop runs up to and including the limit.
                    for (int paddingLength = 17; paddingLength <= this.EmDataPadding.HEX_OPTION_LIMIT; paddingLength++)
                        this.EmCustomPaddingTruncationComboBox.Items.Add("Custom Hex option " + (paddingLength - 16));
                } else
                {
                    // Dec
                    for (int paddingLength = 1; paddingLength <= 17 && paddingLength <= this.EmDataPadding.DEC_OPTION_LIMIT; paddingLength++)
                        this.EmCustomPaddingTruncationComboBox.Items.Add(paddingLength + " Digit Zero Padding");
                    // Decimal uses the same scheme with 17 plain lengths: DEC_OPTION_LIMIT 19
                    // gives 17 digit items and then "Custom Dec option 1" and "Custom Dec option
                    // 2".
                    for (int paddingLength = 18; paddingLength <= this.EmDataPadding.DEC_OPTION_LIMIT; paddingLength++)
                        this.EmCustomPaddingTruncationComboBox.Items.Add("Custom Dec option " + (paddingLength - 17));
                }
                #endregion
            }
            public void UpdateUI(Mx5SettingEmDump EmDump)
            {
                UpdateUiFlag = true;

                this.EmDump = EmDump;

                // EMS113
                this.EmSsComboBox.Items.Clear();
                // All 256 byte values are listed so any stored start character has a matching
                // entry to select.
                for (int i = 0; i < 256; i++)
                {
                    string strHexSetting = DraveDor.DraveDorApi.Hex2String((byte)i);
                    this.EmSsComboBox.Items.Add(strHexSetting);
                }
                this.EmSsCheckBox.Checked = this.EmDump.SS_ENABLED;
                this.EmSsComboBox.Enabled = this.EmSsCheckBox.Checked;
                // The stored character is cast to a byte and turned into the same text as the list
                // entries so SelectedItem can match it.
                this.EmSsComboBox.SelectedItem = DraveDor.DraveDorApi.Hex2String((byte)this.EmDump.SS);

                // EMS114
                this.EmEsComboBox.Items.Clear();
                for (int i = 0; i < 256; i++)
                {
                    string strHexSetting = DraveDor.DraveDorApi.Hex2String((byte)i);
                    this.EmEsComboBox.Items.Add(strHexSetting);
                }
                this.EmEsCheckBox.Checked = this.EmDump.ES_ENABLED;
                this.EmEsComboBox.Enabled = this.EmEsCheckBox.Checked;
                this.EmEsComboBox.SelectedItem = DraveDor.DraveDorApi.Hex2String((byte)this.EmDump.ES);

                // EMS115
                this.EmSendCRCheckBox.Checked = this.EmDump.CR_ENABLED;

                // EMS116
                this.EmHexRadioButton.Checked = this.EmDump.HEX;
                // Exactly one radio button ends up checked, mirroring HEX.
                this.EmDecimalRadioButton.Checked = !this.EmHexRadioButton.Checked;

                // EMS117
                this.EmPaddingTruncationComboBox.Items.Clear();
                // The list is rebuilt in the current radix; both lists have four entries with
                // "Selectable/Custom Padding" at index 0.
                if (this.EmDump.HEX)
                {
                    this.EmPaddingTruncationComboBox.Items.Add("Selectable/Custom Padding");
                    this.EmPaddingTruncationComboBox.Items.Add("8 Hex Zero Padding");
                    this.EmPaddingTruncationComboBox.Items.Add("14 Hex Zero Padding");
                    this.EmPaddingTruncationComboBox.Items.Add("16 Hex Zero Padding");
                }
                else
                {
                    this.EmPaddingTruncationComboBox.Items.Add("Selectable/Custom Padding");
                    this.EmPaddingTruncationComboBox.Items.Add("10 Digit Zero Padding");
                    this.EmPaddingTruncationComboBox.Items.Add("13 Digit Zero Padding");
                    this.EmPaddingTruncationComboBox.Items.Add("17 Digit Zero Padding");
                }
                // PADDING must be 0 to 3, the indexes of the four entries just added.
                this.EmPaddingTruncationComboBox.SelectedIndex = this.EmDump.PADDING;
                if (this.EmDump.PADDING == 0 && this.EmDataPadding != null)
                    this.EmCustomPaddingTruncationComboBox.Enabled = true;                
                else
                    this.EmCustomPaddingTruncationComboBox.Enabled = false;

                // Rebuilds the custom list after the main index is set, since that index decides
                // whether the list is filled.
                UpdateCustomPaddingComboBox();

                UpdateUiFlag = false;
            }
            public void UpdateUI(Mx5SettingEmOps EmOps)
            {
                UpdateUiFlag = true;

                this.EmOps = EmOps;

                // EMS118
                this.EmInstructionListListBox.Items.Clear();
                // One list item per stored byte; UpdateSetting turns the items back into bytes
                // with GetByte in the same order.
                for (int i = 0; i < EmOps.BYTES.Length; i++)
                {
                    Mx5SettingEmOp EmOp = new Mx5SettingEmOp(EmOps.BYTES[i]);
                    this.EmInstructionListListBox.Items.Add(EmOp);
                }

                UpdateUiFlag = false;
            }

            public void UpdateUI(Mx5SettingFn Fns, Mx5SettingCn Cns)
            {
                UpdateUiFlag = true;

                // With either table missing, or no EMUID function, both labels are blanked.
                if (Fns == null || Cns == null)
                {
                    this.EmDeviceStatusLabel.Text = "";
                    this.EmChannelLabel.Text = "";
                }
                else
                {
                    Mx5Fn emFn = Fns.GetFn((byte)Mx5Fn.EMUID);
                    if (emFn == null)
                    {
                        this.EmDeviceStatusLabel.Text = "";
                        this.EmChannelLabel.Text = "";
                    }
                    else
                    {
                        if (emFn.ENABLE)
                        {
                            this.EmDeviceStatusLabel.Text = "Enabled";
                            this.EmDeviceStatusLabel.ForeColor = Color.Green;
                        } else
                        {
                            this.EmDeviceStatusLabel.Text = "Disabled";
                            this.EmDeviceStatusLabel.ForeColor = Color.Red;
                        }
                        Mx5Cn emCn = Cns.GetCn((byte)Mx5Fn.EMUID);
                        // The channel label starts as the interface name built from the channel's
                        // port and control values.
                        Mx5If emIf = new Mx5If(emCn.PORT, emCn.CTRL, ""); // ifName not needed. only GetName() for IF-Files
                        this.EmChannelLabel.Text = emIf.NAME;

                        Mx5SettingVidPid vidPid = (Mx5SettingVidPid)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID, Mx5SettingVidPid.SETTING_NO));
                        if (vidPid != null)
                        {
                            // A COM suffix is looked for only on these three port types, and only
                            // when the VID/PID setting exists.
                            if ((emIf.PORT == (byte)Mx5PortType.K9JHID) || (emIf.PORT == (byte)Mx5PortType.K9JBLK) || (emIf.PORT == (byte)Mx5PortType.MSDRV))
                            {                                
                                // Interface index is 0 when an app-id setting exists, its UID has
                                // M of 3 or more and the port is K9JHID; otherwise it is looked up
                                // by the low 16 bits of VIDPID as four hex digits, e.g. 0x12345678
                                // becomes "5678".
                                byte emIdx = ((Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingAppId.SETTING_ID, Mx5SettingAppId.SETTING_NO)) is Mx5SettingAppId emAppId && new Mx5UID(emAppId.APPID).M >= 3 && (emIf.PORT == (byte)Mx5PortType.K9JHID)) ? (byte)0 : XmlConfig.GetInterfaceNumber(((uint)vidPid.VIDPID & (uint)0xFFFF).ToString("X4"), emIf.NAME));
                                string emComName = CliClient.GetComPortName(emIdx);
                                if (!string.IsNullOrEmpty(emComName))
                                {
                                    // Starts two characters before "COM": "USB Serial (COM5)"
                                    // gives " (COM5)"; a missing "COM", or one in the first two
                                    // characters, gives a negative index and nothing is appended.
                                    int emComIdx = emComName.IndexOf("COM") - 2;
                                    if (emComIdx >= 0) this.EmChannelLabel.Text += emComName.Substring(emComIdx);
                                }
                            }
                        }
                    }
                }

                UpdateUiFlag = false;
            }

            /// <summary>
            /// Relabels the four entries in place instead of clearing them, so the selected index
            /// survives a radix switch; it assumes the four entries from UpdateUI(EmDump) are
            /// present.
            /// </summary>
            public void UpdatePaddingComboBox(bool hex)
            {
                // Modify the dropdown menu
                if (this.EmPaddingTruncationComboBox.Items.Count > 0)
                {
                    if (hex)
                    {
                        // Change padding option to Hex
                        EmPaddingTruncationComboBox.Items[0] = "Selectable/Custom Padding";
                        EmPaddingTruncationComboBox.Items[1] = "8 Hex Zero Padding";
                        EmPaddingTruncationComboBox.Items[2] = "14 Hex Zero Padding";
                        EmPaddingTruncationComboBox.Items[3] = "16 Hex Zero Padding";
                    }
                    else
                    {
                        // Change padding option to Dec
                        EmPaddingTruncationComboBox.Items[0] = "Selectable/Custom Padding"; ;
                        EmPaddingTruncationComboBox.Items[1] = "10 Digit Zero Padding";
                        EmPaddingTruncationComboBox.Items[2] = "13 Digit Zero Padding";
                        EmPaddingTruncationComboBox.Items[3] = "17 Digit Zero Padding";
                    }
                    UpdateCustomPaddingComboBox();
                }
            }

            /// <summary>
            /// Always starts with "Auto" at index 0 so padding-option numbers line up with list
            /// indexes.
            /// </summary>
            public void UpdateCustomPaddingComboBox()
            {
                this.EmCustomPaddingTruncationComboBox.Items.Clear();
                this.EmCustomPaddingTruncationComboBox.Items.Add("Auto");

                if (this.EmDataPadding != null && this.EmPaddingTruncationComboBox.SelectedIndex == 0)
                {
                    this.EmCustomPaddingTruncationComboBox.Enabled = true;

                    generateCustomPaddingList();

                    if(this.EmHexRadioButton.Checked)
                    {
                        // A stored option past the end of the list falls back to "Auto": with
                        // HEX_OPTION_LIMIT 8 there are 9 items, so option 12 selects index 0.
                        if (this.EmDataPadding.HEX_PADDING_OPTION >= this.EmCustomPaddingTruncationComboBox.Items.Count)
                            this.EmCustomPaddingTruncationComboBox.SelectedIndex = 0;
                        else
                            this.EmCustomPaddingTruncationComboBox.SelectedIndex = this.EmDataPadding.HEX_PADDING_OPTION;
                    } else
                    {
                        if (this.EmDataPadding.DEC_PADDING_OPTION >= this.EmCustomPaddingTruncationComboBox.Items.Count)
                            this.EmCustomPaddingTruncationComboBox.SelectedIndex = 0;
                        else
                            this.EmCustomPaddingTruncationComboBox.SelectedIndex = this.EmDataPadding.DEC_PADDING_OPTION;
                    }
                }
                else
                {
                    // Without padding data or with a fixed padding choice, the list holds only
                    // "Auto" and stays disabled.
                    this.EmCustomPaddingTruncationComboBox.Enabled = false;
                    this.EmCustomPaddingTruncationComboBox.SelectedIndex = 0;
                }
            }

            public void UpdateSetting_AddToListButton_Clicked()
            {
                // Nothing happens until a command is picked.
                if (this.EmAvailableCommandsComboBox.SelectedIndex >= 0)
                {
                    // Add-On/Off
                    if (this.EmAvailableCommandsComboBox.SelectedIndex < 2)
                    {
                        // Indexes 0 and 1 are the on/off commands and are stored with a second
                        // value of 0.
                        Mx5SettingEmOp EmOp = new Mx5SettingEmOp(this.EmAvailableCommandsComboBox.SelectedIndex, (this.EmAvailableCommandsComboBox.SelectedIndex == 0 ? 0 : 0));

                        this.EmOps.Add(EmOp);
                        // Redraws the list from the updated EmOps, so the list always shows the
                        // stored op bytes.
                        this.UpdateUI(this.EmOps);
                    }
                    // Align-Shift
                    else
                    {
                        if (this.EmAlignShiftAdjustmentComboBox.SelectedIndex >= 0)
                        {
                            // Align-shift commands need an adjustment choice; its index is stored
                            // plus one, so the first entry stores 1.
                            Mx5SettingEmOp EmOp = new Mx5SettingEmOp(this.EmAvailableCommandsComboBox.SelectedIndex, this.EmAlignShiftAdjustmentComboBox.SelectedIndex + 1);

                            this.EmOps.Add(EmOp);
                            this.UpdateUI(this.EmOps);
                        }
                    }
                }
            }
            public void UpdateSetting_ClearListButton_Clicked()
            {
                // Empties the stored ops and redraws the now empty list.
                this.EmOps.Clear();
                this.UpdateUI(this.EmOps);
            }

            public void UpdateSetting()
            {
                if (UpdateUiFlag) return;

                // EMS113-117
                this.EmDump.SS_ENABLED = this.EmSsCheckBox.Checked;
                // The selected hex text is turned back into one byte and stored as a character,
                // the reverse of the listing in UpdateUI(EmDump).
                this.EmDump.SS = (char)DraveDor.DraveDorApi.String2Hex((string)this.EmSsComboBox.SelectedItem);
                this.EmDump.ES_ENABLED = this.EmEsCheckBox.Checked;
                this.EmDump.ES = (char)DraveDor.DraveDorApi.String2Hex((string)this.EmEsComboBox.SelectedItem);
                this.EmDump.CR_ENABLED = this.EmSendCRCheckBox.Checked;
                this.EmDump.HEX = this.EmHexRadioButton.Checked;
                this.EmDump.PADDING = (byte)this.EmPaddingTruncationComboBox.SelectedIndex;
                // EmDump is written and refreshed before the padding steps so they see the new
                // PADDING value.
                this.EmDump.Refresh();

                if (this.EmDump.PADDING == 0 && this.EmDataPadding != null)
                {
                    this.EmCustomPaddingTruncationComboBox.Enabled = true;
                    // The custom choice is read into EmDataPadding before
                    // UpdateCustomPaddingComboBox clears and refills the list; in the other order
                    // the saved option would be the rebuilt selection, not the user's.
                    UpdateCustomPaddingSetting();
                }
                else
                    this.EmCustomPaddingTruncationComboBox.Enabled = false;
                UpdateCustomPaddingComboBox();


                // EMS118
                byte[] newOps = new byte[this.EmInstructionListListBox.Items.Count];
                for (int i = 0; i < this.EmInstructionListListBox.Items.Count; i++)
                {
                    Mx5SettingEmOp EmOp = (Mx5SettingEmOp)this.EmInstructionListListBox.Items[i];
                    newOps[i] = EmOp.GetByte();
                }
                this.EmOps.BYTES = newOps;
                this.EmOps.Refresh();

                this.Host.UpdateSaveButton();
            }
            /// <summary>
            /// Writes the selected index as the padding option; index 0 is "Auto".
            /// </summary>
            public void UpdateCustomPaddingSetting()
            {
                if (this.EmDataPadding != null)
                {
                    byte dataPaddingOption = (byte)this.EmCustomPaddingTruncationComboBox.SelectedIndex;

                    // Only the field for the current radix changes, so the other radix keeps its
                    // stored option.
                    if (this.EmHexRadioButton.Checked)
                        this.EmDataPadding.HEX_PADDING_OPTION = dataPaddingOption;
                    else
                        this.EmDataPadding.DEC_PADDING_OPTION = dataPaddingOption;

                    this.EmDataPadding.Refresh();
                }
            }            

            public bool isEnabled()
            {
                // True only when the status label reads exactly "Enabled", the text UpdateUI(Fns,
                // Cns) sets when the EMUID function is enabled.
                if (EmDeviceStatusLabel.Text.Equals("Enabled")) return true;
                return false;
            }
        }
    }
}
