/*
 * Tests the K9J serial master and the form's K9J pages over socat pty pairs, with SerialUnit.Unit
 * answering on each pair's device end from a background thread. SerialUnitFixture builds one pair,
 * unit and tied master for the whole SerialTests class. Its static Pty, DeviceEnd and Tie helpers
 * are also used by the other classes here and by RfidTests. K9JForm does the same work for the
 * form: it lists the unit beside a HID reader, opens the form and selects the unit, and the tab
 * and job tests then drive handlers through GarneRixJobsTests' helpers. Teardown runs in one
 * order: untie the master or dispose the form, close the port, dispose the device end, kill socat.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CydaNex;
using DraveDor;
using DraveDor.GlobalSerialPorts;
using DraveDor.Mx5Profile;
using DraveDor.Mx5Protocol;
using GarneRix;
using Mx5Cpp;
using Xunit;
using static GarneRixFileJobsTests;
using static GarneRixJobsTests;

// The K9J serial masters against the stand-in unit (stubs/SerialUnit) on a socat pty pair
// ./COM5 <-> ./COM5.dev; the process needs LD_PRELOAD=stubs/ptyioctl/libptyioctl.so.
public class SerialUnitFixture : IDisposable
{
    /// <summary>
    /// Tied once in the constructor and shared by every test of SerialTests through IClassFixture.
    /// </summary>
    public readonly K9JSrlMaster Master;
    readonly Process socat;
    readonly FileStream dev;

    public static Process Pty(string name)
    {
        // Removes stale links from an earlier run, so the wait below sees socat's new link rather
        // than an old file.
        File.Delete(name);
        File.Delete(name + ".dev");
        // socat joins two raw pseudo-terminals with echo off, linked as ./name, which the master
        // opens, and ./name.dev for the device side.
        Process p = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + name + " pty,raw,echo=0,link=" + name + ".dev") { UseShellExecute = false });
        // Waits up to 50 × 100 ms, that is 5 s, for the second link. It returns even if the link
        // never appears, and the later open of the device end then fails.
        for (int i = 0; i < 50 && !File.Exists(name + ".dev"); i++)
            Thread.Sleep(100);
        return p;
    }

    public static FileStream DeviceEnd(string name)
    {
        // A buffer size of 1 turns off FileStream buffering, so each write reaches the pty at
        // once. ReadWrite sharing lets other opens of the same end succeed.
        return new FileStream(name + ".dev", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
    }

    public static K9JSrlMaster Tie(string port)
    {
        // The port name is embedded in the interface's port text, as in "K9J Virtual COM Port
        // (COM5)".
        return new K9JSrlMaster(DraveDorApi.TieSrlMaster(new Mx5UsbPosh(new Mx5UsbVrsIf { PortStr = "K9J Virtual COM Port (" + port + ")" })).MX5COMM);
    }

    public SerialUnitFixture()
    {
        socat = Pty("COM5");
        dev = DeviceEnd("COM5");
        // A background thread does not keep the test process alive. Any exception, such as a
        // failed read once the device end is disposed, ends the thread quietly.
        new Thread(() => { try { new SerialUnit.Unit(new byte[] { 0x1C, 0x24, 0x10, 0x01 }, ".").Serve(dev); } catch (Exception) { } }) { IsBackground = true }.Start();
        // Tied only after the unit thread has started, so the master's first requests have
        // something to answer them.
        Master = Tie("COM5");
    }

    public void Dispose()
    {
        // The master is untied before its port is closed and the pty removed.
        DraveDorApi.UntieMaster(Master);
        GlobalSerialPort.CloseExistingPort("COM5");
        dev.Dispose();
        socat.Kill();
    }
}

public class SerialTests : IClassFixture<SerialUnitFixture>
{
    /// <summary>
    /// The same four bytes the fixture gives the unit.
    /// </summary>
    static readonly byte[] HWID = { 0x1C, 0x24, 0x10, 0x01 };
    readonly K9JSrlMaster m;

    public SerialTests(SerialUnitFixture f)
    {
        m = f.Master;
    }

    // A channel change rewrites the GEN block with the hwid (SerialJobTests change no channel).
    [Fact]
    public void ChannelChange_KeepsTheHwidInTheGenBlock()
    {
        Mx5SRLProfile profile = new Mx5SRLProfile(m);
        // BindMaster is called again before the checks, which must find channel 2 and the same
        // hwid the unit was started with.
        profile.changeChannel(2);
        profile.BindMaster(m);
        Assert.Equal(2, profile.CHANNEL_NUM);
        Assert.Equal(HWID, profile.HWID);
    }

    // A block that failed its check at the read is kept null for the settings file, not built.
    [Fact]
    public void SettingsFileBlocks_AMissingBlockStaysNull()
    {
        // The subclass drops block 1 after a normal read, so the profile sees that block as
        // missing.
        Mx5SRLProfile profile = new Mx5SRLProfile(new NoMsrBlock(m.MX5COMM));
        // Preparing the settings file must leave index 1 null while still building index 0 from
        // its block.
        profile.Settings2FilePrep();
        Assert.Null(profile.CURRENT_SETTINGS[1]);
        Assert.NotNull(profile.CURRENT_SETTINGS[0]);
    }

    class NoMsrBlock : K9JSrlMaster
    {
        public NoMsrBlock(DraveDor.Mx5Comm.Mx5Comm comm) : base(comm)
        {
        }

        /// <summary>
        /// The base read fills the blocks first, and only then is block 1 cleared, so every other
        /// block stays as read.
        /// </summary>
        public override void getCurrentSettings()
        {
            base.getCurrentSettings();
            blocks[1] = null;
        }
    }

    [Fact]
    public void Frames_Crc16Xmodem_WrongCrcAndShortReplyRefused()
    {
        // 0x31C3 is the standard check value of CRC-16/XMODEM over the ASCII digits 1 to 9.
        Assert.Equal(0x31C3, new crc16().calcCRC(Encoding.ASCII.GetBytes("123456789")));
        Process socat = SerialUnitFixture.Pty("COM7");
        try
        {
            FileStream dev = SerialUnitFixture.DeviceEnd("COM7");
            K9JSrlMaster k9j = SerialUnitFixture.Tie("COM7");
            // Each call starts a one-shot thread that reads up to 16 bytes of the master's
            // request, writes the given reply and ends. Because it starts before getBootVersion,
            // the reply is written once the request has been read.
            Func<byte[], string> answer = reply =>
            {
                new Thread(() =>
                {
                    try
                    {
                        dev.Read(new byte[16], 0, 16);
                        dev.Write(reply, 0, reply.Length);
                    }
                    catch (Exception)
                    {
                    }
                }).Start();
                return k9j.getBootVersion();
            };
            Assert.Equal("1.0", answer(new byte[] { 0x40, 0x40, 0x40, 0xBC, 3, 0x31, 0x2E, 0x30, 0xE1, 0x2F })); // crc16("1.0") = E12F
            // The same frame with its last CRC byte one lower fails the check and gives an empty
            // version.
            Assert.Equal("", answer(new byte[] { 0x40, 0x40, 0x40, 0xBC, 3, 0x31, 0x2E, 0x30, 0xE1, 0x2E }));
            // A reply cut off after two payload bytes, with no CRC, is refused in the same way.
            Assert.Equal("", answer(new byte[] { 0x40, 0x40, 0x40, 0xBC, 3, 0x31, 0x2E }));
            // A unit that answers nothing gives a profile with no blocks, also when bound again.
            Mx5SRLProfile silent = new Mx5SRLProfile(k9j);
            // No answer thread is running now, so the profile's requests and those of the second
            // bind all go unanswered.
            silent.BindMaster(k9j);
            Assert.Null(silent.HWID);
            // The comm is stopped before its port is closed and the device end disposed.
            k9j.MX5COMM.Stop();
            GlobalSerialPort.CloseExistingPort("COM7");
            dev.Dispose();
        }
        finally
        {
            socat.Kill();
        }
    }
}

// A K9J unit (stubs/SerialUnit) on a socat pty pair ./port <-> ./port.dev with its upload folder,
// listed beside a HID reader, and the form with the unit selected on the device list.
internal sealed class K9JForm : IDisposable
{
    /// <summary>
    /// Built, with the unit selected, in the constructor; tests use it until Dispose.
    /// </summary>
    public readonly GarneRixForm Form;
    readonly string port;
    readonly Process socat;
    readonly FileStream dev;

    public K9JForm(string port, string folder)
    {
        this.port = port;
        // The unit is given this folder, and tests write card data and access points into it.
        Directory.CreateDirectory(folder);
        socat = SerialUnitFixture.Pty(port);
        dev = SerialUnitFixture.DeviceEnd(port);
        new Thread(() => { try { new SerialUnit.Unit(new byte[] { 0x1C, 0x24, 0x10, 0x01 }, folder).Serve(dev); } catch (Exception) { } }) { IsBackground = true }.Start();
        // Two devices are listed: the K9J unit on this port, whose hwid has 8 characters, and a
        // HID reader whose hwid has 14. Select uses that length to tell them apart.
        File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices><device vid=\"0980\" pid=\"9050\" blpid=\"9050\" sn=\"K9J" + port + "\" hwid=\"1C241001\">"
            + "<vrs ifno=\"0\" port=\"" + port + "\" name=\"Virtual COM Port\" /></device>"
            + "<device vid=\"0980\" pid=\"9201\" blpid=\"9200\" sn=\"RDR1\" hwid=\"MX1800G0000000\" hub=\"HUB1\"><hid ifno=\"0\" /><hid ifno=\"1\" /></device></mx5cppdevices>");
        // The same one-second pause as GarneRixJobsTests.Open, before the form is built.
        Thread.Sleep(1000);
        Form = new GarneRixForm(new DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfig());
        Form.Show();
        Select();
    }

    public void Select()
    {
        // Waits for the device-list worker before going through the list.
        Scanned(Form);
        foreach (ListViewItem it in F<ListView>(Form, "DevicesListView").Items)
        {
            // Only the unit's hwid "1C241001" has 8 characters; "MX1800G0000000" has 14. An item
            // without a unit yields null through ?. and is skipped.
            if (((GarneRixMainListViewItem)it).CLIUNIT?.CLIDEVICES[0].HWID.Length == 8)
            {
                it.Selected = true;
            }
        }
        // One second lets the form's handling of the new selection finish.
        Pump(1000);
    }

    public void Dispose()
    {
        // The form is disposed first, so it is gone before its port is closed.
        Form.Dispose();
        GlobalSerialPort.CloseExistingPort(port);
        dev.Dispose();
        socat.Kill();
    }
}

// A K9J unit's settings file (its four blocks and hardware ID) through the form's handlers.
[Collection("devices")]
public class SerialFileJobTests
{
    [Fact]
    public void SettingsFile_SavedLoadedAndWrittenToTheUnit()
    {
        using (K9JForm k9j = new K9JForm("COM6", "k9j"))
        {
            GarneRixForm f = k9j.Form;
            // The settings file page is opened from the main window, not from the device settings
            // view.
            Click(f, "MainSettingsFileButton_Click");
            Assert.Same(F<TabPage>(f, "SettingsFileTabPage"), F<TabControl>(f, "mainTabControl").SelectedTab);
            // Saves the unit's settings to K9J.smd before anything is changed, so the file holds
            // the original byte.
            string smd = Path.GetFullPath("K9J.smd");
            File.Delete(smd);
            using (Dialogs(smd)) Click(f, "BrowseSaveSettingFileBtn_Click");

            Mx5SRLProfile profile = F<CydaNexUI>(f, "CliUi").GetClients().CLIENTS[0].SRLPROFILE;
            // saved is the unit's value before the change, and flashing the file must bring it
            // back.
            byte saved = profile.MSR_SETTINGS[2][3];
            byte[] msr = profile.MSR_SETTINGS.SelectMany(a => a).ToArray();
            // The flattened offset 1 + 7 + 3 = 11 is element 3 of the third array when the first
            // two hold 1 and 7 bytes, which is the byte read into saved.
            msr[1 + 7 + 3] = 0x2A;                                         // track 2 start sentinel
            // Writes the altered MSR block to the unit, so the unit differs from the file before
            // the file is flashed.
            profile.SaveSettings(msr, 2);
            using (Dialogs(smd)) Click(f, "BrowseReadSettingsFileBtn_Click");
            Assert.True(F<Button>(f, "FlashSettingsFileBtn").Enabled);
            // Flashing writes the loaded file's blocks to the unit, and the form is then closed
            // before COM6 is tied again below.
            using (Dialogs(null)) Click(f, "FlashSettingsFileBtn_Click");
            f.Close();

            // A new master and profile read the byte from the unit itself, apart from the form's
            // profile.
            K9JSrlMaster m = SerialUnitFixture.Tie("COM6");
            Assert.Equal(saved, new Mx5SRLProfile(m).MSR_SETTINGS[2][3]);
            DraveDorApi.UntieMaster(m);
        }
    }
}

// The K9J unit's Bluetooth, Wi-Fi and firmware tabs.
[Collection("devices")]
public class SerialTabJobTests
{
    /// <summary>
    /// Reselects the unit and opens its settings view. The tests call it again whenever they need
    /// the view reloaded.
    /// </summary>
    static GarneRixForm Open(K9JForm k9j)
    {
        k9j.Select();
        Click(k9j.Form, "MainSelectButton_Click");
        return k9j.Form;
    }

    [Fact]
    public void BluetoothTab_PairingInfoRename()
    {
        using (K9JForm k9j = new K9JForm("COM11", "k9j"))
        using (Dialogs(null))
        {
            GarneRixForm f = Open(k9j);
            Assert.Equal("K9J-Unit", F<Label>(f, "myBTDeviceNameLabel").Text);     // read at open
            // The view is reopened before Get, so the disabled pairing button comes from the
            // reloaded view and not only from the earlier click.
            Click(f, "pairingModeButton_Click");
            Click(Open(k9j), "btnGetCurrentSettings_Click");
            Assert.False(F<Button>(f, "pairingModeButton").Enabled);
            F<ComboBox>(f, "bluetoothNameComboBox").Text = "Desk K9J";
            Click(f, "changeBluetoothNameButton_Click");
            Assert.Equal("Desk K9J", F<Label>(f, "myBTDeviceNameLabel").Text);
        }
    }

    [Fact]
    public void WifiTab_RefreshOnAddForgetOff()
    {
        List<string> said = new List<string>();
        using (K9JForm k9j = new K9JForm("COM12", "."))     // the unit sees the access points the PC sees
        using (Dialogs(null, said))
        {
            GarneRixForm f = Open(k9j);
            // Each Wi-Fi action is the handler named action + "Button_Click".
            Action<string> click = h =>
            {
                Click(f, h + "Button_Click");
                Pump(1000);                 // waits out its progress bar
            };
            // One access point, Lab, whose key is secret; in the loop below only that key
            // connects.
            File.WriteAllText("AccessPoints.txt", "Lab;secret");
            F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "WifiTabPage");
            // With this check on, touching the form's controls from another thread throws; it is
            // switched off again right after the refresh.
            Control.CheckForIllegalCrossThreadCalls = true;     // the progress bar is changed on its own thread only
            click("refreshWifiPage");
            Control.CheckForIllegalCrossThreadCalls = false;
            Assert.False(F<ProgressBar>(f, "refreshWifiProgressBar").Visible);
            click("wifiOn");
            // A name with a line break is not sent into the unit's network configuration.
            F<ComboBox>(f, "ssidComboBox").Text = "Lab\nLab";
            click("saveNetwork");
            Assert.Contains(said, t => t.Contains("no line breaks"));
            // The wrong key is tried first, so the status must go from DISCONNECTED to CONNECTED
            // with the right one.
            foreach (string psk in new[] { "wrongpw", "secret" })
            {
                F<ComboBox>(f, "ssidComboBox").SelectedItem = "Lab";
                F<TextBox>(f, "pskTextBox").Text = psk;
                click("saveNetwork");
                Assert.Equal(psk == "secret" ? "CONNECTED" : "DISCONNECTED", F<Label>(f, "networkStatusLabel").Text);
            }
            click("forgetNetwork");
            // After the network is forgotten and Wi-Fi turned off, no network is shown and the
            // Wi-Fi on button is enabled again.
            click("wifiOff");
            Assert.Equal("NONE", F<Label>(f, "networkNameLabel").Text);
            Assert.True(F<Button>(f, "wifiOnButton").Enabled);
        }
    }

    [Fact]
    public void FirmwareTab_Upgrade()
    {
        Directory.CreateDirectory("fw");
        foreach (string folder in new[] { ".", "fw" })     // an upload to fw never reaches the unit, which never reports it done
        {
            // sftp.sh is given the upload folder and prints the server's process ID as its first
            // output line; finally uses it to kill the server.
            int sshd = int.Parse(Process.Start(new ProcessStartInfo("bash", "../../../../stubs/SerialUnit/sftp.sh " + folder) { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadLine());
            List<string> said = new List<string>();
            try
            {
                using (K9JForm k9j = new K9JForm("COM11", "."))
                using (Dialogs(Path.GetFullPath("K9J.fmd"), said))
                {
                    Click(Open(k9j), "btnFirmwareUpgrade_Click");
                    // A 16-byte zeroed image with CRC address and value 0, built by
                    // Mx5ManagerTests.Fmd.
                    File.WriteAllBytes("K9J.fmd", Mx5ManagerTests.Fmd(new byte[16], 0, 0));
                    Click(Open(k9j), "SrlFwupBrowseButton_Click");
                    Click(k9j.Form, "SrlFwupUpdateFirmwareButton_Click");
                    // Waits up to 15 s, or 90 s for the fw folder, stopping early once a failure
                    // message has been shown.
                    for (int i = 0; i < (folder == "." ? 15 : 90) && !said.Any(t => t.StartsWith("Failed to upgrade")); i++)
                        Pump(1000); // upload, reboot; or upload and three polls
                    // After a good upgrade, the reopened view shows the unit's new BOS version.
                    if (folder == ".")
                        Assert.EndsWith("BOS Version: 0.48.4", F<Label>(Open(k9j), "ModuleInformation2Label_1").Text);
                    else
                        Assert.Contains(said, t => t.StartsWith("Failed to upgrade"));
                }
            }
            finally
            {
                // The server is killed by the ID it printed, whether or not the test passed.
                Process.GetProcessById(sshd).Kill();
            }
        }
    }
}

// Saving each settings tab, reading it back and the factory reset, and the Test and Developer tabs
// of a K9J unit, through the form's handlers.
[Collection("devices")]
public class SerialJobTests
{
    static void Tab(GarneRixForm f, string page)
    {
        // Selects the page, then pumps 300 ms so the tab's handlers run.
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, page);
        Pump(300);
    }

    /// <summary>
    /// Closes the settings view, then selects and opens the unit again, so the tabs are filled
    /// anew.
    /// </summary>
    static void Reopen(K9JForm k9j)
    {
        Click(k9j.Form, "DeviceSettingsCloseButton_Click");
        k9j.Select();
        Click(k9j.Form, "MainSelectButton_Click");
    }

    [Fact]
    public void SettingsSavedOnEachTab_ReadOnReopen_ThenFactoryReset()
    {
        using (K9JForm k9j = new K9JForm("COM9", "k9j9"))
        {
            GarneRixForm f = k9j.Form;
            Click(f, "MainSelectButton_Click");
            ListBox list = F<ListBox>(f, "SrlRfidInstructionListListBox");
            string[] cmds = { "Left Shift 1 Bit(s)", "Reverse By Byte" };
            string[] pages = { "SrlMsrTabPage", "SrlBarcodeTabPage", "ModuleTabPage_1" }, boxes = { "SrlMsrT2SsCheckBox", "SrlBarcodeSendCRCheckBox", "SoundOnCheckBox_1" };
            // Reads the three boxes as a digit string in page order, for example "000" when all
            // are unchecked.
            Func<string> checks = () => string.Concat(boxes.Select(c => F<CheckBox>(f, c).Checked ? 1 : 0));
            Func<Mx5SRLProfile> profile = () => F<CydaNexUI>(f, "CliUi").GetClients().CLIENTS[0].SRLPROFILE;
            byte[] gen = profile().GEN_SETTINGS.SelectMany(a => a).ToArray();
            // The flattened offset 6 + 10 + 5 = 21 is element 5 of the third GEN array when the
            // first two hold 6 and 10 bytes. The check after reopening expects the tab saves to
            // leave it at 7.
            gen[6 + 10 + 5] = 7;                                            // a stored byte no control shows
            profile().SaveSettings(gen, 1);
            Tab(f, "SrlRfidTabPage");
            for (int i = 0; i < 2; i++)
            {
                // Selects index 2, then 0. The assertion expects the first to add cmds[0] and the
                // second cmds[1], and each save to keep that order.
                F<ComboBox>(f, "SrlRfidAvailableCommandsComboBox").SelectedIndex = 2 - 2 * i;
                Click(f, "SrlRfidAddToListButton_Click");
                Click(f, "btnSaveNewSettings_Click");
                Assert.Equal(cmds.Take(i + 1), list.Items.Cast<string>());
            }
            for (int i = 0; i < 3; i++)     // the module tab last: its save reads nothing back
            {
                Tab(f, pages[i]);
                F<CheckBox>(f, boxes[i]).Checked = false;
                Click(f, "btnSaveNewSettings_Click");
            }

            // After the reopen, every box must be unchecked, the hidden byte kept and both RFID
            // commands listed.
            Reopen(k9j);
            Assert.Equal("000", checks());
            Assert.Equal(7, profile().GEN_SETTINGS[2][5]);
            Assert.Equal(cmds, list.Items.Cast<string>());
            // Armed for the reset confirmation. After the reset the boxes are on again, the
            // command list is empty and the hardware ID is unchanged.
            Answer("Yes");
            Click(f, "btnResetToDefaults_Click");
            Assert.Equal("111", checks());
            Assert.Empty(list.Items);
            Assert.StartsWith("Hardware ID: 1C241001", F<Label>(f, "ModuleInformation2Label_1").Text);
        }
    }

    [Fact]
    public void TestTab_ShowsTheCardRead_AndIsLeft()
    {
        using (K9JForm k9j = new K9JForm("COM10", "k9j10"))
        {
            GarneRixForm f = k9j.Form;
            Click(f, "MainSelectButton_Click");
            Tab(f, "TestTabPage1");
            // Card data in the unit's folder; the loop waits up to 50 × 100 ms for the data list
            // to show it.
            File.WriteAllText("k9j10/card.txt", ";1234=5678?");
            ListBox data = F<ListBox>(f, "test1_c1Data");
            for (int i = 0; i < 50 && data.Items.Count == 0; i++) Pump(100);
            Assert.Contains(data.Items.Cast<string>(), l => l.Contains(";1234=5678?"));
            Tab(f, "BluetoothTabPage");
            Reopen(k9j);                      // closed on a tab after the Test tab
            File.WriteAllText("k9j10/card.txt", ";1234=5678?");
            Click(f, "btnGetCurrentSettings_Click");
            Assert.True(File.Exists("k9j10/card.txt"));     // not in test mode
        }
    }

    [Fact]
    public void DeveloperTab_BatteryCalibrationAndHwid()
    {
        using (K9JForm k9j = new K9JForm("COM9", "k9j9"))
        {
            GarneRixForm f = k9j.Form;
            Click(f, "MainSelectButton_Click");
            Tab(f, "DeveloperTabPage");
            // The debug page must not be among the device tabs.
            Assert.DoesNotContain(F<TabPage>(f, "DebugTabPage"), F<TabControl>(f, "DeviceTabControl").TabPages.Cast<TabPage>());
            // Each entry gives a calibration point, a voltage in mV and the expected percentage:
            // 3700 mV must read back as 44% and 4000 mV as 77%.
            foreach (string c in new[] { "Low 3700 44", "High 4000 77" })
            {
                F<TextBox>(f, "DevTabBatteryVoltageInput").Text = c.Split(' ')[1];
                Click(f, "DevTabCalibrate" + c.Split(' ')[0] + "Btn_Click");
                Click(f, "DevTabEstimatedRefreshBtn_Click");
                Assert.Equal(c.Split(' ')[1] + " mV   " + c.Split(' ')[2] + "%", F<Label>(f, "DevTabEstimatedVoltageLabel").Text);
            }

            // Four hex digits typed in lower case. The label shows them upper-cased in place of
            // the hwid's first four, turning 1C241001 into 1D241001.
            F<TextBox>(f, "DevTabHWIDInput").Text = "1d24";
            Click(f, "DevTabHWIDSaveBtn_Click");
            Click(f, "btnGetCurrentSettings_Click");
            Assert.StartsWith("Hardware ID: 1D241001", F<Label>(f, "ModuleInformation2Label_1").Text);
        }
    }
}
