/*
 * Links each reader card-type code to a display label through two parallel arrays, and keeps six
 * command labels separate from that table. When the static class is first used, its field
 * initializers run in the order they are written, so every CARDTYPE field is set before cardTypes
 * copies their values. Because ushort is a value type, cardTypes holds copies: reassigning a
 * CARDTYPE field afterwards leaves the array entry as it was. None of the fields is const or
 * readonly, so any code in the assembly can overwrite a code, a label or a whole array.
 */
using System;

namespace GarneRix
{
    /// <summary>
    /// Command labels and reader card-type codes, with the names offered for them in the card-type
    /// list.
    /// </summary>
    static class Command
    {
        /// <summary>
        /// None of these six labels appears in cardTypes or cardTypesStr, so changing their text
        /// shifts no card-type index.
        /// </summary>
        public static string ReverseByByte = "Reverse By Byte";
        public static string ReverseByBit = "Reverse By Bit";
        public static string LeftShiftBit = "Left Shift Bit";
        public static string RightShiftBit = "Right Shift Bit";
        public static string LeftShiftByte = "Left Shift Byte";
        public static string RightShiftByte = "Right Shift Byte";

        /// <summary>
        /// Each card-type code is a 16-bit value. CARDTYPE_OFF (0x0000) is the entry that switches
        /// card reading off.
        /// </summary>
        public static ushort CARDTYPE_OFF = 0x0000;
        /// <summary>
        /// Each literal is a constant in the range 0 to 0xFFFF, so it converts to ushort without a
        /// cast. A literal above 0xFFFF would not compile here.
        /// </summary>
        public static ushort CARDTYPE_ADVANT_CSN_LEGIC = 0x7F31;
        public static ushort CARDTYPE_AWID = 0xFA02;
        public static ushort CARDTYPE_CARDAX_UID = 0xF602;
        public static ushort CARDTYPE_CASIRUSCO_GE_SECURITY_UTC = 0xFC02;
        public static ushort CARDTYPE_DEISTER_UID = 0xF401;
        public static ushort CARDTYPE_DESFIRE_CSN = 0x7F01;
        public static ushort CARDTYPE_DIGITAG = 0xFB11;
        public static ushort CARDTYPE_DIMPNA_UID = 0xF101;
        public static ushort CARDTYPE_EM_410X_RDR6E8X_COMPATIBLE = 0xFB01;
        public static ushort CARDTYPE_EM_410X_ALTERNATE = 0xFB02;
        public static ushort CARDTYPE_ETAG_CSN_SECURA_KEY = 0x7E31;
        public static ushort CARDTYPE_FARPOINTE_DATA_PYRAMID_26_BIT = 0xEA22;
        public static ushort CARDTYPE_FARPOINTE_DATA_PYRAMID_UID = 0xEA21;
        /// <summary>
        /// This field and CARDTYPE_GPROXII_ID (0xF504) are declared in different groups, yet they
        /// sit next to each other at indices 18 and 19 in cardTypes. The order of the arrays, not
        /// the order of the declarations, decides list position.
        /// </summary>
        public static ushort CARDTYPE_GPROXII_UID = 0xF503;
        public static ushort CARDTYPE_HID_ICLASS_CSN = 0x7D01;
        /// <summary>
        /// In cardTypes this field is at index 24, just after CARDTYPE_HID_PROX_RDR608X_COMPATIBLE
        /// at index 23, and both hold 0xEF04. Array.IndexOf(cardTypes, 0xEF04) returns the first
        /// match, 23, so a lookup by code never reaches the "HID Prox UID" label at index 24.
        /// </summary>
        public static ushort CARDTYPE_HID_PROX = 0xEF04;
        public static ushort CARDTYPE_HITAG_1_AND_S_RDR6H8X_COMPATIBLE = 0xF302;
        public static ushort CARDTYPE_HITAG_1_AND_S_ALTERNATE = 0xF304;
        public static ushort CARDTYPE_HITAG_2_PRIMARY = 0xF201;
        public static ushort CARDTYPE_HITAG_2_ALTERNATE = 0xF204;
        public static ushort CARDTYPE_ICODE_CSN_PHILIPS_NXP = 0x7E01;
        public static ushort CARDTYPE_ITAG_CSN_IBM = 0x7F11;
        public static ushort CARDTYPE_INDALA_ASP_26_BIT_MOTOROLA = 0xFD02;
        public static ushort CARDTYPE_INDALA_ASP_UID_MOTOROLA = 0xFD01;
        public static ushort CARDTYPE_INDALA_ASP_CUSTOM = 0xFD04;
        public static ushort CARDTYPE_INDALA_ASPPLUS_UID_MOTOROLA = 0xED02;
        public static ushort CARDTYPE_INDALA_ASPPLUS_CUSTOM = 0xED05;
        public static ushort CARDTYPE_IOPROX_KANTECH = 0xF902;
        public static ushort CARDTYPE_ISO_14443A_CSN = 0x7F21;
        public static ushort CARDTYPE_ISO_15693_CSN = 0x7E21;
        /// <summary>
        /// The 26-bit code is declared before the UID code here, but in cardTypes the UID comes
        /// first (index 44) and the 26-bit code second (index 45). Moving these declarations has no
        /// effect on either list.
        /// </summary>
        public static ushort CARDTYPE_KERI_NXT_26_BIT = 0xEA02;
        public static ushort CARDTYPE_KERI_NXT_UID = 0xEA01;
        public static ushort CARDTYPE_KERI_UID_RDR6K8X_COMPATIBLE = 0xF802;
        public static ushort CARDTYPE_MIFARE_CSN_PHILIPS_NXP = 0x7F41;
        public static ushort CARDTYPE_MIFARE_ULTRALIGHT_CSN_PHILIPS_NXP = 0x7F51;
        public static ushort CARDTYPE_MYD_CSN_INFINEON = 0x7E11;
        public static ushort CARDTYPE_NEXKEY_QUADRAKEY_KEYMATE_2SMART_KEY_HONEYWELL = 0xF722;
        public static ushort CARDTYPE_NEXWATCH_HONEYWELL = 0xF712;
        public static ushort CARDTYPE_PYRAMID_FARPOINTE_DATA_26_BIT = 0xEA12;
        public static ushort CARDTYPE_PYRAMID_FARPOINTE_DATA_UID = 0xEA11;
        public static ushort CARDTYPE_RADIO_KEY_SECURA_KEY02_RDR6Z8X_COMPATIBLE = 0xEB02;
        public static ushort CARDTYPE_RDR758X_EQUIVALENT = 0x6F01;
        public static ushort CARDTYPE_READYKEY_PRO_UID = 0xF004;
        public static ushort CARDTYPE_ROSSLARE = 0xFB21;
        public static ushort CARDTYPE_RUSSWIN_UID = 0xF612;
        public static ushort CARDTYPE_SECURA_KEY01 = 0xEC01;
        /// <summary>
        /// The fields below form a second group. They are still declared above cardTypes, which is
        /// what lets the array read their assigned values.
        /// </summary>
        public static ushort CARDTYPE_TAGIT_CSN_TEXAS_INSTRUMENTS = 0x7E41;
        
