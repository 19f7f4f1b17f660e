using System;
using System.Linq;
using System.Windows.Forms;
using DraveDor;
using CydaNex;
using CydaNex.CydaNexService;
using DraveDor.Mx5Profile;
using Mx5Cpp;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        #region Serial Barcode Support


        public partial class SrlBarcodeSettingUI
        { //Serial barcode tab controls
            //update settings
            /// <summary>
            /// Update serial barcode device Status label
            /// </summary>
            public void UpdateDeviceStatus()
            {
                // Index 0 of DEVICE_STATUS and CHANNEL_OUTPUTS is the barcode part; any value
                // above zero counts as enabled.
                if (profile.DEVICE_STATUS[0] > 0)
                {
                    SrlBarcodeDeviceStatusLabel.Text = "Enabled";
                    SrlBarcodeDeviceStatusLabel.ForeColor = System.Drawing.Color.Green;
                }
                else
                {
                    SrlBarcodeDeviceStatusLabel.Text = "Disabled";
                    SrlBarcodeDeviceStatusLabel.ForeColor = System.Drawing.Color.Red;
                }
                string channel = "";
                if (profile.CHANNEL_PID == "9117")
                {
                    string portname = CliClient.GetComPortName(0);
                    // Leaves the channel text empty when no COM port name is found, so the label
                    // still shows the current output mode.
                    if (portname != string.Empty && portname.Contains("COM"))
                    {
                        // Takes the text between the first "(" and ")", e.g. "USB Serial (COM7)" gives
                        // "COM7"; a name with "COM" but no parentheses is used whole.
                        int start = portname.IndexOf("(") + 1;
                        int end = portname.IndexOf(")");
                        string port = end > start ? portname.Substring(start, end - start) : portname;
                        channel = "(" + port + ")";
                    }
                }
                // 0, 1 and 2 are the only output codes with a name; any other value shows a blank
                // label.
                switch (profile.CHANNEL_OUTPUTS[0])
                {
                    case 0: SrlBarcodeChannelLabel.Text = "VRS1 " + channel; break;
                    case 1: SrlBarcodeChannelLabel.Text = "BT_COM"; break;
                    case 2: SrlBarcodeChannelLabel.Text = "BT_KB"; break;
                    default: SrlBarcodeChannelLabel.Text = " "; break;
                }
            }


            /// <summary>
            /// Update serial barcode read sequence controls
            /// </summary>
            public void UpdateSequences()
            {
                SrlBarcodeFirstReadSequenceTrackBar.Enabled = SrlBarcodeFirstReadSequenceCheckBox.Checked;
                SrlBarcodeSecondReadSequenceTrackBar.Enabled = SrlBarcodeSecondReadSequenceCheckBox.Checked;
                SrlBarcodeFirstReadSequenceCheckedListBox.Enabled = SrlBarcodeFirstReadSequenceCheckBox.Checked;
                SrlBarcodeSecondReadSequenceCheckedListBox.Enabled = SrlBarcodeSecondReadSequenceCheckBox.Checked;
            }

            /// <summary>
            /// Update serial barcode prefix/suffix controls
            /// </summary>
            public void UpdatePrefixSuffix()
            {
                SrlBarcodePrefixComboBox.Enabled = SrlBarcodePrefixCheckBox.Checked;
                SrlBarcodeSuffixComboBox.Enabled = SrlBarcodeSuffixCheckBox.Checked;
            }

            /// <summary>
            /// Enable save settings button if settings are different
            /// </summary>
            /// 
            public void SettingsChanged()
            {
                // A null result means the controls are being filled from the profile, so the save
                // button is left as it is.
                byte[] setting = UpdateSettings();
                if (setting == null) return;
                // Save is enabled only while the packed bytes differ from the bytes read from the
                // device.
                if (!currentSettings.SequenceEqual(setting)) btnSaveDeviceSettings.Enabled = true;
                else btnSaveDeviceSettings.Enabled = false;
            }

            /// <summary>
            /// Packs the barcode options into 45 bytes: 15 for the first read sequence, 15 for the
            /// second, then 15 option bytes. Returns null while UpdateUiFlag is set.
            /// </summary>
            public byte[] UpdateSettings()
            {
                if (UpdateUiFlag == false)
                {
                    //prefix and suffix
                    byte[] sequence1 = new byte[15];
                    byte[] sequence2 = new byte[15];
                    byte[] b3 = new byte[15];
                    // btBoxContents must not be longer than 15 or longer than either list's item
                    // count, or this loop throws.
                    for (int i = 0; i < btBoxContents.Length; i++)
                    {
                        sequence1[i] = Convert.ToByte(SrlBarcodeFirstReadSequenceCheckedListBox.GetItemChecked(i));
                        sequence2[i] = Convert.ToByte(SrlBarcodeSecondReadSequenceCheckedListBox.GetItemChecked(i));
                    }
                    b3[0] = Convert.ToByte(SrlBarcodePrefixCheckBox.Checked);
					// The selected prefix text is turned back into its byte; the same applies to
					// the suffix below.
					b3[1] = DraveDorApi.String2Hex((string)SrlBarcodePrefixComboBox.SelectedItem);
                    b3[2] = Convert.ToByte(SrlBarcodeSuffixCheckBox.Checked);
					b3[3] = DraveDorApi.String2Hex((string)SrlBarcodeSuffixComboBox.SelectedItem);
                    b3[4] = Convert.ToByte(SrlBarcodeSendCRCheckBox.Checked);
 					// Convert.ToByte throws if a track bar value is outside 0..255.
 					b3[5] = Convert.ToByte(SrlBarcodeFirstReadSequenceTrackBar.Value);
					b3[6] = Convert.ToByte(SrlBarcodeSecondReadSequenceTrackBar.Value);
					b3[7] = Convert.ToByte(SrlBarcodeFirstReadSequenceCheckBox.Checked);
					b3[8] = Convert.ToByte(SrlBarcodeSecondReadSequenceCheckBox.Checked);

                    // Option bytes 9 to 14 stay zero.
                    byte[] setting = new byte[sequence1.Length + sequence2.Length + b3.Length];
                    Buffer.BlockCopy(sequence1,0,setting, 0,sequence1.Length);
                    Buffer.BlockCopy(sequence2,0,setting, sequence1.Length,sequence2.Length);
                    Buffer.BlockCopy(b3,0,setting, sequence1.Length + sequence2.Length, b3.Length);
                    return setting;
                }
                else // not really settings
                {
                    return null;
                }
            }
        }

        #endregion
    }
}
