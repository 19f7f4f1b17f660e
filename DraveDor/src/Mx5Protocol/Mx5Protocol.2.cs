/*
 * Defines byte codes for three device command sets and their replies. Within a set, a reply is
 * mostly the command code with bit 0x80 set, so SET_HWID 0x11 is answered by 0x91. The K9BTCMD
 * ping pair, the block replies numbered from 0x00 and several bootloader error codes do not follow
 * that rule. The same action gets different codes in different sets, so a byte only means
 * something once the set in use is known.
 */
namespace DraveDor.Mx5Protocol
{
    /// <summary>
    /// TRIGGER_BL and START_BOOTLOAD share 0x03, and their replies share 0x83. A switch cannot list
    /// both names, and converting 0x03 to this enum may give either name.
    /// </summary>
    public enum K9BTCMD
    {
        PING = 0x3F,
        START_MAIN = 0x01,
        STOP_MAIN = 0x02,
        START_BOOTLOAD = 0x03,
        STOP_BOOTLOAD = 0x04,

        TRIGGER_BL = 0x03, //same as start_bootload

        ENTER_TEST_MODE = 0x07,
        EXIT_TEST_MODE = 0x08,
        RUN_DIAGNOSTICS = 0x09,

        SET_HWID = 0x11,
        SET_GEN_BLOCK = 0x12,
        SET_MSR_BLOCK = 0x13,
        SET_CAM_BLOCK = 0x14,
        SET_RFID_BLOCK = 0x15,
        RESET_FACT_DEF = 0x16,
        CLEAR_BLOCKS = 0x17,

        UTILITY_LED_SOLID = 0x18,
        UTILITY_LED_BLINK = 0x19,
        EXIT_UTILITY_MODE = 0x1A,

        SHUTDOWN = 0x21,
        REBOOT = 0x22,
        WIFI_ON = 0x23,
        WIFI_OFF = 0x24,

        INIT_UPGRADE = 0x25,
        DECRYPT_MAIN = 0x26,
        DECRYPT_BOOTLOAD = 0x27,

        ADD_NETWORK = 0x28,
        DELETE_NETWORKS = 0x29,

        ENTER_PAIRING_MODE = 0x2A,
        CHANGE_BT_NAME = 0x2B,

        // GET commands
        GET_GEN_BLOCK = 0x31,
        GET_MSR_BLOCK = 0x32,
        GET_CAM_BLOCK = 0x33,
        GET_RFID_BLOCK = 0x34,
        GET_HARDWARE_ERRORS = 0x35,
        GET_BLUETOOTH_INFO = 0x36,
        GET_BATTERY_LEVEL = 0x3A,
        GET_WIFI_INFO = 0x3B,
        GET_BL_VERS = 0x3C,
        GET_HWID = 0x3D,
        GET_MAIN_VERS = 0x3E,
    }

    public enum K9BTRESP
    {
        /// <summary>
        /// The ping reply 0x21 is not 0x3F with 0x80 set, so it cannot be derived from the command
        /// code.
        /// </summary>
        PING = 0x21,
        /// <summary>
        /// The block replies run 0x00 to 0x03 in the order general, MSR, camera, RFID, below the
        /// 0x80-and-up acknowledgement codes that follow them.
        /// </summary>
        GEN_BLOCK = 0x00,
        MSR_BLOCK = 0x01,
        CAM_BLOCK = 0x02,
        RFID_BLOCK = 0x03,

        START_MAIN = 0x81,
        STOP_MAIN = 0x82,
        START_BOOTLOAD = 0x83,
        STOP_BOOTLOAD = 0x84,

        TRIGGER_BL = 0x83,

        ENTER_TEST_MODE = 0x87,
        EXIT_TEST_MODE = 0x88,
        RUN_DIAGNOSTICS = 0x89,

        SET_HWID = 0x91,
        SET_GEN_BLOCK = 0x92,
        SET_MSR_BLOCK = 0x93,
        SET_CAM_BLOCK = 0x94,
        SET_RFID_BLOCK = 0x95,
        RESET_FACT_DEF = 0x96,
        CLEAR_BLOCKS = 0x97,

        UTILITY_LED_SOLID = 0x98,
        UTILITY_LED_BLINK = 0x99,
        EXIT_UTILITY_MODE = 0x9A,

        SHUTDOWN = 0xA1,
        REBOOT = 0xA2,
        WIFI_ON = 0xA3,
        WIFI_OFF = 0xA4,
        INIT_UPGRADE = 0xA5,
        DECRYPT_MAIN = 0xA6,
        DECRYPT_BOOTLOAD = 0xA7,

        ADD_NETWORK = 0xA8,
        DELETE_NETWORKS = 0xA9,

        ENTER_PAIRING_MODE = 0xAA,
        CHANGE_BT_NAME = 0xAB,

        // GET commands
        GET_GEN_BLOCK = 0xB1,
        GET_MSR_BLOCK = 0xB2,
        GET_CAM_BLOCK = 0xB3,
        GET_RFID_BLOCK = 0xB4,
        GET_HARDWARE_ERRORS = 0xB5,
        GET_BLUETOOTH_INFO = 0xB6,
        GET_BATTERY_LEVEL = 0xBA,
        GET_WIFI_INFO = 0xBB,
        GET_BL_VERS = 0xBC,
        GET_HWID = 0xBD,
        GET_MAIN_VERS = 0xBE,
    }

