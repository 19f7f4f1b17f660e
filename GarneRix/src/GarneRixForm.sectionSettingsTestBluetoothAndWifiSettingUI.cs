/*
 * Adds three helpers and a set of click handlers to the form. The test helper runs background
 * workers that read raw bytes from either a serial port or a USB channel. Each chunk is appended
 * to a per-channel buffer under a shared lock and reported as progress. Each progress report
 * restarts a one-shot 250 ms watchdog timer. When the timer finally fires on the UI thread, the
 * buffer is written as a hex and ASCII dump into that channel's list box and then cleared. The
 * Bluetooth and Wi-Fi helpers read and change radio settings through a device master object, parse
 * the star-separated info strings it returns, and the form handlers at the end only forward clicks
 * to these helpers.
 */
namespace GarneRix
{
    using CydaNex;
    using CydaNex.CydaNexService;
    using DraveDor;
    using DraveDor.GlobalSerialPorts;
    using DraveDor.Mx5Profile;
    using DraveDor.Mx5Protocol;
    using Mx5Cpp;
    using Mx5Manager;
    using Mx5Settings = Mx5Manager.Mx5Settings;
    using GarneRix.Properties;
    using NativeWifi;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;

    public partial class GarneRixForm : Form
    {
        public partial class TestSettingUI
        {
            /// <summary>
            /// One lock guards the hidReport buffers of both channels. Worker threads take it while
            /// appending, and ReqRespTimeout takes it on the UI thread while dumping and clearing,
            /// so a chunk cannot slip in between the dump and the reset to null.
            /// </summary>
            private readonly object reportLock = new object();

            /// <summary>
            /// Per-channel state for one reading worker. Being a struct, it is passed by ref to the
            /// read methods so their writes land in the caller's copy rather than a local one;
            /// RunWorkerCompleted resets it to the idle values -1 and null.
            /// </summary>
            public struct TestThreadData
            {
                /// <summary>
                /// Set true on entry to the read methods and cleared on their exit paths and in
                /// RunWorkerCompleted.
                /// </summary>
                public bool isRunning;
                public Mx5Settings.Mx5If If;
                /// <summary>
                /// The read loops keep going only while this is zero or more; RunWorkerCompleted
                /// sets it to -1.
                /// </summary>
                public int port;
                public int portType;
                /// <summary>
                /// Null while no quiet-period timer exists; created on the first progress report,
                /// restarted by later ones, and disposed and nulled by updateWatchdog when the
                /// worker completes.
                /// </summary>
                public System.Timers.Timer watchDogTimer;
                /// <summary>
                /// Bytes received since the last dump, with null meaning empty; appended by the
                /// workers and read and cleared by ReqRespTimeout, always under reportLock.
                /// </summary>
                public byte[] hidReport;
                /// <summary>
                /// In the USB path each received packet is padded or cut to this length; the
                /// progress handler compares chunk lengths against it.
                /// </summary>
                public int reportSize;
                /// <summary>
                /// Taken from GlobalSerialPort in the serial path and set to null on its exit
                /// paths.
                /// </summary>
                public SerialPort comPort;
            }

