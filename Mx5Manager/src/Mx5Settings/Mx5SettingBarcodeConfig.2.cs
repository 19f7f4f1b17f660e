/*
 * Models barcode-configuration profiles. A profile's bytes start with a three-byte header, a
 * 16-bit chain id and a delay byte, followed by three-byte register records, each a 16-bit
 * register and a value byte. Mx5SettingBarcodeConfig parses these into objects next to the raw
 * BYTES. Edits go to the objects, and Refresh rebuilds BYTES from them before GetProfile is
 * called. Four subclasses fix the setting ids. Mx5SettingBarcodeReadSequence picks a config by id,
 * follows its chain id to a second config, exposes their combined registers, and pushes its delay
 * back into both on Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    /// <summary>
    /// The three-byte header. Bytes 0-1 are the id in BitConverter order and byte 2 is the value;
    /// on a little-endian machine {0x00, 0x54, 0x05} gives ID 0x5400 and VAL 5.
    /// </summary>
    [Serializable]
    public class Mx5SettingBarcodeIdVal
    {
        private UInt16 Id;
        private Byte Val;

        /// <summary>
        /// Reads only the first three bytes and throws if the array is shorter.
        /// </summary>
        public Mx5SettingBarcodeIdVal(Byte[] IdVal)
        {
            Id = BitConverter.ToUInt16(IdVal, 0);
            Val = IdVal[2];
        }
        public Mx5SettingBarcodeIdVal(UInt16 Id, Byte Val)
        {
            this.Id = Id;
            this.Val = Val;
        }
        public UInt16 ID
        {
            get { return Id; }
        }
        public Byte VAL
        {
            set { Val = value; }
            get { return Val; }
        }
        /// <summary>
        /// Builds a new array on each call, so writing to the returned array does not change this
        /// object.
        /// </summary>
        public Byte[] BYTES
        {
            get
            {
                Byte[] Val = new Byte[3];
                Array.Copy(BitConverter.GetBytes(Id), Val, 2);
                Val[2] = this.Val;
                return Val;
            }
        }
    }

    /// <summary>
    /// One register record. Enable is derived from Val only in the constructors; setting VAL later
    /// does not update ENABLE, and BYTES encodes only Reg and Val, never Name or Enable.
    /// </summary>
    [Serializable]
    public class Mx5SettingBarcodeRegVal
    {
        private UInt16 Reg;
        private Byte Val;
        private Boolean Enable;
        private String Name;
        /// <summary>
        /// Maps a register number to its display name; any number not listed gives "UNKNOWN".
        /// </summary>
        public static String GetName(UInt16 Reg)
        {
            switch (Reg)
            {
                case 0x0050: return "Aztec";
                case 0x006F: return "Codabar";
                case 0x00F7: return "Code 11";
                case 0x006D: return "Code 128";
                case 0x006B: return "Code 39";
                case 0x0049: return "Code 39 ASCII";
                case 0x006C: return "Code 93";
                case 0x0019: return "Data Matrix";
                case 0x004C: return "GS1 DataBar";
                case 0x006E: return "Interleaved 2 of 5";
                case 0x00CF: return "Macro PDF 417";
                case 0x000B: return "Matrix 2 of 5";
                case 0x0047: return "Maxicode";
                case 0x004F: return "MSI Plessey";
                case 0x000A: return "NEC 2 of 5";
                case 0x0029: return "PDF 417";
                case 0x00F8: return "Pharmacode";
                case 0x002B: return "QR Code";
                case 0x001A: return "Straight 2 of 5";
                case 0x000C: return "Telepen";
                case 0x0085: return "Trioptik Code";
                case 0x006A: return "UPC/EAN/JAN";
                case 0x00A8: return "Bypass Exposure";
                case 0x00A9: return "Bypass Gain";
                case 0x00D1: return "AGC Mode";
                default: return "UNKNOWN";
            }
        }

        /// <summary>
        /// Reads three bytes starting at offset and throws if fewer than three remain.
        /// </summary>
        public Mx5SettingBarcodeRegVal(Byte[] bytes, int offset)
        {
            Reg = BitConverter.ToUInt16(bytes, offset);
            Val = bytes[offset + 2];
            Name = GetName(Reg);
            Enable = (Val != 0x00);
        }

        public Mx5SettingBarcodeRegVal(UInt16 Reg, Byte Val)
        {
            this.Reg = Reg;
            this.Val = Val;
            Name = GetName(Reg);
            Enable = (Val != 0x00);
        }

        /// <summary>
        /// A caller-supplied name replaces the GetName lookup.
        /// </summary>
        public Mx5SettingBarcodeRegVal(UInt16 Reg, Byte Val, String Name)
        {
            this.Reg = Reg;
            this.Val = Val;
            this.Name = Name;
            Enable = (Val != 0x00);
        }
        public UInt16 REG
        {
            get { return Reg; }
        }

        public Byte VAL
        {
            set { Val = value; }
            get { return Val; }
        }

        public String NAME
        {
            set { Name = value; }
            get { return Name; }
        }

        public Boolean ENABLE
        {
            set { Enable = value; }
            get { return Enable; }
        }

        public Byte[] BYTES
        {
            get
            {
                Byte[] Val = new Byte[3];
                Array.Copy(BitConverter.GetBytes(Reg), Val, 2);
                Val[2] = this.Val;
                return Val;
            }
        }
    }
    /// <summary>
    /// A barcode configuration whose raw BYTES are mirrored by a parsed header (IdVal) and a
    /// register list (RegVals).
    /// </summary>
    [Serializable]
    public class Mx5SettingBarcodeConfig: Mx5Setting
    {
        /// <summary>
        /// Returned by ID and used as the profile id in GetProfile.
        /// </summary>
        private UInt16 SettingID;
        private UInt16 SettingNO;

        // [note]  ID and Val
        private Mx5SettingBarcodeIdVal IdVal;
        /// <summary>
        /// Left null rather than empty when the profile carries no records after the header.
        /// </summary>
        private List<Mx5SettingBarcodeRegVal> RegVals;

        public Mx5SettingBarcodeConfig(Mx5BL3Profile Profile, UInt16 SettingID, UInt16 SettingNO)
            : base(Profile)
        {
            this.SettingID = SettingID;
            this.SettingNO = SettingNO;

            // A non-empty profile must hold at least the three header bytes, or the header
            // constructor throws.
            if (Profile.VAL.L > 0)
            {
                IdVal = new Mx5SettingBarcodeIdVal(Profile.VAL.V);
            
                RegVals = null;
                // Starts after the header and consumes three bytes per record; 9 bytes give
                // records at offsets 3 and 6. A trailing partial record makes the record
                // constructor throw.
                for (int i = 3; i < Profile.VAL.V.Length; )
                {
                    Mx5SettingBarcodeRegVal RegVal = new Mx5SettingBarcodeRegVal(Profile.VAL.V, i);
                    if (RegVal != null)
                    {
                        if (RegVals == null)
                        {
                            RegVals = new List<Mx5SettingBarcodeRegVal>();
                        }
                        RegVals.Add(RegVal);
                        i += 3;
                    }
                }
            }
            else
            {
                // With no bytes, IdVal stays null, so DELAY, CHAIN_ID, Update(Byte) and Refresh
                // all need a non-empty profile.
                IdVal = null;
                RegVals = null;
            }

            NAME = "BARCODE config";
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
            // Reads the current BYTES, so Refresh must run first for edits to the header or
            // records to appear here. The length is cast to Byte.
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SettingID), new Mx5TLV(36, (Byte)BYTES.Length, BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingBarcodeConfig NewBarcodeConfig = (Mx5SettingBarcodeConfig)NewSetting;

            // Compares the raw byte arrays by length and content. Only BYTES is replaced; IdVal
            // and RegVals keep the values parsed at construction.
            if (!NewBarcodeConfig.BYTES.SequenceEqual(BYTES))
            {
                BYTES = NewBarcodeConfig.BYTES;
                return NewBarcodeConfig;
            }

            return null;
        }

        /// <summary>
        /// Concatenates the header and then each record in list order, growing the array by three
        /// bytes per record; a header with two records gives 9 bytes.
        /// </summary>
        public override void Refresh()
        {
            Byte[] TmpBytes = IdVal.BYTES;
            if (RegVals != null)
            {
                foreach (Mx5SettingBarcodeRegVal RegVal in RegVals)
                {
                    if (TmpBytes == null)
                    {
                        TmpBytes = RegVal.BYTES;
                    }
                    else
                    {
                        Byte[] NewTmpBytes = new Byte[TmpBytes.Length + 3];
                        Array.Copy(TmpBytes, NewTmpBytes, TmpBytes.Length);
                        Array.Copy(RegVal.BYTES, 0, NewTmpBytes, TmpBytes.Length, 3);
                        TmpBytes = NewTmpBytes;
                    }
                }
            }
            base.BYTES = TmpBytes;
        }

        /// <summary>
        /// The header's value byte.
        /// </summary>
        public Byte DELAY
        {
            set { IdVal.VAL = value; }
            get { return IdVal.VAL; }
        }

        /// <summary>
        /// The header's id, read from the first two bytes of the profile.
        /// </summary>
        public UInt16 CHAIN_ID
        {
            get { return IdVal.ID; }
        }

        /// <summary>
        /// Sets the value on the first record with the same register. A register not present is
        /// ignored, and ENABLE is left unchanged.
        /// </summary>
        public void Update(Mx5SettingBarcodeRegVal RegVal)
        {
            if (RegVals != null)
            {
                foreach (Mx5SettingBarcodeRegVal Reg in RegVals)
                {
                    if (RegVal.REG == Reg.REG)
                    {
                        Reg.VAL = RegVal.VAL;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the delay only when the header id equals this config's own id. Example: config
        /// 0x5400 with header id 0x5400 stores the delay; with header id 0x5410 or 0 it stores 0.
        /// </summary>
        public void Update(Byte delay)
        {
            if (IdVal.ID == ID)
            {
                DELAY = delay;
            }
            else
            {
                DELAY = 0;
            }
        }
    }

    /// <summary>
    /// The four subclasses each only bind a fixed setting id (0x5400, 0x5401, 0x5410, 0x5411) with
    /// number 0.
    /// </summary>
    [Serializable]
    public class Mx5SettingBarcodeConfig1: Mx5SettingBarcodeConfig
    {
        public const UInt16 SETTING_ID = 0x5400;
        public const UInt16 SETTING_NO = 0x00;

        public Mx5SettingBarcodeConfig1(Mx5BL3Profile Profile)
            : base(Profile, SETTING_ID, SETTING_NO)
        {
        }
    }

    [Serializable]
    public class Mx5SettingBarcodeConfig2 : Mx5SettingBarcodeConfig
    {
        public const UInt16 SETTING_ID = 0x5401;
        public const UInt16 SETTING_NO = 0x00;

        public Mx5SettingBarcodeConfig2(Mx5BL3Profile Profile)
            : base(Profile, SETTING_ID, SETTING_NO)
        {
        }
    }

    [Serializable]
    public class Mx5SettingBarcodeConfig1Ex : Mx5SettingBarcodeConfig
    {
        public const UInt16 SETTING_ID = 0x5410;
        public const UInt16 SETTING_NO = 0x00;

        public Mx5SettingBarcodeConfig1Ex(Mx5BL3Profile Profile)
            : base(Profile,  SETTING_ID, SETTING_NO)
        {
        }
    }

    [Serializable]
    public class Mx5SettingBarcodeConfig2Ex : Mx5SettingBarcodeConfig
    {
        public const UInt16 SETTING_ID = 0x5411;
        public const UInt16 SETTING_NO = 0x00;

        public Mx5SettingBarcodeConfig2Ex(Mx5BL3Profile Profile)
            : base(Profile, SETTING_ID, SETTING_NO)
        {

        }
    }

    /// <summary>
    /// A read sequence made of a primary config and at most one chained config, with a shared delay
    /// and chain id.
    /// </summary>
    [Serializable]
    public class Mx5SettingBarcodeReadSequence
    {
        /// <summary>
        /// Read sequences one to four map to the four config setting ids.
        /// </summary>
        public const UInt16 FIRST_READ_SEQ_SSID = Mx5SettingBarcodeConfig1.SETTING_ID, FIRST_READ_SEQ_SINDEX = Mx5SettingBarcodeConfig1.SETTING_NO;
        public const UInt16 SECOND_READ_SEQ_SSID = Mx5SettingBarcodeConfig2.SETTING_ID, SECOND_READ_SEQ_SINDEX = Mx5SettingBarcodeConfig2.SETTING_NO;
        public const UInt16 THIRD_READ_SEQ_SSID = Mx5SettingBarcodeConfig1Ex.SETTING_ID, THIRD_READ_SEQ_SINDEX = Mx5SettingBarcodeConfig1Ex.SETTING_NO;
        public const UInt16 FOURTH_READ_SEQ_SSID = Mx5SettingBarcodeConfig2Ex.SETTING_ID, FOURTH_READ_SEQ_SINDEX = Mx5SettingBarcodeConfig2Ex.SETTING_NO;
        /// <summary>
        /// The primary config and, when found, the config its chain id points to; null when no
        /// config has the requested id.
        /// </summary>
        List<Mx5Setting> Settings;
        UInt16 ReadSequence;
        Byte delay;
        UInt16 ChainId;

        /// <summary>
        /// GetSettings also fills delay and ChainId as a side effect.
        /// </summary>
        public Mx5SettingBarcodeReadSequence(UInt16 ReadSequence, List<Mx5Setting> BarcodeSettings)
        {
            this.ReadSequence = ReadSequence;
            Settings = GetSettings(ReadSequence, BarcodeSettings);
        }

        public UInt16 ID
        {
            get { return ReadSequence; }
        }

        public UInt16 CHAIN_ID
        {
            set { ChainId = value; }
            get { return ChainId; }
        }

        /// <summary>
        /// The setter stores the sequence's own id for true and 0 for false; the getter reports
        /// true for any chain id but 0.
        /// </summary>
        public Boolean ENABLE
        {
            set
            {
                if (value)
                {
                    CHAIN_ID = ID;
                }
                else
                {
                    CHAIN_ID = 0x0000;
                }
            }

            get
            {
                return (CHAIN_ID != 0x0000);
            }
        }

        public Byte DELAY
        {
            set { delay = value; }
            get { return delay; }
        }

        /// <summary>
        /// Primary records come first, then chained ones. These are the configs' own record
        /// objects, so changing them changes the configs. Returns null when neither config has
        /// records.
        /// </summary>
        public List<Mx5SettingBarcodeRegVal> REGVALS
        {
            get
            {
                List<Mx5SettingBarcodeRegVal> RegVals = null;
                if (Settings != null)
                {
                    foreach (Mx5SettingBarcodeConfig Config in Settings)
                    {
                        // A config holding only its header has no register list.
                        if (Config.REGVALS == null)
                        {
                            continue;
                        }
                        foreach (Mx5SettingBarcodeRegVal RegVal in Config.REGVALS)
                        {
                            if (RegVals == null)
                            {
                                RegVals = new List<Mx5SettingBarcodeRegVal>();
                            }
                            RegVals.Add(RegVal);
                        }
                    }
                }
                return RegVals;
            }
        }

        /// <summary>
        /// Writes through to the owning config's record; Refresh is then needed to rebuild that
        /// config's BYTES.
        /// </summary>
        public void Update(Mx5SettingBarcodeRegVal RegVal)
        {
            List<Mx5SettingBarcodeRegVal> RegVals = REGVALS;
            if (RegVals != null)
            {
                foreach (Mx5SettingBarcodeRegVal Reg in RegVals)
                {
                    if (RegVal.REG == Reg.REG)
                    {
                        if (Reg.VAL != RegVal.VAL)
                        {
                            Reg.VAL = RegVal.VAL;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the sequence delay into each config and then rebuilds its bytes. Example: primary
        /// 0x5400 with header id 0x5410, chained 0x5410 with header id 0x5410 and delay 7: the
        /// primary gets 0 and the chained config gets 7.
        /// </summary>
        public void Refresh()
        {
            if (Settings != null)
            {
                foreach (Mx5Setting Setting in Settings)
                {
                    ((Mx5SettingBarcodeConfig)Setting).Update(delay);
                    Setting.Refresh();
                }
            }
        }

        /// <summary>
        /// Every element of BarcodeSettings is cast to Mx5SettingBarcodeConfig, so any other
        /// setting type throws InvalidCastException. The first config whose ID matches is taken.
        /// </summary>
        private List<Mx5Setting> GetSettings(UInt16 ReadSequence, List<Mx5Setting> BarcodeSettings)
        {
            List<Mx5Setting> Settings = null;
            if (BarcodeSettings != null)
            {
                Mx5Setting BarcodeSetting = null;
                foreach (Mx5Setting Setting in BarcodeSettings)
                {
                    if (ReadSequence == ((Mx5SettingBarcodeConfig)Setting).ID)
                    {
                        BarcodeSetting = Setting;
                        break;
                    }
                }

                if (BarcodeSetting != null)
                {
                    Settings = new List<Mx5Setting>();
                    Settings.Add(BarcodeSetting);
                    // The delay starts with the primary config's value and is replaced by the
                    // chained config's value when one is found; the chain id is the primary's.
                    delay = ((Mx5SettingBarcodeConfig)BarcodeSetting).DELAY;
                    ChainId = ((Mx5SettingBarcodeConfig)BarcodeSetting).CHAIN_ID;

                    // A config whose header id equals its own id is unchained. Otherwise the chain
                    // is followed one step only, to the first config with that id.
                    if (((Mx5SettingBarcodeConfig)BarcodeSetting).ID != ((Mx5SettingBarcodeConfig)BarcodeSetting).CHAIN_ID)
                    {
                        foreach (Mx5Setting Setting in BarcodeSettings)
                        {
                            if (((Mx5SettingBarcodeConfig)BarcodeSetting).CHAIN_ID == ((Mx5SettingBarcodeConfig)Setting).ID)
                            {
                                Settings.Add(Setting);
                                delay = ((Mx5SettingBarcodeConfig)Setting).DELAY;
                                break;
                            }
                        }
                    }
                }
            }
            
            return Settings;
        }
        
    }
}
