/*
 * Carries profile setting 0x5480 as raw bytes. GetProfile wraps them in a tag-0x24 TLV, and Update
 * adopts the incoming array when its contents differ. ENABLED is true for a non-empty value, and
 * VERSION reads byte 0.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
	[Serializable]
	public class Mx5SettingQuickSet : Mx5Setting
	{
        public const ushort SETTING_ID = 0x5480;
        public const ushort SETTING_NO = 0;
        /// <summary>
        /// What GetSetting gives for a device without the quick-set profile.
        /// </summary>
        public const Mx5SettingQuickSet Disable = null;

        public Mx5SettingQuickSet(Mx5BL3Profile Profile)
            : base(Profile)
        {
            this.NAME = "QuickSet";
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingQuickSet newSetting = (Mx5SettingQuickSet)NewSetting;
            // Equal contents return null for no change; otherwise the incoming reference is kept
            // without copying.
            if (newSetting.BYTES.SequenceEqual(this.BYTES))
            {
                return null;
            }
            else
            {
                this.BYTES = newSetting.BYTES;
                return newSetting;
            }
        }

        public override void Refresh()
        {
        }

        public bool ENABLED
        {
            get { return (this.BYTES.Length != 0); }
        }

		//Read Only
        public byte VERSION 
        {
            // Throws on an empty value, so check ENABLED first.
            get { return BYTES[0]; } 
			
        }
 
	}
}
