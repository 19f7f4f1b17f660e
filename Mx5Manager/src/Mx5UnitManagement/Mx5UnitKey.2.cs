/*
 * Wraps a group-id byte array, stored by reference. Equal is false when either array is null and
 * otherwise compares length and bytes. The argument itself must not be null, since its KEY is
 * read.
 */
using System;
using System.Linq;
using Mx5Cpp;
using DraveDor;
using Mx5Manager.Mx5DeviceManagment;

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
            set { Key = value; }
            get { return Key; }
        }

        public bool Equal(Mx5UnitKey Key)
        {
            return (this.Key != null && Key.KEY != null && this.Key.SequenceEqual(Key.KEY));
        }
    }
}
