using System;
using System.IO;
using System.Linq;
using System.Text;
using DraveDor;
using DraveDor.Mx5Protocol;
using Mx5Cpp;
using Xunit;

// DraveDorApi against the stand-in USB layer (stubs/Mx5Cpp): readers listed in Mx5CppDevices.xml.
[Collection("devices")]
public class DraveDorTests
{
    static void Attach(params string[] sns)
    {
        File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices>" + string.Concat(sns.Select(sn =>
            "<device vid=\"0980\" pid=\"9201\" blpid=\"9200\" sn=\"" + sn + "\" hwid=\"MX1800G0000000\" hub=\"HUB1\">"
            + "<hid ifno=\"0\" /><hid ifno=\"1\" /><vrs ifno=\"2\" port=\"COM5\" name=\"Virtual COM Port\" /></device>")) + "</mx5cppdevices>");
    }

    // Opens the reader as Mx5DeviceManager.Open does, runs the job, closes it again.
    static void With(string sn, Action<Mx5Bl3Master> job)
    {
        Attach(sn);
        Mx5UsbPosh posh = DraveDorApi.OpenPosh(DraveDorApi.GetDevices()[0]);
        Mx5Bl3Master master = DraveDorApi.TieBL3Master(posh);
        try
        {
            job(master);
        }
        finally
        {
            DraveDorApi.UntieMaster(master);
            DraveDorApi.ClosePosh(posh);
        }
    }

    [Fact]
    public void ListsAttachedDevices()
    {
        // Three interfaces each, grouped into one device per reader, with the PID read from the interface path.
        Attach("LIST1", "LIST2");
        Assert.Equal(new[] { 0x9201, 0x9201 }, DraveDorApi.GetDevices().Select(d => d.Pid));
        // A K9J unit on its own, with only a virtual COM interface, is listed too.
        File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices><device vid=\"0980\" pid=\"9050\" blpid=\"9050\" sn=\"K9JALONE\" hwid=\"1C241001\">"
            + "<vrs ifno=\"0\" port=\"COM5\" name=\"Virtual COM Port\" /></device></mx5cppdevices>");
        Assert.Equal(new[] { 0x9050 }, DraveDorApi.GetDevices().Select(d => d.Pid));
        Attach();
        Assert.Null(DraveDorApi.GetDevices());
    }

    [Fact]
    public void ReadsHardwareId()
    {
        With("HWID1", m => Assert.Equal("MX1800G0000000", Encoding.ASCII.GetString(DraveDorApi.AdmGetHwId(m))));
    }

    [Fact]
    public void RemovesAllProfiles()
    {
        With("ERASE1", m =>
        {
            Assert.NotEmpty(DraveDorApi.GetAppProfiles(m));
            Assert.True(DraveDorApi.RemoveAllAppProfiles(m) && DraveDorApi.RemoveAllSysProfiles(m));
            Assert.Null(DraveDorApi.GetAppProfiles(m));
            Assert.Null(DraveDorApi.GetSysProfileFile(m));
        });
    }

    [Fact]
    public void ReplyWithWrongChecksumIsRefused()
    {
        byte[] reply = Mx5Bl3Frame.Create(new byte[] { 0x88, 0, 0, 0x41 });
        Assert.Equal(new byte[] { 0x88, 0, 0, 0x41 }, Mx5Bl3Frame.GetPacket(reply));
        reply[reply.Length - 1]++;
        Assert.Null(Mx5Bl3Frame.GetPacket(reply));
    }
}
