/*
 * Drives the main window through reflection. F reads its non-public fields, Call and Click invoke
 * its event handlers directly, and Pump runs the message loop so that handlers and background
 * workers can finish. Each test writes Mx5CppDevices.xml in the working directory to choose which
 * readers are listed. It then opens the form, waits for the device-list worker in Scanned, and
 * calls handlers in the order a user would click them. Answer must be armed before any handler
 * that shows a modal message box, because that box blocks the call until one of its buttons is
 * pressed. Other test classes reuse these helpers through using static.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarneRix;
using Xunit;

// The main window's device selection, settings tabs, reboot and factory reset, and plug/unplug
// handling, through the form's own handlers, on the stand-in reader.
[Collection("devices")]
public class GarneRixJobsTests
{
    /// <summary>
    /// Looks the field up without the Public flag, so only non-public instance or static fields are
    /// found. An unknown name makes GetField return null, and the GetValue call then throws.
    /// </summary>
    internal static T F<T>(Form f, string name)
    {
        return (T)typeof(GarneRixForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(f);
    }

    /// <summary>
    /// Invokes a handler by name, public or not, and returns its result. Any exception the handler
    /// throws arrives wrapped in a TargetInvocationException.
    /// </summary>
    internal static object Call(Form f, string name, params object[] args)
    {
        return typeof(GarneRixForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(f, args);
    }

    /// <summary>
    /// Calls an event handler the way its control would, with the form as sender. It then pumps
    /// messages for 500 ms so that work the handler posts back to the UI thread runs before the
    /// next assertion.
    /// </summary>
    internal static void Click(Form f, string handler)
    {
        Call(f, handler, f, EventArgs.Empty);
        Pump(500);
    }

    internal static void Pump(int ms)
    {
        // Waits by wall-clock time and calls DoEvents every 10 ms, so timers, Invoke callbacks and
        // worker completion events are handled while the test waits.
        for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10)) Application.DoEvents();
    }

    // The shipped 1800-series reader (factory profiles) under serial number sn.
    internal static void Attach(string sn)
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        // The relative path climbs four folders from the working directory to the GarneRix data
        // file. Only the first device element in that file is kept.
        doc.Load("../../../../GarneRix/data/Mx5CppDevices.xml");
        System.Xml.XmlElement dev = (System.Xml.XmlElement)doc.DocumentElement.GetElementsByTagName("device")[0];
        dev.SetAttribute("sn", sn);
        // Overwrites any earlier device list with this single device. The unplug test shows that
        // the form reacts to such rewrites while it is open.
        System.IO.File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices>" + dev.OuterXml + "</mx5cppdevices>");
    }

    // The form with its device list scanned.
    internal static GarneRixForm Open(string sn)
    {
        Attach(sn);
        Thread.Sleep(1000);     // the stand-in reports the change before the form listens
        GarneRixForm f = new GarneRixForm(new DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfig());
        f.Show();
        Scanned(f);
        return f;
    }

    // Presses a button of the message box the next handler shows.
    internal static void Answer(string button)
    {
        // A WinForms timer ticks on the UI thread, and it keeps ticking inside a modal dialog's
        // message loop. That lets it find and press the button while the handler that opened the
        // box is still blocked.
        System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 200 };
        t.Tick += (s, e) =>
        {
            // Searches only controls placed directly on each open form. Each button's text is
            // compared after its & mnemonic markers are removed, so "&Yes" matches "Yes". Until a
            // match is found, the check repeats every 200 ms.
            foreach (Form box in Application.OpenForms)
                foreach (Control c in box.Controls)
                    if (c is Button && c.Text.Replace("&", "") == button)
                    {
                        // Stopping first keeps a later tick from pressing a button on some other
                        // box.
                        t.Stop();
                        ((Button)c).PerformClick();
                        return;
                    }
        };
        t.Start();
    }

    /// <summary>
    /// Appends each page name with a trailing ';', giving for example "A;B;", so a whole tab set
    /// can be compared as one string.
    /// </summary>
    static string Tabs(Form f, string control)
    {
        string tabs = "";
        foreach (TabPage t in F<TabControl>(f, control).TabPages) tabs += t.Name + ";";
        return tabs;
    }

    [Fact]
    public void SelectsAndOpensTheReader()
    {
        GarneRixForm f = Open("GRX1");
        Assert.Equal("Completed", F<Label>(f, "ProgressStatusLabel").Text);
        Assert.Equal("Hardware ID: 1800", F<Label>(f, "SelectedDeviceHWIDLabel").Text);
        Assert.Equal("Model: MX5-MAG-2D-HF-EM-SC", F<Label>(f, "SelectedDeviceModelLabel").Text);
        Assert.True(F<CheckBox>(f, "MainMAGEnabledCheckBox").Checked && F<CheckBox>(f, "MainSmartCardEnabledCheckBox").Checked);

        F<Button>(f, "MainSelectButton").Focus();
        // Selecting opens the device settings view. The expected page list gives the module tabs
        // this reader's profile brings up, in their order.
        Click(f, "MainSelectButton_Click");
        Assert.Equal("DeviceSettingsTabPage", F<TabControl>(f, "mainTabControl").SelectedTab.Name);
        Assert.Equal("ModuleTabPage_1;MsrTabPage;BarcodeTabPage;RfidTabPage;EmTabPage;SmartCardTabPage;TestTabPage1;DebugTabPage;", Tabs(f, "DeviceTabControl"));
        Assert.Equal("Model: MX5-MAG-2D-HF-EM-SC", F<Label>(f, "ModuleInformation1Label_1").Text);
        f.Close();
    }

    [Fact]
    public void KeepsTheLastCustomPaddingOption()
    {
        // RFID-HF and EM output in hex with custom padding, the option at its limit of 20.
        Attach("PAD1");
        // Each Replace changes every matching val attribute in the copied device. The 0x14 in the
        // second value is 20, the index both padding combo boxes must then show.
        System.IO.File.WriteAllText("Mx5CppDevices.xml", System.IO.File.ReadAllText("Mx5CppDevices.xml")
            .Replace("val=\"00 00 00 0D 00\"", "val=\"04 00 00 0D 00\"").Replace("val=\"00 00 00 00\"", "val=\"14 00 14 14\""));
        // Same pause as in Open, done here by hand because the file is edited between Attach and
        // building the form.
        Thread.Sleep(1000);
        GarneRixForm f = new GarneRixForm(new DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfig());
        f.Show();
        Scanned(f);
        Click(f, "MainSelectButton_Click");
        Assert.Equal(20, F<ComboBox>(f, "EmCustomPaddingTruncationComboBox").SelectedIndex);
        Assert.Equal(20, F<ComboBox>(f, "RfidCustomPaddingTruncationComboBox").SelectedIndex);
        f.Close();
    }

    [Fact]
    public void ChangesSavesAndGetsSettingsOnEachTab()
    {
        GarneRixForm f = Open("GRX2");
        Click(f, "MainSelectButton_Click");
        Assert.True(F<CheckBox>(f, "SoundOnCheckBox_1").Checked);
        // Unchecking and then rechecking returns the box to the value read from the device, which
        // the save button treats as no change.
        F<CheckBox>(f, "SoundOnCheckBox_1").Checked = false;
        F<CheckBox>(f, "SoundOnCheckBox_1").Checked = true;
        Assert.False(F<Button>(f, "btnSaveDeviceSettings").Enabled);    // only a real change counts
        F<CheckBox>(f, "SoundOnCheckBox_1").Checked = false;
        F<CheckBox>(f, "MsrTrack1SsCheckBox").Checked = false;
        F<CheckBox>(f, "BarcodeSendCRCheckBox").Checked = false;
        F<CheckBox>(f, "BarcodePrefixCheckBox").Checked = F<CheckBox>(f, "BarcodeSuffixCheckBox").Checked = true;
        // The index doubles as a character code: '[' converts to 91 and ']' to 93, and the later
        // assertion casts both back to characters.
        F<ComboBox>(f, "BarcodePrefixComboBox").SelectedIndex = '[';
        F<ComboBox>(f, "BarcodeSuffixComboBox").SelectedIndex = ']';
        F<TrackBar>(f, "BarcodeFirstReadSequenceTrackBar").Value = 9;
        // Setting Value in code raises ValueChanged but not Scroll, so the Scroll handler is
        // called directly for the form to record the new value.
        Click(f, "BarcodeFirstReadSequenceTrackBar_Scroll");
        F<RadioButton>(f, "RfidHexRadioButton").Checked = true;
        F<CheckBox>(f, "EmSendCRCheckBox").Checked = true;
        Assert.True(F<Button>(f, "btnSaveDeviceSettings").Enabled);

        Click(f, "btnSaveNewSettings_Click");
        Assert.False(F<Button>(f, "btnSaveDeviceSettings").Enabled);
        // Changing a control after the save shows that the following Get reloads the controls from
        // the device rather than keeping the values on screen.
        F<CheckBox>(f, "SoundOnCheckBox_1").Checked = true;
        Click(f, "btnGetCurrentSettings_Click");
        Assert.False(F<CheckBox>(f, "SoundOnCheckBox_1").Checked);
        Assert.False(F<CheckBox>(f, "MsrTrack1SsCheckBox").Checked);
        Assert.False(F<CheckBox>(f, "BarcodeSendCRCheckBox").Checked);
        // Builds "[" + "]" + "9" from the two indexes and the track bar value, so one assertion
        // checks all three.
        Assert.Equal("[]9", (char)F<ComboBox>(f, "BarcodePrefixComboBox").SelectedIndex + "" + (char)F<ComboBox>(f, "BarcodeSuffixComboBox").SelectedIndex + F<TrackBar>(f, "BarcodeFirstReadSequenceTrackBar").Value);
        Assert.True(F<RadioButton>(f, "RfidHexRadioButton").Checked);
        Assert.True(F<CheckBox>(f, "EmSendCRCheckBox").Checked);
        Assert.False(F<Button>(f, "btnSaveDeviceSettings").Enabled);
        f.Close();
    }

    internal static void Scanned(GarneRixForm f)
    {
        // Waits up to 300 × 100 ms, about 30 s, while the device-list worker is busy. It then
        // pumps 300 ms more so the worker's completion handler can fill the list.
        for (int i = 0; i < 300 && F<System.ComponentModel.BackgroundWorker>(f, "DevicesListViewWorker").IsBusy; i++) Pump(100);
        Pump(300);
    }

    [Fact]
    public void RebootsAndResetsToFactoryDefaults()
    {
        GarneRixForm f = Open("GRX3");
        Click(f, "MainSelectButton_Click");
        F<CheckBox>(f, "SoundOnCheckBox_1").Checked = false;
        Click(f, "btnSaveNewSettings_Click");
        // The setting saved before the reboot must still be there afterwards, which the Get then
        // checks.
        Click(f, "btnReboot_Click");
        Click(f, "btnGetCurrentSettings_Click");
        Assert.False(F<CheckBox>(f, "SoundOnCheckBox_1").Checked);

        // Armed before the reset click, because the reset's confirmation box would otherwise block
        // the test.
        Answer("Yes");
        Click(f, "btnResetToDefaults_Click");
        // After the factory reset the form is back on the selector, so the list is scanned again
        // and the reader reselected before its settings are read.
        Assert.Equal("DeviceSelectorTabPage", F<TabControl>(f, "mainTabControl").SelectedTab.Name);
        Scanned(f);
        Click(f, "MainSelectButton_Click");
        // Back to the checked state that the first test reads from the shipped profile.
        Assert.True(F<CheckBox>(f, "SoundOnCheckBox_1").Checked);
        f.Close();
    }

    [Fact]
    public void ClosesOnUnplugShowsRefreshOnPlugAndExits()
    {
        GarneRixForm f = Open("GRX4");
        CydaNex.CydaNexUI ui = F<CydaNex.CydaNexUI>(f, "CliUi");
        Click(f, "MainSelectButton_Click");
        // Closing the settings page releases the device, so the client list must be empty.
        Click(f, "DeviceSettingsCloseButton_Click");
        Assert.Equal("DeviceSelectorTabPage", F<TabControl>(f, "mainTabControl").SelectedTab.Name);
        Assert.Empty(ui.GetClients().CLIENTS);
        Scanned(f);

        Click(f, "MainSelectButton_Click");
        Assert.Single(ui.GetClients().CLIENTS);
        // An empty device list unplugs the open reader. Two seconds of pumping let the form close
        // the settings page and release the client.
        System.IO.File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices />");
        Pump(2000);
        Assert.Equal("DeviceSelectorTabPage", F<TabControl>(f, "mainTabControl").SelectedTab.Name);
        Assert.Empty(F<CydaNex.CydaNexUI>(f, "CliUi").GetClients().CLIENTS);
        Scanned(f);
        Assert.Empty(F<ListView>(f, "DevicesListView").Items);

        // Plugging the reader back in while the selector is shown does not fill the list on its
        // own; the status label asks for a refresh instead.
        Attach("GRX4");
        Pump(2000);
        Assert.Equal("Refresh required", F<Label>(f, "ProgressStatusLabel").Text);

        // PerformClick raises the button's real Click event, unlike the Click helper, so the exit
        // path a user takes is the one being tested.
        F<Button>(f, "MainExitButton").PerformClick();
        Assert.True(f.IsDisposed);
    }
}
