/*
 * Parses a barcode configuration profile into a leading ID/value entry and a list of register
 * entries. Callers can change the delay and register values, and Refresh rebuilds the value bytes
 * from those parts. Edits to DELAY or to register values change only the parsed objects, so BYTES
 * and GetProfile reflect them only after Refresh. The four subclasses differ only in the setting
 * ID they pass in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeConfig : Mx5Setting
    {
        /// <summary>
        /// Setting ID given by the subclass; ID returns it and GetProfile writes it, while the
        /// inherited KEY takes its ID from the parsed profile.
        /// </summary>
        private UInt16 SettingID;
        private UInt16 SettingNO;
        private Mx5SettingBarcodeIdVal IdVal;
        private List<Mx5SettingBarcodeRegVal> RegVals;

        public Mx5SettingBarcodeConfig(Mx5BL3Profile Profile, UInt16 SettingID, UInt16 SettingNO) : base(Profile) 
        {
            this.SettingID = SettingID;
            this.SettingNO = SettingNO;

            // A zero-length value leaves IdVal and RegVals null; DELAY, CHAIN_ID and Refresh read
            // IdVal, so they need a profile with data.
            if (Profile.VAL.L > 0)
            {
                IdVal = new Mx5SettingBarcodeIdVal(Profile.VAL.V);
                RegVals = null;

                // Register entries start after the three-byte ID/value entry and take three bytes
                // each, so the value length is expected to be 3 plus a multiple of 3. A 9-byte
                // value gives entries at offsets 3 and 6. RegVals stays null when there are none.
                for (int offset = 3; offset < Profile.VAL.V.Length; )
                {
                    Mx5SettingBarcodeRegVal Reg = new Mx5SettingBarcodeRegVal(Profile.VAL.V, offset);
                    if (Reg != null)
                    {
                        if (RegVals == null)
                            RegVals = new List<Mx5SettingBarcodeRegVal>();
                        RegVals.Add(Reg);
                        offset += 3;
                    }
                }
            }
            else
            {
                IdVal = null;
                RegVals = null;
            }
            this.NAME = "BARCODE config";
        }

        public UInt16 ID
        {
            get { return SettingID; }
        }

        public List<Mx5SettingBarcodeRegVal> REGVALS
        {
            get { return RegVals; }
        }

        public override Mx5BL3Profile GetProfile()
        {
            Mx5BL3Profile Profile = new Mx5BL3Profile(new Mx5BL3ProfileID(SettingID), new Mx5TLV(0x24, (byte)(this.BYTES.Length), this.BYTES));
            return Profile;
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeConfig Clone = (Mx5SettingBarcodeConfig)NewSetting;

            // Compares byte contents. On a difference only BYTES is taken from the clone; the
            // parsed IdVal and RegVals stay as they were, and a later Refresh rebuilds BYTES from
            // them.
            if (!Clone.BYTES.SequenceEqual(this.BYTES))
            {
                this.BYTES = Clone.BYTES;
                return Clone;
            }
            return null;
        }

        /// <summary>
        /// Concatenates the three ID/value bytes with three bytes per register entry, in list
        /// order; with two entries the result is 9 bytes.
        /// </summary>
        public override void Refresh()
        {
            byte[] Bytes = IdVal.BYTES;

            if (RegVals != null)
            {
                foreach (Mx5SettingBarcodeRegVal RegVal in RegVals)
                {
                    if (Bytes == null)
                    {
                        Bytes = RegVal.BYTES;
                    }
                    else
                    {
                        byte[] NewBytes = new byte[Bytes.Length + 3];
                        Array.Copy(Bytes, NewBytes, Bytes.Length);
                        Array.Copy(RegVal.BYTES, 0, NewBytes, Bytes.Length, 3);
                        Bytes = NewBytes;
                    }                    
                }
            }

            BYTES = Bytes;
        }

        public byte DELAY
        {
            get { return IdVal.VAL; }
            set { IdVal.VAL = value; }
        }

        public UInt16 CHAIN_ID
        {
            get { return IdVal.ID; }
        }

        /// <summary>
        /// Changes the value of the first entry with the same register number; a register not in
        /// the list is ignored and no entry is added.
        /// </summary>
        public void Update(Mx5SettingBarcodeRegVal RegVal)
        {
            if (RegVals != null)
            {
                foreach (Mx5SettingBarcodeRegVal OldRegVal in RegVals)
                {
                    if (RegVal.REG == OldRegVal.REG)
                    {
                        OldRegVal.VAL = RegVal.VAL;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the delay only when the chain ID equals this setting's own ID; a configuration
        /// whose chain ID points elsewhere gets delay 0. The bytes change on the next Refresh.
        /// </summary>
        public void Update(byte delay)
        {
            if (IdVal.ID == this.ID)
                DELAY = delay;
            else
                DELAY = 0;
        }
    }

    /// <summary>
    /// Fixes the setting ID; the three subclasses below do the same with their own IDs.
    /// </summary>
    public class Mx5SettingBarcodeConfig1 : Mx5SettingBarcodeConfig
    {
        public const UInt16 SETTING_ID = 0x5400;
        public const UInt16 SETTING_NO = 0;

        public Mx5SettingBarcodeConfig1(Mx5BL3Profile Profile) : base(Profile, SETTING_ID, SETTING_NO) 
        { 
        }
    }

    public class Mx5SettingBarcodeConfig2 : Mx5SettingBarcodeConfig
    {
        public const UInt16 SETTING_ID = 0x5401;
        public const UInt16 SETTING_NO = 0;

        public Mx5SettingBarcodeConfig2(Mx5BL3Profile Profile) : base(Profile, SETTING_ID, SETTING_NO) 
        { 
        }
    }

    public class Mx5SettingBarcodeConfig1Ex : Mx5SettingBarcodeConfig
    {
        public const UInt16 SETTING_ID = 0x5410;
        public const UInt16 SETTING_NO = 0;

        public Mx5SettingBarcodeConfig1Ex(Mx5BL3Profile Profile) : base(Profile, SETTING_ID, SETTING_NO) 
        { 
        }
    }

    public class Mx5SettingBarcodeConfig2Ex : Mx5SettingBarcodeConfig
    {
        public const UInt16 SETTING_ID = 0x5411;
        public const UInt16 SETTING_NO = 0;

        public Mx5SettingBarcodeConfig2Ex(Mx5BL3Profile Profile) : base(Profile, SETTING_ID, SETTING_NO) 
        { 
        }
    }
}
