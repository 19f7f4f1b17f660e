/*
 * Connects the settings tab's controls to the device's stored settings, with separate paths for
 * SRL devices (SrlProfile set) and all others. For SRL devices, the UpdateSrlUI_* methods fill the
 * controls from the gBlock2/gBlock3 byte blocks. UpdateSrlSettings packs the control states back
 * into the same byte layout, and SrlSettingsChanged/SrlOutputChanged compare that image with
 * SrlProfile.GEN_SETTINGS to drive the save button. For other devices, the change handlers write
 * control state into Mx5Setting objects and FicManager, and Save persists them through CliClient.
 * Every handler does nothing while InitFlag is set, which UpdateFicManager(true) does while it
 * loads values into the controls. A channel change sets NewFwFlag, which makes Save switch the
 * channel or reload the app instead of saving ordinary settings.
 */
using System;
using System.Windows.Forms;
using System.Linq;


using System.IO.Ports;

using Microsoft.Win32;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5FIC;
using Mx5Manager;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using DraveDor.Mx5Protocol;
using Mx5Cpp;
using System.Runtime.CompilerServices;

namespace GarneRix
{
	public partial class GarneRixForm : Form
    {
		public partial class ModuleSettingUI
		{
			/// <summary>
			/// Shows one function's state in its controls. If the function is unsupported, the
			/// checkbox and channel combo are disabled and unchecked. If it is read-only, the
			/// checkbox is disabled but still shows ENABLE. The channel combo is enabled only when
			/// the checkbox is both editable and checked. The encryption combo is disabled on every
			/// path, whatever Fn holds.
			/// </summary>
			private void UpdateUI_FnCheckBox_ChannelComboBox_EncryptionComboBox(Mx5Fn Fn, CheckBox FnCheckBox, ComboBox ChannelComboBox, ComboBox EncryptionComboBox)
			{
				if (Fn.SUPPORT)
				{
					FnCheckBox.Enabled = !Fn.READONLY;
					FnCheckBox.Checked = Fn.ENABLE;
					if(FnCheckBox.Enabled && FnCheckBox.Checked)
                    {
						ChannelComboBox.Enabled = true;
                    }
                    else
                    {
						// Only an editable but unchecked function loses its channel list and shows
						// the placeholder text. A read-only function keeps its items and is only
						// disabled.
						if(FnCheckBox.Enabled)
                        {
							ChannelComboBox.SelectedItem = null;
							ChannelComboBox.Items.Clear();
							ChannelComboBox.Text = "No selection";
						}
						ChannelComboBox.Enabled = false;
					}
				}
				else
				{
					FnCheckBox.Enabled = false;
					FnCheckBox.Checked = false;
					ChannelComboBox.Enabled = false;
				}
				EncryptionComboBox.Enabled = false;
            }


			/// <summary>
			/// If Channels is null or empty, the method returns before clearing, so the combo keeps
			/// its old items. Otherwise the list is cleared first, so an unchecked function ends
			/// with an empty list. When checked, every channel is added and the one whose PORT
			/// equals Cn.PORT is selected. If several match, the last one stays selected; if none
			/// match, there is no selection.
			/// </summary>
			private void UpdateUI_ChannelComboBox(Mx5Cn Cn, Mx5FicChannels Channels, CheckBox FnCheckBox, ComboBox ChannelComboBox)
			{
				if (Channels == null || (Channels.CHANNELS.Count==0))
					return;
				ChannelComboBox.Items.Clear();

				if (FnCheckBox.Checked)
				{
					foreach (Mx5FicChannel ch in Channels.CHANNELS)
					{
						ChannelComboBox.Items.Add(ch);
						if (ch.PORT == Cn.PORT)
						{
							ChannelComboBox.SelectedItem = ch;
						}
					}
				}
			}


            #region SRL UI section
            # region CardSlot UI
            /// <summary>
            /// Convert.ToBoolean turns any nonzero byte into true. These byte positions (gBlock2[0]
            /// LED, gBlock2[1] sound, gBlock3[3] sensor, gBlock3[4] trigger) are the same ones
            /// UpdateSrlSettings writes back, so the round trip lines up.
            /// </summary>
            private void UpdateSrlUI_General()
            {
                LedOnCheckBox.Checked = Convert.ToBoolean(gBlock2[0]);
                SoundOnCheckBox.Checked = Convert.ToBoolean(gBlock2[1]);
                CardSlotSensorCheckBox.Checked = Convert.ToBoolean(gBlock3[3]);
                ExternalTriggerButtonCheckBox.Checked = Convert.ToBoolean(gBlock3[4]);

                EnableAddOnCableCheckBox.Enabled = false;
                CharacterCaseGroupBox.Enabled = false;
            }

