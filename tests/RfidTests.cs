using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DraveDor;
using DraveDor.GlobalSerialPorts;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using GarneRix;
using Xunit;

// M2RW reader (stubs/M2RWReader on a socat pty pair ./COM8 <-> ./COM8.dev, needs LD_PRELOAD as in
// SerialTests) and the RFID-Dual tab on the pcProx stand-in.
public class RfidTests
{
    [Fact]
    public void M2RW_SettingsSavedAndReadBack()
    {
        Process socat = SerialUnitFixture.Pty("COM8");
        try
        {
            FileStream dev = SerialUnitFixture.DeviceEnd("COM8");
            new Thread(() => { try { new M2RWReader.Reader().Serve(dev); } catch (Exception) { } }) { IsBackground = true }.Start();
            M2RWController m = new M2RWController();
            Assert.True(m.openPort("COM8"));
            m.getReadableSettings();
            Assert.True(m.RFIDAutoRead && m.UIDAutoRead && !m.EMOn);
            Assert.Equal("FFFFFFFFFFFF", m.readPass);

            m.MemoryAutoRead = m.EMOn = true;
            m.supportedCardType = 2;
            m.readPass = "A1B2C3D4E5F6";
            m.startAddress = "0010";
            m.readLength = "0004";
            Assert.Equal(1, m.checkAddressAndBlksToRead());
            Assert.Equal(0, m.setSettings());

            m = new M2RWController();
            m.openPort("COM8");
            m.getReadableSettings();
            Assert.True(m.MemoryAutoRead && !m.UIDAutoRead && m.EMOn && m.RFIDAutoRead);
            Assert.Equal(new object[] { 2, "A1B2C3D4E5F6", "0010", "0004" }, new object[] { m.supportedCardType, m.readPass, m.startAddress, m.readLength });
        }
        finally
        {
            GlobalSerialPort.CloseExistingPort("COM8");
            socat.Kill();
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
        M2RWController m = new M2RWController { supportedCardType = cardType, startAddress = start, readLength = blocks };
        Assert.Equal(result, m.checkAddressAndBlksToRead());
    }

    [Fact]
    public void RfidDual_SaveRefreshAndCardId()
    {
        File.WriteAllText(RFIDeas_pcProxAPI.pcProxDLLAPI.FILE, "RDR-80581AKU 0A1B2C3D 26\n");
        File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices><device vid=\"0C27\" pid=\"3BFA\" sn=\"RFD0001\"><hid ifno=\"0\" /></device></mx5cppdevices>");
        Thread.Sleep(1000);
        GarneRixForm form = new GarneRixForm(new Mx5XmlConfig());
        Func<string, object> f = name => typeof(GarneRixForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        Action<string> call = name => typeof(GarneRixForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        try
        {
            // The reader selected, the main "Device Settings" header leads to its page, shown alone.
            form.Show();
            GarneRixJobsTests.Scanned(form);
            ((ListView)f("DevicesListView")).Items[0].Selected = true;
            ((TabControl)f("mainTabControl")).SelectedTab = (TabPage)f("SettingsDummyTabPage");
            GarneRixJobsTests.Pump(1000);
            Assert.Same(f("RFIDDualTabPage"), ((TabControl)f("mainTabControl")).SelectedTab);
            Assert.False(((TabPage)f("SettingsDummyTabPage")).Visible);
            Assert.Equal(1, ((ComboBox)f("RFIDDualSelectionComboBox")).Items.Count);
            Assert.Equal("RFID-Dual Version: RDR-80581AKU", ((Label)f("RFIDDualFWVersion")).Text);

            ((ComboBox)f("CARDTYPE2")).SelectedIndex = 3;
            ((CheckBox)f("PRIORITY2")).Checked = ((CheckBox)f("RFIDDualBeep1CheckBox")).Checked = true;
            call("RFIDDual_SaveSettingsClicked");
            ((ComboBox)f("CARDTYPE2")).SelectedIndex = 0;
            ((CheckBox)f("PRIORITY2")).Checked = ((CheckBox)f("RFIDDualBeep1CheckBox")).Checked = false;
            call("RFIDDual_RefreshClicked");
            Assert.Equal(3, ((ComboBox)f("CARDTYPE2")).SelectedIndex);
            Assert.True(((CheckBox)f("PRIORITY2")).Checked && ((CheckBox)f("RFIDDualBeep1CheckBox")).Checked);
            Assert.False(((CheckBox)f("PRIORITY1")).Checked || ((CheckBox)f("RFIDDualBeep2CheckBox")).Checked);

            Label id = (Label)f("RFIDDualAutoGetIDLabel");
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
            form.Dispose();
            File.Delete(RFIDeas_pcProxAPI.pcProxDLLAPI.FILE);
        }
    }
}
