/*
 * Serializable pairing of a raw byte value with the ushort profile ID it belongs to. The
 * constructor stores the array reference as passed rather than copying it.
 */
using System;

namespace GarneRix
{
    partial class GarneRixForm
    {
        [Serializable]
        public class KeyValueToSave
        {
            public byte[] _value;
            public ushort _ProfileID;

            public KeyValueToSave(byte[] value, ushort ProfileID)
            {
                _value = value;
                _ProfileID = ProfileID;
            }
            public KeyValueToSave() { }
        }
    }
}
