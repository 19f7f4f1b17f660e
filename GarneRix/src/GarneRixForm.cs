/*
 * Opens, shows, reloads and closes a device unit of one or two devices for the main form.
 * OpenDevice stores the unit in SelectedCliUnit and opens a client per device through CliUi. It
 * binds each client to a settings panel or a firmware-update panel, depending on whether the
 * device is in boot-load, then calls InitDevice. UpdateSelectedDeviceDetails, FileSetDeviceDetails
 * and QuicksetDeviceDetails fill labels, check boxes and tab pages from hardware IDs, device
 * settings or XmlConfig. CloseDevice closes every client and drops the selection. ReopenDevice
 * closes the unit, waits, builds a new CliUi and reopens the unit whose serial numbers match the
 * old ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using DraveDor.Mx5Xml;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using Mx5Manager.Mx5Settings;
using CydaNex;
using CydaNex.CydaNexService;
 


namespace GarneRix
{
    public partial class GarneRixForm : Form
    {

        private void btnDebug_Click(object sender, EventArgs e)
        {
        }

        
        private void btnDebugCmdLine_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Pressing Enter in the command box runs the command-line button handler with the same
        /// sender and key arguments. Other keys are ignored.
        /// </summary>
        private void debugCmdTextBox_KeyDown(Object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                btnDebugCmdLine_Click(sender, e);
            }
        }

        private void btnDebugClear_Click(object sender, EventArgs e)
        {
        }

        private void btnDebugTest_Click(object sender, EventArgs e)
        {
        }

        private void debugListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private void btnDebugTestXML_Click(object sender, EventArgs e)
        {
        }

        #region OPEN DEVICE CLICKED
        /// <summary>
        /// SelectedCliUnit is set before the checks below, so an empty or null unit still replaces
        /// the earlier selection, but UnitClosed and InitDevice are then left untouched.
        /// </summary>
        private void OpenDevice(CydaNexUnit CliUnit)
        {
            SelectedCliUnit = CliUnit;
            CydaNexClient client;

            if (SelectedCliUnit == null || SelectedCliUnit.CLIDEVICES == null || SelectedCliUnit.CLIDEVICES.Count == 0)
            {
                return;
            }

            // The first device feeds the first pair of panels, ModuleSettingUI1 and one
            // firmware-update panel chosen by DEVICE_TYPE.
            client = CliUi.OpenClient(SelectedCliUnit.CLIDEVICES[0]);
            if (client != null)
            {
                // The opened client is stored on the device, where later calls such as
                // FileSetDeviceDetails and CloseDevice reach it.
                SelectedCliUnit.CLIDEVICES[0].CLIENT = client;
                // A boot-load client can only take firmware, so it goes to the firmware panel for
                // its type and the settings panel is unbound. Type 1 uses ModuleFwupUI1, type 2
                // uses ModuleSrlFwupUi, and any other type binds no firmware panel.
                if (client.ISBOOTLOAD)
                {
                    switch (client.DEVICE_TYPE)
                    {
                        case 1:
                            ModuleFwupUI1.BindClient(client);
                            break;
                        case 2:
                            ModuleSrlFwupUi.BindClient(client);
                            break;
                        default:
                            break;

                    }
                    ModuleSettingUI1.BindClient(null);

                }
                else
                {
                    // A running client is bound for settings, and the firmware panel of its type
                    // is unbound so it holds no stale client.
                    ModuleSettingUI1.BindClient(client);
                    switch(client.DEVICE_TYPE)
                    {
                        case 1:
                            ModuleFwupUI1.BindClient(null);
                            break;
                        case 2:
                            ModuleSrlFwupUi.BindClient(null);
                            break;
                        default:
                            break;
                    }
                }
            }
            
            // The second device feeds ModuleSettingUI2 and ModuleFwupUI2, with no DEVICE_TYPE
            // switch.
            if (SelectedCliUnit.CLIDEVICES.Count > 1 )
            {
                client = CliUi.OpenClient(SelectedCliUnit.CLIDEVICES[1]);
                if (client != null)
                {
                    SelectedCliUnit.CLIDEVICES[1].CLIENT = client;
                    if (client.ISBOOTLOAD)
                    {
                        ModuleFwupUI2.BindClient(client);
                        ModuleSettingUI2.BindClient(null);
                    }
                    else
                    {
                        ModuleSettingUI2.BindClient(client);
                    }
                }
            }
            else
            {
                // A unit with one device leaves both second-device panels unbound.
                ModuleSettingUI2.BindClient(null);
                ModuleFwupUI2.BindClient(null);
            }
            UnitClosed = false;

            // InitDevice runs even when OpenClient returned null for a device; in that case the
            // panels for that device keep their earlier bindings.
            InitDevice();
        }


        
        /// <summary>
        /// UnitClosed is set before any client is closed. Each device's client is closed through
        /// the current CliUi, then the selection is cleared. The panels are not unbound here.
        /// </summary>
        private void CloseDevice()
        {
            UnitClosed = true;

            if (SelectedCliUnit != null)
            {
                foreach (CydaNexDevice CliDevice in SelectedCliUnit.CLIDEVICES)
                {
                    CliUi.CloseClient(CliDevice);
                }
                SelectedCliUnit = null;
            }
        }

        private void MainExitButton_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region SELECTED DEVICE

        /// <summary>
        /// Only the module check boxes are reset. The Quickset and settings-file buttons and the
        /// tab pages keep their state.
        /// </summary>
        public void clearSelectedModuleDetails()
        {
            MainMAGEnabledCheckBox.Checked = false;
            MainRFIDHFEnabledCheckBox.Checked = false;
            MainSmartCardEnabledCheckBox.Checked = false; ;
            MainBarcodeEnabledCheckBox.Checked = false; ;
            MainRFIDLFEnabledCheckBox.Checked = false; ;
            MainIButtonEnabledCheckBox.Checked = false;
            MainRFIDDualEnabledCheckBox.Checked = false;
            MainFingerprintEnabledCheckBox.Checked = false;
        }
        #region UpdateSelectedDeviceDetail
 		///<summary>
        /// Set the Selected Device Details from the selected unit
        ///</summary>
        private void UpdateSelectedDeviceDetails(CydaNexUnit CliUnit)
        {
            // Clearing first keeps flags from a previously selected unit from carrying over,
            // because the code below only ever sets check boxes to true.
            clearSelectedModuleDetails();

            SelectedCliUnit = CliUnit;
            // A null unit gives an empty model name here and returns at the test below.
            String model = CliUnit == null ? null : CliUnit.GetName(XmlConfig);
            SelectedDeviceModelLabel.Text = "Model: " + model;

            if (CliUnit == null || CliUnit.CLIDEVICES.Count == 0)
            {
                Console.WriteLine("Selected Device did not contain any CliUnits");
                return;
            }

            // For two devices, XmlConfig chooses which device's hardware ID is shown, and the
            // result is shown as is.
            if (CliUnit.CLIDEVICES.Count > 1)
            {
                byte[] ClientHWID1 = CliUnit.CLIDEVICES[0].HWID;
                byte[] ClientHWID2 = CliUnit.CLIDEVICES[1].HWID;
                String primaryHWID = XmlConfig.GetPrimaryDeviceHwId(ClientHWID1, ClientHWID2);
                SelectedDeviceHWIDLabel.Text = "Hardware ID: " + primaryHWID;

            }
            else
            {
                
                // For one device, the bytes are read as text in the default encoding, and
                // everything except hex digits, spaces and hyphens is stripped.
                byte[] ClientHWID = CliUnit.CLIDEVICES[0].HWID;
                if (ClientHWID != null && ClientHWID.Length >= 4)
                {
                    string s_hwid = Encoding.Default.GetString(ClientHWID, 0, ClientHWID.Length);
                    s_hwid = Regex.Replace(s_hwid, "[^A-Fa-f0-9 -]", "");
                    // An 8-character result is kept whole. Any other length of 4 or more keeps its
                    // first 4 characters, for example "12AB34" becomes "12AB". Fewer than 4 shows
                    // an empty ID.
                    if (s_hwid.Length != 8 && s_hwid.Length >= 4)
                    {
                        s_hwid = s_hwid.Substring(0, 4);
                    }
                    else if (s_hwid.Length < 4)
                    {
                        s_hwid = "";
                    }
                    SelectedDeviceHWIDLabel.Text = "Hardware ID: " + s_hwid;
                }
                else
                {
                    Console.WriteLine("Could not retrieve selected device's hardware ID");
                    SelectedDeviceHWIDLabel.Text = "Hardware ID: ";
                }
                
            }

            // A second pass over every device sets the module flags. A device with no hardware ID
            // adds nothing.
            foreach (CydaNexDevice CliDevice in SelectedCliUnit.CLIDEVICES)
            {
                byte[] ClientHWID = CliDevice.HWID;
                if (ClientHWID == null)
                {
                    continue;
                }
                // An 8-byte ID is read as 8 ASCII hex digits packed with bit fields. Bits 21–23
                // mean MSR, bits 18–20 barcode, bits 15–17 fingerprint, and bits 12–14 hold an
                // RFID code. For example, "00E01000" gives 0xE01000: the MSR bits are set and the
                // RFID code is 1, so MAG and RFID HF are checked.
                if (ClientHWID.Length == 8)
                {

                    mainTabControl.TabPages.Remove(SettingsFileDummyTabPage);
                    // Convert.ToInt32 with base 16 throws a FormatException if the eight
                    // characters are not all hex digits.
                    int HWIDNum = Convert.ToInt32(Encoding.ASCII.GetString(ClientHWID, 0, ClientHWID.Length), 16);
                    if ((HWIDNum & 0xE00000) != 0)
                    {
                        MainMAGEnabledCheckBox.Checked = true;
                    }
                    if ((HWIDNum & 0x1C0000) != 0)
                    {
                        // A barcode module found this way hides and disables both the Quickset and
                        // settings-file buttons.
                        MainQuicksetButton.Visible = false;
                        MainQuicksetButton.Enabled = false;
                        MainSettingsFileButton.Visible = false;
                        MainSettingsFileButton.Enabled = false;
                        MainBarcodeEnabledCheckBox.Checked = true;
                    }
                    if ((HWIDNum & 0x038000) != 0)
                    {
                        MainFingerprintEnabledCheckBox.Checked = true;
                        mainTabControl.TabPages.Add(FingerprintTabPage);
                    }

                    // The RFID code maps as follows: 1 or 2 means HF, 3 means dual, and 4 means
                    // LF. A value of 0 or 5–7 sets no RFID flag. The later plain "if" cannot
                    // collide with the earlier branches, because the values are distinct.
                    int RFIDHWID = HWIDNum & 0x7000;
                    RFIDHWID >>= 12;
                    if (RFIDHWID == 1 || RFIDHWID == 2)
                    {
                        MainRFIDHFEnabledCheckBox.Checked = true;
                    }
                    else if (RFIDHWID == 3)
                    {
                        MainRFIDDualEnabledCheckBox.Checked = true;
                        mainTabControl.TabPages.Add(RFIDDualTabPage);
                    }
                    if (RFIDHWID == 4)
                    {
                        MainRFIDLFEnabledCheckBox.Checked = true;
                    }

                }
                else
                {
                    // When a unit has two devices, this loop runs once per device. The tab page is
                    // only added when not already present, and the flags from both devices add
                    // up.
                    if (!mainTabControl.TabPages.Contains(SettingsFileDummyTabPage))
                    {
                        mainTabControl.TabPages.Add(SettingsFileDummyTabPage);
                    }
                    MainSettingsFileButton.Visible = true;
                    MainSettingsFileButton.Enabled = true;

                    // IDs of any other length are looked up in XmlConfig as a config series, whose
                    // module types set the flags, tab pages and Quickset button.
                    Mx5XmlConfigSeries ConfigSeries = XmlConfig.GetConfigSeries(ClientHWID);
                    if (ConfigSeries != null)
                    {
                        if (ConfigSeries.HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.RFID_HF))
                        {
                            MainRFIDHFEnabledCheckBox.Checked = true;
                        }
                        if (ConfigSeries.HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.RFID_LF))
                        {
                            MainRFIDLFEnabledCheckBox.Checked = true;
                        }
                        if (ConfigSeries.HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.SMART_CARD))
                        {
                            MainSmartCardEnabledCheckBox.Checked = true;
                        }
                        if (ConfigSeries.HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.I_BUTTON))
                        {
                            MainIButtonEnabledCheckBox.Checked = true;
                        }
                        if (ConfigSeries.HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.FINGERPRINT))
                        {
                            MainFingerprintEnabledCheckBox.Checked = true;
                            mainTabControl.TabPages.Add(FingerprintTabPage);
                        }
                        if (ConfigSeries.HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.RFID_DUAL))
                        {
                            MainRFIDDualEnabledCheckBox.Checked = true;
                            mainTabControl.TabPages.Add(RFIDDualTabPage);
                        }
                        if (ConfigSeries.HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.BARCODE_QUICKSET))
                        {
                            if (!mainTabControl.TabPages.Contains(QuicksetDummyTabPage))
                            {
                                mainTabControl.TabPages.Add(QuicksetDummyTabPage);
                            }
                            MainQuicksetButton.Visible = true;
                            MainQuicksetButton.Enabled = true;
                            MainBarcodeEnabledCheckBox.Checked = true;
                        }
                        if (ConfigSeries.HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.MSR))
                        {
                            MainMAGEnabledCheckBox.Checked = true;
                        }
                    }
                    else
                    {
                        Console.WriteLine("UpdateSelectedDeviceDetails XmlConfig.GetConfigSeries returned null.");
                    }
                }
            }
         }
        #endregion



        #region Load Setting file, Quickset file to form & in memory
        #region Pass in file_path
        /// <summary>
        /// Reads device details for the settings-file pages from the device whose page is selected
        /// in DeviceTabControl: page 1 uses device 0 and page 2 uses device 1. It also records the
        /// matching settings panel in LastModuleSelected. A boot-load client stops the method
        /// before any label is filled.
        /// </summary>
        private void FileSetDeviceDetails()
        {
            CydaNexClient client = null;
            if (SelectedCliUnit == null || SelectedCliUnit.CLIDEVICES[0] == null)
            {
                return;
            }

            if (DeviceTabControl.SelectedTab == ModuleTabPage_1)
            {
                client = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]);
                LastModuleSelected = ModuleSettingUI1;

                if(client != null && client.ISBOOTLOAD)
                {
                    // The device tab is kept on the boot-load module's page, and the file labels
                    // keep their old text.
                    DeviceTabControl.SelectedTab = ModuleTabPage_1;

                    return;
                }

            }
            else if (DeviceTabControl.SelectedTab == ModuleTabPage_2)
            {
                client = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[1]);
                LastModuleSelected = ModuleSettingUI2;

                if (client != null && client.ISBOOTLOAD)
                {
                    DeviceTabControl.SelectedTab = ModuleTabPage_2;

                    return;
                }

            }
            else
            {
                // Selected once this Enter handler has returned: Mono shows the page being entered
                // after the handler, over any page selected in it.
                BeginInvoke(new Action(() => mainTabControl.SelectedTab = DeviceSettingsTabPage));
                return;
            }
            if (client != null)
            {
                // The value from getMaster picks where the details come from. A value of 1 uses
                // the client's app and system settings, 2 uses its serial profile, and any other
                // value changes nothing.
                int connectionType = client.SERVER.DEVICEMANAGER.getMaster();
                if (connectionType == 1)
                {
                    // This writes the client back to the device it was fetched for.
                    SelectedCliUnit.CLIDEVICES[LastModuleSelected == ModuleSettingUI2 ? 1 : 0].CLIENT = client;

                    Mx5SettingFn settingFn = (Mx5SettingFn)Mx5SettingFactory.GetSetting(client.APPSETTINGS, new Mx5SettingKey(Mx5SettingFn.SETTING_ID, Mx5SettingFn.SETTING_NO));
                    Mx5SettingBl3Id settingBl3IdTest = (Mx5SettingBl3Id)Mx5SettingFactory.GetSetting(client.SYSSETTINGS, new Mx5SettingKey(Mx5SettingBl3Id.SETTING_ID, Mx5SettingBl3Id.SETTING_NO));
                    Mx5SettingHwId settingHwId = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(client.SYSSETTINGS, new Mx5SettingKey(Mx5SettingHwId.SETTING_ID, Mx5SettingHwId.SETTING_NO));
                    Mx5SettingVidPid settingVidPid = (Mx5SettingVidPid)Mx5SettingFactory.GetSetting(client.APPSETTINGS, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID, Mx5SettingVidPid.SETTING_NO));
                    Mx5SettingAppId settingAppId = (Mx5SettingAppId)Mx5SettingFactory.GetSetting(client.APPSETTINGS, new Mx5SettingKey(Mx5SettingAppId.SETTING_ID, Mx5SettingAppId.SETTING_NO));
        
                    Mx5Fn rfidRWFn = null;
                    if (settingFn != null)
                    {
                        // Function 11 in the function setting marks the device as having RFID
                        // read/write.
                        rfidRWFn = settingFn.GetFn(11);
                    }

                    // If the system settings hold no hardware-ID entry, one is built from the ID
                    // read straight from the client.
                    if (settingHwId == null)
                    {
                        settingHwId = new Mx5SettingHwId(client.RetrieveHwId());
                    }
                    // The model name is looked up by hardware-ID bytes first and by VID/PID only
                    // when that lookup gives null.
                    string deviceName = XmlConfig.GetDeviceName(((Mx5SettingVal)settingHwId).BYTES);
                    if (deviceName == null)
                    {
                        deviceName = XmlConfig.GetDeviceName(client.VIDPID);
                    }
                    FileDeviceModelLabel.Text = "Model: " + deviceName;
                    SaveDeviceModelLabel.Text = FileDeviceModelLabel.Text;
                    FileDeviceHWIDLabel.Text = "Device Hardware ID: " + Encoding.UTF8.GetString(settingHwId.HWID);
                    SaveDeviceHWIDLabel.Text = FileDeviceHWIDLabel.Text;

                    if (settingVidPid != null)
                    {
                        // Only the low 16 bits of VIDPID are shown, as four hex digits. For
                        // example, 0x0C2E1234 shows as "1234".
                        FileDeviceChannelNumLabel.Text = "Channel Number: " + (settingVidPid.VIDPID & 0xFFFF).ToString("X4");
                        SaveDeviceChannelLabel.Text = FileDeviceChannelNumLabel.Text;
                    }

                    if (settingAppId != null)
                    {
                        FileDeviceOSVerLabel.Text = "BOS Ver: " + settingAppId.VERSION;
                        SaveDeviceOSVerLabel.Text = FileDeviceOSVerLabel.Text;
                    }

                    if (rfidRWFn != null)
                    {
                        deviceHasRFIDRW = true;
                    }

                    // Saving a settings file is enabled only once one of the two detail paths has
                    // filled the labels.
                    BrowseSaveSettingFileBtn.Enabled = true;
                }
                else if (connectionType == 2)
                {
                    
                    if (client.SRLPROFILE != null)
                    {
                        string deviceName = XmlConfig.GetDeviceName(client.SRLPROFILE.HWID);
                        // For serial connections, the HWID bytes are shown as uppercase hex
                        // without separators; for example, bytes 0x12 and 0xAB give "12AB". The
                        // BOS version comes from XmlConfig for that HWID, not from the device.
                        string hwid = BitConverter.ToString(client.SRLPROFILE.HWID).Replace("-", string.Empty);
                        string appVersion = XmlConfig.GetDeviceFirmwareVersion(client.SRLPROFILE.HWID);

                        FileDeviceModelLabel.Text = "Model: " + deviceName;
                        FileDeviceHWIDLabel.Text = "Device Hardware ID: " + hwid;
                        FileDeviceChannelNumLabel.Text = "Channel Number: " + client.SRLPROFILE.CHANNEL_PID;
                        FileDeviceOSVerLabel.Text = "BOS Ver: " + appVersion;

                        SaveDeviceModelLabel.Text = FileDeviceModelLabel.Text;
                        SaveDeviceHWIDLabel.Text = FileDeviceHWIDLabel.Text;
                        SaveDeviceChannelLabel.Text = FileDeviceChannelNumLabel.Text;
                        SaveDeviceOSVerLabel.Text = FileDeviceOSVerLabel.Text;

                        BrowseSaveSettingFileBtn.Enabled = true;

                    }
                   
                }
            }
        }
    
        #endregion
        #endregion

        #region Load Quickset file to form & in memory
        #region Pass in file_path
        /// <summary>
        /// Fills the quick-setup labels, using a fresh read of each device's app file for function
        /// list, channel and version, while the hardware ID still comes from the client's stored
        /// system settings.
        /// </summary>
        private void QuicksetDeviceDetails()
        {
            if (SelectedCliUnit == null)
            {
                return;
            }
            foreach (CydaNexDevice CliDevice in SelectedCliUnit.CLIDEVICES)
            {
                CydaNexClient client = CliUi.GetClient(CliDevice);
                // App settings are read again first, so the function list reflects the device
                // as it is now; the client keeps the settings that the open setting pages edit.
                // Only devices with function 3 fill in the quick-setup labels. With two such
                // devices, the last one wins.
                List<Mx5Setting> appSettings = Mx5SettingFactory.File2Settings(client.RetrieveAppFile());
                Mx5SettingFn settingFn = (Mx5SettingFn)Mx5SettingFactory.GetSetting(appSettings, new Mx5SettingKey(Mx5SettingFn.SETTING_ID, Mx5SettingFn.SETTING_NO));
                if (settingFn != null && settingFn.GetFn(3) != null)
                {
                    Mx5SettingHwId settingHwId = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(client.SYSSETTINGS, new Mx5SettingKey(Mx5SettingHwId.SETTING_ID, Mx5SettingHwId.SETTING_NO));
                    Mx5SettingVidPid settingVidPid = (Mx5SettingVidPid)Mx5SettingFactory.GetSetting(appSettings, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID, Mx5SettingVidPid.SETTING_NO));
                    Mx5SettingAppId settingAppId = (Mx5SettingAppId)Mx5SettingFactory.GetSetting(appSettings, new Mx5SettingKey(Mx5SettingAppId.SETTING_ID, Mx5SettingAppId.SETTING_NO));

                    // As in FileSetDeviceDetails, a missing hardware-ID setting is rebuilt from
                    // the ID read from the client.
                    if (settingHwId == null)
                    {
                        settingHwId = new Mx5SettingHwId(client.RetrieveHwId());
                    }
                    string deviceName = XmlConfig.GetDeviceName(((Mx5SettingVal)settingHwId).BYTES);
                    if (deviceName == null)
                    {
                        deviceName = XmlConfig.GetDeviceName(client.VIDPID);
                    }
                    QuicksetDeviceModelLabel.Text = "Model: " + deviceName;
                    QuicksetSaveModelLabel.Text = QuicksetDeviceModelLabel.Text;
                    QuicksetDeviceHWIDLabel.Text = "Device Hardware ID: " + Encoding.UTF8.GetString(settingHwId.HWID);
                    QuicksetSaveHWIDLabel.Text = QuicksetDeviceHWIDLabel.Text;
                    if (settingVidPid != null)
                    {
                        // The channel is the low 16 bits of VIDPID in four hex digits, the same as
                        // on the settings-file page.
                        QuicksetDeviceChannelNumLabel.Text = "Channel Number: " + (settingVidPid.VIDPID & 0xFFFF).ToString("X4");
                        QuicksetSaveChannelNumLabel.Text = QuicksetDeviceChannelNumLabel.Text;
                    }
                    if (settingAppId != null)
                    {
                        QuicksetDeviceOSVerLabel.Text = "BOS Ver: " + settingAppId.VERSION;
                        QuicksetSaveOSVerLabel.Text = QuicksetDeviceOSVerLabel.Text;
                    }
                    // This method only enables the save button; a unit with no function-3 device
                    // leaves it as it was.
                    QuicksetSaveBarcodeBtn.Enabled = true;

                }
            }
        }
        #endregion
        #endregion
        #endregion
        #region Clear everything
        /// <summary>
        /// Resets the selected-device labels to their empty captions and unticks the module check
        /// boxes. The tab pages and buttons are left as they are.
        /// </summary>
        public void ClearSelectedDeviceDetails()
        {
            SelectedDeviceModelLabel.Text = "Model:";
            SelectedDeviceHWIDLabel.Text = "Hardware ID:";
            SelectedDeviceStatusLabel.Text = "";
            SelectedDeviceBatteryLabel.Text = "";

            MainMAGEnabledCheckBox.Checked = false;
            MainRFIDHFEnabledCheckBox.Checked = false;
            MainSmartCardEnabledCheckBox.Checked = false; ;
            MainBarcodeEnabledCheckBox.Checked = false; ;
            MainRFIDLFEnabledCheckBox.Checked = false; ;
            MainRFIDDualEnabledCheckBox.Checked = false;
            MainFingerprintEnabledCheckBox.Checked = false; ;
        }
        /// <summary>
        /// Returns the read-file page to empty captions and disables flashing, so no earlier file
        /// stays ready to flash.
        /// </summary>
        public void clearFileTabDetails()
        {
            ReadFileModelLabel.Text = "Model:";
            ReadFileHWIDLabel.Text =  "Device Hardware ID:";
            ReadFileChannelNumLabel.Text = "Channel Number:";
            ReadFileOSVersLabel.Text = "BOS Ver:";

            ReadSettingsDescriptionTextBox.Text = string.Empty;
            FileOpenPathTextBox.Text = string.Empty;
            FlashSettingsFileBtn.Enabled = false;
        }
        /// <summary>
        /// Resets the dummy settings-file page's captions, description and path.
        /// </summary>
        public void clearDummyFileDetails()
        {
            FileDummyModelLabel.Text = "Model:";
            FileDummyHWIDLabel.Text = "Device Hardware ID:";
            FileDummyChannelNumLabel.Text = "Channel Number:";
            FileDummyOSVerLabel.Text = "BOS Ver:";

            FileDummyDescriptionTextBox.Text = string.Empty;
            FileDummyPathTextBox.Text = string.Empty;
        }
        #endregion

        #region Reopen Device
        private void ReopenDeviceWait()
        {
            // The worker only waits about 15 seconds. It never calls ReportProgress, so the
            // progress handler does not run. The wait form is shown on the UI thread and closed
            // when the worker completes.
            BackgroundWorker bw = new BackgroundWorker { WorkerReportsProgress = true};

            // The wait form is shown modeless, so this method returns while the worker is still
            // running, and the caller is not blocked.
            GarneRixWait w = new GarneRixWait();
            w.StartPosition = FormStartPosition.CenterParent;
            w.Show();

            bw.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs args)
            {
                // Fifteen one-second sleeps give the roughly 15-second wait.
                for (int i = 1; i<= 15; i++)
                { 
                    System.Threading.Thread.Sleep(1000);
                }
                return;
            });

            bw.ProgressChanged += new ProgressChangedEventHandler(
            delegate (object o, ProgressChangedEventArgs args)
            {
                this.label1.Text = string.Format("{0}% Completed", args.ProgressPercentage);
            });
           
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object o, RunWorkerCompletedEventArgs args)
            {
                w.Close();
                this.label1.Text = "Finished!";

            });

            bw.RunWorkerAsync();
        }
        /// <summary>
        /// Closes the selected unit, waits, then searches a new CydaNexUI's unit list for a unit
        /// whose devices carry the old serial numbers and opens it. It returns true only when such
        /// a unit was found and opened.
        /// </summary>
        private bool ReopenDevice()
        {
            
            ReopenFlag = true;
            // Serial numbers are copied before CloseDevice, which sets SelectedCliUnit to null.
            List<String> SNList = new List<String>();
            
            foreach (CydaNexDevice CliDevice in this.SelectedCliUnit.CLIDEVICES)
            {
                SNList.Add(CliDevice.SN);
            }

            CloseDevice();

            // ReopenFlag stays true through the close and the 15000 ms delay, and is cleared
            // before the new scan.
            DelayMS(15000);
            ReopenFlag = false;
            // A new CydaNexUI replaces the old one, so the unit list and any clients opened
            // afterwards come from it.
            CliUi = new CydaNexUI(); 

            CydaNexUnit FoundCliUnit = null;
            // The break at the end of the body makes this loop run once: when no unit matches, the
            // method returns false without scanning again.
            while (FoundCliUnit == null)
            {
                List<CydaNexUnit> CliUnitList = CliUi.GetUnitList();
                // A null unit list returns false with the old unit already closed and
                // SelectedCliUnit null.
                if (CliUnitList == null) return false;
           
                foreach (CydaNexUnit TestCliU in CliUnitList)
                {
                    // A unit matches when every one of its devices has a serial number in SNList.
                    // A unit with no devices never matches. For example, with SNList {A, B},
                    // devices {B, A} match, while {A, C} fail at C.
                    bool FullMatch = false;
                    if (TestCliU.CLIDEVICES.Count > 0)
                    {
                        foreach (CydaNexDevice TestCliDevice in TestCliU.CLIDEVICES)
                        {
                            FullMatch = false;
                            foreach (String String1 in SNList)
                            {
                                if (String.Compare(TestCliDevice.SN, String1) == 0)
                                {
                                    FullMatch = true;
                                    break;
                                }
                            }
                            if (FullMatch == false) break;
                        }
                    }
                    if (FullMatch == true)
                    {
                        // The new unit is filled in SNList order, so its devices keep the old
                        // device order whatever order the scan returned. A serial number with no
                        // device in the unit is skipped.
                        FoundCliUnit = new CydaNexUnit();
                        foreach (String String1 in SNList)
                        {
                            foreach (CydaNexDevice TestCliDevice in TestCliU.CLIDEVICES)
                            {
                                if (String.Compare(TestCliDevice.SN, String1) == 0)
                                {
                                    FoundCliUnit.Add(TestCliDevice);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
                break;
            }
            // wasReopened is set before OpenDevice, which binds the panels and runs InitDevice for
            // the found unit.
            if (FoundCliUnit != null)
            {
                wasReopened = true;
                OpenDevice(FoundCliUnit);
                return true;
            }
            else 
            {
                return false;
            }

        }
        #endregion
    }
}
