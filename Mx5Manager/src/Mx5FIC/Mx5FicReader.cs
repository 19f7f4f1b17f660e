/*
 * Wraps each configured reader function as a reader object that can later hold the channel or
 * channels it is paired with. It builds the reader list from a function setting, keeping the
 * setting's order.
 */
using System.Collections.Generic;
using Mx5Cpp;
using DraveDor;

namespace Mx5Manager.Mx5FIC
{
    public class Mx5FicReader : Mx5Settings.Mx5Fn
    {
        private Mx5FicChannel Channel = null;
        private List<Mx5FicChannel> Channels = null;

        /// <summary>
        /// The function code and attribute byte are copied by value, so enable changes on the
        /// reader do not reach the source Mx5Fn.
        /// </summary>
        public Mx5FicReader(Mx5Settings.Mx5Fn Fn) : base(Fn.FN, Fn.ATTR)
        {
            this.Channel = null;
            this.Channels = null;
        }
        public Mx5FicChannel CHANNEL { get { return this.Channel; } set { this.Channel = value; } }
        public List<Mx5FicChannel> CHANNELS { get { return this.Channels; } set { this.Channels = value; } }
        
        public bool Update(Mx5FicChannel Channel)
        {
            return false;
        }
    }

    public class Mx5FicReaders
    {
        /// <summary>
        /// Null rather than empty when the setting is null or has no functions.
        /// </summary>
        List<Mx5FicReader> Readers = null;
        public Mx5FicReaders()
        {
            this.Readers = null;
        }
        public Mx5FicReaders(Mx5Settings.Mx5SettingFn Fn)
        {
            if (Fn == null)
            {
                this.Readers = null;
                return;
            }
            foreach (Mx5Settings.Mx5Fn fn in Fn.FNS)
            {
                Mx5FicReader Reader = new Mx5FicReader(fn);
                if (this.Readers == null) this.Readers = new List<Mx5FicReader>();
                this.Readers.Add(Reader);
            }
        }
        public List<Mx5FicReader> READERS { get { return this.Readers; } set { this.Readers = value; } }
    }
}
