/*
 * Event handlers for the main form's page navigation, owner-drawn tab headers, settings-file
 * flashing and the RFID, serial RFID, SrlMsr and serial barcode settings controls. Most control
 * handlers do one small job. They ask the matching settings UI object (RfidRWSettingUi,
 * SrlRfidSettingUi, SrlMsrSettingUi or SrlBarcodeSettingUi) to recheck for changes, and some first
 * refresh dependent controls through an Update call. Navigation runs through mainTabControl and
 * DeviceTabControl. Two dummy pages act as buttons: they open the selected device with
 * editAndOpenDevice and then switch to a real page. Enter handlers fill a page when it is reached
 * and Leave handlers clear it. Shared form state includes manualPDFPath, which is used up on each
 * visit to the manual page, and fileSysSettings and fileAppSettings, which are dropped when the
 * settings-file page is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CydaNex;
using CydaNexService = CydaNex.CydaNexService;
using System.Reflection;
using System.IO;
using System.Drawing;
using Mx5Manager;
using Mx5Manager.Mx5Settings;
using System.Timers;

using SystemSettingsDictionary = System.Collections.Generic.Dictionary<string, Mx5Manager.Mx5Settings.Mx5Setting>;
using SimpleWifi;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        private void RfidMagAutoReadCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The Save button follows whatever settingsChanged reports. It can turn off again as
            // well as on, unlike the three text box handlers further down, which only ever turn it
            // on.
            btnSaveDeviceSettings.Enabled = RfidRWSettingUi.settingsChanged();
        }

        private void RfidEMCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            btnSaveDeviceSettings.Enabled = RfidRWSettingUi.settingsChanged();
        }

        private void RfidAutoReadCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Every auto-read option control, including the unnamed labels, follows the auto-read
            // check box. Turning auto-read off greys out the whole group but keeps each radio
            // button's checked state.
            RfidUIDAutoReadRadioButton.Enabled = RfidAutoReadCheckBox.Checked;
            RfidMemoryAutoReadRadioButton.Enabled = RfidAutoReadCheckBox.Checked;
            RfidIsoS50RadioButton.Enabled = RfidAutoReadCheckBox.Checked;
            RfidIsoS70RadioButton.Enabled = RfidAutoReadCheckBox.Checked;
            RfidIso15693RadioButton.Enabled = RfidAutoReadCheckBox.Checked;
            label28.Enabled = RfidAutoReadCheckBox.Checked;
            label33.Enabled = RfidAutoReadCheckBox.Checked;
            label38.Enabled = RfidAutoReadCheckBox.Checked;
            RfidStartAddressTextBox.Enabled = RfidAutoReadCheckBox.Checked;
            RfidBlksToReadTextBox.Enabled = RfidAutoReadCheckBox.Checked;
            RfidReadingPassTextBox.Enabled = RfidAutoReadCheckBox.Checked;
            // These three lines run after the auto-read lines above and overwrite them. The start
            // address, block count and password boxes are enabled only when auto-read is on and
            // the memory radio button is checked.
            RfidStartAddressTextBox.Enabled = RfidAutoReadCheckBox.Checked && RfidMemoryAutoReadRadioButton.Checked;
            RfidBlksToReadTextBox.Enabled = RfidAutoReadCheckBox.Checked && RfidMemoryAutoReadRadioButton.Checked;
            RfidReadingPassTextBox.Enabled = RfidAutoReadCheckBox.Checked && RfidMemoryAutoReadRadioButton.Checked;
            // The change check runs last, so it sees the enabled states that were just set.
            btnSaveDeviceSettings.Enabled = RfidRWSettingUi.settingsChanged();
        }

        private void RfidUIDAutoReadRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            btnSaveDeviceSettings.Enabled = RfidRWSettingUi.settingsChanged();
        }

        private void RfidMemoryAutoReadRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the UID radio button unchecks this one, which raises this handler as well.
            // That is how the memory boxes get disabled again when the user leaves memory mode.
            // Example: auto-read on and UID picked gives true && false, so all three boxes are
            // disabled.
            RfidStartAddressTextBox.Enabled = RfidAutoReadCheckBox.Checked && RfidMemoryAutoReadRadioButton.Checked;
            RfidBlksToReadTextBox.Enabled = RfidAutoReadCheckBox.Checked && RfidMemoryAutoReadRadioButton.Checked;
            RfidReadingPassTextBox.Enabled = RfidAutoReadCheckBox.Checked && RfidMemoryAutoReadRadioButton.Checked;
            btnSaveDeviceSettings.Enabled = RfidRWSettingUi.settingsChanged();
        }

        private void RfidStartAddressTextBox_TextChanged(object sender, EventArgs e)
        {
            // Any edit turns Save on, even one that types the stored value back. The
            // settingsChanged comparison is not used here.
            btnSaveDeviceSettings.Enabled = true;
        }

        private void RfidBlksToReadTextBox_TextChanged(object sender, EventArgs e)
        {

            btnSaveDeviceSettings.Enabled = true;
        }

        private void RfidReadingPassTextBox_TextChanged(object sender, EventArgs e)
        {
            btnSaveDeviceSettings.Enabled = true;
        }

        private void RfidIsoS50RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            btnSaveDeviceSettings.Enabled = RfidRWSettingUi.settingsChanged();
        }

        private void RfidIsoS70RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            btnSaveDeviceSettings.Enabled = RfidRWSettingUi.settingsChanged();
        }

        private void RfidIso15693RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            btnSaveDeviceSettings.Enabled = RfidRWSettingUi.settingsChanged();
        }

        /// <summary>
        /// The manual page works as a one-shot viewer. It shows manualPDFPath if something set it,
        /// and otherwise the default manual. It then clears the path so the next visit falls back
        /// to the default.
        /// </summary>
        private void ManualTabPage_Enter(object sender, System.EventArgs e)
        {
            // GetFullPath resolves the manual name against the process's current directory, not
            // against the executable's folder.
            string path = Path.GetFullPath(GARNERIXITY_MANUAL_NAME);

            if (string.IsNullOrEmpty(manualPDFPath))
            {
                manualPDFPath = path;
            }

            ManualBrowser.Navigate(manualPDFPath);

            manualPDFPath = string.Empty;

            // The four device action buttons are hidden while the manual is shown, because they
            // have nothing to act on from this page.
            btnResetToDefaults.Visible = false;
            btnGetDeviceSettings.Visible = false;
            btnFirmwareUpgrade.Visible = false;
            btnSaveDeviceSettings.Visible = false;
        }

        private void ManualTabPage_Exit(object sender, System.EventArgs e)
        {
            // Navigating to a blank page unloads the PDF from the browser control when the page is
            // left.
            ManualBrowser.Navigate("about:blank");
        }

        /// <summary>
        /// This is an owner-drawn tab header. Only the selected tab gets a gold fill, and every tab
        /// then has its caption drawn in its own ForeColor inside its bounds. The fill must come
        /// before the text, or it would paint over the caption.
        /// </summary>
        private void mainTabControl_ColourHeader(object sender, DrawItemEventArgs e)
        {
            TabPage tab = mainTabControl.TabPages[e.Index];
            if (e.Index == mainTabControl.SelectedIndex)
            {
                e.Graphics.FillRectangle(Brushes.Gold, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, tab.Text, e.Font, e.Bounds, tab.ForeColor);
        }

        /// <summary>
        /// This works the same way as the main tab header painter, but for the device sub-tabs,
        /// with a DodgerBlue fill on the selected tab.
        /// </summary>
        private void DeviceTabControl_ColourHeader(object sender, DrawItemEventArgs e)
        {
            TabPage tab = DeviceTabControl.TabPages[e.Index];
            if (e.Index == DeviceTabControl.SelectedIndex)
            {
                e.Graphics.FillRectangle(Brushes.DodgerBlue, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, tab.Text, e.Font, e.Bounds, tab.ForeColor);
        }

        /// <summary>
        /// Closing About returns to the device selector while that page is present. Otherwise it
        /// goes back to Device Settings.
        /// </summary>
        private void AboutOkButton_Click(object sender, EventArgs e)
        {
            if(mainTabControl.TabPages.Contains(DeviceSelectorTabPage))
            {
                mainTabControl.SelectTab(DeviceSelectorTabPage);
            }
            else
            {
                mainTabControl.SelectTab(DeviceSettingsTabPage);
            }
        }

        private void AboutButton_Click(object sender, EventArgs e)
        {
            mainTabControl.SelectTab(AboutTabPage);
        }

        private void FileAboutButton_Click(object sender, EventArgs e)
        {
            AboutButton_Click(sender, e);
        }

        private void AboutTabPage_Enter(object sender, System.EventArgs e)
        {
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            int c = version.LastIndexOf('.');

            AboutProductNameLabel.Text = "Product Name: " + product;
            AboutCompanyNameLabel.Text = "Company: " + company;
            AboutCopyrightLabel.Text = "Copyright: " + copyright;
            AboutVersionLabel.Text = "Version:  " + version.Substring(0, c);
        }

        /// <summary>
        /// This paint handler adds no drawing, so the label paints only as the control does by
        /// default.
        /// </summary>
        private void DrawProgressLabel(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Cancelling disables Refresh/Cancel and Select first, so neither can be clicked again
        /// while the workers wind down.
        /// </summary>
        private void MainRefreshCancelButton_Click(object sender, EventArgs e)
        {
            MainRefreshCancelButton.Enabled = false;
            MainSelectButton.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            ProgressStatusLabel.Text = ("Cancelling");
            DeviceSelectProgressBar.Value = 0;
            // CancelAsync only asks each background worker to stop. Both workers must check
            // CancellationPending themselves, so they may still be running after this handler
            // returns.
            RefreshBackgroundWorker.CancelAsync();
            DevicesListViewWorker.CancelAsync();
            // The list, its selection, the detail fields and the preview are all cleared. This
            // leaves nothing selected that Select could act on.
            DevicesListView.Items.Clear();
            DevicesListView.SelectedIndices.Clear();
            DevicesListView.SelectedItems.Clear();
            ClearSelectedDeviceDetails();
            ClearDevicesPreview();
            // The watchdog timer is stopped last, after both workers have been asked to cancel.
            UpdateDevicesListWatchDog.Stop();
        }

        private void MainAboutButton_Click(object sender, EventArgs e)
        {
            AboutButton_Click(sender, e);
        }

        private void SettingsFileTabPage_Enter(object sender, EventArgs e)
        {
            // Both file groups are re-enabled on entry. The controls inside them that
            // disableFileTabControls turns off for a flash come back through enableFileTabControls
            // once the write is done.
            SettingsSaveFileGroupBox.Enabled = true;
            SettingsReadFileGroupBox.Enabled = true;

            // FileSetDeviceDetails fills the device labels that the Leave handler below resets.
            FileSetDeviceDetails();   
        }

        /// <summary>
        /// Leaving the page resets every device caption to its bare text, such as "Model:". It
        /// copies those same captions into the save group and the read group, so all three groups
        /// look empty together.
        /// </summary>
        private void SettingsFileTabPage_Leave(object sender, EventArgs e)
        {
            //Set the device fields to be empty.

            FileDeviceModelLabel.Text = "Model:";
            FileDeviceHWIDLabel.Text = "Device Hardware ID:";
            FileDeviceChannelNumLabel.Text = "Channel Number:";
            FileDeviceOSVerLabel.Text = "BOS Ver:";

            //Set the save fields and text boxes to be empty
            SaveDeviceModelLabel.Text = FileDeviceModelLabel.Text;
            SaveDeviceHWIDLabel.Text = FileDeviceHWIDLabel.Text;
            SaveDeviceChannelLabel.Text = FileDeviceChannelNumLabel.Text;
            SaveDeviceOSVerLabel.Text = FileDeviceOSVerLabel.Text;
            FileSavePathTextBox.Text = string.Empty;
            BrowseSaveSettingFileBtn.Enabled = false;
            //Set the read fields, text boxes, and flash btn to be empty
            ReadFileModelLabel.Text = FileDeviceModelLabel.Text;
            ReadFileHWIDLabel.Text = FileDeviceHWIDLabel.Text;
            ReadFileChannelNumLabel.Text = FileDeviceChannelNumLabel.Text;
            ReadFileOSVersLabel.Text = FileDeviceOSVerLabel.Text;
            ReadSettingsDescriptionTextBox.Text = string.Empty;
            FileOpenPathTextBox.Text = string.Empty;
            // The flash button is disabled and the loaded file settings are set to null, so a file
            // read earlier cannot be written after coming back to this page. A new file has to be
            // read first.
            FlashSettingsFileBtn.Enabled = false;

            fileSysSettings = null;
            fileAppSettings = null;

            FileSavePathTextBox.Text = string.Empty;
            SaveUserCommentsTextBox.Text = string.Empty;
        }

        private void QuicksetBarcodeTabPage_Enter(object sender, EventArgs e)
        {
            // QuicksetDeviceDetails fills the Quickset page each time it is entered. The Leave
            // handler clears only the comment and path boxes.
            QuicksetDeviceDetails();
        }

        private void QuicksetBarcodeTabPage_Leave(object sender, EventArgs e)
        {
            QuicksetUserCommentsTextBox.Text = string.Empty;
            QuicksetFilePathTextBox.Text = string.Empty;
        }

        private void TestTabPage1_Enter(object sender, EventArgs e)
        {
            // Mono also selects this page for a moment (raising Enter) while InitDevice clears the
            // pages of a unit closed on a later tab: test mode is for the Test tab selected and shown.
            if (DeviceTabControl.SelectedTab != TestTabPage1 || mainTabControl.SelectedTab != DeviceSettingsTabPage) return;
            // A serial unit's test page is served by SrlTestSettingUi on the same controls.
            if (ModuleSettingUI1.GetClient() != null && ModuleSettingUI1.GetClient().DEVICE_TYPE == 2)
            {
                SrlTestSettingUi.UpdateUI();
                SrlTestSettingUi.startReading();
            }
            else if (TestSettingUi1.IsEnabled)
            {
                TestSettingUi1.UpdateUI();
                TestSettingUi1.startReading();
            }
        }

        /// <summary>
        /// Leave has no tab guard. It stops whichever reader matches the current client's type, and
        /// it falls back to TestSettingUi1 when there is no client.
        /// </summary>
        private void TestTabPage1_Leave(object sender, EventArgs e)
        {
            if (ModuleSettingUI1.GetClient() != null && ModuleSettingUI1.GetClient().DEVICE_TYPE == 2) SrlTestSettingUi.stopReading();
            else TestSettingUi1.stopReading();
        }

        private void TestTabPage2_Enter(object sender, EventArgs e)
        {
            // Unlike the first test page, this page has no tab or client check. It depends only on
            // IsEnabled.
            if (TestSettingUi2.IsEnabled)
            {
                TestSettingUi2.UpdateUI();
                TestSettingUi2.startReading();
            }
        }

        private void TestTabPage2_Leave(object sender, EventArgs e)
        {
            TestSettingUi2.stopReading();
        }

        /// <summary>
        /// editAndOpenDevice runs before the page choice. If exactly one item is selected and its
        /// CLIUNIT holds more than one CLIDEVICES entry, for example two, the user lands on Device
        /// Settings instead of the settings-file page.
        /// </summary>
        private void MainSettingsFileButton_Click(object sender, EventArgs e)
        {
            editAndOpenDevice(sender, e);

            GarneRixMainListViewItem deviceItem = null;

            if (1 == DevicesListView.SelectedItems.Count)
            {
                deviceItem = (GarneRixMainListViewItem)DevicesListView.SelectedItems[0];
            }

            if (null != deviceItem && null != deviceItem.CLIUNIT)
            {
                if (deviceItem.CLIUNIT.CLIDEVICES.Count > 1)
                {
                    mainTabControl.SelectTab(DeviceSettingsTabPage);
                    return;
                }
            }

            // The settings-file page is selected only if it was added to the tab control.
            // Otherwise the current tab stays.
            if (mainTabControl.TabPages.Contains(SettingsFileTabPage))
            {
                mainTabControl.SelectTab(SettingsFileTabPage);
            }
        }

        private void BrowseSaveSettingFileBtn_Click(object sender, EventArgs e)
        {
            // Passes 1, the same value DeviceFileButton_Click passes for btnSaveFile.
            BrowseSettingsFile(1);
        }

        private void BrowseReadSettingsFileBtn_Click(object sender, EventArgs e)
        {
            // Passes 2, the same value DeviceFileButton_Click passes for any sender other than
            // btnSaveFile.
            BrowseSettingsFile(2);
        }

        // Save File and Read File of the device page open the settings-file page's dialog once that
        // page is shown: FileSetDeviceDetails sends any tab but Module 1/2 back to Device Settings.
        private void DeviceFileButton_Click(object sender, EventArgs e)
        {
            // BeginInvoke defers the work until the pending messages have been handled. The
            // selected tab is checked only after that, and the dialog opens only if navigation has
            // actually reached the settings-file page.
            BeginInvoke(new Action(() =>
            {
                if (mainTabControl.SelectedTab == SettingsFileTabPage)
                {
                    BrowseSettingsFile(sender == btnSaveFile ? 1 : 2);
                }
            }));
        }

        private void FlashSettingsFileBtn_Click(object sender, EventArgs e)
        {
            // The two version labels are compared as whole strings, caption included. A file read
            // for a device with a different BOS version is refused before any confirmation is
            // asked.
            if (FileDeviceOSVerLabel.Text != ReadFileOSVersLabel.Text)
            {
                MessageBox.Show("The BOS version of the settings file does not match that of the device.\r\nPlease create a new settings file with your custom defaults", "Mx5 Device Management Utility");
            }
            else
            {
                if (DialogResult.Yes == MessageBox.Show("Are you sure you want to write the settings file to the device? \rThe device will reboot and all current device settings will be \rreplaced with the settings from the file.",
                                                        "Mx5 Device Management Utility",
                                                        MessageBoxButtons.YesNo,
                                                        MessageBoxIcon.Asterisk))
                {
                    // The file tab controls stay disabled for the whole write and are re-enabled
                    // only after the device-specific steps below have run.
                    disableFileTabControls();

                    CydaNexService.CydaNexClient cli = LastModuleSelected.GetClient();

                    // The two device types run their steps in different orders. A Unit is written
                    // first, then Jmp2App is called, then DelayMS(10000) waits. An SRL waits
                    // first, is written, and then is rebooted. Any other type writes nothing but
                    // still goes through the cleanup below.
                    switch(cli.DEVICE_TYPE)
                    {
                        default:
                            break;

                        case Mx5Manager.DeviceType.Unit:
                            flashFileToDevice(cli.DEVICE_TYPE);
                            cli.SERVER.Jmp2App();
                            DelayMS(10000);
                            break;

                        case Mx5Manager.DeviceType.SRL:
                            DelayMS(10000);
                            flashFileToDevice(cli.DEVICE_TYPE);
                            cli.SRLPROFILE.RebootDevice();
                            break;
                    }

                    // After the write, the comment and path fields and the file details are
                    // cleared. Then the device is closed and InitMain starts the app over, so a
                    // device that reboots has to be selected again.
                    SaveUserCommentsTextBox.Text = string.Empty;
                    FileSavePathTextBox.Text = String.Empty;
                    clearFileTabDetails();
                    enableFileTabControls();
                    
                    CloseDevice();
                    InitMain();
                }
            }
        }

        private void DevicePreviewPictureBox_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the preview image does the same as the Select button.
            MainSelectButton_Click(sender, e);
        }

        /// <summary>
        /// This Enter handler does nothing, so entering the selector dummy page has no side
        /// effects.
        /// </summary>
        private void SelectorDummyTabPage_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Exit picks the selector if it is present, and otherwise Device Settings if that is
        /// present. If neither page is there, the selection does not change.
        /// </summary>
        private void FileExitButton_Click(object sender, EventArgs e)
        {
            if (mainTabControl.TabPages.Contains(DeviceSelectorTabPage))
            {
                mainTabControl.SelectTab(DeviceSelectorTabPage);
            }
            else
            {
                if (mainTabControl.TabPages.Contains(DeviceSettingsTabPage))
                {
                    mainTabControl.SelectTab(DeviceSettingsTabPage);
                }
            }
        }

        private void FileHelpButton_Click(object sender, EventArgs e)
        {
            ShowHelpPage(9);
        }

        private void QuicksetExitButton_Click(object sender, EventArgs e)
        {
            mainTabControl.SelectTab(DeviceSettingsTabPage);
        }

        private void QuicksetAboutButton_Click(object sender, EventArgs e)
        {
            MainAboutButton_Click(sender, e);
        }

        private void QuicksetHelpButton_Click(object sender, EventArgs e)
        {
            ShowHelpPage(25);
        }

        /// <summary>
        /// This page works as a button. Entering it opens the selected device, adds the real
        /// Quickset page the first time it is needed, and moves straight to it.
        /// MainQuicksetButton_Click reuses it.
        /// </summary>
        private void QuicksetDummyTabPage_Enter(object sender, EventArgs e)
        {
            editAndOpenDevice(sender, e);

            // The Contains check keeps the Quickset page from being added to the tab control
            // twice.
            if (false == mainTabControl.TabPages.Contains(QuicksetBarcodeTabPage))
            {
                mainTabControl.TabPages.Add(QuicksetBarcodeTabPage);
            }

            mainTabControl.SelectTab(QuicksetBarcodeTabPage);
        }

        /// <summary>
        /// Removes the device-specific main pages. A main button is hidden only when its page was
        /// actually present. If the Quickset pages were already gone, MainQuicksetButton keeps its
        /// visibility.
        /// </summary>
        private void ClearSelectedDeviceTabs()
        {
            if (mainTabControl.TabPages.Contains(QuicksetBarcodeTabPage))
            {
                mainTabControl.TabPages.Remove(QuicksetBarcodeTabPage);
                MainQuicksetButton.Visible = false;
            }

            if (mainTabControl.TabPages.Contains(QuicksetDummyTabPage))
            {
                mainTabControl.TabPages.Remove(QuicksetDummyTabPage);
                MainQuicksetButton.Visible = false;
            }

            if (mainTabControl.TabPages.Contains(SettingsFileDummyTabPage))
            {
                mainTabControl.TabPages.Remove(SettingsFileDummyTabPage);
                MainSettingsFileButton.Visible = false;
            }

            if (mainTabControl.TabPages.Contains(RFIDDualTabPage))
            {
                mainTabControl.TabPages.Remove(RFIDDualTabPage);
            }

            if (mainTabControl.TabPages.Contains(FingerprintTabPage))
            {
                mainTabControl.TabPages.Remove(FingerprintTabPage);
            }
        }

        /// <summary>
        /// The settings-file dummy page acts only when exactly one device is selected. With none or
        /// several selected, entering it leaves this empty page showing.
        /// </summary>
        private void SettingsDummyTabPage_Enter(object sender, EventArgs e)
        {
            if (DevicesListView.SelectedItems.Count == 1)
            {
                editAndOpenDevice(sender, e);

                if (mainTabControl.TabPages.Contains(SettingsFileTabPage))
                {
                    mainTabControl.SelectTab(SettingsFileTabPage);
                }
            }
        }

        private void MainQuicksetButton_Click(object sender, EventArgs e)
        {
            QuicksetDummyTabPage_Enter(sender, e);
        }

        private void BrowseOpenDummyBtn_Click(object sender, EventArgs e)
        {
            // Passes 3, the value used by the dummy page's Browse/Open button. The Leave handler
            // below clears what that browse filled in.
            BrowseSettingsFile(3);
        }

        private void SettingsDummyTabPage_Leave(object sender, EventArgs e)
        {
            clearDummyFileDetails();
        }

        /// <summary>
        /// The dummy page's Exit goes straight to the device selector.
        /// </summary>
        private void FileDummyExitButton_Click(object sender, EventArgs e)
        {
            mainTabControl.SelectTab(DeviceSelectorTabPage);
        }

        private void FileDummyAboutButton_Click(object sender, EventArgs e)
        {
            AboutButton_Click(sender, e);
        }

        private void SrlRfidAntennaGainNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // The serial RFID handlers that follow all end in SrlRfidSettingUi.SettingsChanged, so
            // any edit triggers a new change check.
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidAutoReadCheckedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.SettingsChanged();
        }

        /// <summary>
        /// WinForms raises ItemCheck before an item's check state changes. At this call the list
        /// still holds the old state, and SelectedIndexChanged above also calls SettingsChanged.
        /// </summary>
        private void SrlRfidAutoReadCheckedListBox_ItemCheck(object sender, EventArgs e)
        {
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidAddToListButton_Click(object sender, EventArgs e)
        {
            // The command is added to the list before the change check, so the check sees the
            // longer list.
            SrlRfidSettingUi.Update_SrlRfidAddToListButton_Clicked();
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidClearListButton_Click(object sender, EventArgs e)
        {
            SrlRfidSettingUi.clearInstructionList();
            SrlRfidSettingUi.SettingsChanged();
        }

        /// <summary>
        /// Choosing a command refreshes the output controls only. It does not call SettingsChanged.
        /// </summary>
        private void SrlRfidAvailableCommandsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.UpdateOutputManip();
        }

        private void SrlRfidDecimalRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Decimal and Hex are a radio pair. If they share a container, switching raises both
            // handlers, so UpdatePadding and SettingsChanged run twice per switch.
            SrlRfidSettingUi.UpdatePadding();
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidHexRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.UpdatePadding();
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidSsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // UpdateSentinels runs before the change check, so any control it changes is already
            // in its new state when SettingsChanged is called. The Es check box below works the
            // same way.
            SrlRfidSettingUi.UpdateSentinels();
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidEsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.UpdateSentinels();
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidSsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidEsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidSendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidWiegandDataSizeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.SettingsChanged();
        }

        private void SrlRfidPaddingTruncationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlRfidSettingUi.SettingsChanged();
        }

        /// <summary>
        /// The SrlMsr handlers down to the T3 Es combo box route every edit to
        /// SrlMsrSettingUi.SettingsChanged. The track and group sentinel check boxes call
        /// UpdateSentinels first.
        /// </summary>
        private void SrlMsrT1IsoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT2IsoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT3IsoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT1AamvaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT2AamvaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT3AamvaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT1SendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT2SendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT3SendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT1SsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // A start-sentinel box on one track refreshes the sentinel controls as a whole, so
            // UpdateSentinels runs before the change check.
            SrlMsrSettingUi.UpdateSentinels();
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT2SsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.UpdateSentinels();
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT3SsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.UpdateSentinels();
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT1EsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.UpdateSentinels();
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT2EsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.UpdateSentinels();
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT3EsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.UpdateSentinels();
            SrlMsrSettingUi.SettingsChanged();
        }

        /// <summary>
        /// The group sentinel boxes follow the same order as the per-track ones: they update the
        /// sentinels first, then check for changes.
        /// </summary>
        private void SrlMsrGroupSsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.UpdateSentinels();
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrGroupEsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.UpdateSentinels();
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrSendAnyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrGroupCrCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrGroupOutOrderComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrGroupSsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrGroupEsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        /// <summary>
        /// The per-track sentinel combo boxes only trigger the change check. They do not call
        /// UpdateSentinels.
        /// </summary>
        private void SrlMsrT1SsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT1EsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT2SsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT2EsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT3SsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlMsrT3EsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlMsrSettingUi.SettingsChanged();
        }

        private void SrlBarcodeFirstReadSequenceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling either read-sequence check box refreshes the sequence controls through
            // UpdateSequences before SrlBarcodeSettingUi checks for changes.
            SrlBarcodeSettingUi.UpdateSequences();
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeSecondReadSequenceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.UpdateSequences();
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodePrefixCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The prefix and suffix check boxes call UpdatePrefixSuffix before the change check,
            // in the same order as the sequence boxes.
            SrlBarcodeSettingUi.UpdatePrefixSuffix();
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeSuffixCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.UpdatePrefixSuffix();
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeSecondReadSequenceCheckedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeFirstReadSequenceCheckedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeFirstReadSequenceCheckedListBox_ItemCheck(object sender, EventArgs e)
        {
            // ItemCheck runs before the item's new state is applied, and SelectedIndexChanged also
            // reports a change, so one click can trigger two change checks.
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeSecondReadSequenceCheckedListBox_ItemCheck(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeFirstReadSequenceTrackBar_Scroll(object sender, EventArgs e)
        {
            // Scroll is raised when the user moves the slider with the mouse or keyboard, not when
            // its Value is set in code. Setting values while loading does not reach this handler.
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeSecondReadSequenceTrackBar_Scroll(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodePrefixComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeSuffixComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.SettingsChanged();
        }

        private void SrlBarcodeSendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.SettingsChanged();
        }

        /// <summary>
        /// The direct-sunlight box, like the other single barcode options, only triggers the change
        /// check.
        /// </summary>
        private void SrlBarcodeDirectSunlightReadingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SrlBarcodeSettingUi.SettingsChanged();
        }

    }
}
