namespace DraveDor.Mx5Profile
{
    /// <summary>
    /// Channel numbers as SrlChannel numbers them (VRS1 0, BT_COM 1, BT_KB 2).
    /// </summary>
    public enum SecurityChannel
    {
        VRS1 = 0,
        BT_COM = 1,
        BT_KB = 2
    }

    /// <summary>
    /// Channel byte of the com-interface settings; 3 and above (SrlChannel "VRS1-BT_COM") send on
    /// both channels.
    /// </summary>
    public enum ChannelTypes
    {
        VRS1 = 0,
        BT_COM = 1,
        BT_KB = 2,
        COMBINED_1_2 = 3
    }

    /// <summary>
    /// Block type byte of Mx5SrlPacket.CreateBlock, in the order of MX5K9BTCMD.SET_*_BLOCK.
    /// </summary>
    public enum BlockTypes
    {
        GEN_BLOCK = 1,
        MSR_BLOCK = 2,
        CAM_BLOCK = 3,
        RFID_BLOCK = 4
    }

    // K9J hardware-ID fields read by Mx5SRLProfile; 0 means the part is absent.
    public enum HWID_PROCESSORS { ARM1176 = 1, ARM922, ZENRATOR08, ZENRATOR15 }      // bits 12-14
    public enum HWID_BATTERY { LIPO2100MAH = 1, LIPO3200MAH }                        // bits 15-17
    public enum HWID_BT_SECURITY { MSR = 1, MSR_EMV }                                // bits 18-20
    public enum HWID_SERIAL_INTERFACE { RS232 = 1 }                                  // bits 21-23
}
