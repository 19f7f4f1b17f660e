/*
 * Runs the form against two RFID readers. One is a serial R/W reader served over a pty pair by
 * M2RWReader.Reader. The other is an RFID-Dual reader whose data comes from the file named by
 * pcProxDLLAPI.FILE. M2RWController's address check is also tested on its own, with hex text
 * inputs. The RFID-Dual test uses its own reflection lambdas, which bind only non-public instance
 * members and pass a null sender.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DraveDor;
using DraveDor.GlobalSerialPorts;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using GarneRix;
using Xunit;
using static GarneRixJobsTests;

// The RFID R/W tab with the M2RW reader (stubs/M2RWReader on a socat pty pair ./COM6 <-> ./COM6.dev,
// needs LD_PRELOAD as in SerialTests) and the RFID-Dual tab on the pcProx stand-in.
[Collection("devices")]
public class RfidTests
{
    // The reader with the RFID R/W module (commented out in Mx5CppDevices.xml): its tab saves and gets.
    [Fact]
    public void M2RW_TabSavesAndGetsSettings()
    {
        string[] coms = { "COM8", "COM9", "COM6" };
        // Opens a pty pair for each of the three port names; only COM6 gets a reader thread on its
        // device end.
        Process[] ptys = Array.ConvertAll(coms, SerialUnitFixture.Pty);
        FileStream dev = SerialUnitFixture.DeviceEnd("COM6");
        // The thread swallows any exception, so a read that fails when the device end is disposed
        // at teardown does not surface.
        new Thread(() => { try { new M2RWReader.Reader().Serve(dev); } catch (Exception) { } }) { IsBackground = true }.Start();
        string xml = File.ReadAllText("../../../../GarneRix/data/Mx5CppDevices.xml");
        // The pattern works on raw text, not parsed XML. [^>]* keeps SIM0301 inside the opening
        // device tag, and Singleline lets .*? run across lines up to the nearest </device>.
        File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices>" + Regex.Match(xml, "<device[^>]*SIM0301.*?</device>", RegexOptions.Singleline).Value + "</mx5cppdevices>");
        Thread.Sleep(1000);
        GarneRixForm f = new GarneRixForm(new Mx5XmlConfig());
        try
        {
            f.Show();
            Scanned(f);
            Click(f, "MainSelectButton_Click");
            F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "RfidRWTabPage");
            // Three seconds let the tab's serial exchange with the reader finish before its
            // controls are read.
            Pump(3000);
            Assert.Equal("FFFFFFFFFFFF", F<TextBox>(f, "RfidReadingPassTextBox").Text);
            F<CheckBox>(f, "RfidEMCheckBox").Checked = F<RadioButton>(f, "RfidMemoryAutoReadRadioButton").Checked = F<RadioButton>(f, "RfidIso15693RadioButton").Checked = true;
            F<TextBox>(f, "RfidReadingPassTextBox").Text = "A1B2C3D4E5F6";
            F<TextBox>(f, "RfidStartAddressTextBox").Text = "0010";
            F<TextBox>(f, "RfidBlksToReadTextBox").Text = "0004";
            Click(f, "btnSaveNewSettings_Click");
            Pump(3000);
            // Changing a box after the save shows that the following Get reloads the controls from
            // the reader.
            F<CheckBox>(f, "RfidEMCheckBox").Checked = false;
            Click(f, "btnGetCurrentSettings_Click");
            Pump(3000);
            Assert.True(F<CheckBox>(f, "RfidEMCheckBox").Checked && F<RadioButton>(f, "RfidMemoryAutoReadRadioButton").Checked && F<RadioButton>(f, "RfidIso15693RadioButton").Checked);
            Assert.Equal("A1B2C3D4E5F6 0010 0004", F<TextBox>(f, "RfidReadingPassTextBox").Text + " " + F<TextBox>(f, "RfidStartAddressTextBox").Text + " " + F<TextBox>(f, "RfidBlksToReadTextBox").Text);
            // A save refused for an address past the card keeps the change unsaved; with auto-read
            // off, the memory boxes stay off after Get.
            F<CheckBox>(f, "RfidEMCheckBox").Checked = false;
            // Hex 001A is 26, so four blocks would reach block 29, past ISO15693's 28 blocks. The
            // refusal shows a box that the timer armed next answers with OK.
            F<TextBox>(f, "RfidStartAddressTextBox").Text = "001A";
            Answer("OK");
            Click(f, "btnSaveNewSettings_Click");
            // Toggling the box twice leaves it as it was. A save button that is still enabled
            // therefore shows the refused change is still pending.
            F<CheckBox>(f, "RfidMagAutoReadCheckBox").Checked ^= true;
            F<CheckBox>(f, "RfidMagAutoReadCheckBox").Checked ^= true;
            Assert.True(F<Button>(f, "btnSaveDeviceSettings").Enabled);
            F<TextBox>(f, "RfidStartAddressTextBox").Text = "0010";
            // Auto-read is turned off with a valid address, and after saving and reading back, the
            // start address box stays disabled.
            F<CheckBox>(f, "RfidAutoReadCheckBox").Checked = false;
            Click(f, "btnSaveNewSettings_Click");
            Pump(3000);
            Click(f, "btnGetCurrentSettings_Click");
            Pump(3000);
            Assert.False(F<TextBox>(f, "RfidStartAddressTextBox").Enabled);
        }
        finally
        {
            f.Dispose();
            dev.Dispose();
            // Each named port is closed in the global port table before its socat process is
            // killed.
            for (int i = 0; i < 3; i++)
            {
                GlobalSerialPort.CloseExistingPort(coms[i]);
                ptys[i].Kill();
            }
        }
    }

    [Theory]
    [InlineData(0, "0040", "0001", -1)] // past the S50's 64 blocks
    [InlineData(0, "0006", "0003", -2)] // across a sector
    [InlineData(1, "007C", "0004", 1)]  // the S70's last sector
    [InlineData(1, "0004", "0005", -1)] // more than 4 blocks
    [InlineData(2, "001A", "0003", -1)] // past ISO15693's 28 blocks
    [InlineData(2, "0006", "0003", 1)]  // ISO15693 has no sectors
    public void M2RW_AddressAndBlocksChecked(int cardType, string start, string blocks, int result)
    {
        // Start and count are hex text: 0040 is 64, one past the last block of a 64-block card,
        // and 001A is 26, so three blocks reach index 28, one past ISO15693's last block, 27. In
        // these cases 1 is a pass, -2 appears only for the sector crossing, and -1 for the other
        // refusals.
        M2RWController m = new M2RWController { supportedCardType = cardType, startAddress = start, readLength = blocks };
        Assert.Equal(result, m.checkAddressAndBlksToRead());
    }

    [Fact]
    public void RfidDual_SaveRefreshAndCardId()
    {
        // One line of card data: the version text, a card ID in hex and its bit count, as the
        // label assertions below read them.
        File.WriteAllText(RFIDeas_pcProxAPI.pcProxDLLAPI.FILE, "RDR-80581AKU 0A1B2C3D 26\n");
        // Lists a single HID device, so the device list has exactly one item to select.
        File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices><device vid=\"0C27\" pid=\"3BFA\" sn=\"RFD0001\"><hid ifno=\"0\" /></device></mx5cppdevices>");
        Thread.Sleep(1000);
        GarneRixForm form = new GarneRixForm(new Mx5XmlConfig());
        Func<string, object> f = name => typeof(GarneRixForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        // Handlers here get a null sender and no message pumping afterwards, unlike
        // GarneRixJobsTests.Click.
        Action<string> call = name => typeof(GarneRixForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        try
        {
            // The reader selected, the main "Device Settings" header leads to its page, shown alone.
            form.Show();
            GarneRixJobsTests.Scanned(form);
            ((ListView)f("DevicesListView")).Items[0].Selected = true;
            ((TabControl)f("mainTabControl")).SelectedTab = (TabPage)f("SettingsDummyTabPage");
            // Choosing the placeholder settings page makes the form switch to the selected
            // reader's page, and a second of pumping lets that happen.
            GarneRixJobsTests.Pump(1000);
            Assert.Same(f("RFIDDualTabPage"), ((TabControl)f("mainTabControl")).SelectedTab);
            Assert.False(((TabPage)f("SettingsDummyTabPage")).Visible);
            Assert.Equal(1, ((ComboBox)f("RFIDDualSelectionComboBox")).Items.Count);
            Assert.Equal("RFID-Dual Version: RDR-80581AKU", ((Label)f("RFIDDualFWVersion")).Text);

            // Finds the index from the label text, and the refresh below must select that same
            // index.
            int keri = ((ComboBox)f("CARDTYPE2")).Items.IndexOf("Keri PSC-1 26 Bit");
            ((ComboBox)f("CARDTYPE2")).SelectedIndex = keri;
            ((CheckBox)f("PRIORITY2")).Checked = ((CheckBox)f("RFIDDualBeep1CheckBox")).Checked = true;
            call("RFIDDual_SaveSettingsClicked");
            // Selects configuration 1 on the API before reading back the card type that the save
            // wrote.
            RFIDeas_pcProxAPI.pcProxDLLAPI.SetActConfig(1);
            Assert.Equal(0xEA02, RFIDeas_pcProxAPI.pcProxDLLAPI.GetCardType());      // the chosen label's code
            ((ComboBox)f("CARDTYPE2")).SelectedIndex = 0;
            ((CheckBox)f("PRIORITY2")).Checked = ((CheckBox)f("RFIDDualBeep1CheckBox")).Checked = false;
            // The controls are reset first, so the refresh has to restore the saved card type,
            // priority and beep from the reader, while PRIORITY1 and the other beep box stay
            // clear.
            call("RFIDDual_RefreshClicked");
            Assert.Equal(keri, ((ComboBox)f("CARDTYPE2")).SelectedIndex);
            Assert.True(((CheckBox)f("PRIORITY2")).Checked && ((CheckBox)f("RFIDDualBeep1CheckBox")).Checked);
            Assert.False(((CheckBox)f("PRIORITY1")).Checked || ((CheckBox)f("RFIDDualBeep2CheckBox")).Checked);

            Label id = (Label)f("RFIDDualAutoGetIDLabel");
            // Polls up to 50 × 100 ms for the auto-get worker to post a reading. The label shows
            // the bit count, then the file's four ID bytes followed by four zero bytes, each with
            // a trailing dot.
            for (int i = 0; i < 50 && !id.Text.StartsWith("26"); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Assert.Equal("26 Bits: 0A.1B.2C.3D.00.00.00.00.", id.Text);
        }
        finally
        {
            ((System.ComponentModel.BackgroundWorker)f("RFIDDualAutoGetWorker")).CancelAsync();
            // The worker has been asked to cancel before the form is disposed, and the data file
            // is deleted so later tests start without it.
            form.Dispose();
            File.Delete(RFIDeas_pcProxAPI.pcProxDLLAPI.FILE);
        }
    }
}