            private void UpdateSrlUI_ModuleInformationLabel()
            {  
                string DeviceName, FwVersion;

                // Turns the hardware ID bytes into one uppercase hex string without separators;
                // for example, bytes 0x1A, 0x02 become "1A02".
                string id = BitConverter.ToString(SrlProfile.HWID).Replace("-", string.Empty);

                // With a master object present, the name and firmware come from it. Otherwise both
                // are looked up in XmlConfig, the firmware by CliClient.SRLPROFILE.HWID rather
                // than SrlProfile.HWID.
                if (SrlProfile.SRLMASTER != null)
                {
                    DeviceName = XmlConfig.GetDeviceName(((Mx5SrlMaster)SrlProfile.SRLMASTER).getHWID());
                    FwVersion = SrlProfile.SRLMASTER.getMainVersion();
                }
                else
                {
                    DeviceName = XmlConfig.GetDeviceName(SrlProfile.HWID);
                    FwVersion = XmlConfig.GetDeviceFirmwareVersion(CliClient.SRLPROFILE.HWID);
                }
                
                // The text is appended rather than assigned, so the labels keep whatever they held
                // before this call.
                ModuleInformation1Label.Text += "Model: " + DeviceName;
                ModuleInformation2Label.Text += "Hardware ID: " + id;
                ModuleInformation2Label.Text += "             Channel Number: " + SrlProfile.CHANNEL_PID;
                ModuleInformation2Label.Text += "             BOS Version: " + FwVersion;
            }
            #endregion

            #region Module Tab With Bypasses
            /// <summary>
            /// Rebuilds the channel list with one SrlChannel per PID in CHANNEL_PIDLIST and only
            /// then selects the device's channel. SrlGetDeviceChannel searches the items added
            /// here, so the selection has to come after the fill.
            /// </summary>
            private void UpdateSrlUI_ChannelSelector()
            {
                UsbChannelSelectorComboBox.Items.Clear();
                foreach (string id in SrlProfile.CHANNEL_PIDLIST)
                {
                    SrlChannel srlchannel = new SrlChannel(id);
                    UsbChannelSelectorComboBox.Items.Add(srlchannel);
                }

                SrlGetDeviceChannel();
                UpdateUI_ChannelInfoComboBox();
            }

            /// <summary>
            /// Decides which output targets each module combo offers. The channel number is used
            /// directly as an index into outChannelContent. For example, CHANNEL_NUM 1 offers only
            /// "BT-COM" with the combos locked, while CHANNEL_NUM 3 offers the first two names and
            /// leaves the combos editable for the user.
            /// </summary>
            private void UpdateSrlUI_DeviceOutput()
            {
                MsrChannelComboBox.Items.Clear();
                BarcodeChannelComboBox.Items.Clear();
                RfidChannelComboBox.Items.Clear();

                // Out_MSR Channel ComboBox
                string[] outChannelContent = new string[] { "VRS1", "BT-COM", "BT-KB"};
                int chnum = SrlProfile.CHANNEL_NUM;

                // Channels below 3 are fixed outputs: the single matching name is listed and the
                // combos are disabled, so the user cannot pick another target.
                if(chnum != 3)
                {
                    MsrChannelComboBox.Items.Add(outChannelContent[chnum]);
                    BarcodeChannelComboBox.Items.Add(outChannelContent[chnum]);
                    RfidChannelComboBox.Items.Add(outChannelContent[chnum]);

                    MsrChannelComboBox.Enabled = false;
                    BarcodeChannelComboBox.Enabled = false;
                    RfidChannelComboBox.Enabled = false;

                }
                else
                {
                    MsrChannelComboBox.Items.Add(outChannelContent[0]);
                    MsrChannelComboBox.Items.Add(outChannelContent[1]);
                    BarcodeChannelComboBox.Items.Add(outChannelContent[0]);
                    BarcodeChannelComboBox.Items.Add(outChannelContent[1]);
                    RfidChannelComboBox.Items.Add(outChannelContent[0]);
                    RfidChannelComboBox.Items.Add(outChannelContent[1]);
                 }
            }
            
            /// <summary>
            /// Depends on UpdateSrlUI_DeviceOutput having filled the combo. Below channel 3, the
            /// single item at index 0 is selected. At channel 3 or above, the index comes from
            /// gBlock2[5], and ComboBox throws if that index is outside the item list.
            /// </summary>
            private void UpdateSrlUI_MagOutput()
            {
                MsrCheckBox.Enabled = true;
                MsrCheckBox.Checked = Convert.ToBoolean(gBlock2[4]);
               
                if (MsrChannelComboBox.Items != null)
                {
                    if(SrlProfile.CHANNEL_NUM < 3)
                    {
                        MsrChannelComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        MsrChannelComboBox.Enabled = true;
                        MsrChannelComboBox.SelectedIndex = Convert.ToInt32(gBlock2[5]);
                    }
                }
            }

