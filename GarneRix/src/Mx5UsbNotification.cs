/*
 * Registers a window with user32's RegisterDeviceNotification so it receives WM_DEVICECHANGE
 * messages when USB device interfaces arrive or are removed. It can later cancel that
 * registration. The returned handle is kept in a single static field, so unregistering acts on the
 * most recent registration. A second registration overwrites the stored handle. The public
 * constants let the form's message handling recognise the message and its arrival and removal
 * event codes.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using CydaNex;
using Mx5Manager.Mx5Settings;
using GarneRix.Properties;
using DraveDor.GlobalSerialPorts;

namespace GarneRix
{
    partial class GarneRixForm
    {
        internal static class Mx5UsbNotification
        {
            public const int WmDevicechange = 0x0219; // device change event

            public const int DbtDevicearrival = 0x8000; // device connected

            public const int DbtDeviceremovecomplete = 0x8004; // device removed

            private const int DbtDevtypDeviceinterface = 5;

            private static readonly Guid GuidDevinterfaceUSBDevice =
                new Guid(0xA5DCBF10, 0x6530, 0x11D2, 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED); // USB devices

            private static IntPtr notificationHandle;

            [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, Int32 flags);

            [DllImport("user32.dll")]
            private static extern Boolean UnregisterDeviceNotification(IntPtr handle);

            public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
            {
                DevBroadcastDeviceinterface dbi = new DevBroadcastDeviceinterface
                {
                    DeviceType = DbtDevtypDeviceinterface,
                    Reserved = 0,
                    ClassGuid = GuidDevinterfaceUSBDevice,
                    Name = 0
                };

                // Size must be the marshalled size of the whole struct, including the two-byte
                // Name placeholder and any padding. It is set before the copy so the native buffer
                // carries it.
                dbi.Size = Marshal.SizeOf(dbi);
                // This unmanaged buffer is freed once registration has read it.
                IntPtr buffer = Marshal.AllocHGlobal(dbi.Size);
                Marshal.StructureToPtr(dbi, buffer, true);

                try
                {
                    // A flags value of 0 tells Windows the recipient is a window handle, so
                    // notifications arrive as window messages. The returned handle is stored as it
                    // is.
                    notificationHandle = RegisterDeviceNotification(windowHandle, buffer, 0);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            public static void UnregisterUsbDeviceNotification()
            {
                UnregisterDeviceNotification(notificationHandle);
            }

            // Struct for parameters of the WM_DEVICECHANGE message
            [StructLayout(LayoutKind.Sequential)]
            private struct DevBroadcastDeviceinterface
            {
                internal Int32 Size;
                internal Int32 DeviceType;
                internal Int32 Reserved;
                internal Guid ClassGuid;
                /// <summary>
                /// Name marks where the variable-length device name begins in notifications the
                /// system sends. It is zero when registering.
                /// </summary>
                internal Int16 Name;
            }
        }
    }
}
