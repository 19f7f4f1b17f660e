/*
 * Concrete definition types, one per kind of device setting, chosen by Mx5XmlProfileFactory from
 * the profile ID. Each one accepts every profile in Validate and inherits the base defaults: no
 * save or reboot is needed and access is read-only. They differ only in runtime type, which
 * callers can test to tell setting kinds apart.
 */
using DraveDor.Mx5Xml.Mx5XmlProfileDefs;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
{
    /// <summary>
    /// Built by the factory for IDs 0x5400, 0x5401 and 0x5402; read ID to tell them apart.
    /// </summary>
    public class Mx5XmlProfile2dConfig : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfile2dConfig

    /// <summary>
    /// Built for IDs 0x5416 and 0x5417.
    /// </summary>
    public class Mx5XmlProfile2dConfigChain : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfile2dConfigChain

    /// <summary>
    /// Built for ID 0x540F.
    /// </summary>
    public class Mx5XmlProfile2dDaylightControl : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfile2dDaylightControl

    /// <summary>
    /// Built for ID 0x5420.
    /// </summary>
    public class Mx5XmlProfile2dFormat : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfile2dFormat

    /// <summary>
    /// Built for ID 0x5102.
    /// </summary>
    public class Mx5XmlProfileAscii : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileAscii

    /// <summary>
    /// Built for ID 0x4400.
    /// </summary>
    public class Mx5XmlProfileCn : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileCn

    /// <summary>
    /// Built for ID 0x3203.
    /// </summary>
    public class Mx5XmlProfileCrc32 : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileCrc32

    /// <summary>
    /// Built for ID 0x4200.
    /// </summary>
    public class Mx5XmlProfileFn : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileFn

    /// <summary>
    /// Built for ID 0x5001.
    /// </summary>
    public class Mx5XmlProfileGPIO : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileGPIO

    /// <summary>
    /// Built for ID 0x1001.
    /// </summary>
    public class Mx5XmlProfileHwid : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileHwid

    /// <summary>
    /// Built for ID 0x4300.
    /// </summary>
    public class Mx5XmlProfileIf : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileIf

    /// <summary>
    /// Built for ID 0x3300.
    /// </summary>
    public class Mx5XmlProfileJump : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileJump

    /// <summary>
    /// Built for ID 0x5201.
    /// </summary>
    public class Mx5XmlProfileMsrDumpControl : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileMsrDumpControl

    /// <summary>
    /// Built for ID 0x5204.
    /// </summary>
    public class Mx5XmlProfileMsrFormat : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileMsrFormat

    /// <summary>
    /// Built for ID 0x5200.
    /// </summary>
    public class Mx5XmlProfileMsrReadControl : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileMsrReadControl

    /// <summary>
    /// Built for both 0x3001 and 0x4001, so the type alone does not say which; read ID.
    /// </summary>
    public class Mx5XmlProfilePoshName : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfilePoshName

    /// <summary>
    /// Built for both 0x3002 and 0x4002.
    /// </summary>
    public class Mx5XmlProfilePoshText : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfilePoshText

    /// <summary>
    /// Built for both 0x3000 and 0x4000.
    /// </summary>
    public class Mx5XmlProfilePoshUid : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfilePoshUid

    /// <summary>
    /// Built for ID 0x5302.
    /// </summary>
    public class Mx5XmlProfileRfidCali : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileRfidCali

    /// <summary>
    /// Built for ID 0x5304.
    /// </summary>
    public class Mx5XmlProfileRfidUidFormat : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileRfidUidFormat

    /// <summary>
    /// Built for ID 0x5300.
    /// </summary>
    public class Mx5XmlProfileRfidUidID : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileRfidUidID

    /// <summary>
    /// Built for ID 0x5301.
    /// </summary>
    public class Mx5XmlProfileRfidUidOP : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileRfidUidOP

    /// <summary>
    /// Built for ID 0x5303.
    /// </summary>
    public class Mx5XmlProfileRfidUidReadControl : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileRfidUidReadControl

    /// <summary>
    /// Mx5XmlProfileFactory has no case that returns this type.
    /// </summary>
    public class Mx5XmlProfileSecurityTdesCount : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileSecurityTdesCount

    /// <summary>
    /// Mx5XmlProfileFactory has no case that returns this type.
    /// </summary>
    public class Mx5XmlProfileSfs : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileSfs

    /// <summary>
    /// Returned by the factory's default case and by Mx5XmlProfiles.Get when nothing matches. Its
    /// ID is the ProfileID in its XMLDEF, or 0xFFFF when there is none.
    /// </summary>
    public class Mx5XmlProfileUnknown : Mx5XmlProfile
    {
        public override bool Validate(Mx5BL3Profile Profile)
        {
            return true;
        }
    }//class Mx5XmlProfileUnknown


}//namespace DraveDor.Mx5Xml.Mx5XmlProfileDefs
