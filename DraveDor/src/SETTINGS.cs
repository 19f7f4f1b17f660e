/*
 * Mirrors the reader's 30-byte settings block. ParseByteToSettings unpacks a received array into
 * fields at fixed offsets, and SettingsAsByteArray packs the fields back using the same offsets:
 * bytes 0–4 are flags and the card type, 5–6 the address, 7 and 8 single bytes, 9–14 Password,
 * 15–16 MorePWD, 17 bEMOn and 18–29 revert.
 */
using System;

namespace DraveDor
{
	public class SETTINGS
	{
		public byte bMagCardAutoRead;
		public byte bRFIDAutoRead;
		public byte bBeepSound;
		public byte bRFIDAutoReadModel;
		public byte bAutoCardType;
		public short wMemoryAddress;
		public byte bReadLength;
		public byte bUpdateFirmware;
		public byte[] Password;
		public byte[] MorePWD;
		public byte bEMOn;
		public byte[] revert;

		/// <summary>
		/// Pre-sizes the arrays so that SettingsAsByteArray always has 6, 2 and 12 source bytes to
		/// copy, all zero by default.
		/// </summary>
		public SETTINGS()
		{
			Password = new byte[6];
			MorePWD = new byte[2];
			revert = new byte[12];
		}

		/// <summary>
		/// The input must hold at least 30 bytes, or the copies throw.
		/// </summary>
		public static SETTINGS ParseByteToSettings(byte[] settingsArray)
		{
			SETTINGS result = new SETTINGS();

			result.bMagCardAutoRead = settingsArray[0];
			result.bRFIDAutoRead = settingsArray[1];
			result.bBeepSound = settingsArray[2];
			result.bRFIDAutoReadModel = settingsArray[3];
			result.bAutoCardType = settingsArray[4];
			byte[] tempAddressArray = new byte[2];
			Array.Copy(settingsArray, 5, tempAddressArray, 0, 2);
			// Reads the two bytes in machine order; on little-endian, {0x10, 0x00} gives 16.
			result.wMemoryAddress = BitConverter.ToInt16(tempAddressArray, 0);
			result.bReadLength = settingsArray[7];
			result.bUpdateFirmware = settingsArray[8];
			result.Password = new byte[6];
			Array.Copy(settingsArray, 9, result.Password, 0, 6);
			result.MorePWD = new byte[2];
			Array.Copy(settingsArray, 15, result.MorePWD, 0, 2);
			result.bEMOn = settingsArray[17];
			result.revert = new byte[12];
			Array.Copy(settingsArray, 18, result.revert, 0, 12);
			// Stores the 12 bytes reversed, and SettingsAsByteArray writes them as held, so a
			// parse-then-pack round trip emits them in reverse of the received order.
			Array.Reverse(result.revert);

			return result;
		}

		public byte[] SettingsAsByteArray()
		{
			byte[] result = new byte[30];

			result[0] = bMagCardAutoRead;
			result[1] = bRFIDAutoRead;
			result[2] = bBeepSound;
			result[3] = bRFIDAutoReadModel;
			result[4] = bAutoCardType;
			byte[] tempAddressArray = BitConverter.GetBytes(wMemoryAddress);

			// Writes the address low byte first on every machine: 0x0102 puts 0x02 at index 5 and
			// 0x01 at index 6.
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(tempAddressArray);
			}

			Array.Copy(tempAddressArray, 0, result, 5, 2);
			result[7] = bReadLength;
			result[8] = bUpdateFirmware;
			Array.Copy(Password, 0, result, 9, 6);
			Array.Copy(MorePWD, 0, result, 15, 2);
			result[17] = bEMOn;
			Array.Copy(revert, 0, result, 18, 12);

			return result;
		}
	}
}
