/*
 * Handles USB add and remove events, writes and reads device settings files, and keeps the form's
 * buttons and tabs in step with the selected tab. A USB removal is answered according to the main
 * tab on show: either the device is closed and the main view rebuilt through CloseDevice and
 * InitMain, or a running device-list scan is cancelled. Settings files hold a List<object> written
 * with BinaryFormatter; BrowseSettingsFile routes to saving, loading or preview-only reading.
 * SelectSettingsFile stages what it reads in the form's file* fields, and only after a hardware ID
 * match; flashFileToDevice later writes those staged values to the selected module and clears
 * them. The selection must therefore happen before the flash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CydaNex;
using CydaNex.CydaNexService;
using Mx5Cpp;
using Mx5Manager;
using GarneRix.Properties;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        /// <summary>
        /// Waits the given number of milliseconds behind a modal wait form; the delay itself runs
        /// on WaitBackgroundWorker, which receives ms as its argument.
        /// </summary>
        private void bufferMS(int ms)
        {
            // The worker must start before ShowDialog, because ShowDialog blocks this method until
            // the wait form is closed.
            WaitBackgroundWorker.RunWorkerAsync(ms);

            // The wait form is created once and reused on every later call.
            if (UtilWaitForm == null)
                UtilWaitForm = new GarneRixWait();

            UtilWaitForm.Buffer();
            UtilWaitForm.ShowDialog();
        }

        /// <summary>
        /// Reacts to a USB removal according to the main tab on show. On the selector tab a busy
        /// scan is cancelled rather than the device being closed. The deviceWasRemoved flag is set
        /// only where DeviceRemoved confirmed that the selected unit is gone.
        /// </summary>
        private void Usb_DeviceRemoved()
        {
            // The settings-file and quick-set buttons are disabled whatever the scan state, so
            // that a unit that may be gone cannot be acted on.
            if (mainTabControl.SelectedTab == DeviceSelectorTabPage)
            {
                MainSettingsFileButton.Enabled = false;
                MainQuicksetButton.Enabled = false;
                // With no scan running the view can be rebuilt at once; otherwise the scan is
                // cancelled and the status text tells the user why.
                if (!DevicesListViewWorker.IsBusy)
                {
                    CloseDevice();
                    InitMain();
                }
                else
                {
                    MainRefreshCancelButton.Enabled = false;
                    ProgressStatusLabel.Text = "Mx5 device removed!";
                    DevicesListViewWorker.CancelAsync();
                }
            }
            else if (mainTabControl.SelectedTab == DeviceSettingsTabPage)
            {
                // While the wait worker runs, a removal on this tab is ignored entirely, so a
                // timed wait is not cut short by a device close.
                if (WaitBackgroundWorker.IsBusy == false)
                {
                    // The three firmware-upgrade tabs close the device on any removal, without
                    // asking DeviceRemoved whether the selected unit is really gone.
                    if (DeviceTabControl.SelectedTab == FwupTabPage_1 ||
                        DeviceTabControl.SelectedTab == FwupTabPage_2 ||
                        DeviceTabControl.SelectedTab == SrlFwupTabPage)
                    {
                        CloseDevice();
                        InitMain();
                    }
                    else if (WaitBackgroundWorker.IsBusy == false && DeviceRemoved())
                    {
                        deviceWasRemoved = true;
                        CloseDevice();
                        InitMain();
                    }
                }
            }
            else if (mainTabControl.SelectedTab == SettingsFileTabPage)
            {
                // Same rule as the settings tab without the firmware-tab shortcut: the device is
                // closed only if the wait worker is idle and the selected unit is no longer
                // listed.
                if (!WaitBackgroundWorker.IsBusy && DeviceRemoved())
                {
                    deviceWasRemoved = true;
                    CloseDevice();
                    InitMain();
                }
            }
            else if (mainTabControl.SelectedTab == FingerprintTabPage)
            {
                // The fingerprint and RFID dual tabs close on any removal without a check.
                CloseDevice();
                InitMain();
            }
            else if (mainTabControl.SelectedTab == RFIDDualTabPage)
            {
                CloseDevice();
                InitMain();
            }
            else
            {
                // Both branches close and rebuild the view; they differ only in whether
                // deviceWasRemoved is set.
                if (DeviceRemoved())
                {
                    deviceWasRemoved = true;
                    CloseDevice();
                    InitMain();
                }
                else
                {
                    CloseDevice();
                    InitMain();
                }
            }
        }

        /// <summary>
        /// An insertion does not start a scan. It only asks for a refresh when no scan is running,
        /// and it records the time of the insertion in DeviceInsertedTime.
        /// </summary>
        private void Usb_DeviceAdded()
        {
            if (!DevicesListViewWorker.IsBusy)
                ProgressStatusLabel.Text = "Refresh required";

            DeviceInsertedTime = DateTime.Now;
        }

        /// <summary>
        /// Returns true when the selected unit can no longer be found. A set ReopenFlag always
        /// gives false. A null selection, a first device of DEVICE_TYPE 2, or a null unit list all
        /// give true. Otherwise the serial number of the selected unit's first device is compared
        /// with the first device of each listed unit.
        /// </summary>
        private bool DeviceRemoved()
        {
            if (ReopenFlag)
                return false;

            if (SelectedCliUnit == null)
            {
                return true;
            }

            // DEVICE_TYPE 2 units are treated as removed without looking at the unit list.
            if (SelectedCliUnit.CLIDEVICES[0].CLIENT.DEVICE_TYPE == 2)
                return true;

            List<CydaNexUnit> CLIUnits = CliUi.GetUnitList();
            if (CLIUnits == null)
                return true;

            if (SelectedCliUnit == null || SelectedCliUnit.CLIDEVICES.Count == 0)
            {
                return true;
            }

            // Example: if the selected serial is "A1" and the list holds units with "B2" and "A1",
            // the second pass matches and the method returns false. Only the first device of each
            // listed unit is checked, so every listed unit needs at least one device.
            foreach (CydaNexUnit CLIUnit in CLIUnits)
            {
                if (String.Compare(SelectedCliUnit.CLIDEVICES[0].SN, CLIUnit.CLIDEVICES[0].SN) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Disables the group boxes and the close button together. enableUiControls turns the same
        /// three controls back on.
        /// </summary>
        private void disableUiControls()
        {
            FileButtonGroupBox.Enabled = false;
            DeviceButtonsGroupBox.Enabled = false;
            DeviceSettingsCloseButton.Enabled = false;
        }

        /// <summary>
        /// Also disables FlashSettingsFileBtn. enableFileTabControls does not turn it back on; only
        /// SelectSettingsFile enables it, after a hardware ID match.
        /// </summary>
        private void disableFileTabControls()
        {
            FileOpenPathTextBox.Enabled = false;
            SaveUserCommentsTextBox.Enabled = false;
            FlashSettingsFileBtn.Enabled = false;
            BrowseReadSettingsFileBtn.Enabled = false;
            BrowseSaveSettingFileBtn.Enabled = false;
        }

        /// <summary>
        /// Turns FileHelpButton on, a control that disableFileTabControls leaves alone.
        /// FlashSettingsFileBtn is left as it is.
        /// </summary>
        private void enableFileTabControls()
        {
            FileOpenPathTextBox.Enabled = true;
            SaveUserCommentsTextBox.Enabled = true;
            BrowseReadSettingsFileBtn.Enabled = true;
            BrowseSaveSettingFileBtn.Enabled = true;
            FileHelpButton.Enabled = true;
        }

        private void enableUiControls()
        {
            FileButtonGroupBox.Enabled = true;
            DeviceButtonsGroupBox.Enabled = true;
            DeviceSettingsCloseButton.Enabled = true;
        }

        /// <summary>
        /// Mode 1 saves the current module's settings, mode 2 loads a file for flashing, and mode 3
        /// only previews a file's details. Any other value does nothing.
        /// </summary>
        public void BrowseSettingsFile(int mode)
        {
            if (mode == 1)
            {
                SaveFileDialog SaveFileDialog = new SaveFileDialog();
                // The save dialog offers an all-files filter as well, with AddExtension adding
                // ".smd" when the user types no extension. The open dialogs accept only .smd.
                SaveFileDialog.Filter = "SMD (*.smd)|*.smd| All files (*.*)|*.*";
                SaveFileDialog.DefaultExt = "smd";
                SaveFileDialog.AddExtension = true;

                SaveSettingsFile(SaveFileDialog);
            }
            else if (mode == 2)
            {
                OpenFileDialog LoadFileDialog = new OpenFileDialog();
                LoadFileDialog.Filter = "SMD (*.smd)|*.smd";

                SelectSettingsFile(LoadFileDialog);
            }
            else if (mode == 3)
            {
                OpenFileDialog DummyFileDialog = new OpenFileDialog();
                DummyFileDialog.Filter = "SMD (*.smd)|*.smd";

                DummySelectSettingsFile(DummyFileDialog);
            }
        }

        /// <summary>
        /// Writes the settings of the module from LastModuleSelected.GetClient() to the chosen
        /// file. The device details come from the Save tab labels and the comment from
        /// SaveUserCommentsTextBox. Modules of other DEVICE_TYPE values, or of type 2 with no
        /// SRLPROFILE, leave the file untouched after the dialog.
        /// </summary>
        private void SaveSettingsFile(SaveFileDialog dialog)
        {
            CydaNexClient Module = LastModuleSelected.GetClient();

            // The warning comes before the dialog, so it shows even if the user then cancels.
            // Clearing deviceHasRFIDRW means it shows only once until that flag is set again.
            if (deviceHasRFIDRW)
            {
                MessageBox.Show("All module settings will be saved to the settings file except for the " + 
                    "RFID-HF-RW module." + Environment.NewLine + 
                    "The RFID-HF-RW module settings will not be saved due to security reasons.", 
                    "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Information);
                deviceHasRFIDRW = false;
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (Module.DEVICE_TYPE == 1)
                {
                    // The first list item is always a four-string array: model, HWID, OS version
                    // and channel. SelectSettingsFile and DummySelectSettingsFile read these
                    // strings back by index 0 to 3.
                    var DevInfo = new[] { SaveDeviceModelLabel.Text, SaveDeviceHWIDLabel.Text, SaveDeviceOSVerLabel.Text, SaveDeviceChannelLabel.Text };

                    // Type 1 files hold exactly four items: device info, system settings,
                    // application settings and the comment. SelectSettingsFile relies on this
                    // count of 4 to tell them apart.
                    List<object> FileDataList = new List<object>();
                    FileDataList.Add(DevInfo);
                    FileDataList.Add(Module.SYSSETTINGS);
                    FileDataList.Add(Module.APPSETTINGS);
                    FileDataList.Add(SaveUserCommentsTextBox.Text);

                    // FileMode.Create empties an existing file of the same name before writing.
                    using (Stream FileStream = File.Open(dialog.FileName, FileMode.Create))
                    {
                        var BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                        try
                        {
                            BinaryFormatter.Serialize(FileStream, FileDataList);
                        }
                        catch
                        {
                            MessageBox.Show("An error has occurred when saving the settings file.", "Error: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        FileSavePathTextBox.Text = Path.GetFullPath(dialog.FileName);
                        MessageBox.Show("Settings successfully saved.", "Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.None);
                    }
                }
                else if (Module.DEVICE_TYPE == 2 && Module.SRLPROFILE != null)
                {
                    var DevInfo = new[] { SaveDeviceModelLabel.Text, SaveDeviceHWIDLabel.Text, SaveDeviceOSVerLabel.Text, SaveDeviceChannelLabel.Text };

                    // Type 2 files hold exactly seven items: device info, the profile HWID, four
                    // setting blocks and the comment. SelectSettingsFile reads a count of 7 as
                    // this layout.
                    List<object> FileDataList = new List<object>();
                    // Settings2FilePrep runs before CURRENT_SETTINGS is read, so the four block
                    // entries are taken after that call has run.
                    Module.SRLPROFILE.Settings2FilePrep();
                    FileDataList.Add(DevInfo);
                    FileDataList.Add(Module.SRLPROFILE.HWID);                           //HWID
                    FileDataList.Add(Module.SRLPROFILE.CURRENT_SETTINGS.ElementAt(0));  //General block
                    FileDataList.Add(Module.SRLPROFILE.CURRENT_SETTINGS.ElementAt(1));  //MSR block
                    FileDataList.Add(Module.SRLPROFILE.CURRENT_SETTINGS.ElementAt(2));  //Camera block
                    FileDataList.Add(Module.SRLPROFILE.CURRENT_SETTINGS.ElementAt(3));  //RFID block
                    FileDataList.Add(SaveUserCommentsTextBox.Text);                     //User comments

                    using (Stream FileStream = File.Open(dialog.FileName, FileMode.Create))
                    {
                        var BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                        try
                        {
                            BinaryFormatter.Serialize(FileStream, FileDataList);
                        }
                        catch
                        {
                            MessageBox.Show("An error has occurred when saving the settings file.", "Error: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        FileSavePathTextBox.Text = Path.GetFullPath(dialog.FileName);
                        MessageBox.Show("Settings successfully saved.", "Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.None);
                    }

                }
            }
        }

        /// <summary>
        /// Reads a settings file and stages its contents for flashFileToDevice only when the file's
        /// hardware ID matches the selected module. The staged fields are cleared first, so a
        /// cancelled, failed or mismatched read leaves nothing to flash.
        /// </summary>
        private void SelectSettingsFile(OpenFileDialog dialog)
        {
            clearFileTabDetails();

            fileSysSettings = null;
            fileAppSettings = null;
            fileGenBlock = null;
            fileMsrBlock = null;
            fileCamBlock = null;
            fileRfidBlock = null;

            CydaNexClient Module = LastModuleSelected.GetClient();

            List<Mx5Manager.Mx5Settings.Mx5Setting> SysSettings = null;
            List<Mx5Manager.Mx5Settings.Mx5Setting> AppSettings = null;
            byte[] GenBlock = null;
            byte[] MsrBlock = null;
            byte[] CamBlock = null;
            byte[] RfidBlock = null;
            // Holds the HWID stored in a seven-item file; it stays null for four-item files.
            byte[] TempHWIDblock = null;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The file stays open only while it is being read; the HWID checks below run after
                // it is closed.
                using (Stream FileStream = File.Open(dialog.FileName, FileMode.Open))
                {
                    // The path box is filled before deserialization, so it shows the chosen file
                    // even when the read then fails.
                    FileOpenPathTextBox.Text = Path.GetFullPath(dialog.FileName);

                    var BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // SettingsFileBinder limits the types the formatter will create; a rejected
                    // type throws inside Deserialize and lands in the catch below.
                    BinaryFormatter.Binder = new SettingsFileBinder();

                    Object Settings = null;
                    try
                    {
                        Settings = BinaryFormatter.Deserialize(FileStream);
                    }
                    catch
                    {
                        MessageBox.Show("An error has occurred when reading the settings file." +
                            Environment.NewLine + "The file may have been tampered with, or is corrupted.",
                                "Error: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // The layout is chosen by item count: 4 is the system/application settings
                    // form, 7 is the HWID-plus-blocks form. For any other count only the device
                    // details and the comment are shown.
                    List<object> DataList = Settings as List<object>;

                    var FileInfo = DataList[0] as string[];
                    ReadFileModelLabel.Text = FileInfo[0];
                    ReadFileHWIDLabel.Text = FileInfo[1];
                    ReadFileOSVersLabel.Text = FileInfo[2];
                    ReadFileChannelNumLabel.Text = FileInfo[3];

                    if (DataList.Count == 4)
                    {
                        List<Mx5Manager.Mx5Settings.Mx5Setting> SysSettings1 = DataList[1] as List<Mx5Manager.Mx5Settings.Mx5Setting>;
                        List<Mx5Manager.Mx5Settings.Mx5Setting> AppSettings1 = DataList[2] as List<Mx5Manager.Mx5Settings.Mx5Setting>;

                        SysSettings = SysSettings1;
                        AppSettings = AppSettings1;
                    }
                    else if (DataList.Count == 7)
                    {
                        byte[] FileHWIDblock = DataList[1] as byte[];
                        byte[] FileGenBlock = DataList[2] as byte[];
                        byte[] FileMsrBlock = DataList[3] as byte[];
                        byte[] FileCamBlock = DataList[4] as byte[];
                        byte[] FileRfidBlock = DataList[5] as byte[];

                        TempHWIDblock = FileHWIDblock;
                        GenBlock = FileGenBlock;
                        MsrBlock = FileMsrBlock;
                        CamBlock = FileCamBlock;
                        RfidBlock = FileRfidBlock;
                    }

                    // The comment is always the last item, whichever layout the file has.
                    ReadSettingsDescriptionTextBox.Text = DataList[DataList.Count - 1] as string;
                }

                // With no module selected, the file's details are shown but nothing is staged.
                if (Module != null)
                {
                    if (Module.DEVICE_TYPE == 1)
                    {
                        // HWID setting of the connected module, looked up in its SYSSETTINGS by
                        // the HwId key.
                        var TempHWID = (Mx5Manager.Mx5Settings.Mx5SettingHwId)Mx5Manager.Mx5Settings.Mx5SettingFactory.GetSetting(Module.SYSSETTINGS, new Mx5Manager.Mx5Settings.Mx5SettingKey(Mx5Manager.Mx5Settings.Mx5SettingHwId.SETTING_ID, Mx5Manager.Mx5Settings.Mx5SettingHwId.SETTING_NO));

                        byte[] HWIDsys = null;
                        byte[] HWIDapp = null;

                        // A seven-item file opened while a type 1 module is selected leaves both
                        // lists null, so flashing stays disabled.
                        if (SysSettings != null && AppSettings != null)
                        {
                            // The first HwId entry in each list is used; the two loops stop at the
                            // first match.
                            for(int i = 0; i < SysSettings.Count; i++)
                            {
                                if (SysSettings[i] is Mx5Manager.Mx5Settings.Mx5SettingHwId)
                                {
                                    HWIDsys = (SysSettings[i] as Mx5Manager.Mx5Settings.Mx5SettingHwId).HWID;
                                    break;
                                }
                            }

                            for(int i = 0; i < AppSettings.Count; i++)
                            {
                                if (AppSettings[i] is Mx5Manager.Mx5Settings.Mx5SettingHwId)
                                {
                                    HWIDapp = (AppSettings[i] as Mx5Manager.Mx5Settings.Mx5SettingHwId).HWID;
                                    break;
                                }
                            }

                            // Three IDs must agree: the file's system HWID, its application HWID
                            // and the connected module's HWID. Example: file IDs {1,2,3} and
                            // {1,2,3} with module {1,2,4} fail the second comparison, and nothing
                            // is staged.
                            if (ByteArrayCompare(HWIDsys, HWIDapp) && ByteArrayCompare(TempHWID.HWID, HWIDapp))
                            {
                                FlashSettingsFileBtn.Enabled = true;

                                fileSysSettings = SysSettings;
                                fileAppSettings = AppSettings;
                            }
                        }
                        else
                            FlashSettingsFileBtn.Enabled = false;
                    }
                    else if (Module.DEVICE_TYPE == 2 && Module.SRLPROFILE != null)
                    {
                        // At least one block must be present; a four-item file under a type 2
                        // module has all four null and is refused.
                        if (GenBlock != null || MsrBlock != null || CamBlock != null || RfidBlock != null)
                        {
                            // Only the profile HWID stored in the file is compared with the
                            // module's; the four blocks are staged as read, including any that are
                            // null.
                            if (ByteArrayCompare(Module.SRLPROFILE.HWID, TempHWIDblock))
                            {
                                fileGenBlock = GenBlock;
                                fileMsrBlock = MsrBlock;
                                fileCamBlock = CamBlock;
                                fileRfidBlock = RfidBlock;
                                FlashSettingsFileBtn.Enabled = true;
                            }
                            else
                                FlashSettingsFileBtn.Enabled = false;
                        }
                        else
                            FlashSettingsFileBtn.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a file's device details and comment on the preview controls without staging
        /// anything for flashing. The same binder and error message are used as in
        /// SelectSettingsFile.
        /// </summary>
        private void DummySelectSettingsFile(OpenFileDialog dialog)
        {
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                using (Stream FileStream = File.Open(dialog.FileName, FileMode.Open))
                {
                    FileDummyPathTextBox.Text = Path.GetFullPath(dialog.FileName);

                    var BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    BinaryFormatter.Binder = new SettingsFileBinder();

                    Object Settings = null;
                    try
                    {
                        Settings = BinaryFormatter.Deserialize(FileStream);
                    }
                    catch
                    {
                        MessageBox.Show("An error has occurred when reading the settings file." +
                            Environment.NewLine + "The file may have been tampered with, or is corrupted.",
                                "Error: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    List<object> DataList = Settings as List<object>;

                    var DummyFileInfo = DataList[0] as string[];
                    FileDummyModelLabel.Text = DummyFileInfo[0];
                    FileDummyHWIDLabel.Text = DummyFileInfo[1];
                    FileDummyOSVerLabel.Text = DummyFileInfo[2];
                    FileDummyChannelNumLabel.Text = DummyFileInfo[3];
                    FileDummyDescriptionTextBox.Text = DataList[DataList.Count - 1] as string;
                }
            }
        }
        /// <summary>
        /// Writes the staged file settings only when the selected module's DEVICE_TYPE equals
        /// deviceType. After a write every staged field is cleared, so a second flash needs the
        /// file to be selected again.
        /// </summary>
        public void flashFileToDevice(int deviceType)
        {
            CydaNexClient Module = LastModuleSelected.GetClient();

            if (Module.DEVICE_TYPE == deviceType)
            {
                if (deviceType == 1)
                {
                    // Type 1 replaces the system and application settings in one call, then marks
                    // the module as flashed and saves it through LastModuleSelected.
                    Module.ReplaceSettings(fileSysSettings, fileAppSettings);
                    LastModuleSelected.deviceFlashed();
                    LastModuleSelected.Save();
                }
                else if (deviceType == 2)
                {
                    // Type 2 writes the blocks one call each, in the same order the file stores
                    // them: general, MSR, camera, RFID.
                    Module.SRLPROFILE.SaveSettings(fileGenBlock);
                    Module.SRLPROFILE.SaveSettings(fileMsrBlock);
                    Module.SRLPROFILE.SaveSettings(fileCamBlock);
                    Module.SRLPROFILE.SaveSettings(fileRfidBlock);
                    
                }
                // The clearing also runs for a matching deviceType other than 1 or 2, which writes
                // nothing.
                fileSysSettings = null;
                fileAppSettings = null;
                fileGenBlock = null;
                fileMsrBlock = null;
                fileCamBlock = null;
                fileRfidBlock = null;
            }
        }

        /// <summary>
        /// Both arrays must be non-null, since their Length is read straight away.
        /// </summary>
        private static bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            //compare size
            if (a1.Length != a2.Length)
                return false;

            //compare values
            for (int i = 0; i < a1.Length; i++)
            {
                // Returns at the first difference. Example: {1,2,3} against {1,9,3} returns false
                // at index 1, and {1,2} against {1,2,3} returns false on length alone.
                if (a1[i] != a2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the action buttons for the chosen device tab in layers. Later blocks override
        /// earlier ones, so the order of the checks decides the final visibility. Example: on
        /// BluetoothTabPage the test-tab block hides btnGetDeviceSettings, and the next block shows
        /// it again.
        /// </summary>
        private void DeviceTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The read and save file buttons start visible and the upgrade button disabled; the
            // blocks below may change this.
            btnReadFile.Visible = true;
            btnSaveFile.Visible = true;
            btnFirmwareUpgrade.Enabled = false;

            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_1"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_2"])
            {
                btnFirmwareUpgrade.Visible = true;
                btnFirmwareUpgrade.Enabled = true;
            }

            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["FwupTabPage_1"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["FwupTabPage_2"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlFwupTabPage"])
            {
                // On firmware tabs the upgrade button ends up enabled but hidden.
                btnResetToDefaults.Visible = false;
                btnGetDeviceSettings.Visible = false;
                btnSaveDeviceSettings.Visible = false;
                btnFirmwareUpgrade.Visible = false;
                btnFirmwareUpgrade.Enabled = true;
            }
            else
            {
                btnResetToDefaults.Visible = true;
                btnGetDeviceSettings.Visible = true;
                btnSaveDeviceSettings.Visible = true;
                btnFirmwareUpgrade.Visible = true;
            }

            //Test tab control
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["TestTabPage1"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["TestTabPage2"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["BluetoothTabPage"])
            {
                btnGetDeviceSettings.Visible = false;
                btnSaveDeviceSettings.Visible = false;
                btnResetToDefaults.Visible = false;
                btnSaveFile.Visible = false;
                btnReadFile.Visible = false;
            }

            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["BluetoothTabPage"])
            {
                btnGetDeviceSettings.Visible = true;
                btnSaveFile.Visible = false;
                btnReadFile.Visible = false;
            }

            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlBarcodeTabPage"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlMsrTabPage"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlRfidTabPage"])
            {
                btnQuickSettings.Visible = false;
                btnSaveFile.Visible = false;
                btnReadFile.Visible = false;
            }

            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["BarcodeTabPage"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_1"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_2"])
            {
                // When ModuleSettingUI1.IS_SERIAL is true, the file buttons are hidden on these
                // tabs too.
                if (ModuleSettingUI1.IS_SERIAL == true)
                {
                    btnSaveFile.Visible = false;
                    btnReadFile.Visible = false;
                }

                // btnQuickSettings is shown only on the barcode and module tabs, and only when
                // BarcodeSettingUi.Host gives a client whose QuickSet application setting is not
                // Mx5SettingQuickSet.Disable. Every other path hides it.
                if (BarcodeSettingUi.Host != null)
                {
                    var Module = BarcodeSettingUi.Host.GetClient();

                    if (Module != null)
                    {
                        if ((Mx5Manager.Mx5Settings.Mx5SettingQuickSet)Mx5Manager.Mx5Settings.Mx5SettingFactory.
                            GetSetting(Module.APPSETTINGS,new Mx5Manager.Mx5Settings.Mx5SettingKey(Mx5Manager.Mx5Settings.Mx5SettingQuickSet.SETTING_ID,Mx5Manager.Mx5Settings.Mx5SettingQuickSet.SETTING_NO))
                            == Mx5Manager.Mx5Settings.Mx5SettingQuickSet.Disable)
                        {
                            btnQuickSettings.Visible = false;
                        }
                        else
                        {
                            btnQuickSettings.Visible = true;
                        }
                    }
                    else
                    {
                        btnQuickSettings.Visible = false;
                    }

                }
                else
                {
                    btnQuickSettings.Visible = false;
                }
            }
            else
            {
                btnQuickSettings.Visible = false;
            }
        }

        /// <summary>
        /// While btnSaveDeviceSettings is enabled, which is taken to mean unsaved changes, the
        /// click does not close anything. Yes saves and No reloads the current settings, and both
        /// answers return, so closing takes another click once that button is disabled.
        /// </summary>
        public void DeviceSettingsCloseButton_Click(object sender, EventArgs e)
        {
            if (btnSaveDeviceSettings.Enabled)
            {
                var dialogResult = MessageBox.Show("You have made changes to the reader's settings. \r" +
                                                   "Would you like to save your settings to the device?",
                    "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dialogResult == DialogResult.Yes)
                {
                    btnSaveNewSettings_Click(sender, e);
                    return;
                }
                if (dialogResult == DialogResult.No)
                {
                    btnGetCurrentSettings_Click(sender, e);
                }
                return;
            }

            // The close flag is set after CloseDevice and before InitMain.
            CloseDevice();
            deviceCloseButtonClicked = true;
            InitMain();
        }

        /// <summary>
        /// Clears the item list and both selection collections, then the detail panes.
        /// MainSelectButton stays disabled until an item is selected again.
        /// </summary>
        private void ClearSettingsTabDeviceDetails()
        {
            DevicesListView.Items.Clear();
            DevicesListView.SelectedIndices.Clear();
            DevicesListView.SelectedItems.Clear();
            ClearSelectedDeviceDetails();
            ClearDevicesPreview();
            MainSelectButton.Enabled = false;
        }

        /// <summary>
        /// Clears the old list and details before checking drivers. While drivers are installing,
        /// no lookup runs and the refresh and exit buttons are turned back on for a later retry.
        /// </summary>
        private void MainRefreshButton_Click(object sender, EventArgs e)
        {
            MainRefreshButton.Enabled = false;
            ProgressStatusLabel.Text = "Refreshing device list";
            DeviceSelectProgressBar.Value = 0;
            ClearSelectedDeviceTabs();
            ClearSettingsTabDeviceDetails();
            
            if (isDriverInstalling())
            {
                MessageBox.Show("There are device drivers that are being installed in the background. \rPlease refresh and try again once the device drivers have completed \rinstalling.", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning); 
                ProgressStatusLabel.Text = "Devices are installing";
                MainRefreshButton.Enabled = true;
                MainRefreshCancelButton.Enabled = false;
                MainExitButton.Enabled = true;
            }
            else
            {
                MainRefreshCancelButton.Enabled = true;
                // The cancel button is enabled just before the lookup, so a scan in progress can
                // be stopped.
                LookupDevices();
            }
        }
        
        /// <summary>
        /// A double click behaves the same as pressing the select button.
        /// </summary>
        private void DevicesListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            MainSelectButton_Click(sender, e);
        }

        /// <summary>
        /// Opens the help page number that matches the selected device tab; serial and non-serial
        /// tabs of the same kind share a page. A tab with no entry in this list opens no help.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_1"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_2"])
            {
                ShowHelpPage(11);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["MsrTabPage"]||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlMsrTabPage"])
            {
                ShowHelpPage(16);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["RfidTabPage"]||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlRfidTabPage"])
            {
                ShowHelpPage(19);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["EmTabPage"])
            {
                ShowHelpPage(21);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["RfidRWTabPage"])
            {
                ShowHelpPage(61);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["BarcodeTabPage"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlBarcodeTabPage"])
            {
                ShowHelpPage(23);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SmartCardTabPage"])
            {
                ShowHelpPage(29);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["FwupTabPage_1"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["FwupTabPage_2"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlFwupTabPage"])
            {
                ShowHelpPage(31);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["BluetoothTabPage"])
            {
                ShowHelpPage(37);
                return;
            }
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["TestTabPage1"] ||
                DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["TestTabPage2"])
            {
                ShowHelpPage(38);
                return;
            }
        }

        /// <summary>
        /// The Contains checks let this run more than once without error when the tabs are already
        /// gone.
        /// </summary>
        private void RemoveAllDeviceEnabledTabs()
        {
            if(mainTabControl.TabPages.Contains(RFIDDualTabPage))
                mainTabControl.TabPages.Remove(RFIDDualTabPage);

            if(mainTabControl.TabPages.Contains(FingerprintTabPage))
                mainTabControl.TabPages.Remove(FingerprintTabPage);
        }

        /// <summary>
        /// Every main tab except ManualTabPage is recorded as LastSelectedTab, so the manual tab is
        /// never stored as the one to go back to.
        /// </summary>
        private void mainTabControl_Selected(object sender, TabControlEventArgs e)
        {
            if (mainTabControl.SelectedTab != ManualTabPage)
                LastSelectedTab = mainTabControl.SelectedTab;

            Cursor.Current = Cursors.WaitCursor;

            if (mainTabControl.SelectedTab == mainTabControl.TabPages["AboutTabPage"])
            {
                btnResetToDefaults.Visible = false;
                btnGetDeviceSettings.Visible = false;
                btnSaveDeviceSettings.Visible = false;
                btnFirmwareUpgrade.Visible = false;
            }
            else if (mainTabControl.SelectedTab == mainTabControl.TabPages["DeviceSelectorTabPage"])
            {
                btnResetToDefaults.Visible = false;
                btnGetDeviceSettings.Visible = false;
                btnSaveDeviceSettings.Visible = false;
                btnFirmwareUpgrade.Visible = false;
            }
            else if (mainTabControl.SelectedTab == mainTabControl.TabPages["DeviceSettingsTabPage"])
            {
                // The same firmware-tab rule as DeviceTabControl_SelectedIndexChanged: settings
                // and upgrade buttons are hidden there and shown on other device tabs.
                if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["FwupTabPage_1"] ||
                    DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["FwupTabPage_2"] ||
                    DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SrlFwupTabPage"])
                {
                    btnResetToDefaults.Visible = false;
                    btnGetDeviceSettings.Visible = false;
                    btnSaveDeviceSettings.Visible = false;
                    btnFirmwareUpgrade.Visible = false;
                }
                else
                {
                    btnResetToDefaults.Visible = true;
                    btnGetDeviceSettings.Visible = true;
                    btnSaveDeviceSettings.Visible = true;
                    btnFirmwareUpgrade.Visible = true;
                }

                // When the settings tab is shown again, a test tab is swapped for its matching
                // module tab, so the view reopens on the module tab.
                if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["TestTabPage1"])
                {
                    DeviceTabControl.SelectedTab = DeviceTabControl.TabPages["ModuleTabPage_1"];
                }
                else if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["TestTabPage2"])
                {
                    DeviceTabControl.SelectedTab = DeviceTabControl.TabPages["ModuleTabPage_2"];
                }
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Decides whether the selected list item counts as an RFID dual device. It needs an item
        /// to be selected, because SelectedItems[0] is read.
        /// </summary>
        private bool SelectedDeviceRFIDDualPresent(List<Mx5Hub> Hubs, List<Mx5UsbDevice> Devices)
        {
            int count = 0;
            if (Hubs != null)
            {
                Mx5Hub Hub = null;

                GarneRixMainListViewItem Tmp = (GarneRixMainListViewItem)DevicesListView.SelectedItems[0];

                // An item whose text contains "MX5T-RFID" counts as present at once, with or
                // without hub data.
                if (Tmp.ToString().Contains("MX5T-RFID"))
                    return true;

                // Finds the hub whose RegIds include the ID of the selected unit's first device.
                // If several hubs match, the last one wins.
                foreach (Mx5Hub h in Hubs)
                {
                    foreach (String s in h.RegIds)
                    {
                        if (Tmp.CLIUNIT != null)
                        {
                            if (s.Equals(Tmp.CLIUNIT.CLIDEVICES[0].ID))
                            {
                                Hub = h;
                            }
                        }
                    }
                }

                if (Hub != null)
                {
                    List<DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfigDeviceVidPid> List1 = XmlConfig.GetRFIDDualDevices();
                    // Counts pairs of a hub device string and a configured entry where the string
                    // contains both the entry's PID and VID. A device string that matches two
                    // entries counts twice.
                    foreach (String d in Hub.HubDevices)
                    {
                        foreach (DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfigDeviceVidPid p in List1)
                        {
                            if (d.Contains(p.PID) && d.Contains(p.VID))
                                count++;
                        }
                    }
                }
            }
            else
            {
                GarneRixMainListViewItem Tmp = (GarneRixMainListViewItem)DevicesListView.SelectedItems[0];

                if (Tmp.ToString().Contains("MX5T-RFID"))
                    return true;
            }

            // Exactly one match is required. Example: a hub holding two matching readers gives a
            // count of 2 and returns false, and no match gives 0 and false.
            return count == 1;
        }

        /// <summary>
        /// Counts devices through the pcProx API, passing 0 to SetDevTypeSrch as given. It
        /// disconnects before connecting, so the count starts from no open connection, and
        /// disconnects again afterwards so none is left open. The Int16 count is widened to int.
        /// </summary>
        private int CountRFIDDualDevices()
        {
            RFIDeas_pcProxAPI.pcProxDLLAPI.USBDisconnect();
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetDevTypeSrch(0);
            RFIDeas_pcProxAPI.pcProxDLLAPI.usbConnect();
            Int16 count = RFIDeas_pcProxAPI.pcProxDLLAPI.GetDevCnt();
            RFIDeas_pcProxAPI.pcProxDLLAPI.USBDisconnect();
            return count;
        }

        /// <summary>
        /// Number of fingerprint readers that DPUruNet.ReaderCollection.GetReaders reports.
        /// </summary>
        private int CountFPDevices()
        {
            return DPUruNet.ReaderCollection.GetReaders().Count();
        }

        /// <summary>
        /// A settings file is read back only as the types a saved file holds: strings, primitives,
        /// arrays and lists of them, and the settings classes of this program's own assemblies.
        /// Any other type makes the read fail as a corrupted file does.
        /// </summary>
        private sealed class SettingsFileBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// The assembly-qualified name is resolved with Type.GetType. A name that cannot be
            /// resolved gives null, which IsSettingsFileType rejects.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (!IsSettingsFileType(type))
                    throw new System.Runtime.Serialization.SerializationException("Unexpected type in settings file: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks a type recursively: arrays by their element type, generics only as
            /// List&lt;T&gt; with each argument checked in turn. Example: List&lt;Mx5Setting&gt;
            /// passes, because List&lt;&gt; is allowed and Mx5Setting's assembly is in the list. A
            /// Dictionary&lt;string,int&gt; fails at the generic test.
            /// </summary>
            private static bool IsSettingsFileType(Type type)
            {
                if (type == null)
                    return false;
                if (type.IsArray)
                    return IsSettingsFileType(type.GetElementType());
                if (type.IsGenericType)
                    return type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments().All(IsSettingsFileType);
                // Any type declared in the assembly of GarneRixForm, Mx5Setting or Mx5BL3Profile
                // passes, not only those three classes. Plain object also passes.
                return type.IsPrimitive || type == typeof(string) || type == typeof(object)
                    || new[] { typeof(GarneRixForm), typeof(Mx5Manager.Mx5Settings.Mx5Setting), typeof(DraveDor.Mx5Profile.Mx5BL3Profile) }.Any(t => t.Assembly == type.Assembly);
            }
        }
    }
}
