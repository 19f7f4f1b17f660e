/*
 * Pushes the barcode tab's control states into the barcode settings objects and then asks the host
 * to refresh its save button. Each UpdateSetting method returns at once while UpdateUiFlag is
 * raised, so control changes made while that flag is set are not written back. The two
 * read-sequence methods copy the enable box, the track bar delay and every checked-list item into
 * their setting and call Refresh afterwards. The prefix, suffix and CR methods replace a setting's
 * BYTES with one byte or an empty array.
 */
using DraveDor;
using Mx5Manager.Mx5Settings;
using System;
using System.Windows.Forms;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        public partial class BarcodeSettingUI
        {
            public void UpdateSetting_FirstReadSequence()
            {
                if (UpdateUiFlag) return;

                // FNS554
                FirstReadSequence.ENABLE = BarcodeFirstReadSequenceCheckBox.Checked;
                // The track bar value is cast to a byte, so only its low eight bits are kept.
                FirstReadSequence.DELAY = (byte)BarcodeFirstReadSequenceTrackBar.Value;

                // Each item carries its own register value; an item in the Indeterminate state
                // matches neither branch and is not passed to Update, so its setting keeps its
                // earlier value.
                for (int i = 0; i < BarcodeFirstReadSequenceCheckedListBox.Items.Count; i++)
                {
                    BarcodeSettingUiRegValCheckBox Item = (BarcodeSettingUiRegValCheckBox)BarcodeFirstReadSequenceCheckedListBox.Items[i];
                    Mx5SettingBarcodeRegVal RegVal = Item.REGVAL;
                    CheckState CkSt = BarcodeFirstReadSequenceCheckedListBox.GetItemCheckState(i);

                    if (CkSt == CheckState.Checked)
                    {
                        RegVal.VAL = 1;
                        FirstReadSequence.Update(RegVal);
                    }
                    else if (CkSt == CheckState.Unchecked)
                    {
                        RegVal.VAL = 0;
                        FirstReadSequence.Update(RegVal);
                    }
                }
                // Refresh is called once, after all items have gone through Update.
                FirstReadSequence.Refresh();

                Host.UpdateSaveButton();
            }
            public void UpdateSetting_SecondReadSequence()
            {
                if (UpdateUiFlag) return;

                // FNS555
                SecondReadSequence.ENABLE = BarcodeSecondReadSequenceCheckBox.Checked;
                // Same steps as the first read sequence, applied to the second sequence's controls
                // and setting.
                SecondReadSequence.DELAY = (byte)BarcodeSecondReadSequenceTrackBar.Value;

                for (int i = 0; i < BarcodeSecondReadSequenceCheckedListBox.Items.Count; i++)
                {
                    BarcodeSettingUiRegValCheckBox Item = (BarcodeSettingUiRegValCheckBox)BarcodeSecondReadSequenceCheckedListBox.Items[i];
                    Mx5SettingBarcodeRegVal RegVal = Item.REGVAL;
                    CheckState CkSt = BarcodeSecondReadSequenceCheckedListBox.GetItemCheckState(i);

                    if (CkSt == CheckState.Checked)
                    {
                        RegVal.VAL = 1;
                        SecondReadSequence.Update(RegVal);
                    }
                    else if (CkSt == CheckState.Unchecked)
                    {
                        RegVal.VAL = 0;
                        SecondReadSequence.Update(RegVal);
                    }
                }
                SecondReadSequence.Refresh();

                Host.UpdateSaveButton();
            }
            public void UpdateSetting_Daylight()
            {
                if (UpdateUiFlag) return;

                // FNS556
                Daylight.ENABLE = BarcodeDirectSunlightReadingCheckBox.Checked;
                Daylight.Refresh();

                Host.UpdateSaveButton();
            }
            public void UpdateSetting_BarcodeSs()
            {
                if (UpdateUiFlag) return;

                // CNS554
                BarcodePrefixComboBox.Enabled = BarcodePrefixCheckBox.Checked;

                // The combo box is enabled only while its check box is ticked; the selected hex
                // text becomes the single prefix byte, and unticking stores an empty array.
                if (BarcodePrefixCheckBox.Checked) BarcodeSs.BYTES = new byte[] { DraveDorApi.String2Hex((string)BarcodePrefixComboBox.SelectedItem) };
                else BarcodeSs.BYTES = new byte[] { };

                Host.UpdateSaveButton();
            }
            public void UpdateSetting_BarcodeEs()
            {
                if (UpdateUiFlag) return;

                // CNS555
                BarcodeSuffixComboBox.Enabled = BarcodeSuffixCheckBox.Checked;

                // Same rule as the prefix: one byte from the selected hex text when ticked,
                // otherwise an empty array.
                if (BarcodeSuffixCheckBox.Checked) BarcodeEs.BYTES = new byte[] { DraveDorApi.String2Hex((string)BarcodeSuffixComboBox.SelectedItem) };
                else BarcodeEs.BYTES = new byte[] { };

                Host.UpdateSaveButton();
            }
            public void UpdateSetting_BarcodeCr()
            {
                if (UpdateUiFlag) return;

                // CNS556
                if (BarcodeSendCRCheckBox.Checked) BarcodeCr.BYTES = new byte[] { 0x0D };
                else BarcodeCr.BYTES = new byte[] { };

                Host.UpdateSaveButton();
            }

            public bool isEnabled()
            {
                // True only when the status label reads exactly "Enabled" (the comparison is
                // case-sensitive).
                if (BarcodeDeviceStatusLabel.Text.Equals("Enabled")) return true;
                return false;
            }
        }
    }
}