            /// <summary>
            /// Same pattern as the MSR output: gBlock2[8] holds the enable flag and gBlock2[9] the
            /// channel index.
            /// </summary>
            private void UpdateSrlUI_RFIDOutput()
            {

                RfidCheckBox.Enabled = true;
                RfidCheckBox.Checked = Convert.ToBoolean(gBlock2[8]);
                 if (RfidChannelComboBox.Items != null)
                 {
                    if (SrlProfile.CHANNEL_NUM < 3)
                    {
                        RfidChannelComboBox.SelectedIndex = 0;
                    }
                    else
                    {              
                        RfidChannelComboBox.Enabled = true;
                        RfidChannelComboBox.SelectedIndex = Convert.ToInt32(gBlock2[9]);
                      }
                }
           }

           /// <summary>
           /// Same pattern as the MSR output: gBlock2[2] holds the enable flag and gBlock2[3] the
           /// channel index.
           /// </summary>
           private void UpdateSrlUI_BarcodeOutput()
            {  
                BarcodeCheckBox.Enabled = true;
                BarcodeCheckBox.Checked = Convert.ToBoolean(gBlock2[2]);
                if (BarcodeChannelComboBox.Items != null)
                {
                    if(SrlProfile.CHANNEL_NUM < 3)
                    {
                        BarcodeChannelComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        BarcodeChannelComboBox.Enabled = true;
                        BarcodeChannelComboBox.SelectedIndex = Convert.ToInt32(gBlock2[3]);
                    }
                }
            }
            #endregion

            #region independent settings
            /// <summary>
            /// Selects the entry whose CHANNEL_NUM equals the device's. The loop does not stop at a
            /// match, so the last match wins. With no match, the previous selection stays.
            /// </summary>
            private void SrlGetDeviceChannel()
            {
                for (int i = 0; i < UsbChannelSelectorComboBox.Items.Count; i++)
                {
                    if (((SrlChannel)UsbChannelSelectorComboBox.Items[i]).CHANNEL_NUM == SrlProfile.CHANNEL_NUM)
                    {
                        UsbChannelSelectorComboBox.SelectedIndex = i;
                    }
                }
            }

            
            /// <summary>
            /// Builds the full general-settings image: the first stored block unchanged, then a
            /// 10-byte second block from the UI, then a 10-byte third block. The second block holds
            /// LED at [0], sound at [1], barcode enable/channel at [2]/[3], MSR at [4]/[5], stored
            /// bytes at [6]/[7] and RFID at [8]/[9]. The result is g1.Length + 20 bytes long.
            /// </summary>
            public byte[] UpdateSrlSettings()
            {
                byte[] Dblock1 = new byte[10];
                byte[] Dblock2 = new byte[10];
                // GEN_SETTINGS needs at least three blocks, and g2 and g3 are read up to index 9.
                byte[] g1 = SrlProfile.GEN_SETTINGS.ElementAt(0);
                byte[] g2 = SrlProfile.GEN_SETTINGS.ElementAt(1);
                byte[] g3 = SrlProfile.GEN_SETTINGS.ElementAt(2);

                Dblock1[0] = Convert.ToByte(LedOnCheckBox.Checked);
                Dblock1[1] = Convert.ToByte(SoundOnCheckBox.Checked);
                Dblock1[6] = g2[6];
                Dblock1[7] = g2[7];

                // For an installed module, the channel byte is CHANNEL_NUM itself when it is below
                // 3, whatever the combo shows; for example, channel 2 gives byte 2. At exactly 3
                // the byte is the combo index. Any other value leaves the byte at 0 from the array
                // initialiser. For a module that is not installed, the stored bytes pass through
                // unchanged.
                if (SrlProfile.isModuleInstalled(DraveDor.Mx5Profile.MODS.BARCODE))
                {
                    Dblock1[2] = Convert.ToByte(BarcodeCheckBox.Checked);
                    if (SrlProfile.CHANNEL_NUM < 3)
                    {
                        Dblock1[3] = Convert.ToByte(SrlProfile.CHANNEL_NUM);
                    }
                    else if (SrlProfile.CHANNEL_NUM == 3)
                    {
                        Dblock1[3] = Convert.ToByte(BarcodeChannelComboBox.SelectedIndex);
                    }

                }
                else
                {
                    Dblock1[2] = g2[2];
                    Dblock1[3] = g2[3];
                }

                // The MSR bytes follow the same rule as the barcode bytes, at positions 4 and 5.
                if (SrlProfile.isModuleInstalled(DraveDor.Mx5Profile.MODS.MSR))
                {
                    Dblock1[4] = Convert.ToByte(MsrCheckBox.Checked);
                    if (SrlProfile.CHANNEL_NUM < 3)
                    {
                        Dblock1[5] = Convert.ToByte(SrlProfile.CHANNEL_NUM);
                    }
                    else if (SrlProfile.CHANNEL_NUM == 3)
                    {
                        Dblock1[5] = Convert.ToByte(MsrChannelComboBox.SelectedIndex);
                    }
                }
                else
                {
                    Dblock1[4] = g2[4];
                    Dblock1[5] = g2[5];
                }
                // The RFID bytes follow the same rule, at positions 8 and 9.
                if (SrlProfile.isModuleInstalled(DraveDor.Mx5Profile.MODS.RFID))
                {
                    Dblock1[8] = Convert.ToByte(RfidCheckBox.Checked);
                    if (SrlProfile.CHANNEL_NUM < 3)
                    {
                        Dblock1[9] = Convert.ToByte(SrlProfile.CHANNEL_NUM);
                    }
                    else if (SrlProfile.CHANNEL_NUM == 3)
                    {
                        Dblock1[9] = Convert.ToByte(RfidChannelComboBox.SelectedIndex);
                    }
                }
                else
                {
                    Dblock1[8] = g2[8];
                    Dblock1[9] = g2[9];
                }

                // Only bytes 3–4 of the second block come from the UI. The other bytes keep what
                // the device stored there.
                Dblock2[0] = g3[0]; 
                Dblock2[1] = g3[1]; 
                Dblock2[2] = g3[2]; 
                Dblock2[3] = Convert.ToByte(CardSlotSensorCheckBox.Checked);
                Dblock2[4] = Convert.ToByte(ExternalTriggerButtonCheckBox.Checked);
                // Copies bytes 5 to 9 of the stored third block to the same positions.
                Buffer.BlockCopy(g3, 5, Dblock2, 5, 5);

                // The blocks are concatenated in the same order as GEN_SETTINGS, so
                // SrlSettingsChanged can compare the two arrays byte for byte.
                byte[] combine = new byte[g1.Length + Dblock1.Length + Dblock2.Length];

                Buffer.BlockCopy(g1, 0, combine, 0, g1.Length);
                Buffer.BlockCopy(Dblock1, 0, combine, g1.Length, Dblock1.Length);
                Buffer.BlockCopy(Dblock2, 0, combine, g1.Length + Dblock1.Length, Dblock2.Length);
               
                return combine;
            }
            

