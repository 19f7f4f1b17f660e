/*
 * Carries a read-only description of an output control made of four strings: VER, HWID, PID and
 * DESC, all fixed by the constructor, since no property has a setter.
 */
using System.Xml.XPath;

namespace DraveDor.Mx5Xml.Mx5XmlConfigurations
{
    public class Mx5XmlConfigOutputControlDescription
    {
        private string hwid;
        private string pid;
        private string ver;
        private string desc;

        /// <summary>
        /// Arguments arrive as ver, hwid, pid, desc, an order unlike the field declarations, so
        /// callers must pass the version first.
        /// </summary>
        public Mx5XmlConfigOutputControlDescription(string ver, string hwid, string pid, string desc)
        {
            this.ver = ver;
            this.hwid = hwid;
            this.pid = pid;
            this.desc = desc;
        }
        public string VER {
            get { return ver; }
        }

        public string HWID
        {
            get { return hwid; }
        }
        public string PID
        {
            get { return pid; }
        }

        public string DESC
        {
            get { return desc; }
        }
    }
}
