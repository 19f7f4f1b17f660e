/*
 * Routes Windows Forms events from the device tabs to helper objects: two module setting UIs, MSR,
 * barcode, RFID, EM and two firmware-update UIs, which take the control values and update the
 * pending settings. A few handlers drive the device directly. A USB channel change, a firmware
 * reactivation or Reboot sends Jmp2App, waits a fixed number of milliseconds, and then rebuilds
 * the device view or the main tab strip. Form-level state decides whether the user may leave a
 * device tab: channelChanged, deviceRebooting, UnitClosed and the Enabled flag of the save button.
 * Two background workers drive progress displays: one advances UtilWaitForm once per second, the
 * other keeps the device-list refresh running for about ten seconds unless cancelled.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.CompilerServices;

using Mx5Manager;
using CydaNex;

using CydaNex.CydaNexService;

using Mx5Manager.Mx5Settings;

using GarneRix.Properties;

using DPUruNet;

namespace GarneRix
{
    public partial class GarneRixForm : System.Windows.Forms.Form
    {

        #region UI event handlers

        /// <summary>
        /// Module 1's external trigger option and the Upper, Lower and AsIs radio buttons all
        /// forward to the same UpdateSettings_General call, so any of these changes runs one shared
        /// update path; the handlers hold no state of their own.
        /// </summary>
        private void ExternalTriggerButtonCheckBox_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_General();
        }

        /// <summary>
        /// In a radio group, one switch raises CheckedChanged on both the button being cleared and
        /// the button being set, so UpdateSettings_General runs twice for each switch between
        /// Upper, Lower and AsIs.
        /// </summary>
        private void UpperRadioButton_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_General();
        }

        private void LowerRadioButton_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_General();
        }

        private void AsIsRadioButton_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_General();
        }

        /// <summary>
        /// Applies a new module 1 USB channel only after the user confirms in a dialog; confirming
        /// saves, sends the reboot and reinitialises the device view, and cancelling reloads the
        /// current device settings.
        /// </summary>
        private void UsbChannelSelectorComboBox_1_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            //
            // re-enable the group boxes so all originally expanded options show up.  
            // the expanded options will be hidden based on the newly selected usb channel being done by disableAllOptions
            //
            ModuleSettingUI1.enableGroupBoxes();

            // The selector's result is stored in the form-level channelChanged field; when it
            // reports no change, the handler ends here and the group boxes stay enabled.
            channelChanged = ModuleSettingUI1.UpdateSettings_UsbChannelSelectorComboBox();

            if (channelChanged)
            {
                // The options and the rest of the form's controls are locked before the dialog
                // opens, so no other setting can be edited between picking the channel and the
                // save or revert.
                ModuleSettingUI1.disableAllOptions();
                disableUiControls();   

                DialogResult result;

                // Clients reporting DEVICE_TYPE 1 get the warning that all settings go back to
                // factory defaults and the device reboots; every other device type gets the
                // shorter warning about a possible broken Bluetooth connection.
                if (ModuleSettingUI1.GetClient().DEVICE_TYPE == 1)
                    result = MessageBox.Show("Changes made to the USB Channel Selector will affect all settings on this device, including the Device Output Control and the settings for each module. " +
                                              "\r\r" +
                                              "The newly selected USB channel will change all current device settings to factory defaults after the settings are saved onto the device. All current device settings will be lost, and the device will reboot." +
                                              "\r\r" +
                                              "Press \"OK\" to save the new USB Channel to the device, or press \"Cancel\" to revert back to the current device settings."
                                             , "Mx5 Device Management Utility", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                else
                    result = MessageBox.Show("Changes made to the USB Channel Selector will affect all settings on this device, and may break an existing bluetooth connection." +
                                             "\r\r" + "" +
                                             "\r\r" +
                                             "Press \"OK\" to save the new USB Channel to the device, or press \"Cancel\" to revert back to the current device settings."
                                           , "Mx5 Device Management Utility", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

                if (result == DialogResult.OK)
                {
                    // Turning the save button off first means the unsaved-changes prompt in
                    // DeviceTabControl_Deselecting, which tests this flag, is not raised while the
                    // device restarts.
                    btnSaveDeviceSettings.Enabled = false;

                    // Order matters: Save writes the settings, including the new channel, before
                    // btnReboot_Click sends Jmp2App. btnReboot_Click picks its client from the
                    // currently selected device tab, not from this handler.
                    ModuleSettingUI1.Save();
                    btnReboot_Click(sender, e);

                    // DelayMS waits 10000 ms for the device to restart; only after that are the
                    // device closed and InitMain run to rebuild the view.
                    DelayMS(10000);

                    CloseDevice();
                    InitMain();
                }

                else if (result == DialogResult.Cancel)
                {
                    // Cancel lifts the lock in reverse order and then reloads the device's current
                    // settings through btnGetCurrentSettings_Click.
                    ModuleSettingUI1.enableGroupBoxes();
                    enableUiControls();                       
                    btnGetCurrentSettings_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Each module type on module 1 has a check box to enable it and a combo box for its
        /// channel, and each control calls its own UpdateSettings_ method on ModuleSettingUI1.
        /// </summary>
        private void MsrCheckBox_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_MsrCheckBox();
        }

        private void MsrChannelComboBox_1_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_MsrChannelComboBox();
        }

        private void RfidCheckBox_1_CheckedChanged(object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_RfidCheckBox();
        }

        private void RfidChannelComboBox_1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_RfidChannelComboBox();
        }

        private void SmartCardCheckBox_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_SmartCardCheckBox();
        }

        private void SmartCardChannelComboBox_1_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_SmartCardChannelComboBox();
        }

        private void IButtonCheckBox_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_IButtonCheckBox();
        }

        private void IButtonChannelComboBox_1_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_IButtonChannelComboBox();
        }

        private void BarcodeCheckBox_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_BarcodeCheckBox();
        }

        private void BarcodeChannelComboBox_1_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_BarcodeChannelComboBox();
        }

        private void EmCheckBox_1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_EmCheckBox();
        }

        private void EmChannelComboBox_1_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            ModuleSettingUI1.UpdateSettings_EmChannelComboBox();
        }

        /// <summary>
        /// Module 2's handlers mirror module 1's but go to ModuleSettingUI2; module 2's general
        /// group also has sound, LED and card-slot sensor options that feed UpdateSettings_General.
        /// </summary>
        private void SoundOnCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_General();
        }

        private void LedOnCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_General();
        }

        private void CardSlotSensorCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_General();
        }

        private void EnableAddOnCableCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void ExternalTriggerButtonCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_General();
        }

        private void UpperRadioButton_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_General();
        }

        private void LowerRadioButton_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_General();
        }

        private void AsIsRadioButton_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_General();
        }

        /// <summary>
        /// Runs the same confirm, save, reboot and reinitialise sequence as module 1's USB channel
        /// handler, but against ModuleSettingUI2.
        /// </summary>
        private void UsbChannelSelectorComboBox_2_SelectedIndexChanged(object sender, EventArgs e)
        {
            //
            // re-enable the group boxes so all originally expanded options show up.  
            // the expanded options will be hidden based on the newly selected usb channel being done by disableAllOptions
            //
            ModuleSettingUI2.enableGroupBoxes();

            // This writes the same channelChanged field as module 1's handler, so the field holds
            // the result of whichever module's selector fired last.
            channelChanged = ModuleSettingUI2.UpdateSettings_UsbChannelSelectorComboBox();

            if (channelChanged)
            {
                ModuleSettingUI2.disableAllOptions();
                disableUiControls();   

                DialogResult result;


                // The choice of dialog depends on the DEVICE_TYPE of ModuleSettingUI2's client.
                if (ModuleSettingUI2.GetClient().DEVICE_TYPE == 1)
                    result = MessageBox.Show("Changes made to the USB Channel Selector will affect all settings on this device, including the Device Output Control and the settings for each module. " +
                                              "\r\r" +
                                              "The newly selected USB channel will change all current device settings to factory defaults after the settings are saved onto the device. All current device settings will be lost, and the device will reboot." +
                                              "\r\r" +
                                              "Press \"OK\" to save the new USB Channel to the device, or press \"Cancel\" to revert back to the current device settings."
                                             , "Mx5 Device Management Utility", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                else
                    result = MessageBox.Show("Changes made to the USB Channel Selector will affect all settings on this device, and may break an existing bluetooth connection." +
                                             "\r\r" + "" +
                                             "\r\r" +
                                             "Press \"OK\" to save the new USB Channel to the device, or press \"Cancel\" to revert back to the current device settings."
                                           , "Mx5 Device Management Utility", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

                if (result == DialogResult.OK)
                {
                    btnSaveDeviceSettings.Enabled = false;

                    ModuleSettingUI2.Save();
                    // btnReboot_Click selects the client by tab. With ModuleTabPage_2 selected it
                    // sends Jmp2App to CLIDEVICES[1]; with ModuleTabPage_1 or SettingsFileTabPage
                    // selected it uses CLIDEVICES[0].
                    btnReboot_Click(sender, e);                        
                    DelayMS(10000);

                    // CloseDevice and InitMain run only after the 10000 ms wait, as in module 1's
                    // handler.
                    CloseDevice();
                    InitMain();
                }

                else if (result == DialogResult.Cancel)
                {
                    // On Cancel, the group boxes and form controls are re-enabled and module 2's
                    // settings are read back from the device.
                    ModuleSettingUI2.enableGroupBoxes();
                    enableUiControls();
                    btnGetCurrentSettings_Click(sender, e);
                }
            }
        }

        private void MsrCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_MsrCheckBox();
        }

        private void MsrChannelComboBox_2_SelectedIndexChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_MsrChannelComboBox();
        }

        private void RfidCheckBox_2_CheckedChanged(object sender, System.EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_RfidCheckBox();
        }

        private void RfidChannelComboBox_2_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_RfidChannelComboBox();
        }

        private void SmartCardCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_SmartCardCheckBox();
        }

        private void SmartCardChannelComboBox_2_SelectedIndexChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_SmartCardChannelComboBox();
        }

        private void IButtonCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_IButtonCheckBox();
        }

        private void IButtonChannelComboBox_2_SelectedIndexChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_IButtonChannelComboBox();
        }

        private void BarcodeCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_BarcodeCheckBox();
        }

        private void BarcodeChannelComboBox_2_SelectedIndexChanged(object sender, EventArgs e)
        {
            ModuleSettingUI2.UpdateSettings_BarcodeChannelComboBox();
        }

        /// <summary>
        /// The per-track ISO and AAMVA check boxes and the send-any check box all feed
        /// UpdateSetting_MsrDump, so every change in that set runs the same update.
        /// </summary>
        private void MsrTrack1IsoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrDump();
        }

        private void MsrTrack2IsoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrDump();
        }

        private void MsrTrack3IsoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrDump();
        }

        private void MsrTrack1AamvaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrDump();
        }

        private void MsrTrack2AamvaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrDump();
        }

        private void MsrTrack3AamvaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrDump();
        }


        private void MsrSendAnyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrDump();
        }


        /// <summary>
        /// The per-track start sentinel, end sentinel and send-CR check boxes, their combo boxes
        /// and the track output order combo all go through UpdateSetting_MsrRead.
        /// </summary>
        private void MsrTrack1SsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack2SsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack3SsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack1EsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack2EsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack3EsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack1SendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack2SendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack3SendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }


        private void MsrTrack1SsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack2SsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack3SsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }


        private void MsrTrack1EsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack2EsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrack3EsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }

        private void MsrTrackOutputOrderComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrRead();
        }


        /// <summary>
        /// The group-wide prefix, suffix and CR options have their own updaters (MsrSs, MsrEs,
        /// MsrCr), separate from the per-track read setting above; each check box and its combo box
        /// share one updater.
        /// </summary>
        private void MsrGroupSsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrSs();
        }

        private void MsrGroupSsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrSs();
        }

        private void MsrGroupEsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrEs();
        }

        private void MsrGroupEsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrEs();
        }

        private void MsrGroupCrCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MsrSettingUi.UpdateSetting_MsrCr();
        }


        /// <summary>
        /// The read-sequence check box, track bar and checked list box feed one updater. Scroll
        /// fires while the thumb is dragged, so the setting is updated at each step of the drag.
        /// </summary>
        private void BarcodeFirstReadSequenceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_FirstReadSequence();
        }

        private void BarcodeFirstReadSequenceTrackBar_Scroll(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_FirstReadSequence();
        }

        private void BarcodeFirstReadSequenceCheckedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_FirstReadSequence();
        }

        private void BarcodeSecondReadSequenceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_SecondReadSequence();
        }

        private void BarcodeSecondReadSequenceTrackBar_Scroll(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_SecondReadSequence();
        }

        private void BarcodeSecondReadSequenceCheckedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_SecondReadSequence();
        }

        /// <summary>
        /// Direct-sunlight reading, prefix, suffix and CR each have their own BarcodeSettingUi
        /// updater; prefix and suffix are fed by both their check box and their combo box.
        /// </summary>
        private void BarcodeDirectSunlightReadingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_Daylight();
        }

        private void BarcodePrefixCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_BarcodeSs();
        }

        private void BarcodePrefixComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_BarcodeSs();
        }

        private void BarcodeSuffixCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_BarcodeEs();
        }

        private void BarcodeSuffixComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_BarcodeEs();
        }

        private void BarcodeSendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            BarcodeSettingUi.UpdateSetting_BarcodeCr();
        }

        private void RfidDataFormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Most RFID controls call the single RfidSettingUi.UpdateSetting, including antenna gain,
        /// the auto-read list, the sentinels and send-CR.
        /// </summary>
        private void RfidAntennaGainNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            RfidSettingUi.UpdateSetting();
        }

        private void RfidAutoReadCheckedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            RfidSettingUi.UpdateSetting();
        }

        private void RfidSsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The start-sentinel combo box can be used only while its check box is ticked; its
            // enabled state is set before UpdateSetting runs.
            RfidSsComboBox.Enabled = RfidSsCheckBox.Checked;
            RfidSettingUi.UpdateSetting();
        }

        private void RfidSsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            RfidSettingUi.UpdateSetting();
        }

        private void RfidEsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The end-sentinel combo box follows the same rule: it is enabled only while
            // RfidEsCheckBox is checked.
            RfidEsComboBox.Enabled = RfidEsCheckBox.Checked;
            RfidSettingUi.UpdateSetting();
        }

        private void RfidEsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            RfidSettingUi.UpdateSetting();
        }

        private void RfidSendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            RfidSettingUi.UpdateSetting();
        }

        private void RfidWiegandDataSizeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void RfidDecimalRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio handlers pass RfidHexRadioButton.Checked rather than their own state, so
            // the padding list follows the hex or decimal choice whichever button's event fires.
            RfidSettingUi.UpdatePaddingComboBox(RfidHexRadioButton.Checked);
        }

        private void RfidHexRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons raise CheckedChanged on a switch, so this handler runs on every
            // switch in either direction, and UpdateSetting therefore runs once per switch.
            RfidSettingUi.UpdatePaddingComboBox(RfidHexRadioButton.Checked);
            RfidSettingUi.UpdateSetting();
        }

        private void RfidPaddingTruncationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            RfidSettingUi.UpdateSetting();
        }


        private void RfidCustomPaddingTruncationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The custom padding list has its own updater, and the save button state is then
            // refreshed through RfidSettingUi.Host.
            RfidSettingUi.UpdateCustomPaddingSetting();
            RfidSettingUi.Host.UpdateSaveButton();
        }

        /// <summary>
        /// The align/shift combo is enabled only for command indexes 2 and above, with its first
        /// entry preselected. For example, index 3 gives alignment index 0 and enabled; index 1 or
        /// -1 clears the selection and disables it.
        /// </summary>
        private void RfidAvailableCommandsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (RfidAvailableCommandsComboBox.SelectedIndex >= 2)
            {
                RfidAlignShiftAdjustmentComboBox.SelectedIndex = 0; /* Enhance last Character Alignment */
                RfidAlignShiftAdjustmentComboBox.Enabled = true;
            }
            else
            {
                RfidAlignShiftAdjustmentComboBox.SelectedIndex = -1;
                RfidAlignShiftAdjustmentComboBox.Enabled = false;
            }
        }

        private void RfidAddToListButton_Click(object sender, EventArgs e)
        {
            // Adds the chosen command to the list and updates the setting, then clears the command
            // choice. Setting SelectedIndex to -1 raises SelectedIndexChanged when the index
            // changes, which takes the else branch above and disables the alignment combo.
            RfidSettingUi.UpdateSetting_AddToListButton_Clicked();
            RfidSettingUi.UpdateSetting();
            RfidAvailableCommandsComboBox.SelectedIndex = -1;
        }

        private void RfidClearListButton_Click(object sender, EventArgs e)
        {
            // Clearing the list is followed by UpdateSetting, as after adding a command.
            RfidSettingUi.UpdateSetting_ClearListButton_Clicked();
            RfidSettingUi.UpdateSetting();
        }


        private void EmSsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The EM controls repeat the RFID pattern on EmSettingUi: each sentinel combo is
            // enabled only while its check box is ticked, and then the setting is updated.
            EmSsComboBox.Enabled = EmSsCheckBox.Checked;
            EmSettingUi.UpdateSetting();
        }

        private void EmSsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            EmSettingUi.UpdateSetting();
        }

        private void EmEsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            EmEsComboBox.Enabled = EmEsCheckBox.Checked;
            EmSettingUi.UpdateSetting();
        }

        private void EmEsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            EmSettingUi.UpdateSetting();
        }

        private void EmSendCRCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            EmSettingUi.UpdateSetting();
        }

        private void EmDecimalRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Unlike the RFID decimal handler, both EM radio handlers also call UpdateSetting, so
            // one switch refreshes the padding list and the setting twice, once for each button.
            EmSettingUi.UpdatePaddingComboBox(EmHexRadioButton.Checked);
            EmSettingUi.UpdateSetting();
        }

        private void EmHexRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            EmSettingUi.UpdatePaddingComboBox(EmHexRadioButton.Checked);
            EmSettingUi.UpdateSetting();
        }

        private void EmPaddingTruncationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            EmSettingUi.UpdateSetting();
        }


        private void EmCustomPaddingTruncationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The custom padding list uses its own updater, followed by a save-button refresh
            // through EmSettingUi.Host.
            EmSettingUi.UpdateCustomPaddingSetting();
            EmSettingUi.Host.UpdateSaveButton();
        }

        private void EmAvailableCommandsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same threshold as the RFID commands: index 2 and above enables the alignment combo
            // at entry 0; lower indexes, including -1, clear and disable it.
            if (EmAvailableCommandsComboBox.SelectedIndex >= 2)
            {
                EmAlignShiftAdjustmentComboBox.SelectedIndex = 0; /* Enhance last Character Alignment */
                EmAlignShiftAdjustmentComboBox.Enabled = true;
            }
            else
            {
                EmAlignShiftAdjustmentComboBox.SelectedIndex = -1;
                EmAlignShiftAdjustmentComboBox.Enabled = false;
            }
        }

        private void EmAddToListButton_Click(object sender, EventArgs e)
        {
            // After the command is added and the setting updated, the reset to -1 disables the
            // alignment combo through the handler above.
            EmSettingUi.UpdateSetting_AddToListButton_Clicked();
            EmSettingUi.UpdateSetting();
            EmAvailableCommandsComboBox.SelectedIndex = -1;
        }

        private void EmClearListButton_Click(object sender, EventArgs e)
        {
            EmSettingUi.UpdateSetting_ClearListButton_Clicked();
            EmSettingUi.UpdateSetting();
        }

        /// <summary>
        /// Sends Jmp2App to the client behind the selected device tab, skipping DEVICE_TYPE 2
        /// clients. If no tab is selected, or the selected tab is not one of the three named pages,
        /// nothing is sent.
        /// </summary>
        private void btnReboot_Click(object sender, EventArgs e)
        {
            // CLIDEVICES[0] is looked up before the tab is checked, so the selected unit needs at
            // least one device even when ModuleTabPage_2 is selected.
            CydaNexClient Cli = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]);

            if (DeviceTabControl.SelectedTab != null)
            {
				// Tabs are matched by page name through TabPages[name]. A missing name yields
				// null, which never equals the non-null selected tab.
				if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_1"] ||
                    DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["SettingsFileTabPage"])
                {
                    if (Cli.DEVICE_TYPE != 2)
                        Cli.SERVER.Jmp2App();
                }
                else
                if (DeviceTabControl.SelectedTab == DeviceTabControl.TabPages["ModuleTabPage_2"])
                {
                    // The second client comes from CLIDEVICES[1], so the ModuleTabPage_2 branch
                    // needs a unit with two devices.
                    CydaNexClient Cli2 = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[1]);
                    if (Cli2.DEVICE_TYPE != 2)
                        Cli2.SERVER.Jmp2App();
                }
            }
        }

        /// <summary>
        /// Re-enables the close button that the firmware update handlers turn off before an
        /// upgrade.
        /// </summary>
        public void EnableBackButton()
        {
            DeviceSettingsCloseButton.Enabled = true;
        }

        /// <summary>
        /// Only DEVICE_TYPE 1 clients receive Jmp2App here. A tab name other than the two module
        /// tabs sends nothing but still runs the wait and the tab rebuild.
        /// </summary>
        public void Reboot(string ModuleTabPage)
        {
            if (String.Compare(ModuleTabPage, "ModuleTabPage_1") == 0)
            {
                CydaNexClient Cli = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[0]);
                
                if (Cli.DEVICE_TYPE == 1)
                {
                    Cli.SERVER.Jmp2App();
                }
            }
            else
            if (String.Compare(ModuleTabPage, "ModuleTabPage_2") == 0)
            {
                CydaNexClient Cli = CliUi.GetClient(SelectedCliUnit.CLIDEVICES[1]);

                if (Cli.DEVICE_TYPE == 1)
                {
                    Cli.SERVER.Jmp2App();
                }
            }

            // Waits 15000 ms for the device to restart before the form is reset.
            DelayMS(15000);

            // Both erase buttons are re-enabled here, which undoes the disabling done in the
            // firmware update handlers.
            EraseAllButton.Enabled = true;
            EraseAllButton2.Enabled = true;

            // The main tab strip is cleared and refilled in a fixed order, which drops any device
            // tabs and leaves DeviceSelectorTabPage, SettingsDummyTabPage, ManualTabPage and
            // AboutTabPage; LookupDevices then searches for devices again.
            mainTabControl.Focus();
            mainTabControl.TabPages.Clear();

            mainTabControl.TabPages.Add(DeviceSelectorTabPage);
            mainTabControl.TabPages.Add(SettingsDummyTabPage);
            mainTabControl.TabPages.Add(ManualTabPage);
            mainTabControl.TabPages.Add(AboutTabPage);

            LookupDevices();
        }

        private void DebugClearButton_Click(object sender, EventArgs e)
        {
            DebugListBox.Items.Clear();
        }

        /// <summary>
        /// Dumps the first client's system settings, then its application settings if that list is
        /// not null, writing each through DebugDumpSetting under a header line.
        /// </summary>
        private void DebugGetProfilesButton_Click(object sender, EventArgs e)
        {
            DebugListBox.Items.Add("Sys Settings -------------------------------------------");
            foreach (Mx5Setting Setting in CliUi.GetClients().CLIENTS[0].SYSSETTINGS)
            {
                DebugDumpSetting(Setting);
            }
            DebugListBox.Items.Add("App Settings -------------------------------------------");
            if (CliUi.GetClients().CLIENTS[0].APPSETTINGS != null)
            {
                foreach (Mx5Setting Setting in CliUi.GetClients().CLIENTS[0].APPSETTINGS)
                {
                    DebugDumpSetting(Setting);
                }
            }
        }

        private void DebugSetProfilesButton_Click(object sender, EventArgs e)
        {
            // Calls ClearAll on every client of the unit in turn.
            foreach (CydaNex.CydaNexService.CydaNexClient Cli in CliUi.GetClients().CLIENTS)
            {
                Cli.ClearAll();
            }
        }

        /// <summary>
        /// Writes the setting's name, or a placeholder if NAME is null, then the key ID and bytes
        /// in hex. Every setting is cast to Mx5SettingVal, so it must be of that type or the cast
        /// throws InvalidCastException.
        /// </summary>
        private void DebugDumpSetting(Mx5Setting Setting)
        {
            if (Setting.NAME != null)
            {
                DebugListBox.Items.Add(Setting.NAME);
            }
            else
            {
                DebugListBox.Items.Add("NAME not defined");
            }

            // The line starts with the key ID as four hex digits plus four spaces. For example,
            // key 0x12 with 20 bytes gives "0012    " followed by 16 byte pairs on the first line,
            // then an indented line with the last 4 bytes.
            string Str = Setting.KEY.ID.ToString("X4") + "    ";
            int i;
            for (i = 0; i < ((Mx5SettingVal)Setting).BYTES.Length; ++i)
            {
                Str += ((Mx5SettingVal)Setting).BYTES[i].ToString("X2") + "  ";
                // After every 16th byte, when (i + 1) is a multiple of 16, the line is added and
                // Str restarts as an indent of 11 spaces.
                if ((i + 1) % 16 == 0)
                {
                    DebugListBox.Items.Add(Str);
                    Str = "           ";
                }
            }
            // Flushes a partial last line. With exactly 16 or 32 bytes the last line was already
            // added inside the loop, and with no bytes only the name line appears.
            if (i % 16 != 0)
            {
                DebugListBox.Items.Add(Str);
            }
        }

		/// <summary>
		/// Sends Jmp2App to client 0, waits 12000 ms, then closes the device and runs InitMain to
		/// rebuild the view.
		/// </summary>
		private void FwupReactivateFirmware1Button_Click(object sender, EventArgs e)
		{
			CliUi.GetClients().CLIENTS[0].SERVER.Jmp2App();
			DelayMS(12000);
			CloseDevice();
			InitMain();
		}

		/// <summary>
		/// Does the same for client 1, through CLIENTS[1].
		/// </summary>
		private void FwupReactivateFirmware2Button_Click(object sender, EventArgs e)
		{
			CliUi.GetClients().CLIENTS[1].SERVER.Jmp2App();
			DelayMS(12000);
			CloseDevice();
			InitMain();	
		}

        private void FwupUpdateFirmwareButton_1_Click(object sender, EventArgs e)
        {
            /* Grey-out EraseAll buttons until exit of device control pages */
            EraseAllButton.Enabled = false;
            // The erase button and the close button are turned off before ModuleFwupUI1.Upgrade
            // starts; EnableBackButton and Reboot turn them back on.
            DeviceSettingsCloseButton.Enabled = false;

            // The tab name passed to Upgrade is one of the two names that Reboot compares against.
            ModuleFwupUI1.Upgrade(this, "ModuleTabPage_1");
        }

        private void FwupBrowseButton_1_Click(object sender, EventArgs e)
        {
            // Opens a file browse using the filter string supplied by ModuleFwupUI1 itself.
            ModuleFwupUI1.Browse(ModuleFwupUI1.GetBrowseFilterString());
        }

        private void FwupUpdateFirmwareButton_2_Click(object sender, EventArgs e)
        {
            /* Grey-out EraseAll buttons until exit of device control pages */
            EraseAllButton2.Enabled = false;
            DeviceSettingsCloseButton.Enabled = false;

            // Module 2's upgrade disables EraseAllButton2 and the close button, then passes
            // "ModuleTabPage_2".
            ModuleFwupUI2.Upgrade(this, "ModuleTabPage_2");
        }

        private void FwupBrowseButton_2_Click(object sender, EventArgs e)
        {
            ModuleFwupUI2.Browse(ModuleFwupUI2.GetBrowseFilterString());
        }

        private void FwupShowAllHardwareIdsCheckBox_1_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void FwupShowAllHardwareIdsCheckBox_2_CheckedChanged(object sender, EventArgs e)
        {
        }

      
        /// <summary>
        /// Runs before the selected device tab changes, and does nothing once UnitClosed is set.
        /// </summary>
        private void DeviceTabControl_Deselecting(object sender, TabControlCancelEventArgs e)
        {
            if (!UnitClosed)
            {
                //
                // The deselecting method occurs when the device tab has a series of event occurances prior to the tab being deselected.
                // It may be a combination of the UpdateSettings_General() events OR btnSaveDeviceSettings.Enabled
                // 
                // If btnSaveDeviceSettings.Enabled, then present a message box asking the user if he wants to save the changes
                // made or, cancel the save.  This occurs when tabing to a new page or switching to another tab selection -> 
                // only to find out the device is still rebooting and has not completed the transaction (e.g. firmware update)
                //
                if (btnSaveDeviceSettings.Enabled)
                {
                    DialogResult response;

                    response = MessageBox.Show("You have made changes to the reader's settings. " +
                                               "\rWould you like to save your settings to the device?",
                        "Mx5 Device Management Utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    // Yes saves and lets the tab switch go ahead; No cancels the switch and
                    // reloads the device's current settings into the controls.
                    if (response == DialogResult.Yes)
                    {
                        btnSaveNewSettings_Click(sender, e);
                    }

                    else if (response == DialogResult.No)
                    {
                        e.Cancel = true;
                        btnGetCurrentSettings_Click(sender, e);
                    }
                }
                else if (deviceRebooting)
                {
                    // if user tries to switch selections on-the-fly while devices are being rebooted, show message and cancel operation

                    MessageBox.Show("The device is currently rebooting. Please stand-by.",
                        "Mx5 Device Management Utility", MessageBoxButtons.OK, MessageBoxIcon.Question);
                    // This is reached only when there are no unsaved changes; the switch is
                    // blocked for as long as deviceRebooting is set.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// e.Argument is a delay in milliseconds boxed as an int. It is turned into whole seconds,
        /// with one sleep and one ReportProgress per second. For example, 12000 gives loop 12 and
        /// increment 8, reporting 8, 16 and so on up to 96, then the final 100.
        /// </summary>
        private void WaitBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {          
            // Integer division drops part seconds: 15500 ms gives 15 one-second sleeps. An
            // argument below 1000 gives loop 0, and the next line then throws
            // DivideByZeroException, so at least 1000 is required.
            int loop = (int)e.Argument / 1000;
            // Above 100 seconds the increment is 0, so every report is 0 until the final 100.
            int increment = 100 / loop;

            for (int i = 1; i <= loop; i++)
            {
                Thread.Sleep(1000);
                WaitBackgroundWorker.ReportProgress(increment * i);
            }
            // make sure we hit 100% and close the form
            WaitBackgroundWorker.ReportProgress(100);
        }

        /// <summary>
        /// Caps the reported percentage at 100 before passing it to UtilWaitForm.UpdateProgress.
        /// </summary>
        private void WaitBackgroundWorker_ProgressChanged(System.Object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage > 100)
            {
                UtilWaitForm.UpdateProgress(100);
            }
            else
            {
                UtilWaitForm.UpdateProgress(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// Closes, disposes and nulls UtilWaitForm when the worker finishes, so a later wait needs
        /// a new form instance.
        /// </summary>
        private void WaitBackgroundWorker_RunWorkerCompleted(System.Object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            UtilWaitForm.Close();
            UtilWaitForm.Dispose();
            UtilWaitForm = null;
        }

        /// <summary>
        /// Resolves the manual's file name against the process's current directory and appends a
        /// "#page=" fragment. It stores the result in manualPDFPath before switching to the manual
        /// tab; for example, page 6 gives the full path ending in "#page=6".
        /// </summary>
        private void ShowHelpPage(int page)
        {
            string str = System.IO.Path.GetFullPath(GARNERIXITY_MANUAL_NAME);
            manualPDFPath = str + "#page=" + page.ToString();
            mainTabControl.SelectTab(ManualTabPage);
        }

        private void MainHelpButton_Click(object sender, EventArgs e)
        {
            // The main help button opens the manual at page 6.
            ShowHelpPage(6);

        }

        /// <summary>
        /// Using the background worker to prevent UI lockup while refreshing/looking up the device lists
        /// </summary>
        private void RefreshBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The argument is unboxed as an int and then replaced by 10, so its value has no
            // effect, but it must still be a boxed int.
            int loop = (int)e.Argument;

            loop = 10;  // hard code 10 seconds

            // deviceListRefreshing is set to true here and is not cleared anywhere in this method.
            deviceListRefreshing = true;


            // loop for 10 seconds or until cancel is pending

            for (int i = 0; i <= loop; i++)
            {
                // Cancellation is checked before each one-second sleep and ends the run with
                // e.Cancel set. i runs from 0 through 10, so a run that is not cancelled makes 11
                // sleeps, about 11 seconds.
                if (RefreshBackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                Thread.Sleep(1000);

            }
        }

        /// <summary>
        /// Caps values above 100 before assigning them to DeviceSelectProgressBar.Value.
        /// </summary>
        private void RefreshBackgroundWorker_ProgressChanged(System.Object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage > 100)
            {
                DeviceSelectProgressBar.Value = 100;
            }
            else
            {
                DeviceSelectProgressBar.Value = e.ProgressPercentage;
            }
        }

        #endregion

    }
}