        /// <summary>
        /// If a CARDTYPE field were declared below cardTypes, it would still read as 0 when the
        /// array is built, because static initializers run in textual order. Its list entry would
        /// then hold the same value as CARDTYPE_OFF.
        /// </summary>
        public static ushort CARDTYPE_CDVI = 0xE912;
        public static ushort CARDTYPE_CEPAS = 0x7A01;
        public static ushort CARDTYPE_COTAG = 0xDF01;
        public static ushort CARDTYPE_FELICA = 0x7C01;
        public static ushort CARDTYPE_GPROXII_ID = 0xF504;
        public static ushort CARDTYPE_HID_ICLASS_ID = 0x0100;
        public static ushort CARDTYPE_HID_SEOS = 0x0101;
        /// <summary>
        /// This has the same value as CARDTYPE_HID_PROX (0xEF04). ADVANT_CSN_LEGIC and
        /// LEGIC_STANDARD_ADVANT_CSN share 0x7F31, and the two MIFARE Classic secure-file codes
        /// share 0x301. A code value therefore does not pick out one list entry; the list position
        /// does.
        /// </summary>
        public static ushort CARDTYPE_HID_PROX_RDR608X_COMPATIBLE = 0xEF04;
        public static ushort CARDTYPE_ID_TECK_RDR6A8X_COMPATIBLE = 0xE401;
        public static ushort CARDTYPE_ID_TECK_ALTERNATE = 0xE402;
        public static ushort CARDTYPE_INDALA_ECR_CUSTOM = 0xFD05;
        public static ushort CARDTYPE_ISO_14443B_CSN = 0x7B01;
        public static ushort CARDTYPE_ISONAS = 0xFA03;
        public static ushort CARDTYPE_LEGIC_STANDARD_CSN = 0x7901;
        /// <summary>
        /// Array.IndexOf(cardTypes, 0x7F31) returns 1, the "Advant CSN (Legic)" entry, so a lookup
        /// by this code finds index 1 and never index 48.
        /// </summary>
        public static ushort CARDTYPE_LEGIC_STANDARD_ADVANT_CSN = 0x7F31;
        /// <summary>
        /// 0x201 is the same value as 0x0201. Hex literals need no padding to four digits.
        /// </summary>
        public static ushort CARDTYPE_MIFARE_EV1_SECURE_FILE_DATA = 0x201;
        public static ushort CARDTYPE_MIFARE_EV1_CSN_SECURE_FILE = 0x202;
        public static ushort CARDTYPE_MIFARE_CLASSIC_SECURE_FILE_DATA = 0x301;
        /// <summary>
        /// Array.IndexOf on 0x301 returns 52, so a lookup by this code lands on "MiFare Classic
        /// Secure File Data" and not on index 53.
        /// </summary>
        public static ushort CARDTYPE_MIFARE_CLASSIC_CSN_SECURE_FILE_DATA = 0x301;
        public static ushort CARDTYPE_NEDAP = 0xE301;
        public static ushort CARDTYPE_PARADOX = 0xE902;
        public static ushort CARDTYPE_POSTECH = 0xE922;
        public static ushort CARDTYPE_RDR758X_EXPANDED_CSN = 0x6F02;
        public static ushort CARDTYPE_TOPAZ_CSN = 0x7F02;
        /// <summary>
        /// Urmet is the last entry, at index 72, and both arrays hold 73 entries. For a code not
        /// present in cardTypes, Array.IndexOf returns -1, and using -1 as an index into
        /// cardTypesStr throws IndexOutOfRangeException.
        /// </summary>
        public static ushort CARDTYPE_URMET = 0xFC03;

