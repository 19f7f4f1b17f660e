/*
 * Drives the RFID read/write tab, talking to the reader through an M2RWController over a serial
 * port. Each port open runs on a fresh BackgroundWorker. UpdateUI(string) starts a read. Its
 * completion handler pulls the device settings into M2RW, fills the controls and clears
 * UpdateUiFlag. UpdateSettings copies the controls into M2RW and checks the memory-read range
 * before opening the port; its completion handler writes the settings, closes the port and calls
 * UpdateUI(string) to re-read them. UpdateUI(Fns, Cns) fills only the status and channel labels,
 * and settingsChanged compares the controls against M2RW to toggle the save button.
 */
using System;
using System.Windows.Forms;
using DraveDor;
using Mx5Manager;
using Mx5Manager.Mx5Settings;
using Mx5Settings = Mx5Manager.Mx5Settings;
using System.ComponentModel;

namespace GarneRix
{
    // UI
    partial class GarneRixForm
    {
        public class RfidRWSettingUI
        {
            private TabPage RfidRWTabPage;
            private GroupBox RfidRWSettingsGroupBox;
            private CheckBox RfidMagAutoReadCheckBox;
            private CheckBox RfidEMCheckBox;
            private CheckBox RfidAutoReadCheckBox;
            private GroupBox RfidRWAutoReadSettingsGroupBox;
            private RadioButton RfidUIDAutoReadRadioButton;
            private RadioButton RfidMemoryAutoReadRadioButton;
            private TextBox RfidStartAddressTextBox;
            private TextBox RfidBlksToReadTextBox;
            private TextBox RfidReadingPassTextBox;
            private Panel RfidRWIsoPanel;
            private RadioButton RfidIsoS50RadioButton;
            private RadioButton RfidIsoS70RadioButton;
            private RadioButton RfidIso15693RadioButton;
            private GroupBox RWDeviceStatusGroupBox;
            private Label RWDeviceStatusLabel;
            private GroupBox RWChannelGroupBox;
            private Label RWChannelLabel;
            private Button btnSaveDeviceSettings;


            private TabPage ModuleTabPage_1;
            private TabControl DeviceTabControl;
            private GarneRixForm parent;

            /// <summary>
            /// Replaced by a new worker for every read or save. IsBusy checks therefore look only
            /// at the most recent one.
            /// </summary>
            private BackgroundWorker comBWorker;
            public bool IsRWOn;
            /// <summary>
            /// While true, UpdateSettings stores nothing. It starts true, is set when a read starts,
            /// and is cleared when the read's completion handler has filled in the controls.
            /// </summary>
            private bool UpdateUiFlag = true;
            /// <summary>
            /// Set by UpdateUI(string). It names the port the worker opens and appears in the
            /// channel label.
            /// </summary>
            private string rwComName;

            /// <summary>
            /// Holds the settings last read from the device, or about to be written.
            /// settingsChanged compares the controls against it.
            /// </summary>
            private M2RWController M2RW = new M2RWController();
            /// <summary>
            /// The array index matches supportedCardType: 0 is S50, 1 is S70, 2 is 15693.
            /// </summary>
            private RadioButton[] cardTypes;

