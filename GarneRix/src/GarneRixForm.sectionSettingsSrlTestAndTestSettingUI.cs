/*
 * Reads live data from up to two device channels on a test tab and shows each burst as a hex dump,
 * in two variants: SrlTestSettingUI configures channel 1 from installed modules, and TestSettingUI
 * configures up to two channels from function and connection settings. UpdateUI clears the page
 * and fills each channel's TestThreadData with a port, a report size and, in TestSettingUI, a port
 * type and interface. startReading starts one BackgroundWorker per configured channel, and DoWork
 * sends it to a serial or USB read loop that appends incoming bytes to that channel's hidReport
 * and reports progress. Each progress report restarts a 250 ms one-shot watchdog timer, and when
 * it elapses ReqRespTimeout dumps the collected bytes to the channel's list box and clears them.
 * stopReading only requests cancellation, and RunWorkerCompleted then disposes the timer and
 * resets the channel's state.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using CydaNex.CydaNexService;

using System.ComponentModel;
using System.Drawing;
using System.Timers;

using DraveDor;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Protocol;
using DraveDor.GlobalSerialPorts;

using Mx5Cpp;
using Mx5Manager.Mx5Settings;




namespace GarneRix {

    public partial class GarneRixForm : Form {

        public partial class SrlTestSettingUI {

            /// <summary>
            /// Points the given thread data at VRS1 with the 512-byte report length. Because VRS1
            /// is positive, startReading will launch the worker and DoWork will route it to
            /// readVrsDevice.
            /// </summary>
            private void setMI(SrlChannel channel, ref TestThreadData t) {
                t.port = VRS1;
                t.reportSize = LONG_HID_REPORT_LENGTH;
            }

            /// <summary>
            /// Rebuilds channel 1 from the installed modules. Each installed module appends its
            /// name to the device list, and the first one also configures channel 1 through
            /// AddDevice.
            /// </summary>
            public void UpdateUI() {

                // ClearUI empties test_c1Label, which is what lets the first AddDevice call below
                // claim channel 1. It also requests cancellation of any running worker before the
                // channel is reconfigured.
                ClearUI();
                if (serialProfile == null) {
                    return;
                }

                // One channel object built from the profile's CHANNEL_PID is shared by every
                // module. Only the first module added writes its text into test_KBMessage.
                SrlChannel channel = new SrlChannel(serialProfile.CHANNEL_PID);
                if (serialProfile.isModuleInstalled(MODS.BARCODE)) {
                    AddDevice("Barcode", channel);
                }
                if (serialProfile.isModuleInstalled(MODS.MSR)) {
                    AddDevice("MSR", channel);
                }
                if (serialProfile.isModuleInstalled(MODS.RFIDHF)) {
                    AddDevice("RFID-HF", channel);
                }
                if (serialProfile.isModuleInstalled(MODS.RFIDLF)) {
                    AddDevice("RFID-LF", channel);
                }
                // RunWorkerCompleted sets the port to -1, so a channel whose worker has finished
                // shows no data control until AddDevice configures it again. A KB port uses the
                // text box and gives it focus so typed input lands there; other ports use the list
                // box.
                if (c1_thread.port != -1) {
                    if (c1_thread.port == KB) {
                        test_KBData.Show();
                        test_KBData.Focus();
                    } else {
                        test_c1Data.Show();
                    }
                }

                if (c2_thread.port != -1) {
                    test_c2Data.Show();
                }
            }

            /// <summary>
            /// The first call after ClearUI, when the label is still empty, names channel 1 "VRS1",
            /// shows the channel text and sets the thread data. Every call appends the device name,
            /// so Barcode and MSR give the list "Barcode\rMSR\r".
            /// </summary>
            private void AddDevice(string device, SrlChannel channel) {

                if (string.Compare(test_c1Label.Text, "") == 0) {
                    test_c1Label.Text = "VRS1";
                    test_KBMessage.Text = channel.ToString();
                    test_KBMessage.Show();
                    setMI(channel, ref c1_thread);
                }

                test_c1Devices.Text = test_c1Devices.Text + device + "\r";
            }

            /// <summary>
            /// Enters test mode first, then starts each idle worker whose channel port is positive.
            /// A port of -1, which is set after completion, or 0 starts nothing. The 200 ms sleep
            /// blocks the calling thread.
            /// </summary>
            public void startReading() {
                serialMaster.EnterTestMode();
                if (c1_thread.port == KB) {
                    test_KBData.Focus();
                    test_KBData.SelectionStart = test_KBData.Text.Length;
                }

                // The IsBusy check matters because BackgroundWorker.RunWorkerAsync throws
                // InvalidOperationException when the worker is already running.
                if (test_c1_backgroundWorker != null && !test_c1_backgroundWorker.IsBusy && c1_thread.port > 0) {
                    test_c1_backgroundWorker.RunWorkerAsync();
                }
                if (test_c2_backgroundWorker != null && !test_c2_backgroundWorker.IsBusy && c2_thread.port > 0) {
                    test_c2_backgroundWorker.RunWorkerAsync();
                }

                System.Threading.Thread.Sleep(200);
            }

            /// <summary>
            /// Leaves test mode and requests cancellation. CancelAsync only sets
            /// CancellationPending, which the read loops poll; the channel state is reset later in
            /// RunWorkerCompleted.
            /// </summary>
            public void stopReading() {
                serialMaster.ExitTestMode();
                if (test_c1_backgroundWorker != null && test_c1_backgroundWorker.IsBusy &&
                    test_c1_backgroundWorker.WorkerSupportsCancellation) {
                    test_c1_backgroundWorker.CancelAsync();
                }
                if (test_c2_backgroundWorker != null && test_c2_backgroundWorker.IsBusy &&
                    test_c2_backgroundWorker.WorkerSupportsCancellation) {
                    test_c2_backgroundWorker.CancelAsync();
                }
                System.Threading.Thread.Sleep(200);
            }

            /// <summary>
            /// Runs on the worker thread. The thread data is chosen by comparing sender with each
            /// worker's reference, so both workers can share this one handler.
            /// </summary>
            public void backgroundWorker_DoWork(object sender, DoWorkEventArgs e) {

                if (sender == null || e == null) { return; }
                if (sender == test_c1_backgroundWorker) {

                    switch (c1_thread.port) {
                        // A KB channel does no reading here, so the worker completes at once and
                        // RunWorkerCompleted resets channel 1.
                        case KB: break;

                        case VRS1:
                        case TestSettingUI.VRS2:
                            readVrsDevice(ref sender, ref e, ref c1_thread);
                            break;

                        case TestSettingUI.HIDA:
                        case TestSettingUI.HID1:
                        case TestSettingUI.HID2:
                        case TestSettingUI.HID3:
                            readHidDevice(ref sender, ref e, ref c1_thread);
                            break;

                        default:
                            MessageBox.Show("Error: Testing not available for port on Channel 1");
                            break;
                    }
                } else {
                    if (sender == test_c2_backgroundWorker) {

                        // Channel 2 has no KB case, so a KB port there falls through to the error
                        // message.
                        switch (c2_thread.port) {
                            case VRS1:
                            case TestSettingUI.VRS2:
                                readVrsDevice(ref sender, ref e, ref c2_thread);
                                break;

                            case TestSettingUI.HIDA:
                            case TestSettingUI.HID1:
                            case TestSettingUI.HID2:
                            case TestSettingUI.HID3:
                                readHidDevice(ref sender, ref e, ref c2_thread);
                                break;
                            default:
                                MessageBox.Show("Error: Testing not available for the port on Channel 2");
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// Takes the text between the first "(" and ")" of the first COM port name as the port
            /// name. For "Device (COM12)", "(" is at 7, so start is 8 and end is 13, and
            /// Substring(8, 5) gives "COM12". A name that is empty or lacks "COM" makes the method
            /// return before opening anything.
            /// </summary>
            private void readVrsDevice(ref object sender, ref DoWorkEventArgs e, ref TestThreadData  t) {

                t.isRunning = true;
                string comPortName = CliClient.GetComPortName(0);
                if (comPortName == string.Empty || !comPortName.Contains("COM")) { return; }
                int start = comPortName.IndexOf("(") + 1;
                int end = comPortName.IndexOf(")");
                string PortName = comPortName.Substring(start, end - start);

                // This method runs on the worker thread, so label updates go through BeginInvoke.
                // The call appends, for example, "(COM12)" to the channel label.
                if (sender == test_c1_backgroundWorker)
                    test_c1Label.BeginInvoke((MethodInvoker)delegate { test_c1Label.Text = test_c1Label.Text + "(" + PortName + ")"; });
                else
                    test_c2Label.BeginInvoke((MethodInvoker)delegate { test_c2Label.Text = test_c2Label.Text + "(" + PortName + ")"; });
                try {
                    // Both buffers are reallocated for every read below, so these initial sizes do
                    // not limit what a read can return.
                    byte[] rxBuffer = new byte[t.reportSize];
                    byte[] tmp = new byte[2000];


                    // A null port is treated as one held by another application. The run is
                    // cancelled, a message is shown, and after OK the form switches to the module
                    // settings tab.
                    t.comPort = GlobalSerialPort.GetSerialPort(PortName);
                    if (t.comPort == null) {
                        e.Cancel = true;
                        t.isRunning = false;
                        DialogResult Result = MessageBox.Show("Error: Unable to open \"" + PortName + "\" as it is being used by another application! Please close the application using this COM Port and try again");
                        if (Result == DialogResult.OK) {
                            parent.BeginInvoke((MethodInvoker)delegate { parent.DeviceTabControl.SelectedTab = ModuleSettingsTab; });
                        }

                        return;
                    }

                    
                    // Turns the channel's auto-read indicator orange with the text "ON" once the
                    // port is available.
                    if (sender == test_c1_backgroundWorker) {
                        test_c1AutoReadLabel.BeginInvoke((MethodInvoker)delegate {
                            test_c1AutoReadLabel.BackColor = Color.Orange;
                            test_c1AutoReadLabel.Text = "ON";
                        });
                    } else {
                        test_c2AutoReadLabel.BeginInvoke((MethodInvoker)delegate {
                            test_c2AutoReadLabel.BackColor = Color.Orange;
                            test_c2AutoReadLabel.Text = "ON";
                        });
                    }

                    // The worker reference is needed to poll CancellationPending and to call
                    // ReportProgress.
                    BackgroundWorker worker = sender as BackgroundWorker;

                    // Each outer pass polls the port six times (i = 0 to 5), checks for
                    // cancellation after every poll, and checks once more after the batch.
                    while (t.port > 0) {

                        for (int i = 0; i <= 5; i++) {                                                                        
                            // BytesToRead is a snapshot taken at this moment; bytes that arrive
                            // later are picked up by the next poll.
                            int Size = t.comPort.BytesToRead;
                            // The buffer is sized to exactly what is waiting. When nothing is
                            // waiting, Read is not called (Mono's Read waits for data even for
                            // zero bytes) and Data stays 0.
                            tmp = new byte[Size];   // to record trailing data for processing.
                            int Data = Size > 0 ? t.comPort.Read(tmp, 0, Size) : 0;


                            // Only the Data bytes that Read returned are copied, because Read may
                            // return fewer than Size.
                            if (Data > 0) {
                                rxBuffer = new byte[Data];
                                Array.Copy(tmp, 0, rxBuffer, 0, Data);
                                byte[] newHidReport;
                                // The lock is needed because ReqRespTimeout reads and nulls
                                // hidReport on the UI thread. New bytes go after the old ones: a
                                // 10-byte report plus a 6-byte chunk becomes one 16-byte array.
                                lock (reportLock) {
                                    if (t.hidReport == null)
                                        newHidReport = rxBuffer;
                                    else {
                                        newHidReport = new byte[t.hidReport.Length + rxBuffer.Length];
                                        t.hidReport.CopyTo(newHidReport, 0);
                                        rxBuffer.CopyTo(newHidReport, t.hidReport.Length);
                                    }
                                    t.hidReport = newHidReport;
                                }

                                // The byte count is passed as the progress value; it is not a
                                // percentage. backgroundWorker_ProgressChanged compares it with
                                // reportSize to decide whether to restart the watchdog.
                                worker.ReportProgress(Data);
                            }

                            // On cancellation both buffers are discarded, the port reference is
                            // dropped and the channel is marked stopped before returning. The
                            // finally block still runs after this return.
                            if (worker.CancellationPending) {                                
                                e.Cancel = true;
                                t.comPort.DiscardInBuffer();
                                t.comPort.DiscardOutBuffer();
                                t.comPort = null;
                                t.isRunning = false;
                                return;
                            } 
                        }

                        // Repeats the cancellation cleanup after the batch of six polls, with a
                        // null guard on the port.
                        if (worker.CancellationPending) {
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

                    return;
                } catch (Exception exc) {
                    // Any exception is logged to the console, the run is marked cancelled and
                    // stopped, and the form switches back to the module settings tab.
                    Console.WriteLine("[Srl" + TestTabPage.Name + "]   Error: Unexpected Error\r" + exc.ToString());
                    e.Cancel = true;
                    t.isRunning = false;
                    parent.BeginInvoke((MethodInvoker)delegate { parent.DeviceTabControl.SelectedTab = ModuleSettingsTab; });
                    return;
                } finally {
                    // Runs on every exit, including the returns above. When the port is still
                    // referenced and open, its buffers are discarded and the reference is cleared.
                    if (t.comPort != null && t.comPort.IsOpen) {
                        t.comPort.DiscardInBuffer();
                        t.comPort.DiscardOutBuffer();
                        t.comPort = null;
                    }
                }
            }


            /// <summary>
            /// Opens the USB channel for the device serial number and port and uses the first
            /// channel returned. Each outer pass opens it, makes six Recv(300) calls, and closes it
            /// again. The indicator labels are set directly from this method.
            /// </summary>
            private void readHidDevice(ref object sender, ref DoWorkEventArgs e, ref TestThreadData t) {

                t.isRunning = true;
                if (sender == test_c1_backgroundWorker) {
                    test_c1AutoReadLabel.BackColor = Color.Orange;
                    test_c1AutoReadLabel.Text = "ON";
                } else {
                    test_c2AutoReadLabel.BackColor = Color.Orange;
                    test_c2AutoReadLabel.Text = "ON";
                }
                Mx5UsbChannel usbChannel = null;
                try {
                    byte[] rxBuffer = new byte[t.reportSize];
                    byte[] tmp = new byte[t.reportSize];

                    BackgroundWorker worker = sender as BackgroundWorker;

                    usbChannel = (DraveDorApi.OpenChannel(CliClient.SN, t.port))[0];
                    while (t.port > 0) {

                        usbChannel.Open();
                        for (int i = 0; i <= 5; i++) {
                            tmp = usbChannel.Recv(300); 
                            if (tmp != null && tmp.Length > 0) {
                                // Every stored report is exactly reportSize bytes. With reportSize
                                // 64, a 70-byte receive loses its last 6 bytes. A receive shorter
                                // than 64 bytes makes Array.Copy throw ArgumentException, which
                                // the catch below handles.
                                rxBuffer = new byte[t.reportSize];

                                Array.Copy(tmp, 0, rxBuffer, 0, rxBuffer.Length);

                                // lumping new hidReport (subsets of a long message) into one long array/packet
                                // not useful if we want to process one message at a time

                                byte[] newHidReport;
                                // Appends the report to any bytes still waiting to be printed, in
                                // the same way as the serial reader.
                                if (t.hidReport == null)
                                    newHidReport = rxBuffer;
                                else {
                                    newHidReport = new byte[t.hidReport.Length + rxBuffer.Length];
                                    t.hidReport.CopyTo(newHidReport, 0);
                                    rxBuffer.CopyTo(newHidReport, t.hidReport.Length);
                                }
                                t.hidReport = newHidReport;
                                
                                
                                    // The progress value is always reportSize, so the "reportSize
                                    // >= value" test in ProgressChanged always passes and every
                                    // HID report restarts the watchdog.
                                    worker.ReportProgress(rxBuffer.Length);
                                    
                                
                            }

                            // On cancellation the USB channel is closed and the channel is marked
                            // stopped.
                            if (worker.CancellationPending) {
                                e.Cancel = true;
                                usbChannel.Close();
                                t.isRunning = false;
                                return;
                            } 
                        }
                        // The channel is closed after each batch and reopened at the top of the
                        // next pass.
                        usbChannel.Close();

                        if (worker.CancellationPending) {
                            e.Cancel = true;
                            usbChannel.Close();
                            t.isRunning = false;
                            return;
                        } 
                    }

                    return;
                } catch (Exception exc) {
                    // Logs the error and closes the channel if it was opened. The exception is not
                    // passed on, so RunWorkerCompleted sees no error.
                    Console.WriteLine("[Srl" + TestTabPage.Name + "]   Error: Unexpected Error\r" + exc.ToString());
                    if (usbChannel != null) {
                        usbChannel.Close();
                    }
                    return;
                } finally {
                    // isRunning is cleared on every exit path.
                    t.isRunning = false;
                }
            }
            
            /// <summary>
            /// Each data chunk, or a chunk that arrives while no timer exists, feeds the watchdog,
            /// and the watchdog prints the bytes 250 ms after the last qualifying chunk. With
            /// reportSize 512, a 40-byte chunk restarts the countdown, while a 600-byte chunk that
            /// arrives while a timer exists leaves it running.
            /// </summary>
            public void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {

                // Currently a timer is taking care of the given time intervals to update ui
                // This function may have a greater purpose once the data can change
                // the way it is displayed to the user.
                
                if (sender == test_c1_backgroundWorker) {
                    // Chunks larger than reportSize do not restart a running watchdog, but start
                    // one when none exists. The data they added is printed when the timer elapses.
                    if (c1_thread.reportSize >= e.ProgressPercentage || c1_thread.watchDogTimer == null) {
                        updateWatchdog(ref c1_thread.watchDogTimer,false);
                    }
                } else if (sender == test_c2_backgroundWorker) {
                    if (c2_thread.reportSize >= e.ProgressPercentage || c2_thread.watchDogTimer == null) {
                        updateWatchdog(ref c2_thread.watchDogTimer,false);
                    }
                }            
            }

            /// <summary>
            /// The timer is passed by ref so the caller's field itself is created or nulled. There
            /// are three cases: endTimer stops, disposes and clears the timer; a missing timer is
            /// created and started; an existing timer is stopped and started again, which resets
            /// its 250 ms countdown. ReqRespTimeout stops the timer but keeps it, so later data
            /// takes the restart branch.
            /// </summary>
            private void updateWatchdog(ref System.Timers.Timer watchDogTimer, bool endTimer) {


                if (endTimer && watchDogTimer != null) {
                    watchDogTimer.Stop();
                    watchDogTimer.Enabled = false;
                    watchDogTimer.Dispose();
                    watchDogTimer = null;
                    return;
                } else if (watchDogTimer == null) {
                    // timeout has elapsed after last data was read
                    watchDogTimer = new System.Timers.Timer(250);
                    // Setting SynchronizingObject makes Elapsed run on the thread that owns
                    // test_c1Data. That control is used for both channels' timers.
                    watchDogTimer.SynchronizingObject = test_c1Data;
                    watchDogTimer.Elapsed += new ElapsedEventHandler(ReqRespTimeout);
                    // AutoReset false makes the timer fire once per start, so one dump follows
                    // each quiet period.
                    watchDogTimer.AutoReset = false;
                    watchDogTimer.Enabled = true;
                    watchDogTimer.Start();
                    return;
                } else {
                    // ongoing data to be collected into one packet.
                    watchDogTimer.Stop();
                    watchDogTimer.Start();
                    return;
                }
            }
            
            /// <summary>
            /// Runs once a worker ends, whether by cancellation, exception or return. Any error is
            /// logged before the channel state is reset.
            /// </summary>
            public void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
                if (e.Error != null) {
                    Console.WriteLine("[Srl" + TestTabPage.Name + "]   Error. Details: " + e.Error.ToString());
                }

                if (sender == test_c1_backgroundWorker) {
                    // Disposes the watchdog and resets channel 1. Setting the port to -1 makes
                    // startReading skip the channel until it is reconfigured. Bytes still in
                    // hidReport are dropped without being printed.
                    updateWatchdog(ref c1_thread.watchDogTimer,true);                    c1_thread.isRunning = false;
                    c1_thread.port = -1;
                    c1_thread.hidReport = null;
                    c1_thread.comPort = null;
                    test_c1AutoReadLabel.BackColor = Color.Transparent;
                    test_c1AutoReadLabel.Text = "OFF";
                } else if (sender == test_c2_backgroundWorker) {
                    // Does the same reset for channel 2.
                    updateWatchdog(ref c2_thread.watchDogTimer, true);
                    c2_thread.isRunning = false;
                    c2_thread.port = -1;
                    c2_thread.hidReport = null;
                    c2_thread.comPort = null;
                    test_c2AutoReadLabel.BackColor = Color.Transparent;
                    test_c2AutoReadLabel.Text = "OFF";
                }
            }

            /// <summary>
            /// Runs on the UI thread through the timer's synchronizing object. The source is compared with each
            /// channel's timer to pick which list receives the dump.
            /// </summary>
            private void ReqRespTimeout(Object source, ElapsedEventArgs e) {
                if (source == c1_thread.watchDogTimer) {
                    c1_thread.watchDogTimer.Stop();

                    // The lock pairs with the serial reader's append. Nulling hidReport after the
                    // write makes the next chunk start a new dump, so two bursts more than 250 ms
                    // apart print as two separate blocks.
                    lock (reportLock) {
                        if (c1_thread.hidReport != null) {  // has there been data since the last pass through report.
                            WriteReport(c1_thread.hidReport,ref test_c1Data);
                        }
                        c1_thread.hidReport = null; // flag that the pending data has been handled.
                    }

                } else if (source == c2_thread.watchDogTimer) {
                    c2_thread.watchDogTimer.Stop();
                    lock (reportLock) {
                        if (c2_thread.hidReport != null) {
                            WriteReport(c2_thread.hidReport, ref test_c2Data);
                        }
                        c2_thread.hidReport = null;
                    }
                }

            }

           
            /// <summary>
            /// Writes a hex dump with 16 bytes per row. Each row has a 4-digit hex offset, two
            /// spaces, each byte as two hex digits plus a space, four spaces, then the text, with
            /// bytes below 32 or 128 and above shown as ".". A null array adds nothing, and an
            /// empty array adds nothing after a possible clear.
            /// </summary>
            public void WriteReport(byte[] dat, ref ListBox ChannelListBox) {
                if (dat == null) {
                    return;
                }

                // The list is emptied once it holds 120 or more rows, which keeps it from growing
                // without limit.
                if (ChannelListBox.Items.Count >= 120) {
                    ChannelListBox.Items.Clear();
                }

                // end is taken before the new rows are added. Setting TopIndex to it scrolls the
                // view to the row just before this dump.
                int end = ChannelListBox.Items.Count - 1;

                if (dat.Length > 0) {
                    int i = 0;
                    string report = "0000  ";
                    string txt = "";
                    while (i < dat.Length) {
                        report += dat[i].ToString("X2") + " ";
                        if (dat[i] < 32 || dat[i] >= 128) {
                            txt += ".";
                        } else {
                            txt += ((char)dat[i]).ToString();
                        }
                        i++;

                        // A full row is flushed after every 16 bytes, and the next offset is the
                        // byte count in hex, so 16 gives "0010".
                        if (i % 16 == 0) {
                            report += "    " + txt;
                            ChannelListBox.Items.Add(report);

                            report = i.ToString("X4") + "  ";
                            txt = "";
                        }
                    }
                    // Pads a partial last row so its text column lines up. For 20 bytes, i is 20
                    // and the loop adds 12 three-space groups, one for each of the missing bytes
                    // 20 to 31, before the text is appended.
                    if (i % 16 != 0) { // left over characters
                        while (i++ % 16 != 0) {
                            report += "   ";
                        }
                        report += "    " + txt;
                        ChannelListBox.Items.Add(report);
                    }
                    // Adds a blank separator row after each dump.
                    ChannelListBox.Items.Add("\r\r");
                    ChannelListBox.TopIndex = end;
                }
            }


            // Guards hidReport between the serial worker and the watchdog handler.
            private readonly object reportLock = new object();

            /// <summary>
            /// Per-channel state for one worker. It is a struct held in a field and always passed
            /// by ref, so the workers and handlers change the field itself rather than a copy.
            /// </summary>
            public struct TestThreadData {
                public bool isRunning;
                /// <summary>
                /// Port code for the channel. RunWorkerCompleted sets it to -1, and the read loops
                /// run only while it is positive.
                /// </summary>
                public int port;
                public System.Timers.Timer watchDogTimer;
                /// <summary>
                /// Bytes received but not yet printed. It is null when nothing is pending and is
                /// cleared by ReqRespTimeout and RunWorkerCompleted.
                /// </summary>
                public byte[] hidReport;
                /// <summary>
                /// Report length in bytes. It sizes HID copies and is the threshold for watchdog
                /// restarts.
                /// </summary>
                public int reportSize;
                public SerialPort comPort;

            }
        }

        public partial class TestSettingUI {


            // Test device type (determines memory buffer size)
            public const int POSH = 0;
            /// <summary>
            /// POSH and DATA3 both have the value 0.
            /// </summary>
            public const int DATA3 = 0;
            public const int VRS1 = 1;
            public const int VRS2 = 3;
            public const int SCCCID = 7;
            public const int RFCCID = 8;
            public const int SMCCID = 9;
            /// <summary>
            /// KB serves as a port code and, cast to byte, as the function and connection index
            /// read in UpdateUI.
            /// </summary>
            public const int KB = 10;
            public const int HIDA = 11;
            public const int HID1 = 12;
            public const int HID2A = 13;
            public const int HID2 = 14;
            public const int HID3 = 15;
            public const int POSH3 = 32;

            /// <summary>
            /// SetThreadIf picks one of these lengths for each port; keyboard and short HID ports
            /// both use 64.
            /// </summary>
            public const int KB_REPORT_LENGTH = 64;
            public const int SHORT_HID_REPORT_LENGTH = 64;
            public const int LONG_HID_REPORT_LENGTH = 512;


            private TabPage TestTabPage;
            private Label test_c1Devices, test_c2Devices, test_c1Label, test_c2Label;
            private ListBox test_c1Data, test_c2Data;
            private TextBox test_KBData;
            private Label test_c1AutoReadLabel,test_c2AutoReadLabel, test_KBMessage;
            private BackgroundWorker test_c1_backgroundWorker, test_c2_backgroundWorker;
            private TabPage ModuleSettingsTab;
            private GarneRixForm parent;                
            private CydaNexClient CliClient;
            // Threads
            private TestThreadData c1_thread;
            private TestThreadData c2_thread;
        

            /// <summary>
            /// Stores the page's controls, hides the keyboard message, and creates two workers that
            /// report progress and can be cancelled. Both workers use the same three handlers,
            /// which tell the channels apart by sender. UpdateClient, updateParent and UpdateHost
            /// set the client, form and tab that the update and read paths dereference.
            /// </summary>
            public TestSettingUI(TabPage TestTabPage,
                                 Label test_c1Devices, Label test_c2Devices,
                                 Label test_c1Label, Label test_c2Label, 
                                 ListBox test_c1Data, ListBox test_c2Data, TextBox test_KBData,
                                 Label test_c1AutoReadLabel,Label test_c2AutoReadLabel,Label test_KBMessage) {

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
                test_KBMessage.Hide();

                test_c1_backgroundWorker = new BackgroundWorker();
                test_c1_backgroundWorker.WorkerReportsProgress = true;
                test_c1_backgroundWorker.WorkerSupportsCancellation = true;
                test_c1_backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                test_c1_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                test_c1_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                
                test_c2_backgroundWorker = new BackgroundWorker();
                test_c2_backgroundWorker.WorkerReportsProgress = true;
                test_c2_backgroundWorker.WorkerSupportsCancellation = true;
                test_c2_backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                test_c2_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                test_c2_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

                
            }

            /// <summary>
            /// Must be called before the no-argument UpdateUI, which reads settings through
            /// CliClient.
            /// </summary>
            public void UpdateClient(CydaNexClient CliClient) {
                this.CliClient = CliClient;
            }
            /// <summary>
            /// True once a client has been supplied.
            /// </summary>
            public bool IsEnabled {
                get { return (CliClient != null); }
            }
            public void updateParent(GarneRixForm parent) {
                this.parent = parent;
            }

            public void UpdateHost(TabPage ModuleSettingsTab) {
                this.ModuleSettingsTab = ModuleSettingsTab;
            }


            /// <summary>
            /// Resets every label, indicator and data control, then calls stopReading. Cancellation
            /// is only requested, so a worker may still be finishing when reconfiguration begins.
            /// </summary>
            public void ClearUI() {

                test_c1Devices.Text = "";
                test_c2Devices.Text = "";
                test_c1Label.Text = "";
                test_c2Label.Text = "";

                test_c1AutoReadLabel.BackColor = Color.Transparent;
                test_c1AutoReadLabel.Text = "OFF";

                test_c2AutoReadLabel.BackColor = Color.Transparent;
                test_c2AutoReadLabel.Text = "OFF";                

                test_c1Data.Items.Clear();
                test_c2Data.Items.Clear();
                test_KBData.Clear();

                test_c1Data.Hide();
                test_c2Data.Hide();
                test_KBMessage.Text = "Place cursor inside textbox for test";
                test_KBMessage.Hide();

                stopReading();
            }

            /// <summary>
            /// Reads the function, connection and app-id settings from the client. A missing app id
            /// builds the UID from 0. A null function or connection setting passes through the
            /// cast, and the overload then stops right after clearing the page.
            /// </summary>
            public void UpdateUI() {

                Mx5SettingFn fn = (Mx5SettingFn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingFn.SETTING_ID, Mx5SettingFn.SETTING_NO));
                Mx5SettingCn cn = (Mx5SettingCn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingCn.SETTING_ID, Mx5SettingCn.SETTING_NO));
                Mx5SettingAppId appId = (Mx5SettingAppId)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingAppId.SETTING_ID, Mx5SettingAppId.SETTING_NO));
                Mx5UID uid = new Mx5UID(appId != null ? appId.APPID : 0u);
                UpdateUI(fn, cn, uid);

            }

            /// <summary>
            /// Maps the interface PORT to a port code, a report size and a port type; for example,
            /// PORT 19 gives HID1, 64 bytes and the HID type. An interface built with PORT 0 keeps
            /// port 0 and takes its type from the raw connection port cn, so 4 or 5 gives VRS and 6
            /// gives HID. An unknown PORT sets only the TEST type.
            /// </summary>
            private void SetThreadIf(Mx5If Intf, ref TestThreadData t, byte cn) {
                t.If = Intf;
                switch (Intf.PORT) {
                    case 0:
                        t.port = 0;
                        t.reportSize = LONG_HID_REPORT_LENGTH;
                        switch (cn) {
                            case 2:
                                t.portType = (int)Mx5PortTypes.MX5S_PORT_GENERIC;
                                break;
                            case 4:
                            case 5:
                                t.portType = (int)Mx5PortTypes.MX5S_PORT_VRS;
                                break;
                            case 6:
                            case 19:
                            case 20:
                            case 21:
                                t.portType = (int)Mx5PortTypes.MX5S_PORT_HID;
                                break;
                            default:
                                t.portType = (int)Mx5PortTypes.MX5S_PORT_TEST;
                                break;
                        }
                        break;
                    case 2:
                        t.port = KB;
                        t.reportSize = KB_REPORT_LENGTH;
                        t.portType = (int)Mx5PortTypes.MX5S_PORT_GENERIC;
                        break;
                    case 6:
                        t.port = HIDA;
                        t.reportSize = LONG_HID_REPORT_LENGTH;
                        t.portType = (int)Mx5PortTypes.MX5S_PORT_HID;
                        break;
                    case 19:
                        t.port = HID1;
                        t.reportSize = SHORT_HID_REPORT_LENGTH;
                        t.portType = (int)Mx5PortTypes.MX5S_PORT_HID;
                        break;
                    case 20:
                        t.port = HID2;
                        t.reportSize = SHORT_HID_REPORT_LENGTH;
                        t.portType = (int)Mx5PortTypes.MX5S_PORT_HID;
                        break;
                    case 21:
                        t.port = HID3;
                        t.reportSize = SHORT_HID_REPORT_LENGTH;
                        t.portType = (int)Mx5PortTypes.MX5S_PORT_HID;
                        break;
                    case 4:
                        t.port = VRS1;
                        t.reportSize = LONG_HID_REPORT_LENGTH;
                        t.portType = (int)Mx5PortTypes.MX5S_PORT_VRS;
                        break;
                    case 5:
                        t.port = VRS2;
                        t.reportSize = LONG_HID_REPORT_LENGTH;
                        t.portType = (int)Mx5PortTypes.MX5S_PORT_VRS;
                        break;
                    default:
                        t.portType = (int)Mx5PortTypes.MX5S_PORT_TEST;
                        break;
                }
            }

            /// <summary>
            /// Clears the page, then offers functions 3, 7, 2, 5 and KB to AddDevice in that fixed
            /// order. The first function present claims channel 1, so changing this order changes
            /// which device lands on which channel.
            /// </summary>
            public void UpdateUI(Mx5SettingFn Fns, Mx5SettingCn Cns, Mx5UID Uid) {

                ClearUI();
                if (Fns == null || Cns == null) {
                    return;
                }

                Mx5Fn Fn = Fns.GetFn(3);
                if (Fn != null) {
                    Mx5Cn Cn = Cns.GetCn(3);
                    AddDevice(Fn.NAME, Cn.PORT, Cn.CTRL, Uid);
                }

                Fn = Fns.GetFn(7);
                if (Fn != null) {
                    Mx5Cn Cn = Cns.GetCn(7);
                    AddDevice(Fn.NAME, Cn.PORT, Cn.CTRL, Uid);
                }
                Fn = Fns.GetFn(2);
                if (Fn != null) {
                    Mx5Cn Cn = Cns.GetCn(2);
                    AddDevice(Fn.NAME, Cn.PORT, Cn.CTRL, Uid);
                }
                Fn = Fns.GetFn(5);
                if (Fn != null) {
                    Mx5Cn Cn = Cns.GetCn(5);
                    AddDevice(Fn.NAME, Cn.PORT, Cn.CTRL, Uid);
                }
                Fn = Fns.GetFn((byte)KB);
                if (Fn != null) {
                    Mx5Cn Cn = Cns.GetCn((byte)KB);
                    AddDevice(Fn.NAME, Cn.PORT, Cn.CTRL, Uid);
                }
                if (c1_thread.port != -1) {
                    if (c1_thread.port == KB) {
                        test_KBData.Show();
                        test_KBData.Focus();
                    } else {
                        test_KBData.Hide();
                        test_c1Data.Show();
                    }
                }

                if (c2_thread.port != -1) {
                    test_c2Data.Show();
                }

           
            }

            /// <summary>
            /// Builds the interface for the connection port. When uid.M is at least 3 and the port
            /// is 4 or 6, the interface uses port 0 and the name from PortToName; otherwise it uses
            /// the given port and an empty name. The first device claims channel 1. A later device
            /// claims channel 2 if its name is not contained in channel 1's label.
            /// </summary>
            private void AddDevice(string deviceName, byte port, byte attr, Mx5UID uid) {
               
                Mx5If Intf;
                if (uid.M >= 3 && 
                    (port == 4 || port == 6)) {
                    Intf = new Mx5If(0, attr, Mx5If.PortToName(port));
                } else {
                    Intf = new Mx5If(port ,attr, "");
                }

                if (string.Compare(test_c1Label.Text, "") == 0) {
                    test_c1Label.Text = Intf.NAME;
                    // The raw port is passed as cn so that an interface with port 0 can still get
                    // its port type.
                    SetThreadIf(Intf, ref c1_thread, port);
                }
                else if (string.Compare(test_c2Label.Text, "") == 0 && !test_c1Label.Text.Contains(Intf.NAME)) {
                    test_c2Label.Text = Intf.NAME;
                    SetThreadIf(Intf, ref c2_thread, port);
                }

                // A device whose interface name matches channel 1's label joins channel 1's list,
                // and every other device is listed under channel 2. For ports 4, 4 and 6, the
                // first two list under channel 1 and the third under channel 2.
                if (string.Compare(test_c1Label.Text, Intf.NAME) == 0) {
                    test_c1Devices.Text = test_c1Devices.Text + deviceName + "\r";
                }
                else {
                    test_c2Devices.Text = test_c2Devices.Text + deviceName + "\r";
                }
            }



            /// <summary>
            /// Unlike the serial variant, this does not enter test mode and gates each worker on an
            /// assigned interface rather than a positive port. For a keyboard channel, the text box
            /// gets focus with the caret at the end, and the instruction is shown.
            /// </summary>
            public void startReading() {
                if (c1_thread.port == KB) {
                    test_KBData.Focus();
                    test_KBData.SelectionStart = test_KBData.Text.Length;
                    test_KBMessage.Show();
                }

                if (test_c1_backgroundWorker != null && !test_c1_backgroundWorker.IsBusy && c1_thread.If != null) {
                    test_c1_backgroundWorker.RunWorkerAsync();
                }
                if (test_c2_backgroundWorker != null && !test_c2_backgroundWorker.IsBusy && c2_thread.If != null) {
                    test_c2_backgroundWorker.RunWorkerAsync();
                }

                System.Threading.Thread.Sleep(200);
                
            }

            /// <summary>
            /// Hides the keyboard instruction and requests cancellation, which the read loops
            /// observe on their next poll.
            /// </summary>
            public void stopReading() {
                test_KBMessage.Hide();
                if (test_c1_backgroundWorker != null && test_c1_backgroundWorker.IsBusy &&
                    test_c1_backgroundWorker.WorkerSupportsCancellation) {
                    test_c1_backgroundWorker.CancelAsync();
                    
                }
                if (test_c2_backgroundWorker != null && test_c2_backgroundWorker.IsBusy &&
                    test_c2_backgroundWorker.WorkerSupportsCancellation) {
                    test_c2_backgroundWorker.CancelAsync();
                    
                }
                System.Threading.Thread.Sleep(200);

            }


            /// <summary>
            /// Dispatches by port type rather than by port code. A generic type does nothing on
            /// channel 1, so that worker completes at once. Channel 2 has no generic case, so a
            /// generic type there, like any TEST or unknown type, shows the error message.
            /// </summary>
            public void backgroundWorker_DoWork(object sender, DoWorkEventArgs e) {

                if (sender == null || e == null) { return; }
                if (sender == test_c1_backgroundWorker) {

                    switch (c1_thread.portType) {
                        case (int)Mx5PortTypes.MX5S_PORT_GENERIC:   break;

                        case (int)Mx5PortTypes.MX5S_PORT_VRS:
                             readVrsDevice(ref sender, ref e, ref c1_thread);
                            break;

                        case (int)Mx5PortTypes.MX5S_PORT_HID: 
                            readHidDevice(ref sender, ref e, ref c1_thread);
                            break;
                           
                        default:
                            MessageBox.Show("Error: Testing not available for port on Channel 1");
                            
                            break;
                    }
                } else {
                    if (sender == test_c2_backgroundWorker) {

                        switch (c2_thread.portType) {
                            case (int)Mx5PortTypes.MX5S_PORT_VRS:
                                readVrsDevice(ref sender, ref e, ref c2_thread);
                                break;

                            case (int)Mx5PortTypes.MX5S_PORT_HID:
                                readHidDevice(ref sender, ref e, ref c2_thread);
                                break;
                            default:
                                MessageBox.Show("Error: Testing not available for the port on Channel 2");
                                break;
                        }
                    }
                }
            }
        }
    }
}
