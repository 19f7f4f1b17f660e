/*
 * Holds the parsed system and application profile files of one device as two Mx5ProfileManager
 * objects built by Mx5ProfileManager.Open. SYSFILE and APPFILE expose the raw bytes of each.
 * Assigning either property re-parses the new bytes and replaces that manager without touching the
 * device.
 */
using DraveDor.Mx5Profile;
using DraveDor.Mx5Settings;
using Mx5Manager.Mx5Settings;

namespace Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager
{
    public class Mx5ProfileManagers
    {
        private Mx5ProfileManager Sys;
        private Mx5ProfileManager App;
        /// <summary>
        /// Leaves both managers null, so reading SYSFILE or APPFILE before assigning it throws a
        /// NullReferenceException.
        /// </summary>
        public Mx5ProfileManagers()
        {
            this.Sys = null;
            this.App = null;
        }
        /// <summary>
        /// Mx5DeviceManager calls this with the bytes read from the device on Open and Reload; each
        /// file is parsed independently.
        /// </summary>
        public Mx5ProfileManagers(byte[] SysFile, byte[] AppFile)
        {
            this.Sys = Mx5ProfileManager.Open(SysFile);
            this.App = Mx5ProfileManager.Open(AppFile);
        }
        public byte[] SYSFILE { 
            // Reads back from the parsed manager's RawData rather than from a stored copy of the
            // array that was last assigned.
            get { return this.Sys.RawData; }
            set { this.Sys = Mx5ProfileManager.Open(value); }
        }
        public byte[] APPFILE {
            // Same pattern as SYSFILE: the getter reads the parsed manager, and the setter
            // replaces it with a fresh parse of the assigned bytes.
            get { return this.App.RawData; }
            set { this.App = Mx5ProfileManager.Open(value);  }
        }
        public static Mx5Setting CreateSetting(Mx5BL3ProfileSysId Id)
        {
            switch (Id)
            {
                case Mx5BL3ProfileSysId.BL3_HW_ID: break;
                case Mx5BL3ProfileSysId.BL3_CRC32_VALIDATION_TYPE: break;
                case Mx5BL3ProfileSysId.BL3_CRC32: break;
                case Mx5BL3ProfileSysId.BL3_JUMP: break;
                case Mx5BL3ProfileSysId.BL3_BARCODE_DAYLIGHT: break;
                case Mx5BL3ProfileSysId.BL3_RFID_CALI: break;
                case Mx5BL3ProfileSysId.BL3_EM_CALI: break;
                case Mx5BL3ProfileSysId.BL3_ID: break;
                case Mx5BL3ProfileSysId.BL3_VID_PID_LIST: break;
                case Mx5BL3ProfileSysId.BL3_CODE_CERTIFICATE: break;
                default: break;

            }
            return null;
        }
        public static Mx5Setting CreateSetting(Mx5BL3ProfileAppId Id)
        {
            switch (Id)
            {
                case Mx5BL3ProfileAppId.APP_HW_ID: break;
                case Mx5BL3ProfileAppId.APP_ID: break;
                case Mx5BL3ProfileAppId.APP_NAME: break;
                case Mx5BL3ProfileAppId.APP_FUNCTION: break;
                case Mx5BL3ProfileAppId.APP_INTERFACE: break;
                case Mx5BL3ProfileAppId.APP_COUNTRY: break;
                case Mx5BL3ProfileAppId.APP_VID_PID_LIST1: break;
                case Mx5BL3ProfileAppId.APP_VID_PID_LIST2: break;
                case Mx5BL3ProfileAppId.APP_MSR_READ: break;
                case Mx5BL3ProfileAppId.APP_MSR_FORMAT: break;
                case Mx5BL3ProfileAppId.APP_MSR_SS: break;
                case Mx5BL3ProfileAppId.APP_MSR_ES: break;
                case Mx5BL3ProfileAppId.APP_MSR_CR: break;
                case Mx5BL3ProfileAppId.APP_BARCODE_CONFIG1: break;
                case Mx5BL3ProfileAppId.APP_BARCODE_CONFIG2: break;
                case Mx5BL3ProfileAppId.APP_BARCODE_FORMAT: break;
                case Mx5BL3ProfileAppId.APP_BARCODE_SS: break;
                case Mx5BL3ProfileAppId.APP_BARCODE_ES: break;
                case Mx5BL3ProfileAppId.APP_BARCODE_CR: break;
                case Mx5BL3ProfileAppId.APP_BARCODE_CONFIG1_EX: break;
                case Mx5BL3ProfileAppId.APP_BARCODE_CONFIG2_EX: break;
                case Mx5BL3ProfileAppId.APP_RFID_DATA_FORMAT: break;
                case Mx5BL3ProfileAppId.APP_EM_DATA_FORMAT: break;
                case Mx5BL3ProfileAppId.APP_RFID_DUMP: break;
                case Mx5BL3ProfileAppId.APP_EM_DUMP: break;
                case Mx5BL3ProfileAppId.APP_RFID_OPS: break;
                case Mx5BL3ProfileAppId.APP_EM_OPS: break;
                case Mx5BL3ProfileAppId.APP_RFID_READ: break;
                case Mx5BL3ProfileAppId.APP_PERIPHERAL: break;
                case Mx5BL3ProfileAppId.APP_UI: break;
                case Mx5BL3ProfileAppId.APP_FLASHER_COUNTERS: break;
                case Mx5BL3ProfileAppId.APP_FLASHER_FW_INFO: break;
                case Mx5BL3ProfileAppId.APP_FLASHER_CHALLENGE: break;
                case Mx5BL3ProfileAppId.APP_QUICKSET: break;
                default: break;
            }
            return null;
        }
    }
}
