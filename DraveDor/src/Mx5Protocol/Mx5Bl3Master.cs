/*
 * Builds command packets for the device, sends them through an Mx5Comm request/response exchange
 * and checks the reply code. Each command method assembles bytes with Mx5Bytes into the shared cmd
 * field and calls Process. Process frames cmd with Mx5Bl3Frame.Create, waits for the reply and
 * stores the extracted packet in resp, which the caller then inspects. Secure commands need
 * StartSecuritySession first: they encrypt an 8-byte-aligned packet with Mx5TripleDES, send it
 * wrapped by SecuritySession, and decrypt the reply blocks. The chunked ReadMemory and WriteMemory
 * overloads open the session themselves and move data 32 bytes at a time.
 */
using System;
using DraveDor.Mx5Comm;
using DraveDor.Mx5Security;
using DraveDor.Mx5Profile;

namespace DraveDor.Mx5Protocol
{
	/// <summary>
	/// Holds one request and one reply at a time, so calls must run one after another: every method
	/// overwrites cmd before it reads resp.
	/// </summary>
	public class Mx5Bl3Master
	{
		/// <summary>
		/// Operation byte after CMD.User: 0 resets (jumps to the application), 1 drives LED/beep.
		/// </summary>
		public enum Mx5User : byte { USER_RESET = 0x00, USER_LED = 0x01 }

		/// <summary>
		/// Operation byte after CMD.Admin: op 0 with a 0 parameter reads the hardware info; op 0
		/// without parameter erases all (as the older DraveDorApi sent it).
		/// </summary>
		public enum Mx5Admin : byte { ADMIN_INFO = 0x00, ADMIN_ERASEALL = 0x00 }

		/// <summary>
		/// The memory types fill the top two bits of the type/size byte, which leaves the low six
		/// bits for a size up to 63. For example, FLASH with 32 bytes gives 0x40 | 0x20 = 0x60.
		/// </summary>
		public const byte DEVICE_MEMORY_TYPE_RAM			= 0x00;
		public const byte DEVICE_MEMORY_TYPE_FLASH			= 0x40;
		public const byte DEVICE_MEMORY_TYPE_EEPROM			= 0x80;
		public const byte DEVICE_MEMORY_TYPE_IO				= 0xC0;

		private Mx5Comm.Mx5Comm comm;
		/// <summary>
		/// Holds the last request, built by a command method or set through COMMAND; Process frames
		/// and sends whatever it holds.
		/// </summary>
		private byte[]	cmd;
		/// <summary>
		/// Holds the reply packet of the last successful Process. A failed exchange leaves the
		/// previous reply in place, so read it only after a true result.
		/// </summary>
		private byte[]	resp;

        public Mx5Bl3Master(Mx5Comm.Mx5Comm bl3comm)
		{	
			this.comm	= bl3comm;
		}
		
		/// <summary>
		/// Setting COMMAND and then calling Process sends a raw command without going through one
		/// of the builder methods.
		/// </summary>
		public byte[] COMMAND
		{
			get
			{
				return this.cmd;
			}
			set
			{
				this.cmd	= value;
			}
		}

		public byte[] RESPONSE
		{
			get
			{
				return this.resp;
			}
		}

		public Mx5Comm.Mx5Comm MX5COMM
		{
			get
			{
				return this.comm;
			}
		}

