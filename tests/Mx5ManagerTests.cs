/*
 * Tests the settings model without the form. P builds the bytes of one tagged profile entry,
 * File2Settings turns concatenated entries into setting objects, and the tests check
 * CompareSettings, Refresh and Update on those objects. Fmd assembles a firmware file byte by byte
 * for Mx5FmdFile. Attach writes the device list that Mx5Units reads when it groups readers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraveDor.Mx5Profile;
using Mx5Manager.Mx5FMD;
using Mx5Manager.Mx5Settings;
using Mx5Manager.Mx5UnitManagement;
using Xunit;

// 003 device managers and settings against the stand-in reader (stubs/Mx5Cpp).
[Collection("devices")]
public class Mx5ManagerTests
{
    // Readers as "sn:hwid"; all share one hub.
    internal static void Attach(params string[] readers)
    {
        // Splits each reader string at ':' into a serial number and a hardware ID. Every device
        // gets the same VID, PID and hub.
        File.WriteAllText("Mx5CppDevices.xml", "<mx5cppdevices>" + string.Concat(readers.Select(r =>
            "<device vid=\"0980\" pid=\"9201\" blpid=\"9200\" sn=\"" + r.Split(':')[0] + "\" hwid=\"" + r.Split(':')[1]
            + "\" hub=\"HUB1\"><hid ifno=\"0\" /></device>")) + "</mx5cppdevices>");
    }

    internal static byte[] P(ushort id, params byte[] v)
    {
        // Wraps the values in one TLV whose length byte is the value count. The (byte) cast keeps
        // only the low 8 bits of that count.
        return new Mx5BL3Profile(new Mx5BL3ProfileID(id), new Mx5TLV(0x24, (byte)v.Length, v)).GetBytes();
    }

    // uid, crc32 (address, size, crc), jump, cert, hwid, iv, fw, desc.
    internal static byte[] Fmd(byte[] fw, uint crcAddr, uint crc)
    {
        byte[] hwid = { 0x00, 0x18, 0x1C, 0xFF }, desc = System.Text.Encoding.ASCII.GetBytes("{\\rtf1\\ansi Test}");
        // Joins the fields in the commented order with no padding, and BitConverter writes each
        // integer in the machine's byte order. crcAddr fills both the CRC address and the jump
        // field, and fw.Length serves as the CRC size. The hardware ID, firmware and description
        // are each preceded by their length as a 4-byte integer, and zeroed arrays fill the
        // remaining fixed fields.
        return new[] { BitConverter.GetBytes(0x01020304u), BitConverter.GetBytes(crcAddr), BitConverter.GetBytes((uint)fw.Length),
            BitConverter.GetBytes(crc), BitConverter.GetBytes(crcAddr), new byte[4], new byte[33],
            BitConverter.GetBytes(hwid.Length), hwid, new byte[8], BitConverter.GetBytes(fw.Length), fw,
            BitConverter.GetBytes(desc.Length), desc }.SelectMany(b => b).ToArray();
    }

    [Fact]
    public void ComparesSettings()
    {
        List<Mx5Setting> old = Mx5SettingFactory.File2Settings(P(0x5102, 0).Concat(P(0x5221, (byte)'%')).ToArray());
        List<Mx5Setting> cur = Mx5SettingFactory.File2Settings(P(0x5102, 2).Concat(P(0x5223, 1)).ToArray());
        List<Mx5Setting> removed, changed, added;
        // Entries are matched by profile ID. 0x5102 is in both lists with a new value, so it lands
        // in changed; 0x5221 is only in old, so it is removed; 0x5223 is only in cur, so it is
        // added.
        Mx5SettingFactory.CompareSettings(old, cur, out removed, out changed, out added);
        Assert.IsType<Mx5SettingMsrSs>(Assert.Single(removed));
        Assert.Equal(2, ((Mx5SettingCharCase)Assert.Single(changed)).CASE);
        Assert.IsType<Mx5SettingMsrCr>(Assert.Single(added));
        // A delay-only change of an enabled RFID card counts too.
        Mx5SettingFactory.CompareSettings(Mx5SettingFactory.File2Settings(P(0x5303, 1, 1, 0, 0)),
            Mx5SettingFactory.File2Settings(P(0x5303, 1, 5, 0, 0)), out removed, out changed, out added);
        // The two RFID entries differ only in their second value byte, 1 against 5, yet the
        // setting is reported as changed.
        Assert.IsType<Mx5SettingRfidRead>(Assert.Single(changed));
        // The barcode format and flasher counters keep the read or taken values through Refresh.
        Mx5SettingBarcodeFormat format = (Mx5SettingBarcodeFormat)Mx5SettingFactory.File2Settings(P(0x5420, 3))[0];
        // Refresh rebuilds BYTES from the object's fields, and the format byte 3 read from the
        // entry must come through unchanged.
        format.Refresh();
        Assert.Equal(3, format.BYTES[0]);
        Mx5SettingFlasherCounters counters = (Mx5SettingFlasherCounters)Mx5SettingFactory.File2Settings(P(0x4F00, new byte[12]))[0];
        // Update takes the counters from another read. After Refresh, the first five bytes hold
        // that read's 5 and 1 instead of the original zeros.
        counters.Update(Mx5SettingFactory.File2Settings(P(0x4F00, 5, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0))[0]);
        counters.Refresh();
        Assert.Equal(new byte[] { 5, 0, 0, 0, 1 }, counters.BYTES.Take(5));
    }

    // A barcode config holding only its header lists no registers; the read sequence takes its
    // config's chain id, and ENABLE reads back as set.
    [Fact]
    public void BarcodeReadSequenceKeepsChainAndEnable()
    {
        // 0x5400 is passed both as the chain ID argument and as the ID of the only entry, which
        // holds three bytes.
        Mx5SettingBarcodeReadSequence seq = new Mx5SettingBarcodeReadSequence(0x5400, Mx5SettingFactory.File2Settings(P(0x5400, 0x00, 0x54, 5)));
        Assert.Null(seq.REGVALS);
        Assert.Equal(0x5400, seq.CHAIN_ID);
        seq.ENABLE = false;
        Assert.False(seq.ENABLE);
        seq.ENABLE = true;
        Assert.True(seq.ENABLE);
    }

    [Fact]
    public void MsrTrackEditsReachTheSettingBytes()
    {
        Mx5SettingMsrRead read = (Mx5SettingMsrRead)Mx5SettingFactory.File2Settings(P(0x5200, 0, 0, 0, 0, 1, 3, 0x25, 0x3F, 2, 0, 0, 0))[0];
        Mx5MsrTrack t2 = read.GetTrack(1);
        Assert.True(t2.SS_ENABLE && t2.ES_ENABLE && !t2.CR_ENABLE);
        Assert.Equal('%', t2.SS);
        t2.ES_ENABLE = false;
        t2.CR_ENABLE = true;
        t2.SS = ';';
        // Refresh writes the track edits into BYTES. Of bytes 4 to 7, the 3 becomes 5 as ES is
        // cleared and CR is set, and 0x25, ASCII '%', becomes ';'.
        read.Refresh();
        Assert.Equal(new byte[] { 1, 5, (byte)';', 0x3F }, read.BYTES.Skip(4).Take(4));
    }

    [Fact]
    public void ParsesFmdAndRefusesTruncatedFile()
    {
        byte[] file = Fmd(new byte[] { 1, 2, 3, 4 }, 0x08006000, 0x11223344);
        // With a 4-byte firmware image, DATA must be exactly those four bytes, and the CRC passed
        // to Fmd must be read back through GetCrc32.
        Mx5FmdFile fmd = new Mx5FmdFile(file);
        Assert.True(fmd.VALID);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, fmd.DATA);
        Assert.True(fmd.Support(System.Text.Encoding.ASCII.GetBytes("MX1800G0000000")));
        Assert.False(fmd.Support(System.Text.Encoding.ASCII.GetBytes("MX1900G0000000")));
        Assert.Equal(0x11223344u, new Mx5SettingCrc32Validation(fmd.GetCrc32()).CRC32);
        // Dropping the last byte leaves the description one byte short of its stated length, so
        // the file is refused.
        Assert.False(new Mx5FmdFile(file.Take(file.Length - 1).ToArray()).VALID);
    }

    [Fact]
    public void UnitsGroupReadersSharingAGroupId()
    {
        // UNIT1 and UNIT2 report the same hardware ID and UNIT3 a different one. The units must
        // come back in that order, holding two devices and one.
        Attach("UNIT1:MX1800G0010000", "UNIT2:MX1800G0010000", "UNIT3:MX1800G0020000");
        List<Mx5Unit> units = new Mx5Units().UNITS;
        Assert.Equal(new[] { 2, 1 }, units.Select(u => u.DEVICES.Count));
        Assert.Equal(new[] { "UNIT1", "UNIT2" }, units[0].DEVICES.Select(d => d.SN));
    }
}
