/*
 * Holds a setting's raw bytes by reference. The setter and Update both replace the stored
 * reference without copying, so callers share the array they pass in.
 */
using System;

namespace Mx5Manager.Mx5Settings
{
    [Serializable]
    public abstract class Mx5SettingVal
    {
        private byte[] Bytes;

        public Mx5SettingVal()
        {
            Bytes = null;
        }

        public Mx5SettingVal(byte[] Val)
        {
            Bytes = Val;
        }

        public byte[] BYTES
        {
            set { Bytes = value; }
            get { return Bytes; }
        }

        public virtual void Update(byte[] Val)
        {
            Bytes = Val;
        }
    }
}
