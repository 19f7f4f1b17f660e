/*
 * Models the function record, ID 0x4200, as a list of two-byte Mx5Fn entries cut from the raw
 * bytes at construction and joined again by Mx5Fn.GetBytes when building the profile entry. Update
 * merges by function number. It takes the incoming list whole when nothing is stored, or when any
 * incoming entry is absent from the stored list or has a different ATTR.
 */
using System.Collections.Generic;
using System.Text;
using DraveDor.Mx5Profile;
using DraveDor.Mx5BL;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingFn : Mx5Setting
    {
        public const ushort SETTING_ID = 0x4200;
        public const ushort SETTING_NO = 0x0000;

        private List<Mx5Fn> Fns = null;

        public Mx5SettingFn(Mx5BL3Profile Profile)
            : base(Profile)
        {
            Fns = null;
            if (BYTES != null)
            {
                // Integer division drops an odd trailing byte, and fewer than two bytes leave the
                // list null.
                for (int i = 0; i < BYTES.Length / 2; i++)
                {
                    Mx5Fn Fn = new Mx5Fn(BYTES, i * 2);
                    if (Fns == null) Fns = new List<Mx5Fn>();
                    Fns.Add(Fn);
                }
            }
            NAME = "FN";
        }

        public List<Mx5Fn> FNS { get { return Fns; } set { Fns = value; } }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile ret = null;
            byte[] fns = Mx5Fn.GetBytes(Fns);
            // When GetBytes yields null, no profile entry is built and callers receive null.
            if (fns != null)
            {
                ret = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)fns.Length, fns));
            }

            return ret;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingFn NewFn = (Mx5SettingFn)NewSetting;
            //merge Fn settings

            if (Fns == null || Fns.Count == 0)
            {
                Fns = NewFn.FNS;
                return NewSetting;
            }
            // Stored entries missing from the incoming list are not checked, so removals alone
            // report no change.
            foreach (Mx5Fn Fn in NewFn.FNS ?? new List<Mx5Fn>())
            {
                Mx5Fn EFn = GetFn(Fn.FN);
                if (EFn == null)
                {
                    Fns = NewFn.FNS;
                    return NewSetting;
                }
                if (EFn.ATTR != Fn.ATTR)
                {
                    Fns = NewFn.FNS;
                    return NewSetting;
                }
            }

            return null;
        }

        public Mx5Fn GetFn(byte Fn)
        {
            foreach (Mx5Fn fn in Fns)
            {
                if (fn.FN == Fn) return fn;
            }
            return null;
        }

        public override void Refresh()
        {
        }
    }
}
