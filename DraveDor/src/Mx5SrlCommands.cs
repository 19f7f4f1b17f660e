/*
 * Defines byte offsets of serial frame fields, with DATA and RESULT sharing offset 8, plus two
 * command codes.
 */
namespace DraveDor
{
	internal enum POS
	{
		HEADER_1		= 0x00,
		HEADER_2		= 0x01,
		CMD_LEN_LO		= 0x02,
		CMD_LEN_HI		= 0x03,
		CARD_ID_LO		= 0x04,
		CARD_ID_HI		= 0x05,
		CMD				= 0x06,
		DATA			= 0x08,
		RESULT			= 0x08
	}
	
	internal enum CMD
	{
		// mx5+ cmds;
		SYS_GET_SETTINGS		= 0x0111,
		SYS_SAVE_SETTINGS		= 0x0112
	}
}