            // UI
            public GarneRixForm.ModuleSettingUI Host;

 
            /// <summary>
            /// Only stores the controls and the parent form. No read starts here, and UpdateUiFlag
            /// stays true, so UpdateSettings does nothing until a read has completed.
            /// </summary>
            public RfidRWSettingUI(TabPage RfidRWTabPage, GroupBox RfidRWSettingsGroupBox, CheckBox RfidMagAutoReadCheckBox, CheckBox RfidEMCheckBox,
                CheckBox RfidAutoReadCheckBox, GroupBox RfidRWAutoReadSettingsGroupBox, RadioButton RfidUIDAutoReadRadioButton, RadioButton RfidMemoryAutoReadRadioButton,
                TextBox RfidStartAddressTextBox, TextBox RfidBlksToReadTextBox, TextBox RfidReadingPassTextBox, Panel RfidRWIsoPanel,
                RadioButton RfidIsoS50RadioButton, RadioButton RfidIsoS70RadioButton, RadioButton RfidIso15693RadioButton, GroupBox RWDeviceStatusGroupBox, Label RWDeviceStatusLabel,
                GroupBox RWChannelGroupBox, Label RWChannelLabel, Button btnSaveDeviceSettings, GarneRixForm parent)
            {
                this.RfidRWTabPage = RfidRWTabPage;
                this.RfidRWSettingsGroupBox = RfidRWSettingsGroupBox;
                this.RfidMagAutoReadCheckBox = RfidMagAutoReadCheckBox;
                this.RfidEMCheckBox = RfidEMCheckBox;
                this.RfidAutoReadCheckBox = RfidAutoReadCheckBox;
                this.RfidRWAutoReadSettingsGroupBox = RfidRWAutoReadSettingsGroupBox;
                this.RfidUIDAutoReadRadioButton = RfidUIDAutoReadRadioButton;
                this.RfidMemoryAutoReadRadioButton = RfidMemoryAutoReadRadioButton;
                this.RfidStartAddressTextBox = RfidStartAddressTextBox;
                this.RfidBlksToReadTextBox = RfidBlksToReadTextBox;
                this.RfidReadingPassTextBox = RfidReadingPassTextBox;
                this.RfidRWIsoPanel = RfidRWIsoPanel;
                this.RfidIsoS50RadioButton = RfidIsoS50RadioButton;
                this.RfidIsoS70RadioButton = RfidIsoS70RadioButton;
                this.RfidIso15693RadioButton = RfidIso15693RadioButton;
                this.RWDeviceStatusGroupBox = RWDeviceStatusGroupBox;
                this.RWDeviceStatusLabel = RWDeviceStatusLabel;
                this.RWChannelGroupBox = RWChannelGroupBox;
                this.RWChannelLabel = RWChannelLabel;
                this.btnSaveDeviceSettings = btnSaveDeviceSettings;
                this.parent = parent;
            }


            /// <summary>
            /// Starts a read of the device settings. While a worker is still running, it instead
            /// chains itself onto that worker's completion event.
            /// </summary>
            public void UpdateUI(string comName)
            {
                if (comBWorker != null && comBWorker.IsBusy)
                {
                    // This handler is added after the worker's own completion handler, so it runs
                    // after it. Each busy call adds one more subscription, so repeated calls queue
                    // repeated reads. If the earlier handler has just started a new read, this
                    // call finds that worker busy and waits again.
                    comBWorker.RunWorkerCompleted += (s, a) => UpdateUI(comName);
                    return;
                }
                btnSaveDeviceSettings.Enabled = false;
                UpdateUiFlag = true;
                rwComName = comName;

                // A read is started only when no worker is busy; otherwise it follows the running
                // one, so the IsBusy check below is always false for this fresh worker.
                comBWorker = new BackgroundWorker();
                comBWorker.WorkerReportsProgress = true;

                comBWorker.DoWork += new DoWorkEventHandler(comBWorker_DoWork);
                comBWorker.ProgressChanged += new ProgressChangedEventHandler(comBWorker_ProgressChanged);
                comBWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(comBWorker_GetRunWorkerCompleted);

                if (!comBWorker.IsBusy)
                {
                    // The 2000 reaches DoWork as e.Argument and is used there as the pause between
                    // open attempts.
                    comBWorker.RunWorkerAsync(2000);    // Calls DoWork, passes the 2000ms as the parameter.
                }

                // Stays disabled until the read's completion handler enables it again.
                RfidRWSettingsGroupBox.Enabled = false;

              }

            /// <summary>
            /// Saves and restores UpdateUiFlag instead of clearing it, so calling this during a
            /// pending read keeps saving blocked. Function 11 supplies the status and channel.
            /// Function 2 is checked only to decide whether the mag auto-read checkbox can stay
            /// usable.
            /// </summary>
            public void UpdateUI(Mx5Settings.Mx5SettingFn Fns, Mx5Settings.Mx5SettingCn Cns)
            {
                bool wasUpdating = UpdateUiFlag;
                UpdateUiFlag = true;

                if (null == Fns || null == Cns)
                {
                    RWDeviceStatusLabel.Text = "";
                    RWChannelLabel.Text = "";
                }
                else
                {

                    if (null == Fns.GetFn(2))
                    {
                        RfidMagAutoReadCheckBox.Enabled = false;
                        RfidMagAutoReadCheckBox.Checked = false;
                    }
                    Mx5Settings.Mx5Fn fn = Fns.GetFn(11);

                    if (null == fn)
                    {
                        RWDeviceStatusLabel.Text = "";
                        RWChannelLabel.Text = "";
                    }
                    else
                    {
                        if (fn.ENABLE)
                        {
                            RWDeviceStatusLabel.Text = "Enabled";
                            RWDeviceStatusLabel.ForeColor = System.Drawing.Color.Green;
                        }
                        else
                        {
                            RWDeviceStatusLabel.Text = "Disabled";
                            RWDeviceStatusLabel.ForeColor = System.Drawing.Color.Red;
                        }

                        Mx5Settings.Mx5Cn cn = Cns.GetCn(11);
                        Mx5Settings.Mx5If port = new Mx5Settings.Mx5If(cn.PORT, cn.CTRL, "");

                        // Concatenation turns a null rwComName into an empty string. For example,
                        // with rwComName "COM5" the label is the interface name followed by "
                        // (COM5)".
                        RWChannelLabel.Text = port.NAME + " (" + rwComName + ")" ;
                    }
                }

                UpdateUiFlag = wasUpdating;
            }

