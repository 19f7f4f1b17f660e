/*
 * Masks and shifts for eight 3-bit fields packed into 24 bits, from high to low; a field is read
 * as (value & mask) >> shift, so 0xE00000 >> 21 gives 7.
 */
namespace HwidParse
{
    enum BITMASK : int
    {
        MAG =   0xE00000,
        BAR =   0x1C0000,
        FP =    0x038000,
        RFID =  0x007000,
        DISP =  0x000E00,
        TOUCH = 0x0001C0,
        CHARGE = 0x000038,
        WCOM =  0x000007
    }

    enum SHIFT : int
    {
        MAG =   21,
        BAR =   18,
        FP =    15,
        RFID =  12,
        DISP =  9,
        TOUCH = 6,
        CHARGE = 3,
        WCOM = 0
    }
}
