/*
 * Backs two nested parts of the main form: one takes a firmware package from disk to the device,
 * and one holds the controls and state for module settings. ModuleFwupUI loads the chosen file
 * into Fmd, checks it against HwId, and enables the update button only for a usable file. Upgrade
 * then starts a background worker that runs pre-upgrade, chunked download, three verify steps and
 * post-upgrade in order. The worker passes progress to the UI through UpgradeStage and
 * UpgradeResult, and the completion handler either reboots the module or restores the buttons.
 * ModuleSettingUI receives every control through its constructor and works on the client set by
 * BindClient.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DraveDor;
using DraveDor.Mx5Profile;
using CydaNex.CydaNexService;
using Mx5Manager.Mx5FIC;
using Mx5Manager.Mx5FMD;
using Mx5Manager.Mx5Settings;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        public partial class ModuleFwupUI
        {
            /// <summary>
            /// Reads the flasher counters setting from the client's application settings and shows
            /// it, but only when a flasher UI exists and the lookup returns a setting; otherwise
            /// nothing changes.
            /// </summary>
            public void InitFlasherUI()
            {
                if (FlasherSettingUi != null)
                {
                    Mx5SettingFlasherCounters flasher = (Mx5SettingFlasherCounters)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingFlasherCounters.SETTING_ID, Mx5SettingFlasherCounters.SETTING_NO));
                    if (flasher != null)
                    {
                        FlasherSettingUi.UpdateUI(flasher);
                    }
                }
            }

            /// <summary>
            /// Only reports whether a flasher UI is attached; it closes nothing and changes no
            /// state.
            /// </summary>
            public bool CloseFlasherUI()
            {
                return FlasherSettingUi != null;
            }

            /// <summary>
            /// Builds the hardware-ID fragment used to narrow the file dialog. It tries two sources
            /// in turn and returns an empty string when neither gives an ID. Browse(string) treats
            /// that empty result as "no filter".
            /// </summary>
            public string GetBrowseFilterString()
            {
                Mx5SettingHwId hwid = (Mx5SettingHwId)Mx5SettingFactory.GetSetting(CliClient.SYSSETTINGS, new Mx5SettingKey(Mx5SettingHwId.SETTING_ID, Mx5SettingHwId.SETTING_NO));
                if (hwid != null)
                {
                    // Wraps the decoded ID in dashes so the pattern matches only where the ID sits
                    // between dashes in a file name. For example, ID bytes reading "AB12" give
                    // "-AB12-".
                    return "-" + UTF8Encoding.UTF8.GetString(hwid.HWID) + "-";
                }
                // Fallback when the setting is missing: use the raw ID from the device.
                byte[] rawHwId = CliClient.RetrieveHwId();
                // Six bytes are needed because four characters are taken from offset 2, covering
                // bytes 2 through 5.
                if (rawHwId != null && rawHwId.Length >= 6)
                {
                    return "-" + UTF8Encoding.UTF8.GetString(rawHwId, 2, 4) + "-";
                }
                return string.Empty;
            }

            /// <summary>
            /// Opens the dialog without narrowing to a hardware ID.
            /// </summary>
            public void Browse()
            {
                Browse(string.Empty);
            }

            /// <summary>
            /// Sets up the file dialog and hands it to the private overload, which shows it and
            /// loads the file.
            /// </summary>
            public void Browse(string filter)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();

                openFileDialog.InitialDirectory = "C:\\Program Files (x86)\\MX5P-7.1_Device\\firmware";

                // A null or empty filter falls back to plain *.fmd. Otherwise the filter is placed
                // in the middle of the mask: "-AB12-" gives "*-AB12-*.fmd".
                if (filter == null || filter == string.Empty)
                {
                    openFileDialog.Filter = "All files (*.*)|*.*|FMD files (*.fmd)|*.fmd";
                }
                else
                {
                    openFileDialog.Filter = "All files (*.*)|*.*|FMD files (*" + filter + "*.fmd)|*" + filter + "*.fmd";
                }

                // Filter indexes are 1-based, so 2 preselects the FMD entry rather than "All
                // files".
                openFileDialog.FilterIndex = 2;
                // Makes the dialog put the process's current directory back after it closes.
                openFileDialog.RestoreDirectory = true;

                Browse(openFileDialog);
            }

            /// <summary>
            /// Shows the dialog and loads the chosen file. Fmd is set, and the update button
            /// enabled, only for a valid file that the current HwId supports or when HwId is null.
            /// </summary>
            private void Browse(OpenFileDialog openFileDialog)
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The button and labels are cleared before reading, so a file that fails to
                    // load or parse leaves them disabled and empty.
                    FwupUpdateFirmwareButton.Enabled = false;
                    FwupFmdFileInfo1Label.Text = "";
                    FwupFmdFileInfo2Label.Text = "";

                    try
                    {
                        filename = openFileDialog.FileName;

                        // The whole file is read into the firmware field, and Mx5FmdFile then
                        // parses that buffer. FileShare.None keeps other handles from opening the
                        // file while it is being read.
                        using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            firmware = new byte[fs.Length];
                            fs.Read(firmware, 0, (int)fs.Length);
                            fs.Close();
                        }

                        Mx5FmdFile fmd = new Mx5FmdFile(firmware);

                        if (fmd.VALID)
                        {
                            FwupFmdFileInfo1Label.Text = fmd.GetFileInfo1();
                            FwupFmdFileInfo2Label.Text = fmd.GetFileInfo2();
                            FwupFileTextBox.Text = Path.GetFileName(filename);

                            // The package description bytes are decoded as UTF-8 and shown as RTF.
                            FwupFirmwareDescriptionRichTextBox.Rtf = System.Text.Encoding.UTF8.GetString(fmd.DESC);

                            // An unsupported package still has its details shown, but Fmd is
                            // cleared and the update button stays disabled, so Upgrade cannot be
                            // started with it.
                            if (HwId != null && !fmd.Support(HwId))
                            {
                                Fmd = null;
                            }
                            else
                            {
                                Fmd = fmd;
                                FwupUpdateFirmwareButton.Enabled = true;
                            }
                        }
                        else
                        {
                            Fmd = null;
                            FwupFileTextBox.Text = "";
                            MessageBox.Show("Invalid FMD file!", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any read or parse exception only shows a message; the update button
                        // stays disabled from the step above.
                        MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                    }
                }
            }

            /// <summary>
            /// Starts an upgrade of the currently loaded Fmd. The parent and tab are stored for the
            /// completion handler, which reboots that module. All three firmware buttons stay
            /// disabled until the completion handler runs.
            /// </summary>
            public void Upgrade(GarneRixForm parent, string tab)
            {

                this.parent = parent;
                this.UpgradeModule = tab;

                FwupReactivateFirmwareButton.Enabled = false;
                FwupBrowseButton.Enabled = false;
                FwupUpdateFirmwareButton.Enabled = false;

                FwupProgressBar.ResetText();
                FwupProgressBar.Visible = true;
                FwupProgressBar.Style = ProgressBarStyle.Continuous;
                FwupProgressBar.Value = 0;
                FwupProgressBarInfo1Label.Text = "";
                FwupProgressBarInfo2Label.Text = "";

                // UpgradeDoWork sets the field to null at its end. A worker still present here is
                // disposed before a new one is made, so each run uses fresh handlers.
                if (UpgradeWorker == null)
                {
                    UpgradeWorker = new Mx5Worker(UpgradeDoWork, UpgradeWorkerProgressChanged, UpgradeWorkerRunWorkerCompleted);
                }
                else
                {
                    UpgradeWorker.Dispose();
                    UpgradeWorker = new Mx5Worker(UpgradeDoWork, UpgradeWorkerProgressChanged, UpgradeWorkerRunWorkerCompleted);
                }
                // Progress reporting must be on before the start, because UpgradeDoWork and the
                // verify thread both call ReportProgress.
                UpgradeWorker.WorkerReportsProgress = true;
                Mx5Worker.Start(UpgradeWorker);
            }

            /// <summary>
            /// Runs on its own background thread during Upgrade_Verifying2. It moves the bar
            /// forward at a pace set by verifyStageProgressIncrementTime.
            /// </summary>
            private void UpgradeVerifyingWait()
            {
                int i = 2;
                // The flag is reset by UpgradeDoWork before this thread starts, so a stale true
                // from a previous run cannot end this loop at once. The flag is only set to true
                // after Verifying2 returns.
                // The loop reports 3..97 while Upgrade_Verifying2 blocks, so the bar keeps moving
                // during the verify stage. It stops early once verifyStageThreadForceClose is set,
                // and 98 is then reported by UpgradeDoWork after success.
                while (i++ < 97 && !verifyStageThreadForceClose)
                {
                    Thread.Sleep(verifyStageProgressIncrementTime);
                    UpgradeWorker.ReportProgress(i);
                }
            }

            /// <summary>
            /// Runs on the worker thread. Each stage runs only if the previous one succeeded, and
            /// UpgradeResult carries the final outcome to the completion handler. UpgradeStage
            /// tells the progress handler which label text to show.
            /// </summary>
            private void UpgradeDoWork(object sender, DoWorkEventArgs e)
            {
                UpgradeStage = 0;

                UpgradeResult = CliClient.PreUpgrade(Fmd);
                UpgradeWorker.ReportProgress(1);
                if (UpgradeResult)
                {
                    // Ceiling division into 2048-byte chunks. For example, 5000 bytes give
                    // 5000/2048 = 2, and 2*2048 = 4096 < 5000 raises it to 3 chunks.
                    int loopcount = Fmd.DATA.Length / 2048;
                    if ((loopcount * 2048) < Fmd.DATA.Length)
                    {
                        loopcount++;
                    }

                    for (int i = 0; i < loopcount; i++)
                    {
                        // The last chunk holds only the remainder. With 5000 bytes, the offsets
                        // are 0, 2048 and 4096, and the lengths are 2048, 2048 and 904.
                        int len = Fmd.DATA.Length - i * 2048;
                        if (len > 2048)
                        {
                            len = 2048;
                        }

                        UpgradeResult = CliClient.Upgrade_Downloading(Fmd, (uint)(i * 2048), len);

                        if (!UpgradeResult)
                        {
                            break; //exit loop, upgrade failed.
                        }
                        else
                        {
                            // Progress is based on chunks already started, offset by one. With 3
                            // chunks the reports are 1, 34 and 67. The cap at 98 keeps the value
                            // at or below 99 during download.
                            int progress = i * 100 / loopcount;
                            if (progress > 98)
                            {
                                progress = 98;
                            }

                            UpgradeWorker.ReportProgress(progress + 1);
                        }
                    }

                    if (UpgradeResult)
                    {
                        UpgradeStage = 1;

                        // Reporting 0 after the stage switch restarts the bar under the
                        // "Verifying" label.
                        UpgradeWorker.ReportProgress(0);
                        UpgradeResult = CliClient.Upgrade_Verifying1(Fmd);
                        if (UpgradeResult)
                        {
                            UpgradeWorker.ReportProgress(1);
                            // A negative speed from the configuration means no usable value, so a
                            // fixed fallback is used instead.
                            int speed = XmlConfig.GetDeviceDownloadSpeed(CliClient.DEVICE.HWID);
                            if (speed < 0)
                            {
                                speed = 1568;
                            }
                            // Spreads the expected transfer time (length/speed seconds) over the
                            // 97 ticks of UpgradeVerifyingWait. For example, 97000 bytes at 1000
                            // give 1000 ms per tick. The long cast keeps length*1000 from
                            // overflowing int for files above about 2.1 million bytes.
                            verifyStageProgressIncrementTime = (int)((long)Fmd.DATA.Length * 1000 / speed / 97);

                            // The timeout is the expected transfer time plus 60 seconds. The
                            // integer division happens first: 97000 bytes at 1000 give
                            // 97*1000+60000 = 157000 ms.
                            verifyStageTimeoutTimeMs = Fmd.DATA.Length / speed * 1000 + 60000;
                            verifyStageThreadForceClose = false;
                            // A background thread, so it cannot keep the process alive if the app
                            // exits during verification.
                            thread = new Thread(UpgradeVerifyingWait);
                            thread.IsBackground = true;
                            thread.Start();

                            UpgradeResult = CliClient.Upgrade_Verifying2(Fmd, verifyStageTimeoutTimeMs);

                            // Setting the flag and then joining stops the tick thread before any
                            // further ReportProgress calls. Without this, its late ticks could
                            // overwrite the 98 and 99 reports.
                            verifyStageThreadForceClose = true;
                            thread.Join();

                            if (UpgradeResult)
                            {
                                UpgradeWorker.ReportProgress(98);
                                UpgradeResult = CliClient.Upgrade_Verifying3(Fmd);
                                if (UpgradeResult)
                                {
                                    UpgradeWorker.ReportProgress(99);
                                    UpgradeResult = CliClient.PostUpgrade(Fmd);
                                }
                            }
                        }
                    }
                }
                // Stage 2 and 100 are reported whether the upgrade succeeded or not. Stage 2
                // clears the labels.
                UpgradeStage = 2;
                UpgradeWorker.ReportProgress(100);
                Mx5Worker.Stop(UpgradeWorker);
                UpgradeWorker = null;
            } //UpgradeDoWork

            /// <summary>
            /// Runs after the worker finishes. On success it hands over to the parent's reboot and
            /// returns with the firmware buttons still disabled. On failure it re-enables browsing
            /// and both erase buttons, but update and reactivate stay disabled.
            /// </summary>
            private void UpgradeWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                FwupProgressBar.Visible = false;
                parent.EnableBackButton();
                if (UpgradeResult)
                {
                    if (parent != null)
                    {//auto reboot, if (Upgrade module == Reboot module) then reboot.
                        parent.Reboot(UpgradeModule);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Module upgrade Failed!", "Upgrade", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    FwupBrowseButton.Enabled = true;
                    parent.EraseAllButton.Enabled = true;
                    parent.EraseAllButton2.Enabled = true;
                }
            }

            /// <summary>
            /// Copies the reported percent to the bar and labels. The close button is enabled
            /// during download and disabled during verification.
            /// </summary>
            private void UpgradeWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                this.FwupProgressBar.Value = e.ProgressPercentage;
                if (UpgradeStage == 0)
                {
                    parent.DeviceSettingsCloseButton.Enabled = true;
                    this.FwupProgressBarInfo1Label.Text = "Step 1 of 2: Downloading";
                    this.FwupProgressBarInfo2Label.Text = this.FwupProgressBar.Value.ToString() + "%";
                }
                else
                    if (UpgradeStage == 1)
                    {
                        parent.DeviceSettingsCloseButton.Enabled = false;
                        this.FwupProgressBarInfo1Label.Text = "Step 2 of 2: Verifying";
                        this.FwupProgressBarInfo2Label.Text = this.FwupProgressBar.Value.ToString() + "%";
                    }
                    else
                    {
                        this.FwupProgressBarInfo1Label.Text = "";
                        this.FwupProgressBarInfo2Label.Text = "";
                    }
            }
        }

        public partial class ModuleSettingUI
        {
            /// <summary>
            /// Configuration handed in by the constructor.
            /// </summary>
            private Mx5XmlConfig XmlConfig;

            /// <summary>
            /// References to controls owned by the form. Each one is supplied by the constructor,
            /// and this class only reads and changes them.
            /// </summary>
            TabPage ModuleTabPage = null;             						///ms_module_tp               
            TabControl DeviceTabControl = null;       						///ms_tc
            GroupBox ModuleInformationGroupBox = null;						///ms_gp
            Label ModuleInformation1Label = null;           						///ms_info1_lbl
            Label ModuleInformation2Label = null;           						///ms_info2_lbl
            GroupBox ControlOptionsGroupBox = null;   						///ms_gp
            GroupBox DeviceOutputControlGroupBox = null;						///ms_gp
            ComboBox EmEncryptionComboBox = null;      			   			///ms_dev_em_enc_cb		   
            ComboBox BarcodeEncryptionComboBox = null;  					        ///ms_dev_bc_enc_cb
            ComboBox EmChannelComboBox = null;      			   			///ms_dev_em_chn_cb		   
            ComboBox BarcodeChannelComboBox = null;  					        ///ms_dev_bc_chn_cb
            CheckBox EmCheckBox = null;        						///ms_dev_em_cb				  
            CheckBox BarcodeCheckBox = null;
            ComboBox IButtonEncryptionComboBox = null; 					///ms_dev_ib_enc_cb	              
            ComboBox SmartCardEncryptionComboBox = null;				///ms_dev_sc_enc_cb
            ComboBox RfidEncryptionComboBox = null;					///ms_dev_ri_enc_cb
            ComboBox MsrEncryptionComboBox = null;					///ms_dev_ms_enc_cb
            ComboBox IButtonChannelComboBox = null; 					///ms_dev_ib_chn_cb	              
            ComboBox SmartCardChannelComboBox = null;					///ms_dev_sc_chn_cb
            ComboBox RfidChannelComboBox = null;					///ms_dev_ri_chn_cb
            ComboBox MsrChannelComboBox = null;					///ms_dev_ms_chn_cb 
            CheckBox IButtonCheckBox = null;          					///ms_dev_ib_cb
            CheckBox SmartCardCheckBox = null;
            CheckBox RfidCheckBox = null;
            CheckBox MsrCheckBox = null;
            GroupBox IndependantUsbModulesGroupBox = null;					///ms_gp
            GroupBox UsbChannelSelectorGroupBox = null;					///ms_gp
            ComboBox UsbChannelSelectorComboBox = null;					///ms_ch_cb
            GroupBox AllCurrentUsbChannelsUsedGroupBox = null;				///ms_gp
            GroupBox GeneralGroupBox = null;							///ms_gp
            CheckBox ExternalTriggerButtonCheckBox = null;				///ms_gn_etb_cb
            CheckBox CardSlotSensorCheckBox = null;					///ms_gn_csh_cb
            CheckBox LedOnCheckBox = null;							///ms_gn_led_on_cb
            CheckBox EnableAddOnCableCheckBox = null;					///ms_gn_acd_cb
            CheckBox SoundOnCheckBox = null;							///ms_gn_snd_on_cb
            CheckBox ExtendedBeepCheckBox = null;					///ms_gn_ext_bp_cb
            GroupBox CharacterCaseGroupBox = null;						///ms_gp
            RadioButton LowerRadioButton = null;						///ms_gn_low_rb
            RadioButton AsIsRadioButton = null;						///ms_gn_aao_rb
            RadioButton UpperRadioButton = null;						///ms_gn_upr_rb
            Label AllCurrentUsbChannelsUsedLabel = null;					///ms_ch_lbl
            ComboBox ChannelInfoComboBox = null;						///ms_ch_cb
            Button btnSaveDeviceSettings = null;
            Button btnQuickSettings = null;
            Button btnGetCurrentSettings = null;

            /// <summary>
            /// Null until BindClient is called. UpdateSaveButton and GetSetting dereference it, so
            /// BindClient must come first.
            /// </summary>
            CydaNexClient CliClient = null;
            Mx5SRLProfile SrlProfile = null;
            /// <summary>
            /// Set to null by the constructor; nothing shown here reads or writes them.
            /// </summary>
            byte[] gBlock1 = null;
            byte[] gBlock2 = null;
            byte[] gBlock3 = null;
            /// <summary>
            /// State flags that the constructor resets. NewFwFlag and RebootFlag are exposed
            /// read-only through NEWFWFLAG and REBOOTFLAG.
            /// </summary>
            bool InitFlag = true;
            int RebootFlag = 0;
            bool NewFwFlag = false;
            bool LoadFactoryDefault = false;
            bool wasFlashed = false;
            bool wasChannelChanged = false;
            bool srlOutputChanged = false;

            /// <summary>
            /// Per-device setting pages. A null entry means that page was not supplied, and the
            /// *TabPagePresent properties report it.
            /// </summary>
            MsrSettingUI MsrSettingUi = null;
            SrlMsrSettingUI SrlMsrSettingUi = null;
            BarcodeSettingUI BarcodeSettingUi = null;
            SrlBarcodeSettingUI SrlBarcodeSettingUi = null;
            RfidSettingUI RfidSettingUi = null;
            RfidRWSettingUI RfidRWSettingUi = null;
            SrlRfidSettingUI SrlRfidSettingUi = null;
            ScSettingUI ScSettingUi = null;
            EmSettingUI EmSettingUi = null;
            TestSettingUI TestSettingUi = null;
            SrlTestSettingUI SrlTestSettingUi = null;
            BluetoothSettingUI BluetoothSettingUi = null;
            /// <summary>
            /// Starts null and is set to null again by the constructor.
            /// </summary>
            Mx5FicManager FicManager = null;

            public CydaNexClient GetClient()
            {
                return this.CliClient;
            }

            /// <summary>
            /// Stores the given configuration, controls and setting pages, and puts
            /// client-dependent state back to empty. SrlTestSettingUi has no parameter and stays
            /// null. BluetoothSettingUi is always set to null here. Nothing is read from the device
            /// until a client is bound.
            /// </summary>
            public ModuleSettingUI(Mx5XmlConfig XmlConfig,
                //OLD ms_dev
                TabPage ModuleTabPage, //ms_module_tp            

                //OLD g_ByDeviceSettings
                TabControl DeviceTabControl, //ms_tc
                GroupBox ModuleInformationGroupBox, //ms_gp
                Label ModuleInformation1Label, //ms_info1_lbl
                Label ModuleInformation2Label, //ms_info2_lbl
                GroupBox ControlOptionsGroupBox, //ms_gp
                GroupBox DeviceOutputControlGroupBox, //ms_gp
                ComboBox EmEncryptionComboBox, //ms_dev_em_enc_cb
                ComboBox BarcodeEncryptionComboBox,  //ms_dve_bc_enc_cb
                ComboBox EmChannelComboBox, //ms_dev_em_chn_cb
                ComboBox BarcodeChannelComboBox,  //ms_dve_bc_chn_cb
                CheckBox EmCheckBox, //ms_dev_em_cb
                CheckBox BarcodeCheckBox,
                ComboBox IButtonEncryptionComboBox, //ms_dev_ib_enc_cb
                ComboBox SmartCardEncryptionComboBox, //ms_dev_sc_enc_cb
                ComboBox RfidEncryptionComboBox, //ms_dev_ri_enc_cb
                ComboBox MsrEncryptionComboBox, //ms_dev_ms_enc_cb
                ComboBox IButtonChannelComboBox, //ms_dev_ib_chn_cb
                ComboBox SmartCardChannelComboBox, //ms_dev_sc_chn_cb
                ComboBox RfidChannelComboBox, //ms_dev_ri_chn_cb
                ComboBox MsrChannelComboBox, //ms_dev_ms_chn_cb
                CheckBox IButtonCheckBox, //ms_dev_ib_cb
                CheckBox SmartCardCheckBox,
                CheckBox RfidCheckBox,
                CheckBox MsrCheckBox,
                GroupBox IndependantUsbModulesGroupBox, //ms_gp
                GroupBox UsbChannelSelectorGroupBox, //ms_gp
                ComboBox UsbChannelSelectorComboBox, //ms_ch_cb
                GroupBox AllCurrentUsbChannelsUsedGroupBox, //ms_gp
                GroupBox GeneralGroupBox, //ms_gp
                CheckBox ExternalTriggerButtonCheckBox, //ms_gn_etb_cb
                CheckBox CardSlotSensorCheckBox, //ms_gn_csh_cb
                CheckBox LedOnCheckBox, //ms_gn_led_on_cb
                CheckBox EnableAddOnCableCheckBox, //ms_gn_acd_cb
                CheckBox SoundOnCheckBox, //ms_gn_snd_on_cb
                CheckBox ExtendedBeepCheckBox, //ms_gn_ext_bp_cb
                GroupBox CharacterCaseGroupBox, //ms_gp
                RadioButton LowerRadioButton, //ms_gn_low_rb
                RadioButton AsIsRadioButton, //ms_gn_aao_rb
                RadioButton UpperRadioButton, //ms_gn_upr_rb
                Label AllCurrentUsbChannelsUsedLabel, //ms_ch_lbl
                ComboBox ChannelInfoComboBox, //ms_ch_cb
                Button btnSaveNewSettings,
                Button btnQuickSettings,
                Button btnGetCurrentSettings,
                MsrSettingUI MsrSettingUi,
                SrlMsrSettingUI SrlMsrSettingUi,
                BarcodeSettingUI BarcodeSettingUi,
                SrlBarcodeSettingUI SrlBarcodeSettingUi,
                RfidSettingUI RfidSettingUi,
                RfidRWSettingUI RfidRWSettingUi,
                SrlRfidSettingUI SrlRfidSettingUi,
                ScSettingUI ScSettingUi,
                EmSettingUI EmSettingUi,
                TestSettingUI TestSettingUi)
            {
                //OLD ms_dev
                this.XmlConfig = XmlConfig;
                this.ModuleTabPage = ModuleTabPage; //ms_module_tp  

                //OLD g_ByDeviceSettings
                this.DeviceTabControl = DeviceTabControl; //ms_tc
                this.ModuleInformationGroupBox = ModuleInformationGroupBox; //ms_gp
                this.ModuleInformation1Label = ModuleInformation1Label; //ms_info1_lbl
                this.ModuleInformation2Label = ModuleInformation2Label; //ms_info2_lbl
                this.ControlOptionsGroupBox = ControlOptionsGroupBox; //ms_gp
                this.DeviceOutputControlGroupBox = DeviceOutputControlGroupBox; //ms_gp
                this.EmEncryptionComboBox = EmEncryptionComboBox; //ms_dev_em_enc_cb
                this.BarcodeEncryptionComboBox = BarcodeEncryptionComboBox; //ms_dev_bc_enc_cb
                this.EmChannelComboBox = EmChannelComboBox; //ms_dev_em_chn_cb
                this.BarcodeChannelComboBox = BarcodeChannelComboBox; //ms_dev_bc_chn_cb
                this.EmCheckBox = EmCheckBox; //ms_dev_em_cb
                this.BarcodeCheckBox = BarcodeCheckBox;
                this.IButtonEncryptionComboBox = IButtonEncryptionComboBox; //ms_dev_ib_enc_cb
                this.SmartCardEncryptionComboBox = SmartCardEncryptionComboBox; //ms_dev_sc_enc_cb
                this.RfidEncryptionComboBox = RfidEncryptionComboBox; //ms_dev_ri_enc_cb
                this.MsrEncryptionComboBox = MsrEncryptionComboBox; //ms_dev_ms_enc_cb
                this.IButtonChannelComboBox = IButtonChannelComboBox; //ms_dev_ib_chn_cb
                this.SmartCardChannelComboBox = SmartCardChannelComboBox; //ms_dev_sc_chn_cb
                this.RfidChannelComboBox = RfidChannelComboBox; //ms_dev_ri_chn_cb
                this.MsrChannelComboBox = MsrChannelComboBox; //ms_dev_ms_chn_cb
                this.IButtonCheckBox = IButtonCheckBox; //ms_dev_ib_cb
                this.SmartCardCheckBox = SmartCardCheckBox;
                this.RfidCheckBox = RfidCheckBox;
                this.MsrCheckBox = MsrCheckBox;
                this.IndependantUsbModulesGroupBox = IndependantUsbModulesGroupBox; //ms_gp
                this.UsbChannelSelectorGroupBox = UsbChannelSelectorGroupBox; //ms_gp
                this.UsbChannelSelectorComboBox = UsbChannelSelectorComboBox; //ms_ch_cb
                this.AllCurrentUsbChannelsUsedGroupBox = AllCurrentUsbChannelsUsedGroupBox; //ms_gp
                this.GeneralGroupBox = GeneralGroupBox; //ms_gp
                this.ExternalTriggerButtonCheckBox = ExternalTriggerButtonCheckBox; //ms_gn_etb_cb
                this.CardSlotSensorCheckBox = CardSlotSensorCheckBox; //ms_gn_csh_cb
                this.LedOnCheckBox = LedOnCheckBox; //ms_gn_led_on_cb
                this.EnableAddOnCableCheckBox = EnableAddOnCableCheckBox; //ms_gn_acd_cb
                this.SoundOnCheckBox = SoundOnCheckBox; //ms_gn_snd_on_cb
                this.ExtendedBeepCheckBox = ExtendedBeepCheckBox; //ms_gn_ext_bp_cb
                this.CharacterCaseGroupBox = CharacterCaseGroupBox; //ms_gp
                this.LowerRadioButton = LowerRadioButton; //ms_gn_low_rb
                this.AsIsRadioButton = AsIsRadioButton; //ms_gn_aao_rb
                this.UpperRadioButton = UpperRadioButton; //ms_gn_upr_rb
                this.AllCurrentUsbChannelsUsedLabel = AllCurrentUsbChannelsUsedLabel; //ms_ch_lbl
                this.ChannelInfoComboBox = ChannelInfoComboBox; //ms_ch_cb
                this.btnSaveDeviceSettings = btnSaveNewSettings;
                this.btnQuickSettings = btnQuickSettings;
                this.btnGetCurrentSettings = btnGetCurrentSettings;
                // Client-related state starts empty; BindClient supplies the client afterwards.
                this.CliClient = null;
                this.SrlProfile = null;
                this.gBlock1 = null;
                this.gBlock2 = null;
                this.gBlock3 = null;
                this.FicManager = null;
                this.InitFlag = true;
                this.RebootFlag = 0;
                this.NewFwFlag = false;
                this.LoadFactoryDefault = false;
                this.wasFlashed = false;
                this.srlOutputChanged = false;
                this.MsrSettingUi = MsrSettingUi;
                this.SrlMsrSettingUi = SrlMsrSettingUi;
                this.BarcodeSettingUi = BarcodeSettingUi;
                this.SrlBarcodeSettingUi = SrlBarcodeSettingUi;
                this.RfidSettingUi = RfidSettingUi;
                this.RfidRWSettingUi = RfidRWSettingUi;
                this.SrlRfidSettingUi = SrlRfidSettingUi;
                this.ScSettingUi = ScSettingUi;
                this.EmSettingUi = EmSettingUi;
                this.TestSettingUi = TestSettingUi;
                this.BluetoothSettingUi = null;

            }

            /// <summary>
            /// Read-only views of the flags. Nothing in this class changes them after construction.
            /// </summary>
            public bool NEWFWFLAG { get { return NewFwFlag; } }
            public int REBOOTFLAG { get { return RebootFlag; } }

            public TabControl getDeviceTabControl()
            {
                return this.DeviceTabControl;
            }

            /// <summary>
            /// Replaces the client that the settings lookups and the save-button check use.
            /// </summary>
            public void BindClient(CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
            }

            /// <summary>
            /// Save and Quick Settings are always opposite: Save is enabled exactly when the client
            /// reports unsaved changes, and Quick Settings only when there are none.
            /// </summary>
            public void UpdateSaveButton()
            {
                this.btnSaveDeviceSettings.Enabled = CliClient.SettingsChanged();
                this.btnQuickSettings.Enabled = !btnSaveDeviceSettings.Enabled;
            }

            /// <summary>
            /// Clears the channel label and selector, then does the same for each of the six device
            /// rows. The checkbox is disabled and unchecked, the channel list is emptied and
            /// disabled, and the encryption box is disabled with its items kept. Both information
            /// labels are cleared last.
            /// </summary>
            private void CleanUpUI()
            {

                AllCurrentUsbChannelsUsedLabel.Text = "";
                UsbChannelSelectorComboBox.Items.Clear();
                UsbChannelSelectorComboBox.SelectedItem = null;

                MsrCheckBox.Enabled = false;
                MsrCheckBox.Checked = false;
                MsrChannelComboBox.Items.Clear();
                MsrChannelComboBox.Text = "";
                MsrChannelComboBox.SelectedItem = null;
                MsrChannelComboBox.Enabled = false;
                MsrEncryptionComboBox.Enabled = false;

                RfidCheckBox.Enabled = false;
                RfidCheckBox.Checked = false;
                RfidChannelComboBox.Items.Clear();
                RfidChannelComboBox.Text = "";
                RfidChannelComboBox.SelectedItem = null;
                RfidChannelComboBox.Enabled = false;
                RfidEncryptionComboBox.Enabled = false;

                SmartCardCheckBox.Enabled = false;
                SmartCardCheckBox.Checked = false;
                SmartCardChannelComboBox.Items.Clear();
                SmartCardChannelComboBox.Text = "";
                SmartCardChannelComboBox.SelectedItem = null;
                SmartCardChannelComboBox.Enabled = false;
                SmartCardEncryptionComboBox.Enabled = false;

                IButtonCheckBox.Enabled = false;
                IButtonCheckBox.Checked = false;
                IButtonChannelComboBox.Items.Clear();
                IButtonChannelComboBox.Text = "";
                IButtonChannelComboBox.SelectedItem = null;
                IButtonChannelComboBox.Enabled = false;
                IButtonEncryptionComboBox.Enabled = false;

                BarcodeCheckBox.Enabled = false;
                BarcodeCheckBox.Checked = false;
                BarcodeChannelComboBox.Items.Clear();
                BarcodeChannelComboBox.Text = "";
                BarcodeChannelComboBox.SelectedItem = null;
                BarcodeChannelComboBox.Enabled = false;
                BarcodeEncryptionComboBox.Enabled = false;

                EmCheckBox.Enabled = false;
                EmCheckBox.Checked = false;
                EmChannelComboBox.Items.Clear();
                EmChannelComboBox.Text = "";
                EmChannelComboBox.SelectedItem = null;
                EmChannelComboBox.Enabled = false;
                EmEncryptionComboBox.Enabled = false;

                ModuleInformation1Label.Text = "";
                ModuleInformation2Label.Text = "";
            }

            /// <summary>
            /// Each of these properties is true only when its setting page was passed to the
            /// constructor as non-null.
            /// </summary>
            public bool BarcodeTabPagePresent
            {
                get { return BarcodeSettingUi != null; }
            }

            public bool RfidTabPagePresent
            {
                get { return RfidSettingUi != null; }
            }
            public bool EmTabPagePresent
            {
                get { return EmSettingUi != null; }
            }

            public bool SrlBarcodeTabPagePresent
            {
                get { return SrlBarcodeSettingUi != null; }
            }

            public bool SrlRfidTabPagePresent
            {
                get { return SrlRfidSettingUi != null; }
            }

            public bool SrlMsrTabPagePresent
            {
                get { return SrlMsrSettingUi != null; }
            }

            /// <summary>
            /// Compares the selected tab with the module page by reference.
            /// </summary>
            public bool isModuleTabSelected()
            {
                if (this.DeviceTabControl.SelectedTab == this.ModuleTabPage)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Looks up a setting by id and number in the client's application settings and returns
            /// whatever the factory gives, including null.
            /// </summary>
            public Mx5Setting GetSetting(ushort Id, ushort No)
            {
                return Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Id, No));
            }
        }
    }
}
