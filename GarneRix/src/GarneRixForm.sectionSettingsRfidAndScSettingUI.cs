/*
 * Connects RFID and Sc tab controls to Mx5 setting objects for a ModuleSettingUI host, and sets up
 * part of the serial test tab. RfidSettingUI and ScSettingUI keep references to controls that are
 * passed in. Their UpdateUI overloads copy a setting object into those controls while UpdateUiFlag
 * is raised. RfidSettingUI.UpdateSetting copies control state back into the same objects, calls
 * Refresh on each and then asks Host to update its save button. UpdateSetting uses RfidCali,
 * RfidDump and RfidOps without null checks, so those three must be loaded and Host assigned before
 * any edit reaches it, and RfidDataPadding should be loaded before RfidDump. SrlTestSettingUI
 * wires two background workers to shared handlers and resets its controls in ClearUI.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using Renci.SshNet;
using Renci.SshNet.Common;
using DraveDor.Mx5Protocol;
using DraveDor.Mx5Profile;

using System.Dynamic;

using DPUruNet;

using Mx5Manager;
using Mx5Manager.Mx5Settings;
using Mx5Settings = Mx5Manager.Mx5Settings;

using DraveDor;

using SimpleWifi;

using CydaNex;
using CydaNex.CydaNexService;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        #region GARNERIX_FORM RFID SETTING SUB CLASS

        /// <summary>
        /// Holds the RFID tab's controls and the setting objects shown in them, and moves values in
        /// both directions. UpdateUI overloads load one setting each. UpdateSetting writes every
        /// loaded setting back at once. The button handlers edit RfidOps and then reload the
        /// instruction list from it.
        /// </summary>
        public class RfidSettingUI
        {
            /// <summary>
            /// Receives UpdateSaveButton at the end of every UpdateSetting that runs, so it must be
            /// assigned before the first edit is written back.
            /// </summary>
            public ModuleSettingUI Host;

            private TabPage RfidTabPage;
            private GroupBox RfidUidSettingsGroupBox;
            private GroupBox RfidAntennaGainGroupBox;
            private NumericUpDown RfidAntennaGainNumericUpDown;
            private GroupBox RfidOutputManipulationGroupBox;
            private ListBox RfidInstructionListListBox;
            private Button RfidClearListButton;
            private Button RfidAddToListButton;
            private ComboBox RfidAlignShiftAdjustmentComboBox;
            private ComboBox RfidAvailableCommandsComboBox;
            private GroupBox RfidOutputOptionsGroupBox;
            private RadioButton RfidHexRadioButton;
            private RadioButton RfidDecimalRadioButton;
            private ComboBox RfidPaddingTruncationComboBox;
            private ComboBox RfidCustomPaddingTruncationComboBox;
            private ComboBox RfidWiegandDataSizeComboBox;
            private CheckBox RfidSendCRCheckBox;
            private ComboBox RfidEsComboBox;
            private CheckBox RfidEsCheckBox;
            private ComboBox RfidSsComboBox;
            private CheckBox RfidSsCheckBox;
            private GroupBox RfidAutoReadGroupBox;
            private CheckedListBox RfidAutoReadCheckedListBox;
            private GroupBox RfidDataFormatGroupBox;
            private ComboBox RfidDataFormatComboBox;
            private Label RfidDeviceStatusLabel;
            private Label RfidChannelLabel;

            /// <summary>
            /// Used by UpdateUI(Fns, Cns) to read APPSETTINGS and to resolve a COM port name, so
            /// UpdateClient must have been called before that overload gets a non-null Fns and Cns.
            /// </summary>
            private CydaNex.CydaNexService.CydaNexClient CliClient;

            /// <summary>
            /// Raised for the whole body of each UpdateUI overload. While it is true, UpdateSetting
            /// returns without writing, so filling controls from a setting does not copy the
            /// half-loaded controls back into the settings.
            /// </summary>
            private bool UpdateUiFlag = false;

            /// <summary>
            /// The setting objects last passed to UpdateUI. UpdateSetting writes control values
            /// into these same instances and calls their Refresh. RfidDataPadding and RfidRead may
            /// be null and are checked; the others are used directly.
            /// </summary>
            private Mx5Settings.Mx5SettingRfidCali RfidCali;
            private Mx5Settings.Mx5SettingRfidDataFormat RfidDataFormat;
            private Mx5Settings.Mx5SettingRfidDataPadding RfidDataPadding;
            private Mx5Settings.Mx5SettingRfidDump RfidDump;
            private Mx5Settings.Mx5SettingRfidOps RfidOps;
            private Mx5Settings.Mx5SettingRfidRead RfidRead;
            
            public RfidSettingUI( TabPage RfidTabPage,
                                  GroupBox RfidUidSettingsGroupBox, 
                                  GroupBox RfidAntennaGainGroupBox, 
                                  NumericUpDown RfidAntennaGainNumericUpDown,
                                  GroupBox RfidOutputManipulationGroupBox,
                                  ListBox RfidInstructionListListBox,
                                  Button RfidClearListButton,
                                  Button RfidAddToListButton,
                                  ComboBox RfidAlignShiftAdjustmentComboBox,
                                  ComboBox RfidAvailableCommandsComboBox,
                                  GroupBox RfidOutputOptionsGroupBox,
                                  RadioButton RfidHexRadioButton,
                                  RadioButton RfidDecimalRadioButton,
                                  ComboBox RfidPaddingTruncationComboBox,
                                  ComboBox RfidCustomPaddingTruncationComboBox,
                                  ComboBox RfidWiegandDataSizeComboBox,
                                  CheckBox RfidSendCRCheckBox,
                                  ComboBox RfidEsComboBox,
                                  CheckBox RfidEsCheckBox,
                                  ComboBox RfidSsComboBox,
                                  CheckBox RfidSsCheckBox,
                                  GroupBox RfidAutoReadGroupBox,
                                  CheckedListBox RfidAutoReadCheckedListBox,
                                  GroupBox RfidDataFormatGroupBox,
                                  ComboBox RfidDataFormatComboBox,
                                  Label RfidDeviceStatusLabel,
                                  Label RfidChannelLabel
                                  )
            {
                this.RfidTabPage = RfidTabPage;
                this.RfidUidSettingsGroupBox = RfidUidSettingsGroupBox;
                this.RfidDataFormatGroupBox = RfidDataFormatGroupBox;
                this.RfidDataFormatComboBox = RfidDataFormatComboBox;
                this.RfidAntennaGainGroupBox = RfidAntennaGainGroupBox;
                this.RfidAntennaGainNumericUpDown = RfidAntennaGainNumericUpDown;
                
                this.RfidAutoReadGroupBox = RfidAutoReadGroupBox;
                this.RfidAutoReadCheckedListBox = RfidAutoReadCheckedListBox;
                
                this.RfidOutputOptionsGroupBox = RfidOutputOptionsGroupBox;
                this.RfidSsCheckBox = RfidSsCheckBox;
                this.RfidSsComboBox = RfidSsComboBox;
                this.RfidEsCheckBox = RfidEsCheckBox;
                this.RfidEsComboBox = RfidEsComboBox;
                this.RfidSendCRCheckBox = RfidSendCRCheckBox;
                this.RfidWiegandDataSizeComboBox = RfidWiegandDataSizeComboBox;
                this.RfidDecimalRadioButton = RfidDecimalRadioButton;
                this.RfidHexRadioButton = RfidHexRadioButton;
                this.RfidPaddingTruncationComboBox = RfidPaddingTruncationComboBox;
                this.RfidCustomPaddingTruncationComboBox = RfidCustomPaddingTruncationComboBox;
                // Stays disabled until a loaded padding setting selects index 0,
                // "Selectable/Custom Padding", in the padding combo box.
                RfidCustomPaddingTruncationComboBox.Enabled = false;

                this.RfidOutputManipulationGroupBox = RfidOutputManipulationGroupBox;
                this.RfidAvailableCommandsComboBox = RfidAvailableCommandsComboBox;
                this.RfidAlignShiftAdjustmentComboBox = RfidAlignShiftAdjustmentComboBox;
                this.RfidInstructionListListBox = RfidInstructionListListBox;
                this.RfidClearListButton = RfidClearListButton;
                this.RfidAddToListButton = RfidAddToListButton;

                this.RfidDeviceStatusLabel = RfidDeviceStatusLabel;
                this.RfidChannelLabel = RfidChannelLabel;
            }

            public void UpdateClient( CydaNex.CydaNexService.CydaNexClient CliClient )
            {
                // Only stores the reference. Nothing is read from it until the status overload of
                // UpdateUI or UpdateSetting needs it.
                this.CliClient = CliClient;
            }

            public void UpdateUI()
            {
                // Resets the data format choice to its first entry and keeps the Wiegand size box
                // disabled. This overload needs no setting object.
                this.RfidDataFormatComboBox.SelectedIndex = 0;
                this.RfidWiegandDataSizeComboBox.Enabled = false;
            }

            public void UpdateUI( Mx5Settings.Mx5SettingRfidCali RfidCali )
            {
                UpdateUiFlag = true;

                this.RfidCali = RfidCali;
                // The first byte of the calibration block is shown as the antenna gain. A
                // NumericUpDown throws ArgumentOutOfRangeException if the byte lies outside the
                // control's Minimum..Maximum.
                this.RfidAntennaGainNumericUpDown.Value = RfidCali.BYTES[0];

                UpdateUiFlag = false;
            }
      
            public void UpdateUI( Mx5Settings.Mx5SettingRfidDataFormat RfidDataFormat )
            {
                UpdateUiFlag = true;

                // Only stored. No control on this tab is filled from it here.
                this.RfidDataFormat = RfidDataFormat;
                
                UpdateUiFlag = false;
            }

            public void UpdateUI( Mx5Settings.Mx5SettingRfidDataPadding RfidDataPadding )
            {
                UpdateUiFlag = true;

                // Load this before the RfidDump overload. That overload and
                // UpdateCustomPaddingComboBox enable and build the custom padding list only when
                // this field is non-null.
                this.RfidDataPadding = RfidDataPadding;
                
                UpdateUiFlag = false;
            }

            /// <summary>
            /// Appends to the custom padding box, whose caller has already cleared it and put
            /// "Auto" at index 0. Because of that, the entry at index i stands for padding option
            /// i, which lets a stored HEX_PADDING_OPTION or DEC_PADDING_OPTION be used directly as
            /// a SelectedIndex. With a hex limit of 10, this adds "1 Hex Zero Padding" through "10
            /// Hex Zero Padding" and no custom entries.
            /// </summary>
            private void generateCustomPaddingList()
            {
                if (RfidHexRadioButton.Checked)
                {
                    int i = 0;
                    for (i = 1; (i <= RfidDataPadding.HEX_OPTION_LIMIT) && (i <= 16); i++)
                    {
                        RfidCustomPaddingTruncationComboBox.Items.Add(i + " Hex Zero Padding");
                    }

                    // The upper bound is HEX_OPTION_LIMIT itself: "Auto" at item 0 takes no option
                    // number. With a limit of 20, this adds 16 zero-padding entries and then
                    // "Custom Hex option 1".."Custom Hex option 4".
                    for (i = 17; i <= RfidDataPadding.HEX_OPTION_LIMIT; i++)
                    {
                        RfidCustomPaddingTruncationComboBox.Items.Add("Custom Hex option " + (i - 16));
                    }
                }
                else
                {
                    int i = 0;
                    // The decimal list has 17 fixed widths, against 16 for hex. As in the hex
                    // branch, the custom loop below runs up to DEC_OPTION_LIMIT itself.
                    for (i = 1; (i <= RfidDataPadding.DEC_OPTION_LIMIT) && (i <= 17); i++)
                    {
                        RfidCustomPaddingTruncationComboBox.Items.Add(i + " Digit Zero Padding");
                    }

                    // With a DEC_OPTION_LIMIT of 20, the first loop adds 17 entries and this one
                    // adds "Custom Dec option 1" to "Custom Dec option 3". Together with "Auto"
                    // that gives 21 items, so options 0 to 20 all map to an index.
                    for (i = 18; i <= RfidDataPadding.DEC_OPTION_LIMIT; i++)
                    {
                        RfidCustomPaddingTruncationComboBox.Items.Add("Custom Dec option " + (i - 17));
                    }
                }
            }

            /// <summary>
            /// Fills the start and end sentinel pickers, the CR flag, the hex or decimal choice and
            /// the padding lists from the dump setting. RfidDataPadding should already be loaded,
            /// because both the enable test below and UpdateCustomPaddingComboBox skip the custom
            /// list while it is null.
            /// </summary>
            public void UpdateUI( Mx5Settings.Mx5SettingRfidDump RfidDump )
            {
                UpdateUiFlag = true;

                this.RfidDump = RfidDump;

                // Items are added for byte values 0 to 255 in order, so the item index equals the
                // byte value. The stored SS is then selected by matching its Hex2String text
                // against these items.
                RfidSsComboBox.Items.Clear();
                for (int i = 0; i < 256; i++)
                {
                    string val = DraveDorApi.Hex2String((byte)i);
                    RfidSsComboBox.Items.Add(val);
                }
            
                RfidSsCheckBox.Checked = RfidDump.SS_ENABLED;
                RfidSsComboBox.Enabled = RfidSsCheckBox.Checked;
                // SS is cast to byte, so only its low 8 bits choose the item. UpdateSetting writes
                // it back as a char built from the selected string.
                RfidSsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)RfidDump.SS);
                
                // Same 256-entry list as the SS picker, built separately because each ComboBox
                // holds its own Items collection.
                RfidEsComboBox.Items.Clear();
                for (int i = 0; i < 256; i++)
                {
                    string val = DraveDorApi.Hex2String((byte)i);
                    RfidEsComboBox.Items.Add(val);
                }
              
                RfidEsCheckBox.Checked = RfidDump.ES_ENABLED;
                RfidEsComboBox.Enabled = RfidEsCheckBox.Checked;
                RfidEsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)RfidDump.ES);

                RfidSendCRCheckBox.Checked = RfidDump.CR_ENABLED;

                // Both radio buttons are set explicitly, so the decimal button is correct even
                // when this runs outside the form's radio button grouping.
                RfidHexRadioButton.Checked = RfidDump.HEX;
                RfidDecimalRadioButton.Checked = !RfidHexRadioButton.Checked;
                // The padding list is rebuilt with four entries whose texts depend on HEX. Index 0
                // always means selectable or custom padding, and indexes 1 to 3 are fixed widths.
                // PADDING is used directly as the index, so a value above 3 makes ComboBox throw
                // ArgumentOutOfRangeException.
                RfidPaddingTruncationComboBox.Items.Clear();

                if (RfidDump.HEX)
                {
                    RfidPaddingTruncationComboBox.Items.Add("Selectable/Custom Padding");
                    RfidPaddingTruncationComboBox.Items.Add("8 Hex Zero Padding");
                    RfidPaddingTruncationComboBox.Items.Add("14 Hex Zero Padding");
                    RfidPaddingTruncationComboBox.Items.Add("16 Hex Zero Padding");
                }
                else
                {
                    RfidPaddingTruncationComboBox.Items.Add("Selectable/Custom Padding");
                    RfidPaddingTruncationComboBox.Items.Add("10 Digit Zero Padding");
                    RfidPaddingTruncationComboBox.Items.Add("13 Digit Zero Padding");
                    RfidPaddingTruncationComboBox.Items.Add("17 Digit Zero Padding");
                }

                RfidPaddingTruncationComboBox.SelectedIndex = RfidDump.PADDING;
                RfidPaddingTruncationComboBox.SelectedIndex = RfidDump.PADDING;

                // Custom padding applies only when index 0 is chosen and a padding setting exists.
                // UpdateCustomPaddingComboBox applies the same rule again when it rebuilds the
                // list.
                if ((RfidDump.PADDING == 0) && (RfidDataPadding != null))
                {
                    RfidCustomPaddingTruncationComboBox.Enabled = true;
                }
                else
                {
                    RfidCustomPaddingTruncationComboBox.Enabled = false;
                }

                UpdateCustomPaddingComboBox();

                UpdateUiFlag = false;
            }

            /// <summary>
            /// Each byte in RfidOps.BYTES becomes one Mx5SettingRfidOp item, in order.
            /// UpdateSetting later turns the items back into bytes through GetByte, so the list box
            /// order is the instruction order that gets saved.
            /// </summary>
            public void UpdateUI( Mx5Settings.Mx5SettingRfidOps RfidOps )
            {
                UpdateUiFlag = true;

                this.RfidOps = RfidOps;

                RfidInstructionListListBox.Items.Clear();
                for (int i = 0; i < RfidOps.BYTES.Length; i++)
                {
                    Mx5Settings.Mx5SettingRfidOp item = new Mx5Settings.Mx5SettingRfidOp(RfidOps.BYTES[i]);
                    RfidInstructionListListBox.Items.Add(item);
                }

                UpdateUiFlag = false;
            }
         
            /// <summary>
            /// A null read setting leaves the auto-read list empty and disabled. Otherwise each
            /// card is added under its NAME with ENABLED as the initial check state. UpdateSetting
            /// matches cards back to items by that name.
            /// </summary>
            public void UpdateUI( Mx5Settings.Mx5SettingRfidRead RfidRead )
            {
                UpdateUiFlag = true;
                this.RfidRead = RfidRead;
                
                RfidAutoReadCheckedListBox.Items.Clear();
                if (RfidRead == null)
                {
                    RfidAutoReadCheckedListBox.Enabled = false;
                }
                else
                {
                    RfidAutoReadCheckedListBox.Enabled = true;
                    foreach (Mx5Settings.Mx5SettingRfidCard card in RfidRead.CARDS)
                    {
                        RfidAutoReadCheckedListBox.Items.Add(card.NAME, card.ENABLED);
                    }
                }

                UpdateUiFlag = false;
            }

            /// <summary>
            /// Sets the device status and channel labels. Function 5 is used when present,
            /// otherwise function 10. The connection entry with the same number gives the interface
            /// name. A null table, or both functions missing, blanks both labels.
            /// </summary>
            public void UpdateUI( Mx5Settings.Mx5SettingFn Fns, Mx5Settings.Mx5SettingCn Cns )
            {
                UpdateUiFlag = true;
                
                Mx5Settings.Mx5Cn cn = null;
                Mx5Settings.Mx5If oif = null;

                if ((Fns == null) || (Cns == null))
                {
                    RfidDeviceStatusLabel.Text = String.Empty;
                    RfidChannelLabel.Text = String.Empty;
                }
                else
                {
                    Mx5Settings.Mx5Fn rfd = Fns.GetFn(5);
                    Mx5Settings.Mx5Fn rfs = Fns.GetFn(10);

                    if (rfd == null && rfs == null)
                    {
                        RfidDeviceStatusLabel.Text = String.Empty;
                        RfidChannelLabel.Text = String.Empty;
                    }
                    else
                    {
                        // Function 5 wins when both are present, and function 10 is only consulted
                        // when 5 is absent.
                        if (rfd != null)
                        {
                            if (rfd.ENABLE)
                            {
                                RfidDeviceStatusLabel.Text = "Enabled";
                                RfidDeviceStatusLabel.ForeColor = Color.Green;
                            }
                            else
                            {
                                RfidDeviceStatusLabel.Text = "Disabled";
                                RfidDeviceStatusLabel.ForeColor = Color.Red;
                            }

                            // The label shows the name Mx5If derives from the connection's PORT
                            // and CTRL. The interface built here is also used below to decide
                            // whether a COM port is looked up.
                            cn = Cns.GetCn(5);
                            oif = new Mx5Settings.Mx5If(cn.PORT, cn.CTRL, "");
                            RfidChannelLabel.Text = oif.NAME; 
                        }
                        else
                        {
                            if (rfs.ENABLE)
                            {
                                RfidDeviceStatusLabel.Text = "Enabled";
                                RfidDeviceStatusLabel.ForeColor = Color.Green;
                            }
                            else
                            {
                                RfidDeviceStatusLabel.Text = "Disabled";
                                RfidDeviceStatusLabel.ForeColor = Color.Red;
                            }

                            cn = Cns.GetCn(10);
                            oif = new Mx5Settings.Mx5If(cn.PORT, cn.CTRL, "");
                            RfidChannelLabel.Text = oif.NAME; 
                        }

                        // Check if COM port is possible
                        Mx5Settings.Mx5SettingVidPid vidpids = (Mx5Settings.Mx5SettingVidPid)Mx5Settings.Mx5SettingFactory.GetSetting(this.CliClient.APPSETTINGS, new Mx5SettingKey(Mx5Settings.Mx5SettingVidPid.SETTING_ID, Mx5Settings.Mx5SettingVidPid.SETTING_NO));

                        if (vidpids != null)
                        {
                            byte intf = 0;
                            // Only interfaces whose PORT is 4, 5 or 15 get a COM port lookup. The
                            // interface number passed to the client is 0 when the application id
                            // reports M of 3 or more and PORT is 4. Otherwise it comes from
                            // XmlConfig.
                            if (oif.PORT == 4 || oif.PORT == 5 || oif.PORT == 15)
                            {
                                Mx5Settings.Mx5SettingAppId applicationid = (Mx5Settings.Mx5SettingAppId)Mx5Settings.Mx5SettingFactory.GetSetting(this.CliClient.APPSETTINGS, new Mx5SettingKey(Mx5Settings.Mx5SettingAppId.SETTING_ID, Mx5Settings.Mx5SettingAppId.SETTING_NO));
                                if (applicationid != null && new Mx5UID(applicationid.APPID).M >= 3 && oif.PORT == 4)
                                {
                                    intf = 0;
                                }
                                else
                                {
                                    // The key is the low 16 bits of VIDPID as four uppercase hex
                                    // digits. A VIDPID of 0x08010011 gives "0011", which is looked
                                    // up together with the interface name.
                                    intf = XmlConfig.GetInterfaceNumber((vidpids.VIDPID & 0xFFFFu).ToString("X4"), oif.NAME);
                                }

                                string name = this.CliClient.GetComPortName(intf);
                                if (!String.IsNullOrEmpty(name))
                                {
                                    // The text is cut from two characters before "COM". For "USB
                                    // Serial (COM7)", "COM" is at index 12, idx is 10, and "
                                    // (COM7)" is appended to the label. When "COM" is missing, or
                                    // starts at index 0 or 1, idx is negative and nothing is
                                    // appended.
                                    int idx = name.IndexOf("COM") - 2;
                                    if (idx >= 0)
                                    {
                                        RfidChannelLabel.Text += name.Substring(idx); 
                                    }
                                }
                            }
                        }
                    }
                }

                UpdateUiFlag = false;
            }

            /// <summary>
            /// Renames the four padding entries in place instead of clearing them, so the current
            /// SelectedIndex survives a switch between hex and decimal. When the list is non-empty
            /// it must hold at least four items. Afterwards the custom list is rebuilt for the new
            /// radix.
            /// </summary>
            public void UpdatePaddingComboBox(bool hex)
            {
                if (RfidPaddingTruncationComboBox.Items.Count > 0)
                {
                    if (hex)
                    {
                        RfidPaddingTruncationComboBox.Items[0] = "Selectable/Custom Padding";
                        RfidPaddingTruncationComboBox.Items[1] = "8 Hex Zero Padding";
                        RfidPaddingTruncationComboBox.Items[2] = "14 Hex Zero Padding";
                        RfidPaddingTruncationComboBox.Items[3] = "16 Hex Zero Padding";
                    }
                    else
                    {
                        RfidPaddingTruncationComboBox.Items[0] = "Selectable/Custom Padding";
                        RfidPaddingTruncationComboBox.Items[1] = "10 Digit Zero Padding";
                        RfidPaddingTruncationComboBox.Items[2] = "13 Digit Zero Padding";
                        RfidPaddingTruncationComboBox.Items[3] = "17 Digit Zero Padding";
                    }

                    UpdateCustomPaddingComboBox();
                }
            }

            /// <summary>
            /// Always leaves "Auto" at index 0. The full option list is built and enabled only when
            /// a padding setting is loaded and custom padding is selected; otherwise Auto is
            /// selected and the box is disabled. A stored option past the end of the list falls
            /// back to Auto. For example, hex option 18 with a hex limit of 16 gives 17 items, and
            /// 18 &gt;= 17 selects Auto.
            /// </summary>
            public void UpdateCustomPaddingComboBox()
            {
                RfidCustomPaddingTruncationComboBox.Items.Clear();
                RfidCustomPaddingTruncationComboBox.Items.Add("Auto");
                
                if ((RfidDataPadding != null) && (RfidPaddingTruncationComboBox.SelectedIndex == 0))
                {
                    RfidCustomPaddingTruncationComboBox.Enabled = true;
                    generateCustomPaddingList();

                    if (RfidHexRadioButton.Checked)
                    {
                        if (RfidDataPadding.HEX_PADDING_OPTION >= RfidCustomPaddingTruncationComboBox.Items.Count)
                        {
                            RfidCustomPaddingTruncationComboBox.SelectedIndex = 0; // AUTO
                        }
                        else
                        {
                            RfidCustomPaddingTruncationComboBox.SelectedIndex = RfidDataPadding.HEX_PADDING_OPTION;
                        }
                    }
                    else
                    {
                        if (RfidDataPadding.DEC_PADDING_OPTION >= RfidCustomPaddingTruncationComboBox.Items.Count)
                        {
                            RfidCustomPaddingTruncationComboBox.SelectedIndex = 0; // AUTO
                        }
                        else
                        {
                            RfidCustomPaddingTruncationComboBox.SelectedIndex = RfidDataPadding.DEC_PADDING_OPTION;
                        }
                    }
                }
                else
                {
                    RfidCustomPaddingTruncationComboBox.Enabled = false;
                    RfidCustomPaddingTruncationComboBox.SelectedIndex = 0;
                }
            }

            /// <summary>
            /// Does nothing without a selected command. Commands 0 and 1 are added with argument 0.
            /// Any later command also needs an align or shift choice and stores that index plus
            /// one, so the first choice becomes 1. After each add, the list box is reloaded from
            /// RfidOps.
            /// </summary>
            public void UpdateSetting_AddToListButton_Clicked()
            {
                if (RfidAvailableCommandsComboBox.SelectedIndex >= 0)
                {
                    if (RfidAvailableCommandsComboBox.SelectedIndex < 2)
                    {
                        Mx5Settings.Mx5SettingRfidOp op = new Mx5Settings.Mx5SettingRfidOp(RfidAvailableCommandsComboBox.SelectedIndex, 0);
                        RfidOps.Add(op);
                        UpdateUI(RfidOps);
                    }
                    else
                    {
                        if (RfidAlignShiftAdjustmentComboBox.SelectedIndex >= 0)
                        {
                            Mx5Settings.Mx5SettingRfidOp op = new Mx5Settings.Mx5SettingRfidOp(RfidAvailableCommandsComboBox.SelectedIndex, RfidAlignShiftAdjustmentComboBox.SelectedIndex + 1);
                            RfidOps.Add(op);
                            UpdateUI(RfidOps);
                        }
                    }
                }
            }

            public void UpdateSetting_ClearListButton_Clicked()
            {
                // Empties the operation list and reloads the list box from it. The change reaches
                // Host only when UpdateSetting next runs.
                RfidOps.Clear();
                UpdateUI(RfidOps);
            }

            /// <summary>
            /// Writes every loaded setting from the current controls, then notifies Host. It
            /// returns at once while an UpdateUI overload is filling controls. RfidCali, RfidDump
            /// and RfidOps must already be loaded, since they are used without null checks.
            /// </summary>
            public void UpdateSetting()
            {
                if (!UpdateUiFlag)
                {
                    RfidCali.CALI = (byte)RfidAntennaGainNumericUpDown.Value;
                    RfidCali.Refresh();


                    RfidDump.SS_ENABLED = RfidSsCheckBox.Checked;
                    // The selected item is a string from the 0 to 255 list that UpdateUI built,
                    // converted back to its byte value and stored as a char.
                    RfidDump.SS = (char)DraveDorApi.String2Hex((string)RfidSsComboBox.SelectedItem);
                    RfidDump.ES_ENABLED = RfidEsCheckBox.Checked;
                    RfidDump.ES = (char)DraveDorApi.String2Hex((string)RfidEsComboBox.SelectedItem);
                    RfidDump.CR_ENABLED = RfidSendCRCheckBox.Checked;
                    RfidDump.HEX = RfidHexRadioButton.Checked;
                    RfidDump.PADDING = (byte)RfidPaddingTruncationComboBox.SelectedIndex;
                    RfidDump.Refresh();

                    // The custom option is written into RfidDataPadding only in custom mode. The
                    // custom box is then rebuilt from the value just stored, so it shows what will
                    // be saved.
                    if ((RfidDump.PADDING == 0) && (RfidDataPadding != null)) // Custom Padding
                    {
                        RfidCustomPaddingTruncationComboBox.Enabled = true;
                        UpdateCustomPaddingSetting();
                    }
                    else
                    {
                        RfidCustomPaddingTruncationComboBox.Enabled = false;
                    }

                    UpdateCustomPaddingComboBox();
                    
                    // The operations are rebuilt from the list box rather than from RfidOps, so
                    // the saved order is the order of the displayed items.
                    byte[] bytes = new byte[RfidInstructionListListBox.Items.Count];
                    for (int i = 0; i < RfidInstructionListListBox.Items.Count; i++)
                    {
                        Mx5Settings.Mx5SettingRfidOp op = (Mx5Settings.Mx5SettingRfidOp)RfidInstructionListListBox.Items[i];
                        bytes[i] = op.GetByte();
                    }

                    RfidOps.BYTES = bytes;
                    RfidOps.Refresh();

                    if (RfidRead != null)
                    {
                        foreach (Mx5Settings.Mx5SettingRfidCard card in RfidRead.CARDS)
                        {
                            // Each card takes the check state of the first item with the same
                            // name. An indeterminate item leaves ENABLED unchanged, and a card
                            // with no matching item is not changed either.
                            for (int i = 0; i < RfidAutoReadCheckedListBox.Items.Count; i++)
                            {
                                if (card.NAME == (string)RfidAutoReadCheckedListBox.Items[i])
                                {
                                    CheckState cs = RfidAutoReadCheckedListBox.GetItemCheckState(i);
                                    if (cs == CheckState.Checked)
                                    {
                                        card.ENABLED = true;
                                    }
                                    else if (cs == CheckState.Unchecked)
                                    {
                                        card.ENABLED = false;
                                    }
                                    break;
                                }
                            }
                        }

                        RfidRead.Refresh();
                    }
                    Host.UpdateSaveButton();
                }
            }

            /// <summary>
            /// Stores the selected custom index as the option number, where 0 means Auto and index
            /// i means option i, as generateCustomPaddingList laid them out. The value goes to the
            /// hex or decimal field according to the radio button that is checked now.
            /// </summary>
            public void UpdateCustomPaddingSetting()
            {
                if (RfidDataPadding != null)
                {
                    byte val = (byte)RfidCustomPaddingTruncationComboBox.SelectedIndex; // 0 on Auto
                    if (RfidHexRadioButton.Checked)
                    {
                        RfidDataPadding.HEX_PADDING_OPTION = val;
                    }
                    else
                    {
                        RfidDataPadding.DEC_PADDING_OPTION = val;
                    }
                    RfidDataPadding.Refresh();
                }
            }

            /// <summary>
            /// True only when the last status update set the label to "Enabled". A blank label from
            /// missing functions or tables gives false.
            /// </summary>
            public Boolean isEnabled()
            {
                if (this.RfidDeviceStatusLabel.Text == "Enabled")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        } // END-RfidSettingUI

        #endregion

        #region GARNERIX_FORM SC SETTING SUBCLASSS

        /// <summary>
        /// Shows the Sc function's enabled state and channel name, and holds the ScConf object last
        /// passed to it. It has no write-back path of its own.
        /// </summary>
        public class ScSettingUI
        {
            private TabPage ScTabPage;
           
            private Label ScDeviceStatusLabel;
            private Label ScChannelLabel;

            private Mx5Settings.Mx5SettingScConf ScConf;

            public ModuleSettingUI Host;

            private bool UpdateUiFlag = false;

            public ScSettingUI( TabPage ScTabPage, 
                                Label ScDeviceStatusLabel,
                                Label ScChannelLabel
                              )
            {
                this.ScTabPage = ScTabPage;
                this.ScDeviceStatusLabel = ScDeviceStatusLabel;
                this.ScChannelLabel = ScChannelLabel;
            }
            public void UpdateUI()
            {
          
            }

            /// <summary>
            /// Looks up function 4 and, when it exists, connection 4 for the channel name. Unlike
            /// the RFID overload, Fns and Cns are used without a null check, so callers must pass
            /// loaded tables.
            /// </summary>
            public void UpdateUI(Mx5Settings.Mx5SettingFn Fns, Mx5Settings.Mx5SettingCn Cns)
            {
                UpdateUiFlag = true;
                
                Mx5Settings.Mx5Fn scon = Fns.GetFn(4);
                if (scon == null)
                {
                    ScDeviceStatusLabel.Text = String.Empty;
                    ScChannelLabel.Text = String.Empty;
                }
                else
                {
                    if (scon.ENABLE == true)
                    {
                        ScDeviceStatusLabel.Text = "Enabled";
                        ScDeviceStatusLabel.ForeColor = Color.Green;
                    }
                    else
                    {
                        ScDeviceStatusLabel.Text = "Disabled";
                        ScDeviceStatusLabel.ForeColor = Color.Red;
                    }
                    Mx5Settings.Mx5Cn cn = Cns.GetCn(4);
                    Mx5Settings.Mx5If oif = new Mx5Settings.Mx5If(cn.PORT, cn.CTRL, "");
                    ScChannelLabel.Text = oif.NAME;
                }

                UpdateUiFlag = false;
            }

            public void UpdateUI(Mx5Settings.Mx5SettingScConf ScConf) 
            {
                UpdateUiFlag = true;

                // Only stored. No control on the Sc tab is filled from it here.
                this.ScConf = ScConf;

                UpdateUiFlag = false;
            }
        } // END-ScSettingUI

        #endregion

        #region GARNERIX_FORM TEST SETTING SUBCLASS

        public partial class SrlTestSettingUI
        {
            public const int POSH = 0;
            public const int VRS1 = 1;
            public const int VRS2 = 3;
            public const int SCCCID = 7;
            public const int RFCCID = 8;
            public const int SMCCID = 9;
            public const int KB = 10;
            public const int HIDA = 11;
            public const int HID1 = 12;
            public const int HID2A = 13;
            public const int HID2 = 14;
            public const int HID3 = 15;

            public const int KB_REPORT_LENGTH = 64;
            public const int SHORT_HID_REPORT_LENGTH = 64;
            public const int LONG_HID_REPORT_LENGTH = 512;
            
            private TabPage TestTabPage;

            private Label test_c1Devices;
            private Label test_c2Devices;
            private Label test_c1Label;
            private Label test_c2Label;
            private ListBox test_c1Data;
            private ListBox test_c2Data;
            private TextBox test_KBData;
            private Label test_c1AutoReadLabel;
            private Label test_c2AutoReadLabel;
            private Label test_KBMessage;
            private BackgroundWorker test_c1_backgroundWorker;
            private BackgroundWorker test_c2_backgroundWorker;

            private GarneRixForm parent;
            private TabPage ModuleSettingsTab;            
            private CydaNex.CydaNexService.CydaNexClient CliClient = null;
            private Mx5SRLProfile serialProfile;
            private K9JSrlMaster serialMaster;

            private TestThreadData c1_thread;
            private TestThreadData c2_thread;

            /// <summary>
            /// Both workers report progress, support cancellation and share the same three
            /// handlers. The handlers therefore have to tell the two channels apart from the sender
            /// or the arguments they receive.
            /// </summary>
            public SrlTestSettingUI(TabPage TestTabPage, 
                Label test_c1Devices, 
                Label test_c2Devices, 
                Label test_c1Label, 
                Label test_c2Label,
                ListBox test_c1Data,
                ListBox test_c2Data,
                TextBox test_KBData,
                Label test_c1AutoReadLabel,
                Label test_c2AutoReadLabel,
                Label test_KBMessage
                )
            {
                this.TestTabPage = TestTabPage;
                this.test_c1Devices = test_c1Devices;
                this.test_c2Devices = test_c2Devices;
                this.test_c1Label = test_c1Label;
                this.test_c2Label = test_c2Label;
                this.test_c1Data = test_c1Data;
                this.test_c2Data = test_c2Data;
                this.test_c1AutoReadLabel = test_c1AutoReadLabel;
                this.test_c2AutoReadLabel = test_c2AutoReadLabel;
                this.test_KBData = test_KBData;
                this.test_KBMessage = test_KBMessage;
                // The keyboard hint starts hidden. ClearUI resets its text and hides it again.
                test_KBMessage.Hide();


                test_c1_backgroundWorker = new BackgroundWorker();
                test_c1_backgroundWorker.WorkerReportsProgress = true;
                test_c1_backgroundWorker.WorkerSupportsCancellation = true;
                test_c1_backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                test_c1_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                test_c1_backgroundWorker.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

                test_c2_backgroundWorker = new BackgroundWorker();
                test_c2_backgroundWorker.WorkerReportsProgress = true;
                test_c2_backgroundWorker.WorkerSupportsCancellation = true;
                test_c2_backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                test_c2_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                test_c2_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            }

            /// <summary>
            /// A non-null client supplies the serial profile and its serial master. Passing null
            /// clears only the client, so IsEnabled turns false while serialProfile and
            /// serialMaster keep their earlier values.
            /// </summary>
            public void UpdateClient(CydaNex.CydaNexService.CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
                if (this.CliClient != null)
                {
                    this.serialProfile = this.CliClient.SRLPROFILE;
                    UpdateSerialMaster(this.serialProfile.SRLMASTER);
                }
            }

            /// <summary>
            /// Reports only whether a client has been supplied through UpdateClient. It does not
            /// check the profile or the serial master.
            /// </summary>
            public Boolean IsEnabled
            {
                get
                {
                    if (this.CliClient == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            private void UpdateSerialMaster(DraveDor.Mx5Protocol.K9JSrlMaster serialMaster)
            {
                this.serialMaster = serialMaster;
             }

            public void updateParent(GarneRixForm parent)
            {
                this.parent = parent;
            }

            public void UpdateHost(TabPage ModuleSettingsTab)
            {
                this.ModuleSettingsTab = ModuleSettingsTab;
            }

            /// <summary>
            /// Returns the test tab to its idle state. Labels are blanked, both auto-read
            /// indicators show "OFF" on a transparent background, the data lists and keyboard box
            /// are emptied and hidden, and the hint text is reset but hidden. It finishes by
            /// calling stopReading.
            /// </summary>
            public void ClearUI()
            {
                test_c1Devices.Text = String.Empty;
                test_c2Devices.Text = String.Empty;
                test_c1Label.Text = String.Empty;
                test_c2Label.Text = String.Empty;
                test_c1AutoReadLabel.BackColor = Color.Transparent;
                test_c1AutoReadLabel.Text = "OFF";
                test_c2AutoReadLabel.BackColor = Color.Transparent;
                test_c2AutoReadLabel.Text = "OFF";
                test_c1Data.Items.Clear();
                test_c2Data.Items.Clear();
                test_KBData.Clear();
                test_c1Data.Hide();
                test_c2Data.Hide();
                test_KBData.Hide();
                test_KBMessage.Text = "Place cursor inside textbox for test";
                test_KBMessage.Hide();
                this.stopReading();
            }

        } // END-SrlTestSettingUI
        #endregion
    }
}
