/*
 * Edits profile setting 0x5200, a 12-byte value holding three 4-byte track records. Each
 * Mx5MsrTrack copies its record out of BYTES, so edits made through GetTrack or SetTrack stay in
 * the track objects until Refresh copies all three back in slot order. GetOrder reads the stored
 * track numbers slot by slot. SetOrder rebuilds BYTES with the records rearranged to match a given
 * order. Update replaces BYTES when the contents differ and rebuilds the track objects from it.
 */
using System;
using System.Linq;
using DraveDor.Mx5Profile;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public class Mx5MsrTrackOrder
    {
        int[] Tn;

        public Mx5MsrTrackOrder(int T1 , int T2 , int T3 )
        {
            // Holds zero-based track numbers in slot order.
            Tn = new int[3] { T1, T2, T3 };
        }

        public int[] ORDER
        {
            get { return Tn; }
            
        }
        public override string ToString()
        {
            // Printed one-based, so {0,1,2} prints "1, 2, 3".
            return (Tn[0] + 1).ToString() +", "+ (Tn[1] + 1).ToString() + ", " + (Tn[2] + 1).ToString();
        }

        /// <summary>
        /// Element-wise comparison of the three numbers; order must not be null.
        /// </summary>
        public bool Equal(Mx5MsrTrackOrder order)
        {
            return ((this.Tn[0] == order.ORDER[0]) &&
                    (this.Tn[1] == order.ORDER[1]) &&
                    (this.Tn[2] == order.ORDER[2]));
        }
    }

    /// <summary>
    /// One 4-byte track record: track number (0..2), enable bits (0x01 SS, 0x02 ES, 0x04 CR),
    /// start sentinel, end sentinel.
    /// </summary>
    [Serializable]
    public class Mx5MsrTrack
    {
        byte[] bytes = new byte[4];

        public Mx5MsrTrack(byte[] bytes, int offset)
        {
            // Copies rather than references, so offset+4 must lie within the source, and changes
            // reach the setting only through Refresh.
            Array.Copy(bytes, offset, this.bytes, 0, 4);
        }

        public int TRACK_NUM
        {
            get { return bytes[0]; }
        }

        public byte[] BYTES
        {
            get { return bytes; }
        }

        public bool SS_ENABLE
        {
            get { return (bytes[1] & 0x01) != 0; }
            set { SetFlag(0x01, value); }
        }

        public bool ES_ENABLE
        {
            get { return (bytes[1] & 0x02) != 0; }
            set { SetFlag(0x02, value); }
        }

        public bool CR_ENABLE
        {
            get { return (bytes[1] & 0x04) != 0; }
            set { SetFlag(0x04, value); }
        }

        public char SS
        {
            get { return Convert.ToChar(bytes[2]); }
            // Convert.ToByte throws OverflowException for characters above 255.
            set { bytes[2] = Convert.ToByte(value); }
        }

        public char ES
        {
            get { return Convert.ToChar(bytes[3]); }
            set { bytes[3] = Convert.ToByte(value); }
        }

        void SetFlag(byte bit, bool on)
        {
            // Example: bytes[1] 0x07 with bit 0x02 cleared becomes 0x05.
            bytes[1] = (byte)(on ? (bytes[1] | bit) : (bytes[1] & ~bit));
        }
    }

    [Serializable]
    public class Mx5SettingMsrRead : Mx5Setting
    {
        public const ushort SETTING_ID = 0x5200;
        public const ushort SETTING_NO = 0;
        public const ushort SSID = SETTING_ID, SINDEX = SETTING_NO;
        Mx5MsrTrack[] tracks;
        
        public Mx5SettingMsrRead(Mx5BL3Profile Profile)
            :base(Profile)
        {
            // BYTES must hold at least 12 bytes.
            tracks = new Mx5MsrTrack[3] { new Mx5MsrTrack(this.BYTES, 0), 
                                          new Mx5MsrTrack(this.BYTES, 4),
                                          new Mx5MsrTrack(this.BYTES, 8)};
            this.NAME = "MSR Reading";
        }

        public override Mx5BL3Profile GetProfile()
        {
            return new Mx5BL3Profile(new Mx5BL3ProfileID(SETTING_ID),new Mx5TLV(0x24,(byte)BYTES.Length,BYTES));
        }

        public override Mx5Setting Update(Mx5Setting NewSetting)
        {
            Mx5SettingMsrRead newSetting = (Mx5SettingMsrRead)NewSetting;

            if (newSetting.BYTES.SequenceEqual(this.BYTES))
            {
                return null;
            }
            else
            {
                // The incoming array is shared, not copied, so a later Refresh here also writes
                // into it. The tracks are rebuilt so they match the new bytes.
                this.BYTES = newSetting.BYTES;
                tracks = new Mx5MsrTrack[3] { new Mx5MsrTrack(this.BYTES, 0), 
                                              new Mx5MsrTrack(this.BYTES, 4),
                                              new Mx5MsrTrack(this.BYTES, 8)};
                return newSetting;
            }
            
        }

        public Mx5MsrTrack GetTrack(int num)
        {
            // Returns the first slot whose record has that number. Returns null for 3 and above,
            // or when no record matches.
            if (num < 3)
            {
                for (int n = 0; n < 3; n++)
                {
                    if (tracks[n].TRACK_NUM == num)
                    {
                        return tracks[n];
                    }
                }
            }
            return null;
        }

        public Mx5MsrTrackOrder GetOrder()
        {
            // Reports the track numbers in the order the records are stored.
            return new Mx5MsrTrackOrder(tracks[0].TRACK_NUM,tracks[1].TRACK_NUM,tracks[2].TRACK_NUM);
        }

        public void SetOrder(Mx5MsrTrackOrder NewOrder)
        {
            // For each requested number in turn, copies every record carrying it, taking any
            // unrefreshed track edits along. Example: records numbered 0,1,2 with order (2,0,1)
            // give record 2, record 0, record 1. The order must name each stored number exactly
            // once: a missing number leaves zero bytes, and extra matches overrun the 12-byte
            // buffer and throw.
            byte[] NewOrderBytes = new byte[12];
            int offset = 0;

            for (int n = 0; n < 3; n++)
            {
                for (int n1 = 0; n1 < 3; n1++)
                {
                    if (tracks[n1].TRACK_NUM == NewOrder.ORDER[n])
                    {
                        Array.Copy(tracks[n1].BYTES, 0, NewOrderBytes, offset, 4);
                        offset += 4;
                    }

                }
            }
            this.BYTES = NewOrderBytes;
            tracks = new Mx5MsrTrack[3] { new Mx5MsrTrack(this.BYTES, 0), 
                                          new Mx5MsrTrack(this.BYTES, 4),
                                          new Mx5MsrTrack(this.BYTES, 8)};


        }

        public void SetTrack(Mx5MsrTrack NewTrack)
        {
            for (int n = 0; n < 3; n++)
            {
                // Replaces every slot whose record has the same number with the given object
                // itself, not a copy; with no match, nothing changes. The bytes follow only on
                // Refresh.
                if (tracks[n].TRACK_NUM == NewTrack.TRACK_NUM)
                {
                    tracks[n] = NewTrack;
                }
            }
        }

        public override void Refresh()
        {
            // Slot order decides placement: slot 0 goes to bytes 0 to 3, and so on.
            Array.Copy(tracks[0].BYTES,0,this.BYTES,0,4);
            Array.Copy(tracks[1].BYTES,0,this.BYTES,4,4);            
            Array.Copy(tracks[2].BYTES,0,this.BYTES,8,4);            
        }
    }
}
