/*
 * A reader built from a function setting by copying its FN and ATTR. It has slots for one channel
 * and a channel list, both starting null.
 */
using System.Collections.Generic;

namespace Mx5Manager.Mx5FIC
{
    public class Mx5FicReader : Mx5Manager.Mx5Settings.Mx5Fn
    {
        private Mx5FicChannel Channel;
        private List<Mx5FicChannel> Channels;

        public Mx5FicReader(Mx5Manager.Mx5Settings.Mx5Fn Fn)
            :base(Fn.FN, Fn.ATTR)
        {
            Channel = null;
            Channels = null;
        }

        public Mx5FicChannel CHANNEL
        {
            get { return Channel; }
            set { Channel = value; }
        }

        public List<Mx5FicChannel> CHANNELS
        {
            get { return Channels; }
            set { Channels = value; }
        }

        public bool Update(Mx5FicChannel Channel)
        {
            return false;
        }
    }
}
