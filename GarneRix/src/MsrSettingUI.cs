/*
 * Keeps the magnetic-stripe tab and its setting objects in step. UpdateUI fills the status and
 * channel labels from function and channel entry 2, and for some ports appends the COM port name.
 * Each UpdateSetting_* handler copies checkbox and combo-box state into its setting object, then
 * asks Host to refresh the save button. The handlers do nothing while UpdateUiFlag is true, and
 * UpdateUI holds that flag true for its whole run. isEnabled reads the status label, so it
 * reflects the last UpdateUI call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DraveDor;
using Mx5Manager;
using Mx5Manager.Mx5Settings;
using Mx5Settings = Mx5Manager.Mx5Settings;

namespace GarneRix
{
    partial class GarneRixForm
    {
        // UI
        public partial class MsrSettingUI
        {
            /// <summary>
            /// Sets UpdateUiFlag true for its whole run and always clears it to false at the end,
            /// rather than restoring whatever value it had on entry.
            /// </summary>
            public void UpdateUI(Mx5Settings.Mx5SettingFn Fns, Mx5Settings.Mx5SettingCn Cns)
            {
                UpdateUiFlag = true;

                // A missing settings object clears both labels but leaves the status label's
                // ForeColor at its previous colour.
                if (null == Fns || null == Cns)
                {
                    MsrDeviceStatusLabel.Text = "";
                    MsrChannelLabel.Text = "";
                }
                else
                {
                    // Entry 2 is the function this tab reports on. The channel lookup further down
                    // uses the same index.
                    Mx5Settings.Mx5Fn fn = Fns.GetFn(2);

                    if (null == fn)
                    {
                        MsrDeviceStatusLabel.Text = "";
                        MsrChannelLabel.Text = "";
                    }
                    else
                    {
                        if (fn.ENABLE)
                        {
                            MsrDeviceStatusLabel.Text = "Enabled";
                            MsrDeviceStatusLabel.ForeColor = Color.Green;
                        }
                        else
                        {
                            MsrDeviceStatusLabel.Text = "Disabled";
                            MsrDeviceStatusLabel.ForeColor = Color.Red;
                        }

                        Mx5Settings.Mx5Cn cn = Cns.GetCn(2);
                        // The interface object is built only to turn the channel's PORT and CTRL
                        // values into a display name. The empty third argument is not used for the
                        // label.
                        Mx5Settings.Mx5If port = new Mx5Settings.Mx5If(cn.PORT, cn.CTRL, "");

                        MsrChannelLabel.Text = port.NAME;

                        //Check for COM port addition
                        Mx5Settings.Mx5SettingVidPid vidpid = (Mx5Settings.Mx5SettingVidPid)Mx5Settings.Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5Settings.Mx5SettingKey(Mx5Settings.Mx5SettingVidPid.SETTING_ID, Mx5Settings.Mx5SettingVidPid.SETTING_NO));

                        // The COM port suffix is appended only when the app settings hold a
                        // VID/PID entry and the port is 4, 5 or 15. In every other case the label
                        // shows just the interface name.
                        if (null != vidpid)
                        {
                            if ((4 == port.PORT) || (5 == port.PORT) || (15 == port.PORT))
                            {
                                byte comport_if_num;
                                // When the UID's M field is 3 or more and the port is 4, interface
                                // 0 is used directly instead of the XML lookup.
                                if ((Mx5Settings.Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5Settings.Mx5SettingKey(Mx5Settings.Mx5SettingAppId.SETTING_ID, Mx5Settings.Mx5SettingAppId.SETTING_NO)) is Mx5Settings.Mx5SettingAppId appId && new Mx5UID(appId.APPID).M >= 3u) && 
                                    (4 == port.PORT))
                                    comport_if_num = 0;
                                else
                                    comport_if_num = XmlConfig.GetInterfaceNumber((vidpid.VIDPID & 0xFFFFu).ToString("X4"), port.NAME);

                                // The XML lookup is keyed by the low 16 bits of VIDPID as four
                                // uppercase hex digits, plus the port name. For example, VIDPID
                                // 0x12345678 gives the key "5678". A null or empty port name from
                                // GetComPortName adds nothing to the label.
                                string com_port_name = CliClient.GetComPortName(comport_if_num);
                                if (!string.IsNullOrEmpty(com_port_name))
                                {
                                    // The suffix starts two characters before "COM". For "Device
                                    // (COM3)", IndexOf gives 8, index is 6, and " (COM3)" is
                                    // appended. If "COM" is absent, IndexOf returns -1 and index
                                    // is -3, so nothing is appended. The same happens when "COM"
                                    // sits at position 0 or 1.
                                    int index = com_port_name.IndexOf("COM") - 2;
                                    if (index >= 0)
                                    {
                                        MsrChannelLabel.Text += com_port_name.Substring(index);
                                    }
                                }
                            }
                        }
                    }
                }

                UpdateUiFlag = false;
            }

            /// <summary>
            /// Runs only when the user changes a control, not while UpdateUI is running. It first
            /// enables each start- and end-sentinel combo box to match its checkbox. It then
            /// rewrites tracks 0 to 2 in turn through a get, modify, set cycle.
            /// </summary>
            public void UpdateSetting_MsrRead()
            {
                if (!UpdateUiFlag)
                {
                    MsrTrack1SsComboBox.Enabled = MsrTrack1SsCheckBox.Checked;
                    MsrTrack1EsComboBox.Enabled = MsrTrack1EsCheckBox.Checked;

                    MsrTrack2SsComboBox.Enabled = MsrTrack2SsCheckBox.Checked;
                    MsrTrack2EsComboBox.Enabled = MsrTrack2EsCheckBox.Checked;

                    MsrTrack3SsComboBox.Enabled = MsrTrack3SsCheckBox.Checked;
                    MsrTrack3EsComboBox.Enabled = MsrTrack3EsCheckBox.Checked;

                    Mx5Settings.Mx5MsrTrack track = MsrRead.GetTrack(0);

                    track.SS_ENABLE = MsrTrack1SsCheckBox.Checked;

                    // A sentinel character is read from its combo box only while that sentinel is
                    // enabled. A disabled sentinel keeps the character the track already had. The
                    // combo text is converted with String2Hex and cast to char.
                    if (track.SS_ENABLE)
                    {
                        track.SS = (char)DraveDorApi.String2Hex((string)MsrTrack1SsComboBox.SelectedItem);
                    }

                    track.ES_ENABLE = MsrTrack1EsCheckBox.Checked;

                    if (track.ES_ENABLE)
                    {
                        track.ES = (char)DraveDorApi.String2Hex((string)MsrTrack1EsComboBox.SelectedItem);
                    }

                    track.CR_ENABLE = MsrTrack1SendCRCheckBox.Checked;

                    MsrRead.SetTrack(track);

                    track = MsrRead.GetTrack(1);

                    track.SS_ENABLE = MsrTrack2SsCheckBox.Checked;

                    if (track.SS_ENABLE)
                    {
                        track.SS = (char)DraveDorApi.String2Hex((string)MsrTrack2SsComboBox.SelectedItem);
                    }

                    track.ES_ENABLE = MsrTrack2EsCheckBox.Checked;

                    if (track.ES_ENABLE)
                    {
                        track.ES = (char)DraveDorApi.String2Hex((string)MsrTrack2EsComboBox.SelectedItem);
                    }

                    track.CR_ENABLE = MsrTrack2SendCRCheckBox.Checked;

                    MsrRead.SetTrack(track);

                    track = MsrRead.GetTrack(2);

                    track.SS_ENABLE = MsrTrack3SsCheckBox.Checked;

                    if (track.SS_ENABLE)
                    {
                        track.SS = (char)DraveDorApi.String2Hex((string)MsrTrack3SsComboBox.SelectedItem);
                    }

                    track.ES_ENABLE = MsrTrack3EsCheckBox.Checked;

                    if (track.ES_ENABLE)
                    {
                        track.ES = (char)DraveDorApi.String2Hex((string)MsrTrack3EsComboBox.SelectedItem);
                    }

                    track.CR_ENABLE = MsrTrack3SendCRCheckBox.Checked;

                    MsrRead.SetTrack(track);

                    // The selected item must be a Mx5MsrTrackOrder, or the cast throws. SetOrder
                    // is called only when the order actually differs from the current one.
                    Mx5Settings.Mx5MsrTrackOrder order = (Mx5Settings.Mx5MsrTrackOrder)MsrTrackOutputOrderComboBox.SelectedItem;

                    if (!MsrRead.GetOrder().Equal(order))
                    {
                        MsrRead.SetOrder(order);
                    }

                    // Refresh runs once, after all three tracks and the order have been written.
                    MsrRead.Refresh();

                    Host.UpdateSaveButton();
                }
            }

            /// <summary>
            /// Copies the ISO and AAMVA choices for each of the three tracks and the any-valid
            /// option straight from their checkboxes. It then refreshes the dump setting and the
            /// save button.
            /// </summary>
            public void UpdateSetting_MsrDump()
            {
                if (!UpdateUiFlag)
                {
                    MsrDump.T1ISO = MsrTrack1IsoCheckBox.Checked;
                    MsrDump.T1AAMVA = MsrTrack1AamvaCheckBox.Checked;

                    MsrDump.T2ISO = MsrTrack2IsoCheckBox.Checked;
                    MsrDump.T2AAMVA = MsrTrack2AamvaCheckBox.Checked;

                    MsrDump.T3ISO = MsrTrack3IsoCheckBox.Checked;
                    MsrDump.T3AAMVA = MsrTrack3AamvaCheckBox.Checked;

                    MsrDump.ANYVALID = MsrSendAnyCheckBox.Checked;

                    MsrDump.Refresh();

                    Host.UpdateSaveButton();
                }
            }

            /// <summary>
            /// When checked, the group start sentinel is a one-byte array holding the selected
            /// combo value. When unchecked it is an empty array, not null.
            /// </summary>
            public void UpdateSetting_MsrSs()
            {
                if (!UpdateUiFlag)
                {
                    MsrGroupSsComboBox.Enabled = MsrGroupSsCheckBox.Checked;

                    if (MsrGroupSsCheckBox.Checked)
                    {
                        MsrSs.BYTES = new byte[] { DraveDorApi.String2Hex((string)MsrGroupSsComboBox.SelectedItem) };
                    }
                    else
                    {
                        MsrSs.BYTES = new byte[] {};
                    }

                    Host.UpdateSaveButton();
                }
            }

            public void UpdateSetting_MsrEs()
            {
                if (!UpdateUiFlag)
                {
                    MsrGroupEsComboBox.Enabled = MsrGroupEsCheckBox.Checked;

                    if (MsrGroupEsCheckBox.Checked)
                    {
                        MsrEs.BYTES = new byte[] { DraveDorApi.String2Hex((string)MsrGroupEsComboBox.SelectedItem) };
                    }
                    else
                    {
                        MsrEs.BYTES = new byte[] { };
                    }

                    Host.UpdateSaveButton();
                }
            }

            /// <summary>
            /// Unlike the start and end sentinel handlers, there is no combo box to enable here.
            /// The only byte ever stored is the CR constant, or nothing.
            /// </summary>
            public void UpdateSetting_MsrCr()
            {
                if (!UpdateUiFlag)
                {
                    if (MsrGroupCrCheckBox.Checked)
                    {
                        MsrCr.BYTES = new byte[] { DraveDorApi.ZENRATOR_ASCII_CR };
                    }
                    else
                    {
                        MsrCr.BYTES = new byte[] { };
                    }

                    Host.UpdateSaveButton();
                }
            }

            /// <summary>
            /// Returns true only after UpdateUI has found function 2 enabled. "Disabled" or a
            /// cleared label gives false.
            /// </summary>
            public bool isEnabled()
            {
                if (MsrDeviceStatusLabel.Text == "Enabled")
                    return true;
                return false;
            }
        }
    }
}
