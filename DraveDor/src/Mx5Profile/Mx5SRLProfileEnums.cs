/*
 * Names the numeric codes for profile settings: module kinds and serial-unit flags, 3-bit
 * hardware-id fields, setting indices grouped by section, and product ids. Several enums restart
 * at 0 inside one type, so members of different groups share values. A number alone only picks a
 * setting once its group is known.
 */
using System.Security.Cryptography;

namespace DraveDor.Mx5Profile
{
    /// <summary>
    /// Members take implicit values from 0 (RFIDEAS) to 24 (BLUETOOTH), so inserting or reordering
    /// a member shifts every later value and changes the size of anything sized by this enum.
    /// </summary>
    public enum MODS
    {
        RFIDEAS, 
        MAG, 
        FP_INTERNAL, 
        FP_HELLO,
        RFID_LF, 
        CAM, 
        RFID, 
        BL,
        CHARGING,

        // Flags of a serial unit (Mx5SRLProfile.MODULES); the K9J list is sized by this enum.
        BT_HID,
        VRS1,
        WIFI_MODS,
        BT_COM,
        RECHARGEABLE_BATTERY_INSTALLED,
        ENHANCED_BATTERY_INSTALLED,
        RS232_INSTALLED,
        KB_LAYOUT_INSTALLED,
        HAS_NO_KB,
        MSR,
        BARCODE,
        RFIDHF,
        RFIDLF,
        VR_MOD,
        SMARTCARD,
        BLUETOOTH
    }

    public enum K9JHWIDSHIFTS
    {
        MAG = 21,
        CAM = 18,
        FP = 15,
        RFID = 12,
        TOUCH= 9,
        DISPLAY = 6,
        CHARGING = 3,
        WIRELESS = 0
    }

    /// <summary>
    /// Each mask is 0x7 shifted left by the matching K9JHWIDSHIFTS value, giving eight 3-bit fields
    /// in the low 24 bits. For MAG, 0x7 &lt;&lt; 21 = 0xE00000, and an id of 0x400000 masked and
    /// then shifted right by 21 gives 2.
    /// </summary>
    public enum K9JBITMASKS
    {
        MAG = 0xE00000,
        CAM = 0x1C0000,
        FP = 0x38000,
        RFID = 0x7000,
        TOUCH = 0xE00,
        DISPLAY = 0x1C0,
        CHARGING = 0x38,
        WIRELESS = 0x7,
    }

    /// <summary>
    /// Values restart per group, so LED_ENABLE, BT_MASTER_FLAG and CAM_STATUS all equal 0, and
    /// converting 0 back to GEN can give any of those names.
    /// </summary>
    public enum GEN
    {
        LED_ENABLE = 0,
        BEEP_ENABLE = 1,
        CAM_ENABLE = 2,
        CAM_OUTPUT = 3,
        MAG_ENABLE = 4,
        MAG_OUTPUT = 5,
        FP_ENABLE = 6,
        FP_OUTPUT = 7,
        RFID_ENABLE = 8,
        RFID_OUTPUT = 9,

        // MISC FLAGS
        BT_MASTER_FLAG = 0,
        USB_MASTER_FLAG = 1,
        QUICKSET = 2,
        CARDSLOT_SENSOR = 3,
        EXTERNAL_TRIGGER = 4,

        CHANNEL_NUM = 3,

        // STATUS flagS
        CAM_STATUS = 0,
        MAG_STATUS = 1,
        FP_STATUS = 2,
        RFID_STATUS = 3,
    }

    public enum MSR
    {
        T1 = 0,
        T2 = 1,
        T3 = 2,
        G_OPT = 3, //nt_opt is here
        ISO = 0,
        AAMVA = 1,

        SS_CHECK = 2,
        SS_CB = 3,
        ES_CHECK = 4,
        ES_CB = 5,
        SEND_CR = 6, //Send Carriage Return

        OUT_ORDER = 0,
        SAVST = 1,
        GPREFIX_CHECK = 2,
        GPREFIX_VAL = 3,
        GSUFFIX_CHECK = 4,
        GSUFFIX_VAL = 5,
        GCR = 6,
    }

    public enum RFID
    {
        ISO14443A = 0,
        ISO14443B,
        ISO15693,
        ISO18092,
        ANTENNA_GAIN,

        //output
        HEX,
        DEC,
        CMD_NUM,
        /// <summary>
        /// PREFIX resets the numbering to 0, so SEND_CR equals ANTENNA_GAIN (4) and LF equals HEX
        /// (5).
        /// </summary>
        PREFIX = 0,
        PREFIX_VAL,
        SUFFIX,
        SUFFIX_VAL,
        SEND_CR, //Send Carriage Return
        LF,
        
    }

    public static class SRLPIDS
    {
        public const string VRS_PID = "9117";
        public const string BTCOM_PID = "8117";

        public const string BTKB_PID = "8101";
        public const string BTKB_PID2 = "9051";

        // VRS over BTCOM
        public const string VRS_BTCOM_PID = "810E";
    }
}
