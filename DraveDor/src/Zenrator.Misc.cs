/*
 * Plays tones through the Windows Beep function, then sleeps the calling thread for the tone's
 * duration; Start and Stop have empty bodies.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace DraveDor
{
    public class Mx5Misc
    {
        /// <summary>
        /// Frequency is in hertz and duration in milliseconds.
        /// </summary>
        [DllImport( "Kernel32.dll", EntryPoint = "Beep" )]
        public static extern bool Beep( UInt32 frequency, UInt32 duration );

        public static void Buzz( )
        {
            // Default tone: 1000 Hz for 50 ms.
            Beep( 1000, 50 );
            Thread.Sleep( 50 );
        }

        public static void Buzz( UInt32 frequency, UInt32 duration )
        {
            Beep( frequency, duration );
            Thread.Sleep( (int)duration );
        }

        public static void Start( )
        {

        }

        public static void Stop( )
        {

        }
    }
}