		/// <summary>
		/// A positive expected reply size gets 4 added and is capped one below the device's RX_1
		/// size; zero or negative sizes pass unchanged. Example: ret_size 10 gives 14, but with an
		/// RX_1 of 12 it becomes 11. Command methods pass cmd.Length, so the expected size follows
		/// the request length. The wait is fixed at 3000.
		/// </summary>
		public bool Process(int ret_size)
		{
			if (ret_size > 0)
			{
				ret_size	+= 4;
				
				if (ret_size >= comm.DEVICE.RX_1)
				{
					ret_size	= (int)comm.DEVICE.RX_1 - 1;
				}
			}
			
			byte[]	response = new byte[comm.DEVICE.RX_1];
			int		resp_cnt = 0;
			if (this.comm.ReqResp(Mx5Bl3Frame.Create(cmd), ref response, ret_size, ref resp_cnt, 3000))
			{
				this.resp	= Mx5Bl3Frame.GetPacket(response);
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Same as Process(int), but with the caller's timeout instead of 3000; only the Fmd
		/// overload with a timeout uses it.
		/// </summary>
		public bool Process(int ret_size, int timeout)
		{
			if (ret_size > 0)
			{
				ret_size	+= 4;
				
				if (ret_size >= comm.DEVICE.RX_1)
				{
					ret_size	= (int)comm.DEVICE.RX_1 - 1;
				}
			}
			
			byte[]	response = new byte[comm.DEVICE.RX_1];
			int		resp_cnt = 0;
			if (this.comm.ReqResp(Mx5Bl3Frame.Create(cmd), ref response, ret_size, ref resp_cnt, timeout))
			{
				this.resp	= Mx5Bl3Frame.GetPacket(response);
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Succeeds only when the reply starts with Echo_Ans and the following bytes equal echo.
		/// For example, echo {1,2} needs a reply of at least 3 bytes with resp[1]=1 and resp[2]=2;
		/// extra trailing bytes are ignored.
		/// </summary>
		public bool Echo(byte[] echo)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.Echo);
			mx_bytes.asm(echo);
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if ((this.resp.Length <= echo.Length) || (this.resp[0] != (byte)CMD.Echo_Ans))
				{
					return false;
				}
				for (int i=0; i<echo.Length; i++)
				{
					if (echo[i] != this.resp[i+1])
					{
						return false;
					}
				}
				
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Reads one block inside an open security session; type_size already combines the memory
		/// type and the size. The framed packet must fit in 8 bytes, since it is copied into an
		/// 8-byte cmd and encrypted as a single block.
		/// </summary>
		public byte[] ReadMemory(Mx5TripleDES tdes, uint addr, byte type_size)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.ReadMem);
			mx_bytes.asm(type_size);
			mx_bytes.asm(addr);

			this.cmd	= new byte[8];
			Array.Copy(Mx5Bl3Frame.CreatePacket(mx_bytes.BYTES), this.cmd, Mx5Bl3Frame.CreatePacket(mx_bytes.BYTES).Length);
			this.cmd	= tdes.Encrypt(cmd);

			// The reply must be the SS answer code followed by whole 8-byte blocks, so its length
			// is above 8 and equals 1 plus a multiple of 8.
			if (this.SecuritySession(cmd) && (resp.Length > 8) && (((resp.Length-1) % 8) == 0))
			{
				byte[]	res = new byte[resp.Length-1];
				
				Array.Copy(resp, 1, res, 0, res.Length);
				
				// Each block is taken from resp at offset i+1, past the answer code, then
				// decrypted and stored at offset i of res.
				for (int i=0; i<res.Length; i+=8)
				{
					byte[]	tfer = new byte[8];
					
					Array.Copy(resp, i+1, tfer, 0, 8);
					tfer = tdes.Decrypt(tfer);
					Array.Copy(tfer, 0, res, i, 8);
				}
				
				// The decrypted res[0] gives a length: the data are res[0]-6 bytes starting at
				// res[7]. Example: a 17-byte reply gives a 16-byte res, and res[0]=10 yields the 4
				// bytes res[7..10]. res[0] must lie between 6 and res.Length-1.
				byte[]	read_data = new byte[res[0] - 6];

				Array.Copy(res, 7, read_data, 0, read_data.Length);

				return read_data;
				
			}

			return null;
		}
		
		/// <summary>
		/// Same read, but mem_type (a DEVICE_MEMORY_TYPE value) is ORed with mem_size to form the
		/// type/size byte.
		/// </summary>
		public byte[] ReadMemory(Mx5TripleDES tdes, uint addr, byte mem_type, byte mem_size)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.ReadMem);
			mx_bytes.asm((byte)(mem_type | mem_size));
			mx_bytes.asm(addr);

			this.cmd	= new byte[8];
			Array.Copy(Mx5Bl3Frame.CreatePacket(mx_bytes.BYTES), this.cmd, Mx5Bl3Frame.CreatePacket(mx_bytes.BYTES).Length);
			this.cmd	= tdes.Encrypt(cmd);

			if (this.SecuritySession(cmd) && (resp.Length > 8) && (((resp.Length-1) % 8) == 0))
			{
				byte[]	res = new byte[resp.Length-1];
				
				Array.Copy(resp, 1, res, 0, res.Length);
				
				for (int i=0; i<res.Length; i+=8)
				{
					byte[]	tfer = new byte[8];
					
					Array.Copy(resp, i+1, tfer, 0, 8);
					tfer = tdes.Decrypt(tfer);
					Array.Copy(tfer, 0, res, i, 8);
				}
				
				byte[]	read_data = new byte[res[0] - 6];
				
				Array.Copy(res, 7, read_data, 0, read_data.Length);
				
				return read_data;				
			}
			
