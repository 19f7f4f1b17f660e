/*
 * Builds every tab helper object on the form by handing each one its WinForms controls, and
 * defines the helper that shows a device's barcode settings on the barcode tab. CreateSettingUIs
 * constructs all helpers first, then gives three of them a reference back to the form and clears
 * UtilWaitForm. BarcodeSettingUI keeps its controls and the last setting object of each kind it
 * was given. Each UpdateUI overload that takes a setting sets UpdateUiFlag to true while it writes
 * to controls and back to false when it finishes. UpdateClient must run before the overload taking
 * Fns and Cns, because that overload reads application settings and COM port names through the
 * client.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mx5Manager.Mx5Settings;
using Microsoft.Win32;
using CydaNex.CydaNexService;
using System.Text.RegularExpressions;
using DraveDor;
using DPUruNet;
using System.Resources;
using CydaNex;
using Mx5Cpp;
using System.Net.Http;
using System.Collections.Concurrent;

namespace GarneRix {
	public partial class GarneRixForm : Form {

		/// <summary>
		/// Every helper is constructed before any updateParent call, so all fields below are
		/// assigned by the time a helper receives the form.
		/// </summary>
		private void CreateSettingUIs() {
			// The two module helpers get their own "_1" and "_2" controls but share XmlConfig and
			// the same save, quick-settings and get-settings buttons; the ten trailing nulls fill
			// parameters this call leaves unset.
			ModuleSettingUI1 = new ModuleSettingUI(XmlConfig, ModuleTabPage_1, DeviceTabControl,
				ModuleInformationGroupBox_1, ModuleInformation1Label_1, ModuleInformation2Label_1,
				ControlOptionsGroupBox_1, DeviceOutputControlGroupBox_1,
				EmEncryptionComboBox_1, BarcodeEncryptionComboBox_1, EmChannelComboBox_1, BarcodeChannelComboBox_1,
				EmCheckBox_1, BarcodeCheckBox_1,
				IButtonEncryptionComboBox_1, SmartCardEncryptionComboBox_1, RfidEncryptionComboBox_1, MsrEncryptionComboBox_1,
				IButtonChannelComboBox_1, SmartCardChannelComboBox_1, RfidChannelComboBox_1, MsrChannelComboBox_1,
				IButtonCheckBox_1, SmartCardCheckBox_1, RfidCheckBox_1, MsrCheckBox_1,
				IndependantUsbModulesGroupBox_1, UsbChannelSelectorGroupBox_1, UsbChannelSelectorComboBox_1,
				AllCurrentUsbChannelsUsedGroupBox_1, GeneralGroupBox_1,
				ExternalTriggerButtonCheckBox_1, CardSlotSensorCheckBox_1, LedOnCheckBox_1, EnableAddOnCableCheckBox_1,
				SoundOnCheckBox_1, ExtendedLedBeepCheckBox_1,
				CharacterCaseGroupBox_1, LowerRadioButton_1, AsIsRadioButton_1, UpperRadioButton_1,
				AllCurrentUsbChannelsUsedLabel_1, ChannelInfoComboBox_1,
				btnSaveDeviceSettings, btnQuickSettings, btnGetDeviceSettings,
				null, null, null, null, null, null, null, null, null, null);
			ModuleSettingUI2 = new ModuleSettingUI(XmlConfig, ModuleTabPage_2, DeviceTabControl,
				ModuleInformationGroupBox_2, ModuleInformation1Label_2, ModuleInformation2Label_2,
				ControlOptionsGroupBox_2, DeviceOutputControlGroupBox_2,
				EmEncryptionComboBox_2, BarcodeEncryptionComboBox_2, EmChannelComboBox_2, BarcodeChannelComboBox_2,
				EmCheckBox_2, BarcodeCheckBox_2,
				IButtonEncryptionComboBox_2, SmartCardEncryptionComboBox_2, RfidEncryptionComboBox_2, MsrEncryptionComboBox_2,
				IButtonChannelComboBox_2, SmartCardChannelComboBox_2, RfidChannelComboBox_2, MsrChannelComboBox_2,
				IButtonCheckBox_2, SmartCardCheckBox_2, RfidCheckBox_2, MsrCheckBox_2,
				IndependantUsbModulesGroupBox_2, UsbChannelSelectorGroupBox_2, UsbChannelSelectorComboBox_2,
				AllCurrentUsbChannelsUsedGroupBox_2, GeneralGroupBox_2,
				ExternalTriggerButtonCheckBox_2, CardSlotSensorCheckBox_2, LedOnCheckBox_2, EnableAddOnCableCheckBox_2,
				SoundOnCheckBox_2, ExtendedLedBeepCheckBox_2,
				CharacterCaseGroupBox_2, LowerRadioButton_2, AsIsRadioButton_2, UpperRadioButton_2,
				AllCurrentUsbChannelsUsedLabel_2, ChannelInfoComboBox_2,
				btnSaveDeviceSettings, btnQuickSettings, btnGetDeviceSettings,
				null, null, null, null, null, null, null, null, null, null);
			// One firmware-update helper per module tab, each ending with a null argument; both
			// read the shared XmlConfig.
			ModuleFwupUI1 = new ModuleFwupUI(XmlConfig, FwupTabPage_1,
				FwupFirmwareDescriptionGroupBox_1, FwupFirmwareDescriptionRichTextBox_1,
				FwupFirmwareUpdateGroupBox_1, FwupProgressBar_1,
				FwupFmdFileInfo1Label_1, FwupFmdFileInfo2Label_1,
				FwupUpdateFirmwareButton_1, FwupFileTextBox_1, FwupBrowseButton_1,
				FwupDeviceInformationGroupBox_1, FwupDeviceInformationLabel_1,
				FwupCurrentFirmwareInformationGroupBox_1, FwupReactivateFirmwareButton_1,
				FwupCurrentFirmwareInformationLabel_1,
				FwupProgressBarInfo1Label_1, FwupProgressBarInfo2Label_1, null);
			ModuleFwupUI2 = new ModuleFwupUI(XmlConfig, FwupTabPage_2,
				FwupFirmwareDescriptionGroupBox_2, FwupFirmwareDescriptionRichTextBox_2,
				FwupFirmwareUpdateGroupBox_2, FwupProgressBar_2,
				FwupFmdFileInfo1Label_2, FwupFmdFileInfo2Label_2,
				FwupUpdateFirmwareButton_2, FwupFileTextBox_2, FwupBrowseButton_2,
				FwupDeviceInformationGroupBox_2, FwupDeviceInformationLabel_2,
				FwupCurrentFirmwareInformationGroupBox_2, FwupReactivateFirmwareButton_2,
				FwupCurrentFirmwareInformationLabel_2,
				FwupProgressBarInfo1Label_2, FwupProgressBarInfo2Label_2, null);
			// The serial firmware-update helper has a single set of controls and no module suffix.
			ModuleSrlFwupUi = new ModuleSrlFwupUI(XmlConfig, SrlFwupTabPage,
				SrlFwupFirmwareDescriptionRichTextBox, SrlFwupProgressBar,
				SrlFwupFmdFileInfo1Label, SrlFwupFmdFileInfo2Label,
				SrlFwupUpdateFirmwareButton, SrlFwupFileTextBox, SrlFwupBrowseButton,
				SrlFwupDeviceInformationLabel, SrlFwupReactivateFirmwareButton,
				SrlFwupCurrentFirmwareInformationLabel,
				SrlFwupProgressBarInfo1Label, SrlFwupProgressBarInfo2Label);
			MsrSettingUi = new MsrSettingUI(MsrTabPage, MsrCardControlOptionsGroupBox,
				MsrTrack3GroupBox, MsrTrack3SendCRCheckBox, MsrTrack3EsComboBox, MsrTrack3SsComboBox,
				MsrTrack3EsCheckBox, MsrTrack3SsCheckBox, MsrTrack3AamvaCheckBox, MsrTrack3IsoCheckBox,
				MsrTrack2GroupBox, MsrTrack2SendCRCheckBox, MsrTrack2EsComboBox, MsrTrack2SsComboBox,
				MsrTrack2EsCheckBox, MsrTrack2SsCheckBox, MsrTrack2AamvaCheckBox, MsrTrack2IsoCheckBox,
				MsrOutputOptionsGroupBox, MsrSendAnyCheckBox, MsrTrackOutputOrderComboBox,
				MsrTrack1GroupBox, MsrTrack1SendCRCheckBox, MsrTrack1EsComboBox, MsrTrack1SsComboBox,
				MsrTrack1EsCheckBox, MsrTrack1SsCheckBox, MsrTrack1AamvaCheckBox, MsrTrack1IsoCheckBox,
				MsrGroupSsCheckBox, MsrGroupSsComboBox, MsrGroupEsCheckBox, MsrGroupEsComboBox, MsrGroupCrCheckBox,
				MsrDeviceStatusLabel, MsrChannelLabel);
			// Like every Srl helper here, this one takes btnSaveDeviceSettings as its first
			// argument, so that button is shared with the module helpers.
			SrlMsrSettingUi = new SrlMsrSettingUI(btnSaveDeviceSettings, SrlMsrTabPage,
				SrlMsrDeviceStatusLabel, SrlMsrChannelLabel,
				SrlMsrT1IsoCheckBox, SrlMsrT1AamvaCheckBox, SrlMsrT1SsCheckBox, SrlMsrT1SsComboBox,
				SrlMsrT1EsCheckBox, SrlMsrT1EsComboBox, SrlMsrT1SendCRCheckBox,
				SrlMsrT2IsoCheckBox, SrlMsrT2AamvaCheckBox, SrlMsrT2SsCheckBox, SrlMsrT2SsComboBox,
				SrlMsrT2EsCheckBox, SrlMsrT2EsComboBox, SrlMsrT2SendCRCheckBox,
				SrlMsrT3IsoCheckBox, SrlMsrT3AamvaCheckBox, SrlMsrT3SsCheckBox, SrlMsrT3SsComboBox,
				SrlMsrT3EsCheckBox, SrlMsrT3EsComboBox, SrlMsrT3SendCRCheckBox,
				SrlMsrGroupOutOrderComboBox, SrlMsrSendAnyCheckBox,
				SrlMsrGroupSsCheckBox, SrlMsrGroupSsComboBox, SrlMsrGroupEsCheckBox, SrlMsrGroupEsComboBox,
				SrlMsrGroupCrCheckBox);
			BarcodeSettingUi = new BarcodeSettingUI(BarcodeTabPage, BarcodeReaderOptionsGroupBox,
				BarcodeDirectSunlightReadingCheckBox, BarcodePrefixSuffixGroupBox, BarcodeSendCRCheckBox,
				BarcodeSuffixComboBox, BarcodeSuffixCheckBox, BarcodePrefixComboBox, BarcodePrefixCheckBox,
				BarcodeSecondReadSequenceGroupBox, BarcodeSecondReadSequenceCheckedListBox,
				BarcodeSecondReadSequenceTrackBar, BarcodeSecondReadSequenceCheckBox,
				BarcodeFirstReadSequenceGroupBox, BarcodeFirstReadSequenceCheckedListBox,
				BarcodeFirstReadSequenceTrackBar, BarcodeFirstReadSequenceCheckBox,
				BarcodeDeviceStatusLabel, BarcodeChannelLabel);
			SrlBarcodeSettingUi = new SrlBarcodeSettingUI(btnSaveDeviceSettings, SrlBarcodeTabPage,
				SrlBarcodeDeviceStatusLabel, SrlBarcodeChannelLabel,
				SrlBarcodeFirstReadSequenceCheckBox, SrlBarcodeSecondReadSequenceCheckBox,
				SrlBarcodeFirstReadSequenceTrackBar, SrlBarcodeSecondReadSequenceTrackBar,
				SrlBarcodeFirstReadSequenceCheckedListBox, SrlBarcodeSecondReadSequenceCheckedListBox,
				SrlBarcodePrefixCheckBox, SrlBarcodePrefixComboBox,
				SrlBarcodeSuffixCheckBox, SrlBarcodeSuffixComboBox,
				SrlBarcodeSendCRCheckBox, SrlBarcodeDirectSunlightReadingCheckBox);
			RfidSettingUi = new RfidSettingUI(RfidTabPage, RfidUidSettingsGroupBox,
				RfidAntennaGainGroupBox, RfidAntennaGainNumericUpDown,
				RfidOutputManipulationGroupBox, RfidInstructionListListBox, RfidClearListButton, RfidAddToListButton,
				RfidAlignShiftAdjustmentComboBox, RfidAvailableCommandsComboBox,
				RfidOutputOptionsGroupBox, RfidHexRadioButton, RfidDecimalRadioButton,
				RfidPaddingTruncationComboBox, RfidCustomPaddingTruncationComboBox, RfidWiegandDataSizeComboBox,
				RfidSendCRCheckBox, RfidEsComboBox, RfidEsCheckBox, RfidSsComboBox, RfidSsCheckBox,
				RfidAutoReadGroupBox, RfidAutoReadCheckedListBox,
				RfidDataFormatGroupBox, RfidDataFormatComboBox,
				RfidDeviceStatusLabel, RfidChannelLabel);
			// This helper is the only constructor here that also receives the form itself as its
			// last argument.
			RfidRWSettingUi = new RfidRWSettingUI(RfidRWTabPage, RfidRWSettingsGroupBox,
				RfidMagAutoReadCheckBox, RfidEMCheckBox, RfidAutoReadCheckBox,
				RfidRWAutoReadSettingsGroupBox, RfidUIDAutoReadRadioButton, RfidMemoryAutoReadRadioButton,
				RfidStartAddressTextBox, RfidBlksToReadTextBox, RfidReadingPassTextBox,
				RfidRWIsoPanel, RfidIsoS50RadioButton, RfidIsoS70RadioButton, RfidIso15693RadioButton,
				RWDeviceStatusGroupBox, RWDeviceStatusLabel, RWChannelGroupBox, RWChannelLabel,
				btnSaveDeviceSettings, this);
			SrlRfidSettingUi = new SrlRfidSettingUI(btnSaveDeviceSettings, SrlRfidTabPage,
				SrlRfidDeviceStatusLabel, SrlRfidChannelLabel,
				SrlRfidDataFormatComboBox, SrlRfidAntennaGainNumericUpDown, SrlRfidAutoReadCheckedListBox,
				SrlRfidSsCheckBox, SrlRfidSsComboBox, SrlRfidEsCheckBox, SrlRfidEsComboBox, SrlRfidSendCRCheckBox,
				SrlRfidWiegandDataSizeComboBox, SrlRfidDecimalRadioButton, SrlRfidHexRadioButton,
				SrlRfidPaddingTruncationComboBox, SrlRfidAvailableCommandsComboBox,
				SrlRfidAlignShiftAdjustmentComboBox, SrlRfidAddToListButton, SrlRfidClearListButton,
				SrlRfidInstructionListListBox);
			EmSettingUi = new EmSettingUI(EmTabPage, EmChannelGroupBox, EmChannelLabel,
				EmDeviceStatusGroupBox, EmDeviceStatusLabel, EmUidSettingsGroupBox,
				EmOutputManipulationGroupBox, EmInstructionListListBox, EmClearListButton, EmAddToListButton,
				EmAlignShiftAdjustmentComboBox, EmAvailableCommandsComboBox,
				EmOutputOptionsGroupBox, EmHexRadioButton, EmDecimalRadioButton,
				EmPaddingTruncationComboBox, EmCustomPaddingTruncationComboBox,
				EmSendCRCheckBox, EmEsComboBox, EmEsCheckBox, EmSsComboBox, EmSsCheckBox);
			ScSettingUi = new ScSettingUI(SmartCardTabPage, ScDeviceStatusLabel, ScChannelLabel);
			FlasherSettingUi = new FlasherSettingUI(FlasherTabPage);
			TestSettingUi1 = new TestSettingUI(TestTabPage1, test1_c1Devices, test1_c2Devices,
				test1_c1Label, test1_c2Label, test1_c1Data, test1_c2Data, test1_KBData,
				test1_c1AutoReadLabel, test1_c2AutoReadLabel, test1_KBMessage);
			TestSettingUi2 = new TestSettingUI(TestTabPage2, test2_c1Devices, test2_c2Devices,
				test2_c1Label, test2_c2Label, test2_c1Data, test2_c2Data, test2_KBData,
				test2_c1AutoReadLabel, test2_c2AutoReadLabel, test2_KBMessage);
			// The serial test helper is built on TestTabPage1 with the same test1_ controls as
			// TestSettingUi1, so both helpers write to one set of controls.
			SrlTestSettingUi = new SrlTestSettingUI(TestTabPage1, test1_c1Devices, test1_c2Devices,
				test1_c1Label, test1_c2Label, test1_c1Data, test1_c2Data, test1_KBData,
				test1_c1AutoReadLabel, test1_c2AutoReadLabel, test1_KBMessage);
			WifiSettingUi = new WifiSettingUI(WifiTabPage, wifiStatusLabel, ipAddressLabel,
				networkNameLabel, networkStatusLabel, ssidComboBox, pskTextBox,
				wifiOnButton, wifiOffButton, forgetNetworkButton, saveNetworkButton,
				refreshWifiPageButton, refreshWifiProgressBar);
			BluetoothSettingUi = new BluetoothSettingUI(BluetoothTabPage, bluetoothEnabledLabel,
				myBTDeviceNameLabel, pairedDeviceMacLabel, pairingModeButton,
				bluetoothNameComboBox, changeBluetoothNameButton);
			DeveloperSettingUi = new DeveloperTabUI(DeveloperTabPage, DevTabEstimatedVoltageLabel,
				DevTabHWIDInput, DevTabBatteryVoltageInput, DevTabHWIDSaveBtn,
				DevTabEstimatedRefreshBtn, DevTabCalibrateLowBtn);
			// These three helpers get the form through updateParent rather than through their
			// constructors.
			BluetoothSettingUi.updateParent(this);
			WifiSettingUi.updateParent(this);
			SrlTestSettingUi.updateParent(this);
			// The wait form reference is cleared once all helpers exist.
			UtilWaitForm = null;
		}

		/// <summary>
		/// Matches each run of one or more characters that are not ASCII letters, digits,
		/// whitespace or hyphens; in "My_BT!!" it matches "_" and "!!".
		/// </summary>
		private static readonly Regex BTNameRegex = new Regex("[^a-zA-Z0-9\\s-]+");

		/// <summary>
		/// Wraps one barcode register/value pair so it can be stored as an item in a
		/// CheckedListBox; ToString and NAME both return the register's name from
		/// Mx5SettingBarcodeRegVal.GetName.
		/// </summary>
		public class BarcodeSettingUiRegValCheckBox {
			Mx5SettingBarcodeRegVal RegVal;

			public BarcodeSettingUiRegValCheckBox(Mx5SettingBarcodeRegVal RegVal) {
				this.RegVal = RegVal;
			}

			/// <summary>
			/// UpdateUI reads VAL through this property to decide whether the item starts checked.
			/// </summary>
			public Mx5SettingBarcodeRegVal REGVAL {
				get { return this.RegVal; }
			}

			public String NAME {
				get { return ToString(); }
			}

			public override string ToString() {
				return Mx5SettingBarcodeRegVal.GetName(this.RegVal.REG);
			}
		}

		public partial class BarcodeSettingUI {
			#region Controls
			/// <summary>
			/// All controls below are supplied once by the constructor and never replaced.
			/// </summary>
			TabPage BarcodeTabPage;
			GroupBox BarcodeReaderOptionsGroupBox;
			CheckBox BarcodeDirectSunlightReadingCheckBox;
			GroupBox BarcodePrefixSuffixGroupBox;
			CheckBox BarcodeSendCRCheckBox;
			ComboBox BarcodeSuffixComboBox;
			CheckBox BarcodeSuffixCheckBox;
			ComboBox BarcodePrefixComboBox;
			CheckBox BarcodePrefixCheckBox;
			GroupBox BarcodeSecondReadSequenceGroupBox;
			CheckedListBox BarcodeSecondReadSequenceCheckedListBox;
			TrackBar BarcodeSecondReadSequenceTrackBar;
			CheckBox BarcodeSecondReadSequenceCheckBox;
			GroupBox BarcodeFirstReadSequenceGroupBox;
			CheckedListBox BarcodeFirstReadSequenceCheckedListBox;
			TrackBar BarcodeFirstReadSequenceTrackBar;
			CheckBox BarcodeFirstReadSequenceCheckBox;
			Label BarcodeDeviceStatusLabel;
			Label BarcodeChannelLabel;
			// Reference back to ModuleSettingUI
			public ModuleSettingUI Host;
            #endregion
            #region CydaNexClient
            /// <summary>
            /// Null until UpdateClient is called; UpdateUI(Fns, Cns) dereferences it.
            /// </summary>
            CydaNexClient CliClient;
			#endregion
			#region other private variables
			/// <summary>
			/// Set to true by the constructor and around the body of each setting-specific UpdateUI
			/// overload; the parameterless UpdateUI leaves it untouched.
			/// </summary>
			bool UpdateUiFlag;
			/// <summary>
			/// Last read-sequence, daylight, prefix, suffix and CR settings passed to UpdateUI;
			/// each stays null until its overload runs.
			/// </summary>
			Mx5SettingBarcodeReadSequence FirstReadSequence;
			Mx5SettingBarcodeReadSequence SecondReadSequence;
			Mx5SettingBarcodeDaylight Daylight;
			Mx5SettingBarcodeSs BarcodeSs;
			Mx5SettingBarcodeEs BarcodeEs;
			Mx5SettingBarcodeCr BarcodeCr;
			#endregion

			#region BarcodeSettingUI Constructor
			/// <summary>
			/// Only stores the controls and resets the cached settings; no control is filled or
			/// changed until an UpdateUI overload runs.
			/// </summary>
			public BarcodeSettingUI
				(
					TabPage BarcodeTabPage,
					GroupBox BarcodeReaderOptionsGroupBox,
					CheckBox BarcodeDirectSunlightReadingCheckBox,
					GroupBox BarcodePrefixSuffixGroupBox,
					CheckBox BarcodeSendCRCheckBox,
					ComboBox BarcodeSuffixComboBox,
					CheckBox BarcodeSuffixCheckBox,
					ComboBox BarcodePrefixComboBox,
					CheckBox BarcodePrefixCheckBox,
					GroupBox BarcodeSecondReadSequenceGroupBox,
					CheckedListBox BarcodeSecondReadSequenceCheckedListBox,
					TrackBar BarcodeSecondReadSequenceTrackBar,
					CheckBox BarcodeSecondReadSequenceCheckBox,
					GroupBox BarcodeFirstReadSequenceGroupBox,
					CheckedListBox BarcodeFirstReadSequenceCheckedListBox,
					TrackBar BarcodeFirstReadSequenceTrackBar,
					CheckBox BarcodeFirstReadSequenceCheckBox,
					Label BarcodeDeviceStatusLabel,
					Label BarcodeChannelLabel
				) {
				this.BarcodeTabPage = BarcodeTabPage;
				this.BarcodeReaderOptionsGroupBox = BarcodeReaderOptionsGroupBox;
				this.BarcodeFirstReadSequenceGroupBox = BarcodeFirstReadSequenceGroupBox;
				this.BarcodeFirstReadSequenceCheckBox = BarcodeFirstReadSequenceCheckBox;
				this.BarcodeFirstReadSequenceTrackBar = BarcodeFirstReadSequenceTrackBar;
				this.BarcodeFirstReadSequenceCheckedListBox = BarcodeFirstReadSequenceCheckedListBox;
				this.BarcodeSecondReadSequenceGroupBox = BarcodeSecondReadSequenceGroupBox;
				this.BarcodeSecondReadSequenceCheckBox = BarcodeSecondReadSequenceCheckBox;
				this.BarcodeSecondReadSequenceTrackBar = BarcodeSecondReadSequenceTrackBar;
				this.BarcodeSecondReadSequenceCheckedListBox = BarcodeSecondReadSequenceCheckedListBox;
				this.BarcodePrefixSuffixGroupBox = BarcodePrefixSuffixGroupBox;
				this.BarcodePrefixCheckBox = BarcodePrefixCheckBox;
				this.BarcodePrefixComboBox = BarcodePrefixComboBox;
				this.BarcodeSuffixCheckBox = BarcodeSuffixCheckBox;
				this.BarcodeSuffixComboBox = BarcodeSuffixComboBox;
				this.BarcodeSendCRCheckBox = BarcodeSendCRCheckBox;
				this.BarcodeDirectSunlightReadingCheckBox = BarcodeDirectSunlightReadingCheckBox;
				this.BarcodeDeviceStatusLabel = BarcodeDeviceStatusLabel;
				this.BarcodeChannelLabel = BarcodeChannelLabel;

				this.FirstReadSequence = null;
				this.SecondReadSequence = null;
				this.BarcodeSs = null;
				this.BarcodeEs = null;
				this.BarcodeCr = null;

				// Starts true, so the flag reads as true until the first overload that clears it
				// has finished.
				this.UpdateUiFlag = true;
			}
			#endregion

			/// <summary>
			/// Must be called before UpdateUI(Fns, Cns), which reads APPSETTINGS and GetComPortName
			/// from this client.
			/// </summary>
			public void UpdateClient(CydaNexClient CliClient) {
				this.CliClient = CliClient;
			}

			/// <summary>
			/// Disables the prefix, suffix and CR controls without changing their checked state or
			/// selected items.
			/// </summary>
			public void UpdateUI() {
				this.BarcodePrefixCheckBox.Enabled = false;
				this.BarcodePrefixComboBox.Enabled = false;
				this.BarcodeSuffixCheckBox.Enabled = false;
				this.BarcodeSuffixComboBox.Enabled = false;
				this.BarcodeSendCRCheckBox.Enabled = false;
			}

			/// <summary>
			/// Picks the first or second sequence controls by ReadSequence.ID; any other ID changes
			/// no control. ReadSequence must not be null, since its ID is read first.
			/// </summary>
			public void UpdateUI(Mx5SettingBarcodeReadSequence ReadSequence) {
				this.UpdateUiFlag = true;
				if (ReadSequence.ID == Mx5SettingBarcodeReadSequence.FIRST_READ_SEQ_SSID) {
					// The sequence check box is forced checked and disabled, so it only displays
					// state.
					this.BarcodeFirstReadSequenceCheckBox.Checked = true;
					this.BarcodeFirstReadSequenceCheckBox.Enabled = false;
					this.FirstReadSequence = ReadSequence;
					// The list is cleared before refilling, so repeated calls don't pile up
					// duplicate items.
					this.BarcodeFirstReadSequenceCheckedListBox.Items.Clear();
					if (ReadSequence.REGVALS != null) {
						// Each register becomes one item, checked when VAL is nonzero: VAL 0 gives
						// an unchecked item, VAL 1 or 5 a checked one. A null REGVALS leaves the
						// list empty.
						foreach (Mx5SettingBarcodeRegVal RegVal in ReadSequence.REGVALS) {
							BarcodeSettingUiRegValCheckBox rvCheckBox = new BarcodeSettingUiRegValCheckBox(RegVal);
							this.BarcodeFirstReadSequenceCheckedListBox.Items.Add(rvCheckBox, rvCheckBox.REGVAL.VAL != 0);
						}
					}
					this.BarcodeFirstReadSequenceCheckedListBox.DisplayMember = "Text";
					this.BarcodeFirstReadSequenceCheckedListBox.ValueMember = "Checked";

					// TrackBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum,
					// so an out-of-range DELAY is skipped and the bar keeps its previous position.
					if (ReadSequence.DELAY >= this.BarcodeFirstReadSequenceTrackBar.Minimum &&
						ReadSequence.DELAY <= this.BarcodeFirstReadSequenceTrackBar.Maximum) {
						this.BarcodeFirstReadSequenceTrackBar.Value = ReadSequence.DELAY;
					}
				} else if (ReadSequence.ID == Mx5SettingBarcodeReadSequence.SECOND_READ_SEQ_SSID) {
					this.BarcodeSecondReadSequenceCheckBox.Checked = true;
					this.BarcodeSecondReadSequenceCheckBox.Enabled = false;
					this.SecondReadSequence = ReadSequence;
					this.BarcodeSecondReadSequenceCheckedListBox.Items.Clear();
					if (ReadSequence.REGVALS != null) {
						foreach (Mx5SettingBarcodeRegVal RegVal in ReadSequence.REGVALS) {
							BarcodeSettingUiRegValCheckBox rvCheckBox = new BarcodeSettingUiRegValCheckBox(RegVal);
							this.BarcodeSecondReadSequenceCheckedListBox.Items.Add(rvCheckBox, rvCheckBox.REGVAL.VAL != 0);
						}
					}
					this.BarcodeSecondReadSequenceCheckedListBox.DisplayMember = "Text";
					this.BarcodeSecondReadSequenceCheckedListBox.ValueMember = "Checked";

					if (ReadSequence.DELAY >= this.BarcodeFirstReadSequenceTrackBar.Minimum &&
						ReadSequence.DELAY <= this.BarcodeFirstReadSequenceTrackBar.Maximum) {
						this.BarcodeSecondReadSequenceTrackBar.Value = ReadSequence.DELAY;
					}
				}
				this.UpdateUiFlag = false;
			}

			/// <summary>
			/// A null Daylight shows as unchecked; in both branches the box is disabled, so it only
			/// displays the value.
			/// </summary>
			public void UpdateUI(Mx5SettingBarcodeDaylight Daylight) {
				this.UpdateUiFlag = true;
				this.Daylight = Daylight;
				if (Daylight == null) {
					this.BarcodeDirectSunlightReadingCheckBox.Checked = false;
					this.BarcodeDirectSunlightReadingCheckBox.Enabled = false;
				} else {
					this.BarcodeDirectSunlightReadingCheckBox.Checked = Daylight.ENABLE;
					this.BarcodeDirectSunlightReadingCheckBox.Enabled = false;
				}
				this.UpdateUiFlag = false;
			}

			/// <summary>
			/// Rebuilds the prefix list with 256 strings, one for each byte 0 to 255 in order, so
			/// the item for byte n sits at index n. BarcodeSs must not be null.
			/// </summary>
			public void UpdateUI(Mx5SettingBarcodeSs BarcodeSs) {
				this.UpdateUiFlag = true;
				this.BarcodePrefixComboBox.Items.Clear();
				for (int Ss = 0; Ss < 256; Ss++) {
					String SS = DraveDorApi.Hex2String((byte)Ss);
					// Need to set elements in the lists
					this.BarcodePrefixComboBox.Items.Add(SS);
				}
				this.BarcodePrefixCheckBox.Checked = BarcodeSs.ENABLED;
				// The prefix combo box is enabled only when the prefix check box is checked.
				this.BarcodePrefixComboBox.Enabled = this.BarcodePrefixCheckBox.Checked;
				if (this.BarcodePrefixCheckBox.Checked) {
					if (BarcodeSs.BYTES.Length > 0) {
						// The byte cast keeps the low eight bits of SS, so an SS of 13 selects the
						// item at index 13.
						this.BarcodePrefixComboBox.SelectedItem = DraveDorApi.Hex2String((byte)BarcodeSs.SS);
					} else {
						// When the prefix is enabled but BYTES is empty, or when it is disabled,
						// the literal "  (0)" is selected.
						this.BarcodePrefixComboBox.SelectedItem = "  (0)";
					}
				} else {
					this.BarcodePrefixComboBox.SelectedItem = "  (0)";
				}
				// Cached only after the controls are updated.
				this.BarcodeSs = BarcodeSs;
				this.UpdateUiFlag = false;
			}

			/// <summary>
			/// Same as the prefix overload but for the suffix: 256 byte strings, enabled state from
			/// ENABLED, selection from ES or "  (0)".
			/// </summary>
			public void UpdateUI(Mx5SettingBarcodeEs BarcodeEs) {
				this.UpdateUiFlag = true;
				this.BarcodeSuffixComboBox.Items.Clear();
				for (int Es = 0; Es < 256; Es++) {
					String ES = DraveDorApi.Hex2String((byte)Es);
					// Need to set elements in the lists
					this.BarcodeSuffixComboBox.Items.Add(ES);
				}
				this.BarcodeSuffixCheckBox.Checked = BarcodeEs.ENABLED;
				this.BarcodeSuffixComboBox.Enabled = this.BarcodeSuffixCheckBox.Checked;
				if (this.BarcodeSuffixCheckBox.Checked) {
					if (BarcodeEs.BYTES.Length > 0) {
						this.BarcodeSuffixComboBox.SelectedItem = DraveDorApi.Hex2String((byte)BarcodeEs.ES);
					} else {
						this.BarcodeSuffixComboBox.SelectedItem = "  (0)";
					}
				} else {
					this.BarcodeSuffixComboBox.SelectedItem = "  (0)";
				}
				this.BarcodeEs = BarcodeEs;
				this.UpdateUiFlag = false;
			}

			/// <summary>
			/// Mirrors ENABLED into the send-CR check box. BarcodeCr must not be null.
			/// </summary>
			public void UpdateUI(Mx5SettingBarcodeCr BarcodeCr) {
				this.UpdateUiFlag = true;
				this.BarcodeSendCRCheckBox.Checked = BarcodeCr.ENABLED;
				this.BarcodeCr = BarcodeCr;
				this.UpdateUiFlag = false;
			}

			/// <summary>
			/// Sets the barcode status and channel labels from the function and channel settings.
			/// If either argument is null, or no barcode function exists, both labels are cleared.
			/// </summary>
			public void UpdateUI(Mx5SettingFn Fns, Mx5SettingCn Cns) {
				this.UpdateUiFlag = true;
				if (Fns != null && Cns != null) {
					Mx5Fn Fn = Fns.GetFn(Mx5Fn.BARCODE);
					if (Fn != null) {
						// The status label shows green "Enabled" or red "Disabled" according to
						// Fn.ENABLE.
						if (Fn.ENABLE) {
							this.BarcodeDeviceStatusLabel.Text = "Enabled";
							this.BarcodeDeviceStatusLabel.ForeColor = Color.Green;
						} else {
							this.BarcodeDeviceStatusLabel.Text = "Disabled";
							this.BarcodeDeviceStatusLabel.ForeColor = Color.Red;
						}

						// The channel label starts as the interface name built from the barcode
						// channel's PORT and CTRL; a COM port suffix may be appended below.
						Mx5Cn Cn = Cns.GetCn(Mx5Fn.BARCODE);
						Mx5If If = new Mx5If(Cn.PORT, Cn.CTRL, "");
						this.BarcodeChannelLabel.Text = If.NAME;

						// Only the low 16 bits of VIDPID are kept. For example, 0x0ABC1234 gives
						// 0x1234, which is formatted as "1234" by ToString("X4") for the XmlConfig
						// lookup.
						Mx5SettingVidPid vidpid = (Mx5SettingVidPid)Mx5SettingFactory.GetSetting(this.CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingVidPid.SETTING_ID, Mx5SettingVidPid.SETTING_NO));
						if (vidpid != null)
						{
							long lvidpid = (vidpid.VIDPID & 0xFFFF);
							// Only interface ports 4, 5 and 15 get a COM port appended to the
							// channel label.
							if (If.PORT == 4 || If.PORT == 5 || If.PORT == 15)
							{
								Mx5SettingAppId appid = (Mx5SettingAppId)Mx5SettingFactory.GetSetting(this.CliClient.APPSETTINGS, new Mx5SettingKey(Mx5SettingAppId.SETTING_ID, Mx5SettingAppId.SETTING_NO));
								// A missing AppId setting is treated as AppId 0.
								DraveDor.Mx5UID mx5UID = new DraveDor.Mx5UID(appid != null ? appid.APPID : 0u);
								// Uses interface 0 when the UID's M is at least 3 and the port is
								// 4; otherwise asks XmlConfig for the interface number by the
								// VID/PID hex string and the interface name.
								byte intf = (mx5UID.M >= 3 && If.PORT == 4) ? (byte)0 : GarneRixForm.XmlConfig.GetInterfaceNumber((lvidpid).ToString("X4"), If.NAME);
								String com = this.CliClient.GetComPortName(intf);
								if (!String.IsNullOrEmpty(com))
								{
									// Appends the port name from two characters before "COM" to
									// its end. For "Device (COM7)", "COM" is at index 8, so idx is
									// 6 and " (COM7)" is appended. If "COM" is missing or starts
									// at index 0 or 1, idx is negative and nothing is added.
									int idx = com.IndexOf("COM") - 2;
									if (idx >= 0)
									{
										this.BarcodeChannelLabel.Text += com.Substring(idx);
									}
								}
							}
						}
					} else {
						this.BarcodeDeviceStatusLabel.Text = "";
						this.BarcodeChannelLabel.Text = "";
					}
				} else {
					this.BarcodeDeviceStatusLabel.Text = "";
					this.BarcodeChannelLabel.Text = "";
				}
				this.UpdateUiFlag = false;
            }
		}
	}
}
