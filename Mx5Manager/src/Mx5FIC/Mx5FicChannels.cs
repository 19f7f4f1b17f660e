/*
 * Builds a list of channels, one for each interface entry in a settings object.
 */
using System;
using System.Collections.Generic;

namespace Mx5Manager.Mx5FIC
{
    public class Mx5FicChannels
    {
        private List<Mx5FicChannel> Channels;

        public Mx5FicChannels()
        {
            Channels = null;
        }

        /// <summary>
        /// The list is created on the first item, so CHANNELS stays null when the setting is null
        /// or its IFS is empty.
        /// </summary>
        public Mx5FicChannels(Mx5Manager.Mx5Settings.Mx5SettingIf If)
        {
            if (If == null)
            {
                Channels = null;
                return;
            }

            foreach (Mx5Manager.Mx5Settings.Mx5If Mx5If in If.IFS)
            {
                Mx5FicChannel Channel = new Mx5FicChannel(Mx5If);

                if (Channels == null)
                {
                    Channels = new List<Mx5FicChannel>();
                }

                Channels.Add(Channel);
            }
        }

        public Mx5FicChannels(UInt32[] UsbVidPids)
        {
        }

        public List<Mx5FicChannel> CHANNELS
        {
            get { return Channels; }
            set { Channels = value; }
        }

        public List<Mx5FicChannel> GetChannels(UInt32 UsbVidPid)
        {
            return null;
        }
    }
}