            /// <summary>
            /// Enables the save button when the rebuilt image differs from the stored blocks and
            /// disables it when they are equal. The early returns for null or a length mismatch
            /// leave the button as it was.
            /// </summary>
            public bool SrlSettingsChanged() // return false if general settings has not changed
            {
                byte[] returnArray = UpdateSrlSettings();


                byte[] block1 = SrlProfile.GEN_SETTINGS.ElementAt(0);
                byte[] block2 = SrlProfile.GEN_SETTINGS.ElementAt(1);
                byte[] block3 = SrlProfile.GEN_SETTINGS.ElementAt(2);

                byte[] combine = new byte[block1.Length + block2.Length + block3.Length];

                Buffer.BlockCopy(block1, 0, combine, 0, block1.Length);
                Buffer.BlockCopy(block2, 0, combine, block1.Length, block2.Length);
                Buffer.BlockCopy(block3, 0, combine, block1.Length + block2.Length, block3.Length);

                if (returnArray == null)
                    return false;
                if (combine.Length != returnArray.Length)
                    return false;
                if (!combine.SequenceEqual(returnArray))
                {
                    btnSaveDeviceSettings.Enabled = true;
                    return true;
                    }
                btnSaveDeviceSettings.Enabled = false;
                return false;
            }

 
 /// <summary>
 /// Compares only bytes 2 to 9 of the second block, so a change to LED or sound alone counts as no
 /// output change. Unlike SrlSettingsChanged, this does not touch the save button.
 /// </summary>
 public bool SrlOutputChanged() // return false if output device has not changed
            {
                byte[] returnArray = UpdateSrlSettings();

                byte[] block = SrlProfile.GEN_SETTINGS.ElementAt(1);
                byte[] block2 = new byte[block.Length];

                for (int i = 0; i < block.Length; i++)
                {
                    // The slice starts at block.Length. Because g1 comes first in the image, this
                    // slice is the UI-built second block when g1 has the same length as the stored
                    // second block.
                    block2[i] = returnArray[i + block.Length];
                }

                if (block2[2] != block[2])
                    return true;
                if (block2[3] != block[3])
                    return true;
                if (block2[4] != block[4])
                    return true;
                if (block2[5] != block[5])
                    return true;
                if (block2[6] != block[6])
                    return true;
                if (block2[7] != block[7])
                    return true;
                if (block2[8] != block[8])
                    return true;
                if (block2[9] != block[9])
                    return true;
                return false;
            }
            #endregion independent settings

            /// <summary>
            /// Run for the save-button side effect of SrlSettingsChanged; the result of
            /// SrlOutputChanged is discarded here.
            /// </summary>
            private void checkDeviceOutput()
            {
                SrlSettingsChanged();
                SrlOutputChanged();
            }
            #endregion SRL UI section 

