/*
 * Guards every change of page on the main tab control and runs the device-settings buttons: reset
 * to defaults, reload, save, firmware update and a few general checkboxes. The Selecting handler
 * tests the selected page against each guarded page in turn. It may show a warning, cancel the
 * change, or move the selection to another page. Shared form state decides what is allowed:
 * deviceListRefreshing, writingToDevice, deviceRebooting, deviceWasRemoved,
 * deviceCloseButtonClicked and LastSelectedTab. btnSaveDeviceSettings.Enabled doubles as the
 * "unsaved edits" marker. The buttons reach the hardware through the clients of
 * SelectedCliUnit.CLIDEVICES and the two ModuleSettingUI objects. Leaving a device always goes
 * through CloseDevice followed by InitMain.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        /// <summary>
        /// Each page check is a separate if, not an else-if, and pages are looked up by their Name
        /// key. A block that reassigns SelectedTab therefore lets any later block that matches the
        /// new page run in this same call. Blocks above that point are not revisited. A page that
        /// is not in TabPages is never checked.
        /// </summary>
        private void mainTabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (mainTabControl.TabPages.Contains(RFIDDualTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["RFIDDualTabPage"])
            {
                // Hub and device lists are read fresh on every entry, so a reader plugged in or
                // removed since the last visit is seen.
                List<Mx5Cpp.Mx5Hub> HUBS = DraveDor.DraveDorApi.GetHubs();
                List<Mx5Cpp.Mx5UsbDevice> DEVICES = DraveDor.DraveDorApi.GetDevices();

                // Check to see if more than one instance of the Duet is connected to the system
                if (CountRFIDDualDevices() > 1)
                {
                    // Only a warning; the tab still opens unless the presence check below fails.
                    MessageBox.Show("More than one RFID-Dual device was found on the system. From the RFID-Dual tab, make sure to select the reader you want to configure.", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // Check to see if a reader is connection to the system or not
                if (!SelectedDeviceRFIDDualPresent(HUBS, DEVICES))
                {
                    MessageBox.Show("Unable to connect to the selected device's RFID-Dual reader.", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Cancelling leaves the current page selected.
                    e.Cancel = true;
                }
            }

            if (mainTabControl.TabPages.Contains(FingerprintTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["FingerprintTabPage"])
            {
                List<Mx5Cpp.Mx5Hub> HUBS1 = DraveDor.DraveDorApi.GetHubs();
                List<Mx5Cpp.Mx5UsbDevice> DEVICES1 = DraveDor.DraveDorApi.GetDevices();

                // Check to see if a reader is connection to the system or not
                bool bFingerprintReaderIsPresent = false;
                // Stays null when no hub lists the selected unit's first device ID, and the reader
                // then counts as absent.
                Mx5Cpp.Mx5Hub TargetHub = null;

                // Only check if an MX5 device is selected by the user
                if (SelectedCliUnit != null)
                {
                    // Locate our Hub that is running our CLI process
                    foreach (var hub in HUBS1)
                    {
                        // The loops do not stop at the first match, so if several hubs list the
                        // ID, the last one wins.
                        foreach (var regId in hub.RegIds)
                        {
                            // Only the first CLI device of the selected unit is matched, so
                            // CLIDEVICES must hold at least one entry.
                            if (regId == SelectedCliUnit.CLIDEVICES[0].ID)
                            {
                                TargetHub = hub;
                            }
                        }
                    }

                    // Look for our "Fingerprint" reader because it is too early to launch the FinderprinTabPage here
                    if (TargetHub != null)
                    {
                        // Known fingerprint reader VID/PID pairs come from the XML configuration,
                        // so new readers are recognised by config rather than code.
                        List<DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfigDeviceVidPid> fingerPrintDevices = XmlConfig.GetFPDevices();
                        foreach (string hubDevice in TargetHub.HubDevices)
                        {
                            foreach (DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfigDeviceVidPid fingerPrintDevice in fingerPrintDevices)
                            {
                                // A plain substring test. A hub device string matches when it
                                // contains both the PID text and the VID text anywhere, in either
                                // order.
                                if (hubDevice.Contains(fingerPrintDevice.PID) && hubDevice.Contains(fingerPrintDevice.VID))
                                {
                                    bFingerprintReaderIsPresent = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no unit selected the presence test is skipped and the page is allowed.
                    bFingerprintReaderIsPresent = true;
                }

                // Check to see if more than one instance of the fingerprint reader is connected to the system
                if (CountFPDevices() > 1)
                {
                    // Only a warning; opening is blocked only by the absence check below.
                    MessageBox.Show("More than one Fingerprint reader was found on the system. From the Fingerprint tab, make sure to select the reader you want to configure.", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // Only display this warning if and MX5 device is selected, so it does not display if no MX5 device is plugged in for example
                if (!bFingerprintReaderIsPresent)
                {
                    MessageBox.Show("Unable to connect to the selected device's fingerprint reader.", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                }
            }

            // This page is a routing point rather than a real destination. With a device selected
            // it sends the selection on to another page or cancels.
            if (mainTabControl.TabPages.Contains(SettingsFileDummyTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["SettingsFileDummyTabPage"])
            {
                // The return skips every later block, so nothing else is evaluated for this
                // change.
                if (DevicesListView.SelectedItems.Count == 0)
                {
                    MessageBox.Show("Please select a device before proceeding.", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    return;
                }

                // The selected list item is cast to GarneRixMainListViewItem, so DevicesListView
                // is expected to hold only that type.
                var unit = (GarneRix.GarneRixMainListViewItem)(DevicesListView.SelectedItems[0]);
                // Units with more than one CLI device go to SettingsDummyTabPage. Because that
                // block comes next, its checks then run in this same call. A single-device unit
                // whose hardware ID label matches neither string below gets no action here, and
                // the selection proceeds.
                if (unit.CLIUNIT != null && unit.CLIUNIT.CLIDEVICES.Count > 1)
                {
                    mainTabControl.SelectedTab = SettingsDummyTabPage;
                }
                else if (
                    string.Compare(SelectedDeviceHWIDLabel.Text, "Hardware ID: Not Available") == 0 ||
                    string.Compare(SelectedDeviceHWIDLabel.Text, "Hardware ID: 8058") == 0)
                {
                    // The model is read from the label text, so a label containing "MX5T" anywhere
                    // counts.
                    bool mx5t = SelectedDeviceModelLabel.Text.Contains("MX5T");
                    // The routing depends on the page last visited. From the device selector page
                    // or no page, it goes to RFIDDualTabPage. From RFIDDualTabPage, it goes back
                    // to DeviceSelectorTabPage. From FingerprintTabPage, it stays on
                    // FingerprintTabPage. A null LastSelectedTab is always caught by this first
                    // branch.
                    if (mx5t && (LastSelectedTab == DeviceSelectorTabPage || LastSelectedTab == null))
                    {
                        mainTabControl.SelectedTab = RFIDDualTabPage;
                    }
                    else if (mx5t && (LastSelectedTab == RFIDDualTabPage || LastSelectedTab == null))
                    {
                        mainTabControl.SelectedTab = DeviceSelectorTabPage;
                    }
                    else if (mx5t && (LastSelectedTab == FingerprintTabPage || LastSelectedTab == null))
                    {
                        mainTabControl.SelectedTab = FingerprintTabPage;
                    }
                    else
                    {
                        // The substrings are tested in this order and the first match wins. For
                        // example, a label containing both "TEST" and "K9" gets the test-device
                        // message.
                        if (SelectedDeviceModelLabel.Text.Contains("TEST"))
                        {
                            MessageBox.Show("This is a test BL3-Serial device. Device settings are not yet available on this device. Please ensure the blue LED is on but not rapidly flashing, then refresh the device list", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (SelectedDeviceModelLabel.Text.Contains("FUTURE"))
                        {
                            MessageBox.Show("This is an unassigned BL3-Serial device. This Device does not yet exist", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (SelectedDeviceModelLabel.Text.Contains("BT-DEVICE"))
                        {
                            MessageBox.Show("The device's COM port cannot be accessed. Please ensure the device is fully powered up and the LED is not Rapid flashing before plugging the device into the USB Port. Please also ensure that the device's COM port for this device is not being used by another application and that the device is not in pairing mode",
                                "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (SelectedDeviceModelLabel.Text.Contains("K9"))
                        {
                            MessageBox.Show("This device is in non-composite mode. It is not possible to upgrade firmware or change the USB Channel directly in this mode. Press and hold the barcode LED trigger button for about 10 seconds or until you hear a beep to return to factory default settings. Refer to the manual, Section Q, for more information", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            MessageBox.Show("This MX5 device is not supported by this utility and requires an older utility version 2.8.3 or higher.", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        // Every message path in this else cancels, so unsupported or not-ready
                        // models never leave the current page.
                        e.Cancel = true;
                    }
                }
            }

            // Has the same hardware-ID routing as the block above, plus the plain entry path. It
            // refuses entry when the select button is disabled or the device list is still
            // refreshing. Otherwise it opens the selected device.
            if (mainTabControl.TabPages.Contains(SettingsDummyTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["SettingsDummyTabPage"])
            {
                if (
                    string.Compare(SelectedDeviceHWIDLabel.Text, "Hardware ID: Not Available") == 0 ||
                    string.Compare(SelectedDeviceHWIDLabel.Text, "Hardware ID: 8058") == 0)
                {
                    bool mx5t = SelectedDeviceModelLabel.Text.Contains("MX5T");
                    if (mx5t && (LastSelectedTab == DeviceSelectorTabPage || LastSelectedTab == null))
                    {
                        mainTabControl.SelectedTab = RFIDDualTabPage;
                    }
                    else if (mx5t && (LastSelectedTab == RFIDDualTabPage || LastSelectedTab == null))
                    {
                        mainTabControl.SelectedTab = DeviceSelectorTabPage;
                    }
                    else if (mx5t && (LastSelectedTab == FingerprintTabPage || LastSelectedTab == null))
                    {
                        mainTabControl.SelectedTab = FingerprintTabPage;
                    }
                    else
                    {
                        if (SelectedDeviceModelLabel.Text.Contains("TEST"))
                        {
                            MessageBox.Show("This is a test BL3-Serial device. Device settings are not yet available on this device. Please ensure the blue LED is on but not rapidly flashing, then refresh the device list", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (SelectedDeviceModelLabel.Text.Contains("FUTURE"))
                        {
                            MessageBox.Show("This is an unassigned BL3-Serial device. This Device does not yet exist", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (SelectedDeviceModelLabel.Text.Contains("BT-DEVICE"))
                        {
                            MessageBox.Show("The device's COM port cannot be accessed. Please ensure the device is fully powered up and the LED is not Rapid flashing before plugging the device into the USB Port. Please also ensure that the device's COM port for this device is not being used by another application and that the device is not in pairing mode", 
                                "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (SelectedDeviceModelLabel.Text.Contains("K9"))
                        {
                            MessageBox.Show("This device is in non-composite mode. It is not possible to upgrade firmware or change the USB Channel directly in this mode. Press and hold the barcode LED trigger button for about 10 seconds or until you hear a beep to return to factory default settings. Refer to the manual, Section Q, for more information", 
                                "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            MessageBox.Show("This MX5 device is not supported by this utility and requires an older utility version 2.8.3 or higher.", 
                                "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        e.Cancel = true;
                    }
                }
                else if (!MainSelectButton.Enabled)
                {
                    // MainSelectButton being disabled is taken to mean no usable device is
                    // selected.
                    MessageBox.Show("Please select a device before proceeding.", "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                }
                else if (deviceListRefreshing)
                {
                    // The \r sequences break the message into lines inside the message box.
                    MessageBox.Show("Please wait until the device list has been fully refreshed before \rediting a device, or press the \"Cancel\" button next to the \rprogress bar to cancel refreshing.",
                            "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                }
                else
                {
                    // The selected device is opened, the same as pressing the select button, once
                    // this handler has returned: Mono shows the page being selected after the
                    // handler, over any page selected in it, so this selection is cancelled.
                    e.Cancel = true;
                    // BeginInvoke queues MainSelectButton_Click on the form's message loop, so it
                    // runs after this handler and its cancel have finished. It receives the tab
                    // control as sender and the cancel args as its EventArgs.
                    BeginInvoke(new EventHandler(MainSelectButton_Click), sender, e);
                }
            }

            // Runs when the user goes back to the device selector from an open device. It settles
            // pending edits, then closes the device unless it is busy.
            if (mainTabControl.TabPages.Contains(SelectorDummyTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["SelectorDummyTabPage"])
            {
                // if we're verifying, force the TabControl to go back to the Device Settings Tab
                if (FwupProgressBarInfo1Label_1.Text.Contains("Verifying") || FwupProgressBarInfo1Label_2.Text.Contains("Verifying"))
                {
                    // The return skips the save prompt and the device close while verification is
                    // shown.
                    mainTabControl.SelectedTab = DeviceSettingsTabPage;
                    return;
                }


                // An enabled save button means unsaved edits, and it is disabled again after each
                // save or reload. UnitClosed suppresses the prompt.
                if (btnSaveDeviceSettings.Enabled && !UnitClosed)
                {
                    // Yes saves and No reloads from the device, which drops the edits. Either way
                    // the change is cancelled, so the user stays on the device pages. A second
                    // attempt passes because the save button has been disabled by then.
                    DialogResult dr = MessageBox.Show("You have made changes to the reader's settings. \rWould you like to save your settings to the device?", "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dr == DialogResult.Yes)
                    {
                        btnSaveNewSettings_Click(sender, e);
                    }
                    else if (dr == DialogResult.No)
                    {
                        btnGetCurrentSettings_Click(sender, e);
                    }
                    e.Cancel = true;
                    return;
                }

                // If the close button or a removal already closed the device, it is not closed
                // again here.
                if (!deviceCloseButtonClicked && !deviceWasRemoved)
                {
                    if (deviceRebooting || writingToDevice)
                    {
                        // A device that is rebooting or being written to is not closed. The user
                        // stays on the current page.
                        e.Cancel = true;
                    }
                    else
                    {
                        // CloseDevice runs before InitMain so the main page is rebuilt with no
                        // device open.
                        CloseDevice();
                        InitMain();
                    }
                }

                // Safeguard in case the device was removed while the utility was writing changes
                if (!writingToDevice && !deviceRebooting) { deviceWasRemoved = false; }

                // The flag is consumed by this pass, so the next return to the selector is judged
                // afresh.
                deviceCloseButtonClicked = false;
            }

            // Blocks opening the quick-settings entry while the device list is still refreshing.
            if (mainTabControl.TabPages.Contains(QuicksetDummyTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["QuicksetDummyTabPage"])
            {
                if (deviceListRefreshing)
                {
                    MessageBox.Show("Please wait until the device list has been fully refreshed before \rediting a device, or press the \"Cancel\" button next to the \rprogress bar to cancel refreshing.",
                            "Warning: Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                }
            }

            if (mainTabControl.TabPages.Contains(DeviceSettingsTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["DeviceSettingsTabPage"])
            {
                // A write in progress is reported as a reboot. After a device removal the page is
                // allowed, so the user is not held there.
                if (writingToDevice && !deviceWasRemoved)
                {
                    MessageBox.Show("The device is currently rebooting. Please stand-by.", "Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    e.Cancel = true;
                }
            }

            // Unlike the selector block, Yes saves and then lets the change go ahead. No cancels
            // and reloads. A YesNo box returns only these two results.
            if (mainTabControl.TabPages.Contains(SettingsFileTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["SettingsFileTabPage"])
            {
                // if we're verifying, force the TabControl to go back to the Device Settings Tab
                if (FwupProgressBarInfo1Label_1.Text.Contains("Verifying") || FwupProgressBarInfo1Label_2.Text.Contains("Verifying"))
                {
                    mainTabControl.SelectedTab = DeviceSettingsTabPage;
                    return;
                }

                if (btnSaveDeviceSettings.Enabled)
                {
                    DialogResult dr = MessageBox.Show("You have made changes to the reader's settings. \rWould you like to save your settings to the device?", "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dr == DialogResult.Yes)
                    {
                        btnSaveNewSettings_Click(sender, e);
                    }
                    else if (dr == DialogResult.No)
                    {
                        e.Cancel = true;
                        btnGetCurrentSettings_Click(sender, e);
                    }
                }

                // Checked after the save prompt, so a save can run and the change can still be
                // cancelled if the device is rebooting.
                if (deviceRebooting)
                {
                    MessageBox.Show("The device is currently rebooting. Please stand-by.", "Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    e.Cancel = true;
                }
            }

            // Has the same save-or-reload prompt as the settings-file page. It also blocks the
            // change while a write is in progress.
            if (mainTabControl.TabPages.Contains(QuicksetBarcodeTabPage) && mainTabControl.SelectedTab == mainTabControl.TabPages["QuicksetBarcodeTabPage"])
            {
                if (btnSaveDeviceSettings.Enabled)
                {
                    DialogResult dr = MessageBox.Show("You have made changes to the reader's settings. \rWould you like to save your settings to the device?", "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dr == DialogResult.Yes)
                    {
                        btnSaveNewSettings_Click(sender, e);
                    }
                    else if (dr == DialogResult.No)
                    {
                        e.Cancel = true;
                        btnGetCurrentSettings_Click(sender, e);
                    }
                }

                if (deviceRebooting || writingToDevice)
                {
                    MessageBox.Show("The device is currently rebooting. Please stand-by.", "Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    e.Cancel = true;
                }
            }
        }

        private void btnResetToDefaults_Click(object sender, EventArgs e)
        {
            // Declining reloads the current settings from the device, which also drops any unsaved
            // edits.
            var dr = MessageBox.Show("\"Reset to Defaults\" will replace all of the current device settings with the factory defaults. All current device settings will be lost, and a device reboot may be required.\r\r Do you want to continue?", "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == DialogResult.No)
            {
                btnGetCurrentSettings_Click(sender, e);
                return;
            }

            // Cursor.Current shows the wait cursor until it is reset after the delay below.
            Cursor.Current = Cursors.WaitCursor;

            // we need to count the number of tabs to make sure we are loading all modules
            int numTabs = 0;
            // Module pages are weighted 1 and 2 so the sum names the set present. Module 1 only
            // gives 1, module 2 only gives 2, and both give 3. With neither page, nothing is
            // reset, but the jump and delay still run.
            foreach (TabPage tp in DeviceTabControl.TabPages)
            {
                if (string.Compare(tp.Name, "ModuleTabPage_1") == 0) { numTabs += 1; }
                if (string.Compare(tp.Name, "ModuleTabPage_2") == 0) { numTabs += 2; }
            }
            if (numTabs == 1)
            {
                // Every branch clears the VRS channels through module 1's client. Each branch then
                // resets only the modules whose pages are present.
                ModuleSettingUI1.GetClient().SERVER.DEVICEMANAGER.clearVrsChannels();
                ModuleSettingUI1.ResetToFactoryDefault();
            }
            else if (numTabs == 2)
            {
                ModuleSettingUI1.GetClient().SERVER.DEVICEMANAGER.clearVrsChannels();
                ModuleSettingUI2.ResetToFactoryDefault();
            }
            else if (numTabs == 3)
            {
                ModuleSettingUI1.GetClient().SERVER.DEVICEMANAGER.clearVrsChannels();
                ModuleSettingUI1.GetClient().SERVER.DEVICEMANAGER.clearVrsChannels();
                ModuleSettingUI1.ResetToFactoryDefault();
                ModuleSettingUI2.ResetToFactoryDefault();
            }

            // Starts with the first device's client. Its DEVICE_TYPE decides whether the jump
            // commands are sent.
            CydaNex.CydaNexService.CydaNexClient curClient = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]);

            // device type 2 is an SRL device
            if (curClient.DEVICE_TYPE != 2)
            {
                // Each non-SRL module gets the jump-to-application command. When a second device
                // exists, curClient is reassigned to it, so the type test after the delay reads
                // the second module's client.
                curClient.SERVER.Jmp2App();

                if (SelectedCliUnit.CLIDEVICES.Count > 1)
                {
                    curClient = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[1]);
                    curClient.SERVER.Jmp2App();
                }
            }

            // Gives the device 12000 ms to restart before the cursor is restored and the device
            // page is reloaded or closed.
            DelayMS(12000);

            Cursor.Current = Cursors.Default;

            // if this device is an SRL Bluetooth, we don't want to close, we want to refresh, as this device does not go into BL3 mode and resets itself during factory default reset
            if (curClient.DEVICE_TYPE == 2)
            {
                btnGetCurrentSettings_Click(sender, e);
            }
            else
            {
                DeviceSettingsCloseButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Thread body for btnGetCurrentSettings_Click: a single 8000 ms DelayMS.
        /// </summary>
        private void delay()
        {
            DelayMS(8000);
        }

        private void btnGetCurrentSettings_Click(object sender, EventArgs e)
        {
            // Start returns at once and nothing here joins the thread, so the reload below runs
            // without waiting for the 8000 ms.
            Thread tRefresh = new Thread(delay);
            tRefresh.Start();

            // Closing and reopening the first device's client makes it read the device's current
            // state. Only CLIDEVICES[0] is reopened here.
            CliUi.CloseClient(SelectedCliUnit.CLIDEVICES[0]);
            CliUi.OpenClient(SelectedCliUnit.CLIDEVICES[0]);

            CydaNex.CydaNexService.CydaNexClient curClient = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]);
            // Module 1's settings UI is rebound to the reopened client before any of its Init
            // calls read from it.
            ModuleSettingUI1.BindClient(curClient);

            // We need this here in case the RW device wasn't set to Auto Read upon opening this device
            if (DeviceTabControl.SelectedTab == RfidRWSettingUi.getTabPage())
            {
                // Calling the two checkbox handlers directly re-applies their current state to the
                // freshly opened RFID page.
                RfidRWSettingUi.UpdateUI(RfidRWSettingUi.getComName());
                RfidAutoReadCheckBox_CheckedChanged(sender, e);
                RfidMemoryAutoReadRadioButton_CheckedChanged(sender, e);
            }

            // Only pages present in DeviceTabControl are reinitialised, so a module or feature
            // without a page is skipped.
            foreach (TabPage tp in DeviceTabControl.TabPages)
            {
                // Settings UI for Module 1
                if (string.Compare(tp.Name, "ModuleTabPage_1") == 0)
                {
                    // device type 1 is an MX device, device type 2 is an SRL device
                    if (curClient.DEVICE_TYPE == 1)
                    {
                        ModuleSettingUI1.InitUI();
                        ModuleSettingUI1.InitMsrUI();
                        // Without a barcode page, the general section is refreshed through its
                        // barcode-free variant instead.
                        if (ModuleSettingUI1.BarcodeTabPagePresent) { ModuleSettingUI1.InitBarcodeUI(); } else { ModuleSettingUI1.UpdateUI_GeneralWithoutBarcode(); }
                        if (ModuleSettingUI1.RfidTabPagePresent) { ModuleSettingUI1.InitRfidUI(); }
                        if (ModuleSettingUI1.EmTabPagePresent) { ModuleSettingUI1.InitEmUI(); }
                    }
                    else if (curClient.DEVICE_TYPE == 2)
                    {
                        // The SRL profile is refreshed on the device manager before the SRL UIs
                        // are initialised.
                        curClient.SERVER.DEVICEMANAGER.refreshSrlProfile();
                        ModuleSettingUI1.InitSrlUI();
                        if (ModuleSettingUI1.SrlBarcodeTabPagePresent) { ModuleSettingUI1.InitSrlBarcodeUI(); }
                        if (ModuleSettingUI1.SrlMsrTabPagePresent) { ModuleSettingUI1.InitSrlMsrUI(); }
                        if (ModuleSettingUI1.SrlRfidTabPagePresent) { ModuleSettingUI1.InitSrlRfidUI(); }
                    }
                }

                // Settings UI for Module 2
                if (string.Compare(tp.Name, "ModuleTabPage_2") == 0)
                {
                    // Module 2's type is read from the second device's own client, which was not
                    // reopened above.
                    if (SelectedCliUnit.CLIDEVICES[1].CLIENT.DEVICE_TYPE == 1)
                    {
                        ModuleSettingUI2.InitUI();
                        ModuleSettingUI2.InitMsrUI();
                        if (ModuleSettingUI2.BarcodeTabPagePresent) { ModuleSettingUI2.InitBarcodeUI(); } else { ModuleSettingUI2.UpdateUI_GeneralWithoutBarcode();}
                        if (ModuleSettingUI2.RfidTabPagePresent) { ModuleSettingUI2.InitRfidUI(); }
                        if (ModuleSettingUI2.EmTabPagePresent) { ModuleSettingUI2.InitEmUI(); }
                    }
                }
                else if (string.Compare(tp.Name, "BluetoothTabPage") == 0)
                {
                    // The Bluetooth page is updated only when the first device's client is type 2.
                    if (curClient.DEVICE_TYPE == 2)
                    {
                        BluetoothSettingUi.UpdateUI();
                    }
                }
            }

            // Marks the page as having no unsaved edits. Quick settings is set to the opposite, so
            // it ends up enabled.
            btnSaveDeviceSettings.Enabled = false;
            btnQuickSettings.Enabled = !btnSaveDeviceSettings.Enabled;
        }

        private void btnSaveNewSettings_Click(object sender, EventArgs e)
        {
            // A USB channel change on either module takes priority over a reboot-only change.
            // Declining it reloads the device settings. Declining a reboot-only change returns
            // without reloading, so the edits stay pending.
            if ((ModuleSettingUI1.NEWFWFLAG || ModuleSettingUI2.NEWFWFLAG))
            {
                var dr = MessageBox.Show("You have changed the USB Channel for this device, which will affect all settings on the device, including the Device Output Control and the settings for each module. \r\rThe default settings of the new USB channel will override any setting changes prior to switching channels. All current device settings will be lost. \r\r Do you want to continue?", "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.No)
                {
                    btnGetCurrentSettings_Click(sender, e);
                    return;
                }
            }
            else if ((ModuleSettingUI1.REBOOTFLAG != 0 || ModuleSettingUI2.REBOOTFLAG != 0))
            {
                var dr = MessageBox.Show("A change was made to the Output Control settings which will require the device to reboot before the changes will take effect. The device will need to reboot for it to work properly.\r\r Do you want to continue?", "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.No)
                {
                    return;
                }
            }

            // Module 1's client is used for the channel clear and the beep, while both module UIs
            // save their own settings.
            CydaNex.CydaNexService.CydaNexClient curClient = ModuleSettingUI1.GetClient();
            curClient.SERVER.DEVICEMANAGER.clearVrsChannels();
            ModuleSettingUI1.Save();
            ModuleSettingUI2.Save();

            // Waits 3000 ms after saving before the confirmation beep.
            DelayMS(3000);

            // device type 2 is an SRL device
            if ((curClient != null) && curClient.DEVICE_TYPE != 2) { curClient.Beep(); }
            // Brings the form back to the front after the message boxes and waits.
            this.Activate();
            btnSaveDeviceSettings.Enabled = false;
            btnQuickSettings.Enabled = !btnSaveDeviceSettings.Enabled;

            // See we can make the device reboot automatically and do it for the user, but we notify the user first
            if (ModuleSettingUI1.NEWFWFLAG)
            {
                btnReboot_Click(sender, e);
            }
            else if (ModuleSettingUI1.REBOOTFLAG != 0)
            {
                btnReboot_Click(sender, e);
                // A 5000 ms pause after the reboot request, before the device is closed.
                DelayMS(5000);

                // Go back to the main page since the mode affects many settings, like the number of modules ... etc
                CloseDevice();
                InitMain();
            }

            if (ModuleSettingUI2.NEWFWFLAG) 
            {
                btnReboot_Click(sender, e);
                return;
            }
            else if (ModuleSettingUI2.REBOOTFLAG != 0)
            {
                btnReboot_Click(sender, e); 
                DelayMS(5000);

                // Go back to the main page since the mode affects many settings, like the number of modules ... etc
                CloseDevice();
                InitMain();
            }
        }

        private void btnFirmwareUpgrade_Click(object sender, EventArgs e)
        {
            // Declining returns before any page or device is touched.
            var dr = MessageBox.Show("You have clicked on Firmware Update which will change the firmware and settings. The defaults will be different than the ones currently showing. The MX5 device may reboot during the process.\r\r Do you want to continue?", "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == DialogResult.No)
            {
                return;
            }

            CydaNex.CydaNexService.CydaNexClient curClient = null;
            // The target module follows the device tab that is selected. Any other tab only
            // handles an SRL device already in the bootloader.
            if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_1"])
            {
                curClient = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]);
                if (curClient != null)
                {
                    // MX device only (device type 1)
                    if (curClient.DEVICE_TYPE == 1)
                    {
                        // A device already in the bootloader is sent back to its application
                        // instead of starting a new update.
                        if (curClient.ISBOOTLOAD)
                        {
                            curClient.SERVER.Jmp2App();
                        }
                        else
                        {
                            // The settings page is swapped for the firmware-update page at the
                            // same index, so the tab order stays unchanged.
                            int index = DeviceTabControl.TabPages.IndexOf(ModuleTabPage_1);
                            DeviceTabControl.TabPages.Remove(ModuleTabPage_1);

                            ModuleFwupUI1.BindClient(curClient);
                            ModuleFwupUI1.InitUI();
                            DeviceTabControl.TabPages.Insert(index, FwupTabPage_1);
                            DeviceTabControl.SelectedTab = DeviceTabControl.TabPages["FwupTabPage_1"];

                            Cursor.Current = Cursors.WaitCursor;
                            // Each Close call reports whether its UI closed. Only then is its page
                            // removed.
                            if (ModuleSettingUI1.CloseMsrUI()) { DeviceTabControl.TabPages.Remove(MsrTabPage); }
                            if (ModuleSettingUI1.CloseRfidUI()) { DeviceTabControl.TabPages.Remove(RfidTabPage); }
                            if (ModuleSettingUI1.CloseBarcodeUI()) { DeviceTabControl.TabPages.Remove(BarcodeTabPage); }
                            if (ModuleSettingUI1.CloseScUI()) { DeviceTabControl.TabPages.Remove(SmartCardTabPage);  }
                            if (ModuleSettingUI1.CloseTestUI()) { DeviceTabControl.TabPages.Remove(TestTabPage1); }

                            // After the jump to the bootloader and a 12000 ms wait, the device is
                            // closed and the main page rebuilt.
                            curClient.SERVER.Jmp2Bl3();
                            DelayMS(12000);

                            CloseDevice();
                            InitMain();
                        }
                    }
                    // SRL device (device type 2)
                    else if (curClient.DEVICE_TYPE == 2)
                    {
                        // An SRL device already in the bootloader just has its firmware page
                        // shown.
                        if (curClient.ISBOOTLOAD)
                        {
                            DeviceTabControl.SelectedTab = SrlFwupTabPage;
                        }
                        else
                        {
                            int index = DeviceTabControl.TabPages.IndexOf(ModuleTabPage_1);
                            DeviceTabControl.TabPages.Remove(ModuleTabPage_1);

                            ModuleSrlFwupUi.BindClient(curClient);
                            ModuleSrlFwupUi.InitUI();
                            DeviceTabControl.TabPages.Insert(index, SrlFwupTabPage);
                            DeviceTabControl.SelectedTab = DeviceTabControl.TabPages["SrlFwupTabPage"];

                            Cursor.Current = Cursors.WaitCursor;
                            if (ModuleSettingUI1.CloseSrlMsrUI()) { DeviceTabControl.TabPages.Remove(SrlMsrTabPage); }
                            if (ModuleSettingUI1.CloseSrlRfidUI()) { DeviceTabControl.TabPages.Remove(SrlRfidTabPage); }
                            if (ModuleSettingUI1.CloseSrlBarcodeUI()) { DeviceTabControl.TabPages.Remove(SrlBarcodeTabPage); }
                            if (ModuleSettingUI1.CloseSrlTestUI()) { DeviceTabControl.TabPages.Remove(TestTabPage1); }
                            if (ModuleSettingUI1.CloseBluetoothUI()) { DeviceTabControl.TabPages.Remove(BluetoothTabPage); }

                            // SRL devices enter the bootloader through the SRL master profile
                            // rather than the server's Jmp2Bl3.
                            curClient.SRLPROFILE.SRLMASTER.startBootload();
                            DelayMS(12000);

                            CloseDevice();
                            InitMain();
                        }
                    }
                }
            }
            else if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_2"])
            {
                // Module 2 has no device-type check and always follows the MX path: Jmp2App or
                // Jmp2Bl3.
                curClient = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[1]);
                if (curClient != null)
                {
                    if (curClient.ISBOOTLOAD)
                    {
                        curClient.SERVER.Jmp2App();
                    }
                    else
                    {
                        int index = DeviceTabControl.TabPages.IndexOf(ModuleTabPage_2);
                        DeviceTabControl.TabPages.Remove(ModuleTabPage_2);

                        ModuleFwupUI2.BindClient(curClient);
                        ModuleFwupUI2.InitUI();
                        DeviceTabControl.TabPages.Insert(index, FwupTabPage_2);
                        DeviceTabControl.SelectedTab = DeviceTabControl.TabPages["FwupTabPage_2"];

                        Cursor.Current = Cursors.WaitCursor;
                        if (ModuleSettingUI2.CloseMsrUI()) { DeviceTabControl.TabPages.Remove(MsrTabPage); }
                        if (ModuleSettingUI2.CloseRfidUI()) { DeviceTabControl.TabPages.Remove(RfidTabPage); }
                        if (ModuleSettingUI2.CloseBarcodeUI()) { DeviceTabControl.TabPages.Remove(BarcodeTabPage); }

                        curClient.SERVER.Jmp2Bl3();
                        DelayMS(12000);

                        CloseDevice();
                        InitMain();
                    }
                }
            }
            else
            {
                // Only an SRL client in the bootloader gets a response here: its firmware page is
                // selected. Other cases do nothing.
                curClient = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]);
                if (
                    (curClient != null) &&
                    (curClient.DEVICE_TYPE == 2) &&
                    (curClient.ISBOOTLOAD))
                {
                    DeviceTabControl.SelectedTab = SrlFwupTabPage;
                }
            }

            return;
        }

        private void SoundOnCheckBox_1_CheckedChanged(object sender, EventArgs e)
        {
            // Each general checkbox of module 1 triggers the same re-read of all general settings
            // rather than updating a single value.
            ModuleSettingUI1.UpdateSettings_General();
        }

        private void LedOnCheckBox_1_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_General();
        }

        private void CardSlotSensorCheckBox_1_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_General();
        }

        private void EnableAddOnCableCheckBox_1_CheckedChanged(object sender, EventArgs e)
        {
        }
    }
}
