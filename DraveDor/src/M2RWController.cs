/*
 * Configures a serial-attached card reader by reading its 30-byte settings block, exposing it as
 * public option fields, and writing edited options back. To read, getReadableSettings asks
 * sysGetSettings to send command 0x111 and parse the reply through SETTINGS. To write,
 * checkAddressAndBlksToRead first turns the hex strings startAddress and readLength into
 * wStartAddress and byteReadLength, then setSettings packs every option into a SETTINGS and
 * sysSaveSettings sends it with command 0x112. PreparePackage and CRC frame every request. The
 * methods that talk to the reader use rwCom directly, so openPort must succeed before they are
 * called.
 */
using System;
using System.IO.Ports;
using DraveDor.GlobalSerialPorts;

namespace DraveDor
{
	public class M2RWController
	{
		private const char CHAR_0 = '0';
		private const char CHAR_1 = '1';
		private const char CHAR_A = 'A';

		private const byte ERR_SUCCESS = 0x00;

		private const int S50_CAP = 64;
		private const int S70_CAP = 128;
		private const int ISO15693_CAP = 28;
		private const int ISO14443_BLKCAP = 4;
		private const int ISO15693_BLKCAP = 28;

		private const int BUFFER_SIZE = 256;
		private const int SETTINGS_LENGTH = 30;
		private const int DEVICE_ID_LENGTH = 2;
		private const int HEADER_LENGTH = 2;
		private const int PKG_SIZE_LENGTH = 2;
		private const int CMD_LENGTH = 2;
		private const int CRC_LENGTH = 1;
		/// <summary>
		/// Sums to 7 bytes (2 + 2 + 2 + 1).
		/// </summary>
		private const int CMD_PKG_OVERHEAD = HEADER_LENGTH
										   + PKG_SIZE_LENGTH
										   + CMD_LENGTH
										   + CRC_LENGTH;

		// Options
		public bool magCardAutoRead;
		public bool EMOn;
		public bool RFIDAutoRead;
		public bool UIDAutoRead;
		public bool MemoryAutoRead;
		public int supportedCardType;
		public String readPass;
		public String startAddress;
		public String readLength;
		public short wStartAddress;
		public byte byteReadLength;

		// Communication
		private SerialPort rwCom;

		/// <summary>
		/// Starts with the same 0xAA 0xBB header that PreparePackage writes.
		/// </summary>
		byte[] CommandNoDataPacket = { 0xAA, 0xBB, 0x06, 0X00, 0x00, 0x08, 0x01, 0x41, 0x48 };

		public M2RWController()
		{
			rwCom = null;
			magCardAutoRead = false;
			EMOn = false;
			RFIDAutoRead = false;
		}

		// Communication
		public bool openPort(String comName)
		{
			rwCom = GlobalSerialPort.GetSerialPort(comName);

			if (rwCom == null)
			{
				Console.WriteLine("***Failed to open SerialPort " + comName);
				return false;
			}
			Console.WriteLine("***Successfully opened SerialPort " + comName);
			return true;
		}

		public void closePort()
		{
			// Only drops the reference; nothing here closes the SerialPort itself, but isPortOpen
			// then reports false.
			rwCom = null;
		}

		public Boolean isPortOpen()
		{
			return (rwCom != null);
		}

		public void getReadableSettings()
		{
			SETTINGS currSettings = sysGetSettings();
			if (currSettings == null)
				return;
			// The reader stores each flag as an ASCII digit, so any byte other than '1' reads as
			// false.
			magCardAutoRead = (currSettings.bMagCardAutoRead == '1') ? true : false;
			EMOn = (currSettings.bEMOn == '1') ? true : false;
			RFIDAutoRead = (currSettings.bRFIDAutoRead == '1') ? true : false;
			MemoryAutoRead = (currSettings.bRFIDAutoReadModel == '1') ? true : false;
			// Both read modes come from one device byte, so UIDAutoRead is always the inverse of
			// MemoryAutoRead.
			UIDAutoRead = !MemoryAutoRead;
			// The letter maps to an index, with 'A' giving 0, 'B' giving 1 and 'C' giving 2, which
			// are the three card types that checkAddressAndBlksToRead accepts.
			supportedCardType = currSettings.bAutoCardType - 'A';
			// Turns the 6 password bytes into 12 hex characters, which setSettings later parses
			// back two at a time.
			readPass = BitConverter.ToString(currSettings.Password).Replace("-", "");
			startAddress = currSettings.wMemoryAddress.ToString("X4");
			// Formats with four hex digits, so a length of 4 becomes "0004", which Hex2Dec reads
			// back.
			readLength = currSettings.bReadLength.ToString("X4");
		}

