/*
 * Drives the device-list side of the main form. A background scan finds USB devices, groups them
 * into list items and passes them to the UI thread through progress reports. Found items are
 * buffered in ListViewItems and only moved into DevicesListView when the scan completes with an
 * unchanged device count. A watchdog timer is restarted as devices are found. Selecting an item
 * shows its details and toggles its LED. The RFID-Dual tab calls a native reader API whose calls
 * act on a previously chosen device and configuration, and a second worker polls that reader's
 * card ID.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DPUruNet;
using Microsoft.Win32;
using CydaNex;
using CydaNex.CydaNexService;
using DraveDor;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using Mx5Cpp;

using SimpleWifi;
using Renci.SshNet;

#endregion

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        #region Main Form

        /// <summary>
        /// Reacts to selection changes in the device list. With nothing selected, it clears the
        /// preview, details, tabs and buttons and switches off the LED of the item remembered in
        /// LastSelectedDeviceIndex. With one item selected, it remembers that index, shows the
        /// details and lights the LED of each device in the unit. With several items selected, only
        /// the wait cursor is set and reset. Each device is opened with CliUi.OpenClient and closed
        /// again in the same step, so no client stays open between selections.
        /// </summary>
        private void DevicesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
			int cnt = DevicesListView.SelectedIndices.Count;
			if (cnt == 0)
			{
				ClearDevicesPreview();
				MainSelectButton.Enabled = false;
				MainSettingsFileButton.Enabled = false;
				MainQuicksetButton.Enabled = false;
				MainQuicksetButton.Visible = false;
                DeviceSelectTextBox.Text = "";
                ClearSelectedDeviceDetails();
				ClearSelectedDeviceTabs();

				//Turn off the LED of the previously selected item
                if (LastSelectedDeviceIndex >= 0)
                {
                    // The stored index is used directly against Items, so it must still point at
                    // the same entry that was selected earlier.
                    GarneRixMainListViewItem lastItem = (GarneRixMainListViewItem)DevicesListView.Items[LastSelectedDeviceIndex];

                    if (lastItem.CLIUNIT != null)
                    {
                        foreach (CydaNexDevice dev in lastItem.CLIUNIT.CLIDEVICES)
                        {
                            //Don't turn off the LED for dual devices that share a com port
                            if (dev.HWID != null)
                            {
                                // Devices with a null HWID are skipped entirely. Non-bootload
                                // devices whose HWID is not eight characters long take the normal
                                // LED path. Bootload devices with such HWIDs are not touched here.
                                if (!dev.ISBOOTLOAD && dev.HWID.Length != 8)
                                {
                                    var client = CliUi.OpenClient(dev);
                                    if (client != null)
                                    {
                                        client.FlashLED(false);

                                        // After flashing is stopped, devices whose name contains
                                        // "CBP" receive SetDeviceLEDState(false) and every other
                                        // device receives SetDeviceLEDState(true).
                                        if (client.DEVICE.NAME.Contains("CBP"))
                                        {
                                            SetDeviceLEDState(client, false);
                                        }
                                        else
                                        {
                                            SetDeviceLEDState(client, true);
                                        }

                                        CliUi.CloseClient(dev);
                                    }
                                    else
                                    {
                                        Console.WriteLine("In SelectedIndexChanged, Unable to open device.  LED could not be turned off.");
                                    }
                                }
                                else if (dev.HWID.Length == 8)
                                {
	                                // Eight-character HWIDs take this branch even in bootload.
	                                // Only a type-2 client with a non-null SRLMASTER gets
	                                // UtilityLed(false); other clients are just opened and closed.
	                                var client = CliUi.OpenClient(dev);
	                                if (client != null)
	                                {
		                                if (client.DEVICE_TYPE == 2 && client.SRLPROFILE.SRLMASTER != null)
		                                {
			                                client.SRLPROFILE.SRLMASTER.UtilityLed(false);
		                                }

		                                CliUi.CloseClient(dev);
	                                }
	                                else
	                                {
		                                Console.WriteLine ("In SelectedIndexChanged, Unable to open device.  LED could not be turned off.");
	                                }
                                }
                            }
                        }
                    }
                    // Reset so that a second empty selection does not try to switch off the same
                    // item's LED again.
                    LastSelectedDeviceIndex = -1;
                }
            }      
			else if (cnt == 1)
			{
				GarneRixMainListViewItem item = (GarneRixMainListViewItem)DevicesListView.SelectedItems[0];
				// Remembered so that the cnt == 0 branch can later find this item and turn its LED
				// off.
				LastSelectedDeviceIndex = DevicesListView.SelectedIndices[0];

				UpdateDevicesPreview(item);
                // Details are cleared before they are refilled. Enumerated units get
                // UpdateSelectedDeviceDetails, while non-enumerated items below only get their
                // model and HWID labels.
                ClearSelectedDeviceDetails();

				//If the device is enumerated
				if (item.CLIUNIT != null)
				{
					UpdateSelectedDeviceDetails(item.CLIUNIT);

					//Turn on the LED
					foreach (CydaNexDevice dev in item.CLIUNIT.CLIDEVICES)
					{
						//Don't flash the LED for dual devices that share a com port
						if (!dev.ISBOOTLOAD && dev.HWID != null && dev.HWID.Length != 8)
						{
							// Uses the same HWID split as deselection. Non-bootload devices whose
							// HWID is not eight characters are opened here and their LED is set
							// flashing.
							var client = CliUi.OpenClient(dev);
							if (client != null)
							{
								client.FlashLED(true);

								//Read the battery level of HID devices with a MAG module
								if (client.DEVICE_TYPE == 1 && XmlConfig.GetConfigSeries(client.DEVICE.HWID).HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.MAG))
								{
									// The battery is read by pointing the Bluetooth settings UI at
									// this client in HID mode and connecting its HIDMASTER just
									// long enough to fetch the percentage string. The connect call
									// must come before the read, and the disconnect happens before
									// the CLI client is closed.
									BluetoothSettingUi.TYPE = BluetoothSettingUI.TYPES.HID;
									BluetoothSettingUi.UpdateClient(client);
									BluetoothSettingUi.HIDMASTER.connect();
									SelectedDeviceBatteryLabel.Text = BluetoothSettingUi.HIDMASTER.getBatteryPercentageStr();
									BluetoothSettingUi.HIDMASTER.disconnect();
								}

								CliUi.CloseClient(dev);
							}
							else
							{
								Console.WriteLine("In SelectedIndexChanged, unable open device.  LED light couldn't be turned on.");
							}

						}
                        //Flash only the BL3-Serial master device LED since the slave is sharing the com port
                        else if (dev.HWID != null && dev.HWID.Length == 8 )
						{
							var client = CliUi.OpenClient(dev);
							if (client != null)
							{
								// Only the serial master is driven. A master already in bootload
								// shows a bootload status instead of being lit, but the battery
								// label is filled in either case.
								if (client.DEVICE_TYPE == 2 && client.SRLPROFILE.SRLMASTER != null)
								{
									var device = client.SRLPROFILE.SRLMASTER;
									if (device.ISBOOTLOAD)
									{
										SelectedDeviceStatusLabel.Text = "Status: Bootload";
									}
									else
									{
										device.UtilityLed(true);
									}
									SelectedDeviceBatteryLabel.Text = device.getBatteryPercentage();
								}
								CliUi.CloseClient(dev);
							}
							else
							{
								Console.WriteLine ("In SelectedIndexChanged, unable open device.  LED light couldn't be turned on.");
							}
						}
						else if (dev.ISBOOTLOAD)
						{
							// Reached by bootload devices whose HWID is null or not eight
							// characters long. They only get the status text and no client is
							// opened.
							SelectedDeviceStatusLabel.Text = "Status: Bootload";
						}
					}

					// Select is enabled for every enumerated unit, including the error-HWID cases.
					// Their message is chosen by matching the HWID label text against three codes
					// in order. Any other HWID gets the editing hint.
					MainSelectButton.Enabled = true;

					//If the HWID is an error, change the device label
                    if (SelectedDeviceHWIDLabel.Text.Contains("FF000001"))
                    {
                        DeviceSelectTextBox.Text = "ERROR: This device encountered an EEPROM error. The device will remain in bootload mode. Please contact manufacturer for assistance";
                    }
                    else if (SelectedDeviceHWIDLabel.Text.Contains("FF000002"))
                    {
                        DeviceSelectTextBox.Text = "Error: This device does not have a valid HWID. Please contact manufacturer for assistance";
                    }
                    else if (SelectedDeviceHWIDLabel.Text.Contains("FF000003"))
                    {
                        DeviceSelectTextBox.Text = "Error: This device encountered a system memory error. Please contact manufacturer for assistance";
                    }
                    else
                    {
                        DeviceSelectTextBox.Text = "To edit a device's settings, double click a device in the Device List or highlight a device from the Device List and then click the Edit Selected Device button.";
                    }
				}
				//The detected device was not enumerated, so check if it's one of the non-enumerable devices or something else
				else
				{
					// Non-enumerated items are identified only by their display text, and that
					// text drives every choice below.
					string model = item.ToString();
					SelectedDeviceModelLabel.Text = "Model: " + model;

					// Only the exact model "MX5T-RFID" gets a fixed HWID label. Every other name,
					// including longer ones starting with "MX5T-RFID", shows Not Available.
					if (model == "MX5T-RFID")
					{
						SelectedDeviceHWIDLabel.Text = "HWID: 8058";
					}
					else
					{
						SelectedDeviceHWIDLabel.Text = "Hardware ID: Not Available";
					}

					MainSettingsFileButton.Enabled = false;
					// An MX5T name containing both "RFID" and "FP" ticks both checkboxes and adds
					// both tab pages. Any MX5T name enables Select, even one containing neither
					// word.
					if (model.StartsWith("MX5T"))
					{
                        if (model.Contains("RFID"))
                        {
                            MainRFIDDualEnabledCheckBox.Checked = true;
                            mainTabControl.TabPages.Add(RFIDDualTabPage);
                        }
						if (model.Contains("FP"))
						{
							MainFingerprintEnabledCheckBox.Checked = true;
							mainTabControl.TabPages.Add(FingerprintTabPage);
						}

						MainSelectButton.Enabled = true;
					}
					else
					{
						// Other models fall back to a message chosen from the model label, checked
						// in the order TEST, BT-DEVICE, K9, then a default. Select stays disabled
						// for all of them.
						if (SelectedDeviceModelLabel.Text.Contains("TEST"))
						{
							DeviceSelectTextBox.Text = "This is a test BL3-Serial device. Device settings are not yet available on this device. " +
							                           "Please ensure the blue LED is on but not rapidly flashing, then refresh the device list";
						}
                        else if (SelectedDeviceModelLabel.Text.Contains("BT-DEVICE"))
                        {
                            DeviceSelectTextBox.Text = "The device's COM port cannot be accessed. Please ensure the device is fully " +
                                                       "powered up and the LED is not Rapid flashing before plugging the device into the USB Port. Please " +
                                                       "also ensure that the device's COM port for this device is not being used by another application and that the device is not in pairing mode";
                        }
						else if (SelectedDeviceModelLabel.Text.Contains("K9"))
						{
							DeviceSelectTextBox.Text = "This device is in non-composite mode. It is not possible to upgrade firmware or change the USB Channel directly in this mode. Press and hold the barcode LED trigger button for about 10 seconds or until you hear a beep to return to " +
							                           "factory default settings. Refer to the manual, Section Q, for more information";
						}
						else
						{
							DeviceSelectTextBox.Text = "This MX5 device is not supported by this utility and requires an older utility version 2.8.3 or higher.";
						}

						MainSelectButton.Enabled = false;
					}
				}
			}

			//Do nothing if more than one item is selected

			Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Has no body, so entering the preview group box triggers nothing.
        /// </summary>
        private void DevicePreviewGroupBox_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Has no body, so clicking the preview picture triggers nothing.
        /// </summary>
        private void DevicePreviewPictureBox_Click(object sender, EventArgs e)
        {

        }
        #endregion

        #region RFID Dual Device

        /// <summary>
        /// Makes the given zero-based reader the active device for the API calls that follow, then
        /// sounds a beep on it. The int index is narrowed to short for SetActDev.
        /// </summary>
        private void RFIDDual_Init(int deviceIndex)
        {
            Console.WriteLine("usbconnect failed");
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActDev((short)deviceIndex); //setactdev
            RFIDeas_pcProxAPI.pcProxDLLAPI.BeepNow(1, 1);
        }

        /// <summary>
        /// Selects configuration ConfigNum, then finds the CardType argument in Command.cardTypes
        /// by linear search. It returns the first matching position, or -1 when the value is
        /// absent.
        /// </summary>
        private int RFIDDual_GetIndexByCardType(int CardType, byte ConfigNum)
        {
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActConfig(ConfigNum);
            RFIDeas_pcProxAPI.pcProxDLLAPI.GetCardType();
            int Index = -1;

            for (int i = 0; i < Command.cardTypes.Length; i++) {
                if (Command.cardTypes[i] == CardType) {
                    Index = i;
                    break;
                }
            }

            return Index;
        }

        /// <summary>
        /// Only exactly 1 counts as checked. Values of 0, negative numbers and anything above 1 all
        /// give false.
        /// </summary>
        private bool SetCheckBoxByInt(int status)
        {
            if (status == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads reader deviceIndex into the tab. Each getter works on whichever configuration
        /// SetActConfig last chose, so every read is preceded by the matching SetActConfig call.
        /// The beep flag also needs ReadCfg after the switch. The method ends with configuration 1
        /// active.
        /// </summary>
        private void RFIDDual_UpdateTab(int deviceIndex)
        {
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActDev((short)deviceIndex); //setactdev
            RFIDDualFWVersion.Text = "RFID-Dual Version: " + RFIDeas_pcProxAPI.pcProxDLLAPI.getPartNumberString();

            //get config 0
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActConfig(0); //set active config
            int cardType = RFIDeas_pcProxAPI.pcProxDLLAPI.GetCardType(); //getcardtype
            // Defaults to 0, so an unknown card type shows the first combo entry instead of an
            // index of -1. For example, if the reader returns the value stored at cardTypes[3],
            // the loop sets 3; if no element matches, 0 stays.
            int cardIndex = 0;

            for (int i = 0; i < Command.cardTypes.Length; i++)
            {
                if (Command.cardTypes[i] == cardType)
                {
                    cardIndex = i;
                    break;
                }
            }

            CARDTYPE1.SelectedIndex = cardIndex;

            // Read while configuration 0 is still active, so this is configuration 0's priority.
            int priority = RFIDeas_pcProxAPI.pcProxDLLAPI.GetCardPriority(); //GetCardPriority
            PRIORITY1.Checked = SetCheckBoxByInt(priority);

            //get Config 1
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActConfig(1); //set active config
            int cardType2 = RFIDeas_pcProxAPI.pcProxDLLAPI.GetCardType(); //GetCardType
            int cardIndex2 = 0;

            for (int i = 0; i < Command.cardTypes.Length; i++)
            {

                if (Command.cardTypes[i] == cardType2)
                {
                    cardIndex2 = i;
                    break;
                }
            }

            CARDTYPE2.SelectedIndex = cardIndex2;

            int priority2 = RFIDeas_pcProxAPI.pcProxDLLAPI.GetCardPriority(); //GetCardPriority
            PRIORITY2.Checked = SetCheckBoxByInt(priority2);

            // Each configuration is reselected and ReadCfg is called before its beep flag is read,
            // which ties each flag to the right configuration.
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActConfig(0);
            RFIDeas_pcProxAPI.pcProxDLLAPI.ReadCfg();

            RFIDDualBeep1CheckBox.Checked = SetCheckBoxByInt(RFIDeas_pcProxAPI.pcProxDLLAPI.getCfgFlags2_bBeepID());

            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActConfig(1);
            RFIDeas_pcProxAPI.pcProxDLLAPI.ReadCfg();

            RFIDDualBeep2CheckBox.Checked = SetCheckBoxByInt(RFIDeas_pcProxAPI.pcProxDLLAPI.getCfgFlags2_bBeepID());
        }

        private void RFIDDualSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Check if there are items in the list. Index change event can get triggered when the SelectedIndex property is set
            //even if those items still do not exist in the Items property collection
            if (RFIDDualSelectionComboBox.Items.Count > 0)
            {
                RFIDDual_Init(RFIDDualSelectionComboBox.SelectedIndex);
                RFIDDual_UpdateTab(RFIDDualSelectionComboBox.SelectedIndex);
            }
        }
        /// <summary>
        /// Reconnects to all readers each time the tab is entered. Any open connection is dropped
        /// first, then the search type is set and usbConnect runs before GetDevCnt is asked for the
        /// count. When no reader is found, the combo box contents and the auto-get worker are left
        /// as they were.
        /// </summary>
        private void RFIDDualTabPage_Enter(object sender, EventArgs e)
        {
            // Mono raises Enter again at each focus change inside the page; only entering it reloads.
            if (RFIDDualTabPage.Contains(ActiveControl))
                return;
            RFIDeas_pcProxAPI.pcProxDLLAPI.USBDisconnect(); //If going to RFID tab page with a com port open to an RFID-Dual (from "Save & Refresh" button of the config tag), 
                                                    //then close com port before reading again.

            RFIDeas_pcProxAPI.pcProxDLLAPI.SetDevTypeSrch(0);
            RFIDeas_pcProxAPI.pcProxDLLAPI.usbConnect();

            short deviceCount = RFIDeas_pcProxAPI.pcProxDLLAPI.GetDevCnt(); //get count

            if (deviceCount > 0)
            {
                RFIDDualSelectionComboBox.Items.Clear();

                // Combo entries are numbered from 1, while device indices passed to the API start
                // at 0, so entry "#1" is index 0. The combo index is used unchanged as the device
                // index.
                for (int i = 1; i <= deviceCount; i++)
                {
                    RFIDDualSelectionComboBox.Items.Add("RFID-Dual Device #" + i.ToString());
                }

                // Setting SelectedIndex from -1 to 0 raises
                // RFIDDualSelectionComboBox_SelectedIndexChanged. Because items now exist, that
                // handler also initializes and reads device 0 before the explicit calls below.
                RFIDDualSelectionComboBox.SelectedIndex = 0;

                RFIDDual_Init(0);
                RFIDDual_UpdateTab(0);

				// The poller is started only when it is not running. A running worker keeps
				// polling across later tab entries and reads whichever reader is active.
				if (!RFIDDualAutoGetWorker.IsBusy)
				{
					RFIDDualAutoGetWorker.RunWorkerAsync ();
				}
            }
        }

        private void RFIDDual_RefreshClicked(object sender, EventArgs e)
        {
            // Only rereads the settings. The active device is not reselected, so the read uses the
            // reader last chosen by the combo box or by entering the tab.
            RFIDDual_UpdateTab(RFIDDualSelectionComboBox.SelectedIndex);
        }

        /// <summary>
        /// A checked box maps to 1 and an unchecked box to 0. The save handler passes this as the
        /// priority and casts it to short for the beep flag.
        /// </summary>
        private ushort GetCheckBoxStatusAsUShort(CheckBox TheCheckBox)
        {
            if (TheCheckBox.Checked)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes both tab configurations. Configuration 0 and then configuration 1 are made active
        /// in turn and given their card type, priority and beep flag, and WriteCfg is called once
        /// after both are staged. The card type is taken from Command.cardTypes at the combo box
        /// index, so each CARDTYPE box needs a selection; an index of -1 would throw
        /// IndexOutOfRangeException.
        /// </summary>
        private void RFIDDual_SaveSettingsClicked(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            ushort result = 2;

            //Set config0 before save settings for Config 0.
            System.Console.WriteLine("Active Config 0, Save Settings.");
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActConfig(0); //set active config
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetCardTypePriority(Command.cardTypes[CARDTYPE1.SelectedIndex], GetCheckBoxStatusAsUShort(PRIORITY1));  //set1
            RFIDeas_pcProxAPI.pcProxDLLAPI.setCfgFlags2_bBeepID((short)GetCheckBoxStatusAsUShort(RFIDDualBeep1CheckBox));
            System.Console.WriteLine("Config 0 save result: " + result.ToString());

            System.Console.WriteLine("Active Config 1, Save Settings.");
            // From here on, the setters apply to configuration 1 because it is now the active
            // configuration.
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActConfig(1); //set2 
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetCardTypePriority(Command.cardTypes[CARDTYPE2.SelectedIndex], GetCheckBoxStatusAsUShort(PRIORITY2));  //set2
            RFIDeas_pcProxAPI.pcProxDLLAPI.setCfgFlags2_bBeepID((short)GetCheckBoxStatusAsUShort(RFIDDualBeep2CheckBox));
            result = RFIDeas_pcProxAPI.pcProxDLLAPI.WriteCfg(); //save
            System.Console.WriteLine("Config 1 save result: " + result.ToString());

            // Sounds a beep on the active reader once the write call has returned.
            RFIDeas_pcProxAPI.pcProxDLLAPI.BeepNow(1, 1);

            Cursor.Current = Cursors.Default;
        }
        #endregion

        #region Threading

		/// <summary>
		/// Initiates the sequence that searches for Mx5 devices on all USB hubs
		/// </summary>
		private void DevicesListViewWorker_DoWork(object sender, DoWorkEventArgs e)
		{
            // Emptied first so that the 16-item cap in DevicesListViewWorker_ProgressChanged
            // counts only items from this scan.
            ListViewItems.Clear();
			var worker = sender as BackgroundWorker;

            // The watchdog is enabled, given WATCHDOG_TIMEOUT and restarted so its countdown
            // begins fresh for this scan. The scan restarts it repeatedly as it makes progress.
            UpdateDevicesListWatchDog.Enabled = true;
            UpdateDevicesListWatchDog.Interval = WATCHDOG_TIMEOUT;
            UpdateDevicesListWatchDog.Stop();
            UpdateDevicesListWatchDog.Start();
			UpdateDevicesListView(worker, e);
		}

        /// <summary>
        /// Resets the Device List Watch dog timer to prevent premature timeouts while the code is still looking for devices
        /// </summary>
        private void ResetDeviceListWatchDog ()
        {
            // Calling Stop and then Start restarts the countdown from the full interval instead of
            // letting the remaining time run on.
            UpdateDevicesListWatchDog.Stop();
            UpdateDevicesListWatchDog.Start();
        }

		/// <summary>
		/// Searches for Mx5 devices in all available USB hubs and adds associated device information 
		/// to a list that is passed to a background worker to be displayed in the device select list
		/// </summary>
		private void UpdateDevicesListView(BackgroundWorker worker, DoWorkEventArgs e)
		{
			// The current thread is stored in workerThread. A ThreadAbortException raised on it is
			// caught below, marks the run as cancelled and is reset, so the method still reports
			// 100 at the end.
			workerThread = Thread.CurrentThread;

			try
			{
				// Every cancellation check follows the same pattern: clear the buffered items,
				// report 100, set e.Cancel and return. Returning skips the final report and
				// watchdog reset at the end of the method.
				if (worker.CancellationPending)
				{
                    ListViewItems.Clear();
                    worker.ReportProgress(100); //We have pending items to remove. No point in getting all new devices if pending cancellation, right?
                    e.Cancel = true;
                    return;
				}

				DeviceUpdateError = false;

                // The devices list drives all passes below. Hubs are only used to group BL3
                // devices by hub and to test which hub a reader or fingerprint pair belongs to.
                List<Mx5Hub> hubs = DraveDorApi.GetHubs();
                List<Mx5UsbDevice> devices = DraveDorApi.GetDevices();
                List<Mx5UsbDevice> connectedDevices = new List<Mx5UsbDevice>();

                // Progress continues from the bar's current value. For example, starting at 5
                // gives progressScaledRange = (100 - 5) / 100 = 0.95, so the scan fills the
                // remaining 95 percent.
                int progressValue = DeviceSelectProgressBar.Value; //Refresh button sets to 5 and continues. Manual refresh sets to 0.
                int progressOffset = progressValue;
                float progressScaledRange = (100 - progressOffset) / 100f;

                // InitialDeviceCount is compared in RunWorkerCompleted with a fresh count, to
                // detect devices added or removed during the scan. A null list counts as 0.
                InitialDeviceCount = 0;

                if (devices != null)
                {
					InitialDeviceCount = devices.Count;

				}

                // A scan starting at 0 jumps to 15 and rescales the rest, giving
                // progressScaledRange = (100 - 15) / 100 = 0.85.
                if (progressValue == 0)
				{
                    progressValue = 15;
                    progressOffset = progressValue;
                    progressScaledRange = (100 - progressOffset) / 100f;

					DevicesListViewWorker.ReportProgress(progressValue);
				}
                
				if (devices != null)
				{
					List<string> bl3Pids = XmlConfig.GetBL3Pids();
					List<string> bl3VrsPids = XmlConfig.GetBL3VrsPids();

					if (hubs != null)
					{
						foreach (Mx5Hub hub in hubs)
						{
							// First pass: one grouped unit is built per hub from every BL3 device
							// registered on that hub.
							List<CydaNexUnit> groupedCliUnits = new List<CydaNexUnit>();
							bool successfulUngroup = true;

							foreach (Mx5UsbDevice dev in devices)
							{
								if (worker.CancellationPending)
								{
                                    ListViewItems.Clear();
                                    worker.ReportProgress(100);
                                    e.Cancel = true;
                                    return;
								}

								// The PID is formatted as upper-case hex without leading zeros, so
								// Pid 2748 gives "ABC". The XML PID lists only match when they
								// hold strings in that same form.
								string devicePid = Convert.ToString(dev.Pid, 16).ToUpper();
                                if (bl3Pids.Contains(devicePid) && hub.RegIds.Contains(dev.RegId))
                                {

									// Each converted unit is ungrouped and collected for
									// GroupUnits after the loop. A failed conversion sets
									// DeviceUpdateError and suppresses this hub's item. Even then,
									// the device still goes into connectedDevices, so the second
									// pass does not list it on its own.
									CydaNexUnit cliUnit = UsbDeviceToCliUnit(dev);

									if (cliUnit != null)
									{
										CliUi.UngroupUnit(cliUnit);
										groupedCliUnits.Add(cliUnit);
									}
									else     //Something has gone wrong, so a new scan is required to re-enumerate
									{
										DeviceUpdateError = true;
										successfulUngroup = false;
									}

									connectedDevices.Add(dev);

								}
                                
							}

							// A hub with no BL3 devices, or with any failed conversion, produces
							// no item.
							if (successfulUngroup && groupedCliUnits.Count > 0)
							{
                                CliUi.GroupUnits(groupedCliUnits);
								GarneRixMainListViewItem item = new GarneRixMainListViewItem(groupedCliUnits, XmlConfig);
                                // Each device in the new item is opened. Unless it is in bootload,
                                // flashing is stopped and SetDeviceLEDState(true) is applied.
                                // CloseClient runs even when OpenClient returned null.
                                foreach (CydaNexDevice dev in item.CLIUNIT.CLIDEVICES)
                                {
                                    if (worker.CancellationPending)
                                    {
                                        ListViewItems.Clear();
                                        worker.ReportProgress(100);
                                        e.Cancel = true;
                                        return;
                                    }

                                    //Turn on LED now to avoid a lock up when trying to do it from the utility
                                    var client = CliUi.OpenClient(dev);
                                    if (client != null && !client.ISBOOTLOAD)
                                    {
                                        client.FlashLED(false);
                                        SetDeviceLEDState(client, true);
                                    }
                                    CliUi.CloseClient(dev);
                                }

								// Progress is the number of devices claimed so far over all
								// devices. For example, with offset 15 and 3 of 6 claimed: 15 +
								// (int)(0.5 * 0.85 * 100) = 57.
								float progressBarDeviceMapValue = (float)connectedDevices.Count / (float)devices.Count;
								int progressBarValue = progressOffset + (int)(progressBarDeviceMapValue  * progressScaledRange * 100);

								DevicesListViewWorker.ReportProgress(progressBarValue, item);
                                ResetDeviceListWatchDog();
							}
						}
					}

                    ResetDeviceListWatchDog();

                    //Search for devices that were not found on a MX5 multi-device hub.
					foreach (Mx5UsbDevice dev in devices)
                    {
                        if (worker.CancellationPending)
                        {
                            ListViewItems.Clear();
                            worker.ReportProgress(100);
                            e.Cancel = true;
                            return;
                        }

                        // Second pass over all devices. Unclaimed non-BL3 devices become plain
                        // items, and BL3 devices that sat on no hub become single-device units.
                        GarneRixMainListViewItem item = null;
                        string devicePid = Convert.ToString(dev.Pid, 16).ToUpper();

                        if (!connectedDevices.Contains(dev) && !bl3Pids.Contains(devicePid))
                        {
                            // Built from the raw USB device. Because connectedDevices is not
                            // updated, progress does not advance for these items.
                            item = new GarneRixMainListViewItem(dev, XmlConfig);

                            float progressBarDeviceMapValue = (float)connectedDevices.Count / (float)devices.Count;
                            int progressBarValue = progressOffset + (int)(progressBarDeviceMapValue * progressScaledRange * 100);

                            DevicesListViewWorker.ReportProgress(progressBarValue, item);
                            ResetDeviceListWatchDog();
                        }
                        else if (!connectedDevices.Contains(dev))
                        {
                            List<CydaNexUnit> groupedCliUnits = new List<CydaNexUnit>();
                            CydaNexUnit cliUnit = UsbDeviceToCliUnit(dev);

                            // If conversion fails, the item stays null and DeviceUpdateError is
                            // set. The null item is still reported, and ProgressChanged then only
                            // moves the bar.
                            if (cliUnit != null)
                            {
                                groupedCliUnits.Add(cliUnit);
                                connectedDevices.Add(dev);

                                //Some devices (namely RFID and Bluetooth) must be created with just the Mx5UsbDevice (i.e. can't be grouped)
                                if (bl3VrsPids.Contains(devicePid) && dev.HwId == null)
                                {
                                    // A VRS PID with no HwId is listed from the raw device, even
                                    // though its unit was converted and the device is counted as
                                    // claimed.
                                    item = new GarneRixMainListViewItem(dev, XmlConfig);
                                }
                                else
                                {
                                    item = new GarneRixMainListViewItem(groupedCliUnits, XmlConfig);

                                    //MAG has an LED that must be turned on right away to prevent locking
                                    foreach (CydaNexDevice clidevice in item.CLIUNIT.CLIDEVICES)
                                    {
                                        if (worker.CancellationPending)
                                        {
                                            ListViewItems.Clear();
                                            worker.ReportProgress(100);
                                            e.Cancel = true;
                                            return;
                                        }

                                        var client = CliUi.OpenClient(clidevice);
                                        if (client != null && !client.ISBOOTLOAD)
                                        {
                                            client.FlashLED(false);
                                            SetDeviceLEDState(client, true);
                                        }
                                        CliUi.CloseClient(clidevice);
                                    }
                                    ResetDeviceListWatchDog();
                                }
                            }
                            else
                            {
                                DeviceUpdateError = true;
                            }

                            float progressBarDeviceMapValue = (float)connectedDevices.Count / (float)devices.Count;
                            int progressBarValue = progressOffset + (int)(progressBarDeviceMapValue * progressScaledRange * 100);

                            DevicesListViewWorker.ReportProgress(progressBarValue, item);
                            ResetDeviceListWatchDog();
                        }
                    }
				}

                ResetDeviceListWatchDog();

                //Handles situations where the RFID is detected, but lies across three different HIDS as in the Gen2
                Mx5Usb usb = new Mx5Usb();
                // Third pass: HID readers are found by the VID of every RFID-Dual entry; the
                // entry's PID plays no part here. usb.DEVICES is read right after each
                // GetAllUsbHidDevices call and its contents appended to pCardProxDevices.
                List<Mx5XmlConfigDeviceVidPid> rfidDevices = XmlConfig.GetRFIDDualDevices();
                List<Mx5UsbDevice> pCardProxDevices = new List<Mx5UsbDevice>();
                foreach (Mx5XmlConfigDeviceVidPid x in rfidDevices)
                {
                    if (worker.CancellationPending)
                    {
                        ListViewItems.Clear();
                        worker.ReportProgress(100);
                        e.Cancel = true;
                        return;
                    }

                    // VID strings are parsed as hex, so "1A2B" becomes 6699.
                    Int32 v = Convert.ToInt32(x.VID, 16);

                    usb.GetAllUsbHidDevices(v);
                    List<Mx5UsbDevice> prox = usb.DEVICES;

                    if (prox != null)
                    {
                        pCardProxDevices.AddRange(prox);
                    }
                }

                ResetDeviceListWatchDog();
                foreach (var dev in pCardProxDevices)
                {
                    if (worker.CancellationPending)
                    {
                        ListViewItems.Clear();
                        worker.ReportProgress(100);
                        e.Cancel = true;
                        return;
                    }
                    // A reader is skipped when any hub holds its RegId together with at least one
                    // other device. Otherwise, unless already claimed, it is reported once at
                    // progress 99 and marked as claimed.
                    bool foundMatchingHid = false;
                    if (hubs != null)
                    {
                        foreach (Mx5Hub hub in hubs)
                        {
                            if (worker.CancellationPending)
                            {
                                ListViewItems.Clear();
                                worker.ReportProgress(100);
                                e.Cancel = true;
                                return;
                            }
                            //if one of the proxes' reg id are in the hub, and the hub has more than one device
                            //If the micro harvester is connected without a MAG module, it will be the only device in the hub
                            //If the micro harvester has a MAG module installed, it's hub will have multiple devices
                            //we need to check that there are multiple devices, meaning that MAG module is attached
                            if (hub.RegIds.Contains(dev.RegId) && hub.HubDevices.Count() > 1)
                                foundMatchingHid = true;
                        }
                    }


                    if (!(foundMatchingHid) && !connectedDevices.Contains(dev))
                    {
                        GarneRixMainListViewItem item = new GarneRixMainListViewItem(dev, XmlConfig);

                        DevicesListViewWorker.ReportProgress(99, item);

                        connectedDevices.Add(dev);
                    }
                }

                // find FP devices
                List<Mx5XmlConfigDeviceVidPid> fpDevices = XmlConfig.GetFPDevices();

                // check that they're actually plugged in since the MX5T tags aren't good enough
                if (hubs != null)
                {
                    // Fourth pass: a hub with exactly two device entries yields one item when some
                    // entry matches an RFID-Dual VID/PID and some entry matches a fingerprint
                    // VID/PID. Each match is a substring test on the entry text for "VID_" plus
                    // the VID and "PID_" plus the PID.
                    foreach (Mx5Hub hub in hubs)
                    {
                        if (worker.CancellationPending)
                        {
                            ListViewItems.Clear();
                            worker.ReportProgress(100);
                            e.Cancel = true;
                            return;
                        }
                        bool FingerprintFound = false;
                        bool hubfound = false;
                        Mx5UsbDevice FPdev = null;
                        // are there 2 devices?
                        if (hub.HubDevices.Count == 2)
                        {
                            foreach (var x in hub.HubDevices)
                            {
                                if (worker.CancellationPending)
                                {
                                    ListViewItems.Clear();
                                    worker.ReportProgress(100);
                                    e.Cancel = true;
                                    return;
                                }
                                // make sure one is the rfid for this device
                                foreach (var vidPid in rfidDevices)
                                {
                                    if (x.Contains("VID_" + vidPid.VID) && x.Contains("PID_" + vidPid.PID))
                                    {
                                        hubfound = true;
                                        break;
                                    }
                                }
                                // and that the other one is the fingerprint
                                foreach (var vidPid in fpDevices)
                                {
                                    if (x.Contains("VID_" + vidPid.VID) && x.Contains("PID_" + vidPid.PID))
                                    {
                                        // needed this to create the garnerixmainlistviewitem
                                        FPdev = new Mx5UsbDevice();
                                        // The item gets a new Mx5UsbDevice that carries only the
                                        // matched fingerprint VID and PID, parsed from hex. If
                                        // several entries match, the last one overwrites FPdev.
                                        FPdev.Pid = Convert.ToInt32(vidPid.PID, 16);
                                        FPdev.Vid = Convert.ToInt32(vidPid.VID, 16);
                                        FingerprintFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // if there are two devices, and one of them is the fp
                        if (FingerprintFound & hubfound)
                        {
                            GarneRixMainListViewItem item = new GarneRixMainListViewItem(FPdev, XmlConfig);
                            DevicesListViewWorker.ReportProgress(99, item);
                        }
                    }
                }

                if (worker.CancellationPending)
                {
                    ListViewItems.Clear();
                    worker.ReportProgress(100);
                    e.Cancel = true;
                    return;
                }
			}
			catch (ThreadAbortException)
			{
				e.Cancel = true;
				// ResetAbort lets the thread continue past the catch to the final progress report
				// instead of ending the thread.
				Thread.ResetAbort();
			}
            // Reached after a normal scan or a reset abort. Reporting 100 with no item sets the
            // bar to full.
            DevicesListViewWorker.ReportProgress(100);
            ResetDeviceListWatchDog();
		}

        /// <summary>
		/// Reports progress to the GUI as each Mx5 device is discovered
	    /// If maximum devices (currently 16) are detected, the progress bar will not be updated further until the scan ends
		/// </summary>
		private void DevicesListViewWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Runs on the UI thread for each report. UserState is null for plain progress steps
			// and for failed conversions, and holds a GarneRixMainListViewItem otherwise.
			GarneRixMainListViewItem device = (GarneRixMainListViewItem)e.UserState;
			int progress = e.ProgressPercentage;

            if (progress > 100)
            {
                progress = 100;
            }

            if (device != null)
            {
                // Once 16 items are collected, further devices are dropped and the bar is
                // held at 95.
                if (ListViewItems.Count < 16)
                {
                    // add to a list first; the items are shown when the scan completes
                    ListViewItems.Add(device);

                    DeviceSelectProgressBar.Value = progress;
                }
                else
                {
                    DeviceSelectProgressBar.Value = 95;
                }
            }
            else
            {
                DeviceSelectProgressBar.Value = progress;
            }
		}

		/// <summary>
		/// Called when the device scan has finished
		/// </summary>
		private void DevicesListViewWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{

            // The watchdog is stopped first so it cannot fire once the scan is over.
            UpdateDevicesListWatchDog.Stop();
			if (e.Cancelled)
				ProgressStatusLabel.Text = "Refresh cancelled";
			else
			{
                // A second device count and reader lookup decide whether the buffered items still
                // reflect what is plugged in. The reader list is used only to tell an empty system
                // apart from one with just readers.
                List<Mx5UsbDevice> currentDevices = DraveDorApi.GetDevices();
                Mx5Usb usb = new Mx5Usb();
                List<Mx5XmlConfigDeviceVidPid> rfidDevices = XmlConfig.GetRFIDDualDevices();
                List<Mx5UsbDevice> pCardProxDevices = new List<Mx5UsbDevice>();
                foreach (Mx5XmlConfigDeviceVidPid x in rfidDevices)
                {
                    Int32 v = Convert.ToInt32(x.VID, 16);
                    usb.GetAllUsbHidDevices(v);
                    List<Mx5UsbDevice> prox = usb.DEVICES;

                    if (prox != null)
                    {
                        pCardProxDevices.AddRange(prox);
                    }
                }

                // currentDeviceCount stays 0 when GetDevices returns null. A system with only
                // readers therefore compares 0 with an InitialDeviceCount of 0, and its items are
                // shown.
                int currentDeviceCount = 0;
                if (currentDevices != null)
                    currentDeviceCount = currentDevices.Count ();

                // here, i confirm that the number of devices is the number found when i was just listing them, and not looking
                // for the rfids.

                //Handles the case where only the rfid was found and no other devices
                if (currentDevices == null && pCardProxDevices.Count == 0)
                {
                    ProgressStatusLabel.Text = "Completed";
                }
                else if (currentDeviceCount == InitialDeviceCount)
				{
					// Items move from the buffer into the visible list only here. Entries whose
					// text is empty or "?" are dropped.
					int numOfNewDevices = ListViewItems.Count();

					if (numOfNewDevices > 0)
					{
						foreach (GarneRixMainListViewItem item in ListViewItems)
						{
                            //Skip devices that could not be identified
                            if (item.ToString() != "" && item.ToString() != "?")
                            {
                                DevicesListView.Items.Add(item);
                                 
                            }
                            else
                            {
                                //Fail silently with no device in list. Device has no settings.
                                Console.WriteLine("Mx5 Device was not added to the List");
                            }
						}

						if (DevicesListView != null && DevicesListView.Items.Count > 0)
						{
							try
							{
								// Selecting the first listed device raises
								// DevicesListView_SelectedIndexChanged, which shows its details
								// and lights its LED.
								DevicesListView.SelectedIndices.Add(0);
							}
							catch (NullReferenceException)
							{
							}
						}
            
					}

                    // The buffer never holds more than 16 items, so this warning appears whenever
                    // exactly 16 were buffered.
                    if (numOfNewDevices >= 16)
                    {
                        MessageBox.Show("There are more than 16 Mx5 devices connected.  Only the first devices 16 are shown.",
                                        "Warning: Mx5 Device Management Utility",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                    }

					// A completed scan is still marked as needing a refresh when any unit failed
					// to convert.
					if (DeviceUpdateError)
					{
						ProgressStatusLabel.Text = "Refresh required";
					}
					else
					{
						ProgressStatusLabel.Text = "Completed";
					}
				}
				else
				{
					// A changed device count means the buffered items may be stale, so none of
					// them are added.
					ProgressStatusLabel.Text = "Refresh required";
				}
			}

			// Button states and the cursor are restored on every outcome, whether the scan was
			// cancelled or not.
			MainExitButton.Enabled = true;
			MainRefreshCancelButton.Enabled = false;
			MainRefreshButton.Enabled = true;
			Cursor.Current = Cursors.Default;
		}

        /// <summary>
        /// Polls the RFID-Dual reader for the active card ID and reports it to the GUI until cancelled.
        /// </summary>
		private void RFIDDualAutoGetWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Polls every 500 ms until cancellation. Each pass asks for the active ID and reports
			// progress 1 with formatted text when bits were read, or progress 0 with an empty
			// string otherwise.
			bool shouldWork = true;
			while (shouldWork)
			{
				if (RFIDDualAutoGetWorker.CancellationPending)
				{
					shouldWork = false;
					e.Cancel = true;
					return;
				}

                byte[] data = new byte[8];
                int size = RFIDeas_pcProxAPI.pcProxDLLAPI.getActiveID(8);
                string ret = "";

                if (size > 0)
                {
                    // The text is the bit count followed by eight hex bytes, each ending in a dot.
                    // For example, size 26 gives "26 Bits: " and then eight pairs such as "0A."
                    // for a byte of 10. All eight bytes are read whatever the bit count.
                    ret = size.ToString() + " Bits: ";
                    for (Int16 i = 0; i < 8; i++)
                    {
                        data[i] = RFIDeas_pcProxAPI.pcProxDLLAPI.getActiveID_byte(i);
                        ret = ret + String.Format("{0:X2}.", data[i]);
                    }
					RFIDDualAutoGetWorker.ReportProgress(1, ret);
                }
                else
                {
                    RFIDDualAutoGetWorker.ReportProgress(0, ret);
                }
    
				Thread.Sleep(500);
            }
		}

        private void RFIDDualAutoGetWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress 1 shows the ID as white text on blue. Progress 0 only resets the colours,
            // so the label keeps the last ID text.
            if (e.ProgressPercentage == 1)
            {
                RFIDDualAutoGetIDLabel.Text = (string)e.UserState;
                RFIDDualAutoGetIDLabel.BackColor = Color.Blue;
                RFIDDualAutoGetIDLabel.ForeColor = Color.White;
            }
            else
            {
                RFIDDualAutoGetIDLabel.BackColor = Color.Empty;
                RFIDDualAutoGetIDLabel.ForeColor = Color.Black;
            }
        }

        #endregion

		#region Properties
        public bool DriverInstallingMsgBoxDisplayed { get; set; }
        #endregion

    }
}
