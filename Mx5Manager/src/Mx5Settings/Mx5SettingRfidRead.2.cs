/*
 * Models which RFID card standards are read and with what delay. Each Mx5SettingRfidCard is a
 * four-byte record of type, delay and two reserved bytes. The setting starts with one disabled
 * card per known standard. It then merges every record found in the payload, and each merged
 * record enables its card and sets its delay. Edits go to the card objects; Refresh rebuilds BYTES
 * from the enabled cards only, and GetProfile emits whatever BYTES holds at that moment.
 */
using System;
using System.Collections.Generic;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5SettingRfidCard
    {
        public const Byte ISO14443A = 1;
        public const Byte ISO14443B = 2;
        public const Byte ISO15693 = 3;
        public const Byte ISO18092 = 4;

        private Byte type;
        private Byte delay;
        private Byte rfu1;
        private Byte rfu2;
        private Boolean enabled;
        private String name;

        /// <summary>
        /// A card built from payload bytes counts as enabled, since Refresh writes only enabled
        /// cards; only type and delay are read, so the reserved bytes start as zero.
        /// </summary>
        public Mx5SettingRfidCard(Byte[] bytes, Int32 offset)
        {
            type = bytes[offset];
            delay = bytes[offset + 1];

            name = GetName(type);
            
            enabled = true;
        }

        /// <summary>
        /// Default cards are disabled with delay 1, so they stay out of the payload until enabled.
        /// </summary>
        public Mx5SettingRfidCard(Byte type)
        {
            this.type = type;
            delay = 1;
            name = GetName(type);
            enabled = false;
        }

        public Byte TYPE
        {
            get
            {
                return type;
            }
        }

        public Byte DELAY
        {
            get
            {
                return delay;
            }

            set
            {
                delay = value;
            }
        }

        public String NAME
        {
            get
            {
                return GetName(type);
            }
        }

        public Boolean ENABLED
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        public Byte[] BYTES
        {
            get
            {
                // The reserved bytes are never assigned in this class, so records are written with
                // zeros in those two places.
                return new Byte[4] { type, delay, rfu1, rfu2 };
            }
        }

        public void Update(Mx5SettingRfidCard card)
        {
            // A card of another type is ignored.
            if (this.type == card.TYPE)
            {
                this.delay = card.DELAY;
                this.ENABLED = card.ENABLED;
            }
        }

        public static String GetName(Byte type)
        {
            switch (type)
            {
                case ISO14443A: return "ISO 14443A";
                case ISO14443B: return "ISO 14443B";
                case ISO15693: return "ISO 15693";
                case ISO18092: return "ISO 18092";
                default: return "UNKNOWN";
            }
        }
    }

    [Serializable]
    public class Mx5SettingRfidRead : Mx5Setting
    {
        public const UInt16 SETTING_ID = 0x5303;
        public const UInt16 SETTING_NO = 0x0000;
        public const UInt16 SSID = SETTING_ID, SINDEX = SETTING_NO;

        private List<Mx5SettingRfidCard> cards;

        public Mx5SettingRfidRead(Mx5BL3Profile Profile)
            : base(Profile)
        {
            cards = new List<Mx5SettingRfidCard>();
            cards.Add(new Mx5SettingRfidCard((Byte)Mx5SettingRfidCard.ISO14443A));
            cards.Add(new Mx5SettingRfidCard((Byte)Mx5SettingRfidCard.ISO14443B));
            cards.Add(new Mx5SettingRfidCard((Byte)Mx5SettingRfidCard.ISO15693));
            cards.Add(new Mx5SettingRfidCard((Byte)Mx5SettingRfidCard.ISO18092));

            // The loop steps by four but reads only the first two bytes of each record, so a
            // payload length of 4n+1 makes the second read throw IndexOutOfRangeException; a
            // record whose type matches no default card is dropped by UpdateCards.
            for (Int32 i = 0; i < BYTES.Length; i += 4)
            {
                Mx5SettingRfidCard card = new Mx5SettingRfidCard(BYTES, i);
                UpdateCards(card);
            }

            NAME = "RFID read";
        }

        public List<Mx5SettingRfidCard> CARDS
        {
            get
            {
                return cards;
            }
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile
            (
                new Mx5BL3ProfileID(SETTING_ID),
                new Mx5TLV(0x24, (Byte)BYTES.Length, BYTES)
            );
        }

        /// <summary>
        /// A change in enabled state, or in the delay of an enabled card, counts; otherwise returns
        /// null and the payload is not copied.
        /// </summary>
        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingRfidRead rfid = (Mx5SettingRfidRead)NewSetting;
            foreach (Mx5SettingRfidCard rfidCard in rfid.CARDS)
            {
                foreach (Mx5SettingRfidCard card in cards)
                {
                    // Cards are paired by type, so their order in the two lists does not matter;
                    // for example, both enabled with delays 1 and 3 counts as a change, while both
                    // disabled with different delays does not.
                    if (card.TYPE == rfidCard.TYPE && (card.ENABLED != rfidCard.ENABLED
                        || (rfidCard.ENABLED && card.DELAY != rfidCard.DELAY)))
                    {
                        BYTES = rfid.BYTES;

                        return rfid;
                    }
                }
            }

            return null;
        }

        public override void Refresh()
        {
            // Records follow list order, ISO 14443A, 14443B, 15693, 18092; with 14443A and 15693
            // enabled, BYTES ends up as eight bytes with the 14443A record first.
            BYTES = new Byte[0];

            foreach (Mx5SettingRfidCard card in cards)
            {
                if (card.ENABLED)
                {
                    Byte[] new_bytes = new Byte[BYTES.Length + 4];
                    Array.Copy(BYTES, new_bytes, BYTES.Length);
                    Array.Copy(card.BYTES, 0, new_bytes, BYTES.Length, 4);
                    BYTES = new_bytes;
                }
            }
        }

        private void UpdateCards(Mx5SettingRfidCard card)
        {
            foreach (Mx5SettingRfidCard c in cards)
            {
                // Every list entry of the same type is updated, though the constructor adds each
                // type only once.
                if (c.TYPE == card.TYPE)
                {
                    c.Update(card);
                }
            }
        }
    }
}
