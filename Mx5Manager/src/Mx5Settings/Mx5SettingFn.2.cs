using System;
using System.Collections.Generic;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// One two-byte function entry: the function ID followed by the attribute bits.
    /// </summary>
    [Serializable]
    public class Mx5Fn
    {
        #region Function List
        ///<summary> Function Posh --14202</summary>
        public const byte POSH=1;
         ///<summary>Function Magentic Card Reader -- 14801 (Siri Only)  </summary>
        public const byte MSR=2;
        ///<summary>Function Barcode -- 14AA2</summary> 
        public const byte BARCODE=3;
        ///<summary>Smart card function -- 14403</summary>
        public const byte SCCCID=4;
        ///<summary> Function RFIDHF -- 14BD3  </summary>
        public const byte R4UID=5;
        ///<summary> SAM -- 14404(Siri Only)  </summary>
        public const byte SAM=6;
        ///<summary> RFIDLF -- 14BE5</summary>
        public const byte EMUID=7;
        ///<summary>SLE for SIRI -- 14407</summary>
        public const byte SLE=8;
        ///<summary>Function Contactless Reader -- 14405   </summary>
        public const byte RFCCID=9;
        ///<summary> Function Mifare UID -- 14BA5 (Siri only</summary>
        public const byte M2UID=10;
        ///<summary> Function Mifare RW(for SIRI) -- 14BA6</summary>
        public const byte M2RW=11;
        ///<summary> Function Imager -- 14AB2</summary> 
        public const byte IMAGER=12;
        ///<summary> Function RAM -- 148A0</summary> 
        public const byte RAM=13;
        ///<summary> Function iButton -- 14CE8       </summary> 
        public const byte IBUTTON=14;
        ///<summary> Function RFIDEAS (UID) -- 21270     </summary> 
        public const byte RFIDEAS=15;
        ///<summary> Function RFIDEAS RW -- 21271      </summary> 
        public const byte RFIDEAS_RW=16;
        #endregion

        /// <summary>
        /// The constants above are the only IDs GetName knows by name; any other ID is named
        /// "UNKNOWN".
        /// </summary>
        private byte fn;
        private byte attr;
        private string name;

        /// <summary>
        /// Constructor by Function ID and Attributes;
        /// </summary>
        /// <param name="fn">Function ID</param>
        /// <param name="attr">Attributes</param>
        public Mx5Fn(byte fn, byte attr) 
        {
            this.fn = fn;
            this.attr = attr;

            // The name is fixed at construction from the ID, and NAME can replace it later.
            this.name = GetName();
        }
        /// <summary>
        /// Constructor by byte array
        /// </summary>
        /// <param name="fns"></param>
        /// <param name="offset"></param>
        public Mx5Fn(byte[] fns, int offset)
        {
            // Reads two bytes from offset, so offset + 1 must be inside the array.
            this.fn = fns[offset];
            this.attr = fns[offset + 1];

            this.name = GetName();
        }
        /// <summary>
        /// Get Function ID
        /// </summary>
        public byte FN
        {
            get { return this.fn; }
        }
        /// <summary>
        /// GET Attributes
        /// </summary>
        public byte ATTR
        {
            get { return this.attr; }
        }
        /// <summary>
        /// Get/SET Support option
        /// </summary>
        public bool SUPPORT
        {
            // Bit 0x80 of the attributes marks support, as in the CN control byte.
            get { return (this.attr&0x80)==0x00?false:true; } 
        }
        /// <summary>
        /// Get/SET Read only option
        /// </summary>
        public bool READONLY
        {
            // Inverted sense: a clear bit 0x02 means read only, so an attr of 0x81 is read only
            // and 0x83 is not.
            get { return (this.attr & 0x02) == 0x00 ? true : false; }
        }
        /// <summary>
        /// Enable/Disable Function
        /// </summary>
        public bool ENABLE
        {
            get { return (this.attr & 0x01) == 0x00 ? false : true; }
            set
            {
                // The change takes effect only when the function is supported and writable;
                // otherwise it is silently ignored.
                if (SUPPORT && !READONLY)
                {
                    if (value == true)
                        this.attr |= 0x01;
                    else
                        this.attr &= 0xFE;
                }
            }
        }
        /// <summary>
        /// Get Bytes of FN
        /// </summary>
        public byte[] BYTES
        {
            get
            {
                // A new array is built on each read, so the caller cannot change the entry through
                // it.
                return new byte[] { this.fn, this.attr };
            }
        }
        /// <summary>
        /// Enable External function
        /// </summary>
        /// <param name="Fn"></param>
        public static void Enable(Mx5Fn Fn)
        {
            Fn.ENABLE = true;
        }
        /// <summary>
        /// Disable External Function
        /// </summary>
        /// <param name="Fn"></param>
        public static void Disable(Mx5Fn Fn)
        {
            Fn.ENABLE = false;
        }
        /// <summary>
        /// Get and Set Function Name 
        /// </summary>
        public string NAME
        {
            get { return this.name; }
            set { this.name = value; }
        }
        private string GetName()
        {
            switch (this.fn)
            {
                case Mx5Fn.POSH:
                    return "POSH";
                case Mx5Fn.MSR:
                    return "MAG";
                case Mx5Fn.BARCODE:
                    return "BARCODE";
                case Mx5Fn.SCCCID:
                    return "SC";
                case Mx5Fn.R4UID:
                    return "RFID-HF";
                case Mx5Fn.SAM:
                    return "SAM";
                case Mx5Fn.EMUID:
                    return "RFID-LF";
                case Mx5Fn.SLE:
                    return "SLE";
                case Mx5Fn.RFCCID:
                    return "RFCCID";
                case Mx5Fn.M2UID:
                    return "M2UID";
                case Mx5Fn.M2RW:
                    return "M2RW";
                case Mx5Fn.IMAGER:
                    return "IMAGER";
                case Mx5Fn.RAM:
                    return "RAM";
                case Mx5Fn.IBUTTON:
                    return "IBUTTON";
                case Mx5Fn.RFIDEAS:
                    return "RFIDEAS";
                case Mx5Fn.RFIDEAS_RW:
                    return "RFIDEAS_RW";
                default:
                    return "UNKNOWN";
            }
        }
        /// <summary>
        /// Get Byte array of 
        /// </summary>
        /// <param name="fns">List of Mx5Fn</param>
        public static byte[] GetBytes(List<Mx5Fn> fns)
        {
            // Returns null for a null or empty list, which GetProfile treats as "no profile".
            byte[] bytes = null;

            if (fns != null)
            {
                foreach (Mx5Fn fn in fns)
                {
                    if (bytes == null)
                        bytes = fn.BYTES;
                    else
                    {
                        // Each entry reallocates the buffer, so three functions give 2, then 4,
                        // then 6 bytes.
                        byte[] newbytes = new byte[bytes.Length + fn.BYTES.Length];
                        Array.Copy(bytes, newbytes, bytes.Length);
                        Array.Copy(fn.BYTES, 0, newbytes, bytes.Length, fn.BYTES.Length);

                        bytes = newbytes;
                    }
                }
            }

            return bytes;
        }
    }
    /// <summary>
    /// Dalbeto FN setting ()
    /// </summary>
    [Serializable]
    public class Mx5SettingFn : Mx5Setting
    {
        /// <summary>
        /// Settting ID
        /// </summary>
        public const UInt16 SETTING_ID = 16896;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;
        /// <summary>
        /// Function whose presence selects the RFID read/write (M2RW) panel.
        /// </summary>
        public const byte D_RFID_LED_SWITCH_BIT_OFFSET = Mx5Fn.M2RW;

        List<Mx5Fn> Fns;
        /// <summary>
        /// Dalbeto FN setting constructor
        /// </summary>
        /// <param name="Profile">Dalbeto BL3 profile</param>
        public Mx5SettingFn(Mx5BL3Profile Profile)
            : base(Profile)
        {
            this.Fns = null;

            if (this.BYTES != null)
            {
                // An odd byte count leaves the last byte unread; for example 7 bytes give three
                // functions.
                for (int i = 0; i < this.BYTES.Length / 2; i++)
                {
                    Mx5Fn fn = new Mx5Fn(BYTES, i*2);

                    if (this.Fns == null)
                        this.Fns = new List<Mx5Fn>();
                    this.Fns.Add(fn);
                }
            }

            this.NAME = "FN";
        }
        /// <summary>
        /// Get and Set FNs
        /// </summary>
        public List<Mx5Fn> FNS
        {
            get { return this.Fns; }
            set { this.Fns = value; }
        }
        /// <summary>
        /// Get BL3 profile
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile profile = null;

            byte[] value = Mx5Fn.GetBytes(this.Fns);
            
            if (value != null)
            {
                profile = new Mx5BL3Profile(
                    new Mx5BL3ProfileID(Mx5SettingFn.SETTING_ID),
                    new Mx5TLV(36, Convert.ToByte(value.Length), value));
            }

            return profile;
        }
        /// <summary>
        /// Update Current setting with a new setting
        /// </summary>
        /// <param name="NewSetting"></param>
        /// <returns>Value</returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingFn setting = (Mx5SettingFn)NewSetting;
            // With no current functions, the new list is adopted as is, shared rather than copied,
            // and reported for upload.
            if (this.Fns == null || this.Fns.Count == 0)
            {
                this.Fns = setting.FNS;
                return NewSetting;
            }

            // Only incoming functions are checked, so a function present locally but missing from
            // the new list goes unnoticed.
            foreach (Mx5Fn fn in setting.FNS)
            {
                Mx5Fn myfn = GetFn(fn.FN);
                if (myfn == null)
                {
                    this.Fns = setting.FNS;
                    return NewSetting;
                }

                // The whole attribute byte is compared, including support and read-only bits, not
                // just the enable bit.
                if (myfn.ATTR != fn.ATTR)
                {
                    this.Fns = setting.FNS;
                    return NewSetting;
                }
            }

            return null;
        }
        /// <summary>
        /// Get Mx5Fn in list by Function
        /// </summary>
        /// <param name="Fn">Function</param>
        /// <returns></returns>
        public Mx5Fn GetFn(byte Fn)
        {
            // Throws when Fns is null; Update calls this only after confirming the list has
            // entries.
            foreach (Mx5Fn fn in this.Fns)
            {
                if (fn.FN == Fn)
                    return fn;
            }

            return null;
        }
        public override void Refresh()
        {
        }
    }
}