			return null;
		}
		
		/// <summary>
		/// Opens a session with ii, certificate and iv, builds the key from iv and key, then reads
		/// mem_size bytes in 32-byte chunks at rising addresses. Example: mem_size 70 reads 32
		/// bytes at addr, 32 at addr+32 and 6 at addr+64. Any failed chunk returns null and drops
		/// what was already read. mem_size 0 returns an empty array once the session starts.
		/// EndSecuritySession is not called here.
		/// </summary>
		public byte[] ReadMemory(byte[] ii, byte[] certificate, byte[] iv, byte[] key, uint addr, 
		                         byte mem_type, int mem_size)
		{
			if (this.StartSecuritySession(ii, certificate, iv))
			{
				Mx5TripleDES tdes = new Mx5TripleDES(new Mx5TripleDESKey(iv, key));
				byte[] mem_dump = new byte[mem_size];
				
				for (int n=0; n<mem_size; n+=32)
				{
					byte[] read_data;
					
					// Reads a full 32-byte chunk while at least 32 bytes remain; otherwise it
					// reads the remainder, which is below 32 and so fits the byte size.
					if (n <= (mem_size - 32))
					{
						read_data = this.ReadMemory(tdes, (uint)(addr + n), mem_type, 32);
					}
					else
					{
						read_data = this.ReadMemory(tdes, (uint)(addr + n), mem_type, (byte)(mem_size - n));
					}
					
					if (read_data == null)
					{
						return null;
					}
					Array.Copy(read_data, 0, mem_dump, n, read_data.Length);
				}
			
				return mem_dump;
			}
			
			return null;
		}
		