            public String getComName()
            {
                return rwComName;
            }

            public TabPage getTabPage()
            {
                return RfidRWTabPage;
            }

            public bool isRWTabSelected()
            {
                if (Host.getDeviceTabControl().SelectedTab == RfidRWTabPage)
                    return true;
                return false;
            }

            /// <summary>
            /// Returns true and enables the save button when any checkbox differs from M2RW, or
            /// when a card-type radio is checked whose index differs from supportedCardType. For
            /// example, supportedCardType 1 with S50 checked gives (1 != 0) &amp;&amp; true, which
            /// is true. &amp;&amp; binds tighter than ||, so each card clause is a separate term.
            /// The memory auto-read choice and the three text boxes are not compared.
            /// </summary>
            public bool settingsChanged()
            {
                if ( (M2RW.magCardAutoRead != RfidMagAutoReadCheckBox.Checked) ||
                    (M2RW.EMOn != RfidEMCheckBox.Checked) ||
                    (M2RW.RFIDAutoRead != RfidAutoReadCheckBox.Checked) ||
                    (M2RW.UIDAutoRead != RfidUIDAutoReadRadioButton.Checked) ||
                    ((M2RW.supportedCardType != 0) && RfidIsoS50RadioButton.Checked) ||
                     (M2RW.supportedCardType != 1) && RfidIsoS70RadioButton.Checked ||
                     (M2RW.supportedCardType != 2) && RfidIso15693RadioButton.Checked)
                {
                    btnSaveDeviceSettings.Enabled = true;
                    return true;
                }
                else
                {
                    btnSaveDeviceSettings.Enabled = false;
                    return false;
                }
            }