		private static byte ToByte(Boolean value)
		{
			return (byte)(value ? 0x01 : 0x00);
		}

		private static Int32 Hex2Dec(String m)
		{
			// Throws FormatException on non-hex text; eight digits read as two's complement, so
			// "FFFFFFFF" gives -1.
			return Int32.Parse(m, System.Globalization.NumberStyles.HexNumber);
		}

		public int setSettings()
		{
			// Error checkings performed in previous functions
			// Read password
			String readPass = this.readPass;
			// Setup Settings
			SETTINGS newSettings = new SETTINGS();
			// Adding 0 or 1 to '0' yields the ASCII digit that getReadableSettings expects.
			newSettings.bMagCardAutoRead = (byte)('0' + ToByte(this.magCardAutoRead));
			newSettings.bEMOn = (byte)('0' + ToByte(this.EMOn));
			newSettings.bRFIDAutoRead = (byte)('0' + ToByte(this.RFIDAutoRead));
			newSettings.bRFIDAutoReadModel = (byte)('0' + ToByte(this.MemoryAutoRead));
			newSettings.bAutoCardType = (byte)('A' + this.supportedCardType);
			newSettings.wMemoryAddress = this.wStartAddress;
			newSettings.bReadLength = this.byteReadLength;
			// Each pair of hex characters fills one Password byte. An odd length makes Substring
			// throw, and more than 12 characters overruns the 6-byte array. bBeepSound,
			// bUpdateFirmware, MorePWD and revert are left zero.
			for (int i = 0; i < readPass.Length; i += 2)
				newSettings.Password[i / 2] = Convert.ToByte(readPass.Substring(i, 2), 16);
			return this.sysSaveSettings(newSettings);
		}

		// Group Board
		public int checkAddressAndBlksToRead()
		{
			// Read blksToRead
			String sReadLength = this.readLength;
			String sStartAddress = this.startAddress;

			// The fields below are assigned before any range check, so they hold the truncated
			// values even when -1 is returned; for example, 0x1FF becomes byte 0xFF.
			int startAddress = Hex2Dec(sStartAddress);
			int readLength = Hex2Dec(sReadLength);

			this.wStartAddress = (short)startAddress;
			this.byteReadLength = (byte)readLength;

			// Returns 1 when the range is valid, -1 when it is out of range or the card type is
			// unknown, and -2 when it crosses a 4-block boundary.
			if (startAddress < 0) return -1;

			if (supportedCardType == 0) //1k 
			{
				if (startAddress > S50_CAP - 1) return -1;
				if (startAddress + readLength > S50_CAP) return -1; // OUT_OF_BOUND
				if (readLength > ISO14443_BLKCAP) return -1;
				// For start 6 and length 3: 6 % 4 = 2, and 3 + 2 - 4 = 1 > 0, so -2 is returned.
				// For start 4 and length 4, 4 + 0 - 4 = 0, so the range passes.
				if ((readLength + startAddress % ISO14443_BLKCAP) - ISO14443_BLKCAP > 0) return -2; // CONTAIN_SECTOR
			}
			else if (supportedCardType == 1) //4k
			{
				if (startAddress > S70_CAP - 1) return -1;
				if (startAddress + readLength > S70_CAP) return -1; // OUT_OF_BOUND
				if (readLength > ISO14443_BLKCAP) return -1;
				if ((readLength + startAddress % ISO14443_BLKCAP) - ISO14443_BLKCAP > 0) return -2; // CONTAIN_SECTOR
			}
			else if (supportedCardType == 2) //iclass
			{
				if (startAddress > ISO15693_CAP - 1) return -1;
				if (startAddress + readLength > ISO15693_CAP) return -1; // OUT_OF_BOUND
				if (readLength > 4) return -1;
			}
			else
			{
				return -1;
			}

			return 1;
		}

