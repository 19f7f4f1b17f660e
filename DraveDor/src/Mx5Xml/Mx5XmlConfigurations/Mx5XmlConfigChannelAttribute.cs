/*
 * Holds one channel's attributes as four plain strings, each starting empty and read or written
 * through an upper-case property; nothing here parses or checks the values, so flags such as
 * shareable stay as raw text.
 */
namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
    public class Mx5XmlConfigChannelAttribute
    {
        string Name;
        string IdNbr;
        string Shareable;
        string CanBeDedicated;

        public Mx5XmlConfigChannelAttribute()
        {
            Name = string.Empty;
            IdNbr = string.Empty;
            Shareable = string.Empty;
            CanBeDedicated = string.Empty;
        }
        public string NAME
        {
            get { return Name; }
            set { Name = value; }
        }
        public string IDNBR
        {
            get { return IdNbr; }
            set { IdNbr = value; }
        }
        public string SHAREABLE
        {
            get { return Shareable; }
            set { Shareable = value; }
        }
        /// <summary>
        /// DEDICATED reads and writes the CanBeDedicated field, so this property's name does not
        /// match the field it wraps.
        /// </summary>
        public string DEDICATED
        {
            get { return CanBeDedicated; }
            set { CanBeDedicated = value; }
        }
    }
}
