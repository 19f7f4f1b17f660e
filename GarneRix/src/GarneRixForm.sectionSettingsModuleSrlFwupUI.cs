/*
 * Drives the serial module's firmware-upgrade panel, plus parts of the flasher-counter and serial
 * barcode settings panels. ModuleSrlFwupUI is bound to a client, then reads the device's hardware
 * ID and versions into its labels. It lets the user pick an FMD file that matches the device, then
 * runs the upgrade on an Mx5Worker. The worker joins an "Mx5-AP" wifi network, uploads the file
 * over SFTP and starts the upgrade over serial. It then waits a time derived from the payload size
 * and polls for completion, while fields shared with the progress and completion handlers drive
 * the progress bar and labels. SrlBarcodeSettingUI splits a bound profile's camera settings into
 * byte arrays and copies each byte into a check box, track bar or combo box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Threading;

using Mx5Manager;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5FMD;

using DraveDor;
using DraveDor.Mx5Protocol;
using DraveDor.Mx5Xml;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using DraveDor.Mx5Profile;

using CydaNex.CydaNexService;


namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        // <=== FLASHER COUNTER SETTING ===> //

        public partial class FlasherSettingUI
        {
            /// <summary>
            /// Redraws the flasher counters only when UpdateUiFlag is false, so nothing is redrawn
            /// while that flag marks a UI update in progress.
            /// </summary>
            public void UpdateSetting_FlasherCounters()
            {
                if (!UpdateUiFlag)
                {
                    FlasherCounters.Refresh();
                }
            }
        }

        // <=== MODULE SETTING ===> //

        // <=== MODULE SETTING / SERIAL ===>

        // <=== MODULE SETTING / SERIAL / FWUP ===> //

        public class ModuleSrlFwupUI
        {
            /// <summary>
            /// Device configuration lookup that UpdateUI uses to turn the hardware ID into a device
            /// name.
            /// </summary>
            private Mx5XmlConfig XmlConfig;

            private CydaNexClient CliClient;
            /// <summary>
            /// Serial channel taken from the bound client's profile. Versions, wifi info, upgrade
            /// credentials, the upgrade start and the completion polls all go through it.
            /// </summary>
            private K9JSrlMaster serialMaster;

            private TabPage FwupTabPage;
            private RichTextBox FwupFirmwareDescriptionRichTextBox;
            private ProgressBar FwupProgressBar;
            private Label FwupFmdFileInfo1Label;
            private Label FwupFmdFileInfo2Label;
            private Button FwupUpdateFirmwareButton;
            private TextBox FwupFileTextBox;
            private Button FwupBrowseButton;
            private Label FwupDeviceInformationLabel;
            private Button FwupReactivateFirmwareButton;
            private Label FwupCurrentFirmwareInformationLabel;
            private Label FwupProgressBarInfo1Label;
            private Label FwupProgressBarInfo2Label;


            private string filename;
            /// <summary>
            /// Raw bytes of the chosen file, read once in Browse and parsed into Fmd. The SFTP
            /// upload reopens filename from disk instead of using these bytes, so the file must
            /// still exist when the upgrade runs.
            /// </summary>
            private byte[] firmware;
            /// <summary>
            /// Empty string means the version has not been read yet; UpdateUI queries the device
            /// only while it is empty.
            /// </summary>
            private string blVersion;
            private string fwVersion;

            /// <summary>
            /// Parsed firmware file. It is set only when the file is valid and supports the
            /// device's hardware ID (or no ID is known), otherwise it is null.
            /// </summary>
            private Mx5FmdFile Fmd;

            /// <summary>
            /// Hardware ID bytes, shown as UTF-8 text and used both to filter the browse dialog and
            /// to check FMD compatibility.
            /// </summary>
            private byte[] HwId;



            /// <summary>
            /// Background worker for the upgrade. UpgradeDoWork stops and nulls it when it ends,
            /// and Upgrade replaces it on the next run.
            /// </summary>
            private Mx5Worker UpgradeWorker;
            /// <summary>
            /// Thread that runs the timed verification wait; CleanUpUI aborts it if it still
            /// exists.
            /// </summary>
            private System.Threading.Thread thread;


            /// <summary>
            /// Written by the worker and read by the completion handler to choose between rebooting
            /// and restoring the controls.
            /// </summary>
            private bool UpgradeResult;
            //0 - connecting,
            //1 - File transfer,
            //2 - Verifying,
            //-1 - Failure
            private int upgradeStage;

            private GarneRixForm parent;


            //holds the tab to reboot into
            private string UpgradeModule;


            /// <summary>
            /// Every visible access point whose name contains "Mx5-AP". Upgrade only starts the
            /// worker when this is non-empty, so the divisions by its Count in the worker and
            /// progress handler always have a nonzero divisor.
            /// </summary>
            private List<SimpleWifi.AccessPoint> potentialConnections;

            private SimpleWifi.Wifi client;

            /// <summary>
            /// SFTP host, parsed from the device's wifi info in Upgrade.
            /// </summary>
            private string host;

            /// <summary>
            /// Credentials for the SFTP login, split from the device's reply to initializeUpgrade.
            /// </summary>
            private string username;
            private string password;

            /// <summary>
            /// Per-step sleep in milliseconds for UpgradeVerifyingWait, computed from the FMD
            /// payload size just before that wait starts.
            /// </summary>
            private uint watchDogTimeoutTime;


            /// <summary>
            /// Only stores the controls and clears state. A client must be bound with BindClient
            /// before InitUI, because InitUI and UpdateUI read through serialMaster.
            /// </summary>
            public ModuleSrlFwupUI(
                Mx5XmlConfig XmlConfig,
                TabPage FwupTabPage,
                RichTextBox FwupFirmwareDescriptionRichTextBox,
                ProgressBar FwupProgressBar,
                Label FwupFmdFileInfo1Label,
                Label FwupFmdFileInfo2Label,
                Button FwupUpdateFirmwareButton,
                TextBox FwupFileTextBox,
                Button FwupBrowseButton,
                Label FwupDeviceInformationLabel,
                Button FwupReactivateFirmwareButton,
                Label FwupCurrentFirmwareInformationLabel,
                Label FwupProgressBarInfo1Label,
                Label FwupProgressBarInfo2Label)
            {
                this.XmlConfig = XmlConfig;

                this.FwupTabPage = FwupTabPage;
                this.FwupFirmwareDescriptionRichTextBox = FwupFirmwareDescriptionRichTextBox;
                this.FwupProgressBar = FwupProgressBar;
                this.FwupFmdFileInfo1Label = FwupFmdFileInfo1Label;
                this.FwupFmdFileInfo2Label = FwupFmdFileInfo2Label;
                this.FwupUpdateFirmwareButton = FwupUpdateFirmwareButton;
                this.FwupFileTextBox = FwupFileTextBox;
                this.FwupBrowseButton = FwupBrowseButton;
                this.FwupDeviceInformationLabel = FwupDeviceInformationLabel;
                this.FwupReactivateFirmwareButton = FwupReactivateFirmwareButton;
                this.FwupCurrentFirmwareInformationLabel = FwupCurrentFirmwareInformationLabel;
                this.FwupProgressBarInfo1Label = FwupProgressBarInfo1Label;
                this.FwupProgressBarInfo2Label = FwupProgressBarInfo2Label;

                this.UpgradeWorker = null;
                this.CliClient = null;
                this.serialMaster = null;

                this.filename = null;
                this.firmware = null;
                this.Fmd = null;
                this.HwId = null;

                this.parent = null;
                this.UpgradeModule = null;
                this.blVersion = "";
                this.fwVersion = "";


            }
            /// <summary>
            /// Null until Browse accepts a valid file that supports the device.
            /// </summary>
            public Mx5FmdFile FMD
            {
                get { return Fmd; }
            }

            /// <summary>
            /// Takes the serial master from the client's serial profile. A null client clears
            /// CliClient but leaves serialMaster as it was.
            /// </summary>
            public void BindClient(CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
                if (CliClient != null)
                {
                    this.serialMaster = CliClient.SRLPROFILE.SRLMASTER;
                }
            }

            /// <summary>
            /// Order matters here. HwId is fetched first because UpdateUI decodes it. CleanUpUI
            /// must run before UpdateUI, because UpdateUI appends to the label text rather than
            /// replacing it.
            /// </summary>
            public void InitUI()
            {
                if (CliClient != null)
                {
                    // Prefers the ID already on the device record and asks the device over serial
                    // only when that is null.
                    this.HwId = CliClient.DEVICE.HWID;

                    if (HwId == null)
                    {
                        this.HwId = serialMaster.getHWID();
                    }
                }

                this.CleanUpUI();
                this.UpdateUI();
                this.FwupTabPage.Update();
            }
            private void CleanUpUI()
            {
                // Aborts any verification wait still running, then drops the worker, so a later
                // Upgrade builds a fresh one.
                if(thread != null) { thread.Abort(); }
                thread = null;
                UpgradeWorker = null;

                FwupFirmwareDescriptionRichTextBox.Clear();
                FwupFileTextBox.Clear();

                FwupProgressBar.Visible = false;

                FwupProgressBar.Value = 0;

                FwupDeviceInformationLabel.Text = "";
                FwupCurrentFirmwareInformationLabel.Text = "";

                FwupFmdFileInfo1Label.Text = "";
                FwupFmdFileInfo2Label.Text = "";

                // After a reset the update button is shown but stays disabled until Browse accepts
                // a file.
                FwupUpdateFirmwareButton.Visible = true;
                FwupUpdateFirmwareButton.Enabled = false;

                FwupReactivateFirmwareButton.Visible = false;
                FwupReactivateFirmwareButton.Enabled = false;

                FwupProgressBarInfo1Label.Text = "";
                FwupProgressBarInfo2Label.Text = "";

                FwupBrowseButton.Enabled = true;

                // Clearing the cached versions forces the next UpdateUI to query the device again.
                blVersion = "";
                fwVersion = "";

                username = "";
                password = "";

                // Returns the stage to connecting and clears the result, so stale values from a
                // previous run cannot reach the progress or completion handlers.
                upgradeStage = 0;

                UpgradeResult = false;

            }
            /// <summary>
            /// Fills the device and version labels by appending to their existing text. Calling it
            /// twice without CleanUpUI in between shows the text twice.
            /// </summary>
            public void UpdateUI()
            {
                if ((this.HwId == null) && (this.CliClient != null))
                {
                    this.HwId = this.HwId = CliClient.DEVICE.HWID;
                }
                // Each version is read from the device only while its cached value is empty.
                if(blVersion == "")
                {
                    this.blVersion = serialMaster.getBootVersion();
                }

                if(fwVersion == "")
                {
                    this.fwVersion = serialMaster.getMainVersion();
                }


                this.FwupCurrentFirmwareInformationLabel.Text += "Mx5K9J-BT-Bootloader Ver:  " + this.blVersion;
                // The firmware version is appended only when the device returned one. The
                // bootloader line is always written, even when empty.
                if(fwVersion != "")
                {
                    this.FwupCurrentFirmwareInformationLabel.Text += "              Firmware Ver:  " + this.fwVersion;
                }

                string device_name = this.XmlConfig.GetDeviceName(this.HwId);

                this.FwupDeviceInformationLabel.Text += "Name:  " + device_name;
                this.FwupDeviceInformationLabel.Text += "              Hardware ID: " + Encoding.UTF8.GetString(this.HwId);
                // VIDPID is parsed as hexadecimal and only its low 16 bits are shown. For example,
                // "1234ABCD" gives 0x1234ABCD & 0xFFFF = 0xABCD, printed as "ABCD".
                this.FwupDeviceInformationLabel.Text += "              PID: " + (Convert.ToInt32(this.CliClient.VIDPID, 16) & 0xFFFF).ToString("X4");

                this.FwupReactivateFirmwareButton.Visible = true;
                this.FwupReactivateFirmwareButton.Enabled = true;
            }
            /// <summary>
            /// Builds a file-name fragment "-ID-" from the hardware ID so the dialog can match
            /// files named for this device. A known HwId is used in full. Otherwise only the first
            /// 8 bytes from the device are used, and an empty string is returned if fewer than 8
            /// bytes arrive, which makes Browse show the unfiltered list.
            /// </summary>
            public string GetBrowseFilterString()
            {
                if (this.HwId != null) { return ("-" + Encoding.UTF8.GetString(this.HwId) + "-"); }

                byte[] hwid = this.serialMaster.getHWID();
                if ((hwid != null) && (hwid.Length >= 8))
                {
                    return ("-" + Encoding.UTF8.GetString(hwid, 0, 8) + "-");
                }
                return string.Empty;
            }
            public void Browse()
            {
                this.Browse(string.Empty);
            }
            public void Browse(string filter)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // RestoreDirectory below puts the process's current directory back after the
                // dialog closes.
                openFileDialog.InitialDirectory = @"C:\Program Files (x86)\MX5P-6.3_Device\firmware";

                if ((filter == null) || (filter == string.Empty))
                {
                    openFileDialog.Filter = "FMD files (*.fmd)|*.fmd|All files (*.*)|*.*";
                }
                else
                {
                    // With a fragment such as "-X-", the second entry becomes the pattern
                    // "*-X-*.fmd".
                    openFileDialog.Filter = "All files (*.*)|*.*|FMD files (*" + filter + "*.fmd)|*" + filter + "*.fmd";
                }

                // FilterIndex is 1-based, so index 2 picks a different entry per branch. Without a
                // filter it selects "All files"; with a filter it selects the device-specific FMD
                // pattern.
                openFileDialog.FilterIndex = 2;
                openFileDialog.RestoreDirectory = true;

                this.Browse(openFileDialog);
            }
            private void Browse(OpenFileDialog openFileDialog)
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The update button stays disabled unless the chosen file passes both the
                    // validity and the device checks below.
                    this.FwupUpdateFirmwareButton.Enabled = false;

                    this.FwupFmdFileInfo1Label.Text = "";
                    this.FwupFmdFileInfo2Label.Text = "";

                    try
                    {
                        this.filename = openFileDialog.FileName;
                        // FileShare.None makes the open fail if another process holds the file.
                        // The catch block below then reports the failure and the button stays
                        // disabled.
                        using (FileStream fs = File.Open(this.filename, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            this.firmware = new byte[fs.Length];

                            fs.Read(this.firmware, 0, (int)fs.Length);

                            fs.Close();
                        }
                        Mx5FmdFile fmd = new Mx5FmdFile(this.firmware);
                        if (fmd.VALID)
                        {
                            this.FwupFmdFileInfo1Label.Text = fmd.GetFileInfo1();
                            this.FwupFmdFileInfo2Label.Text = fmd.GetFileInfo2();
                            this.FwupFileTextBox.Text = Path.GetFileName(this.filename);
                            // The FMD description bytes are decoded as UTF-8 and loaded as RTF
                            // into the description box.
                            this.FwupFirmwareDescriptionRichTextBox.Rtf = Encoding.UTF8.GetString(fmd.DESC);

                            // For an unsupported device the file's details and description still
                            // show, but Fmd is cleared and the button stays disabled with no
                            // message.
                            if ((this.HwId != null) && (!fmd.IsDeviceSupported(this.HwId)))
                            {
                                this.Fmd = null;
                                return;
                            }

                            this.Fmd = fmd;

                            this.FwupUpdateFirmwareButton.Enabled = true;
                        }
                        else
                        {
                            this.Fmd = null;
                            this.FwupFileTextBox.Text = "";

                            MessageBox.Show(
                                "Invalid FMD file!",
                                "",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                    }
                }
            }
            /// <summary>
            /// Runs the pre-flight checks on the UI thread: wifi hardware, a visible "Mx5-AP"
            /// network, user confirmation, the device's IP and the upgrade credentials. Each failed
            /// check shows a message, restores the controls it changed and returns before any
            /// worker starts. tab is the page to reboot into on success.
            /// </summary>
            public void Upgrade(GarneRixForm parent, string tab)
            {
                FwupProgressBar.Visible = true;
                FwupUpdateFirmwareButton.Enabled = false;
                FwupProgressBarInfo1Label.Text = "Checking Network Adapter";

                // Check for wifi hardware //
                var found_ap = false;
                // Kept in a field so the worker can reach the same wifi client after the loop.
                client = new SimpleWifi.Wifi();
                if (client.NoWifiAvailable)
                {
                    MessageBox.Show("Cannot access wifi. Please ensure that this device's wifi is turned on and that this application is running in administration mode before upgrading", "Cannot Access Wifi");
                    FwupUpdateFirmwareButton.Enabled = true;
                    FwupProgressBar.Visible = false;
                    FwupProgressBarInfo1Label.Text = "";
                    return;
                }

                var access_points = client.GetAccessPoints();
                potentialConnections = new List<SimpleWifi.AccessPoint>();

                //find potential APs
                foreach (var ap in access_points)
                {
                    // This is a substring match, so any network name containing "Mx5-AP" is a
                    // candidate. Candidates are later tried in the order the scan returned them.
                    if (ap.Name.Contains("Mx5-AP"))
                    {
                        potentialConnections.Add(ap);
                        found_ap = true;
                    }
                }
                //check for potentials
                if (!found_ap)
                {
                    MessageBox.Show("cannot detect a MX5 Access Point. " +
                    "Please ensure that device is in bootload mode " +
                    "and that the network \"Mx5-AP\" appears in your available wifi networks.");
                    FwupUpdateFirmwareButton.Enabled = true;
                    FwupProgressBar.Visible = false;
                    FwupProgressBarInfo1Label.Text = "";
                    return;
                }
                //confirmation box
                if (MessageBox.Show("You are about to upgrade the firmware of your MX5 reader. All reader settings will be reset to factory defaults. " +
                    "\n" +
                    "\nPress 'OK' to continue" +
                    "\nPress 'Cancel' to exit", "Begin Upgrade?", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                {
                    FwupUpdateFirmwareButton.Enabled = true;
                    FwupProgressBar.Visible = false;
                    FwupProgressBarInfo1Label.Text = "";
                    return;
                }
                // Stored for the completion handler, which reboots the parent into UpgradeModule.
                this.parent = parent;
                UpgradeModule = tab;
                host = "";
                string networkInfo = serialMaster.getWifiInfo();
                int ipIndex = networkInfo.IndexOf("*IP=");
                if (ipIndex >= 0)
                {
                    // Copies the characters after "*IP=" up to the next '*' or the end of the
                    // string. For example, "*A=1*IP=h1*B=2" gives host "h1". If the marker is
                    // missing, host stays empty and the check below stops the upgrade.
                    for (int i = ipIndex + "*IP=".Length; i < networkInfo.Length && networkInfo[i] != '*'; i++)
                    {
                        host += networkInfo[i];
                    }
                }
                if (host == "")
                {
                    MessageBox.Show("Failed to obtain Connection Information from device. Please try again");
                    FwupProgressBar.Visible = false;
                    FwupUpdateFirmwareButton.Enabled = true;
                    FwupProgressBarInfo1Label.Text = "";
                    return;
                }


                FwupReactivateFirmwareButton.Enabled = false;
                FwupBrowseButton.Enabled = false;
                FwupProgressBarInfo1Label.Text = "";
                FwupProgressBarInfo2Label.Text = "";
                FwupProgressBarInfo1Label.Text = "Initializing download...";

                // The device replies with "username;password", or with an empty string on failure.
                string userpass = serialMaster.initializeUpgrade();
                if (userpass == "")
                {
                    MessageBox.Show("Failed to Initialize Upgrade information with device. Please try again");
                    FwupProgressBar.Visible = false;
                    FwupUpdateFirmwareButton.Enabled = true;
                    FwupReactivateFirmwareButton.Enabled = true;
                    FwupBrowseButton.Enabled = true;
                    FwupProgressBarInfo1Label.Text = "";
                    return;
                }
                // Splits at the first ';' only, so "u;p;q" gives username "u" and password "p;q".
                int index = userpass.IndexOf(";");
                username = userpass.Substring(0, index);
                password = userpass.Substring(index + 1, userpass.Length - (index + 1));
                // Any earlier worker is disposed and a new one is wired to this class's three
                // handlers, so every run starts with fresh delegates.
                if (UpgradeWorker == null)
                {
                    UpgradeWorker = new Mx5Worker(
                        new Mx5WorkerDoWorkDelegate(UpgradeDoWork),
                        new Mx5WorkerProgressChangedDelegate(UpgradeWorkerProgressChanged),
                        new Mx5WorkerRunWorkerCompletedDelegate(UpgradeWorkerRunWorkerCompleted));
                }
                else
                {
                    UpgradeWorker.Dispose();
                    UpgradeWorker = new Mx5Worker(
                        new Mx5WorkerDoWorkDelegate(UpgradeDoWork),
                        new Mx5WorkerProgressChangedDelegate(UpgradeWorkerProgressChanged),
                        new Mx5WorkerRunWorkerCompletedDelegate(UpgradeWorkerRunWorkerCompleted));
                }
                UpgradeWorker.WorkerReportsProgress = true;

                Mx5Worker.Start(UpgradeWorker);
            }
            /// <summary>
            /// Reports progress 2 through 97, sleeping one step before each report. The total wait
            /// is therefore 96 times watchDogTimeoutTime, which for a 1000 ms step is about 96 s.
            /// </summary>
            private void UpgradeVerifyingWait()
            {
                for (int i = 2; i <= 97; i++)
                {                   
                    Thread.Sleep((int)watchDogTimeoutTime);
                    UpgradeWorker.ReportProgress(i);
                }
            }
            // <=== Mx5Worker: UPGRADE ===> //
            private void UpgradeDoWork(object sender, DoWorkEventArgs e)
            {
                UpgradeResult = false;
                upgradeStage = 0;
                int attempts = 0;

                foreach (SimpleWifi.AccessPoint ap in potentialConnections)
                {
                    attempts ++;
                    upgradeStage = 0;

                    // In stage 0 the value is the attempt number, which the progress handler turns
                    // into a share of the candidate count.
                    UpgradeWorker.ReportProgress(attempts);
                    // Only connect if not already connected
                    if (!ap.IsConnected)
                    {
                        var auth = new SimpleWifi.AuthRequest(ap);
                        auth.Password = "<ap-password>";
                        // If the connection failed for whatever reason, try the next one in the list
                        if (!ap.Connect(auth, false))
                            continue;

                        // Gives the new wifi link 3 seconds to come up before the SFTP connect.
                        // This wait is skipped when the network was already connected.
                        var msDelay = 3000;
                        System.Threading.Thread.Sleep(msDelay);
                    }

                    upgradeStage = 1;
                    try
                    {
                        using (var client = new Renci.SshNet.SftpClient(host,22,username,password))
                        {
                            // Allows up to 60 seconds for the SSH connection before it throws and
                            // falls into the catch below.
                            client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(60);
                            client.Connect();

                            // Integer division of 50 by the candidate count. With 2 candidates
                            // this shows 25%, and with more than 50 candidates it shows 0.
                            UpgradeWorker.ReportProgress(50/potentialConnections.Count);
                            using (var fileStream = System.IO.File.OpenRead(filename))
                            {
                                client.UploadFile(fileStream, "mainApp.fmd", true);
                            }
                            client.Disconnect();
                        }
                        UpgradeWorker.ReportProgress(100);
                        UpgradeResult = true;

                        upgradeStage = 2;

                        // Removes the saved wifi profile for the access point that took the
                        // upload, then stops trying the remaining candidates.
                        ap.DeleteProfile();
                        Thread.Sleep(500);
                        break;
                    }
                    catch (Exception g)
                    {
                        UpgradeResult = false;
                        System.Console.WriteLine(g.StackTrace);
                        
                        // The box offers only an OK button, so after any failure the loop always
                        // moves on to the next candidate.
                        if (MessageBox.Show(g.Message +" It is possible that another MX5 Bluetooth device is also in bootload mode. Please ensure that only one MX5 Bluetooth device is in bootload mode while upgrading.\nTry again?", "Unexpected Error", MessageBoxButtons.OK) == DialogResult.OK)
                        {
                            System.Console.WriteLine(String.Format("Failed attempt {0} OF {1}", attempts, potentialConnections.Count));
                        }
                    }
                }
                client.Disconnect();

                // Set whatever the outcome; the failure branch below overrides it with -1.
                upgradeStage = 2;


                if (UpgradeResult)
                {
                    // Reported in stage 2, so the bar drops to 1% as verification starts.
                    UpgradeWorker.ReportProgress(1);
                    // Starts the upgrade on the device over serial, passing the IV from the parsed
                    // FMD.
                    serialMaster.UpgradeDevice(Fmd.IV);
                    uint baudRate = 12018;              //put it at 60% of maximum to make sure that it will never timeout;
                    // Derived per-step delay: payload bytes over 12018 bytes/s, in ms, split
                    // across the 97 progress steps UpgradeVerifyingWait reports. Example: a
                    // 1,166,000-byte DATA gives 1,166,000,000 / 12018 = 97,021 ms, / 97 = 1000 ms
                    // per step. The product is computed in 64-bit math so large payloads do not
                    // overflow before the division.
                    watchDogTimeoutTime = (uint)(((long)Fmd.DATA.Length * 1000) / baudRate / 97);

                    // The wait runs on its own background thread but is joined at once, so the
                    // worker blocks for the whole timed wait. Keeping a reference lets CleanUpUI
                    // abort it.
                    thread = new Thread(new ThreadStart(UpgradeVerifyingWait));
                    thread.IsBackground = true;
                    thread.Start();
                    thread.Join();
                    // Up to three polls of 20000 ms each after the timed wait; the upgrade counts
                    // as done only when a poll reports completion.
                    for (int i = 98; i <= 100; i++)
                    {
                        UpgradeResult = serialMaster.CheckUpgradeFinished(20000);
                        if (UpgradeResult)
                        {
                            UpgradeWorker.ReportProgress(100);
                            break;
                        }
                        UpgradeWorker.ReportProgress(i);
                    }
                    UpgradeWorker.ReportProgress(100);
                }

                else
                {
                    // Stage -1 makes the progress handler clear both labels.
                    upgradeStage = -1;
                    UpgradeWorker.ReportProgress(0);
                }

                // Stops and drops the worker, so UpgradeWorker is null when the completion handler
                // runs and the next Upgrade builds a new one.
                Mx5Worker.Stop(UpgradeWorker);
                UpgradeWorker = null;
            }
            /// <summary>
            /// Forces the bar to 100% and pauses 1 second before acting on the result. On success
            /// it reboots the parent into the saved tab, but only if a parent is set. On failure it
            /// shows a message and re-enables browsing, erasing and updating, then resets the bar
            /// to 0.
            /// </summary>
            private void UpgradeWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                this.FwupProgressBar.Value = 100;
                this.FwupProgressBarInfo2Label.Text = this.FwupProgressBar.Value.ToString() + "%";

                System.Threading.Thread.Sleep(1000);

                if (UpgradeResult)
                {
                    if (this.parent != null)
                    {
                        this.parent.Reboot(UpgradeModule);
                        return;
                    }
                }
                else
                {
                    if(this.parent != null)
                    {
                        this.parent.EnableBackButton();
                    }

                    MessageBox.Show("Failed to upgrade. Please ensure that device is in bootload mode and there are no open applications holding the serial ports");
                    
                    this.FwupBrowseButton.Enabled = true;

                    // Runs even when no parent is set, unlike the EnableBackButton call above.
                    this.parent.EraseAllButton.Enabled = true;
                    this.parent.EraseAllButton2.Enabled = true;

                    this.FwupProgressBar.Visible = false;

                    this.FwupProgressBar.Value = 0;

                    this.FwupUpdateFirmwareButton.Enabled = true;

                    this.FwupProgressBarInfo2Label.Text = "";
                }
            }
            /// <summary>
            /// In stage 0 the reported value is an attempt count, scaled to a percentage. For
            /// example, attempt 2 of 4 candidates gives 2 * 100 / 4 = 50% and the label "2/4". In
            /// every other stage the value is used as a percentage directly.
            /// </summary>
            private void UpgradeWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                if (upgradeStage != 0)
                {
                    this.FwupProgressBar.Value = e.ProgressPercentage;
                }
                else
                {
                    this.FwupProgressBar.Value = e.ProgressPercentage * 100 / potentialConnections.Count;
                }
                if (upgradeStage == 0)
                {
                    // Closing the settings dialog is allowed while connecting and verifying, but
                    // blocked during the file transfer.
                    parent.DeviceSettingsCloseButton.Enabled = true;
                    this.FwupProgressBarInfo1Label.Text = "Step 1 of 3: Connecting";
                    this.FwupProgressBarInfo2Label.Text = string.Format("{0}/{1}", e.ProgressPercentage, potentialConnections.Count);
                }
                else if (upgradeStage == 1)
                {
                    parent.DeviceSettingsCloseButton.Enabled = false;
                    this.FwupProgressBarInfo1Label.Text = "Step 2 of 3: Downloading";
                    this.FwupProgressBarInfo2Label.Text = this.FwupProgressBar.Value.ToString() + "%";

                }
                else if (upgradeStage == 2)
                {
                    parent.DeviceSettingsCloseButton.Enabled = true;
                    this.FwupProgressBarInfo1Label.Text = "Step 3 of 3: Verifying";
                    this.FwupProgressBarInfo2Label.Text = this.FwupProgressBar.Value.ToString() + "%"; ;
                }
                else
                {
                    this.FwupProgressBarInfo1Label.Text = "";
                    this.FwupProgressBarInfo2Label.Text = "";
                }
            }
        }


        // <=== MODULE SETTING ===> //

        // <=== MODULE SETTING / SERIAL ===> //

        // <=== MODULE SETTING / SERIAL / BARCODE ===> //

        public partial class SrlBarcodeSettingUI
        {
            private CydaNexClient CliClient;
            /// <summary>
            /// Set from outside; isTabSelected reads the tab control through it, so it must be set
            /// before that call.
            /// </summary>
            public ModuleSettingUI Host;        //public so that can be used by worker

            private Button btnSaveDeviceSettings;

            private TabPage SrlBarcodeTabPage;

            private Label SrlBarcodeDeviceStatusLabel;

            private Label SrlBarcodeChannelLabel;
            private CheckBox SrlBarcodeFirstReadSequenceCheckBox;
            private CheckBox SrlBarcodeSecondReadSequenceCheckBox;
            private TrackBar SrlBarcodeFirstReadSequenceTrackBar;
            private TrackBar SrlBarcodeSecondReadSequenceTrackBar;
            private CheckedListBox SrlBarcodeFirstReadSequenceCheckedListBox;
            private CheckedListBox SrlBarcodeSecondReadSequenceCheckedListBox;

            private CheckBox SrlBarcodePrefixCheckBox;
            private ComboBox SrlBarcodePrefixComboBox;
            private CheckBox SrlBarcodeSuffixCheckBox;
            private ComboBox SrlBarcodeSuffixComboBox;

            private CheckBox SrlBarcodeSendCRCheckBox;
            private CheckBox SrlBarcodeDirectSunlightReadingCheckBox;

            /// <summary>
            /// True from construction until the end of the first UpdateUI, and raised again for the
            /// duration of each later UpdateUI.
            /// </summary>
            private bool UpdateUiFlag;

            /// <summary>
            /// The 15 symbology names, in order. Item i in each list box takes its check state from
            /// byte i of the matching read sequence.
            /// </summary>
            private string[] btBoxContents = new string[]
            {
                "Matrix 2 of 5",
                "PDF 417",
                "QR Code",
                "Data Matrix",
                "GS1 DataBar",
                "MSI Plessey",
                "UPC/EAN/JAN",
                "Code 39",
                "Code 39 ASCII",
                "Code 93",
                "Code 128",
                "Interleaved 2 of 5",
                "Codabar",
                "Maxicode",
                "Aztec"
            };

            /// <summary>
            /// The first two arrays hold one check-state byte per symbology. genSettings uses index
            /// 0/1 for prefix on/byte, 2/3 for suffix on/byte, 4 for send CR, 5/6 for the two track
            /// bars and 7/8 for the two sequence enables, so it needs at least 9 bytes.
            /// </summary>
            private byte[] firstReadSeq;
            private byte[] secondReadSeq;
            private byte[] genSettings;

            /// <summary>
            /// The three settings arrays copied back to back into one buffer.
            /// </summary>
            private byte[] currentSettings;

            private Mx5SRLProfile profile;

            public SrlBarcodeSettingUI(
                Button btnSaveDeviceSettings,
                TabPage SrlBarcodeTabPage,

                Label SrlBarcodeDeviceStatusLabel,

                Label SrlBarcodeChannelLabel,
                CheckBox SrlBarcodeFirstReadSequenceCheckBox,
                CheckBox SrlBarcodeSecondReadSequenceCheckBox,
                TrackBar SrlBarcodeFirstReadSequenceTrackBar,
                TrackBar SrlBarcodeSecondReadSequenceTrackBar,
                CheckedListBox SrlBarcodeFirstReadSequenceCheckedListBox,
                CheckedListBox SrlBarcodeSecondReadSequenceCheckedListBox,

                CheckBox SrlBarcodePrefixCheckBox,
                ComboBox SrlBarcodePrefixComboBox,
                CheckBox SrlBarcodeSuffixCheckBox,
                ComboBox SrlBarcodeSuffixComboBox,

                CheckBox SrlBarcodeSendCRCheckBox,
                CheckBox SrlBarcodeDirectSunlightReadingCheckBox
                )
            {
                this.btnSaveDeviceSettings = btnSaveDeviceSettings;
                this.SrlBarcodeTabPage = SrlBarcodeTabPage;

                this.SrlBarcodeDeviceStatusLabel = SrlBarcodeDeviceStatusLabel;

                this.SrlBarcodeChannelLabel = SrlBarcodeChannelLabel;
                this.SrlBarcodeFirstReadSequenceCheckBox = SrlBarcodeFirstReadSequenceCheckBox;
                // The sequence enable boxes start disabled and this class never enables them.
                this.SrlBarcodeFirstReadSequenceCheckBox.Enabled = false;
                this.SrlBarcodeSecondReadSequenceCheckBox = SrlBarcodeSecondReadSequenceCheckBox;
                this.SrlBarcodeSecondReadSequenceCheckBox.Enabled = false;
                this.SrlBarcodeFirstReadSequenceTrackBar = SrlBarcodeFirstReadSequenceTrackBar;
                this.SrlBarcodeSecondReadSequenceTrackBar = SrlBarcodeSecondReadSequenceTrackBar;
                this.SrlBarcodeFirstReadSequenceCheckedListBox = SrlBarcodeFirstReadSequenceCheckedListBox;
                this.SrlBarcodeSecondReadSequenceCheckedListBox = SrlBarcodeSecondReadSequenceCheckedListBox;

                this.SrlBarcodePrefixCheckBox = SrlBarcodePrefixCheckBox;
                this.SrlBarcodePrefixComboBox = SrlBarcodePrefixComboBox;
                this.SrlBarcodeSuffixCheckBox = SrlBarcodeSuffixCheckBox;
                this.SrlBarcodeSuffixComboBox = SrlBarcodeSuffixComboBox;

                this.SrlBarcodeSendCRCheckBox = SrlBarcodeSendCRCheckBox;
                this.SrlBarcodeDirectSunlightReadingCheckBox = SrlBarcodeDirectSunlightReadingCheckBox;

                this.UpdateUiFlag = true;

                this.profile = null;
            }

            public void UpdateClient(CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
            }

            /// <summary>
            /// Must run before UpdateUI, which indexes these arrays. Elements 0, 1 and 2 of
            /// CAM_SETTINGS become the first sequence, the second sequence and the general
            /// settings.
            /// </summary>
            public void bindProfile(Mx5SRLProfile profile)
            {
                this.profile = profile;

                this.firstReadSeq = profile.CAM_SETTINGS.ElementAt(0);
                this.secondReadSeq = profile.CAM_SETTINGS.ElementAt(1);
                this.genSettings = profile.CAM_SETTINGS.ElementAt(2);

                // Sized to the sum of the three parts. For example, parts of 15, 15 and 10 bytes
                // give a 40-byte buffer with the copies starting at offsets 0, 15 and 30.
                this.currentSettings = new byte[this.firstReadSeq.Length + this.secondReadSeq.Length + this.genSettings.Length];
                Buffer.BlockCopy(this.firstReadSeq, 0, this.currentSettings, 0, this.firstReadSeq.Length);
                Buffer.BlockCopy(this.secondReadSeq, 0, this.currentSettings, this.firstReadSeq.Length, this.secondReadSeq.Length);
                Buffer.BlockCopy(this.genSettings, 0, this.currentSettings, this.firstReadSeq.Length + this.secondReadSeq.Length, this.genSettings.Length);
            }

            public bool isTabSelected()
            {
                // Compares by reference against this class's own tab page.
                if (this.Host.getDeviceTabControl().SelectedTab == this.SrlBarcodeTabPage)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Does nothing when no profile is bound; otherwise it asks the serial master to switch
            /// on the utility LED.
            /// </summary>
            public void BlinkLED()
            {

                if (this.profile != null)
                {
                    this.profile.SRLMASTER.UtilityLed(true);
                }
            }

            // <=== UI INITIALIZATION ===> //

            public void UpdateUI()
            {
                // Rebuilds every control from the bound arrays, so it needs bindProfile first.
                UpdateUiFlag = true;

                SrlBarcodeFirstReadSequenceCheckedListBox.Items.Clear();
                SrlBarcodeSecondReadSequenceCheckedListBox.Items.Clear();

                foreach (string barcode in btBoxContents)
                {
                    SrlBarcodeFirstReadSequenceCheckedListBox.Items.Add(barcode);
                    SrlBarcodeSecondReadSequenceCheckedListBox.Items.Add(barcode);
                }

                for (int i = 0; i < 15; i++)
                {
                    // Each byte is cast to CheckState, so 0 means unchecked, 1 checked and 2
                    // indeterminate.
                    SrlBarcodeFirstReadSequenceCheckedListBox.SetItemCheckState(i, (CheckState)(Convert.ToInt32(this.firstReadSeq[i])));
                    SrlBarcodeSecondReadSequenceCheckedListBox.SetItemCheckState(i, (CheckState)(Convert.ToInt32(this.secondReadSeq[i])));
                }
                SrlBarcodePrefixComboBox.Items.Clear();
                SrlBarcodeSuffixComboBox.Items.Clear();
                // Lists all 256 byte values as hex strings. The prefix and suffix bytes are
                // selected below with the same Hex2String call, so the strings match list entries.
                for (int i = 0; i < 256; i++)
                {
                    string itemHex = DraveDorApi.Hex2String(Convert.ToByte(i));
                    SrlBarcodePrefixComboBox.Items.Add(itemHex);
                    SrlBarcodeSuffixComboBox.Items.Add(itemHex);
                }

                SrlBarcodeFirstReadSequenceCheckBox.Checked = Convert.ToBoolean(this.genSettings[7]);
                SrlBarcodeSecondReadSequenceCheckBox.Checked = Convert.ToBoolean(this.genSettings[8]);
                // Runs after the two enable boxes are set from genSettings[7] and [8].
                UpdateSequences();

                SrlBarcodePrefixCheckBox.Checked = Convert.ToBoolean(this.genSettings[0]);
                SrlBarcodeSuffixCheckBox.Checked = Convert.ToBoolean(this.genSettings[2]);

                // TrackBar.Value throws ArgumentOutOfRangeException if the byte lies outside the
                // bar's Minimum..Maximum range.
                SrlBarcodeFirstReadSequenceTrackBar.Value = this.genSettings[5];
                SrlBarcodeSecondReadSequenceTrackBar.Value = this.genSettings[6];
                SrlBarcodePrefixComboBox.SelectedItem = DraveDorApi.Hex2String(this.genSettings[1]);
                SrlBarcodeSuffixComboBox.SelectedItem = DraveDorApi.Hex2String(this.genSettings[3]);
                UpdatePrefixSuffix();

                SrlBarcodeSendCRCheckBox.Checked = Convert.ToBoolean(this.genSettings[4]);
                // Direct sunlight reading is always shown unchecked and disabled, whatever the
                // profile holds.
                SrlBarcodeDirectSunlightReadingCheckBox.Enabled = false;
                SrlBarcodeDirectSunlightReadingCheckBox.Checked = false;

                UpdateDeviceStatus();

                // Cleared only after every control and the device status have been updated.
                UpdateUiFlag = false;
            }
        }
    }
}
