using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace DraveDor.Mx5Protocol
{
    /// <summary>
    /// Master of a serial (MX5-K9) unit on the COM port bound to MX5COMM. Requests are the
    /// Mx5SrlPacket frames (AA BB cmd 00 00, or a 48-byte settings block); every reply is
    /// SYNC code len payload crc16(payload), big endian, CRC-16/XMODEM as in crc16.calcCRC.
    /// A settings block travels as a 50-byte payload: 48 data bytes and their CRC.
    /// </summary>
    public class Mx5SrlMaster
    {
        protected const int TIMEOUT = 1000;

        protected Mx5Comm.Mx5Comm mx5Comm;
        private List<byte> rx = new List<byte>();
        protected byte[][] blocks = new byte[4][]; // GEN, MSR, CAM, RFID (BlockTypes - 1)

        public Mx5SrlMaster(Mx5Comm.Mx5Comm mx5Comm)
        {
            this.mx5Comm = mx5Comm;
        }

        public Mx5Comm.Mx5Comm MX5COMM { get { return mx5Comm; } }
        public byte[] GENBLOCK { get { return blocks[0]; } }
        public byte[] MSRBLOCK { get { return blocks[1]; } }
        public byte[] CAMBLOCK { get { return blocks[2]; } }
        public byte[] RFIDBLOCK { get { return blocks[3]; } }

        protected virtual byte[] SYNC { get { return new byte[] { 0xAA, 0xBB }; } }
        protected virtual int HWIDLEN { get { return 3; } }

        #region settings blocks
        /// <summary>
        /// GEN: hwid and its CRC, 10 bytes of module enables/outputs (GEN.LED_ENABLE..RFID_OUTPUT),
        /// 10 bytes of flags (GEN.BT_MASTER_FLAG..). MSR: -, 1 option byte, 3 tracks of 7
        /// (MSR.ISO..SEND_CR), 7 formatting (MSR.OUT_ORDER..GCR). CAM: 15 first sequence,
        /// 15 second sequence, 9 generic. RFID: 8 types/output, 8+8 commands, 8 formatting.
        /// </summary>
        public byte[] parseGenSettings(int idx, int mode)
        {
            return Segment(blocks[0], idx, HWIDLEN + 2, 10, 10);
        }

        public byte[] parseMsrSettings(int idx)
        {
            return Segment(blocks[1], idx, 0, 1, 7, 7, 7, 7);
        }

        public byte[] parseCamSettings(int idx)
        {
            return Segment(blocks[2], idx, 15, 15, 9);
        }

        public byte[] parseRfidSettings(int idx)
        {
            return Segment(blocks[3], idx, 8, 8, 8, 8);
        }

        public byte[] parseHwID()
        {
            byte[] hwid = parseGenSettings(0, 1);
            if (hwid != null)
                Array.Resize(ref hwid, HWIDLEN);
            return hwid;
        }

        static byte[] Segment(byte[] block, int idx, params int[] lengths)
        {
            if (block == null || idx < 0 || idx >= lengths.Length)
                return null;
            int offset = 0;
            for (int i = 0; i < idx; i++)
                offset += lengths[i];
            byte[] segment = new byte[lengths[idx]];
            Buffer.BlockCopy(block, offset, segment, 0, segment.Length);
            return segment;
        }

        /// <summary>
        /// 48 data bytes of a block payload, or null when its inner CRC is wrong.
        /// </summary>
        protected static byte[] Block(byte[] payload)
        {
            if (payload == null || payload.Length != 50 || new crc16().calcCRC(Sub(payload, 0, 48)) != ((payload[48] << 8) | payload[49]))
                return null;
            return Sub(payload, 0, 48);
        }

        protected static byte[] Sub(byte[] data, int offset, int count)
        {
            byte[] sub = new byte[count];
            Buffer.BlockCopy(data, offset, sub, 0, count);
            return sub;
        }
        #endregion

        #region commands (MX5K9BTCMD)
        public virtual void getCurrentSettings()
        {
            blocks = new byte[4][];
            if (Transact(new Mx5SrlPacket().CreateCmdPkt((byte)MX5K9BTCMD.GET_CURR_SETTINGS), (int)MX5K9BTRESP.GEN_BLOCK, out byte[] gen))
            {
                blocks[0] = Block(gen);
                for (int i = 1; i < 4; i++)
                    blocks[i] = Block(Reply((int)MX5K9BTRESP.GEN_BLOCK + i));
            }
        }

        public virtual byte[] getHWID()
        {
            Transact(new Mx5SrlPacket().CreateCmdPkt((byte)MX5K9BTCMD.GET_HWID), (int)MX5K9BTRESP.GET_HWID, out byte[] hwid);
            return hwid;
        }

        public void WriteBlock(byte[] data, int blockType)
        {
            WriteBlock(new Mx5SrlPacket().CreateBlock(data, blockType));
        }

        /// <summary>
        /// block is a Mx5SrlPacket.CreateBlock frame; byte 2 is its BlockTypes value.
        /// </summary>
        public virtual void WriteBlock(byte[] block)
        {
            Transact(block, block[2] | 0x80, out byte[] ack);
        }

        public virtual void resetFactoryDef()
        {
            Transact(new Mx5SrlPacket().CreateCmdPkt((byte)MX5K9BTCMD.RESET_FACT_DEF), (int)MX5K9BTRESP.RESET_FACT_DEF, out byte[] ack);
        }

        public virtual void reboot()
        {
            Transact(new Mx5SrlPacket().CreateCmdPkt((byte)MX5K9BTCMD.REBOOT), (int)MX5K9BTRESP.REBOOT, out byte[] ack);
        }
        #endregion

        #region transport
        /// <summary>
        /// Sends req and waits for the reply with code resp. False (payload null) on timeout,
        /// on another code or on a wrong CRC.
        /// </summary>
        protected bool Transact(byte[] req, int resp, out byte[] payload)
        {
            rx.Clear();
            payload = null;
            if (!Write(req))
                return false;
            payload = Reply(resp);
            return payload != null;
        }

        /// <summary>
        /// Next frame from the bytes received: SYNC code len payload[len] crcHi crcLo.
        /// </summary>
        protected byte[] Reply(int resp)
        {
            byte[] sync = SYNC;
            DateTime end = DateTime.Now.AddMilliseconds(TIMEOUT);
            do
            {
                int at = Find(sync);
                if (at >= 0 && rx.Count >= at + sync.Length + 2)
                {
                    int h = at + sync.Length;
                    int len = rx[h + 1];
                    if (rx.Count >= h + 4 + len)
                    {
                        byte[] frame = rx.GetRange(h, len + 4).ToArray();
                        rx.RemoveRange(0, h + len + 4);
                        byte[] data = Sub(frame, 2, len);
                        if (frame[0] != resp || new crc16().calcCRC(data) != ((frame[len + 2] << 8) | frame[len + 3]))
                            return null;
                        return data;
                    }
                }
                byte[] got = Read(50);
                if (got != null)
                    rx.AddRange(got);
            } while (DateTime.Now < end);
            return null;
        }

        int Find(byte[] sync)
        {
            for (int i = 0; i + sync.Length <= rx.Count; i++)
            {
                int j = 0;
                while (j < sync.Length && rx[i + j] == sync[j])
                    j++;
                if (j == sync.Length)
                    return i;
            }
            return -1;
        }

        protected virtual bool Write(byte[] frame)
        {
            SerialPort port = mx5Comm == null ? null : mx5Comm.getSerial();
            if (port == null)
                return false;
            if (port.BytesToRead > 0)
                port.DiscardInBuffer();
            port.Write(frame, 0, frame.Length);
            return true;
        }

        /// <summary>
        /// Bytes that arrive within ms, or null. A read that finds nothing waiting (another
        /// reader of the port, as the Test tab's, took the bytes) counts as a timeout.
        /// </summary>
        protected virtual byte[] Read(int ms)
        {
            SerialPort port = mx5Comm.getSerial();
            byte[] buf = new byte[256];
            port.ReadTimeout = ms;
            try
            {
                Array.Resize(ref buf, port.Read(buf, 0, buf.Length));
                return buf;
            }
            catch (Exception e) when (e is TimeoutException || e is System.IO.IOException)
            {
                return null;
            }
        }
        #endregion
    }
}
