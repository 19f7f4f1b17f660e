/*
 * Lets the nested ModuleSettingUI attach per-module setting panels (EM, smart card, test, serial
 * MSR/RFID/barcode, Bluetooth and serial test) and fill them and the general controls from the
 * client's stored app settings or its serial profile. Each Setup method decides whether a panel
 * applies: it stores the passed panel in a field when it does and stores null when it doesn't. The
 * matching Init method then pushes settings into the stored panel, and the Close method only
 * reports whether a panel is held. The two test setups check which other panels are already held,
 * so those Setup calls must come first. On the serial path, InitSrlUI caches the profile and three
 * general blocks before redrawing. The general UpdateUI refreshes the checkboxes, character case
 * and channel selectors, and label builders append to the existing label text rather than replace
 * it.
 */
using DPUruNet;
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DraveDor;
using Mx5Manager;
using DraveDor.Mx5Xml;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5FIC;
using Mx5Cpp;
using System.Net.NetworkInformation;
using System.Linq;
using DraveDor.Mx5Profile;
using Mx5Profile = DraveDor.Mx5Profile;
using CydaNex;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        public partial class ModuleSettingUI
        {
            #region EM
            /// <summary>
            /// Reloads the EM (RFID-LF) panel from the stored app settings. The function and channel
            /// tables are applied first. Each optional setting (0x5314, 0x5315, 0x5311, 0x5310) is
            /// pushed only if present, and the final parameterless UpdateUI runs last.
            /// </summary>
            public void InitEmUI()
            {
                // When no EM panel has been attached, the whole reload is skipped and nothing is
                // read from the settings.
                if (EmSettingUi != null)
                {
                    EmSettingUi.UpdateClient(CliClient);
                    // FN and CN are fetched and passed on without a null check, whereas each
                    // optional EM setting fetched below is checked before it is applied.
                    Mx5SettingFn FN = (Mx5SettingFn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingFn.SETTING_ID, Mx5SettingFn.SETTING_NO));
                    Mx5SettingCn CN = (Mx5SettingCn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingCn.SETTING_ID, Mx5SettingCn.SETTING_NO));
                    EmSettingUi.UpdateUI(FN, CN);
                    Mx5SettingEmDataFormat emDataFormat = (Mx5SettingEmDataFormat)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingEmDataFormat.SETTING_ID, Mx5SettingEmDataFormat.SETTING_NO));
                    if (emDataFormat != null) 
                    { 
                        EmSettingUi.UpdateUI(emDataFormat);    
                    }
                    Mx5SettingEmDataPadding emPadding = (Mx5SettingEmDataPadding)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingEmDataPadding.SETTING_ID, Mx5SettingEmDataPadding.SETTING_NO));
                    if (emPadding != null)
                    {
                        EmSettingUi.UpdateUI(emPadding);
                    }
                    Mx5SettingEmDump emDump = (Mx5SettingEmDump)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingEmDump.SETTING_ID, Mx5SettingEmDump.SETTING_NO));
                    if (emDump != null)
                    {
                        EmSettingUi.UpdateUI(emDump);
                    }
                    Mx5SettingEmOps emOps = (Mx5SettingEmOps)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingEmOps.SETTING_ID, Mx5SettingEmOps.SETTING_NO));
                    if (emOps != null)
                    {
                        EmSettingUi.UpdateUI(emOps);
                    }
                    EmSettingUi.UpdateUI();
                }
            }

            /// <summary>
            /// Reports only whether an EM panel is held; it neither releases nor clears
            /// EmSettingUi, so repeated calls keep returning the same answer.
            /// </summary>
            public bool CloseEmUI()
            {
                if (EmSettingUi != null)
                {
                    return true;
                }
                return false;
            }
            #endregion

            #region  Smart Card
            /// <summary>
            /// The panel is attached only when the smart-card configuration setting exists in the
            /// app settings. Otherwise the field is cleared, so InitScUI skips its work and
            /// CloseScUI returns false. The ref parameter is read but never reassigned.
            /// </summary>
            public bool SetupScUI(ref ScSettingUI ScSettingUi)
            {
                Mx5SettingScConf scConf = (Mx5SettingScConf)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingScConf.SETTING_ID, Mx5SettingScConf.SETTING_NO));
                if (scConf != null)
                {
                    this.ScSettingUi = ScSettingUi;
                    ScSettingUi.Host = this;
                    return true;
                }
                this.ScSettingUi = null;
                return false;
            }

            public void InitScUI()
            {
                if (ScSettingUi != null)
                {
                    // The function and channel tables go to the panel first, and the smart-card
                    // configuration is applied after them.
                    Mx5SettingFn FN = (Mx5SettingFn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingFn.SETTING_ID, Mx5SettingFn.SETTING_NO));
                    Mx5SettingCn CN = (Mx5SettingCn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingCn.SETTING_ID, Mx5SettingCn.SETTING_NO));
                    ScSettingUi.UpdateUI(FN, CN);
                    // scConf is looked up again rather than reused from SetupScUI, so a setting
                    // that is missing at this point is simply skipped.
                    Mx5SettingScConf scConf = (Mx5SettingScConf)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingScConf.SETTING_ID, Mx5SettingScConf.SETTING_NO));
                    if (scConf != null)
                    {
                        ScSettingUi.UpdateUI(scConf);                        
                    }
                }
            }

            /// <summary>
            /// Like the other Close methods, this only tests the field and changes nothing.
            /// </summary>
            public bool CloseScUI()
            {
                if (ScSettingUi != null)
                {
                    return true;
                }
                return false;
            }
            #endregion

            // Test UI

            #region Test
            public bool SetupTestUI(ref TestSettingUI TestSettingUi)
            {
                // The test panel is refused when an RfidRWSettingUi panel is held, or when none of
                // the barcode, EM, MSR and RFID panels is held. For example, only EmSettingUi set
                // with RfidRWSettingUi null gives true. Those Setup calls must therefore run
                // before this one.
                if (RfidRWSettingUi != null || 
                    (BarcodeSettingUi == null && EmSettingUi == null && MsrSettingUi == null && RfidSettingUi == null))
                {
                    this.TestSettingUi = null;
                    return false;
                }
                else
                {
                    this.TestSettingUi = TestSettingUi;
                    // The test panel is hosted on ModuleTabPage, not on this object, unlike the
                    // Host assignments made for the other panels.
                    TestSettingUi.UpdateHost(ModuleTabPage);
                    return true;
                }
            }
            /// <summary>
            /// There is no null check, so this must be called only after SetupTestUI returned true;
            /// otherwise TestSettingUi is null.
            /// </summary>
            public void InitTestUI()
            {
                TestSettingUi.UpdateClient(CliClient);
            }
            public bool CloseTestUI()
            {
                if (TestSettingUi != null)
                {
                    return true;
                }
                return false;
            }
            #endregion

            #region SRL

            /// <summary>
            /// Becomes true once InitSrlUI has cached a serial profile. The serial Setup and Update
            /// methods dereference SrlProfile directly and depend on it being set.
            /// </summary>
            public bool IS_SERIAL => (SrlProfile != null);

            public void InitSrlUI()
            {
                // InitFlag is held true for the whole reload and lowered only after the channel
                // label has been written.
                InitFlag = true;
                SrlProfile = CliClient.SRLPROFILE;
                // ElementAt requires GEN_SETTINGS to hold at least three blocks; a shorter
                // sequence throws here before any UI is touched.
                gBlock1 = SrlProfile.GEN_SETTINGS.ElementAt(0);
                gBlock2 = SrlProfile.GEN_SETTINGS.ElementAt(1);
                gBlock3 = SrlProfile.GEN_SETTINGS.ElementAt(2);
                // CleanUpUI runs before any serial value is written. The channel label step after
                // UpdateSrlUI appends with +=, so its text grows on each call unless something
                // resets it in between.
                CleanUpUI();
                UpdateSrlUI();
                UpdateUI_AllCurrentUsbChannelsUsedLabel();
                InitFlag = false;
            }

            public void UpdateSrlUI()
            {
                // The utility LED is switched on only when a profile is cached. The section
                // updates below run either way.
                if (SrlProfile != null) SrlProfile.SRLMASTER.UtilityLed(true);
                // The general, module-information, channel and device-output sections are always
                // refreshed. The MAG, RFID and barcode output sections are refreshed only for
                // modules the profile reports as installed.
                UpdateSrlUI_General();
                UpdateSrlUI_ModuleInformationLabel();
                UpdateSrlUI_ChannelSelector();
                UpdateSrlUI_DeviceOutput();
                if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.MSR))
                {
                    UpdateSrlUI_MagOutput();
                }
                if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.RFID))
                {
                    UpdateSrlUI_RFIDOutput();
                }
                if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.BARCODE))
                {
                    UpdateSrlUI_BarcodeOutput();
                }
            }
            #endregion

            #region SRL MSR

            public bool SetupSrlMsrUI(ref SrlMsrSettingUI SrlMsrSettingUi)
            {
                // Serial panels are accepted only for modules the profile reports as installed.
                // SrlProfile is dereferenced without a check, so InitSrlUI must have run first.
                if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.MSR))
                {
                    this.SrlMsrSettingUi = SrlMsrSettingUi;
                    SrlMsrSettingUi.Host = this;
                    return true;
                }
                else
                {
                    this.SrlMsrSettingUi = null;
                    return false;
                }
            }

            public void InitSrlMsrUI()
            {
                if (SrlMsrSettingUi != null)
                {
                    // The panel gets the client first, then the client's current SRLPROFILE (read
                    // from the client, not from the cached field), and only then redraws.
                    SrlMsrSettingUi.UpdateClient(CliClient);
                    SrlMsrSettingUi.bindProfile(CliClient.SRLPROFILE);
                    SrlMsrSettingUi.UpdateUI();
                }
            }

            public bool CloseSrlMsrUI()
            {
                if (SrlMsrSettingUi != null)
                {
                    return true;
                }
                return false;
            }
            #endregion

            #region SRL RFID
            public bool SetupSrlRfidUI(ref SrlRfidSettingUI SrlRfidSettingUi)
            {
                // Same rule as the MSR setup, applied to the RFID module; SrlProfile must already
                // be cached.
                if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.RFID))
                {
                    this.SrlRfidSettingUi = SrlRfidSettingUi;
                    SrlRfidSettingUi.Host = this;
                    return true;
                }
                else
                {
                    this.SrlRfidSettingUi = null;
                    return false;
                }
            }

            public void InitSrlRfidUI()
            {
                if (SrlRfidSettingUi != null)
                {
                    // Same order as the serial MSR panel: client, then the client's SRLPROFILE,
                    // then the redraw.
                    SrlRfidSettingUi.UpdateClient(CliClient);
                    SrlRfidSettingUi.bindProfile(CliClient.SRLPROFILE);
                    SrlRfidSettingUi.UpdateUI();
                }
            }

            public bool CloseSrlRfidUI()
            {
                if (SrlRfidSettingUi != null)
                {
                    return true;
                }
                return false;
            }
            #endregion

            #region SRL BARCODE
            public bool SetupSrlBarcodeUI(ref SrlBarcodeSettingUI SrlBarcodeSettingUi)
            {
                // Same rule as the MSR setup, applied to the barcode module; on refusal the field
                // is cleared so InitSrlBarcodeUI does nothing.
                if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.BARCODE))
                {
                    this.SrlBarcodeSettingUi = SrlBarcodeSettingUi;
                    SrlBarcodeSettingUi.Host = this;
                    return true;
                }
                else
                {
                    this.SrlBarcodeSettingUi = null;
                    return false;
                }

            }

            public void InitSrlBarcodeUI()
            {
                if (SrlBarcodeSettingUi != null)
                {
                    // Same client, profile, redraw order as the other serial panels.
                    SrlBarcodeSettingUi.UpdateClient(CliClient);
                    SrlBarcodeSettingUi.bindProfile(CliClient.SRLPROFILE);
                    SrlBarcodeSettingUi.UpdateUI();
                }
            }

            public bool CloseSrlBarcodeUI()
            {
                if (SrlBarcodeSettingUi != null)
                {
                    return true;
                }
                return false;
            }
            #endregion

            #region BLUETOOTH SETTINGS

            public bool SetupBluetoothUIHID(ref BluetoothSettingUI BluetoothSettingUi)
            {
                // The HID variant decides from the XML series configuration looked up by the
                // device's hardware ID, not from the serial profile, so it doesn't need InitSrlUI.
                // Neither Bluetooth setup assigns Host.
                if (XmlConfig.GetConfigSeries(CliClient.DEVICE.HWID).HasModuleType(DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfigSeries.MODULE_TYPE.BLUETOOTH))
                {
                    this.BluetoothSettingUi = BluetoothSettingUi;
                    return true;
                }
                else
                {
                    this.BluetoothSettingUi = null;
                    return false;
                }
            }

            public bool SetupBluetoothUI(ref BluetoothSettingUI BluetoothSettingUi)
            {
                // Requires both more than six module entries in the profile and an installed
                // Bluetooth module. A profile with exactly six entries is refused before
                // isModuleInstalled is even consulted.
                if (SrlProfile.MODULES.Count() > 6 && SrlProfile.isModuleInstalled(Mx5Profile.MODS.BLUETOOTH))
                {
                    this.BluetoothSettingUi = BluetoothSettingUi;
                    return true;
                }
                else
                {
                    this.BluetoothSettingUi = null;
                    return false;
                }
            }

            public bool CloseBluetoothUI()
            {
                // Only reports whether a Bluetooth panel was accepted by either Setup variant.
                if (BluetoothSettingUi != null)
                {
                    return true;
                }
                return false;
            }
            #endregion

            #region SRL Testing UI
            public bool SetupSrlTestUI(ref SrlTestSettingUI SrlTestSettingUi)
            {
                // Accepted when at least one of the serial barcode, MSR or RFID panels is held, so
                // their Setup calls must run before this one.
                if (SrlBarcodeSettingUi == null && SrlMsrSettingUi == null && SrlRfidSettingUi == null)
                {
                    this.SrlTestSettingUi = null;
                    return false;
                }
                else
                {
                    this.SrlTestSettingUi = SrlTestSettingUi;
                    // Like the USB test panel, this one is hosted on ModuleTabPage.
                    SrlTestSettingUi.UpdateHost(ModuleTabPage);
                    return true;
                }
            }
            public void InitSrlTestUI()
            {
                // There is no null check, so this must be called only after SetupSrlTestUI
                // returned true.
                SrlTestSettingUi.UpdateClient(CliClient);
            }
            public bool CloseSrlTestUI()
            {
                if (SrlTestSettingUi != null)
                {
                    return true;
                }
                return false;
            }
            #endregion           


            // General UI
            private void UpdateUI()
            {
                // General controls are refreshed in a fixed order. UpdateUI_General sets the cable
                // box's Checked state before the next step disables that box. The USB channel
                // selector step also refills the channel info list.
                UpdateUI_General();
                UpdateUI_EnableAddOnCableCheckBox();
                UpdateUI_CharacterCase();
                UpdateUI_ControlOptionsGroupBox();
                UpdateUI_UsbChannelSelectorGroupBox();
                UpdateUI_UsbChannelSelectorComboBox();
                UpdateUI_IndependantUsbModulesGroupBox();
                UpdateUI_DeviceOutputControlGroupBox();
                //If the Fic Manager is there then I would assume the Channel has changed
                //thus we should change the UI.
                if (FicManager != null)
                {
                    // Each of the six device kinds is refreshed with true, and none is skipped
                    // based on which modules the device reports.
                    UpdateFicManagerDevice_Msr(true);
                    UpdateFicManagerDevice_Rfid(true);
                    UpdateFicManagerDevice_Em(true);
                    UpdateFicManagerDevice_SmartCard(true);
                    UpdateFicManagerDevice_IButton(true);
                    UpdateFicManagerDevice_Barcode(true);
                }
            }
            private void UpdateUI_ModuleTabPage()
            {

            }
            private void UpdateUI_GeneralGroupBox()
            {

            }

            /// <summary>
            /// Unlike UpdateUI_General, this has no fallback when the peripheral setting is absent,
            /// so it is only usable where that setting is known to exist. The same holds for the
            /// sound, sensor and trigger variants below.
            /// </summary>
            private void UpdateUI_LedOnCheckBox()
            {
                Mx5SettingPeriphrals S = (Mx5SettingPeriphrals)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingPeriphrals.SETTING_ID, Mx5SettingPeriphrals.SETTING_NO));
                LedOnCheckBox.Checked = S.LED_ENABLED;
            }

            private void UpdateUI_SoundOnCheckBox()
            {
                Mx5SettingPeriphrals S = (Mx5SettingPeriphrals)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingPeriphrals.SETTING_ID, Mx5SettingPeriphrals.SETTING_NO));
                SoundOnCheckBox.Checked = S.BEEP_ENABLED;
            }

            private void UpdateUI_CardSlotSensorCheckBox()
            {
                Mx5SettingPeriphrals S = (Mx5SettingPeriphrals)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingPeriphrals.SETTING_ID, Mx5SettingPeriphrals.SETTING_NO));
                CardSlotSensorCheckBox.Checked = S.SENSOR_ENABLED;
            }

            private void UpdateUI_EnableAddOnCableCheckBox()
            {
                // The cable box is always disabled. Because UpdateUI runs UpdateUI_General first,
                // the box still shows the stored CABLE_ENABLED value, just read-only.
                EnableAddOnCableCheckBox.Enabled = false;
            }

            private void UpdateUI_ExternalTriggerButtonCheckBox()
            {
                Mx5SettingPeriphrals S = (Mx5SettingPeriphrals)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingPeriphrals.SETTING_ID, Mx5SettingPeriphrals.SETTING_NO));
                ExternalTriggerButtonCheckBox.Checked = S.BUTTON_ENABLED;
            }

            private void UpdateUI_General()
            {
                // With the setting present, the sensor and trigger boxes are re-enabled, which
                // undoes UpdateUI_GeneralWithoutBarcode. The LED, sound and extended-beep boxes
                // get only their Checked state. With the setting absent, all boxes except the
                // cable box are unchecked and disabled.
                Mx5SettingPeriphrals S = (Mx5SettingPeriphrals)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingPeriphrals.SETTING_ID, Mx5SettingPeriphrals.SETTING_NO));
                if (S != null)
                {
                    LedOnCheckBox.Checked = S.LED_ENABLED;
                    SoundOnCheckBox.Checked = S.BEEP_ENABLED;
                    ExtendedBeepCheckBox.Checked = S.EXTENDEDBEEP_ENABLED;
                    EnableAddOnCableCheckBox.Checked = S.CABLE_ENABLED;
                    CardSlotSensorCheckBox.Enabled = true;
                    CardSlotSensorCheckBox.Checked = S.SENSOR_ENABLED;
                    ExternalTriggerButtonCheckBox.Enabled = true;
                    ExternalTriggerButtonCheckBox.Checked = S.BUTTON_ENABLED;
                }
                else
                {
                    LedOnCheckBox.Checked = false;
                    LedOnCheckBox.Enabled = false;
                    SoundOnCheckBox.Checked = false;
                    SoundOnCheckBox.Enabled = false;
                    ExtendedBeepCheckBox.Checked = false;
                    ExtendedBeepCheckBox.Enabled = false;
                    CardSlotSensorCheckBox.Checked = false;
                    CardSlotSensorCheckBox.Enabled = false;
                    ExternalTriggerButtonCheckBox.Checked = false;
                    ExternalTriggerButtonCheckBox.Enabled = false;
                }
            }

            public void UpdateUI_GeneralWithoutBarcode()
            {
                // Only the enabled state changes; the stored Checked values remain visible. A
                // later UpdateUI_General call with the setting present turns both boxes back on.
                CardSlotSensorCheckBox.Enabled = false;
                ExternalTriggerButtonCheckBox.Enabled = false;
            }

            private void UpdateUI_CharacterCaseGroupBox()
            {

            }
            private void UpdateUI_UpperRadioButton()
            {

            }
            private void UpdateUI_LowerRadioButton()
            {

            }
            private void UpdateUI_AsIsRadioButton()
            {

            }
            private void UpdateUI_CharacterCase()
            {
                // CASE 0, 1 and 2 select As-Is, Upper and Lower respectively. Any other value
                // unchecks all three buttons, and a missing setting leaves them as they were.
                Mx5SettingCharCase S = (Mx5SettingCharCase)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingCharCase.SETTING_ID, Mx5SettingCharCase.SETTING_NO));
                if (S != null)
                {
                    AsIsRadioButton.Checked = (S.CASE == 0);
                    UpperRadioButton.Checked = (S.CASE == 1);
                    LowerRadioButton.Checked = (S.CASE == 2);
                }
            }
            private void UpdateUI_ControlOptionsGroupBox()
            {

            }

            private void UpdateUI_AllCurrentUsbChannelsUsedGroupBox()
            {

            }

            private void UpdateUI_AllCurrentUsbChannelsUsedLabel()
            {
                // Both branches append to the label's existing text rather than replacing it.
                if (CliClient.DEVICE_TYPE == 1)
                {
                    Mx5SettingFn FN = (Mx5SettingFn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingFn.SETTING_ID, Mx5SettingFn.SETTING_NO));
                    Mx5SettingCn CN = (Mx5SettingCn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingCn.SETTING_ID, Mx5SettingCn.SETTING_NO));
                    Mx5SettingIf IF = (Mx5SettingIf)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingIf.SETTING_ID, Mx5SettingIf.SETTING_NO));
                    // Nine functions are queried by number in this fixed display order. FnCnIf
                    // returns an empty string for any function that is missing, unsupported or
                    // disabled, so only active ones add text.
                    if (FN != null)
                    {
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(2));
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(5));
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(10));
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(11));
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(4));
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(14));
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(3));
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(12));
                        AllCurrentUsbChannelsUsedLabel.Text += FnCnIf(FN, CN, IF, FN.GetFn(7));
                    }
                }
                else if (CliClient.DEVICE_TYPE == 2)
                {
                    // A single FinalText is shared by every installed module entry, so all entries
                    // show the same channel text.
                    String FinalText = "";
                    if (SrlProfile.CHANNEL_PID == "9117")
                    {
                        // For this PID, the text is the port name of interface 0. The method
                        // returns early, leaving the label unchanged, when that name is empty or
                        // doesn't contain "COM".
                        string COM = CliClient.GetComPortName(0);
                        if (COM == string.Empty || COM.Contains("COM") == false)
                        {
                            return;
                        }
                        // The text between the first '(' and the first ')' is taken. For example,
                        // "Serial (COM7)" has '(' at 7 and ')' at 12, giving Substring(8, 4) =
                        // "COM7" and FinalText "(COM7)".
                        int startIndex = COM.IndexOf("(") + 1;
                        int finishIndex = COM.IndexOf(")");
                        string number = COM.Substring(startIndex, finishIndex - startIndex);
                        FinalText = "(" + number + ")";
                    }
                    else
                    {

                        // Any other PID is shown through SrlChannel's own string form.
                        SrlChannel Channel = new SrlChannel(SrlProfile.CHANNEL_PID);
                        FinalText = Channel.ToString();
                    }
                    // Each installed module adds its own entry followed by a run of spaces that
                    // separates it from the next.
                    if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.MSR))
                    {
                        AllCurrentUsbChannelsUsedLabel.Text += "MAG: " + FinalText + "         ";
                    }
                    if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.RFID))
                    {
                        AllCurrentUsbChannelsUsedLabel.Text += "RFID-HF: " + FinalText + "         ";
                    }
                    if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.SMARTCARD))
                    {
                        AllCurrentUsbChannelsUsedLabel.Text += "RFID-HF: " + FinalText + "         ";
                    }
                    if (SrlProfile.isModuleInstalled(Mx5Profile.MODS.BARCODE))
                    {
                        AllCurrentUsbChannelsUsedLabel.Text += "BARCODE: " + FinalText + "         ";
                    }
                }
            }
            /// <summary>
            /// Builds "function name: interface name" for one function only when all four arguments
            /// are non-null and the function is both supported and enabled; otherwise it returns an
            /// empty string. The lookup chain is function number to channel via Cn.GetCn, then
            /// channel port to interface via If.GetIf.
            /// </summary>
            private String FnCnIf(Mx5SettingFn Fn, Mx5SettingCn Cn, Mx5SettingIf If, Mx5Fn FN)
            {
                String FNCNIFString = String.Empty;
                if (Fn != null && Cn != null && If != null && FN != null)
                {
                    if (FN.SUPPORT && FN.ENABLE)
                    {
                        Mx5Cn CN = Cn.GetCn(FN.FN);
                        Mx5If IF = If.GetIf(CN.PORT);
                        FNCNIFString = FN.NAME + ": " + IF.NAME;

                        String ExtraString = String.Empty;
                        Mx5SettingVidPid vidpids = (Mx5SettingVidPid)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID, Mx5SettingVidPid.SETTING_NO));
                        if (vidpids != null)
                        {
                            // A COM port suffix is added only for interfaces on ports 4, 5 and 15,
                            // and only when the VID/PID setting exists.
                            if (IF.PORT == 4 || IF.PORT == 5 || IF.PORT == 15)
                            {
                                Mx5SettingAppId AppId = (Mx5SettingAppId)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingAppId.SETTING_ID, Mx5SettingAppId.SETTING_NO));
                                // M_Version is read only when AppId is non-null, because the
                                // condition below short-circuits, so the default value is never
                                // inspected.
                                Mx5UID M_Version = (AppId != null) ? new Mx5UID(AppId.APPID) : default(Mx5UID);
                                // The interface number is 0 when AppId's M is at least 3 and the
                                // port is 4. Otherwise it is looked up from the low 16 bits of
                                // VIDPID as four hex digits plus the interface name; for example,
                                // 0x12345678 gives "5678".
                                byte InterfaceNumber = (AppId != null && M_Version.M >= 3 && IF.PORT == 4) ? (byte)0x00 : XmlConfig.GetInterfaceNumber((vidpids.VIDPID & 0xffff).ToString("X4"), IF.NAME);
                                String COM = CliClient.GetComPortName(InterfaceNumber);
                                // A second port name is looked up for "VRS1_R/W" and used only
                                // when the first name is null or empty.
                                byte InterfaceNumber2 = XmlConfig.GetInterfaceNumber((vidpids.VIDPID & 0xffff).ToString("X4"), "VRS1_R/W");
                                String COM2 = CliClient.GetComPortName(InterfaceNumber2);
                                if (!String.IsNullOrEmpty(COM))
                                {
                                    // The suffix starts two characters before "COM", so "Port
                                    // (COM7)" yields " (COM7)". When "COM" is absent or within the
                                    // first two characters, start_index is negative and no suffix
                                    // is added.
                                    int start_index = COM.IndexOf("COM") - 2;
                                    if (start_index >= 0)
                                    {
                                        ExtraString = COM.Substring(start_index);
                                    }
                                }
                                else if (!String.IsNullOrEmpty(COM2))
                                {
                                    int start_index = COM2.IndexOf("COM") - 2;
                                    if (start_index >= 0)
                                    {
                                        ExtraString = COM2.Substring(start_index);
                                    }
                                }
                            }
                        }
                        // The run of trailing spaces separates this entry from the next one
                        // appended to the label.
                        FNCNIFString = FNCNIFString + ExtraString + "         ";
                    }
                }
                return FNCNIFString;
            }

            private void UpdateUI_ChannelInfoComboBox()
            {
                // The list is cleared up front. When no descriptions are found it stays empty, and
                // its Enabled state is left as before.
                ChannelInfoComboBox.Items.Clear();
                if (SrlProfile != null)
                {
                    // In serial mode the selector is assumed to hold SrlChannel items, and
                    // descriptions come from the profile's HWID and the selected PID.
                    SrlChannel selectedItem = (SrlChannel)UsbChannelSelectorComboBox.SelectedItem;
                    String[] descriptions = XmlConfig.GetChannelDescriptions(SrlProfile.HWID, selectedItem.PID);

                    if (descriptions != null)
                    {
                        // A leading empty item is added when the selected channel is the current
                        // one, so index 0 shows no description for it.
                        if (selectedItem.PID == SrlProfile.CHANNEL_PID)
                        {
                            ChannelInfoComboBox.Items.Add(String.Empty);
                        }
                        foreach (string channel in descriptions)
                        {
                            ChannelInfoComboBox.Items.Add(channel);
                        }
                        ChannelInfoComboBox.SelectedIndex = 0;
                        // The list is enabled only with more than one item. The current channel
                        // with one description gives two items and is enabled; another channel
                        // with one description gives one item and stays disabled.
                        if (ChannelInfoComboBox.Items.Count > 1)
                        {
                            ChannelInfoComboBox.Enabled = true;
                        }
                        else
                        {
                            ChannelInfoComboBox.Enabled = false;
                        }
                    }
                }
                else
                {
                    // Without a serial profile, descriptions need both the app ID and hardware ID
                    // settings plus a selected Mx5VidPid; if any of them is missing, the list is
                    // left empty.
                    Mx5SettingAppId A = (Mx5SettingAppId)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingAppId.SETTING_ID, Mx5SettingAppId.SETTING_NO));
                    if (A != null)
                    {
                        Mx5SettingHwId H = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingHwId.SETTING_ID, Mx5SettingHwId.SETTING_NO));
                        if (H != null)
                        {
                            Mx5VidPid SelectedChannel = (Mx5VidPid)UsbChannelSelectorComboBox.SelectedItem;
                            if (SelectedChannel != null)
                            {
                                String[] descriptions = XmlConfig.GetChannelDescriptions(A.APPID, H.HWID, SelectedChannel.VIDPID);
                                if (descriptions != null)
                                {
                                    Mx5SettingVidPid VidpidSetting = (Mx5SettingVidPid)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID, Mx5SettingVidPid.SETTING_NO));
                                    // This comparison dereferences FicManager, so this path
                                    // assumes a FIC manager exists, as it does when reached from
                                    // UpdateUI_UsbChannelSelectorComboBox.
                                    if (SelectedChannel.VIDPID == FicManager.VIDPID0)
                                    {
                                        ChannelInfoComboBox.Items.Add(String.Empty);
                                    }
                                    foreach (string channel in descriptions)
                                    {
                                        ChannelInfoComboBox.Items.Add(channel);
                                    }
                                    ChannelInfoComboBox.SelectedIndex = 0;
                                    // In this branch the list is enabled regardless of how many
                                    // items it holds.
                                    ChannelInfoComboBox.Enabled = true;
                                }
                            }
                        }
                    }
                }


            }

            private void UpdateUI_UsbChannelSelectorGroupBox()
            {

            }



            private void UpdateUI_UsbChannelSelectorComboBox()
            {
                // The selector is rebuilt only when a FIC manager exists; otherwise its items are
                // left untouched.
                if (FicManager != null)
                {
                    UsbChannelSelectorComboBox.Items.Clear();
                    UsbChannelSelectorComboBox.Enabled = true;
                    Mx5SettingHwId h = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingHwId.SETTING_ID, Mx5SettingHwId.SETTING_NO));
                    // FicManager.VIDPID is always added first, with its configured name when one
                    // exists and unnamed otherwise.
                    string name = XmlConfig.GetChannelName(FicManager.VIDPID);
                    if (name != null && name != string.Empty)
                    {
                        UsbChannelSelectorComboBox.Items.Add(new Mx5VidPid(FicManager.VIDPID, name));
                    }
                    else
                    {
                        UsbChannelSelectorComboBox.Items.Add(new Mx5VidPid(FicManager.VIDPID));
                    }
                    //if the HYDRA's PID is not the same as the hubs PID.
                    //If the PIDs differ that means there is more than a single channel.
                    if (FicManager.VIDPID != FicManager.VIDPID0)
                    {
                        name = XmlConfig.GetChannelName(FicManager.VIDPID0);
                        if (name != null && name != string.Empty)
                        {
                            UsbChannelSelectorComboBox.Items.Add(new Mx5VidPid(FicManager.VIDPID0, name));
                        }
                        else
                        {
                            UsbChannelSelectorComboBox.Items.Add(new Mx5VidPid(FicManager.VIDPID0));
                        }
                    }
                    // Extra channels other than VIDPID are added only when the XML config has a
                    // name for them. Unnamed extra channels are skipped, while the first two
                    // entries are added even without a name.
                    if (FicManager.VIDSPIDS != null)
                    {
                        for (int i = 0; i < FicManager.VIDSPIDS.Count; i++)
                        {
                            if (FicManager.VIDSPIDS[i] != FicManager.VIDPID)
                            {
                                name = XmlConfig.GetChannelName(FicManager.VIDSPIDS[i]);
                                if (name != null && name != string.Empty)
                                {
                                    UsbChannelSelectorComboBox.Items.Add(new Mx5VidPid(FicManager.VIDSPIDS[i], name));
                                }
                            }
                        }
                        // Index 0, which is FicManager.VIDPID, is selected only when VIDSPIDS is
                        // non-null; otherwise the selection is left unset.
                        UsbChannelSelectorComboBox.SelectedIndex = 0;
                        UsbChannelSelectorComboBox.Enabled = true;
                    }
                    // This runs last so the channel info list reads the selection made above.
                    UpdateUI_ChannelInfoComboBox();
                }
            }

            private void UpdateUI_IndependantUsbModulesGroupBox()
            {

            }

            private void UpdateUI_DeviceOutputControlGroupBox()
            {

            }
            private void UpdateUI_ModuleInformationGroupBox()
            {

            }
            private void UpdateUI_ModuleInformationLabel()
            {
                // Appends model, hardware ID, channel number and version text to the two labels.
                // The three settings are fetched independently, and each one missing only drops or
                // replaces its own part.
                Mx5SettingHwId Hwid = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingHwId.SETTING_ID, Mx5SettingHwId.SETTING_NO));
                Mx5SettingVidPid Vidpid = (Mx5SettingVidPid)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID, Mx5SettingVidPid.SETTING_NO));
                Mx5SettingAppId Appid = (Mx5SettingAppId)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingAppId.SETTING_ID, Mx5SettingAppId.SETTING_NO));
                if (Hwid != null)
                {
                    // The model name is looked up by the hardware ID bytes first, falling back to
                    // the client's VIDPID when that lookup returns null.
                    string name = XmlConfig.GetDeviceName(Hwid.BYTES);
                    if (name == null)
                    {
                        name = XmlConfig.GetDeviceName(CliClient.VIDPID);
                    }
                    ModuleInformation1Label.Text += "Model: " + name;
                    // The HWID bytes are shown as UTF-8 text.
                    ModuleInformation2Label.Text += "Hardware ID: " + System.Text.Encoding.UTF8.GetString(Hwid.HWID);
                }
                else
                {
                    // Without a hardware ID setting, the model comes from the client's VIDPID and
                    // the ID is shown as the placeholder "XXXX".
                    ModuleInformation1Label.Text += "Model: " + XmlConfig.GetDeviceName(CliClient.VIDPID);
                    ModuleInformation2Label.Text += "Hardware ID: " + "XXXX";
                }
                if (Vidpid != null)
                {
                    // The channel number is the low 16 bits of VIDPID as four hex digits; for
                    // example, 0x12345678 gives "5678".
                    ModuleInformation2Label.Text += "                 Channel Number: " + (Vidpid.VIDPID & 0xffff).ToString("X4");
                }
                if (Appid != null)
                {
                    ModuleInformation2Label.Text += "                 BOS Version: " + Appid.VERSION;
                }
            }
        }
    }
}
