/*
 * Pairs a 32-bit USB vendor/product ID with a display name, which is either given or looked up
 * when the object is built.
 */
using System;

namespace Mx5Manager.Mx5FIC
{
    public class Mx5VidPid
    {
        private UInt32 VidPid;
        private String Name;

        public Mx5VidPid(UInt32 VidPid)
        {
            this.VidPid = VidPid;
            Name = GetName();
        }

        /// <summary>
        /// An explicit name skips the lookup.
        /// </summary>
        public Mx5VidPid(UInt32 VidPid, String Name)
        {
            this.VidPid = VidPid;
            this.Name = Name;
        }

        public UInt32 VIDPID
        {
            get { return VidPid; }
        }

        public String NAME
        {
            get { return Name; }
            set { Name = value; }
        }
        
        /// <summary>
        /// Three known values map to fixed names. Any other value becomes eight uppercase hex
        /// digits, for example 0x1234 gives "00001234".
        /// </summary>
        private String GetName()
        {
            switch (VidPid)
            {
                case 0x09909100:
                    return "MX5VIDPID_9100";
                case 0x09909104:
                    return "MX5VIDPID_9104";
                case 0x09909139:
                    return "MX5VIDPID_9139";
                default:
                    return VidPid.ToString("X8");
            }
        }

        public override String ToString()
        {
            return NAME;
        }
    }
}
