using System;

namespace DraveDor.Mx5Protocol
{
	public class Mx5Bl3SSPacket
	{
		// maximum byte count of Mx5Bl3SSPacket
		public const byte MX5BL3SSPACKET_SIZE		= 60;
		
		private byte[]	packet;
	
		/// <summary>
		/// Prefixes one length byte and pads the total to a multiple of 8; for example 10 data
		/// bytes give 11 bytes, padded to 16. Lengths above 255 wrap in byte 0.
		/// </summary>
		public Mx5Bl3SSPacket(byte[] ss_data)
		{
			if (((ss_data.Length + 1) % 8) == 0)
			{
				this.packet	= new byte[ss_data.Length + 1];
			}
			else
			{
				this.packet	= new byte[(((ss_data.Length + 1) / 8) + 1) * 8];
			}
			
			this.packet[0]	= (byte)ss_data.Length;
			
			Array.Copy(ss_data, 0, this.packet, 1, ss_data.Length);
		}
		
		/// <summary>
		///  packet[0] == size of ss_packet
		///  packet[1-n] == ss_packet
		/// </summary>
		public byte[] PACKET
		{
			get
			{
				return this.packet;
			}
			
			set
			{
				this.packet	= value;
			}
		}
		
		/// <summary>
		/// Return the encrypted count value
		/// </summary>
		public int LENGTH
		{
			get
			{
				// Length byte plus the data it counts, excluding padding.
				return (this.packet[0] + 1);
			}
			
		}
		
		
	}
}
