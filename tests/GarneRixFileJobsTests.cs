/*
 * Drives the main window's file and maintenance jobs from start to end by calling its handlers and
 * pressing its buttons, while a WinForms timer answers any modal dialog they open. Tests write
 * firmware (.fmd) and settings (.smd) files into the working folder and hand their full paths to
 * the file dialogs through Dialogs. They then check labels, enabled states and the profiles read
 * back from the reader through the form's CydaNexUI. Jobs that make the reader re-enumerate are
 * followed by Rescan before the next step. The "devices" collection keeps these tests from running
 * in parallel with the other tests that rewrite the shared device file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CydaNex;
using CydaNex.CydaNexService;
using DraveDor;
using GarneRix;
using Mx5Manager.Mx5FMD;
using Mx5Manager.Mx5Settings;
using Xunit;
using static GarneRixJobsTests;

// The main window's firmware update, settings file, Quickset, Debug and Test tabs and Help/About,
// through the form's own handlers, on the stand-in reader.
[Collection("devices")]
public class GarneRixFileJobsTests
{
    // Answers the modal dialogs a handler opens while it runs: types the file name into a file
    // dialog and presses Yes/OK/Open/Save; the message box texts are collected in said.
    internal static IDisposable Dialogs(string file, List<string> said = null)
    {
        // A WinForms timer ticks on the UI thread, so it fires only while a modal dialog or a Pump
        // loop is pumping messages; each tick handles every dialog open at that moment.
        Timer t = new Timer { Interval = 300 };
        t.Tick += (s, e) =>
        {
            // The dialogs are every open form other than the main window; ToList takes a copy
            // first, because clicking a button closes a form and changes Application.OpenForms
            // during the loop.
            foreach (Form d in Application.OpenForms.Cast<Form>().Where(o => !(o is GarneRixForm)).ToList())
            {
                List<Control> all = All(d).ToList();
                // Message box text comes from the non-public instance field msgbox_text through
                // reflection; a form without that field gives null here and adds nothing to said.
                FieldInfo msg = d.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (msg != null && said != null) said.Add((string)msg.GetValue(d));
                // An editable (DropDown) combo box is taken as the file-name box; with file null
                // its text is cleared, so Dialogs(null) only confirms prompts.
                ComboBox name = all.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (name != null) name.Text = file;
                // Ampersands are stripped so "&Yes" or "&Save" also match; a dialog with none of
                // these buttons stays open and is tried again on the next tick.
                Button b = all.OfType<Button>().FirstOrDefault(c => new[] { "Yes", "OK", "Open", "Save" }.Contains(c.Text.Replace("&", "")));
                if (b != null) b.PerformClick();
            }
        };
        // Returning the timer as the IDisposable lets a using block stop it once the handler
        // returns, so dialogs that open later are left unanswered.
        t.Start();
        return t;
    }

    static IEnumerable<Control> All(Control c)
    {
        // Walks the control tree depth first, each control before its children, so buttons and
        // combo boxes nested in panels are found.
        return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    }

    // The reader re-enumerates after a jump; the removal the form then sees cancels its scan, so
    // the list is refreshed as a user would (after the driver-install time).
    static void Rescan(GarneRixForm f)
    {
        Pump(3500);
        // Refresh runs with Dialogs(null) active, so any confirmation it raises is accepted
        // instead of blocking the test.
        using (Dialogs(null)) Click(f, "MainRefreshButton_Click");
        WaitScan(f);
    }

    static void WaitScan(GarneRixForm f)
    {
        // Polls in 100 ms steps, at most 600 times (60 s), until the scan worker is idle and the
        // list holds an item; past the limit it returns anyway and the later asserts fail.
        for (int i = 0; i < 600 && (F<System.ComponentModel.BackgroundWorker>(f, "DevicesListViewWorker").IsBusy || F<ListView>(f, "DevicesListView").Items.Count == 0); i++) Pump(100);
        // The extra 500 ms lets handlers queued when the worker finished run before the caller
        // continues.
        Pump(500);
    }

    // Presses a button of the form; what it hands on to the message loop runs too.
    static void Press(GarneRixForm f, string button)
    {
        F<Button>(f, button).PerformClick();
        Pump(1000);
    }

    /// <summary>
    /// Builds an .fmd image of fw through Mx5ManagerTests.Fmd with fw's CRC32, then overwrites byte
    /// 62 to choose the series the file claims.
    /// </summary>
    static byte[] Fmd(byte[] fw, byte series)
    {
        byte[] fmd = Mx5ManagerTests.Fmd(fw, 0x08006000, Mx5CRC32.CRC32(fw));
        fmd[62] = series;   // hwid pair 00 18 -> series 18xx
        return fmd;
    }

    [Fact]
    public void FmdHardwareIdChecks()
    {
        // With series 0x18, hardware ID "1C241001" is accepted while "1D241001", which differs in
        // one character, is refused.
        Mx5FmdFile fmd = new Mx5FmdFile(Fmd(new byte[16], 0x18));
        Assert.True(fmd.IsDeviceSupported(Encoding.ASCII.GetBytes("1C241001")));
        Assert.False(fmd.IsDeviceSupported(Encoding.ASCII.GetBytes("1D241001")));
    }

    [Fact]
    public void FirmwareUpdateFromFmd()
    {
        GarneRixForm f = Open("FWU1");
        Click(f, "MainSelectButton_Click");
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "ModuleTabPage_1");
        // Firmware Upgrade, started from Module 1's tab with its prompts confirmed, leaves the
        // reader in its bootloader, so after the rescan and Select the firmware update tab is the
        // one shown.
        using (Dialogs(null)) Click(f, "btnFirmwareUpgrade_Click");
        Rescan(f);
        Click(f, "MainSelectButton_Click");
        Assert.Same(F<TabPage>(f, "FwupTabPage_1"), F<TabControl>(f, "DeviceTabControl").SelectedTab);

        // 5000 bytes of the pattern i*3 mod 256; the two files differ only in byte 62, 0x19
        // against 0x18.
        byte[] fw = Enumerable.Range(0, 5000).Select(i => (byte)(i * 3)).ToArray();
        File.WriteAllBytes("MX5-1900-V2.fmd", Fmd(fw, 0x19));
        File.WriteAllBytes("MX5-1800-V2.fmd", Fmd(fw, 0x18));
        // The 1900-series file is shown in the info label, but the update button must stay
        // disabled for this reader; only the 1800 file enables it.
        using (Dialogs(Path.GetFullPath("MX5-1900-V2.fmd"))) Click(f, "FwupBrowseButton_1_Click");
        Assert.Contains("1900", F<Label>(f, "FwupFmdFileInfo1Label_1").Text);
        Assert.False(F<Button>(f, "FwupUpdateFirmwareButton_1").Enabled);
        using (Dialogs(Path.GetFullPath("MX5-1800-V2.fmd"))) Click(f, "FwupBrowseButton_1_Click");
        Assert.True(F<Button>(f, "FwupUpdateFirmwareButton_1").Enabled);
        Assert.Equal("Test", F<RichTextBox>(f, "FwupFirmwareDescriptionRichTextBox_1").Text.Trim());

        Click(f, "FwupUpdateFirmwareButton_1_Click");
        // Waits up to 30 s (300 × 100 ms) for the Device Settings tab to leave the main tab
        // control, then rescans for the restarted reader.
        for (int i = 0; i < 300 && F<TabControl>(f, "mainTabControl").TabPages.Contains(F<TabPage>(f, "DeviceSettingsTabPage")); i++) Pump(100);
        Rescan(f);
        CydaNexUI ui = F<CydaNexUI>(f, "CliUi");
        CydaNexDevice dev = ui.GetUnitList()[0].CLIDEVICES[0];
        CydaNexClient client = ui.OpenClient(dev);
        Assert.False(client.ISBOOTLOAD);
        // The reader must be out of its bootloader, and system profile 0x3203 must hold the same
        // bytes as the CRC32 of the 1800 file that was written.
        Assert.Equal(new Mx5FmdFile(Fmd(fw, 0x18)).GetCrc32().GetBytes(), client.SERVER.DEVICEMANAGER.GetSysProfile(0x3203).GetBytes());
        ui.CloseClient(dev);
        f.Close();
    }

    [Fact]
    public void ReactivateFirmware()
    {
        GarneRixForm f = Open("FWU2");
        CydaNexUI ui = F<CydaNexUI>(f, "CliUi");
        CydaNexDevice dev = ui.GetUnitList()[0].CLIDEVICES[0];
        // A client opened outside the form sends the reader to its bootloader, and is closed
        // before the form rescans so the form can open the reader itself.
        ui.OpenClient(dev).SERVER.Jmp2Bl3();
        ui.CloseClient(dev);
        Rescan(f);
        Click(f, "MainSelectButton_Click");
        Assert.True(F<Button>(f, "FwupReactivateFirmwareButton_1").Visible);
        // Reactivate Firmware is expected to bring the reader back out of its bootloader, as the
        // check after the rescan shows.
        Click(f, "FwupReactivateFirmware1Button_Click");
        Rescan(f);
        Assert.False(ui.GetUnitList()[0].CLIDEVICES[0].ISBOOTLOAD);
        f.Close();
    }

    [Fact]
    public void SettingsFileSavedLoadedAndWritten()
    {
        GarneRixForm f = Open("SMD1");
        Click(f, "MainSettingsFileButton_Click");
        Assert.Same(F<TabPage>(f, "SettingsFileTabPage"), F<TabControl>(f, "mainTabControl").SelectedTab);
        Assert.Equal("Device Hardware ID: 1800", F<Label>(f, "SaveDeviceHWIDLabel").Text);
        // Save File and Read File of the open reader's page take the settings-file page's route;
        // from a tab but Module 1/2 they go back to Device Settings, with no file.
        F<TabControl>(f, "mainTabControl").SelectedTab = F<TabPage>(f, "DeviceSettingsTabPage");
        string smd = Path.GetFullPath("SMD1.smd");
        // Deleting any file left from an earlier run keeps the File.Exists check below from
        // passing on a stale file.
        File.Delete(smd);
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "BarcodeTabPage");
        using (Dialogs(smd)) Press(f, "btnSaveFile");
        Assert.False(File.Exists(smd));
        Assert.True(F<TabPage>(f, "DeviceSettingsTabPage").Visible && !F<TabPage>(f, "SettingsFileTabPage").Visible);
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "ModuleTabPage_1");
        F<TextBox>(f, "SaveUserCommentsTextBox").Text = "front desk";
        List<string> said = new List<string>();
        // said collects the message box texts so the success message can be asserted.
        using (Dialogs(smd, said)) Press(f, "btnSaveFile");
        Assert.Contains("Settings successfully saved.", said);

        // The reader's MSR start sentinel is changed; writing the file puts the saved one back.
        CydaNexClient client = F<CydaNexUI>(f, "CliUi").GetClients().CLIENTS[0];
        ((Mx5SettingMsrSs)Mx5SettingFactory.GetSetting(client.APPSETTINGS, new Mx5SettingKey(0x5221))).SS = ';';
        // The reader's start sentinel now differs from the one in the file; '%' read back
        // afterwards as the last byte of profile 0x5221 shows that the file was written.
        Assert.True(client.SaveAppSettings());
        F<TabControl>(f, "mainTabControl").SelectedTab = F<TabPage>(f, "DeviceSettingsTabPage");
        using (Dialogs(smd)) Press(f, "btnReadFile");
        Assert.Equal("front desk", F<TextBox>(f, "ReadSettingsDescriptionTextBox").Text);
        Assert.True(F<Button>(f, "FlashSettingsFileBtn").Enabled);
        // The write runs with its prompts confirmed and is followed by a rescan before the reader
        // is read again.
        using (Dialogs(null)) Click(f, "FlashSettingsFileBtn_Click");
        Rescan(f);
        // The write is done: a comment can be typed and a file opened again.
        Assert.True(F<TextBox>(f, "SaveUserCommentsTextBox").Enabled && F<Button>(f, "BrowseReadSettingsFileBtn").Enabled);
        CydaNexUI ui = F<CydaNexUI>(f, "CliUi");
        CydaNexDevice dev = ui.GetUnitList()[0].CLIDEVICES[0];
        Assert.Equal((byte)'%', ui.OpenClient(dev).SERVER.DEVICEMANAGER.GetAppProfile(0x5221).GetBytes().Last());
        ui.CloseClient(dev);

        // The file viewer of the settings-file page shows a file without writing it.
        using (Dialogs(smd)) Click(f, "BrowseOpenDummyBtn_Click");
        Assert.Equal("Device Hardware ID: 1800", F<Label>(f, "FileDummyHWIDLabel").Text);
        Assert.Equal("front desk", F<TextBox>(f, "FileDummyDescriptionTextBox").Text);
        // A file holding a type that no settings file holds is refused as a corrupted one.
        string odd = Path.GetFullPath("odd.smd");
        using (Stream s = File.Create(odd))
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(s, new List<object> { new[] { "a", "b", "c", "d" }, new Version(1, 0) });
        // said is cleared so only messages raised by opening the odd file are checked.
        said.Clear();
        using (Dialogs(odd, said)) Click(f, "BrowseOpenDummyBtn_Click");
        Assert.Contains(said, t => t.StartsWith("An error has occurred when reading the settings file."));
        f.Close();
    }

    [Fact]
    public void QuicksetShowsReaderDetails()
    {
        GarneRixForm f = Open("QCK1");
        Click(f, "MainQuicksetButton_Click");
        Assert.Same(F<TabPage>(f, "QuicksetBarcodeTabPage"), F<TabControl>(f, "mainTabControl").SelectedTab);
        Assert.Equal("Model: MX5-MAG-2D-HF-EM-SC", F<Label>(f, "QuicksetDeviceModelLabel").Text);
        Assert.Equal("Device Hardware ID: 1800", F<Label>(f, "QuicksetDeviceHWIDLabel").Text);
        Assert.Equal("Channel Number: 9201", F<Label>(f, "QuicksetDeviceChannelNumLabel").Text);
        Click(f, "QuicksetExitButton_Click");
        // A Barcode edit after the Quickset visit reaches the reader; reopened, the Barcode tab
        // shows it and the Quick Settings button, which opens the Quickset page.
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "BarcodeTabPage");
        // Checking the prefix box must enable Save; the saved value is then read back from the
        // reader when the Barcode tab is reopened.
        F<CheckBox>(f, "BarcodePrefixCheckBox").Checked = true;
        Assert.True(F<Button>(f, "btnSaveDeviceSettings").Enabled);
        Click(f, "btnSaveNewSettings_Click");
        Click(f, "DeviceSettingsCloseButton_Click");
        Scanned(f);
        Click(f, "MainSelectButton_Click");
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "BarcodeTabPage");
        Assert.True(F<CheckBox>(f, "BarcodePrefixCheckBox").Checked);
        // The Quick Settings button is pressed through PerformClick rather than through its
        // handler's name, and must open the Quickset page.
        F<Button>(f, "btnQuickSettings").PerformClick();
        Assert.Same(F<TabPage>(f, "QuicksetBarcodeTabPage"), F<TabControl>(f, "mainTabControl").SelectedTab);
        f.Close();
    }

    [Fact]
    public void DebugTabGetsAndClearsProfiles()
    {
        GarneRixForm f = Open("DBG1");
        Click(f, "MainSelectButton_Click");
        TabPage debug = F<TabPage>(f, "DebugTabPage");
        Assert.Contains(debug, F<TabControl>(f, "DeviceTabControl").TabPages.Cast<TabPage>());
        F<TabControl>(f, "DeviceTabControl").SelectedTab = debug;
        // Get Profiles fills the list with text lines, among them the hardware ID entry and a line
        // for profile 0x5221.
        Click(f, "DebugGetProfilesButton_Click");
        ListBox list = F<ListBox>(f, "DebugListBox");
        Assert.Contains("H/W ID", list.Items.Cast<string>());
        Assert.Contains("5221    25  ", list.Items.Cast<string>());
        Click(f, "DebugSetProfilesButton_Click");
        // After Set Profiles, the reader's app profiles must no longer include 0x5221.
        Assert.Null(F<CydaNexUI>(f, "CliUi").GetClients().CLIENTS[0].SERVER.DEVICEMANAGER.GetAppProfile(0x5221));
        // Clear empties only the list box; the reader is not touched here.
        Click(f, "DebugClearButton_Click");
        Assert.Empty(list.Items);
        f.Close();
    }

    [Fact]
    public void TestTabShowsChannelData()
    {
        GarneRixForm f = Open("TST1");
        // MSR (function 2) sent to HID1 (port 19), the reader's interface 1 on channel 12.
        CydaNexUI ui = F<CydaNexUI>(f, "CliUi");
        CydaNexDevice dev = ui.GetUnitList()[0].CLIDEVICES[0];
        Mx5Manager.Mx5DeviceManagment.Mx5DeviceManager dm = ui.OpenClient(dev).SERVER.DEVICEMANAGER;
        // The two profiles are written through a client opened outside the form and closed again
        // before the form selects the reader.
        dm.SetAppProfile(Profile(0x4300, 2, 0x81, 3, 0x81, 8, 0x81, 19, 0x81));
        dm.SetAppProfile(Profile(0x4400, 2, 19, 0x87, 3, 2, 0x87, 4, 8, 0x87, 5, 2, 0x87, 7, 2, 0x87));
        ui.CloseClient(dev);
        // Sets the channel on the reader's second HID interface in the device file before the Test
        // tab is opened.
        Interface1("channel", "12");
        Click(f, "MainSelectButton_Click");
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "TestTabPage1");
        Pump(500);
        // Selecting the Test tab and pumping 500 ms must switch auto read to ON for channel 2.
        Assert.Equal("ON", F<Label>(f, "test1_c2AutoReadLabel").Text);
        Interface1("data", "25 42 31 32 33 3F");
        ListBox data = F<ListBox>(f, "test1_c2Data");
        // Waits up to 5 s (50 × 100 ms) for the data to appear; the list line must show both the
        // hex bytes and their text.
        for (int i = 0; i < 50 && data.Items.Count == 0; i++) Pump(100);
        Assert.Contains(data.Items.Cast<string>(), l => l.Contains("25 42 31 32 33 3F") && l.Contains("%B123?"));
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "ModuleTabPage_1");
        // Leaving the Test tab for Module 1 must turn auto read OFF within the 2.5 s pumped here.
        Pump(2500);
        Assert.Equal("OFF", F<Label>(f, "test1_c2AutoReadLabel").Text);
        f.Close();
    }

    static DraveDor.Mx5Profile.Mx5BL3Profile Profile(ushort id, params byte[] v)
    {
        // Wraps the bytes in a TLV with tag 0x24 and a one-byte length, so v must hold at most 255
        // bytes.
        return new DraveDor.Mx5Profile.Mx5BL3Profile(new DraveDor.Mx5Profile.Mx5BL3ProfileID(id), new DraveDor.Mx5Profile.Mx5TLV(0x24, (byte)v.Length, v));
    }

    static void Interface1(string attribute, string value)
    {
        // Reloads the device file on each call, so earlier edits are kept; index 1 is the second
        // hid element in document order, which is interface 1 for a single reader.
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        doc.Load("Mx5CppDevices.xml");
        ((System.Xml.XmlElement)doc.GetElementsByTagName("hid")[1]).SetAttribute(attribute, value);
        doc.Save("Mx5CppDevices.xml");
    }

    [Fact]
    public void HelpOpensManual()
    {
        GarneRixForm f = Open("HLP1");
        TabControl main = F<TabControl>(f, "mainTabControl");
        // Help must switch the main tab control to the Manual page.
        Click(f, "MainHelpButton_Click");
        Assert.Same(F<TabPage>(f, "ManualTabPage"), main.SelectedTab);
        // About reads the entry assembly's version, which a test run does not have: checked by hand.
        f.Close();
    }
}