        /// <summary>
        /// This array runs parallel to cardTypesStr. Entry i here is the code for the label at
        /// entry i there, so both must hold the same number of entries in the same order. Adding,
        /// removing or moving an entry in only one array shifts every later label onto the wrong
        /// code. The order is alphabetical by label, with OFF first at index 0.
        /// </summary>
        public static ushort[] cardTypes = new ushort[]
        {
            CARDTYPE_OFF,
            CARDTYPE_ADVANT_CSN_LEGIC,
            CARDTYPE_AWID,
            CARDTYPE_CARDAX_UID,
            CARDTYPE_CASIRUSCO_GE_SECURITY_UTC,
            CARDTYPE_CDVI,
            CARDTYPE_CEPAS,
            CARDTYPE_COTAG,
            CARDTYPE_DEISTER_UID,
            CARDTYPE_DESFIRE_CSN,
            CARDTYPE_DIGITAG,
            CARDTYPE_DIMPNA_UID,
            CARDTYPE_EM_410X_RDR6E8X_COMPATIBLE,
            CARDTYPE_EM_410X_ALTERNATE,
            CARDTYPE_ETAG_CSN_SECURA_KEY,
            CARDTYPE_FARPOINTE_DATA_PYRAMID_26_BIT,
            CARDTYPE_FARPOINTE_DATA_PYRAMID_UID,
            CARDTYPE_FELICA,
            CARDTYPE_GPROXII_UID,
            CARDTYPE_GPROXII_ID,
            CARDTYPE_HID_ICLASS_CSN,
            CARDTYPE_HID_ICLASS_ID,
            CARDTYPE_HID_SEOS,
            CARDTYPE_HID_PROX_RDR608X_COMPATIBLE,
            CARDTYPE_HID_PROX,
            CARDTYPE_HITAG_1_AND_S_RDR6H8X_COMPATIBLE,
            CARDTYPE_HITAG_1_AND_S_ALTERNATE,
            CARDTYPE_HITAG_2_PRIMARY,
            CARDTYPE_HITAG_2_ALTERNATE,
            CARDTYPE_ICODE_CSN_PHILIPS_NXP,
            CARDTYPE_ITAG_CSN_IBM,
            CARDTYPE_ID_TECK_RDR6A8X_COMPATIBLE,
            CARDTYPE_ID_TECK_ALTERNATE,
            CARDTYPE_INDALA_ASP_26_BIT_MOTOROLA,
            CARDTYPE_INDALA_ASP_UID_MOTOROLA,
            CARDTYPE_INDALA_ASP_CUSTOM,
            CARDTYPE_INDALA_ASPPLUS_UID_MOTOROLA,
            CARDTYPE_INDALA_ASPPLUS_CUSTOM,
            CARDTYPE_INDALA_ECR_CUSTOM,
            CARDTYPE_IOPROX_KANTECH,
            CARDTYPE_ISO_14443A_CSN,
            CARDTYPE_ISO_14443B_CSN,
            CARDTYPE_ISO_15693_CSN,
            CARDTYPE_ISONAS,
            CARDTYPE_KERI_NXT_UID,
            CARDTYPE_KERI_NXT_26_BIT,
            CARDTYPE_KERI_UID_RDR6K8X_COMPATIBLE,
            CARDTYPE_LEGIC_STANDARD_CSN,
            CARDTYPE_LEGIC_STANDARD_ADVANT_CSN,
            CARDTYPE_MIFARE_CSN_PHILIPS_NXP,
            CARDTYPE_MIFARE_EV1_SECURE_FILE_DATA,
            CARDTYPE_MIFARE_EV1_CSN_SECURE_FILE,
            CARDTYPE_MIFARE_CLASSIC_SECURE_FILE_DATA,
            CARDTYPE_MIFARE_CLASSIC_CSN_SECURE_FILE_DATA,
            CARDTYPE_MIFARE_ULTRALIGHT_CSN_PHILIPS_NXP,
            CARDTYPE_MYD_CSN_INFINEON,
            CARDTYPE_NEDAP,
            CARDTYPE_NEXKEY_QUADRAKEY_KEYMATE_2SMART_KEY_HONEYWELL,
            CARDTYPE_NEXWATCH_HONEYWELL,
            CARDTYPE_PARADOX,
            CARDTYPE_POSTECH,
            CARDTYPE_PYRAMID_FARPOINTE_DATA_26_BIT,
            CARDTYPE_PYRAMID_FARPOINTE_DATA_UID,
            CARDTYPE_RADIO_KEY_SECURA_KEY02_RDR6Z8X_COMPATIBLE,
            CARDTYPE_RDR758X_EQUIVALENT,
            CARDTYPE_RDR758X_EXPANDED_CSN,
            CARDTYPE_READYKEY_PRO_UID,
            CARDTYPE_ROSSLARE,
            CARDTYPE_RUSSWIN_UID,
            CARDTYPE_SECURA_KEY01,
            CARDTYPE_TAGIT_CSN_TEXAS_INSTRUMENTS,
            CARDTYPE_TOPAZ_CSN,
            CARDTYPE_URMET
        };