            /// <summary>
            /// Serial-port body of a test worker: finds the COM name for the port, shows it on the
            /// channel label, gets the shared SerialPort and then polls it until cancelled. Every
            /// chunk read is appended to t.hidReport and reported as progress with its byte count,
            /// which drives the watchdog that later dumps the gathered bytes.
            /// </summary>
            private void readVrsDevice(ref object sender, ref DoWorkEventArgs e, ref TestThreadData t)
            {
                t.isRunning = true;
                // The cast keeps only the low eight bits of the port number.
                string com = CliClient.GetComPortName((byte)t.port);
                // Only a non-empty name containing "COM" is handled; any other result makes the
                // method do nothing further.
                if (com != string.Empty && com.Contains("COM"))
                {
                    // s is one past the first "(" and end is at the first ")", so the substring is
                    // the text between them; for "Device (COM12)" the "(" is at 7, s is 8, end is
                    // 13, and the length 5 gives "COM12".
                    int s = com.IndexOf("(") + 1;
                    int end = com.IndexOf(")");
                    string comPort = com.Substring(s, end - s);
                    // The sender decides which channel's controls are updated; any worker other
                    // than the first is treated as the second channel.
                    if (sender == test_c1_backgroundWorker)
                    {
                        // BeginInvoke queues the label change onto the UI thread, because the
                        // worker thread must not touch controls directly.
                        test_c1Label.BeginInvoke((MethodInvoker)delegate { test_c1Label.Text += "(" + comPort + ")"; });
                    }
                    else
                    {
                        test_c2Label.BeginInvoke((MethodInvoker)delegate { test_c2Label.Text += "(" + comPort + ")"; });
                    }
                    int min = 0;
                    try
                    {
                        byte[] tmp = new byte[t.reportSize];
                        byte[] data = new byte[2000];
                        // A null result is handled as the port being held elsewhere, as the
                        // message tells the user.
                        t.comPort = GlobalSerialPort.GetSerialPort(comPort);
                        if (t.comPort == null)
                        {
                            // The run is marked cancelled before the message box blocks this
                            // worker thread. Confirming with OK switches the form to the module
                            // settings tab through the UI thread.
                            e.Cancel = true;
                            t.isRunning = false;
                            DialogResult res = MessageBox.Show("Error: Unable to open \"" + comPort + "\" as it is being used by another application! Please close the application using this COM Port and try again");
                            if (res == DialogResult.OK)
                            {
                                parent.BeginInvoke((MethodInvoker)delegate { parent.DeviceTabControl.SelectedTab = ModuleSettingsTab; });
                            }
                            return;
                        }
                        if (sender == test_c1_backgroundWorker)
                        {
                            test_c1AutoReadLabel.BeginInvoke((MethodInvoker)delegate { test_c1AutoReadLabel.BackColor = Color.Orange; test_c1AutoReadLabel.Text = "ON"; });
                        }
                        else
                        {
                            test_c2AutoReadLabel.BeginInvoke((MethodInvoker)delegate { test_c2AutoReadLabel.BackColor = Color.Orange; test_c2AutoReadLabel.Text = "ON"; });
                        }
                        // Used for progress reports and for polling cancellation; sender is the
                        // worker running this method.
                        BackgroundWorker b = sender as BackgroundWorker;
                        // Nothing in this method lowers t.port, so the loop is left through the
                        // cancellation returns below or through an exception.
                        while (t.port >= 0)
                        {
                            // Six passes of read-then-check-cancellation, followed by one more
                            // cancellation check before the next round.
                            for (min = 0; min <= 5; min++)
                            {
                                // Asks only for the bytes already buffered and sizes data to
                                // match.
                                int toRead = t.comPort.BytesToRead, read;
                                data = new byte[toRead];
                                read = t.comPort.Read(data, 0, toRead);
                                if (read > 0)
                                {
                                    // Copies just the bytes actually read into a right-sized
                                    // chunk.
                                    tmp = new byte[read];
                                    Array.Copy(data, 0, tmp, 0, read);
                                    byte[] tmp2;
                                    // The read of hidReport and the store of the joined array must
                                    // happen under the lock, or a dump in between would lose or
                                    // repeat bytes.
                                    lock (reportLock)
                                    {
                                        // An empty buffer takes the chunk as is; otherwise a new
                                        // array holds the old bytes followed by the new ones. For
                                        // example, 10 held and 4 read give 14 bytes, with the new
                                        // ones at indexes 10 to 13.
                                        if (t.hidReport == null)
                                        {
                                            tmp2 = tmp;
                                        }
                                        else
                                        {
                                            tmp2 = new byte[t.hidReport.Length + tmp.Length];
                                            t.hidReport.CopyTo(tmp2, 0);
                                            tmp.CopyTo(tmp2, t.hidReport.Length);
                                        }

                                        t.hidReport = tmp2;
                                    }
                                    // The progress value is the chunk length in bytes, not a
                                    // percentage; backgroundWorker_ProgressChanged uses it to
                                    // restart the watchdog.
                                    b.ReportProgress(tmp.Length);
                                }
                                // Checked after each pass so that a cancel request stops the
                                // worker within one read.
                                if (b.CancellationPending)
                                {
                                    e.Cancel = true;
                                    // Drops pending input and output and the reference to the port
                                    // before returning as cancelled.
                                    t.comPort.DiscardInBuffer();
                                    t.comPort.DiscardOutBuffer();
                                    t.comPort = null;
                                    t.isRunning = false;
                                    return;
                                }
                            }
                            // Same cleanup as inside the loop, but with a null check on the port.
                            if (b.CancellationPending)
                            {
                                e.Cancel = true;
                                if (t.comPort != null)
                                {
                                    t.comPort.DiscardInBuffer();
                                    t.comPort.DiscardOutBuffer();
                                }
                                t.comPort = null;
                                t.isRunning = false;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unexpected errors are logged to the console with the tab name and
                        // swallowed, so the worker completes without an Error.
                        Console.WriteLine("[" + TestTabPage.Name + "]   Error: Unexpected Error\r" + ex.ToString());
                        if (t.comPort.IsOpen)
                        {
                            t.comPort.DiscardInBuffer();
                            t.comPort.DiscardOutBuffer();
                            t.comPort = null;
                        }
                    }
                    finally
                    {
                        // Runs on every exit, including the returns above; those already null
                        // comPort, so this acts only on paths that left it set.
                        if (t.comPort != null)
                        {
                            if (t.comPort.IsOpen)
                            {
                                t.comPort.DiscardInBuffer();
                                t.comPort.DiscardOutBuffer();
                                t.comPort = null;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// USB body of a test worker: opens the channel for the client's serial number and
            /// port, then repeatedly opens it, tries six receives and closes it again. Each packet
            /// is fitted to reportSize, appended to t.hidReport and reported as progress.
            /// Cancellation is checked after every receive and after every round.
            /// </summary>
            private void readHidDevice(ref object sender, ref DoWorkEventArgs e, ref TestThreadData t)
            {
                t.isRunning = true;
                int min = 0;
                if (sender == test_c1_backgroundWorker)
                {
                    test_c1AutoReadLabel.BeginInvoke((MethodInvoker)delegate { test_c1AutoReadLabel.BackColor = Color.Orange; test_c1AutoReadLabel.Text = "ON"; });
                }
                else
                {
                    test_c2AutoReadLabel.BeginInvoke((MethodInvoker)delegate { test_c2AutoReadLabel.BackColor = Color.Orange; test_c2AutoReadLabel.Text = "ON"; });
                }

                Mx5UsbChannel channel = null;
                try
                {
                    byte[] tmp = new byte[t.reportSize];
                    byte[] data = new byte[t.reportSize];
                    BackgroundWorker b = sender as BackgroundWorker;
                    // Takes the first channel in the array that OpenChannel returns.
                    channel = DraveDorApi.OpenChannel(CliClient.SN, t.port)[0];

                    while (t.port >= 0)
                    {
                        // The channel is opened at the start of each outer round and closed at its
                        // end.
                        channel.Open();
                        for (min = 0; min <= 5; min++)
                        {
                            // Both a null and an empty result are treated as no data.
                            data = channel.Recv(300);
                            if ((data != null) && (data.Length > 0))
                            {
                                // Every chunk has exactly reportSize bytes. With reportSize 64, a
                                // 20-byte packet fills the first 20 and leaves 44 zeros, while a
                                // 100-byte packet is cut to 64.
                                tmp = new byte[t.reportSize];
                                Array.Copy(data, 0, tmp, 0, Math.Min(data.Length, tmp.Length));
                                byte[] tmp2;
                                lock (reportLock)
                                {
                                    // The first chunk of a burst, when the buffer is empty, is
                                    // also sent back out over the channel; later chunks are only
                                    // appended.
                                    if (t.hidReport == null)
                                    {
                                        tmp2 = tmp;
                                        channel.SendOut(tmp);
                                    }
                                    else
                                    {
                                        tmp2 = new byte[t.hidReport.Length + tmp.Length];
                                        t.hidReport.CopyTo(tmp2, 0);
                                        tmp.CopyTo(tmp2, t.hidReport.Length);
                                    }

                                    t.hidReport = tmp2;
                                }
                                // Here the reported length always equals reportSize, so the
                                // progress handler restarts the watchdog on every chunk from this
                                // path.
                                b.ReportProgress(tmp.Length);
                            }
                            if (b.CancellationPending)
                            {
                                e.Cancel = true;
                                channel.Close();
                                t.isRunning = false;
                                return;
                            }
                        }
                        channel.Close();
                        if (b.CancellationPending)
                        {
                            e.Cancel = true;
                            channel.Close();
                            t.isRunning = false;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed; the channel is closed if it was obtained.
                    Console.WriteLine("[" + TestTabPage.Name + "]   Error: Unexpected Error\r" + ex.ToString());
                    if (channel != null)
                    {
                        channel.Close();
                    }
                }
                finally
                {
                    // Clears the running flag on every way out, including the early returns.
                    t.isRunning = false;
                }
            }

            /// <summary>
            /// Restarts the channel's watchdog when the reported byte count is at most reportSize;
            /// larger chunks do not restart a running one, but start one when none exists.
            /// </summary>
            public void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                // ProgressPercentage carries the chunk byte count sent by the read loops, not a
                // percentage.
                if (sender == test_c1_backgroundWorker)
                {
                    if (c1_thread.reportSize >= e.ProgressPercentage || c1_thread.watchDogTimer == null)
                    {
                        updateWatchdog(ref c1_thread.watchDogTimer, false);
                    }
                }
                else if (sender == test_c2_backgroundWorker)
                {
                    if (c2_thread.reportSize >= e.ProgressPercentage || c2_thread.watchDogTimer == null)
                    {
                        updateWatchdog(ref c2_thread.watchDogTimer, false);
                    }
                }
            }

            /// <summary>
            /// Handles three cases. With endTimer set and a timer present, it stops, disposes and
            /// nulls the timer. With no timer, it creates a 250 ms one-shot timer wired to
            /// ReqRespTimeout. Otherwise it stops and restarts the existing timer, so the full 250
            /// ms countdown begins again. As a result the timer fires only after 250 ms pass with
            /// no progress.
            /// </summary>
            private void updateWatchdog(ref System.Timers.Timer watchDogTimer, bool endTimer)
            {
                if (endTimer && watchDogTimer != null)
                {
                    watchDogTimer.Stop();
                    watchDogTimer.Enabled = false;
                    watchDogTimer.Dispose();
                    watchDogTimer = null;
                }
                else if (watchDogTimer == null)
                {
                    // AutoReset false makes the timer fire once per start; each progress report
                    // starts it again.
                    watchDogTimer = new System.Timers.Timer(250);
                    // Elapsed is raised on the thread that owns test_c1Data, the UI thread, for
                    // both channels' timers, so WriteReport can touch the list boxes directly.
                    watchDogTimer.SynchronizingObject = test_c1Data;
                    watchDogTimer.Elapsed += new ElapsedEventHandler(ReqRespTimeout);
                    watchDogTimer.AutoReset = false;
                    watchDogTimer.Enabled = true;
                    watchDogTimer.Start();
                }
                else
                {
                    // Stop followed by Start resets the countdown, and it also rearms a timer that
                    // already fired and stopped.
                    watchDogTimer.Stop();
                    watchDogTimer.Start();
                }
            }

            /// <summary>
            /// Runs once the worker's DoWork has returned. It disposes that channel's watchdog,
            /// resets the channel state to idle and shows OFF. Bytes still waiting in hidReport are
            /// dropped because the buffer is nulled here.
            /// </summary>
            public void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                // Set only for exceptions that escaped DoWork; both read methods catch their own.
                if (e.Error != null)
                {
                    Console.WriteLine("[" + TestTabPage.Name + "]   Error. Details: " + e.Error.ToString());
                }
                if (sender == test_c1_backgroundWorker)
                {
                    updateWatchdog(ref c1_thread.watchDogTimer, true);
                    c1_thread.isRunning = false;
                    c1_thread.port = -1;
                    c1_thread.portType = -1;
                    c1_thread.hidReport = null;
                    c1_thread.comPort = null;
                    c1_thread.If = null;
                    test_c1AutoReadLabel.BackColor = Color.Transparent;
                    test_c1AutoReadLabel.Text = "OFF";
                }
                else if (sender == test_c2_backgroundWorker)
                {
                    updateWatchdog(ref c2_thread.watchDogTimer, true);
                    c2_thread.isRunning = false;
                    c2_thread.port = -1;
                    c2_thread.portType = -1;
                    c2_thread.hidReport = null;
                    c2_thread.comPort = null;
                    c2_thread.If = null;
                    test_c2AutoReadLabel.BackColor = Color.Transparent;
                    test_c2AutoReadLabel.Text = "OFF";
                }
            }

            /// <summary>
            /// Runs on the UI thread through the timer's synchronizing object once no data has arrived
            /// for 250 ms and dumps the gathered bytes as one report, then clears them so the next
            /// burst starts fresh.
            /// </summary>
            private void ReqRespTimeout(object source, ElapsedEventArgs e)
            {
                // The timer that fired tells which channel's buffer to dump.
                if (source == c1_thread.watchDogTimer)
                {
                    // Stops the one-shot timer until the next progress report restarts it.
                    c1_thread.watchDogTimer.Stop();
                    // Holding the lock across the dump and the reset keeps a worker from appending
                    // bytes that would then be thrown away unseen.
                    lock (reportLock)
                    {
                        if (c1_thread.hidReport != null)
                        {
                            WriteReport(c1_thread.hidReport, ref test_c1Data);
                        }
                        c1_thread.hidReport = null;
                    }
                }
                else if (source == c2_thread.watchDogTimer)
                {
                    c2_thread.watchDogTimer.Stop();
                    lock (reportLock)
                    {
                        if (c2_thread.hidReport != null)
                        {
                            WriteReport(c2_thread.hidReport, ref test_c2Data);
                        }
                        c2_thread.hidReport = null;
                    }
                }
            }

            /// <summary>
            /// Writes the bytes as a hex dump. Each line holds a four-digit hex offset, two spaces,
            /// up to 16 bytes as "XX ", four spaces and an ASCII column. Bytes 32 to 127 print as
            /// characters and all others as '.'. A short last line is padded so its ASCII column
            /// lines up, and a separator item ends the report. For example, 20 bytes give a line at
            /// "0000" with 16 bytes and a line at "0010" with 4 bytes.
            /// </summary>
            public void WriteReport(byte[] dat, ref ListBox ChannelListBox)
            {
                if (dat != null)
                {
                    // Once the list holds 120 or more items it is emptied before the new report is
                    // added, which bounds its size.
                    if (ChannelListBox.Items.Count >= 120)
                    {
                        ChannelListBox.Items.Clear();
                    }
                    // Remembers the last item present before this report; setting TopIndex to it
                    // afterwards scrolls the list so the new report starts just below the top.
                    int index = ChannelListBox.Items.Count - 1;
                    if (dat.Length != 0)
                    {
                        int min2 = 0;
                        string templine = "0000  ";
                        string tempascii = "";
                        while (min2 < dat.Length)
                        {
                            templine += dat[min2].ToString("X2") + " ";
                            if ((dat[min2] >= 32) && (dat[min2] < 128))
                            {
                                tempascii += (char)dat[min2];
                            }
                            else
                            {
                                tempascii += ".";
                            }
                            min2++;
                            // Every sixteenth byte completes a line, and the next line's offset is
                            // the byte count in hex, so after 16 bytes it reads "0010".
                            if ((min2 % 0x10) == 0)
                            {
                                templine = templine + "    " + tempascii;
                                ChannelListBox.Items.Add(templine);
                                templine = min2.ToString("X4") + "  ";
                                tempascii = "";
                            }
                        }
                        if ((min2 % 0x10) != 0)
                        {
                            // Pads three spaces per missing byte. For 20 bytes the checks run from
                            // 20 to 31, giving 12 pads (36 spaces) before the check at 32 stops
                            // the loop.
                            while ((min2++ % 0x10) != 0)
                            {
                                templine += "   ";
                            }
                            templine = templine + "    " + tempascii;
                            ChannelListBox.Items.Add(templine);
                        }
                        // A separator item between successive reports.
                        ChannelListBox.Items.Add("\r\r");
                        ChannelListBox.TopIndex = index;
                    }
                }
            }
        }

        /// <summary>
        /// Drives the Bluetooth tab for one device in one of two modes chosen by TYPE. In HID mode
        /// each operation connects the HID master if needed and disconnects it afterwards. In
        /// serial mode the calls go through the serial master from the client's SRL profile. TYPE
        /// should be set before UpdateClient, since UpdateClient branches on it.
        /// </summary>
        public class BluetoothSettingUI
        {
            public enum TYPES
            {
                HID,
                SRL
            }
            private TabPage BluetoothTabPage;
            private Label bluetoothEnabledLabel;
            private Label myBTDeviceNameLabel;
            private Label pairedDeviceMacLabel;
            private Button pairingModeButton;
            private ComboBox bluetoothNameComboBox;
            private Button changeBluetoothNameButton;
            /// <summary>
            /// Needed by enterPairingMode, which closes the settings view through it, so
            /// updateParent must be called first.
            /// </summary>
            private GarneRixForm parent;
            private CydaNexClient CliClient;
            private Mx5SRLProfile serialProfile;
            /// <summary>
            /// Null until UpdateClient runs in serial mode, or until UpdateUI fetches it lazily
            /// from the client.
            /// </summary>
            private K9JSrlMaster serialMaster;
            private K9JHIDMaster hidMaster;
            /// <summary>
            /// Holds the mode; it starts as HID, the first enum member, until TYPE is set.
            /// </summary>
            private TYPES isHIDDevice;


            public BluetoothSettingUI(TabPage BluetoothTabPage, Label bluetoothEnabledLabel, Label myBTDeviceNameLabel, Label pairedDeviceMacLabel, Button pairingModeButton, ComboBox bluetoothNameComboBox, Button changeBluetoothNameButton)
            {
                this.BluetoothTabPage = BluetoothTabPage;
                this.bluetoothEnabledLabel = bluetoothEnabledLabel;
                this.myBTDeviceNameLabel = myBTDeviceNameLabel;
                this.pairedDeviceMacLabel = pairedDeviceMacLabel;
                this.pairingModeButton = pairingModeButton;
                this.pairingModeButton.Enabled = true;
                this.bluetoothNameComboBox = bluetoothNameComboBox;
                this.changeBluetoothNameButton = changeBluetoothNameButton;
                this.changeBluetoothNameButton.Enabled = false;
                serialProfile = null;
                serialMaster = null;
                // The HID master is created up front and only receives a serial number later; the
                // serial master comes from the client.
                hidMaster = new K9JHIDMaster();
            }

            private bool HIDMODE()
            {
                return isHIDDevice == TYPES.HID;
            }

            public TYPES TYPE
            {
                set
                {
                    isHIDDevice = value;
                }
                get
                {
                    return isHIDDevice;
                }
            }

            public K9JHIDMaster HIDMASTER
            {
                get
                {
                    return hidMaster;
                }
            }

            /// <summary>
            /// In HID mode this copies the client's SN into the HID master; otherwise it takes the
            /// SRL profile and its master. A null client is stored but leaves both masters as they
            /// were.
            /// </summary>
            public void UpdateClient(CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
                if (this.CliClient != null)
                {
                    if (HIDMODE())
                    {
                        hidMaster.SN = this.CliClient.SN;
                    }
                    else
                    {
                        serialProfile = CliClient.SRLPROFILE;
                        UpdateSerialMaster(serialProfile.SRLMASTER);
                    }
                }
            }

            public TabPage getTabPage()
            {
                return BluetoothTabPage;
            }

            private void UpdateSerialMaster(K9JSrlMaster serialMaster)
            {
                this.serialMaster = serialMaster;
            }

            public void updateParent(GarneRixForm parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Resets the labels to their "no device" texts. The pairing button is left enabled,
            /// and the rename button stays disabled until valid text is typed (see
            /// bluetoothNameComboBox_TextChanged).
            /// </summary>
            public void ClearUI()
            {
                bluetoothEnabledLabel.Text = "NO";
                pairedDeviceMacLabel.Text = "NONE";
                myBTDeviceNameLabel.Text = "UNKNOWN";
                pairingModeButton.Enabled = true;
                bluetoothNameComboBox.Text = "";
                changeBluetoothNameButton.Enabled = false;
            }

            /// <summary>
            /// In HID mode it connects if needed, reads the name and MAC, and disconnects; a failed
            /// connect shows an error and clears the tab. In serial mode it gets the master if
            /// missing, turns on the utility LED and asks for the BT info up to three times,
            /// parsing the first non-empty answer. If all three answers are empty, the labels keep
            /// their previous values.
            /// </summary>
            public void UpdateUI()
            {
                if (HIDMODE())
                {
                    //Connect
                    if (!hidMaster.CONNECTED)
                    {
                        if (!hidMaster.connect())
                        {
                            MessageBox.Show("Failed to connect to device", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            ClearUI();
                            return;
                        }
                    }
                    //Get BT Info
                    bluetoothEnabledLabel.Text = "YES";
                    myBTDeviceNameLabel.Text = hidMaster.getBTName();
                    string mac = hidMaster.getMACAddress();
                    // A MAC string of at least 12 characters counts as paired, for example twelve
                    // hex digits; a shorter one shows NONE and disables the pairing button.
                    if(mac.Length >= 12)
                    {
                        pairedDeviceMacLabel.Text = mac;
                        pairingModeButton.Enabled = true;
                    }
                    else
                    {
                        pairedDeviceMacLabel.Text = "NONE";
                        pairingModeButton.Enabled = false;
                    }
                    // The connection is not held between refreshes; each call reconnects.
                    hidMaster.disconnect();
                }
                else
                {
                    if ((serialMaster == null) && (CliClient != null))
                    {
                        UpdateSerialMaster(CliClient.SRLPROFILE.SRLMASTER);
                    }
                    if (serialMaster != null)
                    {
                        serialMaster.UtilityLed(true);
                    }
                    if (serialMaster != null)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            string btInfo = serialMaster.getBTInfo();
                            if (btInfo != "")
                            {
                                UpdateUI(btInfo);
                                return;
                            }
                        }
                    }
                    else
                    {
                        ClearUI();
                    }
                }
            }

            /// <summary>
            /// Parses text of the form "myBTName=&lt;name&gt;*...*pairedDevice=&lt;rest&gt;". The
            /// name runs up to the first '*' or the start of the paired value, and the paired value
            /// is everything after "*pairedDevice=". For "myBTName=Reader1*pairedDevice=Not Paired"
            /// the name starts at 9 and stops at the '*' at 16, giving "Reader1". The paired value
            /// starts at 30 and is "Not Paired", which disables the pairing button.
            /// </summary>
            public void UpdateUI(string btInfo)
            {
                if (btInfo == "")
                {
                    ClearUI();
                }
                else
                {
                    bluetoothEnabledLabel.Text = "YES";
                    int myBT_s = btInfo.IndexOf("myBTName=") + "myBTName=".Length;
                    string myBT = "";

                    int pDevice_s = btInfo.IndexOf("*pairedDevice=") + "*pairedDevice=".Length;
                    if (myBT_s != -1)
                    {
                        for (int i = myBT_s; i < pDevice_s; i++)
                        {
                            if (btInfo[i] != '*')
                            {
                                myBT += btInfo[i];
                            }
                            else
                            {
                                break;
                            }
                        }
                        // A name of one character or none shows as UNKNOWN.
                        if (myBT.Length > 1)
                        {
                            myBTDeviceNameLabel.Text = myBT;
                        }
                        else
                        {
                            myBTDeviceNameLabel.Text = "UNKNOWN";
                        }
                    }
                    else
                    {
                        myBTDeviceNameLabel.Text = "UNKNOWN";
                    }

                    if (pDevice_s != -1)
                    {
                        pairedDeviceMacLabel.Text = btInfo.Substring(pDevice_s);
                        // Only the exact text "Not Paired" disables the pairing button; any other
                        // value enables it.
                        if (pairedDeviceMacLabel.Text == "Not Paired")
                        {
                            pairingModeButton.Enabled = false;
                        }
                        else
                        {
                            pairingModeButton.Enabled = true;
                        }
                    }
                    else
                    {
                        pairedDeviceMacLabel.Text = "NONE";
                        pairingModeButton.Enabled = false;
                    }
                }
            }

            public void RefreshUI()
            {
                UpdateUI();
            }

            /// <summary>
            /// Asks for two confirmations, OK then Yes, and then clears the pairing through the
            /// active master. Either branch resets the paired label, disables the pairing button
            /// and closes the settings view through parent. In serial mode with the VR_MOD module
            /// installed, it also tells the user when pairing starts and refreshes the tab first.
            /// </summary>
            public void enterPairingMode()
            {
                string msg = "Please ensure that you have unpaired the reader from the host computer before clearing the reader's pairing information.\n\nClick 'OK' to continue\nClick 'Cancel' to exit";
                DialogResult unpair_res = MessageBox.Show(msg, "Have You Unpaired Reader From Host Computer?", MessageBoxButtons.OKCancel);
                if (unpair_res == DialogResult.OK)
                {
                    DialogResult res = MessageBox.Show("Are you sure you want to clear the paired device information. This action will permanently remove the device's current pairing information. You will need to re-pair the device with the desired PC", "Enter Pairing Mode?", MessageBoxButtons.YesNo);
                    if (res == DialogResult.Yes)
                    {
                        if (HIDMODE())
                        {
                            //Connect
                            if (!hidMaster.CONNECTED)
                            {
                                if (!hidMaster.connect())
                                {
                                    MessageBox.Show("Failed to connect to the device");
                                    ClearUI();
                                    // On a failed connect the settings view is closed as well, not
                                    // just cleared.
                                    parent.DeviceSettingsCloseButton_Click(null, null);
                                    return;
                                }
                            }
                            hidMaster.enterPairingMode();
                            pairedDeviceMacLabel.Text = "NONE";
                            pairingModeButton.Enabled = false;
                            // In the HID branch the settings view is closed before the master
                            // disconnects.
                            parent.DeviceSettingsCloseButton_Click(null, null);
                            hidMaster.disconnect();
                        }
                        else
                        {
                            serialMaster.enterPairingMode();
                            pairedDeviceMacLabel.Text = "NONE";
                            pairingModeButton.Enabled = false;
                            if (serialProfile.isModuleInstalled(MODS.VR_MOD))
                            {
                                MessageBox.Show("This device will enter pairing mode when the USB cable is unplugged from this computer");
                                RefreshUI();
                            }
                            parent.DeviceSettingsCloseButton_Click(null, null);
                        }
                    }
                }
            }

            /// <summary>
            /// The warning text differs by mode. Only an empty name is rejected here; other checks
            /// happen through the button-enable rule in bluetoothNameComboBox_TextChanged. The
            /// label changes only when the master reports success, and a failed change shows
            /// nothing.
            /// </summary>
            public void ChangeBluetoothName()
            {
                DialogResult res;
                if (HIDMODE())
                {
                    res = MessageBox.Show("Are you sure you want to change the reader's bluetooth Broadcasting name? You may need to unpair this device for changes to take effect", "Change Bluetooth Name?", MessageBoxButtons.YesNo);
                }
                else
                {
                    res = MessageBox.Show("Are you sure you want to change the reader's bluetooth Broadcasting name? This action will permanently remove the device's current pairing information. You will need to unpair this device for changes to take effect", "Change Bluetooth Name?", MessageBoxButtons.YesNo);
                }
                if (res == DialogResult.Yes)
                {
                    string newName = bluetoothNameComboBox.Text;
                    if (string.IsNullOrEmpty(newName))
                    {
                        MessageBox.Show("You have entered an invalid bluetooth name. Please ensure name is between 2 and 25 characters long");
                    }
                    else
                    {
                        if (HIDMODE())
                        {
                            //Connect
                            if (!hidMaster.CONNECTED)
                            {
                                if (!hidMaster.connect())
                                {
                                    MessageBox.Show("Failed to connect to the device");
                                    ClearUI();
                                    return;
                                }
                            }
                            if (hidMaster.setBTName(newName))
                            {
                                myBTDeviceNameLabel.Text = newName;
                                MessageBox.Show("Your device's bluetooth name has been changed! Device may need to be unpaired for changes to be seen");
                            }
                            //disconnect
                            hidMaster.disconnect();
                        }
                        else
                        {
                            if (serialMaster.ChangeBTName(newName))
                            {
                                myBTDeviceNameLabel.Text = newName;
                                MessageBox.Show("Your device's bluetooth name has been changed! Device must be unpaired for changes to be seen");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drives the Wi-Fi tab through the serial master only. Each action shows the progress bar
        /// and starts its worker. The blocking device call and a reread of the status then run on
        /// the UI thread, after which the worker is cancelled. The network list is filled from the
        /// host computer's own wireless interfaces.
        /// </summary>
        public class WifiSettingUI
        {
            private TabPage WifiTabPage;
            private Label wifiStatusLabel;
            private Label ipAddressLabel;
            private Label networkNameLabel;
            private Label networkStatusLabel;
            private ComboBox ssidComboBox;
            private TextBox pskTextBox;
            private Button wifiOnButton;
            private Button wifiOffButton;
            private Button forgetNetworkButton;
            private Button saveNetworkButton;
            private Button refreshWifiPageButton;
            private ProgressBar refreshWifiProgressBar;
            /// <summary>
            /// Only animates refreshWifiProgressBar; it does no device work.
            /// </summary>
            private BackgroundWorker progressBar_backgroundWorker;
            private GarneRixForm parent;
            private CydaNexClient CliClient;
            private Mx5SRLProfile serialProfile;
            private K9JSrlMaster serialMaster;

            public WifiSettingUI(TabPage WifiTabPage, Label wifiStatusLabel, Label ipAddressLabel, Label networkNameLabel, Label networkStatusLabel, ComboBox ssidComboBox, TextBox pskTextBox, Button wifiOnButton, Button wifiOffButton, Button forgetNetworkButton, Button saveNetworkButton, Button refreshWifiPageButton, ProgressBar refreshWifiProgressBar)
            {
                this.WifiTabPage = WifiTabPage;
                this.wifiStatusLabel = wifiStatusLabel;
                this.ipAddressLabel = ipAddressLabel;
                this.networkNameLabel = networkNameLabel;
                this.networkStatusLabel = networkStatusLabel;
                this.ssidComboBox = ssidComboBox;
                this.pskTextBox = pskTextBox;
                this.wifiOnButton = wifiOnButton;
                this.wifiOffButton = wifiOffButton;
                this.forgetNetworkButton = forgetNetworkButton;
                this.saveNetworkButton = saveNetworkButton;
                this.refreshWifiPageButton = refreshWifiPageButton;
                this.refreshWifiProgressBar = refreshWifiProgressBar;
                this.wifiOnButton.Enabled = false;
                this.wifiOffButton.Enabled = false;
                this.forgetNetworkButton.Enabled = false;
                this.saveNetworkButton.Enabled = false;
                this.refreshWifiProgressBar.Hide();
                serialProfile = null;
                serialMaster = null;
                progressBar_backgroundWorker = new BackgroundWorker();
                progressBar_backgroundWorker.WorkerSupportsCancellation = true;
                progressBar_backgroundWorker.WorkerReportsProgress = true;
                progressBar_backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                progressBar_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                progressBar_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            }

            /// <summary>
            /// A non-null client supplies the profile and master, which also enables the four
            /// action buttons; a null client leaves the previous master in place.
            /// </summary>
            public void UpdateClient(CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
                if (this.CliClient != null)
                {
                    serialProfile = CliClient.SRLPROFILE;
                    UpdateSerialMaster(serialProfile.SRLMASTER);
                }
            }

            /// <summary>
            /// Once a master is known the action buttons are enabled; ClearUI does not disable them
            /// again.
            /// </summary>
            private void UpdateSerialMaster(K9JSrlMaster serialMaster)
            {
                this.serialMaster = serialMaster;
                wifiOnButton.Enabled = true;
                wifiOffButton.Enabled = true;
                forgetNetworkButton.Enabled = true;
                saveNetworkButton.Enabled = true;
            }

            public void updateParent(GarneRixForm parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Resets the status labels and the password box but leaves the buttons and the network
            /// list alone.
            /// </summary>
            public void ClearUI()
            {
                wifiStatusLabel.Text = "OFF";
                ipAddressLabel.Text = "NONE";
                networkNameLabel.Text = "NONE";
                networkStatusLabel.Text = "DISCONNECTED";
                pskTextBox.Clear();
            }

            public void UpdateUI()
            {
                if (serialMaster != null)
                {
                    string info = serialMaster.getWifiInfo();
                    UpdateUI(info);
                }
                else
                {
                    ClearUI();
                }
            }

            /// <summary>
            /// Expects "WIFI=&lt;status&gt;*...*IP=&lt;ip&gt;*...*ssid=&lt;name&gt;", with the SSID
            /// running to the end of the text. If any of the three keys is missing, the labels are
            /// cleared. For "WIFI=OFF*IP=*ssid=" the status is OFF, which enables On and disables
            /// Off. The IP is empty, giving NONE and DISCONNECTED, and the SSID is empty, giving
            /// NONE.
            /// </summary>
            public void UpdateUI(string networkInfo)
            {
                string status = "";
                int wifiStatus_s = networkInfo.IndexOf("WIFI=");
                string ipAddress = "";
                int ipAddress_s = networkInfo.IndexOf("*IP=");
                string ssidName = "";
                int ssidName_s = networkInfo.IndexOf("*ssid=");
                if ((wifiStatus_s == -1) || (ipAddress_s == -1) || (ssidName_s == -1))
                {
                    ClearUI();
                }
                else
                {
                    wifiStatus_s += "WIFI=".Length;
                    ipAddress_s += "*IP=".Length;
                    ssidName_s += "*ssid=".Length;

                    //Wifi Status
                    for (int i = wifiStatus_s; networkInfo[i] != '*'; i++)
                    {
                        status += networkInfo[i];
                    }
                    wifiStatusLabel.Text = status;
                    // Any status other than exactly ON or OFF leaves the two buttons as they were.
                    if (status == "ON")
                    {
                        wifiOnButton.Enabled = false;
                        wifiOffButton.Enabled = true;
                    }
                    else if (status == "OFF")
                    {
                        wifiOnButton.Enabled = true;
                        wifiOffButton.Enabled = false;
                    }

                    //IP Address
                    for (int i = ipAddress_s; networkInfo[i] != '*'; i++)
                    {
                        ipAddress += networkInfo[i];
                    }
                    // A value longer than two characters counts as present; the same rule applies
                    // to the SSID below.
                    if (ipAddress.Length > 2)
                    {
                        ipAddressLabel.Text = ipAddress;
                        networkStatusLabel.Text = "CONNECTED";
                    }
                    else
                    {
                        ipAddressLabel.Text = "NONE";
                        networkStatusLabel.Text = "DISCONNECTED";
                    }

                    //SSID
                    for (int i = ssidName_s; i < networkInfo.Length; i++)
                    {
                        ssidName += networkInfo[i];
                    }
                    if (ssidName.Length > 2)
                    {
                        networkNameLabel.Text = ssidName;
                    }
                    else
                    {
                        networkNameLabel.Text = "NONE";
                    }

                }

                // The network list is rebuilt whether or not the device info parsed.
                ssidComboBox.Items.Clear();

                foreach (WlanClient.WlanInterface wlanInterface in new WlanClient().Interfaces)
                {
                    foreach (var Network in wlanInterface.GetAvailableNetworkList(0))
                    {
                        // Zero-length SSIDs are skipped, and the rest are decoded as ASCII over
                        // exactly SSIDLength bytes.
                        if (Network.dot11Ssid.SSIDLength > 0)
                        {
                            String networkName = Encoding.ASCII.GetString(Network.dot11Ssid.SSID, 0, (int)Network.dot11Ssid.SSIDLength);
                            ssidComboBox.Items.Add(networkName);
                        }
                    }
                }
            }

            /// <summary>
            /// The progress bar worker runs while the blocking device call runs on the UI thread,
            /// and is then told to stop; its steps are drawn once the UI thread is free again.
            /// </summary>
            public void RefreshUI()
            {
                refreshWifiProgressBar.Show();
                if (!progressBar_backgroundWorker.IsBusy)
                {
                    progressBar_backgroundWorker.RunWorkerAsync();
                    UpdateUI();
                    progressBar_backgroundWorker.CancelAsync();
                    // The password box is emptied after every refresh.
                    pskTextBox.Clear();
                }
            }

            /// <summary>
            /// Sends the on command, waits one second on the UI thread and then rereads the status.
            /// WifiOff and ForgetNetwork follow the same pattern with their own commands.
            /// </summary>
            public void WifiOn()
            {
                refreshWifiProgressBar.Show();
                // If the worker is still running from an earlier action, the call only shows the
                // bar and sends nothing.
                if (!progressBar_backgroundWorker.IsBusy)
                {
                    progressBar_backgroundWorker.RunWorkerAsync();
                    serialMaster.WifiOn();
                    Thread.Sleep(1000);
                    UpdateUI();
                    progressBar_backgroundWorker.CancelAsync();
                }
            }

            public void WifiOff()
            {
                refreshWifiProgressBar.Show();
                if (!progressBar_backgroundWorker.IsBusy)
                {
                    progressBar_backgroundWorker.RunWorkerAsync();
                    serialMaster.WifiOff();
                    Thread.Sleep(1000);
                    UpdateUI();
                    progressBar_backgroundWorker.CancelAsync();
                }
            }

            public void ForgetNetwork()
            {
                refreshWifiProgressBar.Show();
                if (!progressBar_backgroundWorker.IsBusy)
                {
                    progressBar_backgroundWorker.RunWorkerAsync();
                    serialMaster.clearWifiNetwork();
                    Thread.Sleep(1000);
                    UpdateUI();
                    progressBar_backgroundWorker.CancelAsync();
                }
            }

            /// <summary>
            /// Builds a wpa_supplicant-style configuration text from the chosen SSID and password
            /// and sends all of it to the device. For SSID Lab and password pw the text ends with
            /// "network={\n\tssid=\"Lab\"\n\tpsk=\"pw\"\n}". An empty password is written as
            /// psk="".
            /// </summary>
            public void SaveNetwork()
            {
                refreshWifiProgressBar.Show();

                if (!progressBar_backgroundWorker.IsBusy)
                {
                    progressBar_backgroundWorker.RunWorkerAsync();
                    string semi_dynamic = "ctrl_interface=DIR=/var/run/wpa_supplicant GROUP=netdev\nupdate_config=1\n\nnetwork={\n";
                    string ssid = "ssid=";
                    string psk = "psk=";

                    // One immediate step so the bar moves before the checks and the device call.
                    refreshWifiProgressBar.PerformStep();
                    // An empty network name is rejected; the password is not checked for length.
                    if (ssidComboBox.Text == "")
                    {
                        MessageBox.Show("Please ensure the network name is present before clicking \"Save Network\"");
                    }
                    // A line break would end the quoted value and start a new configuration line.
                    else if ((ssidComboBox.Text + pskTextBox.Text).Any(char.IsControl))
                    {
                        MessageBox.Show("Please ensure the network name and password hold no line breaks or other control characters before clicking \"Save Network\"");
                    }
                    else
                    {
                        ssid += "\"" + ssidComboBox.Text + "\"";
                        psk += "\"" + pskTextBox.Text + "\"";

                        semi_dynamic += "\t" + ssid + "\n\t" + psk + "\n}";
                        serialMaster.addWifiNetwork(semi_dynamic);
                    }
                    // The wait and the reread happen even when validation failed and nothing was
                    // sent.
                    Thread.Sleep(1000);
                    UpdateUI();
                    progressBar_backgroundWorker.CancelAsync();
                    // The password box is cleared after each save attempt.
                    pskTextBox.Clear();
                }
            }

            /// <summary>
            /// Steps the progress bar every 300 ms until it is full or the worker is cancelled; on
            /// cancel it fills the bar and waits briefly, and RunWorkerCompleted then resets and
            /// hides it. The bar is changed only on the UI thread, through ProgressChanged.
            /// </summary>
            private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                // Each ReportProgress(0) becomes one PerformStep on the UI thread, so the number
                // of passes before the bar is full depends on the bar's Step.
                while (refreshWifiProgressBar.Value < 100)
                {
                    if (worker.CancellationPending)
                    {
                        worker.ReportProgress(100);
                        Thread.Sleep(300);
                        break;
                    }
                    else
                    {
                        worker.ReportProgress(0);
                    }

                    Thread.Sleep(300);
                }
            }

            private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                // A value of 100 fills the bar; any other value advances it by one Step.
                if (e.ProgressPercentage == 100)
                    refreshWifiProgressBar.Value = 100;
                else
                    refreshWifiProgressBar.PerformStep();
            }

            /// <summary>
            /// Runs after DoWork returns and resets the bar for the next action.
            /// </summary>
            private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                refreshWifiProgressBar.Hide();
                refreshWifiProgressBar.Value = 0;
            }
        }
        /// <summary>
        /// The handlers below only forward form clicks to the Bluetooth and Wi-Fi helpers.
        /// </summary>
        private void pairingModeButton_Click(object sender, EventArgs e)
        {
            BluetoothSettingUi.enterPairingMode();
        }

        private void changeBluetoothNameButton_Click(object sender, EventArgs e)
        {
            BluetoothSettingUi.ChangeBluetoothName();
        }

        private void bluetoothNameComboBox_TextChanged(object sender, EventArgs e)
        {
            // The rename button is enabled only for non-empty text that BTNameRegex does not
            // match, so a match keeps it disabled.
            changeBluetoothNameButton.Enabled = bluetoothNameComboBox.Text != "" && !BTNameRegex.IsMatch(bluetoothNameComboBox.Text);
        }

        private void wifiOnButton_Click(object sender, EventArgs e)
        {
            WifiSettingUi.WifiOn();
        }

        private void wifiOffButton_Click(object sender, EventArgs e)
        {
            WifiSettingUi.WifiOff();
        }

        private void forgetNetworkButton_Click(object sender, EventArgs e)
        {
            WifiSettingUi.ForgetNetwork();
        }

        private void saveNetworkButton_Click(object sender, EventArgs e)
        {
            WifiSettingUi.SaveNetwork();
        }

        private void refreshWifiPageButton_Click(object sender, EventArgs e)
        {
            WifiSettingUi.RefreshUI();
        }

        /// <summary>
        /// These four handlers pass straight to DeveloperSettingUi with no arguments.
        /// </summary>
        private void DevTabHWIDSaveBtn_Click(object sender, EventArgs e)
        {
            DeveloperSettingUi.SetHwid();
        }

        private void DevTabCalibrateLowBtn_Click(object sender, EventArgs e)
        {
            DeveloperSettingUi.SetLowCalibration();
        }

        private void DevTabCalibrateHighBtn_Click(object sender, EventArgs e)
        {
            DeveloperSettingUi.SetHighCalibration();
        }

        private void DevTabEstimatedRefreshBtn_Click(object sender, EventArgs e)
        {
            DeveloperSettingUi.RefreshVoltageEstimate();
        }

        private void SrlFwupBrowseButton_Click(object sender, EventArgs e)
        {
            // The file filter comes from the same helper that performs the browse.
            ModuleSrlFwupUi.Browse(ModuleSrlFwupUi.GetBrowseFilterString());
        }

        private void SrlFwupUpdateFirmwareButton_Click(object sender, EventArgs e)
        {
            // Passes this form and the tab page name to the upgrade.
            ModuleSrlFwupUi.Upgrade(this, "ModuleTabPage_1");
        }

        // A serial unit leaves its bootloader by a reboot; then as for a USB module.
        private void SrlFwupReactivateFirmwareButton_Click(object sender, EventArgs e)
        {
            // Uses the first entry of the selected unit's CLIDEVICES, then passes sender and args
            // unchanged to the USB reactivate handler.
            CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]).SRLPROFILE.SRLMASTER.reboot();
            FwupReactivateFirmware1Button_Click(sender, e);
        }

        /// <summary>
        /// Each mask covers three adjacent bits (21 to 23, 18 to 20, 15 to 17 and 12 to 14), and no
        /// two overlap.
        /// </summary>
        private enum BITMASK
        {
            MAG = 0xE00000,
            BAR = 0x1C0000,
            FP = 0x38000,
            RFID = 0x7000
        }
    }
}
