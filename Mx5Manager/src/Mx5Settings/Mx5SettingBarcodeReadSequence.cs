/*
 * Groups the barcode configurations that make up one read sequence: the one whose setting ID
 * equals the sequence ID, plus the one its chain ID names when that ID differs. It exposes their
 * register entries as one list and a single delay. Refresh pushes that delay into each
 * configuration and has each one rebuild its bytes. Every setting passed in is cast to
 * Mx5SettingBarcodeConfig without a check.
 */
using System;
using System.Collections.Generic;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingBarcodeReadSequence
    {
        /// <summary>
        /// Null when no configuration matches the sequence ID.
        /// </summary>
        private List<Mx5Setting> Settings;
        private UInt16 ReadSequence;
        private byte delay;
        private UInt16 ChainId;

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
            get { return this.ChainId; }
            set { this.ChainId = value; }
        }

        public bool ENABLE
        {
            get
            {
                // A sequence counts as enabled when its chain ID differs from its own ID.
                return (ID == CHAIN_ID ? false : true);
            }
            set
            {
                if (value)
                {
                    if (CHAIN_ID == ID)
                        CHAIN_ID = 0;
                }
                else
                    CHAIN_ID = ID;
            }
        }
        
        public byte DELAY 
        {
            get { return this.delay; }
            set { this.delay = value; }
        }

        /// <summary>
        /// Built anew on each read by joining the configurations' lists. The entries are the
        /// configurations' own objects, so changing one changes that configuration.
        /// </summary>
        public List<Mx5SettingBarcodeRegVal> REGVALS
        {
            get 
            {
                List<Mx5SettingBarcodeRegVal> RegVals = null;

                if (Settings != null)
                {                    
                    foreach (Mx5Setting Setting in Settings)
                    {
                        Mx5SettingBarcodeConfig SettingBarcodeConfig = (Mx5SettingBarcodeConfig)Setting;
                        foreach (Mx5SettingBarcodeRegVal RegVal in SettingBarcodeConfig.REGVALS)
                        {
                            if (RegVals == null)
                                RegVals = new List<Mx5SettingBarcodeRegVal>();
                            RegVals.Add(RegVal);
                        }
                    }
                }
                return RegVals;
            }
        }

        /// <summary>
        /// Sets the value of the first entry with a matching register number, in whichever
        /// configuration holds it; unmatched registers are ignored.
        /// </summary>
        public void Update(Mx5SettingBarcodeRegVal RegVal)
        {
            if (REGVALS != null)
            {
                foreach (Mx5SettingBarcodeRegVal NewRegVal in REGVALS)
                {
                    if (RegVal.REG == NewRegVal.REG)
                    {
                        if (NewRegVal.VAL != RegVal.VAL)
                        {
                            NewRegVal.VAL = RegVal.VAL;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Each configuration takes the delay before its Refresh, so the rebuilt bytes contain it.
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
        /// Follows at most one chain link. Example: for sequence 0x5400 whose configuration has
        /// chain ID 0x5401, the list holds the 0x5400 and 0x5401 configurations and the delay comes
        /// from 0x5401. With chain ID 0x5400, only that configuration is kept and its own delay is
        /// used.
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
                    delay = ((Mx5SettingBarcodeConfig)BarcodeSetting).DELAY;
                    ChainId = ((Mx5SettingBarcodeConfig)BarcodeSetting).CHAIN_ID;

                    if (((Mx5SettingBarcodeConfig)BarcodeSetting).ID != ((Mx5SettingBarcodeConfig)BarcodeSetting).CHAIN_ID)
                    {
                        foreach (Mx5Setting NextBarcodeSetting in BarcodeSettings)
                        {
                            if (((Mx5SettingBarcodeConfig)BarcodeSetting).CHAIN_ID == ((Mx5SettingBarcodeConfig)NextBarcodeSetting).ID)
                            {
                                Settings.Add(NextBarcodeSetting);
                                delay = ((Mx5SettingBarcodeConfig)NextBarcodeSetting).DELAY;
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
