/*
 * Maps a numeric profile ID to a new instance of its definition class, so Mx5XmlProfiles.Read can
 * type each XML entry. Every call creates a fresh object. IDs without a case fall back to
 * Mx5XmlProfileUnknown, so the result is never null.
 */
using System.Collections.Generic;
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;

namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
    public class Mx5XmlProfileFactory
    {
        public static Mx5XmlProfile GetXmlProfile(ushort Id)
        {
            switch (Id)
            {
                //Group 0x0000 Theme
                case 0x0000: return new Mx5XmlProfileTheme();

                case 0x1001: return new Mx5XmlProfileHwid();
                // The 0x3000–0x3002 and 0x4000–0x4002 ranges share the same three classes.
                case 0x3000: return new  Mx5XmlProfilePoshUid();
                case 0x3001: return new  Mx5XmlProfilePoshName();
                case 0x3002: return new  Mx5XmlProfilePoshText();
                case 0x3203: return new  Mx5XmlProfileCrc32();
                case 0x3300: return new  Mx5XmlProfileJump();
                case 0x4000: return new  Mx5XmlProfilePoshUid();
                case 0x4001: return new  Mx5XmlProfilePoshName();
                case 0x4002: return new  Mx5XmlProfilePoshText();
                // 0x4003 falls through and shares the list type with 0x4004, which needs only a
                // save when changed.
                case 0x4003:
                case 0x4004: return new  Mx5XmlProfileVidPidList();
                // A single four-byte value; changing it needs a save and a reboot.
                case 0x4100: return new  Mx5XmlProfileVidPid();
                case 0x4200: return new  Mx5XmlProfileFn();
                case 0x4300: return new  Mx5XmlProfileIf();
                case 0x4400: return new  Mx5XmlProfileCn();
                case 0x5001: return new  Mx5XmlProfileGPIO();
                case 0x5102: return new  Mx5XmlProfileAscii();
                case 0x5200: return new  Mx5XmlProfileMsrReadControl();
                case 0x5201: return new  Mx5XmlProfileMsrDumpControl();
                case 0x5204: return new  Mx5XmlProfileMsrFormat();
                case 0x5300: return new  Mx5XmlProfileRfidUidID();
                case 0x5301: return new  Mx5XmlProfileRfidUidOP();
                case 0x5302: return new  Mx5XmlProfileRfidCali();
                case 0x5303: return new  Mx5XmlProfileRfidUidReadControl();
                case 0x5304: return new  Mx5XmlProfileRfidUidFormat();
                case 0x5400:
                case 0x5401:
                case 0x5402: return new  Mx5XmlProfile2dConfig();
                case 0x540F: return new Mx5XmlProfile2dDaylightControl();
                case 0x5416:
                case 0x5417: return new  Mx5XmlProfile2dConfigChain();
                case 0x5420: return new Mx5XmlProfile2dFormat();
                default: return new Mx5XmlProfileUnknown();
            }
        }
        /// <summary>
        /// Id picks only the type. If XmlDef holds a different ProfileID, the ID property reports
        /// the dictionary's value, not Id.
        /// </summary>
        public static Mx5XmlProfile GetXmlProfile(ushort Id, Dictionary<string, string> XmlDef)
        {
            Mx5XmlProfile T = GetXmlProfile(Id);
            T.XMLDEF = XmlDef;
            return T;
        }
    }
}
