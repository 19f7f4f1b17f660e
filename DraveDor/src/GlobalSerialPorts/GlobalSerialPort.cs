using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;


namespace DraveDor.GlobalSerialPorts
{
    /// <summary>
    /// Process-wide cache of open ports keyed by name, so callers share one SerialPort per COM
    /// name. It is not thread-safe.
    /// </summary>
    public static class GlobalSerialPort
    {

        #region Private Members

        static Dictionary<string, SerialPort> Ports;
        private const int BAUD_115200 = 115200;
        #endregion

        #region Public Methods

        /// <summary>
        /// Create a port and add it to the dictionary of running ports
        /// </summary>
        /// <param name="comName"></param>
        /// <returns></returns>
        public static bool CreatePort(string comName)
        {
            return CreatePort(comName, BAUD_115200);
        }

        /// <summary>
        /// If a port is already registered this returns true without applying the new baud rate.
        /// </summary>
        public static bool CreatePort(string comName, int baudRate)
        {
            // create port for port manager
            if (Ports == null) 
            {
                Ports = new Dictionary<string, SerialPort>();
            }

            if (!Ports.ContainsKey(comName))
            {
                SerialPort newPort = OpenSerialPort(comName, baudRate);

                if (newPort != null)
                {
                    Ports.Add(comName, newPort);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Up to 3 attempts with a 500 ms pause after each failure; returns null only after the
        /// third failure.
        /// </summary>
        private static SerialPort OpenSerialPort(string comName, int baudRate)
        {
            SerialPort port = null;
            for (int i = 0; i < 3; ++i)     //Try max 3 times
            {
                try
                {
                    port = new SerialPort(comName);

                    port.BaudRate = baudRate;
                    port.Parity = Parity.None;
                    port.StopBits = StopBits.One;
                    port.DataBits = 8;
                    port.Handshake = Handshake.None;
                    port.RtsEnable = true;

                    port.Open();
                    Console.WriteLine("Successfully opened" + comName + " on try " + (i + 1).ToString() + " of 3: ");
                }
                catch (Exception ex)
                {
                    // port is non-null here because the constructor succeeded before Open threw.
                    if (ex is UnauthorizedAccessException)
                    {
                        port.Close();
                    }
                    Console.WriteLine("Exception (" + comName + ") on try " + (i + 1).ToString() + " of 3: " + ex.Message);
                    if (i >= 2)
                    {
                        Console.WriteLine("GlobalSerialPorts Error: Failed to open " + comName + ". Please ensure this port is not being used by another application");
                        port = null;
                    }
                    System.Threading.Thread.Sleep(500);   //Give the specified port time
                    continue;
                }
                break;
            }
            return port;
        }

        /// <summary>
        /// Failures are only logged; callers must check IsOpen themselves.
        /// </summary>
        private static void ReopenSerialPort(SerialPort port)
        {
            for (int i = 0; i < 3; ++i)     //Try max 3 times
            {
                try
                {
                    port.Open();
                    Console.WriteLine("Successfully opened" + port.PortName + " on try " + (i + 1).ToString() + " of 3: ");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception (" + port.PortName + ") on try " + (i + 1).ToString() + " of 3: " + ex.Message);
                    if (i >= 2)
                    {
                        Console.WriteLine("GlobalSerialPorts Error: Failed to open " + port.PortName + ". Please ensure this port is not being used by another application");
                    }
                    System.Threading.Thread.Sleep(500);   //Give the specified port time
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Return a reference to a port
        /// </summary>
        /// <param name="comName"></param>
        /// <returns></returns>
        public static SerialPort GetSerialPort(string comName)
        {
            // Creates the port on demand at 115200 baud. The port may still be closed if reopening
            // fails.
            if (Ports == null || !Ports.ContainsKey(comName) )
            {
                // create port if it does not exist
                if (!CreatePort(comName))
                {
                    return null;
                }
            }
            // Try to make sure the port is open before returning it
            if (!Ports[comName].IsOpen)
            {
                ReopenSerialPort(Ports[comName]);
            }
            return Ports[comName];
        }


        /// <summary>
        /// Close the port from the dictionary - don't remove it
        /// </summary>
        /// <param name="comName"></param>
        public static void CloseExistingPort(string comName)
        {
            if (Ports == null || !Ports.ContainsKey(comName))
            {
                return;
            }
            SerialPort port = Ports[comName];
            //Try up to 3 times to close a port. This has not been an issue, but if
            //a port can't close, the underlying DLL will cause an ApplicationException
            for(int i = 0; i < 3; ++i)
            {
                try
                {
                    if (port.IsOpen)
                    {
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        port.Close();
                    }
                    Console.WriteLine("GlobalSerialPort: Successfully closed " + port.PortName);
                }
                catch (System.IO.IOException)
                {
                    Console.WriteLine("GlobalSerialPort Error: " + port.PortName + " is in an invalid state. Trying again");
                    continue;
                }
                break;  // If an error didn't happen, we leave
            }
        }

        /// <summary>
        /// Close all the ports
        /// </summary>
        public static void CloseAllPorts()
        {
            if (Ports == null)
            {
                return;
            }
            foreach (SerialPort port in Ports.Values)
            {
                //Try up to 3 times to close a port. This has not been an issue, but if
                //a port can't close, the underlying DLL will cause an ApplicationException
                for (int i = 0; i < 3; ++i)
                {
                    try
                    {
                        sendExitUtilityCommand(port);
                        if (port.IsOpen) //Make sure the port is open before trying things
                        {
                            port.DiscardInBuffer();
                            port.DiscardOutBuffer();
                            port.Close();
                        }
                        Console.WriteLine("GlobalSerialPort: Successfully closed " + port.PortName);
                        break;  // If an error didn't happen, we leave
                    }
                    catch (System.IO.IOException)
                    {
                        Console.WriteLine("GlobalSerialPort Error: " + port.PortName + " is in an invalid state. Trying again");
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the 4-byte exit sequence up to 3 times and stops once a 4-byte reply ends in 0x9A.
        /// All errors are swallowed so shutdown continues.
        /// </summary>
        private static void sendExitUtilityCommand(SerialPort serialPort)
        {
            if (serialPort == null) return;
            try
            {
                if (!serialPort.IsOpen) serialPort.Open();
            }
            catch (Exception)
            {
                return;
            }

            Byte[] data = { 0x40, 0x40, 0x40, 0x1A };

            try
            {
                for (int i = 0; i < 3; i++)
                {
                    serialPort.Write(data, 0, data.Length);

                    System.Threading.Thread.Sleep(200);

                    Byte[] read;

                    if (serialPort.BytesToRead >= 4)
                    {
                        read = new Byte[4];
                        serialPort.Read(read, 0, 4);

                        if (read[3] == 0x9A) break;
                        
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception)
            {
                //probably nothing, there's nothing to do here.
            }
        }



        #endregion


    }



}
