/*
 * Models which RFID card standards a reader reads, as four fixed card entries whose enabled ones
 * are packed as 4-byte records. The constructor seeds every type as disabled, then walks the
 * profile bytes and enables each type it finds, with that record's delay. After a caller toggles
 * ENABLED or DELAY through CARDS, Refresh must run to rebuild BYTES before GetProfile reflects the
 * edit.
 */
using System;
using System.Collections.Generic;

using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5SettingRfidCard
    {
        /*
         * 0x01 = ISO14443A
         * 0x02 = ISO14443B
         * 0x03 = ISO15693
         * 0x04 = ISO18092
         */
        public const byte ISO14443A = 0x01;
        public const byte ISO14443B = 0x02;
        public const byte ISO15693 = 0x03;
        public const byte ISO18092 = 0x04;

        private byte type;
        private byte delay;

        /// <summary>
        /// These are never assigned, so the two trailing record bytes are always zero, even when
        /// parsed bytes held other values.
        /// </summary>
        private byte rfu1;
        private byte rfu2;

        private bool enabled;
        private string name;

        /// <summary>
        /// Parses the 4-byte record at offset but reads only type and delay, and a card found in
        /// the bytes counts as enabled. Example: a record starting 0x03, 0x05 gives ISO15693 with
        /// delay 5.
        /// </summary>
        public Mx5SettingRfidCard(byte[] bytes, int offset) {
            type = bytes[offset];
            delay = bytes[offset + 1];
            name = GetName(type);

            enabled = true;
        }

        /// <summary>
        /// Default entry for a type absent from the profile: disabled, with delay 1.
        /// </summary>
        public Mx5SettingRfidCard(byte type) {
            this.type = type;
            delay = 0x01;
            name = GetName(type);

            enabled = false;
        }

        public byte TYPE {
            get {
                return type;
            }
        }

        public byte DELAY {
            get {
                return delay;
            }
            set {
                delay = value;
            }
        }

        public string NAME {
            get {
                return GetName(type);
            }
        }

        public bool ENABLED {
            get {
                return enabled;
            }
            set {
                enabled = value;
            }
        }

        public byte[] BYTES {
            get {
                byte[] val = new byte[4];
                val[0] = type;
                val[1] = delay;
                val[2] = rfu1;
                val[3] = rfu2;

                return val;
            }
        }

        /// <summary>
        /// Copies delay and enabled state only when the types match; a card of another type is
        /// ignored.
        /// </summary>
        public void Update(Mx5SettingRfidCard card) {
            if (type == card.TYPE) {
                delay = card.DELAY;
                this.ENABLED = card.ENABLED;
            }
        }

        public static string GetName(byte type)  {
            switch (type) {
                case ISO14443A:
                    return "ISO 14443A";
                case ISO14443B:
                    return "ISO 14443B";
                case ISO15693:
                    return "ISO 15693";
                case ISO18092:
                    return "ISO 18092";
                default:
                    return "UNKNOWN";
            }
        }
    }

    public class Mx5SettingRfidRead : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5303;
        public const ushort SETTING_NO = 0;

        private List<Mx5SettingRfidCard> cards;

        public Mx5SettingRfidRead(Mx5BL3Profile Profile)
            : base(Profile) {
            cards = new List<Mx5SettingRfidCard>();

            cards.Add(new Mx5SettingRfidCard(Mx5SettingRfidCard.ISO14443A));
            cards.Add(new Mx5SettingRfidCard(Mx5SettingRfidCard.ISO14443B));
            cards.Add(new Mx5SettingRfidCard(Mx5SettingRfidCard.ISO15693));
            cards.Add(new Mx5SettingRfidCard(Mx5SettingRfidCard.ISO18092));

            // Steps through 4-byte records. A record of an unknown type matches no seeded card and
            // is dropped, and when a type repeats, the last record's delay stays.
            for (int i = 0; i < BYTES.Length; i += 4) {
                Mx5SettingRfidCard card = new Mx5SettingRfidCard(BYTES, i);
                UpdateCards(card);
            }

            NAME = "RFID read";
        }

        public List<Mx5SettingRfidCard> CARDS {
            get {
                return this.cards;
            }
        }

        public override Mx5BL3Profile GetProfile()  {
            Mx5BL3Profile profile = new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID), new Mx5TLV(0x24, (byte)BYTES.Length, BYTES));
            return profile;
        }

        /// <summary>
        /// Only enabled flags are compared per type, so a differing delay alone returns null. On
        /// the first difference, the new setting's whole byte array is adopted.
        /// </summary>
        public override Mx5Setting Update(Mx5Setting NewSetting) {
            Mx5SettingRfidRead setting = (Mx5SettingRfidRead)NewSetting;
            foreach (Mx5SettingRfidCard newCard in setting.CARDS) {
                foreach (Mx5SettingRfidCard card in cards) {
                    if (card.TYPE == newCard.TYPE && card.ENABLED != newCard.ENABLED) {
                        BYTES = setting.BYTES;
                        foreach (Mx5SettingRfidCard adopted in setting.CARDS) UpdateCards(adopted);
                        return setting;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds BYTES from the enabled cards in list order. Example: ISO14443A and ISO15693
        /// enabled with delay 1 give 01 01 00 00 03 01 00 00.
        /// </summary>
        public override void Refresh() {
            BYTES = new byte[0];
            foreach (Mx5SettingRfidCard card in cards) {
                if (card.ENABLED) {
                    byte[] newBYTES = new byte[BYTES.Length + 4];
                    Array.Copy(BYTES, newBYTES, BYTES.Length);
                    Array.Copy(card.BYTES, 0, newBYTES, BYTES.Length, 4);
                    BYTES = newBYTES;
                }                
            }
        }

        private void UpdateCards(Mx5SettingRfidCard card) {
            foreach (Mx5SettingRfidCard temp in cards) {
                if (temp.TYPE == card.TYPE) temp.Update(card);
            }
        }
    }
}
