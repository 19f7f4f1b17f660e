using System.Collections.Generic;
using System.Linq;
using CydaNex;
using CydaNex.CydaNexService;
using DraveDor;
using Mx5Manager.Mx5FMD;
using Mx5Manager.Mx5Settings;
using Xunit;

// 002 sessions through CydaNexUI, as GarneRix uses them, on the stand-in reader.
[Collection("devices")]
public class CydaNexTests
{
    static CydaNexDevice Only(CydaNexUI ui)
    {
        return Assert.Single(Assert.Single(ui.GetUnitList()).CLIDEVICES);
    }

    [Fact]
    public void OpensReaderReadsAndSavesSettings()
    {
        Mx5ManagerTests.Attach("CNX1:MX1800G0000000");
        CydaNexUI ui = new CydaNexUI();
        CydaNexDevice dev = Only(ui);
        Assert.Equal("CNX1", dev.SN);
        Assert.False(dev.ISBOOTLOAD);

        CydaNexClient client = ui.OpenClient(dev);
        Assert.Null(ui.OpenClient(dev));
        Assert.False(dev.ISBOOTLOAD);
        Assert.True(client.SERVER.DEVICEMANAGER.SetAppProfile(new DraveDor.Mx5Profile.Mx5BL3Profile(
            new DraveDor.Mx5Profile.Mx5BL3ProfileID(0x5221), new DraveDor.Mx5Profile.Mx5TLV(0x24, 1, new byte[] { (byte)'%' }))));
        client.SERVER.DEVICEMANAGER.Reload();

        Mx5SettingMsrSs ss = (Mx5SettingMsrSs)Mx5SettingFactory.GetSetting(client.RetrieveAppSettings(), new Mx5SettingKey(0x5221));
        ss.SS = ';';
        Assert.True(client.SaveAppSettings());
        ui.CloseClient(dev);
        Assert.Empty(ui.GetClients().CLIENTS);

        client = ui.OpenClient(dev);
        Assert.Equal(';', ((Mx5SettingMsrSs)Mx5SettingFactory.GetSetting(client.RetrieveAppSettings(), new Mx5SettingKey(0x5221))).SS);
        ui.CloseClient(dev);
    }

    [Fact]
    public void UpgradesFirmwareInSteps()
    {
        Mx5ManagerTests.Attach("CNX2:MX1800G0000000");
        CydaNexUI ui = new CydaNexUI();
        CydaNexDevice dev = Only(ui);
        ui.OpenClient(dev).SERVER.Jmp2Bl3();
        ui.CloseClient(dev);
        dev = Only(ui);
        CydaNexClient client = ui.OpenClient(dev);
        Assert.True(client.ISBOOTLOAD);

        byte[] fw = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
        Mx5FmdFile fmd = new Mx5FmdFile(Mx5ManagerTests.Fmd(fw, 0x08006000, Mx5CRC32.CRC32(fw)));
        Assert.True(client.PreUpgrade(fmd));
        Assert.True(client.Upgrade_Downloading(fmd, 0, 2048) && client.Upgrade_Downloading(fmd, 2048, fw.Length - 2048));
        Assert.True(client.Upgrade_Verifying1(fmd));
        Assert.True(client.Upgrade_Verifying2(fmd, 1000));
        Assert.True(client.Upgrade_Verifying3(fmd));
        Assert.True(client.PostUpgrade(fmd));
        Assert.Equal(fmd.GetCrc32().GetBytes(), client.SERVER.DEVICEMANAGER.GetSysProfile(0x3203).GetBytes());
        client.RebootApp();
        ui.CloseClient(dev);
    }
}
