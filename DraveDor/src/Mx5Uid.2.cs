/*
 * Packs eight bit fields into one 32-bit id and reads them back: VER in bits 30-31, OEM in bit 29,
 * PRJ in 25-28, PCB in 24, MDL in 16-23, M in 11-15, N in 4-10 and R in 0-3. Each constructor
 * masks its arguments and shifts them into place. Each property shifts the stored id down and
 * masks it again. No member changes the id after construction.
 */
using System;

namespace DraveDor {
    public class Mx5UID {

        private const uint MX5ID_MASK_VER = 0x3;
        private const uint MX5ID_MASK_OEM = 0x1;
        private const uint MX5ID_MASK_PRJ = 0xf;
        private const uint MX5ID_MASK_PCB = 0x1;
        private const uint MX5ID_MASK_MDL = 0xff;
        private const uint MX5ID_MASK_M = 0x1f;
        private const uint MX5ID_MASK_N = 0x7f;
        private const uint MX5ID_MASK_R = 0xf;

        private const int MX5ID_SHIFT_VER = 30;
        private const int MX5ID_SHIFT_OEM = 29;
        private const int MX5ID_SHIFT_PRJ = 25;
        private const int MX5ID_SHIFT_PCB = 24;
        private const int MX5ID_SHIFT_MDL = 16;
        private const int MX5ID_SHIFT_M = 11;
        private const int MX5ID_SHIFT_N = 4;
        private const int MX5ID_SHIFT_R = 0;

        /// <summary>
        /// The 13-bit HWID field at shift 16 spans bits 16-28, so it covers PRJ, PCB and MDL
        /// together rather than being a separate field.
        /// </summary>
        private const uint MX5ID_MASK_HWID = 0x1FFF;
        private const int MX5ID_SHIFT_HWID = 16;

        uint id;

        public Mx5UID ( ) {
            id = 0x02011800;
        }        
        public Mx5UID ( uint id ) {
            this.id = id;
        }
        public Mx5UID ( uint ver, uint oem, uint prj, uint pcb, uint mdl, uint m, uint n, uint r ) {
            // Example: ver 1, oem 0, prj 2, pcb 0, mdl 0x10, m 1, n 2, r 3 gives 0x40000000 |
            // 0x04000000 | 0x00100000 | 0x800 | 0x20 | 3 = 0x44100823. An argument wider than its
            // mask silently loses its high bits, so m = 33 is stored as 1.
            id = ( ver & MX5ID_MASK_VER ) << MX5ID_SHIFT_VER |
                 ( oem & MX5ID_MASK_OEM ) << MX5ID_SHIFT_OEM |
                 ( prj & MX5ID_MASK_PRJ ) << MX5ID_SHIFT_PRJ |
                 ( pcb & MX5ID_MASK_PCB ) << MX5ID_SHIFT_PCB |
                 ( mdl & MX5ID_MASK_MDL ) << MX5ID_SHIFT_MDL |
                 ( m & MX5ID_MASK_M ) << MX5ID_SHIFT_M |
                 ( n & MX5ID_MASK_N ) << MX5ID_SHIFT_N |
                 ( r & MX5ID_MASK_R ) << MX5ID_SHIFT_R;
        }
        public Mx5UID ( uint ver, uint oem, uint hwid, uint m, uint n, uint r ) {
            // hwid fills PRJ, PCB and MDL in one step. For example, hwid 0x1234 is stored as
            // 0x12340000, which reads back as PRJ 9, PCB 0 and MDL 0x34.
            id = ( ver & MX5ID_MASK_VER ) << MX5ID_SHIFT_VER |
                 ( oem & MX5ID_MASK_OEM ) << MX5ID_SHIFT_OEM |
                 ( hwid & MX5ID_MASK_HWID ) << MX5ID_SHIFT_HWID |
                 ( m & MX5ID_MASK_M ) << MX5ID_SHIFT_M |
                 ( n & MX5ID_MASK_N ) << MX5ID_SHIFT_N |
                 ( r & MX5ID_MASK_R ) << MX5ID_SHIFT_R;

        }
        public uint ID {
            get { return id; }
        }
        public uint VER {
            get { return ( this.id >> MX5ID_SHIFT_VER ) & MX5ID_MASK_VER; }
        }
        public uint OEM {
            get { return ( this.id >> MX5ID_SHIFT_OEM ) & MX5ID_MASK_OEM; }
        }
        public uint PRJ {
            get { return ( this.id >> MX5ID_SHIFT_PRJ ) & MX5ID_MASK_PRJ; }
        }
        public uint PCB {
            get { return ( this.id >> MX5ID_SHIFT_PCB ) & MX5ID_MASK_PCB; }
        }
        public uint MDL {
            get { return ( this.id >> MX5ID_SHIFT_MDL ) & MX5ID_MASK_MDL; }
        }
        public uint M {
            get { return ( this.id >> MX5ID_SHIFT_M ) & MX5ID_MASK_M; }
        }
        public uint N {
            get { return ( this.id >> MX5ID_SHIFT_N ) & MX5ID_MASK_N; }
        }
        public uint R {
            get { return ( this.id >> MX5ID_SHIFT_R ) & MX5ID_MASK_R; }
        }
        public uint HWID {
            // This uses the MDL shift, which equals the HWID shift of 16, so it returns bits
            // 16-28.
            get { return ( this.id >> MX5ID_SHIFT_MDL ) & MX5ID_MASK_HWID; }
        }
        public string VERSION {
            // The three fields are joined as decimal numbers, so 0x44100823 gives "1.2.3".
            get { return M.ToString( ) + "." + N + "." + R; }
        }
        public byte[] GetBytes ( ) {
            // The byte order follows the machine's endianness. On a little-endian machine,
            // 0x44100823 gives 23 08 10 44.
            return BitConverter.GetBytes( id );
        }
        public override string ToString( ) {
            // Always eight upper-case hex digits with leading zeros, so 0x823 gives "00000823".
            return id.ToString( "X8" );
        }
        /// <summary>
        /// Mx5XmlConfig.GetChannelDescriptions uses this to turn an application id into "M.N.R"
        /// text for version matching.
        /// </summary>
        public static string GetVersion ( uint Id ) {
            DraveDor.Mx5UID uid = new Mx5UID( Id );
            return uid.VERSION;
        }
    }
}
