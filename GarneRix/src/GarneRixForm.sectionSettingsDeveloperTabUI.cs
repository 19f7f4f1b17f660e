/*
 * Backs a developer tab that talks to the device over its own K9JHIDMaster: it shows an estimated
 * battery voltage, sets the low and high calibration points and writes a new HWID. UpdateClient
 * hands the client's SN to the HID master, and each device action connects if needed, does one
 * call and then disconnects. Voltage input is checked against 2500 to 5500 mV before any
 * connection is tried. A failed connection shows an error box and resets the fields through
 * ClearUI.
 */
using DraveDor;
using DraveDor.Mx5Protocol;
using Mx5Manager.Mx5Settings;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        public class DeveloperTabUI
        {
            TabPage DeveloperTabPage;

            // Estimated Battery Voltage
            Label DevTabEstimatedVoltageLabel;

            // HWID Input
            TextBox DevTabHWIDInput;

            // Battery Voltage Input
            TextBox DevTabBatteryVoltageInput;

            // Set HWID Btn
            Button DevTabHWIDSaveBtn;

            // Get Estimated Voltage Btn
            Button DevTabEstimatedRefreshBtn;

            // Set Calibration Low Btn
            Button DevTabCalibrateLowBtn;

            private GarneRixForm parent;

            /// <summary>
            /// Set through UpdateClient; SetHwid calls ClearAll on it after writing the HWID.
            /// </summary>
            private CydaNex.CydaNexService.CydaNexClient CliClient;

            /// <summary>
            /// Created in the constructor and owned by this tab; its SN comes from the client
            /// passed to UpdateClient.
            /// </summary>
            private K9JHIDMaster hidMaster;

            public DeveloperTabUI(TabPage DeveloperTabPage, Label DevTabEstimatedVoltageLabel, TextBox DevTabHWIDInput, TextBox DevTabBatteryVoltageInput, Button DevTabHWIDSaveBtn, Button DevTabEstimatedRefreshBtn, Button DevTabCalibrateLowBtn)
            {
                this.DeveloperTabPage = DeveloperTabPage;

                this.DevTabEstimatedVoltageLabel = DevTabEstimatedVoltageLabel;
                this.DevTabHWIDInput = DevTabHWIDInput;
                this.DevTabBatteryVoltageInput = DevTabBatteryVoltageInput;

                this.DevTabHWIDSaveBtn = DevTabHWIDSaveBtn;
                this.DevTabHWIDSaveBtn.Enabled = true;

                this.DevTabEstimatedRefreshBtn = DevTabEstimatedRefreshBtn;
                this.DevTabEstimatedRefreshBtn.Enabled = true;

                this.DevTabCalibrateLowBtn = DevTabCalibrateLowBtn;
                this.DevTabCalibrateLowBtn.Enabled = true;

                // The HID master exists from construction, so the device methods can check
                // CONNECTED before any client has been supplied.
                hidMaster = new K9JHIDMaster();
            }

            public K9JHIDMaster HIDMASTER
            {
                get { return hidMaster; }
            }


            public void UpdateClient(CydaNex.CydaNexService.CydaNexClient CliClient)
            {
                this.CliClient = CliClient;

                // With a null client the HID master keeps whatever SN it had before.
                if (this.CliClient != null) hidMaster.SN = CliClient.SN;                
            }

            public TabPage getTabPage() { return DeveloperTabPage; }

            public void updateParent(GarneRixForm parent) { this.parent = parent; }

            public void ClearUI()
            {
                // The placeholder uses the same layout that RefreshVoltageEstimate writes, e.g.
                // "3700 mV   85%".
                DevTabEstimatedVoltageLabel.Text = "____ mV   ___%";
                DevTabBatteryVoltageInput.Clear();
                DevTabHWIDInput.Clear();
            }

            public void UpdateUI()
            {
                // UpdateUI and RefreshUI only reset the three fields; no device data is read here.
                ClearUI();
            }

            public void RefreshUI()
            {
                UpdateUI();
            }
            public void RefreshVoltageEstimate()
            {

                // Connects only if not already connected; on failure the label and inputs are
                // cleared and nothing is read.
                if (!hidMaster.CONNECTED)
                    if (!hidMaster.connect())
                    {
                        MessageBox.Show("Failed to connect to device...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ClearUI();
                        return;
                    }
                
                // Built from two device reads: a voltage of 3700 and a percentage of 85 give "3700
                // mV   85%".
                String voltageText = "";
                voltageText += HIDMASTER.getVoltage();
                voltageText += " mV   ";
                voltageText += HIDMASTER.getBatteryPercentage();
                voltageText += "%";

                DevTabEstimatedVoltageLabel.Text = voltageText;

                // Disconnects after every refresh, so each button press opens its own connection.
                hidMaster.disconnect();
            }

            public void SetHighCalibration()
            {
                int tempRef;

                // Only whole millivolts are accepted here, parsed with the current culture; text
                // such as "3.7" fails and clears the input.
                if (!int.TryParse(DevTabBatteryVoltageInput.Text, out tempRef))
                {
                    MessageBox.Show("Not a valid voltage!\nVoltages must be within the range of 2500 - 5500 mV.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DevTabBatteryVoltageInput.Clear();
                    return;
                }

                // Range check happens before connecting, so an out-of-range value never reaches
                // the device.
                if (tempRef < 2500 || tempRef > 5500)
                {
                    MessageBox.Show("Not a valid voltage!\nVoltages must be within the range of 2500 - 5500 mV.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DevTabBatteryVoltageInput.Clear();
                    return;
                }


                if (!hidMaster.CONNECTED)
                    if (!hidMaster.connect())
                    {
                        MessageBox.Show("Failed to connect to device...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ClearUI();
                        return;
                    }

                hidMaster.setCalibrationHigh(tempRef);

                hidMaster.disconnect();
            }

            /// <summary>
            /// Unlike SetHighCalibration, this also accepts volts with a decimal point and converts
            /// them to millivolts.
            /// </summary>
            public void SetLowCalibration()
            {
                int tempRef;

                if (DevTabBatteryVoltageInput.Text.Contains("."))
                {
                    double dblTemp;

                    // The decimal form is parsed with the invariant culture, so the point is
                    // always the separator: "3.25" becomes 3250 mV.
                    if (!double.TryParse(DevTabBatteryVoltageInput.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dblTemp))
                    {
                        MessageBox.Show("Invalid Voltage Format.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        DevTabBatteryVoltageInput.Clear();
                        return;
                    }

                    dblTemp = (dblTemp * 1000);
                    // The cast truncates any fractional millivolts left over after multiplying by
                    // 1000.
                    tempRef = (int)dblTemp;
                }

                else
                {
                    if (!int.TryParse(DevTabBatteryVoltageInput.Text, out tempRef))
                    {
                        MessageBox.Show("Not a valid voltage!\nVoltages must be within the range of 2500 - 5500 mV.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        DevTabBatteryVoltageInput.Clear();
                        return;
                    } 
                }

                // Both input forms meet the same 2500 to 5500 mV check.
                if (tempRef < 2500 || tempRef > 5500)
                {
                    MessageBox.Show("Not a valid voltage!\nVoltages must be within the range of 2500 - 5500 mV.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DevTabBatteryVoltageInput.Clear();
                    return;
                }


                if (!hidMaster.CONNECTED)
                    if (!hidMaster.connect())
                    {
                        MessageBox.Show("Failed to connect to device...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ClearUI();
                        return;
                    }

                hidMaster.setCalibrationLow(tempRef);

                hidMaster.disconnect();
            }

            public void SetHwid()
            {
                bool validHWID = true;

                String newHWID = DevTabHWIDInput.Text;
                short shortInput = 0;

                // Length must be exactly four characters; parsing still runs but the length
                // failure is kept.
                if (newHWID.Length != 4) validHWID = false;

                newHWID = newHWID.ToUpper();

                // The text must parse as 16-bit hex, so all four characters must be hex digits.
                if (!Int16.TryParse(newHWID, System.Globalization.NumberStyles.HexNumber, null, out shortInput))
                    validHWID = false;

                if (!validHWID)
                {
                    MessageBox.Show("Invalid HWID", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);                   
                    DevTabHWIDInput.Clear();
                    return;
                }

                // The device gets the uppercase ASCII text rather than the parsed number: "a1b2"
                // is sent as the four bytes of "A1B2".
                byte[] newHwid = Encoding.ASCII.GetBytes(newHWID);


                if (!hidMaster.CONNECTED)
                {
                    if (!hidMaster.connect())
                    {
                        ClearUI();
                        MessageBox.Show("Failed to connect to device...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }                    
                }

                hidMaster.changeHWID(newHwid);

                // CliClient must have been set through UpdateClient before this runs.
                CliClient.ClearAll();

                hidMaster.disconnect();
            }
        }
    }
}
