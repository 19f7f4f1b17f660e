using Mx5Manager.Mx5Settings;

namespace GarneRix
{
    /// <summary>
    /// The virtual COM port interfaces, as Mx5If numbers them.
    /// </summary>
    public enum Mx5PortType : byte { K9JHID = Mx5If.VRS1, K9JBLK = Mx5If.VRS2, MSDRV = Mx5If.VRS3 }

    /// <summary>
    /// How TestSettingUI reads a channel: not at all, as a VRS port or as a HID port.
    /// </summary>
    public enum Mx5PortTypes { MX5S_PORT_GENERIC, MX5S_PORT_VRS, MX5S_PORT_HID, MX5S_PORT_TEST }
}
