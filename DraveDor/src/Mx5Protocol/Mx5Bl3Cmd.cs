namespace DraveDor.Mx5Protocol
{
    /// <summary>
    /// BL3 opcodes as Mx5Bl3Master sends and checks them; values are those of MX5BL3CMD and
    /// MX5BL3RESP (a reply is the opcode with bit 7 set).
    /// </summary>
    public enum CMD : byte
    {
        Echo = 0x00,
        ReadMem = 0x01,
        WriteMem = 0x02,
        ReadProfile = 0x03,
        WriteProfile = 0x04,
        Erase = 0x05,
        User = 0x07,
        Admin = 0x08,
        FMD = 0x0B,
        StartSS = 0x0C,
        SS = 0x0D,
        EndSS = 0x0E,
        GetCert = 0x0F,

        Echo_Ans = 0x80,
        ReadProfile_Ans = 0x83,
        WriteProfile_Ans = 0x84,
        FMD_Ans = 0x8B,
        StartSS_Ans = 0x8C,
        SS_Ans = 0x8D,
        EndSS_Ans = 0x8E,
        GetCert_Ans = 0x8F,
    }
}