            /// <summary>
            /// Returns at once when a worker is busy, without queuing anything the way UpdateUI
            /// does. A new save worker is created before UpdateUiFlag is checked. When the flag is
            /// set, that worker is never started, but comBWorker still points to it.
            /// </summary>
            public void UpdateSettings()
            {
                if (comBWorker != null && comBWorker.IsBusy)
                {
                    return;
                }
                comBWorker = new BackgroundWorker();
                comBWorker.WorkerReportsProgress = true;
                comBWorker.DoWork += new DoWorkEventHandler(comBWorker_DoWork);
                comBWorker.ProgressChanged += new ProgressChangedEventHandler(comBWorker_ProgressChanged);
                comBWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(comBWorker_SaveRunWorkerCompleted);

                if (!UpdateUiFlag)
                {
                    //Update settings.
                    var prevMagCardAutoRead = M2RW.magCardAutoRead;
                    var prevEMOn = M2RW.EMOn;
                    var prevRFIDAutoRead = M2RW.RFIDAutoRead;
                    var prevUIDAutoRead = M2RW.UIDAutoRead;
                    var prevSupportedCardType = M2RW.supportedCardType;
                    M2RW.magCardAutoRead = RfidMagAutoReadCheckBox.Checked;
                    M2RW.EMOn = RfidEMCheckBox.Checked;
                    M2RW.RFIDAutoRead = RfidAutoReadCheckBox.Checked;
                    M2RW.UIDAutoRead = RfidUIDAutoReadRadioButton.Checked;
                    M2RW.MemoryAutoRead = RfidMemoryAutoReadRadioButton.Checked;
                    // cardTypes is assigned only by a completed read, which is also what first
                    // clears UpdateUiFlag.
                    if (cardTypes[0].Checked)
                    {
                        M2RW.supportedCardType = 0;
                    }
                    else if (cardTypes[1].Checked)
                    {
                        M2RW.supportedCardType = 1;
                    }
                    else if (cardTypes[2].Checked)
                    {
                        M2RW.supportedCardType = 2;
                    }

                    // The address, block count and pass are taken from the text boxes only in
                    // memory auto-read mode. In UID mode M2RW keeps its earlier strings.
                    if (RfidMemoryAutoReadRadioButton.Checked)
                    {
                        M2RW.readPass = RfidReadingPassTextBox.Text;
                        M2RW.startAddress = RfidStartAddressTextBox.Text;
                        M2RW.readLength = RfidBlksToReadTextBox.Text;


                        // A result of -1 means the values are out of range; -2 means they are
                        // incompatible with each other. Both restore the saved values, show a
                        // warning and return before the worker starts. Any other result continues
                        // to the save.
                        int error = M2RW.checkAddressAndBlksToRead();
                        if (error == -1 || error == -2)
                        {
                            M2RW.magCardAutoRead = prevMagCardAutoRead;
                            M2RW.EMOn = prevEMOn;
                            M2RW.RFIDAutoRead = prevRFIDAutoRead;
                            M2RW.UIDAutoRead = prevUIDAutoRead;
                            M2RW.supportedCardType = prevSupportedCardType;
                        }
                        if (error == -1)
                        {

                            MessageBox.Show("The values for the Memory Auto-Read are out of range." + Environment.NewLine + Environment.NewLine +
                            "The \"ISO14443A-S50\" and \"ISO14443A-S70\" cards are read in sectors, with 4 blocks in each sector." + Environment.NewLine + Environment.NewLine +
                            "ISO14443A-S50 has 16 sectors (64 blocks maximum), while ISO14443A-S70 has 32 sectors (128 blocks maximum)." + Environment.NewLine + Environment.NewLine +
                            "When a Start Block Location has been specified, only the blocks within the same sector as the Start Block can be read, up to a maximum of 4 blocks." + Environment.NewLine +
                            "The start of a new sector starts at block addresses with multiples of 4 (0, 4, 8, 12, etc.)" + Environment.NewLine + Environment.NewLine +
                            "ISO15693 cards have no sectors and are only read in blocks, with a maximum of 28 blocks." + Environment.NewLine + Environment.NewLine +
                            "Please press the \"Help\" button or refer to the manual for more details.",
                            "Warning: Zenrator Device Management Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            return;
                        }
                        else if (error == -2)
                        {

                            MessageBox.Show("The values for the \"Start Block Location\" and \"Num. of Block(s) to Read\" are incompatible." + Environment.NewLine + Environment.NewLine +
                            "The \"ISO14443A-S50\" and \"ISO14443A-S70\" cards are read in sectors, with 4 blocks in each sector." + Environment.NewLine + Environment.NewLine +
                            "ISO14443A-S50 has 16 sectors (64 blocks maximum), while ISO14443A-S70 has 32 sectors (128 blocks maximum)." + Environment.NewLine + Environment.NewLine +
                            "When a Start Block Location has been specified, only the blocks within the same sector as the Start Block can be read, up to a maximum of 4 blocks." + Environment.NewLine +
                            "The start of a new sector starts at block addresses with multiples of 4 (0, 4, 8, 12, etc.)" + Environment.NewLine + Environment.NewLine +
                            "ISO15693 cards have no sectors and are only read in blocks, with a maximum of 28 blocks." + Environment.NewLine + Environment.NewLine +
                            "Please press the \"Help\" button or refer to the manual for more details.",
                            "Warning: Zenrator Device Management Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            return;
                        }
                    }

                    // Always true here, because the worker was created a few lines above and has
                    // not been started.
                    if (!comBWorker.IsBusy)
                    {
                        comBWorker.RunWorkerAsync(2000);    // Calls DoWork, passes the 2000ms as the parameter.
                    }
               
                }
            }

            /// <summary>
            /// Runs on the worker thread. It closes any shared port already open under this name
            /// and waits 500 ms. It then makes up to two open attempts, sleeping e.Argument after
            /// every failure, including the second. If both fail, about 500 + 2000 + 2000 = 4500 ms
            /// pass. The port is left open for the completion handler to use.
            /// </summary>
            private void comBWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                int i = 0;
                DraveDor.GlobalSerialPorts.GlobalSerialPort.CloseExistingPort(this.rwComName);
                System.Threading.Thread.Sleep(500);
                for (i = 0; i < 2; i++)
                {
                    M2RW.openPort(rwComName);
                    if (M2RW.isPortOpen())
                    {
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep((int)e.Argument);
                    }
                }
            }

            /// <summary>
            /// DoWork never reports progress, so this handler is never reached.
            /// </summary>
            private void comBWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
            }

            /// <summary>
            /// When the port opened, this writes the settings, closes the port and re-reads through
            /// UpdateUI(rwComName). That re-read sets UpdateUiFlag and disables the group box until
            /// the read finishes. When the port did not open, only an error is shown. The flag
            /// stays false and the edited control values remain.
            /// </summary>
            private void comBWorker_SaveRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                if (M2RW.isPortOpen())
                {
                    M2RW.setSettings();
                    M2RW.closePort();
                    UpdateUI(rwComName);
                    
                }

