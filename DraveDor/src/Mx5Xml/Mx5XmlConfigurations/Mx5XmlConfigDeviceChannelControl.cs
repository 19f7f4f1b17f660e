/*
 * Keeps one device's channel settings as raw strings and answers whether a given channel number
 * appears in its comma-separated channel list. Every field starts empty. Only InList interprets a
 * value, and it parses the list again on each call, so a change to CHANNELS takes effect on the
 * next check.
 */
using System;
using System.Xml.XPath;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
    public class Mx5XmlConfigDeviceChannelControl
    {
        private string DeviceName;
        private string IdNbr;
        private string Channels;
        private string Independant;
        private string RequireDedicatedChannel;

        // Class Constructors/////////////////////////////
        public Mx5XmlConfigDeviceChannelControl()
        {
            DeviceName = string.Empty;
            IdNbr = string.Empty;
            Channels = string.Empty;
            Independant = string.Empty;
            RequireDedicatedChannel = string.Empty;
        }

        // Class Properties//////////////////////////////
        public string NAME
        {
            get { return DeviceName; }
            set { DeviceName = value; }
        }
        public string IDNBR
        {
            get { return IdNbr; }
            set { IdNbr = value; }
        }
        public string CHANNELS
        {
            get { return Channels; }
            set { Channels = value; }
        }
        public string INDEPENDANT
        {
            get { return Independant; }
            set { Independant = value; }
        }
        public string DEDICATED
        {
            get { return RequireDedicatedChannel; }
            set { RequireDedicatedChannel = value; }
        }

        // Class Methods /////////////////////////
        public bool InList(byte ch)
        {
            if (string.IsNullOrEmpty(Channels))
                return false;
            foreach (string cdt in Channels.Split(','))
            {
                // Convert.ToByte throws rather than skipping when an entry is not a whole number
                // from 0 to 255, as with the empty middle entry of "1,,4" or with "300"; entries
                // before the bad one are still compared first.
                if (Convert.ToByte(cdt) == ch)
                    return true;
            }
            return false;
        }        
    }
}
