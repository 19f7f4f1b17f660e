using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DraveDor.Mx5Xml.Mx5XmlConfigurations;
using GarneRix;
using Xunit;

[Collection("devices")]
public class GarneRixTests
{
    static T Field<T>(GarneRixForm form, string name)
    {
        return (T)typeof(GarneRixForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    [Fact]
    public void DeviceListWorkerListsTheAttachedReader()
    {
        // The form starts the scan itself; its events arrive through the message loop.
        using (GarneRixForm form = new GarneRixForm(new Mx5XmlConfig()))
        {
            ListView list = Field<ListView>(form, "DevicesListView");
            BackgroundWorker worker = Field<BackgroundWorker>(form, "DevicesListViewWorker");
            DateTime end = DateTime.Now.AddSeconds(60);
            while ((worker.IsBusy || list.Items.Count == 0) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.Single(list.Items);
            Assert.Equal("MX5-MAG-2D-HF-EM-SC", list.Items[0].Text);
            Assert.Equal("Completed", Field<Label>(form, "ProgressStatusLabel").Text);
        }
    }
}
