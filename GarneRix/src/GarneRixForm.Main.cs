/*
 * Drives the main window of the device utility: the form holds the shared state for the device
 * list, the open unit and the per-module setting pages, and starts on the device-list screen.
 * Windows device-change messages arrive in WndProc and are routed to add or remove handlers.
 * InitMain resets the tabs and starts a scan on DevicesListViewWorker; a watchdog timer aborts a
 * stalled scan. When the user opens a row, editAndOpenDevice hands the unit to OpenDevice, and
 * InitDevice then builds the device pages. InitModule chooses the pages from the client's
 * DEVICE_TYPE, with type 2 taking the serial path, and from the bootloader flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CydaNex;
using CydaNex.CydaNexService;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5DeviceManagment;
using Mx5Cpp;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        #region State
        // Read by the nested setting UIs as GarneRixForm.XmlConfig.
        private static Mx5XmlConfig XmlConfig;
        /// <summary>
        /// CliUi.GetClient maps each device of a unit to its client, and InitDevice and InitModule
        /// use that client.
        /// </summary>
        private CydaNexUI CliUi;
        /// <summary>
        /// Together with UnitClosed, this lets editAndOpenDevice skip reopening the unit that is
        /// already open.
        /// </summary>
        private CydaNexUnit SelectedCliUnit;
        /// <summary>
        /// InitDevice points this at the first module, and the settings-file flash takes its client
        /// from here.
        /// </summary>
        private ModuleSettingUI LastModuleSelected;
        private List<GarneRixMainListViewItem> ListViewItems;
        /// <summary>
        /// -1 means no row is selected; both the constructor and InitMain reset it.
        /// </summary>
        private int LastSelectedDeviceIndex;
        private TabPage LastSelectedTab;
        /// <summary>
        /// The watchdog aborts this thread only while the scan worker is busy and the thread is not
        /// null.
        /// </summary>
        private Thread workerThread;
        private int InitialDeviceCount;
        /// <summary>
        /// isDriverInstalling measures its window from this time.
        /// </summary>
        private DateTime DeviceInsertedTime;

        /// <summary>
        /// 30000 ms, or 30 s, allowed to a scan step before the watchdog fires.
        /// </summary>
        private const int WATCHDOG_TIMEOUT = 30000;
        /// <summary>
        /// 3000 ms after a device arrives, during which drivers are treated as still installing.
        /// </summary>
        private const int DRIVER_INSTALL_TIME = 3000;
        private const string GARNERIXITY_MANUAL_NAME = "GarneRixity Manual.pdf";
        private string manualPDFPath;
        private string product;
        private string company;
        private string copyright;

        /// <summary>
        /// Starts true so the first open is not mistaken for the unit already being open.
        /// </summary>
        private bool UnitClosed;
        private bool ReopenFlag;
        private bool wasReopened;
        private bool DeviceUpdateError;
        private bool deviceListRefreshing;
        private bool deviceCloseButtonClicked;
        private bool deviceWasRemoved;
        private bool deviceRebooting;
        private bool writingToDevice;
        private bool deviceHasRFIDRW;
        private bool channelChanged;

        /// <summary>
        /// These hold the settings read from a settings file until they are flashed; leaving the
        /// settings-file tab sets the two lists back to null.
        /// </summary>
        private List<Mx5Setting> fileSysSettings;
        private List<Mx5Setting> fileAppSettings;
        private byte[] fileGenBlock;
        private byte[] fileMsrBlock;
        private byte[] fileCamBlock;
        private byte[] fileRfidBlock;

        private ModuleSettingUI ModuleSettingUI1;
        private ModuleSettingUI ModuleSettingUI2;
        private ModuleFwupUI ModuleFwupUI1;
        private ModuleFwupUI ModuleFwupUI2;
        private ModuleSrlFwupUI ModuleSrlFwupUi;
        private MsrSettingUI MsrSettingUi;
        private SrlMsrSettingUI SrlMsrSettingUi;
        private BarcodeSettingUI BarcodeSettingUi;
        private SrlBarcodeSettingUI SrlBarcodeSettingUi;
        private RfidSettingUI RfidSettingUi;
        private RfidRWSettingUI RfidRWSettingUi;
        private SrlRfidSettingUI SrlRfidSettingUi;
        private EmSettingUI EmSettingUi;
        private ScSettingUI ScSettingUi;
        private FlasherSettingUI FlasherSettingUi;
        private TestSettingUI TestSettingUi1;
        private TestSettingUI TestSettingUi2;
        private SrlTestSettingUI SrlTestSettingUi;
        private WifiSettingUI WifiSettingUi;
        private BluetoothSettingUI BluetoothSettingUi;
        private DeveloperTabUI DeveloperSettingUi;
        private GarneRixWait UtilWaitForm;
        #endregion

        public GarneRixForm(Mx5XmlConfig XmlConfig)
        {
            // The field is static, so every setting UI sees the configuration passed to the most
            // recently built form.
            GarneRixForm.XmlConfig = XmlConfig;
            CliUi = new CydaNexUI();
            ListViewItems = new List<GarneRixMainListViewItem>();
            LastSelectedDeviceIndex = -1;
            UnitClosed = true;
            product = Application.ProductName;
            company = Application.CompanyName;
            copyright = FileVersionInfo.GetVersionInfo(typeof(GarneRixForm).Assembly.Location).LegalCopyright;

            // The image list and tab pages are designer controls, so InitializeComponent must run
            // before anything touches them.
            InitializeComponent();
            CreateSettingUIs();

            // Device images are keyed by file name, as the configuration names them.
            if (Directory.Exists("images"))
            {
                foreach (string file in Directory.GetFiles("images"))
                {
                    DevicesImageList.Images.Add(Path.GetFileName(file), Image.FromFile(file));
                }
            }

            // RegisterDeviceNotification has no entry point outside Windows.
            try
            {
                // Reading Handle creates the window handle if needed, so device-change messages
                // reach WndProc from this point.
                Mx5UsbNotification.RegisterUsbDeviceNotification(this.Handle);
            }
            catch (EntryPointNotFoundException)
            {
            }

            // The first scan starts only after the form and notifications are ready.
            InitMain();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                // Unregistering is skipped the same way as registering where the entry point is
                // missing.
                Mx5UsbNotification.UnregisterUsbDeviceNotification();
            }
            catch (EntryPointNotFoundException)
            {
            }
            base.OnFormClosed(e);
        }

        #region USB notification
        protected override void WndProc(ref Message m)
        {
            // The base runs first so normal message handling is never skipped.
            base.WndProc(ref m);
            if (m.Msg == Mx5UsbNotification.WmDevicechange)
            {
                // WParam carries the kind of change; kinds other than arrival and remove-complete
                // are ignored.
                UsbDeviceChange((int)m.WParam);
            }
        }

        private void UsbDeviceChange(int change)
        {
            if (change == Mx5UsbNotification.DbtDevicearrival)
            {
                Usb_DeviceAdded();
            }
            else if (change == Mx5UsbNotification.DbtDeviceremovecomplete)
            {
                Usb_DeviceRemoved();
            }
        }
        #endregion

        #region Main page
        /// <summary>
        /// Back to the device list: only the selector, placeholder, manual and about pages, then a
        /// fresh scan.
        /// </summary>
        private void InitMain()
        {
            // The focus moves to the tab control before its pages are cleared, as in InitDevice.
            mainTabControl.Focus();
            mainTabControl.TabPages.Clear();
            mainTabControl.TabPages.Add(DeviceSelectorTabPage);
            mainTabControl.TabPages.Add(SettingsDummyTabPage);
            mainTabControl.TabPages.Add(ManualTabPage);
            mainTabControl.TabPages.Add(AboutTabPage);

            DeviceSelectProgressBar.Value = 0;
            ClearSelectedDeviceTabs();
            ClearSettingsTabDeviceDetails();
            LastSelectedDeviceIndex = -1;

            // The scan fills the list again; the selection and preview were cleared above.
            LookupDevices();
        }

        /// <summary>
        /// Starts the device scan in DevicesListViewWorker; its completion re-enables the buttons.
        /// </summary>
        private void LookupDevices()
        {
            // A second request during a scan is ignored and leaves the buttons as they are.
            if (DevicesListViewWorker.IsBusy)
            {
                return;
            }
            MainRefreshButton.Enabled = false;
            MainExitButton.Enabled = false;
            MainRefreshCancelButton.Enabled = true;
            ProgressStatusLabel.Text = "Refreshing device list";
            Cursor.Current = Cursors.WaitCursor;
            DevicesListViewWorker.RunWorkerAsync();
        }

        /// <summary>
        /// A scan step that stalls longer than WATCHDOG_TIMEOUT aborts the scan thread; the scan
        /// then ends as cancelled.
        /// </summary>
        private void UpdateDevicesListWatchDog_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first makes the timer fire once per stall.
            UpdateDevicesListWatchDog.Stop();
            if (DevicesListViewWorker.IsBusy && workerThread != null)
            {
                // The flag is set before the abort so the scan's completion can tell a timeout
                // from a user cancel.
                DeviceUpdateError = true;
                workerThread.Abort();
            }
        }

        /// <summary>
        /// Drivers are taken to be installing for a short time after a device arrives.
        /// </summary>
        private bool isDriverInstalling()
        {
            // Example: an arrival 1200 ms ago gives 1200 < 3000, which is true; after 3500 ms it
            // is false. If no arrival was ever recorded, the default time makes the gap huge and
            // the result false.
            return (DateTime.Now - DeviceInsertedTime).TotalMilliseconds < DRIVER_INSTALL_TIME;
        }

        private void DelayMS(int ms)
        {
            // This blocks the calling thread; the settings-file flash calls it on the UI thread
            // for 10000 ms.
            Thread.Sleep(ms);
        }

        /// <summary>
        /// One USB device as a unit of its own, as CydaNexServers.LookupCliUnits builds them.
        /// Opening the device reads its serial number and hardware ID into dev; a device that
        /// does not open gives null.
        /// </summary>
        private CydaNexUnit UsbDeviceToCliUnit(Mx5UsbDevice dev)
        {
            Mx5DeviceManager Manager = new Mx5DeviceManager(dev);
            // The device is opened only long enough to read its hardware ID and is closed before
            // the unit is built.
            if (!Manager.Open())
            {
                return null;
            }
            Manager.RetrieveHwId();
            Manager.Close();
            CydaNexDevice CliDevice = new CydaNexDevice(dev.RegId);
            CliDevice.HWID = dev.HwId;
            CliDevice.SN = dev.SN;
            // X4 gives four uppercase hex digits for each half, so Vid 0x801 and Pid 0x11 give
            // "08010011".
            CliDevice.VIDPID = dev.Vid.ToString("X4") + dev.Pid.ToString("X4");
            CydaNexUnit CliUnit = new CydaNexUnit();
            CliUnit.Add(CliDevice);
            return CliUnit;
        }

        private void SetDeviceLEDState(CydaNexClient client, bool on)
        {
            if (on)
            {
                client.LedOn();
            }
            else
            {
                client.LedOff();
            }
        }

        private void UpdateDevicesPreview(GarneRixMainListViewItem item)
        {
            string image = item.IMAGE;
            // The image is cleared first so an item with no matching file shows a blank preview.
            DevicePreviewPictureBox.Image = null;
            if (!String.IsNullOrEmpty(image) && Directory.Exists("images"))
            {
                // The configuration names images Windows-style and in any case.
                string name = Path.GetFileName(image.Replace('\\', '/'));
                foreach (string file in Directory.GetFiles("images"))
                {
                    // The comparison ignores case, so "reader.png" on disk matches; there is no
                    // break, so the last matching file wins.
                    if (String.Compare(Path.GetFileName(file), name, true) == 0)
                    {
                        DevicePreviewPictureBox.Image = Image.FromFile(file);
                    }
                }
            }
        }

        private void ClearDevicesPreview()
        {
            DevicePreviewPictureBox.Image = null;
        }
        #endregion

        #region Open device
        private void MainSelectButton_Click(object sender, EventArgs e)
        {
            // Nothing happens unless exactly one row is selected.
            if (DevicesListView.SelectedItems.Count != 1)
            {
                return;
            }
            GarneRixMainListViewItem item = (GarneRixMainListViewItem)DevicesListView.SelectedItems[0];
            // Readers without a CLI unit (MX5T RFID-Dual / fingerprint) open on their own pages.
            if (item.CLIUNIT == null)
            {
                // If both pages are present, the RFID-Dual page is chosen first.
                if (mainTabControl.TabPages.Contains(RFIDDualTabPage))
                {
                    mainTabControl.SelectedTab = RFIDDualTabPage;
                }
                else if (mainTabControl.TabPages.Contains(FingerprintTabPage))
                {
                    mainTabControl.SelectedTab = FingerprintTabPage;
                }
                return;
            }
            editAndOpenDevice(sender, e);
        }

        /// <summary>
        /// Opens the selected unit, unless it is open already.
        /// </summary>
        private void editAndOpenDevice(object sender, EventArgs e)
        {
            if (DevicesListView.SelectedItems.Count != 1)
            {
                return;
            }
            GarneRixMainListViewItem item = (GarneRixMainListViewItem)DevicesListView.SelectedItems[0];
            // This returns for rows without a unit and when the selected unit is already open.
            if (item.CLIUNIT == null || (!UnitClosed && SelectedCliUnit == item.CLIUNIT))
            {
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            OpenDevice(item.CLIUNIT);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Builds the device pages for the unit OpenDevice has bound: the settings or firmware page
        /// of each module and the pages of the functions its settings show.
        /// </summary>
        private void InitDevice()
        {
            // This is read before the pages are cleared, because the check cannot be made
            // afterward.
            bool settingsFile = mainTabControl.TabPages.Contains(SettingsFileDummyTabPage);
            // Mono selects the first page added, which must not run the back-to-list logic, and
            // fails when the focus is in a page removed.
            mainTabControl.Selecting -= mainTabControl_Selecting;
            mainTabControl.Focus();
            mainTabControl.TabPages.Clear();
            mainTabControl.TabPages.Add(SelectorDummyTabPage);
            mainTabControl.TabPages.Add(DeviceSettingsTabPage);
            // With ?. a missing client compares as not 2, so the settings-file page is then added
            // only if the dummy page was present.
            if (settingsFile || CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0])?.DEVICE_TYPE == 2)
            {
                mainTabControl.TabPages.Add(SettingsFileTabPage);
            }
            mainTabControl.TabPages.Add(ManualTabPage);
            mainTabControl.TabPages.Add(AboutTabPage);
            // The handler is attached again only after every page is in place.
            mainTabControl.Selecting += mainTabControl_Selecting;

            DeviceTabControl.TabPages.Clear();
            InitModule(CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]), ModuleSettingUI1, ModuleFwupUI1, ModuleTabPage_1, FwupTabPage_1, ref TestSettingUi1, TestTabPage1);
            if (SelectedCliUnit.CLIDEVICES.Count > 1)
            {
                // The second module's pages are built only for a unit with more than one device.
                InitModule(CliUi.GetClient(SelectedCliUnit.CLIDEVICES[1]), ModuleSettingUI2, ModuleFwupUI2, ModuleTabPage_2, FwupTabPage_2, ref TestSettingUi2, TestTabPage2);
            }
            // The Debug page dumps the BL3 profiles, which a serial unit does not have.
            if (CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0])?.DEVICE_TYPE != 2)
            {
                DeviceTabControl.TabPages.Add(DebugTabPage);
            }
            LastModuleSelected = ModuleSettingUI1;
            // Save starts disabled until a change handler finds a difference.
            btnSaveDeviceSettings.Enabled = false;
            mainTabControl.SelectedTab = DeviceSettingsTabPage;
        }

        private void InitModule(CydaNexClient client, ModuleSettingUI Module, ModuleFwupUI Fwup, TabPage ModuleTabPage, TabPage FwupTabPage, ref TestSettingUI TestSettingUi, TabPage TestTabPage)
        {
            // With no client, this module adds no pages.
            if (client == null)
            {
                return;
            }
            if (client.DEVICE_TYPE == 2)
            {
                // A serial unit in bootloader mode gets only the serial firmware page.
                if (client.ISBOOTLOAD)
                {
                    ModuleSrlFwupUi.InitUI();
                    DeviceTabControl.TabPages.Add(SrlFwupTabPage);
                    return;
                }
                // Read from the unit, as Get Current Settings does: the manager keeps the profile of its first opening.
                client.SERVER.DEVICEMANAGER.refreshSrlProfile();
                Module.InitSrlUI();
                DeviceTabControl.TabPages.Add(ModuleTabPage);
                // Each Setup call reports whether the feature applies and fills the ref field; the
                // page is added only when it returns true.
                if (Module.SetupSrlMsrUI(ref SrlMsrSettingUi))
                {
                    Module.InitSrlMsrUI();
                    DeviceTabControl.TabPages.Add(SrlMsrTabPage);
                }
                if (Module.SetupSrlBarcodeUI(ref SrlBarcodeSettingUi))
                {
                    Module.InitSrlBarcodeUI();
                    DeviceTabControl.TabPages.Add(SrlBarcodeTabPage);
                }
                if (Module.SetupSrlRfidUI(ref SrlRfidSettingUi))
                {
                    Module.InitSrlRfidUI();
                    DeviceTabControl.TabPages.Add(SrlRfidTabPage);
                }
                if (Module.SetupSrlTestUI(ref SrlTestSettingUi))
                {
                    Module.InitSrlTestUI();
                    DeviceTabControl.TabPages.Add(TestTabPage);
                }
                // The Bluetooth and Developer pages are always added together, and both are bound
                // to this client.
                if (Module.SetupBluetoothUI(ref BluetoothSettingUi))
                {
                    BluetoothSettingUi.TYPE = BluetoothSettingUI.TYPES.SRL;
                    BluetoothSettingUi.UpdateClient(client);
                    BluetoothSettingUi.UpdateUI();
                    DeviceTabControl.TabPages.Add(BluetoothTabPage);
                    DeveloperSettingUi.UpdateClient(client);
                    DeviceTabControl.TabPages.Add(DeveloperTabPage);
                }
                // Wi-Fi of a serial unit, when its series lists the module (as Bluetooth for HID readers)
                if (XmlConfig.GetConfigSeries(client.DEVICE.HWID).HasModuleType(Mx5XmlConfigSeries.MODULE_TYPE.WIFI))
                {
                    WifiSettingUi.UpdateClient(client);
                    WifiSettingUi.UpdateUI();
                    DeviceTabControl.TabPages.Add(WifiTabPage);
                }
                return;
            }
            // A HID module in bootloader mode gets only its firmware page and none of the setting
            // pages.
            if (client.ISBOOTLOAD)
            {
                Fwup.InitUI();
                DeviceTabControl.TabPages.Add(FwupTabPage);
                return;
            }
            Module.InitUI();
            DeviceTabControl.TabPages.Add(ModuleTabPage);
            if (Module.SetupMsrUI(ref MsrSettingUi))
            {
                Module.InitMsrUI();
                DeviceTabControl.TabPages.Add(MsrTabPage);
            }
            if (Module.SetupBarcodeUI(ref BarcodeSettingUi))
            {
                Module.InitBarcodeUI();
                DeviceTabControl.TabPages.Add(BarcodeTabPage);
            }
            else
            {
                // With no barcode module, the general page is updated on its own instead.
                Module.UpdateUI_GeneralWithoutBarcode();
            }
            if (Module.SetupRfidUI(ref RfidSettingUi))
            {
                Module.InitRfidUI();
                DeviceTabControl.TabPages.Add(RfidTabPage);
            }
            if (Module.SetupRfidRwUI(ref RfidRWSettingUi))
            {
                Module.InitRfidRwUI();
                DeviceTabControl.TabPages.Add(RfidRWTabPage);
            }
            if (Module.SetupEmUI(ref EmSettingUi))
            {
                Module.InitEmUI();
                DeviceTabControl.TabPages.Add(EmTabPage);
            }
            if (Module.SetupScUI(ref ScSettingUi))
            {
                Module.InitScUI();
                DeviceTabControl.TabPages.Add(SmartCardTabPage);
            }
            if (Module.SetupTestUI(ref TestSettingUi))
            {
                Module.InitTestUI();
                DeviceTabControl.TabPages.Add(TestTabPage);
            }
            // Unlike the serial path, the HID Bluetooth page is bound to the client here without
            // UpdateUI.
            if (Module.SetupBluetoothUIHID(ref BluetoothSettingUi))
            {
                BluetoothSettingUi.TYPE = BluetoothSettingUI.TYPES.HID;
                BluetoothSettingUi.UpdateClient(client);
                DeviceTabControl.TabPages.Add(BluetoothTabPage);
                DeveloperSettingUi.UpdateClient(client);
                DeviceTabControl.TabPages.Add(DeveloperTabPage);
            }
        }
        #endregion
    }
}
