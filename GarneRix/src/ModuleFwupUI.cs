/*
 * Holds the firmware-update tab's controls and resets and fills them for whichever module client
 * is bound. The constructor only stores the controls, configuration and flasher settings, leaving
 * the client, hardware ID and firmware data null. BindClient supplies the client, and InitUI must
 * follow: it reads the hardware ID, clears the tab through CleanUpUI, fills device details through
 * UpdateUI and repaints. UpdateUI appends to the device label, so it relies on CleanUpUI having
 * emptied it first.
 */
using System.Text;
using System.Windows.Forms;
using DraveDor;
using CydaNex.CydaNexService;
using Mx5Manager.Mx5FMD;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        // <=== MODULE SETTING / FWUP ===> //

        public partial class ModuleFwupUI
        {
            /// <summary>
            /// Used by UpdateUI to look up the device name for the hardware ID.
            /// </summary>
            private Mx5XmlConfig XmlConfig;

            /// <summary>
            /// Null until BindClient runs; while it is null, InitUI reads no hardware ID and
            /// UpdateUI leaves the labels blank.
            /// </summary>
            private CydaNexClient CliClient;

            private TabPage FwupTabPage;
            private GroupBox FwupFirmwareDescriptionGroupBox;
            private RichTextBox FwupFirmwareDescriptionRichTextBox;
            private GroupBox FwupFirmwareUpdateGroupBox;
            private ProgressBar FwupProgressBar;
            private Label FwupFmdFileInfo1Label;
            private Label FwupFmdFileInfo2Label;
            private Button FwupUpdateFirmwareButton;
            private TextBox FwupFileTextBox;
            private Button FwupBrowseButton;
            private GroupBox FwupDeviceInformationGroupBox;
            private Label FwupDeviceInformationLabel;
            private GroupBox FwupCurrentFirmwareInformationGroupBox;
            private Button FwupReactivateFirmwareButton;
            private Label FwupCurrentFirmwareInformationLabel;
            private Label FwupProgressBarInfo1Label;
            private Label FwupProgressBarInfo2Label;

            private FlasherSettingUI FlasherSettingUi;

            private string filename;
            private byte[] firmware;

            /// <summary>
            /// Exposed read-only through FMD and cleared back to null by CleanUpUI on every InitUI.
            /// </summary>
            private Mx5FmdFile Fmd;

            /// <summary>
            /// Hardware ID of the bound module, taken from the client's device record, or fetched
            /// from the module when that record holds null; UpdateUI shows nothing while it is
            /// null.
            /// </summary>
            private byte[] HwId;

            private Mx5Worker UpgradeWorker;
            /// <summary>
            /// CleanUpUI calls Abort on it and then sets it to null, so a later InitUI skips the
            /// abort.
            /// </summary>
            private System.Threading.Thread thread;

            private bool UpgradeResult;
            //0 - downloading, 1 - verifying, 2 - done
            private int UpgradeStage;

            private bool verifyStageThreadForceClose;
            private int verifyStageProgressIncrementTime;
            private int verifyStageTimeoutTimeMs;

            private GarneRixForm parent;

            //holds the tab to reboot into
            private string UpgradeModule;

            /// <summary>
            /// Stores its arguments and nothing else; everything tied to a device or a firmware
            /// file starts null, so BindClient and InitUI must run before the tab shows device
            /// details.
            /// </summary>
            public ModuleFwupUI(
                Mx5XmlConfig XmlConfig,
                TabPage FwupTabPage,
                GroupBox FwupFirmwareDescriptionGroupBox,
                RichTextBox FwupFirmwareDescriptionRichTextBox,
                GroupBox FwupFirmwareUpdateGroupBox,
                ProgressBar FwupProgressBar,
                Label FwupFmdFileInfo1Label,
                Label FwupFmdFileInfo2Label,
                Button FwupUpdateFirmwareButton,
                TextBox FwupFileTextBox,
                Button FwupBrowseButton,
                GroupBox FwupDeviceInformationGroupBox,
                Label FwupDeviceInformationLabel,
                GroupBox FwupCurrentFirmwareInformationGroupBox,
                Button FwupReactivateFirmwareButton,
                Label FwupCurrentFirmwareInformationLabel,
                Label FwupProgressBarInfo1Label,
                Label FwupProgressBarInfo2Label,
                FlasherSettingUI FlasherSettingUi)
            {
                this.XmlConfig = XmlConfig;

                this.FwupTabPage = FwupTabPage;
                this.FwupFirmwareDescriptionGroupBox = FwupFirmwareDescriptionGroupBox;
                this.FwupFirmwareDescriptionRichTextBox = FwupFirmwareDescriptionRichTextBox;
                this.FwupFirmwareUpdateGroupBox = FwupFirmwareUpdateGroupBox;
                this.FwupProgressBar = FwupProgressBar;
                this.FwupFmdFileInfo1Label = FwupFmdFileInfo1Label;
                this.FwupFmdFileInfo2Label = FwupFmdFileInfo2Label;
                this.FwupUpdateFirmwareButton = FwupUpdateFirmwareButton;
                this.FwupFileTextBox = FwupFileTextBox;
                this.FwupBrowseButton = FwupBrowseButton;
                this.FwupDeviceInformationGroupBox = FwupDeviceInformationGroupBox;
                this.FwupDeviceInformationLabel = FwupDeviceInformationLabel;
                this.FwupCurrentFirmwareInformationGroupBox = FwupCurrentFirmwareInformationGroupBox;
                this.FwupReactivateFirmwareButton = FwupReactivateFirmwareButton;
                this.FwupCurrentFirmwareInformationLabel = FwupCurrentFirmwareInformationLabel;
                this.FwupProgressBarInfo1Label = FwupProgressBarInfo1Label;
                this.FwupProgressBarInfo2Label = FwupProgressBarInfo2Label;
                this.FlasherSettingUi = FlasherSettingUi;

                this.UpgradeWorker = null;
                this.CliClient = null;

                this.filename = null;
                this.firmware = null;
                this.Fmd = null;
                this.HwId = null;

                this.parent = null;
                this.UpgradeModule = null;
            }

            /// <summary>
            /// Returns null after any CleanUpUI, so callers must expect no loaded file.
            /// </summary>
            public Mx5FmdFile FMD
            {
                get { return Fmd; }
            }

            /// <summary>
            /// Only stores the client; the tab is not refreshed until InitUI is called.
            /// </summary>
            public void BindClient(CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
            }

            public void InitUI()
            {
                if (CliClient != null)
                {
                    // The cached ID on the device record is preferred, and the module is only
                    // queried when it is null; if both are null, UpdateUI returns early and the
                    // device labels stay empty.
                    this.HwId = CliClient.DEVICE.HWID;

                    if (HwId == null)
                    {
                        this.HwId = CliClient.RetrieveHwId();
                    }
                }

                // CleanUpUI has to run before UpdateUI because UpdateUI appends with +=; without
                // the clear, each InitUI would repeat the name, ID and PID in the same label.
                this.CleanUpUI();
                this.UpdateUI();
                // Forces an immediate repaint so the reset and new values show at once.
                this.FwupTabPage.Update();
            }

            private void CleanUpUI()
            {
                // Aborts any timed verification wait still running from a previous upgrade before
                // the UI is reset.
                if (thread != null) { thread.Abort(); }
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

                // After a reset the update button is visible but disabled, while browsing stays
                // enabled.
                FwupUpdateFirmwareButton.Visible = true;
                FwupUpdateFirmwareButton.Enabled = false;

                FwupReactivateFirmwareButton.Visible = false;
                FwupReactivateFirmwareButton.Enabled = false;

                FwupProgressBarInfo1Label.Text = "";
                FwupProgressBarInfo2Label.Text = "";

                FwupBrowseButton.Enabled = true;

                // Clearing the file and setting stage 0 and result false means the next upgrade
                // starts from the downloading stage with no leftover outcome.
                Fmd = null;
                UpgradeStage = 0;
                UpgradeResult = false;
            }

            public void UpdateUI()
            {
                // Leaves the labels as CleanUpUI blanked them when no client is bound or no
                // hardware ID could be obtained.
                if (this.CliClient == null || this.HwId == null)
                {
                    return;
                }

                this.FwupDeviceInformationLabel.Text += "Name:  " + this.XmlConfig.GetDeviceName(this.HwId);
                // The raw hardware ID bytes are shown as UTF-8 text.
                this.FwupDeviceInformationLabel.Text += "              Hardware ID: " + Encoding.UTF8.GetString(this.HwId);
                // VIDPID is parsed as a hex string and only its low 16 bits are kept, printed as
                // four uppercase hex digits; for example "12345678" gives 0x12345678 & 0xFFFF =
                // 0x5678, shown as "5678".
                this.FwupDeviceInformationLabel.Text += "              PID: " + (System.Convert.ToInt32(this.CliClient.VIDPID, 16) & 0xFFFF).ToString("X4");

                // A module in its bootloader can be sent back to its application without an update.
                if (this.CliClient.ISBOOTLOAD)
                {
                    // Only in bootloader mode is the reactivate button shown and enabled;
                    // otherwise it stays hidden and the firmware label stays empty from CleanUpUI.
                    this.FwupCurrentFirmwareInformationLabel.Text = "Bootload";
                    this.FwupReactivateFirmwareButton.Visible = true;
                    this.FwupReactivateFirmwareButton.Enabled = true;
                }
            }
        }
    }
}
