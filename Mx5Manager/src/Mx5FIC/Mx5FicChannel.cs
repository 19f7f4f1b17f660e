/*
 * Turns an interface setting into a channel that copies its port and attribute, is named after the
 * port number and starts as available.
 */
using System;

namespace Mx5Manager.Mx5FIC
{
    public class Mx5FicChannel : Mx5Manager.Mx5Settings.Mx5If
    {
        private bool Available;
        private String Name;
        private Int32 SharedCount;

        public Mx5FicChannel(Mx5Manager.Mx5Settings.Mx5If If)
            :base(If.PORT, If.ATTR, "")
        {
            Name = PORT.ToString();
            Available = true;
            SharedCount = 0;
        }

        public bool AVAILABLE
        {
            get { return Available; }
            set { Available = value; }
        }

        public bool Update(Mx5FicReader Reader)
        {
            return false;
        }

        public String NAME
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>
        /// Returns base.NAME, which is not the port-based Name that this class's NAME property
        /// exposes.
        /// </summary>
        public override String ToString()
        {
            return base.NAME;
        }
    }
}