		private SETTINGS sysGetSettings()
		{
			// Sends the low byte first on every machine, here {0x11, 0x01}.
			byte[] cmdComSetting = BitConverter.GetBytes((short)0x111);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(cmdComSetting);

			byte[] outPkg = PreparePackage(cmdComSetting);

			byte[] buffer = new byte[BUFFER_SIZE];

			rwCom.Write(outPkg, 0, outPkg.Length);

			// Waits a fixed 200 ms and then takes whatever has arrived; a reply that is only
			// partly received fails the size check below.
			System.Threading.Thread.Sleep(200);

			Int32 bytesToRead = rwCom.BytesToRead;

			// Read data from M2RW
			Int32 actualSize = rwCom.Read(buffer, 0, bytesToRead);

			// The length field counts every byte after itself, so a whole reply is dataSize + 4
			// bytes.
			Int32 dataSize = buffer[2];

			if (actualSize == dataSize + 4 &&
				buffer[6] == cmdComSetting[0] &&
				buffer[7] == cmdComSetting[1] &&
				dataSize - 6 >= SETTINGS_LENGTH)
			{
				byte[] data = new byte[dataSize];
				// Skips byte 8, which sysSaveSettings reads as a status code.
				Array.Copy(buffer, 9, data, 0, dataSize);

				return SETTINGS.ParseByteToSettings(data);
			}
			else
			{
				// Returns null on a bad reply, so getReadableSettings keeps its current values.
				return null;
			}
		}

		private byte sysSaveSettings(SETTINGS settings)
		{
			if (settings == null)
			{
				throw new Exception("Could no save settings. Settings structure is null");
			}

			byte[] buffer = new byte[BUFFER_SIZE];
			byte[] cmdSetComSetting = BitConverter.GetBytes((ushort)0x112);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(cmdSetComSetting);

			// With 30 data bytes the frame is 39 bytes long and its length field is 35.
			byte[] outPkg = PreparePackage(cmdSetComSetting, settings.SettingsAsByteArray(), SETTINGS_LENGTH);

			rwCom.Write(outPkg, 0, outPkg.Length);

			System.Threading.Thread.Sleep(200);

			Int32 bytesToRead = rwCom.BytesToRead;

			// Read data from M2RW
			Int32 actualSize = rwCom.Read(buffer, 0, bytesToRead);

			byte dataSize = buffer[2];

			// The XOR check covers buffer[4] through buffer[2 + dataSize] and is compared with the
			// final byte. On failure the method returns the device's nonzero status, or 0xFF if
			// the status byte was 0.
			if (actualSize == dataSize + 4 &&
				buffer[6] == cmdSetComSetting[0] &&
				buffer[7] == cmdSetComSetting[1] &&
				buffer[8] == ERR_SUCCESS &&
				buffer[3 + dataSize] == CRC(buffer, 4, dataSize - 1))
			{
				// Successfully updated configurations
				return ERR_SUCCESS;
			}
			else
			{
				// Returns error code
				return buffer[8] != ERR_SUCCESS ? buffer[8] : unchecked((byte)~ERR_SUCCESS);
			}
		}

		private byte[] PreparePackage(byte[] cmd)
		{
			return PreparePackage(cmd, null, 0);
		}

		/// <summary>
		/// Lays out the frame as header AA BB, a little-endian length, two zero bytes, a 2-byte
		/// command, the data, and an XOR checksum. The length counts everything after itself, so
		/// with no data it is 5 and the frame is 9 bytes.
		/// </summary>
		private byte[] PreparePackage(byte[] cmd, byte[] data, UInt16 dataSize)
		{
			byte[] pkg = new byte[9 + dataSize];

			// 1 header (2 bytes)
			pkg[0] = 0xAA;
			pkg[1] = 0xBB;

			// 2 length (2 bytes)
			UInt16 length = (UInt16)(dataSize + CMD_LENGTH + DEVICE_ID_LENGTH + CRC_LENGTH);
			// Splits the length into little-endian bytes, so 35 becomes 0x23 followed by 0x00.
			pkg[2] = Convert.ToByte(length & 0xFF);
			pkg[3] = Convert.ToByte(length >> 8);

			// 3 device id (1 byte)
			pkg[4] = 0x00;

			// 4 null (1 byte)
			pkg[5] = 0x00;

			// 5 command (2 bytes)
			Buffer.BlockCopy(cmd, 0, pkg, 6, CMD_LENGTH);

			// 6 data (using data size)
			if (data != null)
				Buffer.BlockCopy(data, 0, pkg, 8, dataSize);

			// 7 checksum 
			pkg[8 + dataSize] = CRC(pkg, 6, CMD_LENGTH + dataSize);

			return pkg;
		}

		/// <summary>
		/// XORs iLen bytes starting at startPos, so {0x11, 0x01} gives 0x10 and iLen 0 gives 0.
		/// </summary>
		private byte CRC(byte[] pData, int startPos, int iLen)
		{
			byte pCRC = 0;
			for (int i = startPos; i < startPos + iLen; i++)
				pCRC ^= pData[i];
			return pCRC;
		}
	}
}
