/*
 * Moves reader-function settings between FicManager's models and the per-device check box and
 * channel combo box pairs, and fills the MSR tab's controls from its read, dump, SS, ES and CR
 * settings. Each update handler in ModuleSettingUI takes a Dir flag. True copies the FN and CN
 * models into the controls; false copies the controls back into the models and pushes them through
 * the matching Mx5SettingFactory setting. The per-device wrappers look up a function and pass it,
 * with that device's controls, to shared private helpers. The device step cascades into the
 * channel step, which uses IsDedicatedInUseChannel to leave out ports held by other enabled
 * functions. MsrSettingUI fills controls from setting objects, keeps the last object of each kind,
 * and holds UpdateUiFlag true while it writes the controls.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5FIC;
using CydaNex.CydaNexService;
using DraveDor;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {

        public partial class ModuleSettingUI
        {
            /// <summary>
            /// Wrappers like this one resolve the function from FicManager.FN and hand it to the
            /// shared helper together with the device's own check box and combo box. If GetFn finds
            /// nothing, the helper receives null and changes neither controls nor models.
            /// </summary>
            public void UpdateFicManagerChannel_Msr(bool Dir)
            {
                UpdateFicManagerChannel(FicManager.FN.GetFn(Mx5Fn.MSR), MsrCheckBox, MsrChannelComboBox, Dir);
            }
            public void UpdateFicManagerEncryption_Msr(bool Dir)
            {
                UpdateFicManagerEncryption(FicManager.FN.GetFn(Mx5Fn.MSR), MsrCheckBox, MsrChannelComboBox, Dir);
            }

            /// <summary>
            /// RFID covers three functions that share one check box and one combo box. With Dir
            /// true each call overwrites the controls, so the display ends up showing the last of
            /// the three that GetFn finds. With Dir false the same checked state and selected
            /// channel are written into every one of them.
            /// </summary>
            public void UpdateFicManagerDevice_Rfid(bool Dir)
            {
                UpdateFicManagerDevice(FicManager.FN.GetFn(Mx5Fn.R4UID), RfidCheckBox, RfidChannelComboBox, Dir);
                UpdateFicManagerDevice(FicManager.FN.GetFn(Mx5Fn.M2UID), RfidCheckBox, RfidChannelComboBox, Dir);
                UpdateFicManagerDevice(FicManager.FN.GetFn(Mx5Fn.M2RW), RfidCheckBox, RfidChannelComboBox, Dir);
            }
            public void UpdateFicManagerChannel_Rfid(bool Dir)
            {
                UpdateFicManagerChannel(FicManager.FN.GetFn(Mx5Fn.R4UID), RfidCheckBox, RfidChannelComboBox, Dir);
                UpdateFicManagerChannel(FicManager.FN.GetFn(Mx5Fn.M2UID), RfidCheckBox, RfidChannelComboBox, Dir);
                UpdateFicManagerChannel(FicManager.FN.GetFn(Mx5Fn.M2RW), RfidCheckBox, RfidChannelComboBox, Dir);
            }
            public void UpdateFicManagerEncryption_Rfid(bool Dir)
            {
                UpdateFicManagerEncryption(FicManager.FN.GetFn(Mx5Fn.R4UID), RfidCheckBox, RfidChannelComboBox, Dir);
                UpdateFicManagerEncryption(FicManager.FN.GetFn(Mx5Fn.M2UID), RfidCheckBox, RfidChannelComboBox, Dir);
                UpdateFicManagerEncryption(FicManager.FN.GetFn(Mx5Fn.M2RW), RfidCheckBox, RfidChannelComboBox, Dir);
            }


            public void UpdateFicManagerDevice_Em(bool Dir)
            {
                UpdateFicManagerDevice(FicManager.FN.GetFn(Mx5Fn.EMUID), EmCheckBox, EmChannelComboBox, Dir);
            }
            public void UpdateFicManagerChannel_Em(bool Dir)
            {
                UpdateFicManagerChannel(FicManager.FN.GetFn(Mx5Fn.EMUID), EmCheckBox, EmChannelComboBox, Dir);
            }
            public void UpdateFicManagerEncryption_Em(bool Dir)
            {
                UpdateFicManagerEncryption(FicManager.FN.GetFn(Mx5Fn.EMUID), EmCheckBox, EmChannelComboBox, Dir);
            }

            public void UpdateFicManagerDevice_SmartCard(bool Dir)
            {
                UpdateFicManagerDevice(FicManager.FN.GetFn(Mx5Fn.SCCCID), SmartCardCheckBox, SmartCardChannelComboBox, Dir);
            }
            public void UpdateFicManagerChannel_SmartCard(bool Dir)
            {
                UpdateFicManagerChannel(FicManager.FN.GetFn(Mx5Fn.SCCCID), SmartCardCheckBox, SmartCardChannelComboBox, Dir);
            }
            public void UpdateFicManagerEncryption_SmartCard(bool Dir)
            {
                UpdateFicManagerEncryption(FicManager.FN.GetFn(Mx5Fn.SCCCID), SmartCardCheckBox, SmartCardChannelComboBox, Dir);
            }

            public void UpdateFicManagerDevice_IButton(bool Dir)
            {
                UpdateFicManagerDevice(FicManager.FN.GetFn(Mx5Fn.IBUTTON), IButtonCheckBox, IButtonChannelComboBox, Dir);
            }
            public void UpdateFicManagerChannel_IButton(bool Dir)
            {
                UpdateFicManagerChannel(FicManager.FN.GetFn(Mx5Fn.IBUTTON), IButtonCheckBox, IButtonChannelComboBox, Dir);
            }
            public void UpdateFicManagerEncryption_IButton(bool Dir)
            {
                UpdateFicManagerEncryption(FicManager.FN.GetFn(Mx5Fn.IBUTTON), IButtonCheckBox, IButtonChannelComboBox, Dir);
            }

            public void UpdateFicManagerDevice_Barcode(bool Dir)
            {
                UpdateFicManagerDevice(FicManager.FN.GetFn(Mx5Fn.BARCODE), BarcodeCheckBox, BarcodeChannelComboBox, Dir);
            }
            public void UpdateFicManagerChannel_Barcode(bool Dir)
            {
                UpdateFicManagerChannel(FicManager.FN.GetFn(Mx5Fn.BARCODE), BarcodeCheckBox, BarcodeChannelComboBox, Dir);
            }
            public void UpdateFicManagerEncryption_Barcode(bool Dir)
            {
                UpdateFicManagerEncryption(FicManager.FN.GetFn(Mx5Fn.BARCODE), BarcodeCheckBox, BarcodeChannelComboBox, Dir);
            }

            /// <summary>
            /// With Dir true it loads the function into the check box, which is enabled only when
            /// the function is supported and not read-only. With Dir false it writes the box state
            /// into FicManager's copy of the function and pushes the whole FN collection through
            /// the FN setting taken from the client's APPSETTINGS. Either way the channel step then
            /// runs for the same controls, so toggling a device also reloads or saves its channel.
            /// </summary>
            private void UpdateFicManagerDevice(Mx5Fn Fn, CheckBox ChkBox, ComboBox CmbBox, bool Dir)
            {
                if (Fn != null)
                {
                    if (Dir)
                    {
                        ChkBox.Enabled = Fn.SUPPORT && !Fn.READONLY;
                        ChkBox.Checked = Fn.ENABLE;
                    }
                    else
                    {
                        // The write goes to the instance GetFn returns for Fn.FN, not to the
                        // passed object, so the collection that Update receives on the next line
                        // carries the new state.
                        this.FicManager.FN.GetFn(Fn.FN).ENABLE = ChkBox.Checked;
                        ((Mx5SettingFn)Mx5SettingFactory.GetSetting(this.CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingFn.SETTING_ID, Mx5SettingFn.SETTING_NO))).Update(this.FicManager.FN);
                    }

                    // This must follow the checkbox load above, because the channel step reads
                    // ChkBox.Checked to decide whether the combo box is enabled and filled.
                    UpdateFicManagerChannel(Fn, ChkBox, CmbBox, Dir);
                    UpdateFicManagerEncryption(Fn, ChkBox, CmbBox, Dir);
                }
            }

            /// <summary>
            /// Finds the CN entry for the function's FN code. When there is no function or no CN
            /// entry, the method leaves both controls and models untouched.
            /// </summary>
            private void UpdateFicManagerChannel(Mx5Fn Fn, CheckBox ChkBox, ComboBox CmbBox, bool Dir)
            {
                Mx5Cn Cn = null;
                if (Fn != null)
                {
                    Cn = FicManager.CN.GetCn(Fn.FN);
                }
                if (Cn != null)
                {
                    if (Dir)
                    {
                        // The combo box is editable only when the channel is supported, changeable
                        // and enabled and the device box is checked. The list is filled without
                        // the changeable test, so a fixed channel still shows its current port,
                        // just greyed out.
                        CmbBox.Enabled = Cn.SUPPORT && Cn.CHANGABLE && Cn.ENABLE && ChkBox.Checked;
                        if (Cn.SUPPORT && Cn.ENABLE && ChkBox.Checked)
                        {
                            List<Mx5FicChannel> CHANNELS = FicManager.CHANNELS.CHANNELS;
                            // Rebuilding from an empty list means no item is selected unless a
                            // channel below matches Cn.PORT.
                            CmbBox.Items.Clear();
                            foreach (Mx5FicChannel Channel in CHANNELS)
                            {
                                // A channel is listed only if the XML channel control for this
                                // function exists and accepts its port. When there is no control
                                // for the function, the list stays empty.
                                Mx5XmlConfigDeviceChannelControl Control = XmlConfig.GetChannelControl(Fn.FN);
                                if (Control != null && Control.InList(Channel.PORT))
                                {
                                    // The function's current port bypasses the in-use test, so it
                                    // stays listed even when this function itself holds it as a
                                    // dedicated channel. Example: ports 1 and 2 pass the control,
                                    // and port 2 is held by an enabled function that requires a
                                    // dedicated channel. Port 2 is then left out unless Cn.PORT is
                                    // 2.
                                    if (Channel.PORT == Cn.PORT || !IsDedicatedInUseChannel(Channel))
                                    {
                                        CmbBox.Items.Add(Channel);
                                        if (Channel.PORT == Cn.PORT)
                                        {
                                            CmbBox.SelectedItem = Channel;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When the channel is unsupported or disabled, or the device is
                            // unchecked, both the list and the displayed text are cleared so that
                            // no stale port remains visible.
                            CmbBox.Items.Clear();
                            CmbBox.Text = "";
                        }
                    }
                    else
                    {
                        // SelectedItem is null when nothing is selected. In that case no port is
                        // written, but the save-button and reboot handling below still runs.
                        Mx5FicChannel Channel = (Mx5FicChannel)CmbBox.SelectedItem;
                        if (Channel != null)
                        {
                            Cn.PORT = Channel.PORT;
                            // The whole CN collection is pushed through the CN setting from the
                            // client's APPSETTINGS, not just this entry.
                            Mx5SettingCn setting = (Mx5SettingCn)Mx5SettingFactory.GetSetting(this.CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingCn.SETTING_ID, Mx5SettingCn.SETTING_NO));
                            setting.Update(FicManager.CN);

                            // This runs after a channel change on any device, not only on MSR. It
                            // reads the MSR entry back from the setting, recomputes the MSR dump
                            // FORMAT from that entry's port, and calls Refresh on the dump
                            // setting. If either the entry or the dump setting is null, nothing
                            // further happens.
                            Mx5Cn cn = setting.GetCn(Mx5Fn.MSR);
                            if (cn != null) 
                            {
                                Mx5SettingMsrDump dump = (Mx5SettingMsrDump)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingMsrDump.SETTING_ID, Mx5SettingMsrDump.SETTING_NO));
                                if (dump != null)
                                {
                                    // Port 6 gives FORMAT 1 and every other port gives 0. For
                                    // example, moving MSR from port 6 to port 3 sets FORMAT back
                                    // to 0.
                                    if (cn.PORT == 6)
                                    {
                                        dump.FORMAT = 1;
                                    }
                                    else
                                    {
                                        dump.FORMAT = 0;
                                    }
                                    dump.Refresh();
                                }
                            } 
                        }
                        // RebootFlag is reset only while the save button is still disabled, before
                        // UpdateSaveButton re-evaluates it, so a fresh round of pending changes
                        // can raise the notice again.
                        if (btnSaveDeviceSettings.Enabled == false)
                        {
                            RebootFlag = 0;
                        }
                        UpdateSaveButton();
                        if (btnSaveDeviceSettings.Enabled == true)
                        {
                            // The notice appears only on the first change of a round. Trace: the
                            // button is disabled, so the flag resets to 0; UpdateSaveButton
                            // enables the button, the box appears, and the flag becomes 1. On the
                            // next change the button is already enabled, the flag stays 1 and
                            // nothing is shown. The notice is also suppressed while
                            // wasChannelChanged is true.
                            if (RebootFlag == 0 && wasChannelChanged == false)
                            {
                                MessageBox.Show("Any changes made to the Output Control settings will require the device to reboot before the changes will take effect. The device will need to reboot for it to work properly.", "Output Control", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            RebootFlag = 1;
                        }
                        // This runs on every Dir-false pass, after the model and the CN setting
                        // have been written, whether or not a channel was selected.
                        UpdateFicManager(true);
                    }
                }
            }

            private void UpdateFicManagerEncryption(Mx5Fn Fn, CheckBox ChkBox, ComboBox CmbBox, bool Dir)
            {
            }

            /// <summary>
            /// Returns true only when the XML config allows the port to be dedicated and some CN
            /// entry on that port belongs to a function that is enabled and requires a dedicated
            /// channel. A null FicManager, CN or CNS makes the answer false, so the port stays
            /// offered.
            /// </summary>
            private bool IsDedicatedInUseChannel(Mx5FicChannel Channel)
            {
                if (!XmlConfig.CanBeDedicatedChannel(Channel.PORT))
                {
                    return false;
                }
                if (FicManager == null)
                {
                    return false;
                }
                if (FicManager.CN == null)
                {
                    return false;
                }
                if (FicManager.CN.CNS == null)
                {
                    return false;
                }
                // Several CN entries may share a port. The scan returns true at the first entry
                // whose function qualifies, and false only after every entry has been checked.
                foreach (Mx5Cn Cn in FicManager.CN.CNS)
                {
                    if (Cn.PORT == Channel.PORT)
                    {
                        Mx5Fn Fn = FicManager.FN.GetFn(Cn.FUNC);
                        if (Fn.ENABLE && XmlConfig.RequireDedicatedChannel(Fn.FN))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Matches the numeric function code against literal values and routes it to one
            /// device-level handler. Codes not listed fall through and nothing happens.
            /// </summary>
            public void UpdateFicManager_Fn(Mx5Fn Fn, bool Dir)
            {
                switch (Fn.FN)
                {
                    case 2: UpdateFicManagerDevice_Msr(Dir); break;
                    case 5: UpdateFicManagerDevice_Rfid(Dir); break;
                    case 7: UpdateFicManagerDevice_Em(Dir); break;
                    case 4: UpdateFicManagerDevice_SmartCard(Dir); break;
                    case 14: UpdateFicManagerDevice_IButton(Dir); break;
                    case 3: UpdateFicManagerDevice_Barcode(Dir); break;
                }
            }
            /// <summary>
            /// Only two function codes have a channel handler here. A CN whose FUNC is any other
            /// value is ignored.
            /// </summary>
            public void UpdateFicManager_Cn(Mx5Cn Cn, bool Dir)
            {
                switch (Cn.FUNC)
                {
                    case 2: UpdateFicManagerChannel_Msr(Dir); break;
                    case 5: UpdateFicManagerChannel_Rfid(Dir); break;
                }
            }
        }
        public partial class MsrSettingUI
        {
            TabPage MsrTabPage;
            GroupBox MsrCardControlOptionsGroupBox;

            GroupBox MsrTrack3GroupBox;
            CheckBox MsrTrack3SendCRCheckBox;
            ComboBox MsrTrack3EsComboBox;
            ComboBox MsrTrack3SsComboBox;
            CheckBox MsrTrack3EsCheckBox;
            CheckBox MsrTrack3SsCheckBox;
            CheckBox MsrTrack3AamvaCheckBox;
            CheckBox MsrTrack3IsoCheckBox;

            GroupBox MsrTrack2GroupBox;
            CheckBox MsrTrack2SendCRCheckBox;
            ComboBox MsrTrack2EsComboBox;
            ComboBox MsrTrack2SsComboBox;
            CheckBox MsrTrack2EsCheckBox;
            CheckBox MsrTrack2SsCheckBox;
            CheckBox MsrTrack2AamvaCheckBox;
            CheckBox MsrTrack2IsoCheckBox;

            GroupBox MsrOutputOptionsGroupBox;
            CheckBox MsrSendAnyCheckBox;
            ComboBox MsrTrackOutputOrderComboBox;

            GroupBox MsrTrack1GroupBox;
            CheckBox MsrTrack1SendCRCheckBox;
            ComboBox MsrTrack1EsComboBox;
            ComboBox MsrTrack1SsComboBox;
            CheckBox MsrTrack1EsCheckBox;
            CheckBox MsrTrack1SsCheckBox;
            CheckBox MsrTrack1AamvaCheckBox;
            CheckBox MsrTrack1IsoCheckBox;

            CheckBox MsrGroupSsCheckBox;
            ComboBox MsrGroupSsComboBox;
            CheckBox MsrGroupEsCheckBox;
            ComboBox MsrGroupEsComboBox;
            CheckBox MsrGroupCrCheckBox;

            Label MsrDeviceStatusLabel;
            Label MsrChannelLabel;


            public ModuleSettingUI Host;
            /// <summary>
            /// These hold the last setting objects shown by the UpdateUI overloads. They are null
            /// from construction until the matching overload runs, which is also what MSRREAD and
            /// MSRDUMP return before then.
            /// </summary>
            Mx5SettingMsrRead MsrRead;
            Mx5SettingMsrDump MsrDump;
            Mx5SettingMsrSs MsrSs;
            Mx5SettingMsrEs MsrEs;
            Mx5SettingMsrCr MsrCr;
            /// <summary>
            /// Set only through UpdateClient, so it is null until that is called.
            /// </summary>
            CydaNexClient CliClient;
            /// <summary>
            /// True while an UpdateUI overload is writing controls and false once it finishes.
            /// Because the constructor sets it true, it stays true until the first UpdateUI call
            /// completes.
            /// </summary>
            bool UpdateUiFlag;

            /// <summary>
            /// Only stores the controls it is given; no control is changed here, and every setting
            /// reference and the client start out null.
            /// </summary>
            public MsrSettingUI(TabPage MsrTabPage,
                        GroupBox MsrCardControlOptionsGroupBox,

                        GroupBox MsrTrack3GroupBox,
                        CheckBox MsrTrack3SendCRCheckBox,
                        ComboBox MsrTrack3EsComboBox,
                        ComboBox MsrTrack3SsComboBox,
                        CheckBox MsrTrack3EsCheckBox,
                        CheckBox MsrTrack3SsCheckBox,
                        CheckBox MsrTrack3AamvaCheckBox,
                        CheckBox MsrTrack3IsoCheckBox,

                        GroupBox MsrTrack2GroupBox,
                        CheckBox MsrTrack2SendCRCheckBox,
                        ComboBox MsrTrack2EsComboBox,
                        ComboBox MsrTrack2SsComboBox,
                        CheckBox MsrTrack2EsCheckBox,
                        CheckBox MsrTrack2SsCheckBox,
                        CheckBox MsrTrack2AamvaCheckBox,
                        CheckBox MsrTrack2IsoCheckBox,

                        GroupBox MsrOutputOptionsGroupBox,
                        CheckBox MsrSendAnyCheckBox,
                        ComboBox MsrTrackOutputOrderComboBox,

                        GroupBox MsrTrack1GroupBox,
                        CheckBox MsrTrack1SendCRCheckBox,
                        ComboBox MsrTrack1EsComboBox,
                        ComboBox MsrTrack1SsComboBox,
                        CheckBox MsrTrack1EsCheckBox,
                        CheckBox MsrTrack1SsCheckBox,
                        CheckBox MsrTrack1AamvaCheckBox,
                        CheckBox MsrTrack1IsoCheckBox,

                        CheckBox MsrGroupSsCheckBox,
                        ComboBox MsrGroupSsComboBox,
                        CheckBox MsrGroupEsCheckBox,
                        ComboBox MsrGroupEsComboBox,
                        CheckBox MsrGroupCrCheckBox,

                        Label MsrDeviceStatusLabel,
                        Label MsrChannelLabel
                        )

            {
                this.MsrTabPage = MsrTabPage;
                this.MsrCardControlOptionsGroupBox = MsrCardControlOptionsGroupBox;

                this.MsrTrack1GroupBox = MsrTrack1GroupBox;
                this.MsrTrack1IsoCheckBox = MsrTrack1IsoCheckBox;
                this.MsrTrack1AamvaCheckBox = MsrTrack1AamvaCheckBox;
                this.MsrTrack1SsCheckBox = MsrTrack1SsCheckBox;
                this.MsrTrack1SsComboBox = MsrTrack1SsComboBox;
                this.MsrTrack1EsCheckBox = MsrTrack1EsCheckBox;
                this.MsrTrack1EsComboBox = MsrTrack1EsComboBox;
                this.MsrTrack1SendCRCheckBox = MsrTrack1SendCRCheckBox;

                this.MsrTrack2GroupBox = MsrTrack2GroupBox;
                this.MsrTrack2IsoCheckBox = MsrTrack2IsoCheckBox;
                this.MsrTrack2AamvaCheckBox = MsrTrack2AamvaCheckBox;
                this.MsrTrack2SsCheckBox = MsrTrack2SsCheckBox;
                this.MsrTrack2SsComboBox = MsrTrack2SsComboBox;
                this.MsrTrack2EsCheckBox = MsrTrack2EsCheckBox;
                this.MsrTrack2EsComboBox = MsrTrack2EsComboBox;
                this.MsrTrack2SendCRCheckBox = MsrTrack2SendCRCheckBox;

                this.MsrTrack3GroupBox = MsrTrack3GroupBox;
                this.MsrTrack3IsoCheckBox = MsrTrack3IsoCheckBox;
                this.MsrTrack3AamvaCheckBox = MsrTrack3AamvaCheckBox;
                this.MsrTrack3SsCheckBox = MsrTrack3SsCheckBox;
                this.MsrTrack3EsCheckBox = MsrTrack3EsCheckBox;
                this.MsrTrack3EsComboBox = MsrTrack3EsComboBox;
                this.MsrTrack3SsComboBox = MsrTrack3SsComboBox;
                this.MsrTrack3SendCRCheckBox = MsrTrack3SendCRCheckBox;

                this.MsrOutputOptionsGroupBox = MsrOutputOptionsGroupBox;
                this.MsrTrackOutputOrderComboBox = MsrTrackOutputOrderComboBox;
                this.MsrSendAnyCheckBox = MsrSendAnyCheckBox;

                this.MsrGroupSsCheckBox = MsrGroupSsCheckBox;
                this.MsrGroupSsComboBox = MsrGroupSsComboBox;
                this.MsrGroupEsCheckBox = MsrGroupEsCheckBox;
                this.MsrGroupEsComboBox = MsrGroupEsComboBox;
                this.MsrGroupCrCheckBox = MsrGroupCrCheckBox;

                this.MsrDeviceStatusLabel = MsrDeviceStatusLabel;
                this.MsrChannelLabel = MsrChannelLabel;

                CliClient = null;
                MsrRead = null;
                MsrDump = null;
                MsrSs = null;
                MsrEs = null;
                MsrCr = null;
                UpdateUiFlag = true;
            }
            public Mx5SettingMsrRead MSRREAD { get { return MsrRead; } }
            public Mx5SettingMsrDump MSRDUMP { get { return MsrDump; } }

            public void UpdateClient(CydaNexClient CliClient)
            {
                this.CliClient = CliClient;
            }
            /// <summary>
            /// Loads per-track SS, ES and CR flags and values plus the track output order.
            /// GetTrack(0), GetTrack(1) and GetTrack(2) feed the Track1, Track2 and Track3 controls
            /// respectively.
            /// </summary>
            public void UpdateUI(Mx5SettingMsrRead MsrRead)
            {
                UpdateUiFlag = true;
                MsrTrack1SsCheckBox.Checked = MsrRead.GetTrack(0).SS_ENABLE;
                MsrTrack1EsCheckBox.Checked = MsrRead.GetTrack(0).ES_ENABLE;
                MsrTrack1SendCRCheckBox.Checked = MsrRead.GetTrack(0).CR_ENABLE;

                MsrTrack2SsCheckBox.Checked = MsrRead.GetTrack(1).SS_ENABLE;
                MsrTrack2EsCheckBox.Checked = MsrRead.GetTrack(1).ES_ENABLE;
                MsrTrack2SendCRCheckBox.Checked = MsrRead.GetTrack(1).CR_ENABLE;

                MsrTrack3SsCheckBox.Checked = MsrRead.GetTrack(2).SS_ENABLE;
                MsrTrack3EsCheckBox.Checked = MsrRead.GetTrack(2).ES_ENABLE;
                MsrTrack3SendCRCheckBox.Checked = MsrRead.GetTrack(2).CR_ENABLE;

                // The six SS and ES lists are cleared and refilled with 256 entries, one for each
                // byte value from 0 to 255 as formatted by Hex2String, so repeated calls do not
                // duplicate items.
                MsrTrack1SsComboBox.Items.Clear();
                MsrTrack2SsComboBox.Items.Clear();
                MsrTrack3SsComboBox.Items.Clear();
                MsrTrack1EsComboBox.Items.Clear();
                MsrTrack2EsComboBox.Items.Clear();
                MsrTrack3EsComboBox.Items.Clear();
                for (int i = 0; i < 256; i++)
                {
                    string item = DraveDorApi.Hex2String((byte)i);
                    MsrTrack1SsComboBox.Items.Add(item);
                    MsrTrack2SsComboBox.Items.Add(item);
                    MsrTrack3SsComboBox.Items.Add(item);
                    MsrTrack1EsComboBox.Items.Add(item);
                    MsrTrack2EsComboBox.Items.Add(item);
                    MsrTrack3EsComboBox.Items.Add(item);
                }
                // Each value combo box is enabled only when its check box, loaded above, is
                // checked. A disabled box still gets its selection set below.
                MsrTrack1SsComboBox.Enabled = MsrTrack1SsCheckBox.Checked;
                MsrTrack1EsComboBox.Enabled = MsrTrack1EsCheckBox.Checked;
                MsrTrack2SsComboBox.Enabled = MsrTrack2SsCheckBox.Checked;
                MsrTrack2EsComboBox.Enabled = MsrTrack2EsCheckBox.Checked;
                MsrTrack3SsComboBox.Enabled = MsrTrack3SsCheckBox.Checked;
                MsrTrack3EsComboBox.Enabled = MsrTrack3EsCheckBox.Checked;

                // Selection matches strings, so the stored value is formatted the same way as the
                // list entries. If the value is wider than a byte, the cast keeps only the low 8
                // bits in the default unchecked context; for example, 300 would select the entry
                // for 44.
                MsrTrack1SsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)MsrRead.GetTrack(0).SS);
                MsrTrack1EsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)MsrRead.GetTrack(0).ES);

                MsrTrack2SsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)MsrRead.GetTrack(1).SS);
                MsrTrack2EsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)MsrRead.GetTrack(1).ES);

                MsrTrack3SsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)MsrRead.GetTrack(2).SS);
                MsrTrack3EsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)MsrRead.GetTrack(2).ES);

                // All six orderings of tracks 0, 1 and 2 are offered. The loop selects the first
                // one that is Equal to GetOrder(). If none matches, nothing is selected, because
                // the list was just cleared.
                MsrTrackOutputOrderComboBox.Items.Clear();
                MsrTrackOutputOrderComboBox.Items.Add(new Mx5MsrTrackOrder(0, 1, 2));
                MsrTrackOutputOrderComboBox.Items.Add(new Mx5MsrTrackOrder(0, 2, 1));
                MsrTrackOutputOrderComboBox.Items.Add(new Mx5MsrTrackOrder(1, 0, 2));
                MsrTrackOutputOrderComboBox.Items.Add(new Mx5MsrTrackOrder(1, 2, 0));
                MsrTrackOutputOrderComboBox.Items.Add(new Mx5MsrTrackOrder(2, 0, 1));
                MsrTrackOutputOrderComboBox.Items.Add(new Mx5MsrTrackOrder(2, 1, 0));
                foreach (Mx5MsrTrackOrder item in MsrTrackOutputOrderComboBox.Items)
                {
                    if (item.Equal(MsrRead.GetOrder()))
                    {
                        MsrTrackOutputOrderComboBox.SelectedItem = item;
                        break;
                    }
                }
                // The setting is stored only after every control is loaded, and the flag is
                // cleared last.
                this.MsrRead = MsrRead;

                UpdateUiFlag = false;
            }

            /// <summary>
            /// Copies the ISO and AAMVA flags for tracks 1 to 3 and the ANYVALID flag into check
            /// boxes. T1, T2 and T3 map to the Track1, Track2 and Track3 boxes.
            /// </summary>
            public void UpdateUI(Mx5SettingMsrDump MsrDump)
            {
                UpdateUiFlag = true;

                MsrTrack1IsoCheckBox.Checked = MsrDump.T1ISO;
                MsrTrack1AamvaCheckBox.Checked = MsrDump.T1AAMVA;
                MsrTrack2IsoCheckBox.Checked = MsrDump.T2ISO;
                MsrTrack2AamvaCheckBox.Checked = MsrDump.T2AAMVA;
                MsrTrack3IsoCheckBox.Checked = MsrDump.T3ISO;
                MsrTrack3AamvaCheckBox.Checked = MsrDump.T3AAMVA;
                MsrSendAnyCheckBox.Checked = MsrDump.ANYVALID;

                this.MsrDump = MsrDump;

                UpdateUiFlag = false;

            }

            /// <summary>
            /// Rebuilds the group SS list with the same 256 entries and ties the combo box's
            /// enabled state to ENABLED. The stored SS value is selected only when the flag is on
            /// and BYTES holds at least one byte; otherwise the fixed fallback string is selected.
            /// </summary>
            public void UpdateUI(Mx5SettingMsrSs MsrSs)
            {
                UpdateUiFlag = true;

                MsrGroupSsComboBox.Items.Clear();
                for (int i = 0; i < 256; i++)
                {
                    string item = DraveDorApi.Hex2String((byte)i);
                    MsrGroupSsComboBox.Items.Add(item);
                }

                MsrGroupSsCheckBox.Checked = MsrSs.ENABLED;
                MsrGroupSsComboBox.Enabled = MsrGroupSsCheckBox.Checked;
                if (MsrGroupSsCheckBox.Checked)
                {
                    if (MsrSs.BYTES.Length > 0)
                    {
                        MsrGroupSsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)MsrSs.SS);
                    }
                    else
                    {
                        MsrGroupSsComboBox.SelectedItem = "  (0)";
                    }
                }
                else
                {
                    MsrGroupSsComboBox.SelectedItem = "  (0)";
                }
                this.MsrSs = MsrSs;

                UpdateUiFlag = false;


            }

            /// <summary>
            /// Mirrors the SS overload for the group ES controls, using ENABLED, BYTES and ES the
            /// same way.
            /// </summary>
            public void UpdateUI(Mx5SettingMsrEs MsrEs)
            {
                UpdateUiFlag = true;

                MsrGroupEsComboBox.Items.Clear();
                for (int i = 0; i < 256; i++)
                {
                    string item = DraveDorApi.Hex2String((byte)i);
                    MsrGroupEsComboBox.Items.Add(item);
                }

                MsrGroupEsCheckBox.Checked = MsrEs.ENABLED;
                MsrGroupEsComboBox.Enabled = MsrGroupEsCheckBox.Checked;
                if (MsrGroupEsCheckBox.Checked)
                {
                    if (MsrEs.BYTES.Length > 0)
                    {
                        MsrGroupEsComboBox.SelectedItem = DraveDorApi.Hex2String((byte)MsrEs.ES);
                    }
                    else
                    {
                        MsrGroupEsComboBox.SelectedItem = "  (0)";
                    }
                }
                else
                {
                    MsrGroupEsComboBox.SelectedItem = "  (0)";
                }
                this.MsrEs = MsrEs;

                UpdateUiFlag = false;
            }

            /// <summary>
            /// CR has no value list, so only its ENABLED flag reaches a control before the object
            /// is stored.
            /// </summary>
            public void UpdateUI(Mx5SettingMsrCr MsrCr)
            {
                UpdateUiFlag = true;

                MsrGroupCrCheckBox.Checked = MsrCr.ENABLED;
                this.MsrCr = MsrCr;

                UpdateUiFlag = false;
            }
        }

    }
}