        /// <summary>
        /// These are display labels, one per cardTypes entry at the same index. For example, index
        /// 2 "Awid : RDR-698x Compatible" pairs with CARDTYPE_AWID (0xFA02). The text here is what
        /// the user sees; the code at the same index is what gets used.
        /// </summary>
        public static string[] cardTypesStr = new string[] 
        {
            "--- OFF ---",
            "Advant CSN (Legic)",
            "Awid : RDR-698x Compatible",
            "Cardax UID : RDR-6C8x Compatible",
            "CASI-RUSCO (GE Security, UTC) : RDR-628x Compatible",
            "CDVI",
            "CEPAS",
            "Cotag",
            "Deister UID",
            "DESFire CSN (Oyster, NFC 4)",
            "DIGITAG",
            "Dimpna UID",
			"EM 410x : RDR-6E8x Compatible",
			"EM 410x Alternate",
			"etag CSN (Secura Key)",
			"Farpointe Data (Pyramid) PSC-1 26 Bit : RDR-647x Compatible",
			"Farpointe Data (Pyramid) UID",
			"FeliCa",
			"GProx-II UID : RDR-6G8x Compatible",
			"GProx-II ID",
			"HID iCLASS CSN",
			"HID iCLASS ID (iClass SE)",
			"HID SEOS",
			"HID PROX : RDR-608x Compatible",
			"HID Prox UID",
			"HiTag 1 & S : RDR-6H8x Compatible",
			"HiTag 1 & S Alternate",
			"HiTag 2 : RDR-6H8x Compatible",
			"HiTag 2 Alternate",
			"I-Code CSN (Philips, NXP)",
			"I-tag CSN (IBM)",
			"ID Teck : RDR-6A8x Compatible",
			"ID Teck Alternate",
			"Indala ASP 26 bit (Motorola) : RDR-638x Compatible",
			"Indata ASP UID (Motorola)",
			"Indala ASP Custom : Please contact Velmora sales",
			"Indala ASP + UID (Motorola)",
			"Indala ASP + Custom : Please contact Velmora sales",
			"Indala ECR Custom : Please contact Velmora sales",
			"ioProx (Kantech) : RDR-678x Compatible",
			"ISO 14443A CSN",
			"ISO 14443B CSN",
			"ISO 15693 CSN",
			"Isonas",
			"Keri NXT UID",
			"Keri PSC-1 26 Bit",
			"Keri UID : RDR-6K8x Compatible",
			"Legic Standard (Prime) CSN",
			"Legic Standard or Advant CSN",
			"MiFare CSN (Philips, NXP)",
			"MiFare EV1 Secure File Data",
			"MiFare EV1 CSN + Secure File",
			"MiFare Classic Secure File Data",
			"MiFare Classic CSN + Secure File",
			"MiFare Ultralight CSN (Philips, NXP, NFC 2)",
			"my-d CSN (Infineon)",
			"Nedap",
			"NexKey, Quadrakey, KeyMate, 2Smart Key (Honeywell)",
			"Nexwatch (Honeywell) : RDR-6N8x Compatible",
			"Paradox",
			"Postech",
			"Pyramid (Farpointe Data) PSC-1 26 Bit",
			"Pyramid (Farpointe Data) UID",
			"Radio Key (Secura Key -02) RKCx-02 : RDR-6Z8x Compatible",
			"RDR-758x Equivalent",
			"RDR-758x Expanded CSN",
			"ReadyKey Pro UID : RDR-6R8x Compatible",
			"Rosslare",
			"Russwin UID",
			"Secura Key -01 RKCx-01",
			"Tag-It CSN (Texas Instruments)",
			"Topaz CSN (NFC 1)",
            "Urmet"
        };
    }
}
