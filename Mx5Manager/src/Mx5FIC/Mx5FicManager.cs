/*
 * Holds the function, interface and connection settings along with USB vendor/product IDs, and
 * links readers to channels. Update rebuilds the readers from the functions and the channels from
 * the interfaces. Then, for each connection, it finds the reader whose function matches and the
 * channel whose port matches, and asks each to update against the other, stopping at the first
 * failure.
 */
using System;
using System.Collections.Generic;
using Mx5Manager.Mx5Settings;

namespace Mx5Manager.Mx5FIC
{
    public class Mx5FicManager
    {
        private Mx5SettingFn Fn;
        private Mx5SettingIf If;
        private Mx5SettingCn Cn;
        /// <summary>
        /// VidPid0 keeps the value given at construction, while VidPid can be changed later.
        /// </summary>
        private UInt32 VidPid0;
        private UInt32 VidPid;
        private List<UInt32> VidPidList;

        private Mx5FicReaders Readers;
        private Mx5FicChannels Channels;

        public Mx5FicManager(Mx5SettingFn Fn, Mx5SettingIf If, Mx5SettingCn Cn, UInt32 VidPid, List<UInt32> VidPidList)
        {
            this.Fn = Fn;
            this.If = If;
            this.Cn = Cn;
            this.VidPid = VidPid;
            this.VidPid0 = this.VidPid;
            this.VidPidList = VidPidList;
            // Modifies the caller's list itself, because the reference is stored rather than
            // copied. List.Remove drops only the first occurrence of the current ID.
            if (this.VidPidList != null)
            {
                this.VidPidList.Remove(this.VidPid);
            }

            Channels = null;
            Readers = null;
        }

        public Mx5SettingFn FN
        {
            get { return Fn; }
            set { Fn = value; }
        }

        public Mx5SettingIf IF
        {
            get { return If; }
            set { If = value; }
        }

        public Mx5SettingCn CN
        {
            get { return Cn; }
            set { Cn = value; }
        }

        public UInt32 VIDPID0
        {
            get { return VidPid0; }
        }

        public UInt32 VIDPID
        {
            get { return VidPid; }
            set { VidPid = value; }
        }

        public List<UInt32> VIDSPIDS
        {
            get { return VidPidList; }
            set { VidPidList = value; }
        }

        public Mx5FicReaders READERS
        {
            get { return Readers; }
        }

        public Mx5FicChannels CHANNELS
        {
            get { return Channels; }
        }

        /// <summary>
        /// READERS and CHANNELS stay null until this runs. With no connection setting it rebuilds
        /// both and returns true.
        /// </summary>
        public bool Update()
        {
            Channels = new Mx5FicChannels(If);
            Readers = new Mx5FicReaders(Fn);

            if (Cn != null)
            {
                foreach (Mx5Cn Mx5Cn in Cn.CNS)
                {
                    if (Update(Mx5Cn) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private bool Update(Mx5Cn Cn)
        {
            Mx5FicReader Reader = GetReader(Cn);
            if (Reader == null)
            {
                return false;
            }

            Mx5FicChannel Channel = GetChannel(Cn);
            if (Channel == null)
            {
                return false;
            }

            // The && operator short-circuits, so Channel.Update runs only when Reader.Update
            // returns true.
            return Reader.Update(Channel) && Channel.Update(Reader);
        }

        /// <summary>
        /// Returns the first reader whose FN equals the connection's FUNC, or null when there is
        /// none or no readers are built.
        /// </summary>
        private Mx5FicReader GetReader(Mx5Cn Cn)
        {
            if (Readers != null && Readers.READERS != null)
            {
                foreach (Mx5FicReader Reader in Readers.READERS)
                {
                    if (Reader.FN == Cn.FUNC)
                    {
                        return Reader;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first channel whose PORT equals the connection's PORT.
        /// </summary>
        private Mx5FicChannel GetChannel(Mx5Cn Cn)
        {
            if (Channels != null && Channels.CHANNELS != null)
            {
                // No channel is found when Channels or its list is null.
                foreach (Mx5FicChannel Channel in Channels.CHANNELS)
                {
                    if (Channel.PORT == Cn.PORT)
                    {
                        return Channel;
                    }
                }
            }
            return null;
        }
    }
}
