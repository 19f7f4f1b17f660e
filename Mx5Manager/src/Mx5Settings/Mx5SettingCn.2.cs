using System;
using System.Collections.Generic;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// One three-byte entry of the CN setting: function index, COM port number and control bits, in
    /// that order on the wire.
    /// </summary>
    [Serializable]
    public class Mx5Cn
    {
        //Mx5CFG_CN_TLVV_T
        //Function
        byte func;
        //COM port #
        byte port;
        //Control bits
        byte ctrl;
        /// <summary>
        /// Constructor by Function, COM port#, CTRL bits
        /// </summary>
        /// <param name="func">Function</param>
        /// <param name="port">COM port #</param>
        /// <param name="ctrl">Control bits</param>
        public Mx5Cn(byte func, byte port, byte ctrl)
        {
            this.func = func;
            this.port = port;
            this.ctrl = ctrl;
        }
        /// <summary>
        /// Constructor by CN bytes
        /// </summary>
        /// <param name="Cns">CN bytes</param>
        /// <param name="offset"></param>
        public Mx5Cn(byte[] Cns, int offset)
        {
            // Reads three bytes starting at offset, so offset + 2 must be inside the array or an
            // IndexOutOfRangeException is thrown.
            this.func = Cns[offset];
            this.port = Cns[offset + 1];
            this.ctrl = Cns[offset + 2];
        }
        /// <summary>
        /// Function Index
        /// </summary>
        public byte FUNC
        {
            get { return this.func; }
        }
        /// <summary>
        /// COM port number
        /// </summary>
        public byte PORT
        {
            get { return this.port; }
            set { this.port = value; }
        }
        /// <summary>
        /// CTRL bits
        /// </summary>
        public byte CTRL
        {
            get { return this.ctrl; }
            set { this.ctrl = value; }
        }
        /// <summary>
        /// CN Support
        /// </summary>
        public bool SUPPORT
        {
            // Bit 0x80 of the control byte marks the entry as supported, for example a ctrl of
            // 0x85 gives true.
            get { return (this.ctrl & 0x80) == 0x00 ? false : true; } 
        }
        /// <summary>
        /// CN Monitor
        /// </summary>
        public bool MONITOR
        {
            get { return (this.ctrl & 0x40) == 0x00 ? false : true; }
        }
        /// <summary>
        /// CN Security
        /// </summary>
        public bool SECURED
        {
            get { return (this.ctrl & 0x10) == 0x00 ? false : true; }
        }
        /// <summary>
        /// CN Changable
        /// </summary>
        public bool CHANGABLE
        {
            get { return (this.ctrl & 0x04) == 0x00 ? false : true; }
        }
        /// <summary>
        /// CN Read only
        /// </summary>
        public bool READONLY
        {
            // The sense is inverted: a clear bit 0x02 means read only, so a ctrl of 0x81 reads as
            // read only and 0x83 does not.
            get { return (this.ctrl & 0x02) == 0x00 ? true : false; }
        }
        /// <summary>
        /// CN Enable/Disable
        /// </summary>
        public bool ENABLE
        {
            get { return (this.ctrl & 0x01) == 0x00 ? false : true; }
            set
            {
                // The enable bit changes only when the entry is supported and writable; otherwise
                // the assignment is silently ignored.
                if (SUPPORT && !READONLY)
                {
                    if (value == true)
                        this.ctrl |= 0x01;
                    else
                        this.ctrl &= 0xFE;
                }
            }
        }
        /// <summary>
        /// Get CN Bytes
        /// </summary>
        public byte[] BYTES
        {
            get
            {
                // A new array is built on every read, so writing into the returned bytes never
                // changes this entry.
                return new byte[] { this.func, this.port, this.ctrl };
            }
        }
        /// <summary>
        /// Update with a new Mx5Cn 
        /// </summary>
        /// <param name="Cn"></param>
        public void Update(Mx5Cn Cn)
        {
            if (Cn == null)
                return;

            // Only an entry with the same function index is merged; a different one is ignored
            // without error.
            if (this.func != Cn.FUNC)
                return;

            this.port = Cn.PORT;
            this.ctrl = Cn.CTRL;
        }
        /// <summary>
        /// Enable CN
        /// </summary>
        /// <param name="Cn"></param>
        public static void Enable(Mx5Cn Cn)
        {
            // Cn must not be null, because the property is accessed directly.
            Cn.ENABLE = true;
        }
        /// <summary>
        /// Disablr CN
        /// </summary>
        /// <param name="Cn"></param>
        public static void Disable(Mx5Cn Cn)
        {
            Cn.ENABLE = false;
        }
        /// <summary>
        /// Get Bytes of CNs
        /// </summary>
        /// <param name="cns"></param>
        /// <returns></returns>
        public static byte[] GetBytes(List<Mx5Cn> cns)
        {
            // Returns null, not an empty array, when the list is null or empty, and callers test
            // for null.
            byte[] bytes = null;

            if (cns != null)
            {
                foreach (Mx5Cn cn in cns)
                {
                    if (bytes == null)
                        bytes = cn.BYTES;
                    else
                    {
                        // Each entry reallocates and copies the whole buffer, so three entries
                        // give 3, then 6, then 9 bytes.
                        byte[] newbytes = new byte[bytes.Length + cn.BYTES.Length];
                        Array.Copy(bytes, newbytes, bytes.Length);
                        Array.Copy(cn.BYTES, 0, newbytes, bytes.Length, cn.BYTES.Length);

                        bytes = newbytes;
                    }
                }
            }

            return bytes;
        }
    }
    /// <summary>
    /// Dalbeto CN setting (17409) 3.4.3.4
    /// </summary>
    [Serializable]
    public class Mx5SettingCn : Mx5Setting
    {
        /// <summary>
        /// Settting ID
        /// </summary>
        public const UInt16 SETTING_ID = 17408;
        /// <summary>
        /// Setting NO
        /// </summary>
        public const UInt16 SETTING_NO = 0;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        /// <summary>
        /// Stays null when the profile holds no bytes, rather than becoming an empty list.
        /// </summary>
        List<Mx5Cn> Cns;
        /// <summary>
        /// Dalbeto CN setting constructor
        /// </summary>
        /// <param name="Profile">Dalbeto BL3 profile</param>
        public Mx5SettingCn(Mx5BL3Profile Profile)
            : base(Profile)
        {
            this.Cns = null;

            if (this.BYTES != null)
            {
                // Integer division drops any trailing partial entry, so 10 bytes give three
                // entries and the last byte is ignored.
                for (int i = 0; i < this.BYTES.Length / 3; i++)
                {
                    Mx5Cn cn = new Mx5Cn(BYTES, i * 3);

                    if (this.Cns == null)
                        this.Cns = new List<Mx5Cn>();
                    this.Cns.Add(cn);
                }
            }

            this.NAME = "CN";
        }
        /// <summary>
        /// Get and Set CNs
        /// </summary>
        public List<Mx5Cn> CNS
        {
            get { return this.Cns; }
            set { this.Cns = value; }
        }
        /// <summary>
        /// Get BL3 profile
        /// </summary>
        /// <returns></returns>
        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile profile = null;

            byte[] value = Mx5Cn.GetBytes(this.Cns);
            
            // With no entries there is nothing to upload, and null is returned instead of a
            // profile.
            if (value != null)
            {
                // Convert.ToByte throws OverflowException above 255 bytes, which is 85 entries.
                profile = new Mx5BL3Profile(
                    new Mx5BL3ProfileID(Mx5SettingCn.SETTING_ID),
                    new Mx5TLV(36, Convert.ToByte(value.Length), value));
            }

            return profile;
        }
        /// <summary>
        /// Update Current setting 
        /// </summary>
        /// <param name="NewSetting"></param>
        /// <returns></returns>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingCn setting = (Mx5SettingCn)NewSetting;
            // With no current entries the incoming list is taken as is and reported for upload.
            if (this.Cns == null || this.Cns.Count == 0)
            {
                // The incoming list object is shared rather than copied, so later edits through
                // either setting affect both.
                this.Cns = setting.CNS;
                return NewSetting;
            }

            if (setting.CNS == null)
            {
                return null;
            }

            // Returns the new setting on the first incoming function that is unknown or whose port
            // or control bits differ.
            foreach (Mx5Cn cn in setting.CNS)
            {
                Mx5Cn mycn = GetCn(cn.FUNC);
                if (mycn == null)
                {
                    this.Cns = setting.CNS;
                    return NewSetting;
                }

                if (mycn.PORT != cn.PORT || mycn.CTRL != cn.CTRL)
                {
                    this.Cns = setting.CNS;
                    return NewSetting;
                }
            }

            // Null means that nothing differs and nothing needs to be uploaded.
            return null;
        }
        /// <summary>
        /// Get Mx5Cn in list by Function
        /// </summary>
        /// <param name="Fn">Function</param>
        /// <returns></returns>
        public Mx5Cn GetCn(byte Fn)
        {
            // Throws when the list is null; Update calls this only after confirming the list has
            // entries.
            foreach (Mx5Cn cn in this.Cns)
            {
                if (cn.FUNC == Fn)
                    return cn;
            }

            return null;
        }
        public override void Refresh()
        {
        }
    }
}
