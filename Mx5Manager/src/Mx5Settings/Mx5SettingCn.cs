/*
 * Models the channel record of ID 0x4400 as a list of three-byte entries, each holding a function
 * number, a port byte and a control byte of flag bits. The constructor splits the raw bytes into
 * entries, and GetProfile joins them back into one TLV value. Update merges by function number: it
 * replaces the whole stored list with the incoming one whenever the stored list is empty, or any
 * incoming entry is missing from it or differs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5Cn
    {
        private byte func = 0x00;
        private byte port = 0x00;
        private byte ctrl = 0x00;

        public Mx5Cn(byte func, byte port, byte ctrl)
        {
            this.func = func;
            this.port = port;
            this.ctrl = ctrl;
        }

        public Mx5Cn(byte[] Cns, int offset)
        {
            func = Cns[offset];
            port = Cns[offset + 1];
            ctrl = Cns[offset + 2];
        }
        public byte FUNC { get { return func; } }
        public byte PORT { get { return port; } set { port = value; } }
        public byte CTRL { get { return ctrl; } set { ctrl = value; } }

        /// <summary>
        /// Control byte bits as read here: bit 7 supported, bit 6 monitor, bit 4 secured, bit 2
        /// changeable, bit 1 writable, bit 0 enabled. For example, 0x83 is supported, writable and
        /// enabled.
        /// </summary>
        public bool SUPPORT { get { return (ctrl & (1 << 7)) == 0 ? false : true; } }
        public bool MONITOR { get { return (ctrl & (1 << 6)) == 0 ? false : true; } }
        public bool SECURED { get { return (ctrl & (1 << 4)) == 0 ? false : true; } }
        public bool CHANGABLE { get { return (ctrl & (1 << 2)) == 0 ? false : true; } }
        /// <summary>
        /// Inverted: a clear bit 1 means read-only, so 0x80 reads as read-only.
        /// </summary>
        public bool READONLY { get { return (ctrl & (1 << 1)) == 0 ? true : false; } }
        /// <summary>
        /// The setter changes only bit 0, and only when the entry is supported and writable;
        /// otherwise the request is silently ignored.
        /// </summary>
        public bool ENABLE { get { return (ctrl & 0x01) == 0 ? false : true; } set { if (SUPPORT && !READONLY) { if (value) ctrl |= 0x01; else ctrl &= 0xFE; }} }

        public byte[] BYTES
        {
            get
            {
                byte[] ret = new byte[3];
                ret[0] = func;
                ret[1] = port;
                ret[2] = ctrl;
                return ret;
            }
        }

        /// <summary>
        /// Copies port and control only from an entry with the same function number; null or
        /// another function leaves this entry unchanged.
        /// </summary>
        public void Update(Mx5Cn Cn)
        {
            if (Cn == null) return;
            if (func != Cn.FUNC) return;
            port = Cn.PORT;
            ctrl = Cn.CTRL;
        }

        public static void Enable(Mx5Cn Cn)
        {
            Cn.ENABLE = true;
        }
        public static void Disable(Mx5Cn Cn)
        {
            Cn.ENABLE = false;
        }

        /// <summary>
        /// Concatenates each entry's three bytes in list order, so two entries give six bytes; a
        /// null or empty list gives null rather than an empty array.
        /// </summary>
        public static byte[] GetBytes(List<Mx5Cn> cns)
        {
            byte[] Bytes = null;
            if (cns != null)
            {
                foreach (Mx5Cn Cn in cns)
                {
                    if (Bytes == null)
                    {
                        Bytes = Cn.BYTES;
                    }else
                    {
                        byte[] tmp = new byte[Bytes.Length + Cn.BYTES.Length];
                        Array.Copy(Bytes, tmp, Bytes.Length);
                        Array.Copy(Cn.BYTES, 0, tmp, Bytes.Length, Cn.BYTES.Length);
                        Bytes = tmp;
                    }
                }
            }
            return Bytes;
        }
    }

    public class Mx5SettingCn : Mx5Setting
    {
        public const ushort SETTING_ID = 0x4400;
        public const ushort SETTING_NO = 0x0000;

        private List<Mx5Cn> Cns = null;

        public Mx5SettingCn(Mx5BL3Profile Profile) : base(Profile)
        {
            Cns = null;
            if (BYTES != null)
            {
                // Integer division drops one or two trailing bytes, and fewer than three bytes
                // leave the list null.
                for (int i = 0; i < BYTES.Length / 3; i++)
                {
                    Mx5Cn Cn = new Mx5Cn(BYTES, i * 3);
                    if (Cns == null) Cns = new List<Mx5Cn>();
                    Cns.Add(Cn);
                }
            }
            NAME = "CN";
        }

        public List<Mx5Cn> CNS { get { return Cns; } set { Cns = value; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = null;
            byte[] cns = Mx5Cn.GetBytes(Cns);
            if(cns != null)
            {
                ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)cns.Length, cns));
            }
            
            return ret;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingCn NewCn = (Mx5SettingCn)NewSetting;
            //merge cn settings

            if (Cns == null || Cns.Count == 0)
            {
                Cns = NewCn.CNS;
                return NewSetting;
            }
            // Entries present only in the stored list do not count as a change; only incoming
            // entries are checked.
            if (NewCn.CNS == null) return null;
            foreach( Mx5Cn Cn in NewCn.CNS)
            {
                Mx5Cn Ecn = GetCn(Cn.FUNC);
                if( Ecn==null )
                {
                    Cns = NewCn.CNS;
                    return NewSetting;
                }
                if( Ecn.PORT != Cn.PORT || Ecn.CTRL != Cn.CTRL )
                {
                    Cns = NewCn.CNS;
                    return NewSetting;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Linear search by function number that returns the first match, or null when none
        /// matches.
        /// </summary>
        public Mx5Cn GetCn(byte Fn)
        {
            foreach (Mx5Cn Cn in Cns)
            {
                if (Cn.FUNC == Fn) return Cn;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
