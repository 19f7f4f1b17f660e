/*
 * Declares two enums of numeric codes: CAM, which groups sequence selectors, symbology indexes and
 * generic setting indexes, and CHANNEL, with four values.
 */
namespace DraveDor.Mx5Profile
{
    public enum CAM
    {
        FIRST_SEQ,
        SEC_SEQ,
        GEN_SET,
        // 2D symbologies
        MATX_2_5 = 0,
        PDF417 = 1,
        QR = 2,
        DATA_MATRIX = 3,
        GS1 = 4,
        MSIPLESSEY = 5,
        // 1D symbiolgoes
        EAN = 6,
        CODE39 = 7,
        CODE39_ASC2 = 8,
        CODE93 = 9,
        CODE128 = 10,
        INTLVE_2_5 = 11,
        CODABAR = 12,
        MAXICODE = 13,
        AZTEC = 14,

        // generic settings
        PREFIX = 0,
        PREFIX_VAL = 1,
        SUFFIX = 2,
        SUFFIX_VAL = 3,
        CR_ENABLE = 4,
        FIRST_READ_TIME = 5,
        SECOND_READ_TIME = 6,
        FIRSTSEQ_ENABLE = 7,
        SECSEQ_ENABLE = 8
    };

    public enum CHANNEL
    {
        VRS = 0x00,
        BT_COM = 0x01,
        BT_KB = 0x02,
        VRS_BTCOM = 0x03,

    };

}
