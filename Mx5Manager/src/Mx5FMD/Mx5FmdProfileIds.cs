namespace Mx5Manager.Mx5FMD
{
    /// <summary>
    /// Sys profile ids and TLV tags that PostUpgrade writes from an FMD file.
    /// </summary>
    public enum Mx5BL3ProfilePidSet : ushort { Crc32 = 0x3203, Jump = 0x3300 }
    public enum Mx5TLVProfileCrc32 : byte { Crc32 = 0x24 }
    public enum Mx5TLVProfileJump : byte { Jump = 0x24 }
}