                else
                    MessageBox.Show("The settings were unable to be saved because the serial port to this device cannot be opened." +
                    "\r\rCheck if other programs are currently using the device, or re-plug the device back into the PC and try again.",
                    "Error: Zenrator Device Management Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            /// <summary>
            /// On an error it returns before re-enabling the group box and clearing UpdateUiFlag.
            /// The tab then stays disabled and UpdateSettings does nothing until a later read
            /// succeeds.
            /// </summary>
            private void comBWorker_GetRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                // Check if the result has an exception
                if (e.Error != null)
                {
                    MessageBox.Show("The RFID-HF-RW settings were unable to be retrieved: " + e.Error.Message,
                    "Error: Zenrator Device Management Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                if (e.Cancelled)
                {
                    return;
                }
                RfidRWSettingsGroupBox.Enabled = true;
                // When the port did not open, the warning is shown but the controls are still
                // filled from whatever M2RW already holds.
                if (M2RW.isPortOpen())
                {
                    M2RW.getReadableSettings();
                    M2RW.closePort();
                }
                else
                {
                    MessageBox.Show("The RFID-HF-RW settings were unable to be retrieved because the serial port to this device is unable to be opened." +
                    "\r\rCheck if other programs are currently using the device and press the \"Get Device Settings\" button, or re-plug the device back into the PC and try again.",
                    "Warning: Zenrator Device Management Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }

                RfidMagAutoReadCheckBox.Checked = M2RW.magCardAutoRead;
                RfidEMCheckBox.Checked = M2RW.EMOn;
                RfidAutoReadCheckBox.Checked = M2RW.RFIDAutoRead;
                RfidUIDAutoReadRadioButton.Checked = M2RW.UIDAutoRead;
                RfidMemoryAutoReadRadioButton.Checked = M2RW.MemoryAutoRead;
                // cardTypes is first assigned here, before UpdateUiFlag is cleared, so
                // UpdateSettings can index it safely.
                cardTypes = new RadioButton[] { RfidIsoS50RadioButton, RfidIsoS70RadioButton, RfidIso15693RadioButton };
                // Any value outside 0 to 2 falls back to S50, and the other two radios are
                // unchecked explicitly.
                if (M2RW.supportedCardType > 2 || M2RW.supportedCardType < 0)
                {
                    cardTypes[0].Checked = true;
                    cardTypes[1].Checked = false;
                    cardTypes[2].Checked = false;
                }
                else
                {
                    cardTypes[M2RW.supportedCardType].Checked = true;
                }

                // In UID mode the text boxes get fixed texts instead of the device's memory-read
                // values.
                if (RfidUIDAutoReadRadioButton.Checked)
                {
                    RfidStartAddressTextBox.Text = "0000";
                    RfidBlksToReadTextBox.Text = "01";
                    RfidReadingPassTextBox.Text = "FFFFFFFFFFFF";
                }
                else
                {
                    RfidStartAddressTextBox.Text = M2RW.startAddress;
                    RfidBlksToReadTextBox.Text = M2RW.readLength;
                    RfidReadingPassTextBox.Text = M2RW.readPass;
                }

                // The flag is cleared only after every control is filled. Change events raised
                // while filling the controls therefore cannot save anything. The save button is
                // disabled afterwards because filling the controls may have enabled it.
                UpdateUiFlag = false;
                btnSaveDeviceSettings.Enabled = false;
            }
        }

    //  Defines a check box for Zenrator RFID Feature - Auto Read Mode
    public class RfidSettingUiAutoReadCheckBox
    {
        /// <summary>
        /// Wraps one barcode register value so a list control can show it by name.
        /// </summary>
        private Mx5Manager.Mx5Settings.Mx5SettingBarcodeRegVal RegVal;

        public RfidSettingUiAutoReadCheckBox(Mx5Manager.Mx5Settings.Mx5SettingBarcodeRegVal RegVal)
        {
            this.RegVal = RegVal;
        }

        public Mx5Manager.Mx5Settings.Mx5SettingBarcodeRegVal REGVAL
        {
            get { return this.RegVal; }
        }

        public string NAME
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Both NAME and ToString return the name GetName gives for the register. List controls
        /// display items through ToString, so that name is what the user sees.
        /// </summary>
        public override string ToString()
        {
            return Mx5Manager.Mx5Settings.Mx5SettingBarcodeRegVal.GetName(this.RegVal.REG);
        }
    }

    }
}
