/*
 * Holds a list of 32-bit VID/PID values, either decoded from a byte array in 4-byte native-order
 * chunks or appended one at a time. An empty list is represented as null rather than an empty
 * List, and Merge keeps that convention, so callers must null-check VIDPIDS.
 */
using System;
using System.Collections.Generic;

namespace Mx5Manager.Mx5Settings
{
    public class Mx5VidPidList
    {
        private List<UInt32> VidPids;

        public Mx5VidPidList() {
            VidPids = null;
        }

        /// <summary>
        /// Eight bytes yield two values. The length should be a multiple of four, since a trailing
        /// partial chunk makes BitConverter throw.
        /// </summary>
        public Mx5VidPidList(byte[] VidPids) {
            if (VidPids != null && VidPids.Length > 0) {
                for (int i = 0; i < VidPids.Length; i += 4) {
                    if (this.VidPids == null) {
                        this.VidPids = new List<UInt32>();
                    }
                    this.VidPids.Add(BitConverter.ToUInt32(VidPids, i));
                }
            }
            else {
                this.VidPids = null;
            }
        }

        public List<UInt32> VIDPIDS {
            get {
                return this.VidPids;
            }
        }

        public void Add(UInt32 VidPid) {
            if (this.VidPids == null) {
                this.VidPids = new List<UInt32>();
            }

            this.VidPids.Add(VidPid);
        }

        /// <summary>
        /// Returns a new list holding a1's items and then a2's, keeping duplicates; the result is
        /// null when both are null or empty.
        /// </summary>
        public static List<T> Merge<T>(List<T> a1, List<T> a2) {
            List<T> merged = null;

            if (a1 != null) {
                foreach (T t in a1) {
                    if (merged == null) {
                        merged = new List<T>();
                    }

                    merged.Add(t);
                }
            }

            if (a2 != null) {
                foreach (T t in a2) {
                    if (merged == null) {
                        merged = new List<T>();
                    }

                    merged.Add(t);
                }
            }

            return merged;
        }
    }
}
