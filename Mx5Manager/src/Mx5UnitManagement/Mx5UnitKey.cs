/*
 * Wraps a group-id byte array so devices can be matched by content instead of by reference. Equal
 * is false when either array is null, so null keys never match, and the argument key itself must
 * not be null.
 */
using System;
using System.Linq;

namespace Mx5Manager.Mx5UnitManagement
{
    public class Mx5UnitKey
    {
        private byte[] Key;

        public Mx5UnitKey(byte[] Key)
        {
            this.Key = Key;
        }

        public byte[] KEY
        {
            get
            {
                return this.Key;
            }

            set
            {
                this.Key = value;
            }
        }

        public bool Equal(Mx5UnitKey Key) {
            if (this.Key != null && Key.KEY != null && this.Key.SequenceEqual<byte>(Key.KEY)) {
                return true;
            }
            return false;
        }
    }
}