            /// <summary>
            /// Calls every control's handler in a fixed order. Many of them have empty bodies in
            /// this class.
            /// </summary>
            private void UpdateSettings() 
			{
				UpdateSettings_ModuleTabPage();
				UpdateSettings_GeneralGroupBox();
				UpdateSettings_SoundOnCheckBox();
				UpdateSettings_LedOnCheckBox();
				UpdateSettings_CardSlotSensorCheckBox();
				UpdateSettings_EnableAddOnCableCheckBox();
				UpdateSettings_ExternalTriggerButtonCheckBox();
				UpdateSettings_CharacterCaseGroupBox();
				UpdateSettings_UpperRadioButton();
				UpdateSettings_LowerRadioButton();
				UpdateSettings_AsIsRadioButton();
				UpdateSettings_ControlOptionsGroupBox();
				UpdateSettings_AllCurrentUsbChannelsUsedGroupBox();
				UpdateSettings_AllCurrentUsbChannelsUsedLabel();
				UpdateSettings_UsbChannelSelectorGroupBox();
				UpdateSettings_UsbChannelSelectorComboBox();
				UpdateSettings_IndependantUsbModulesGroupBox();
				UpdateSettings_DeviceOutputControlGroupBox();
				UpdateSettings_MsrCheckBox();
				UpdateSettings_MsrChannelComboBox();
				UpdateSettings_MsrEncryptionComboBox();
				UpdateSettings_RfidCheckBox();
				UpdateSettings_RfidChannelComboBox();
				UpdateSettings_RfidEncryptionComboBox();
				UpdateSettings_SmartCardCheckBox();
				UpdateSettings_SmartCardChannelComboBox();
				UpdateSettings_SmartCardEncryptionComboBox();
				UpdateSettings_IButtonCheckBox();
				UpdateSettings_IButtonChannelComboBox();
				UpdateSettings_IButtonEncryptionComboBox();
				UpdateSettings_BarcodeCheckBox();
				UpdateSettings_BarcodeChannelComboBox();
				UpdateSettings_BarcodeEncryptionComboBox();
				UpdateSettings_ImagerEncryptionComboBox();
				UpdateSettings_EmCheckBox();
				UpdateSettings_EmChannelComboBox();
				UpdateSettings_EmEncryptionComboBox();
				UpdateSettings_OEM2CheckBox();
				UpdateSettings_OEM2ChannelComboBox();
				UpdateSettings_OEM2EncryptionComboBox();
				UpdateSettings_ModuleInformationGroupBox();
				UpdateSettings_ModuleInformationLabel();
			}


			private void UpdateSettings_ModuleTabPage()
			{
			}

			private void UpdateSettings_GeneralGroupBox()
			{
			}

			private void UpdateSettings_ExternalTriggerButtonCheckBox()
			{
			}

			private void UpdateSettings_CardSlotSensorCheckBox()
			{
			}

			private void UpdateSettings_LedOnCheckBox()
			{
			}

			private void UpdateSettings_EnableAddOnCableCheckBox()
			{
			}

			private void UpdateSettings_SoundOnCheckBox()
			{
			}

			private void UpdateSettings_CharacterCaseGroupBox()
			{
			}

			private void UpdateSettings_LowerRadioButton()
			{
			}

			private void UpdateSettings_AsIsRadioButton()
			{
			}

			private void UpdateSettings_UpperRadioButton()
			{
			}
			public void  UpdateSettings_General()
			{
				// The guard stops these handlers from writing back while the UI is being filled
				// from stored values.
				if (!InitFlag)
				{
                    /* If SRL, then this data would be available already */
                    if (SrlProfile != null)
                    {
                        // SRL settings are read back from the controls by UpdateSrlSettings at
                        // save time, so here only the save button is re-evaluated.
                        SrlSettingsChanged();
                        return;
                    }


                    // Copies each general checkbox into the peripheral setting; Refresh is called
                    // after every field is assigned.
                    Mx5SettingPeriphrals Inst = (Mx5SettingPeriphrals)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingPeriphrals.SETTING_ID));
                    Inst.LED_ENABLED = LedOnCheckBox.Checked;
					Inst.BEEP_ENABLED = SoundOnCheckBox.Checked;
					Inst.EXTENDEDBEEP_ENABLED = ExtendedBeepCheckBox.Checked;
					Inst.SENSOR_ENABLED = CardSlotSensorCheckBox.Checked;
					Inst.BUTTON_ENABLED = ExternalTriggerButtonCheckBox.Checked;
					Inst.CABLE_ENABLED = EnableAddOnCableCheckBox.Checked;
					Inst.Refresh();

					Mx5SettingCharCase Inst2 = (Mx5SettingCharCase)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingCharCase.SETTING_ID));

					// If no case radio button is checked, CASE keeps its previous value.
					if (LowerRadioButton.Checked)
					{
						Inst2.CASE = (byte)CaseConvert.LowerCase;
					}
					else if (UpperRadioButton.Checked)
					{
						Inst2.CASE = (byte)CaseConvert.UpperCase;
					}
					else if (AsIsRadioButton.Checked)
					{
						Inst2.CASE = (byte)CaseConvert.AsIs;
					}

					Inst2.Refresh();