    // V6 Commands
    public enum MX5BL3CMD {
        ECHO = 0x00, // Echo back to receiver
        MEMORY_READ = 0x01, // Initiate a read of device memory
        MEMORY_WRITE = 0x02, // Initiate a write to device memory
        PROFILE_READ = 0x03, // Initiate a read of device profile info
        PROFILE_WRITE = 0x04, // Initiate a write to device profile info
        PROFILE_REMOVE = 0x05,
        USER = 0x07,
        ADMIN = 0x08,
        FMD = 0x0B,
        SS_BEGIN = 0x0C,
        SS = 0x0D,
        SS_END = 0x0E,
        GET_CERT = 0x0F,
    };

    public enum MX5BL3RESP
    {
        ECHO = 0x80, // Echo back to receiver
        MEMORY_READ = 0x81, // Initiate a read of device memory
        MEMORY_WRITE = 0x82, // Initiate a write to device memory
        PROFILE_READ = 0x83, // Initiate a read of device profile info
        PROFILE_WRITE = 0x84, // Initiate a write to device profile info
        PROFILE_REMOVE = 0x85,
        USER = 0x87,
        ADMIN = 0x88,
        FMD = 0x8B,
        SS_BEGIN = 0x8C,
        SS = 0x8D,
        SS_END = 0x8E,
        GET_CERT = 0x8F,

        /// <summary>
        /// Most error codes are the command code plus 0xC0 (MEMORY_READ 0x01 becomes 0xC1).
        /// ERROR_FMD is 0xCA while FMD is 0x0B, ERROR_KEY holds 0xCB, and ERROR_CMD_NOT_SUPPORT at
        /// 0xD0 has no command, so these are matched by their own values.
        /// </summary>
        ERROR_MEMORY_READ = 0xC1,
        ERROR_MEMORY_WRITE = 0xC2,
        ERROR_PROFILE_READ = 0xC3,
        ERROR_PROFILE_WRITE = 0xC4,
        ERROR_PROFILE_REMOVE = 0xC5,
        ERROR_USER = 0xC7,
        ERROR_ADMIN = 0xC8,
        ERROR_FMD = 0xCA, // incorrect FMD sent with command
        ERROR_KEY = 0xCB, // did not have correct key to perform function
        ERROR_SS_BEGIN = 0xCC, // error starting TRIAL SS
        ERROR_SS = 0xCD, // error playing back
        ERROR_SS_END = 0xCE,
        ERROR_GET_CERT = 0xCF,
        ERROR_CMD_NOT_SUPPORT = 0xD0,
    }

    // Command codes for MX3K9, subset of the overall command set
    public enum MX5K9BTCMD
    {
        /// <summary>
        /// Unlike the K9BTCMD ping, this ping follows the 0x80 rule, being answered by 0xD0.
        /// </summary>
        PING = 0x50,

        SET_GEN_BLOCK = 0x01,
        SET_MSR_BLOCK = 0x02,
        SET_CAMERA_BLOCK = 0x03,
        SET_RFID_BLOCK = 0x04,
        GET_CURR_SETTINGS = 0x10,
        RESET_FACT_DEF = 0x11,
        REBOOT = 0x12,
        RESTART_BT = 0x13,
        GET_BT_INFO = 0x14,
        DEL_BT_INFO = 0x15,
        REPAIR_BT = 0x16,
        GET_HWID = 0x17,
        TRIGGER_BL = 0x18,
        REACTIVATE = 0x20,

        TRANSFER_EXEC = 0x21,
        GET_BL_VERS = 0x23,

        /// <summary>
        /// GET_BL_VERS and SEND_REACT_FLAG both equal 0x23. A switch cannot list both, and
        /// converting 0x23 to this enum may give either name.
        /// </summary>
        SEND_REACT_FLAG = 0x23,
    }

    /// <summary>
    /// Acknowledgements are the command plus 0x80 (REPAIR_BT 0x16 becomes 0x96). GEN_BLOCK through
    /// RFID_BLOCK reuse 0x00 to 0x03, the same values as the K9BTRESP block replies.
    /// </summary>
    public enum MX5K9BTRESP {
        PING = 0xD0,

        GEN_BLOCK = 0x00,
        MSR_BLOCK = 0x01,
        CAM_BLOCK = 0x02,
        RFID_BLOCK = 0x03,

        SET_GEN_BLOCK = 0x81,
        SET_MSR_BLOCK = 0x82,
        SET_CAMERA_BLOCK = 0x83,
        SET_RFID_BLOCK = 0x84,
        GET_CURR_SETTINGS = 0x90,
        RESET_FACT_DEF = 0x91,
        REBOOT = 0x92,
        RESTART_BT = 0x93,
        GET_BT_INFO = 0x94,
        DEL_BT_INFO = 0x95,
        REPAIR_BT = 0x96,
        GET_HWID = 0x97,
        TRIGGER_BL = 0x98,
    }
}
