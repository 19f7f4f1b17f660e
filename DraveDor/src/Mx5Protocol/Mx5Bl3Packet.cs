/*
 * Wraps a byte array as a packet whose byte 0 is exposed as CR, and grows it by appending. Concat
 * ignores null input and adopts the given array itself when none is held. Otherwise it replaces
 * the held array with a new concatenated copy; the size constant is not enforced here.
 */
using System;
using DraveDor.Mx5Protocol;

namespace DraveDor.Mx5Protocol
{
	public class Mx5Bl3Packet
	{
		// maximum byte count of Mx5Bl3Packet
		public const byte MX5BL3PACKET_SIZE		= 60;
		
		private byte[]		packet;

		public Mx5Bl3Packet(byte[] packet)
		{
			this.packet	= packet;
		}
		
		public byte CR
		{
			get
			{
				return this.packet[0];
			}
			
			set
			{
				this.packet[0]	= value;
			}
		}
		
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
		
		public int Count
		{
			get
			{
				return this.packet.Length;
			}
		}
		
		public void Concat(byte[] ext)
		{
			if (ext != null)
			{			
				if (this.packet == null)
				{
					this.packet	= ext;
				}
				else
				{				
					byte[] tmp = new byte[this.packet.Length + ext.Length];
				
					Array.Copy(this.packet, 0, tmp, 0, this.packet.Length);
					Array.Copy(ext, 0, tmp, this.packet.Length, ext.Length);
								
					this.packet	= tmp;
				}
			}
		}
	}
}