					UpdateSaveButton();
				}
			}

			private void UpdateSettings_ControlOptionsGroupBox()
			{
			}

			private void UpdateSettings_AllCurrentUsbChannelsUsedGroupBox()
			{
			}

			private void UpdateSettings_AllCurrentUsbChannelsUsedLabel()
			{
			}

			private void UpdateSettings_UsbChannelSelectorGroupBox()
			{
			}

			/// <summary>
			/// Returns true when the chosen channel needs new firmware, in which case the next Save
			/// switches the channel or reloads the app. For SRL devices, the selected SrlChannel is
			/// compared with the current CHANNEL_NUM.
			/// </summary>
			public bool UpdateSettings_UsbChannelSelectorComboBox()
			{
				if (!InitFlag)
				{
                    if (SrlProfile != null)
                    {
                        SrlChannel newChannel = (SrlChannel)UsbChannelSelectorComboBox.SelectedItem;
                        
                        UpdateUI_ChannelInfoComboBox();
                        if (SrlProfile.CHANNEL_NUM != newChannel.CHANNEL_NUM)
                        {
                            NewFwFlag = true;
                            wasChannelChanged = true;
                            return true;
                        }
                        else
                        {
                            // Choosing the current channel again clears NewFwFlag but leaves
                            // wasChannelChanged set; enableGroupBoxes clears that one.
                            NewFwFlag = false;
                        }

                        return false;
                    }
                    // In the non-SRL path, VIDPID0 is compared with the pending VIDPID. For
                    // example, with VIDPID0 = A and VIDPID = B, choosing A clears NewFwFlag and
                    // choosing C sets it. With VIDPID equal to VIDPID0, only a different ID sets
                    // it.
                    uint newVidPid = ((Mx5VidPid)UsbChannelSelectorComboBox.SelectedItem).VIDPID;

					if (FicManager.VIDPID0 == FicManager.VIDPID)
					{
						if (newVidPid != FicManager.VIDPID)
						{
							NewFwFlag = true;
							wasChannelChanged = true;
						}
					}
					else if (newVidPid == FicManager.VIDPID0)
					{
						NewFwFlag = false;
					}
					else
					{
						NewFwFlag = true;
						wasChannelChanged = true;
					}

					// The new ID is stored in FicManager and in the app setting on every path,
					// including when NewFwFlag ends up false.
					FicManager.VIDPID = newVidPid;
					((Mx5SettingVidPid)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID))).Update(new Mx5SettingVidPid(FicManager.VIDPID));

					UpdateSaveButton();
                    UpdateUI_ChannelInfoComboBox();
                    if (NewFwFlag == true)
                        return true;
                    return false;
				}

                return false;
			}

			private void UpdateSettings_IndependantUsbModulesGroupBox()
			{
			}

			private void UpdateSettings_DeviceOutputControlGroupBox()
			{
			}


            #region enable-disable combobox controls
            /// <summary>
            /// The checkbox handlers share one pattern. For SRL devices they re-evaluate the save
            /// state and, when the channel is selectable (above 2), enable the channel combo to
            /// match the checkbox. For other devices they forward to
            /// UpdateFicManagerDevice_*(false).
            /// </summary>
            public void UpdateSettings_MsrCheckBox()
			{
				if (!InitFlag)
				{
                    
					if (SrlProfile != null)
                    {
						checkDeviceOutput();
						if (SrlProfile.CHANNEL_NUM > 2)
						{
							MsrChannelComboBox.Enabled = MsrCheckBox.Checked;
						}
						return;
					}
						
						UpdateFicManagerDevice_Msr(false);
				}
			}

			public void UpdateSettings_RfidCheckBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						if (SrlProfile.CHANNEL_NUM > 2)
						{
							RfidChannelComboBox.Enabled = RfidCheckBox.Checked;
                                
						}
						return;
					}
					UpdateFicManagerDevice_Rfid(false);
				}
			}

			public void UpdateSettings_SmartCardCheckBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						if (SrlProfile.CHANNEL_NUM > 2)
						{
							SmartCardChannelComboBox.Enabled = SmartCardCheckBox.Checked;
						}
				
						return;
					}
					UpdateFicManagerDevice_SmartCard(false);
				}
			}

			public void UpdateSettings_IButtonCheckBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						if (SrlProfile.CHANNEL_NUM > 2)
						{
							IButtonChannelComboBox.Enabled = IButtonCheckBox.Checked;
						}
						
						return;
					}
					UpdateFicManagerDevice_IButton(false);
				}
			}

			public void UpdateSettings_BarcodeCheckBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						if (SrlProfile.CHANNEL_NUM > 2)
						{
							BarcodeChannelComboBox.Enabled = BarcodeCheckBox.Checked;
						}
						
						return;
					}
					UpdateFicManagerDevice_Barcode(false);
				}
			}

			public void UpdateSettings_EmCheckBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						if (SrlProfile.CHANNEL_NUM > 2)
						{
							EmChannelComboBox.Enabled = EmCheckBox.Checked;
						}
						return;
					}
					UpdateFicManagerDevice_Em(false);
				}
			}

			/// <summary>
			/// This handler has an empty body, so the OEM2 checkbox has no effect here.
			/// </summary>
			public void UpdateSettings_OEM2CheckBox()
			{

			}
                #region mxcli compatible channel changes

			/// <summary>
			/// For SRL devices a channel choice only re-evaluates the save state, since the index
			/// is read by UpdateSrlSettings. Other devices forward to
			/// UpdateFicManagerChannel_*(false).
			/// </summary>
			public void UpdateSettings_MsrChannelComboBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						return;
					}
					UpdateFicManagerChannel_Msr(false);
				}
			}

			public void UpdateSettings_RfidChannelComboBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						return;
					}
					UpdateFicManagerChannel_Rfid(false);
				}
			}

			public void UpdateSettings_SmartCardChannelComboBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						return;
					}
					UpdateFicManagerChannel_SmartCard(false);
				}
			}

			public void UpdateSettings_IButtonChannelComboBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						return;
					}
					UpdateFicManagerChannel_IButton(false);
				}
			}

			public void UpdateSettings_BarcodeChannelComboBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						return;
					}
					UpdateFicManagerChannel_Barcode(false);
				}
			}

			public void UpdateSettings_EmChannelComboBox()
			{
				if (!InitFlag)
				{
					if (SrlProfile != null)
					{
						checkDeviceOutput();
						return;
					}
					UpdateFicManagerChannel_Em(false);
				}
			}

			public void UpdateSettings_OEM2ChannelComboBox()
			{
			}
                #endregion
            #endregion

            public void UpdateSettings_OEM2EncryptionComboBox()
			{
			}

			public void UpdateSettings_EmEncryptionComboBox()
			{
			}

			public void UpdateSettings_ImagerEncryptionComboBox()
			{
			}

			public void UpdateSettings_BarcodeEncryptionComboBox()
			{
			}

			public void UpdateSettings_IButtonEncryptionComboBox()
			{
			}

			public void UpdateSettings_SmartCardEncryptionComboBox()
			{
			}

			public void UpdateSettings_RfidEncryptionComboBox()
			{
			}

			public void UpdateSettings_MsrEncryptionComboBox()
			{
			}

			private void UpdateSettings_ModuleInformationGroupBox()
			{
			}

			private void UpdateSettings_ModuleInformationLabel()
			{
			}

			/// <summary>
			/// Decides what to save. An active RW tab takes precedence over everything else. For
			/// SRL devices, a pending channel change only calls changeChannel and returns, saving
			/// nothing else. Other devices push the UI into FicManager, save the system settings,
			/// and then either reload the app or save the app settings.
			/// </summary>
			public void Save()
            {
				if (CliClient != null)
				{
                    //rw settings     
                    if( RfidRWSettingUi != null && RfidRWSettingUi.IsRWOn && RfidRWSettingUi.isRWTabSelected())
                    {                                    
                        RfidRWSettingUi.UpdateSettings();                   
                    }
                    else
                    {
                        //check SRL else continue for non SRL devices
                        if (CliClient.DEVICE_TYPE == (int)Mx5XmlConfig.Device_Type.SRL) //SRL Check
                        {
                            // NewFwFlag is cleared after the switch, so the next Save goes through
                            // the normal settings path.
                            if (NewFwFlag)
                            {
                                SrlChannel csrlChannel = (SrlChannel)UsbChannelSelectorComboBox.SelectedItem;
                                SrlProfile.changeChannel(csrlChannel.CHANNEL_NUM);
                                
                                NewFwFlag = false;
                                return;
                            }

                            byte[] fs = null;
                            int profile = 0; // 0 - General, 1 - Module, 2 - MSR, 3 - Bar, 4 - RFID
                            // If the module tab is selected but no output byte changed, fs and
                            // profile 1 stay set. The image is then saved at the common call
                            // below, with refresh and re-init, unless another tab is reported
                            // selected.
                            if (isModuleTabSelected())
                            {
                                fs = UpdateSrlSettings();
                                profile = 1;

                                // check if module settings has been altered
                                if (SrlOutputChanged())
                                {
                                    // This early save returns without refreshing the profile or
                                    // rebuilding the tabs, unlike the common path below.
                                    SrlProfile.SaveSettings(fs, profile);
                                    return;
                                }
                            }

                            if (SrlMsrSettingUi != null && SrlMsrSettingUi.isTabSelected())
                            {
                                fs = SrlMsrSettingUi.UpdateSettings();
                                profile = 2;
                            }
                            else if (SrlBarcodeSettingUi != null && SrlBarcodeSettingUi.isTabSelected())
                            {
                                fs = SrlBarcodeSettingUi.UpdateSettings();
                                profile = 3;
                            }
                            else if (SrlRfidSettingUi != null && SrlRfidSettingUi.isTabSelected())
                            {
                                fs = SrlRfidSettingUi.UpdateSettings();
                                profile = 4;
                            }

                            // When no tab matches, fs is still null and profile is 0 here.
                            SrlProfile.SaveSettings(fs, profile);
                            // The profile is refreshed before the tabs are rebuilt, so the
                            // controls show the values now stored.
                            CliClient.SERVER.DEVICEMANAGER.refreshSrlProfile();

                            // reinit UI
                            InitSrlUI();
                            if (SrlBarcodeTabPagePresent)
                            {
                                InitSrlBarcodeUI();
                            }

                            if (SrlMsrTabPagePresent)
                            {
                                InitSrlMsrUI();
                            }

                            if (SrlRfidTabPagePresent)
                            {
                                InitSrlRfidUI();
                            }


                            return;
                        }

                        // settings for non SRL devices
                        if (wasFlashed == false)
                        {
                            //Update FicManager to reflect UI
                            UpdateFicManager(false);
                        }
                        wasFlashed = false;

                        CliClient.SaveSysSettings();

                        // The flag is not cleared on this path, so it stays set until a channel
                        // handler resets it.
                        if (NewFwFlag == true)
                        {
                            CliClient.LoadApp();
                        }
                        else
                        {
                            CliClient.SaveAppSettings();
                        }
                    }
				}
			}


			/// <summary>
			/// Clears the direct children of the two group boxes and then disables both boxes.
			/// Combo text is blanked, but the items remain. enableGroupBoxes re-enables the boxes
			/// without restoring any values.
			/// </summary>
			public void disableAllOptions()
			{
				//General GroupBox
				foreach (Control control in GeneralGroupBox.Controls)
				{
					if (control is CheckBox)
					{
						CheckBox checkbox = (CheckBox)control;
						checkbox.Checked = false;
					}
					else if (control is RadioButton)
					{
						RadioButton radiobutton = (RadioButton)control;
						radiobutton.Checked = false;
					}
				}

				//Device Output Control GroupBox
				foreach (Control control in DeviceOutputControlGroupBox.Controls)
				{
					if (control is CheckBox)
					{
						CheckBox checkbox = (CheckBox)control;
						checkbox.Checked = false;
					}
					else if (control is ComboBox)
					{
						ComboBox combo = (ComboBox)control;
						combo.Text = string.Empty;
					}
				}

				GeneralGroupBox.Enabled = false;
				DeviceOutputControlGroupBox.Enabled = false;
			}

			public void enableGroupBoxes()
			{
				// Re-enabling the boxes also clears the record of a channel change.
				wasChannelChanged = false;
				GeneralGroupBox.Enabled = true;
				DeviceOutputControlGroupBox.Enabled = true;
			}


			public void ResetToFactoryDefault()
			{
                // SRL devices reset through their master object; all others reset through
                // CliClient.
                if (CliClient.DEVICE_TYPE == (int)Mx5XmlConfig.Device_Type.SRL)
                {
                    ((Mx5SrlMaster)SrlProfile.SRLMASTER).resetFactoryDef();
                }
                else
                    CliClient.LoadFactoryDefault();
            }

            public void ResetBOSInfo()
            {
                if (CliClient != null)
                    CliClient.ResetBOSInfo();


            }
			/// <summary>
			/// Marks that the device was flashed, so the next Save skips UpdateFicManager(false)
			/// once.
			/// </summary>
			public void deviceFlashed()
			{
				wasFlashed = true;
			}
    


			//FICMANAGER SETTINGS SECTION
			//Update or retrieve VIDPID settings from FicManager
			public void UpdateFicManager(bool Dir)
			{
				// Dir true loads FicManager into the controls. InitFlag is held around UpdateUI so
				// that the change events it triggers do not write back. Dir false copies FN, CN
				// and IF into the app settings, skipping any that the factory returns as null, and
				// then stores VIDPID without a null check.
				if (Dir)
				{
					InitFlag = true;
					UpdateUI();

					ModuleTabPage.Update();
					InitFlag = false;
				}
				else
				{
					Mx5SettingFn Fn = (Mx5SettingFn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingFn.SETTING_ID));

					if (Fn != null)
					{
						Fn.Update(FicManager.FN);
					}

					Mx5SettingCn Cn = (Mx5SettingCn)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingCn.SETTING_ID));

					if (Cn != null)
					{
						Cn.Update(FicManager.CN);
					}

					Mx5SettingIf If = (Mx5SettingIf)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingIf.SETTING_ID));

					if (If != null)
					{
						If.Update(FicManager.IF);
					}
					((Mx5SettingVidPid)Mx5SettingFactory.GetSetting(CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID))).Update(new Mx5SettingVidPid(FicManager.VIDPID));
				}
			}

			/// <summary>
			/// Forwards the MSR function entry and its controls to the shared device helper.
			/// </summary>
			public void UpdateFicManagerDevice_Msr(bool Dir)
			{
				UpdateFicManagerDevice(FicManager.FN.GetFn(Mx5Fn.MSR), MsrCheckBox, MsrChannelComboBox, Dir);
			}
        }
    }
}
