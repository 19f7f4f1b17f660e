/*
 * Holds a fixed pair of hardware ID and USB ID strings and exposes their concatenation as a
 * combined key.
 */
using DraveDor.Mx5Xml.Mx5XmlConfigurations;

namespace DraveDor.Mx5Xml
{
    public class Mx5XmlDevice
    {
        private string HwId;
        private string UsbId;


        public Mx5XmlDevice(string HwId, string UsbId)
        {
            this.HwId = HwId;
            this.UsbId = UsbId;
        }


        public string HWID
        {
            get { return this.HwId; }
        }


        public string USBID
        {
            get { return this.UsbId; }
        }


        /// <summary>
        /// Plain concatenation with no separator; for example "ABCD" and "1234" give "ABCD1234".
        /// </summary>
        public string UID
        {
            get { return this.HwId + this.UsbId; }
        }
    }
}
