/*
 * Command and response codes exchanged with the bootloader. A success response sets bit 0x80 on
 * its command code, and most errors set 0xC0. For example, PROFILE_READ 0x03 answers 0x83, or
 * fails with 0xC3.
 */
using DraveDor.Mx5Device;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5Protocol
{
    /// <summary>
    /// Packet Defines for BootLoader 3
    /// </summary>
    public enum MX5BL3CMD:int
    {
        ECHO		            = 0x00,
        MEMORY_READ				= 0x01,
        MEMORY_WRITE				= 0x02,
        PROFILE_READ				= 0x03,
        PROFILE_WRITE				= 0x04,
        PROFILE_REMOVE				= 0x05,
        /// <summary>
        /// Codes 0x06, 0x09 and 0x0A are not assigned in this set.
        /// </summary>
        USER						= 0x07,
        ADMIN						= 0x08,
        FMD							= 0x0B,
        SS_BEGIN					= 0x0C,
        SS							= 0x0D,
        SS_END						= 0x0E,
        GET_CERT                    = 0x0F,
    }

    public enum MX5BL3RESP : int
    {
        ECHO		            = 0x80,
        MEMORY_READ				= 0x81,
        MEMORY_WRITE				= 0x82,
        PROFILE_READ				= 0x83,
        PROFILE_WRITE				= 0x84,
        PROFILE_REMOVE				= 0x85,
        USER						= 0x87,
        ADMIN						= 0x88,
        FMD							= 0x8B,
        SS_BEGIN					= 0x8C,
        SS							= 0x8D,
        SS_END						= 0x8E,
        GET_CERT                    = 0x8F,

        ERROR_MEMORY_READ           = 0xC1,
        ERROR_MEMORY_WRITE          = 0xC2,
        ERROR_PROFILE_READ          = 0xC3,
        ERROR_PROFILE_WRITE         = 0xC4,
        ERROR_PROFILE_REMOVE        = 0xC5,
        ERROR_USER                  = 0xC7,
        ERROR_ADMIN                 = 0xC8,
        ERROR_FMD                   = 0xCA,
        /// <summary>
        /// ERROR_KEY has no counterpart in MX5BL3CMD.
        /// </summary>
        ERROR_KEY                   = 0xCB,
        ERROR_SS_BEGIN              = 0xCC,
        ERROR_SS                    = 0xCD,
        ERROR_SS_END                = 0xCE,
        ERROR_GET_CERT              = 0xCF,

        /// <summary>
        /// Not tied to any single command code.
        /// </summary>
        ERROR_CMD_NOT_SUPPORT       = 0xD0,
    }

}//namespace DraveDor.Mx5Protocol
