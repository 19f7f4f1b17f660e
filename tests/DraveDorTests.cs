using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DraveDor;
using DraveDor.Mx5Profile;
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
        try { job(master); }
        finally { DraveDorApi.UntieMaster(master); DraveDorApi.ClosePosh(posh); }
    }

    [Fact]
    public void ListsAttachedDevices()
    {
        Attach("LIST1", "LIST2");
        List<Mx5UsbDevice> devices = DraveDorApi.GetDevices();
        Assert.Equal(new[] { 0x9201, 0x9201 }, devices.Select(d => d.Pid));
        Assert.Equal(devices.Select(d => d.RegId), DraveDorApi.GetHubs()[0].RegIds);
        Assert.Equal("Virtual COM Port (COM5)", devices[0].GetComPortName(0));
        Attach();
        Assert.Null(DraveDorApi.GetDevices());
    }

    [Fact]
    public void ReadsHardwareId()
    {
        With("HWID1", m => Assert.Equal("MX1800G0000000", Encoding.ASCII.GetString(DraveDorApi.AdmGetHwId(m))));
    }

    [Fact]
    public void WritesAppProfileAndReadsItBack()
    {
        Mx5BL3Profile profile = new Mx5BL3Profile(new Mx5BL3ProfileID(0x4200), new Mx5TLV(0x24, 2, new byte[] { 1, 2 }));
        With("PROF1", m => Assert.True(DraveDorApi.SetAppProfile(m, profile)));
        With("PROF1", m => Assert.Equal(profile.GetBytes(), DraveDorApi.GetAppProfile(m, 0x4200).GetBytes()));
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
    public void BurnsFirmwareAndChecksFlashCrc()
    {
        byte[] image = new byte[2500];
        new Random(1).NextBytes(image);
        With("FW1", m =>
        {
            DraveDorApi.Jmp2Bl3(m);
            Assert.True(DraveDorApi.IsBootload("0980" + DraveDorApi.GetDevices()[0].Pid.ToString("X4")));
            Assert.True(DraveDorApi.BurnFlash(m, 0x08006000, image));
            uint crc;
            Assert.True(DraveDorApi.GetFlashCrc32(m, 0x08006000, image.Length, out crc));
            Assert.Equal(Mx5CRC32.CRC32(image), crc);
            DraveDorApi.Jmp2App(m);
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
