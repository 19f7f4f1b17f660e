/*
 * Builds a list of readers, one for each function entry in a settings object.
 */
using System.Collections.Generic;

namespace Mx5Manager.Mx5FIC
{
    public class Mx5FicReaders
    {
        private List<Mx5FicReader> Readers;

        public Mx5FicReaders()
        {
            Readers = null;
        }

        /// <summary>
        /// The list is created on the first item, so READERS stays null when the setting is null or
        /// its FNS is empty.
        /// </summary>
        public Mx5FicReaders(Mx5Manager.Mx5Settings.Mx5SettingFn Fn)
        {
            if (Fn == null)
            {
                Readers = null;
                return;
            }

            foreach (Mx5Manager.Mx5Settings.Mx5Fn Mx5Fn in Fn.FNS)
            {
                Mx5FicReader Reader = new Mx5FicReader(Mx5Fn);

                if (Readers == null)
                {
                    Readers = new List<Mx5FicReader>();
                }

                Readers.Add(Reader);
            }
        }

        public List<Mx5FicReader> READERS
        {
            get { return Readers; }
            set { Readers = value; }
        }
    }
}
