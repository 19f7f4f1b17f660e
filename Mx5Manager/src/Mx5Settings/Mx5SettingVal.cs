/*
 * Base class holding a setting's raw value bytes, which subclasses read, rebuild and hand back
 * when they build a profile.
 */
namespace Mx5Manager.Mx5Settings
{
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
            get { return this.Bytes; }
            set { this.Bytes = value; }
        }

        public virtual void Update(byte[] Val)
        {
            Bytes = Val;
        }
    }
}