		/// <summary>
		/// Sends WriteMem, a type/length byte (data_type | data.Length), addr and data. The framed
		/// packet is zero-padded to a multiple of 8 and encrypted block by block in place; for
		/// example, 13 bytes become 16, which is two blocks. data.Length must stay below 0x40 so it
		/// stays clear of the type bits. The result reflects only the SS answer code; the encrypted
		/// reply is not decoded.
		/// </summary>
		public bool WriteMemory(Mx5TripleDES tdes, uint addr, byte data_type, byte[] data)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.WriteMem);
			mx_bytes.asm((byte)(data_type | data.Length));
			mx_bytes.asm(addr);
			mx_bytes.asm(data);
			
			byte[] pack = Mx5Bl3Frame.CreatePacket(mx_bytes.BYTES);
			if ((pack.Length % 8) != 0)
			{
				byte[] tpack = new byte[(pack.Length/8 + 1) * 8];
				
				Array.Copy(pack, tpack, pack.Length);
				
				pack = tpack;
			}
			
			for (int i=0; i<pack.Length; i+=8)
			{
				byte[] payload = new byte[8];
				
				Array.Copy(pack, i, payload, 0, 8);
				payload = tdes.Encrypt(payload);
				Array.Copy(payload, 0, pack, i, 8);
			}
			
			this.cmd = pack;
			
			return this.SecuritySession(cmd);
		}
		
		/// <summary>
		/// Opens a session and writes data in 32-byte chunks; for example, 40 bytes go as 32 at
		/// addr and 8 at addr+32. It stops at the first failed chunk, and chunks written before it
		/// stay written. Empty data returns true once the session starts.
		/// </summary>
		public bool WriteMemory(byte[] ii, byte[] certificate, byte[] iv, byte[] key, uint addr, 
		                         byte data_type, byte[] data)
		{
			if (this.StartSecuritySession(ii, certificate, iv))
			{
				Mx5TripleDES tdes = new Mx5TripleDES(new Mx5TripleDESKey(iv, key));
				
				for (int n=0; n<data.Length; n+=32)
				{
					byte[] write_data;
					
					if (n <= (data.Length - 32))
					{
						write_data = new byte[32];
					}
					else
					{
						write_data = new byte[(data.Length - n)];
					}
					
					Array.Copy(data, n, write_data, 0, write_data.Length);
						
					if (!this.WriteMemory(tdes, (uint)(addr + n), data_type, write_data))
					{
						return false;
					}

				}
				
				return true;				

			}
			
			return false;
		}
		
		/// <summary>
		/// With mode 0, asks for a count and returns it in num. Otherwise it also sends num and
		/// parses the reply into profile from offset 5. profile stays null unless mode is non-zero
		/// and the reply code matches.
		/// </summary>
		public bool ReadProfile(byte file, byte mode, ref ushort num, 
		                        out Mx5BL3Profile profile)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			mx_bytes.asm((byte)CMD.ReadProfile);
			mx_bytes.asm(file);
			mx_bytes.asm(mode);
			if (mode != 0)
			{
				mx_bytes.asm(num);
			}
			
			this.cmd = mx_bytes.BYTES;
			profile = null;
			
			if (this.Process(this.cmd.Length))
			{
				if (mode != 0)
				{
					if (resp[0] != (byte)CMD.ReadProfile_Ans)
						return false;
					profile = new Mx5BL3Profile(this.resp, 5);
				}
				else
				{
					if ((resp.Length < 5) || (resp[0] != (byte)CMD.ReadProfile_Ans))
						return false;
					// The count is little-endian in reply bytes 3 and 4; for example, 0x10 and
					// 0x02 give 0x0210 = 528.
					num = (ushort)(resp[3] | resp[4] << 8);
				}
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Returns the parsed profile, or null when the session call or reply fails.
		/// </summary>
		public Mx5BL3Profile ReadProfile(Mx5TripleDES tdes, ushort id)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.ReadProfile);
			mx_bytes.asm(id);

			byte[] pack = Mx5Bl3Frame.CreatePacket(mx_bytes.BYTES);
			
			// The framed request is padded into one 8-byte block before encryption, so it must not
			// exceed 8 bytes.
			this.cmd	= new byte[8];
			Array.Copy(pack, this.cmd, pack.Length);
			this.cmd	= tdes.Encrypt(cmd);
			
			if (this.SecuritySession(cmd) && (resp.Length > 8) && (((resp.Length-1) % 8) == 0))
			{
				byte[]	res = new byte[resp.Length-1];
				
				Array.Copy(resp, 1, res, 0, res.Length);
				
				for (int i=0; i<res.Length; i+=8)
				{
					byte[]	tfer = new byte[8];
					
					Array.Copy(resp, i+1, tfer, 0, 8);
					tfer = tdes.Decrypt(tfer);
					Array.Copy(tfer, 0, res, i, 8);
				}
				
				// The reply is decoded as in ReadMemory, but the extracted bytes are parsed as a
				// profile from offset 0.
				byte[]	read_data = new byte[res[0] - 6];

				Array.Copy(res, 7, read_data, 0, read_data.Length);

				return new Mx5BL3Profile(read_data, 0);
			}
			return null;
		}

		/// <summary>
		/// Sends one profile, serialised by GetBytes, under the given file; succeeds only on a
		/// WriteProfile_Ans reply.
		/// </summary>
		public bool WriteProfile(byte file, Mx5BL3Profile profile)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.WriteProfile);
			mx_bytes.asm(file);
			mx_bytes.asm(profile.GetBytes());
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if (resp[0] != (byte)CMD.WriteProfile_Ans)
				{
					return false;
				}
					
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// The scalar overloads wrap val in a single BYTE_T TLV with lengths 1, 2, 4 and 4 for
		/// byte, ushort, uint and int; Mx5Bytes.asm produces the value bytes.
		/// </summary>
		public bool WriteProfile(byte file, ushort id, byte val)
		{
			Mx5TLV tlv = new Mx5TLV();
				
			tlv.T = Mx5TLV.GetType(0x00, 0, (byte)Mx5TLV.DATATYPE.BYTE_T);
			tlv.L = 1;
			tlv.V = new byte[]{val};
				
			Mx5BL3Profile profile	= new Mx5BL3Profile(new Mx5BL3ProfileID(id), tlv);
			
			return this.WriteProfile(file, profile);
		}
		
		public bool WriteProfile(byte file, ushort id, ushort val)
		{
			Mx5TLV tlv = new Mx5TLV();
				
			tlv.T = Mx5TLV.GetType(0x00, 0, (byte)Mx5TLV.DATATYPE.BYTE_T);
			tlv.L = 2;
			Mx5Bytes mx_bytes = new Mx5Bytes();
			mx_bytes.asm(val);
			tlv.V = mx_bytes.BYTES;
				
			Mx5BL3Profile profile	= new Mx5BL3Profile(new Mx5BL3ProfileID(id), tlv);
			
			return this.WriteProfile(file, profile);
		}
		
		public bool WriteProfile(byte file, ushort id, uint val)
		{
			Mx5TLV tlv = new Mx5TLV();
				
			tlv.T = Mx5TLV.GetType(0x00, 0, (byte)Mx5TLV.DATATYPE.BYTE_T);
			tlv.L = 4;
			Mx5Bytes mx_bytes = new Mx5Bytes();
			mx_bytes.asm(val);
			tlv.V = mx_bytes.BYTES;
				
			Mx5BL3Profile profile	= new Mx5BL3Profile(new Mx5BL3ProfileID(id), tlv);
			
			return this.WriteProfile(file, profile);
		}
		
		public bool WriteProfile(byte file, ushort id, int val)
		{
			Mx5TLV tlv = new Mx5TLV();
				
			tlv.T = Mx5TLV.GetType(0x00, 0, (byte)Mx5TLV.DATATYPE.BYTE_T);
			tlv.L = 4;
			Mx5Bytes mx_bytes = new Mx5Bytes();
			mx_bytes.asm(val);
			tlv.V = mx_bytes.BYTES;
				
			Mx5BL3Profile profile	= new Mx5BL3Profile(new Mx5BL3ProfileID(id), tlv);
			
			return this.WriteProfile(file, profile);
		}
		
		/// <summary>
		/// Array and string values pass 1 as the second GetType argument and use their own data
		/// types. L is a byte, so val must be at most 255 long to be stated exactly.
		/// </summary>
		public bool WriteProfile(byte file, ushort id, byte[] val)
		{
			Mx5TLV tlv = new Mx5TLV();
				
			tlv.T = Mx5TLV.GetType(0x00, 1, (byte)Mx5TLV.DATATYPE.BYTEARRAY_T);
			tlv.L = (byte)val.Length;
			tlv.V = val;
				
			Mx5BL3Profile profile	= new Mx5BL3Profile(new Mx5BL3ProfileID(id), tlv);
			
			return this.WriteProfile(file, profile);
		}
		
		public bool WriteProfile(byte file, ushort id, string val)
		{
			Mx5TLV tlv = new Mx5TLV();
				
			tlv.T = Mx5TLV.GetType(0x00, 1, (byte)Mx5TLV.DATATYPE.STRING_T);
			tlv.L = (byte)val.Length;
			Mx5Bytes mx_bytes = new Mx5Bytes();
			mx_bytes.asm(val);
			tlv.V = mx_bytes.BYTES;
				
			Mx5BL3Profile profile	= new Mx5BL3Profile(new Mx5BL3ProfileID(id), tlv);
			
			return this.WriteProfile(file, profile);
		}
		
		/// <summary>
		/// Sends Erase with file and mode, plus num when mode is non-zero; a completed exchange
		/// counts as success whatever the reply code.
		/// </summary>
		public bool RemoveProfile(byte file, byte mode, ushort num)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			mx_bytes.asm((byte)CMD.Erase);
			mx_bytes.asm(file);
			mx_bytes.asm(mode);
			if (mode != 0)
			{
				mx_bytes.asm(num);
			}

			this.cmd		= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// op is one of the Mx5User values; only the exchange is checked, not the reply code.
		/// </summary>
		public bool User(byte op)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.User);
			mx_bytes.asm(op);

			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// param and data are each appended only when non-null, in that order.
		/// </summary>
		public bool User(byte op, byte[] param, byte[] data)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.User);
			mx_bytes.asm(op);
			if (param != null)
			{
				mx_bytes.asm(param);
			}
			if (data != null)
			{
				mx_bytes.asm(data);
			}
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				return true;
			}
			
			return false;
		}		
		
		/// <summary>
		/// Admin calls check only that the exchange completed, not the reply content.
		/// </summary>
		public bool Admin(byte op)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.Admin);
			mx_bytes.asm(op);

			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{				
				return true;
			}
			
			return false;
		}
		
		
		public bool Admin(byte op, byte[] param, byte[] data)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.Admin);
			mx_bytes.asm(op);
			// Unlike User and Fmd, data is sent only when param is non-null, so data passed with a
			// null param is dropped.
			if (param != null)
			{
				mx_bytes.asm(param);
				if (data != null)
				{
					mx_bytes.asm(data);
				}
			}
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{				
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// On an FMD_Ans reply, the bytes after the code refill param in place and the rest becomes
		/// data, or data is set to null when none remain. Example: a 2-byte param and a 6-byte
		/// reply give param = resp[1..2] and data = resp[3..5]. param must be non-null and the
		/// reply at least 1+param.Length long.
		/// </summary>
		public bool Fmd(byte op, ref byte[] param, ref byte[] data)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.FMD);
			mx_bytes.asm(op);
			if (param != null)
			{
				mx_bytes.asm(param);
			}
			if (data != null)
			{
				mx_bytes.asm(data);
			}
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if (resp[0] != (byte)CMD.FMD_Ans)
				{
					return false;
				}

				Array.Copy(resp, 1, param, 0, param.Length);
				
				if (resp.Length > (1 + param.Length))
				{
					byte[] ret_data = new byte[resp.Length - 1 - param.Length];
					
					Array.Copy(resp, (1 + param.Length),
					           ret_data, 0, ret_data.Length);
					
					data = ret_data;
				}
				else
				{
					data = null;
				}
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Only the reply code is checked; the reply content is discarded.
		/// </summary>
		public bool Fmd(byte op, byte[] param, byte[] data)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.FMD);
			mx_bytes.asm(op);
			if (param != null)
			{
				mx_bytes.asm(param);
			}
			if (data != null)
			{
				mx_bytes.asm(data);
			}
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if (resp[0] != (byte)CMD.FMD_Ans)
				{
					return false;
				}
				
				return true;
			}
			
			return false;
		}
		
		public bool Fmd(byte op, byte[] param, byte[] data, int timeout)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.FMD);
			mx_bytes.asm(op);
			if (param != null)
			{
				mx_bytes.asm(param);
			}
			if (data != null)
			{
				mx_bytes.asm(data);
			}
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length, timeout))
			{
				if (resp[0] != (byte)CMD.FMD_Ans)
				{
					return false;
				}
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Sends the certificate's issuer, IV and body, then the session iv; the session counts as
		/// open only on a StartSS_Ans reply.
		/// </summary>
		public bool StartSecuritySession(Mx5TDesCertificate cert, byte[] iv)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			mx_bytes.asm((byte)CMD.StartSS);
			mx_bytes.asm(cert.ISSUER);
			mx_bytes.asm(cert.IV);
			mx_bytes.asm(cert.CERT);
			mx_bytes.asm(iv);
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if (resp[0] != (byte)CMD.StartSS_Ans)
				{
					return false;
				}
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Raw-bytes form; the chunked ReadMemory and WriteMemory pass their certificate argument
		/// in the key position.
		/// </summary>
		public bool StartSecuritySession(byte[] ii, byte[] key, byte[] iv)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.StartSS);
			mx_bytes.asm(ii);
			mx_bytes.asm(key);
			mx_bytes.asm(iv);
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if (resp[0] != (byte)CMD.StartSS_Ans)
				{
					return false;
				}
				
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Wraps an already encrypted request in an SS command. A length that is not a multiple of
		/// 8 is rejected without sending, while an empty array passes. On success, resp holds
		/// SS_Ans followed by the encrypted reply blocks.
		/// </summary>
		public bool SecuritySession(byte[] req)
		{
			if ((req.Length % 8) != 0)
			{
				return false;
			}
			
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.SS);
			mx_bytes.asm(req);
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if (resp[0] != (byte)CMD.SS_Ans)
				{
					return false;
				}
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Succeeds only on an EndSS_Ans reply.
		/// </summary>
		public bool EndSecuritySession()
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.EndSS);

			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if (resp[0] != (byte)CMD.EndSS_Ans)
				{
					return false;
				}
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// The reply must be at least 34 bytes with GetCert_Ans first. The 33 bytes after the code
		/// are joined with the first 24 bytes of key into a 57-byte buffer, so key must hold at
		/// least 24 bytes.
		/// </summary>
		public Mx5TDesCertificate GetCert(byte issuer, byte[] iv, byte[] key)
		{
			Mx5Bytes mx_bytes = new Mx5Bytes();
			
			mx_bytes.asm((byte)CMD.GetCert);
			mx_bytes.asm(issuer);
			mx_bytes.asm(iv);
			mx_bytes.asm(key);
			
			this.cmd	= mx_bytes.BYTES;
			
			if (this.Process(this.cmd.Length))
			{
				if (this.resp.Length < 34 || resp[0] != (byte)CMD.GetCert_Ans)
				{
					return null;
				}
				
				byte[] cert_key = new byte[33 + 24];
				
				Array.Copy(resp, 1, cert_key, 0, 33);
				Array.Copy(key, 0, cert_key, 33, 24);
				
				return new Mx5TDesCertificate("test certificate", cert_key);
				
			}
			
			return null;
		}

    }
}
