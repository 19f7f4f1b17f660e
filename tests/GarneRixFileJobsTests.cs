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
using Xunit;
using static GarneRixJobsTests;

// Jobs 6-11 of the main window (firmware, settings file, quickset, debug, test, help/about),
// through the form's own handlers, on the stand-in reader.
[Collection("devices")]
public class GarneRixFileJobsTests
{
    // Answers the modal dialogs a handler opens while it runs: types the file name into a file
    // dialog and presses Yes/OK/Open/Save; the message box texts are collected in said.
    static IDisposable Dialogs(string file, List<string> said = null)
    {
        Timer t = new Timer { Interval = 300 };
        t.Tick += (s, e) =>
        {
            foreach (Form d in Application.OpenForms.Cast<Form>().Where(o => !(o is GarneRixForm)).ToList())
            {
                List<Control> all = All(d).ToList();
                FieldInfo msg = d.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (msg != null && said != null) said.Add((string)msg.GetValue(d));
                ComboBox name = all.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (name != null) name.Text = file;
                Button b = all.OfType<Button>().FirstOrDefault(c => new[] { "Yes", "OK", "Open", "Save" }.Contains(c.Text.Replace("&", "")));
                if (b != null) b.PerformClick();
            }
        };
        t.Start();
        return t;
    }

    static IEnumerable<Control> All(Control c)
    {
        return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    }

    static void WaitScan(GarneRixForm f)
    {
        for (int i = 0; i < 600 && (F<System.ComponentModel.BackgroundWorker>(f, "DevicesListViewWorker").IsBusy || F<ListView>(f, "DevicesListView").Items.Count == 0); i++) Pump(100);
        Pump(500);
    }

    static byte[] Fmd(byte[] fw, byte series)
    {
        byte[] fmd = Mx5ManagerTests.Fmd(fw, 0x08006000, Mx5CRC32.CRC32(fw));
        fmd[62] = series;   // hwid pair 00 18 -> series 18xx
        return fmd;
    }

    [Fact]
    public void FmdHardwareIdChecks()
    {
        Mx5FmdFile fmd = new Mx5FmdFile(Fmd(new byte[16], 0x18));
        Assert.True(fmd.VALID);
        Assert.True(fmd.Support(Encoding.ASCII.GetBytes("AB1800G0000000")));
        Assert.False(fmd.Support(Encoding.ASCII.GetBytes("AB1900G0000000")));
        Assert.True(fmd.IsDeviceSupported(Encoding.ASCII.GetBytes("12345678")));
        Assert.False(fmd.IsDeviceSupported(Encoding.ASCII.GetBytes("13345678")));
        Assert.False(new Mx5FmdFile(Fmd(new byte[16], 0x18).Take(90).ToArray()).VALID);
    }

    [Fact]
    public void Job6_FirmwareUpdateFromFmd()
    {
        GarneRixForm f = Open("FWU1:AB1800G0000000");
        Click(f, "MainSelectButton_Click");
        F<TabControl>(f, "DeviceTabControl").SelectedTab = F<TabPage>(f, "ModuleTabPage_1");
        using (Dialogs(null)) Click(f, "btnFirmwareUpgrade_Click");
        WaitScan(f);
        Click(f, "MainSelectButton_Click");
        Assert.Same(F<TabPage>(f, "FwupTabPage_1"), F<TabControl>(f, "DeviceTabControl").SelectedTab);

        byte[] fw = Enumerable.Range(0, 5000).Select(i => (byte)(i * 3)).ToArray();
        File.WriteAllBytes("MX5-1900-V2.fmd", Fmd(fw, 0x19));
        File.WriteAllBytes("MX5-1800-V2.fmd", Fmd(fw, 0x18));
        using (Dialogs(Path.GetFullPath("MX5-1900-V2.fmd"))) Click(f, "FwupBrowseButton_1_Click");
        Assert.Contains("1900", F<Label>(f, "FwupFmdFileInfo1Label_1").Text);
        Assert.False(F<Button>(f, "FwupUpdateFirmwareButton_1").Enabled);
        using (Dialogs(Path.GetFullPath("MX5-1800-V2.fmd"))) Click(f, "FwupBrowseButton_1_Click");
        Assert.True(F<Button>(f, "FwupUpdateFirmwareButton_1").Enabled);
        Assert.Equal("Test", F<RichTextBox>(f, "FwupFirmwareDescriptionRichTextBox_1").Text.Trim());

        Click(f, "FwupUpdateFirmwareButton_1_Click");
        WaitScan(f);
        CydaNexUI ui = F<CydaNexUI>(f, "CliUi");
        CydaNexDevice dev = ui.GetUnitList()[0].CLIDEVICES[0];
        CydaNexClient client = ui.OpenClient(dev);
        Assert.False(client.ISBOOTLOAD);
        Assert.Equal(new Mx5FmdFile(Fmd(fw, 0x18)).GetCrc32().GetBytes(), client.SERVER.DEVICEMANAGER.GetSysProfile(0x3203).GetBytes());
        ui.CloseClient(dev);
        f.Close();
    }
}
