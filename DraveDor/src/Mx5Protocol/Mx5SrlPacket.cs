using System;
using DraveDor.Mx5Protocol;

namespace DraveDor.Mx5Protocol
{
	
	internal class Mx5SrlPacket
	{

		public Mx5SrlPacket()
		{

		}

		/// <summary>
		/// Five-byte frame with 0xAA 0xBB sync bytes and the command in byte 2.
		/// </summary>
		public byte[] CreateCmdPkt(byte cmd)
		{
			// cmdpkt[2] = cmd
			byte[] cmdpkt = {0xAA, 0xBB,  0x00, 0x00, 0x00};
			cmdpkt[2] = cmd;

			return cmdpkt;
		}

		/// <summary>
		/// Create a valid MXxx packet to send over srl port 
		/// </summary>
		/// <param name="data">48 bytes of data</param>
		public byte[] CreateBlock(byte[] data, int cmd)
		{
			crc16 CRC = new crc16();
			

			const int MX5DATA_SIZE	= 48;
			const int CRC_SIZE		= 2;

			byte[] fl_data			= new byte[MX5DATA_SIZE];
			byte[] mx_data			= new byte[MX5DATA_SIZE + CRC_SIZE];
			byte[] pkt				= null;

			// MX5 CRC over data
			byte[] mx_crc			= new byte[CRC_SIZE];
			ushort mx_mkcrc;
			
			// UTIL CRC over mx data
			byte[] util_crc			= new byte[CRC_SIZE];
			ushort util_mkcrc;

			// header
			byte[] fl_cmd;
		
			// copy server data to fl_data
			Buffer.BlockCopy(data, 0, fl_data, 0, data.Length);

			// create firmware crc
			mx_mkcrc = CRC.calcCRC(fl_data);
			
			// 2 bytes
            mx_crc[0] = Convert.ToByte(mx_mkcrc >> 8);
            mx_crc[1] = Convert.ToByte(mx_mkcrc & 0xFF);

			Buffer.BlockCopy(fl_data, 0, mx_data, 0, fl_data.Length);
			Buffer.BlockCopy(mx_crc, 0, mx_data, mx_data.Length-2, mx_crc.Length);

			// create SOB command and length for both MX5
			// and Updater serial protocols
			byte ss	= Convert.ToByte(cmd);

			fl_cmd = new byte[] {0xAA, 0xBB, ss, 0x32};

			// create util crc
			util_mkcrc = CRC.calcCRC(mx_data);
			
			// 2 bytes
			util_crc[0] = Convert.ToByte(util_mkcrc >> 8);
			util_crc[1] = Convert.ToByte(util_mkcrc & 0xFF);

			pkt = new byte[fl_cmd.Length + mx_data.Length + util_crc.Length];

			Buffer.BlockCopy(fl_cmd, 0, pkt, 0, fl_cmd.Length);
						
			Buffer.BlockCopy(mx_data, 0, pkt, fl_cmd.Length, mx_data.Length);
			
			Buffer.BlockCopy(util_crc, 0, pkt, fl_cmd.Length+mx_data.Length, util_crc.Length);
		

			return pkt;
		}


	}

	/// <summary>
	/// The reflected 0xA001 table is built but never used by calcCRC, which computes a bitwise
	/// CRC-16 with polynomial 0x1021 and initial value 0.
	/// </summary>
	public class crc16
		{
		
		private ushort[] table;
		private const ushort polynomial = 0xA001;

		public crc16()
		{
			table = new ushort[256];
		
			ushort value;
			ushort temp;
			for (ushort i = 0; i < table.Length; ++i)
			{
				value = 0;
				temp = i;

				for (byte j = 0; j < 8; ++j)
				{
					if (((value ^ temp) & 0x0001) != 0)
					{
						value = (ushort)((value >> 1) ^ polynomial);
					}
					else
					{
						value >>= 1;
					}
					temp >>= 1;
				}

				table[i] = value;
			}
		}
			
		/// <param name="data">data byte array</param>
		public ushort calcCRC(byte[] data)
		{
			ushort crc = 0;

			for (int i=0; i<data.Length; i++)
			{
				crc ^= (ushort)(data[i] << 8);

				for (int j = 0; j < 8; j++)
				{
					if ( (crc & 0x8000) != 0 )
					{
						crc = (ushort)((crc << 1) ^ 0x1021);
					}
					else
					{
						crc <<= 1;
					}
				}
			}
			return crc;

		}
	}


}
