using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarneRix;
using Xunit;

// Jobs 1-5 and 12 of the main window, through the form's own handlers, on the stand-in reader.
[Collection("devices")]
public class GarneRixJobsTests
{
    internal static T F<T>(Form f, string name)
    {
        return (T)typeof(GarneRixForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(f);
    }

    internal static object Call(Form f, string name, params object[] args)
    {
        return typeof(GarneRixForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(f, args);
    }

    internal static void Click(Form f, string handler)
    {
        Call(f, handler, f, EventArgs.Empty);
        Pump(500);
    }

    internal static void Pump(int ms)
    {
        for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10)) Application.DoEvents();
    }

    // The shipped 1800-series reader (factory profiles) under serial number sn.
    internal static void Attach(string sn)
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        doc.Load("../../../../004_GarneRix/data/Mx5CppDevices.xml");
        System.Xml.XmlElement dev = (System.Xml.XmlElement)doc.DocumentElement.GetElementsByTagName("device")[0];
        dev.SetAttribute("sn", sn);
        System.IO.File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices>" + dev.OuterXml + "</mx5cppdevices>");
    }

    // The form with its device list scanned.
    internal static GarneRixForm Open(string sn)
    {
        Attach(sn);
        Application.ThreadException += (s, e) => Console.WriteLine("UI exception: " + e.Exception);
        GarneRixForm f = new GarneRixForm(new DraveDor.Mx5Xml.Mx5XmlConfigurations.Mx5XmlConfig());
        f.Show();
        for (int i = 0; i < 300 && F<System.ComponentModel.BackgroundWorker>(f, "DevicesListViewWorker").IsBusy; i++) Pump(100);
        Pump(300);
        return f;
    }

    [Fact]
    public void Probe()
    {
        GarneRixForm f = Open("GRX1");
        Console.WriteLine("status=" + F<Label>(f, "ProgressStatusLabel").Text + " items=" + F<ListView>(f, "DevicesListView").Items.Count);
        Console.WriteLine(F<Label>(f, "SelectedDeviceHWIDLabel").Text + " | " + F<Label>(f, "SelectedDeviceModelLabel").Text);
        Console.WriteLine("clients=" + F<CydaNex.CydaNexUI>(f, "CliUi").GetClients().CLIENTS.Count);
        foreach (var c in F<CydaNex.CydaNexUI>(f, "CliUi").GetClients().CLIENTS) Console.WriteLine("client SN=" + c.SN + " dev SN=" + c.DEVICE.SN + " " + Environment.StackTrace.Length);
        F<Button>(f, "MainSelectButton").Focus();
        Click(f, "MainSelectButton_Click");
        foreach (TabPage t in F<TabControl>(f, "mainTabControl").TabPages) Console.Write(t.Text + ";");
        Console.WriteLine();
        foreach (TabPage t in F<TabControl>(f, "DeviceTabControl").TabPages) Console.Write(t.Text + ";");
        Console.WriteLine();
        f.Close();
    }
}
