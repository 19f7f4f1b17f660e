/*
 * Queues outgoing bytes and collects incoming bytes for a terminal in two 1024-byte ring buffers.
 * A worker thread moves them between those buffers and whichever device the constructor picked.
 * Callers enqueue with Send and dequeue with Recv, while TxRx, started by Start, drains the
 * transmit ring into the device and then reads the device once into the receive ring. One mutex
 * guards both rings and their head and tail indices. ReqResp adds a request/response exchange on
 * top by polling Recv until enough bytes arrive or a timer fires, and like Send and Recv it needs
 * Start to have allocated the buffers first.
 */
using System;
using System.Threading;

namespace DraveDor.Mx5Comm
{
    public class Mx5Comm
    {
        #region variables for buffer
        /// <summary>
        /// Capacity of the transmit ring; with the check in Send, an empty ring accepts at most
        /// 1022 bytes in one call.
        /// </summary>
        private const int TX_BUF_SIZE = 1024;
        /// <summary>
        /// Capacity of the receive ring; TxRx keeps a device read only when it is shorter than
        /// this, so a 1024-byte read is dropped.
        /// </summary>
        private const int RX_BUF_SIZE = 1024;
        #endregion

        #region varables for process
        private Thread thread;
        /// <summary>
        /// Handshake flag: Stop sets it to true, and TxRx leaves its loop and sets it back to
        /// false, which is what Stop waits for.
        /// </summary>
        private Boolean stopFlag;
        #endregion
        /// <summary>
        /// Picks the device from the type constants; any other value, including MX5COMMDEVICE_AUTO,
        /// leaves commDevice null, and TxRx then just sleeps each pass until a device is set
        /// through DEVICE.
        /// </summary>
        public Mx5Comm(int type)
        {
            if(type==Mx5CommDevice.MX5COMMDEVICE_SIMULATION)
            {
                commDevice = new Mx5SimulationDevice();
            }
            else if (type==Mx5CommDevice.MX5COMMDEVICE_USBHID)
            {
                commDevice = new Mx5HidDevice();
            } else if (type == Mx5CommDevice.MX5COMMDEVICE_SERIAL)
            {
                commDevice = new Mx5SerialDevice();
            }
            else
            {
                commDevice = null;
            }
        }



        /// <summary>
        /// TxRx reads commDevice on every pass, so a device assigned here is used from the next
        /// loop on.
        /// </summary>
        public Mx5CommDevice DEVICE { get { return commDevice; } set { commDevice = value; } }
        #region BIND DISPATCHER
        Mx5CommDevice commDevice;
        #endregion

        #region START/STOP
        public void Start()
        {
            //initialize data
            txBuf = new byte[TX_BUF_SIZE];
            txHead = 0; txTail = 0;

            rxBuf = new byte[RX_BUF_SIZE];
            rxHead = 0; rxTail = 0;

            // A thread created this way is a foreground thread, so the process keeps running until
            // Stop ends the loop.
            stopFlag = false;
            thread = new Thread(TxRx);
            thread.Start();
        }
        /// <summary>
        /// Blocks, checking every 100 ms, until TxRx clears stopFlag on its way out, so it returns
        /// only after the worker has left its loop.
        /// </summary>
        public void Stop()
        {
            stopFlag = true;
            while(stopFlag)
            {
                Thread.Sleep(100);
            }
        }
        #endregion

        #region ASYNC TxRx process
        /// <summary>
        /// Worker loop: under the mutex, sends all pending transmit bytes as one array, then, if
        /// the receive ring is empty and something was just sent, reads once from the device into
        /// it; it sleeps 5 ms only on passes where nothing was sent.
        /// </summary>
        public void TxRx()
        {
            while(!stopFlag)
            {
                Boolean transferred = false;
                if(commDevice!=null)
                {
                    mut.WaitOne();
                    if(txHead!=txTail)
                    {
                        int head = txHead;
                        int tail = txTail;
                        // Pending count with wraparound: with head 1020 and tail 4 this is 1024 +
                        // 4 - 1020 = 8 bytes.
                        int len = (tail >= head) ? (tail - head) : (Mx5Comm.TX_BUF_SIZE + tail - head);
                        byte[] data = new byte[len];

                        for(int i=0;i<data.Length;i++)
                        {
                            data[i] = txBuf[head++];
                            if(head>=Mx5Comm.TX_BUF_SIZE)
                            {
                                head = 0;
                            }
                        }
                        // The head moves only when the device reports the whole array written;
                        // otherwise the same bytes stay queued and go out again on the next pass,
                        // while transferred is still set so a receive is tried and the sleep
                        // skipped.
                        if(commDevice.Send(data)==data.Length)
                        {
                            txHead = head;
                        }
                        transferred = true;
                    }
                    // The device is read only when the receive ring is empty, so unread bytes are
                    // never overwritten and each transmission is followed by one read.
                    if(rxHead ==rxTail)
                    {
                        if(transferred)
                        {
                            // This call runs while the mutex is held, so Send and Recv callers
                            // wait for it; for the HID device it is posh.Recv(500).
                            byte[] data = commDevice.Recv();
                            // Because the ring is empty here, any read shorter than RX_BUF_SIZE
                            // fits without reaching rxHead.
                            if(data!=null && data.Length<RX_BUF_SIZE)
                            {
                                int tail = rxTail;
                                for(int i=0;i<data.Length;i++)
                                {
                                    rxBuf[tail++] = data[i];
                                    if(tail>=Mx5Comm.RX_BUF_SIZE)
                                    {
                                        tail = 0;
                                    }
                                }
                                rxTail = tail;
                                transferred = true;
                            }
                        }
                    }
                    mut.ReleaseMutex();
                }
                if(!transferred)
                {
                    Thread.Sleep(5);
                }   
            }
            // Clearing the flag after the loop is the signal Stop is waiting for.
            stopFlag = false;
        }
        #endregion

        #region MULTI-COMMAND mutually exclusive mechanism
        /// <summary>
        /// Shared by TxRx, Send and Recv; one lock covers both rings.
        /// </summary>
        System.Threading.Mutex mut = new System.Threading.Mutex();
        #endregion

        #region INTERLAYER TO DEVICE
        /// <summary>
        /// Passes through to the device; the HID device casts obj to Mx5Cpp.Mx5UsbPosh, while the
        /// serial and simulated devices cast it to a string.
        /// </summary>
        public bool Bind(object obj)
        {
            return commDevice.Bind(obj);
        }
        public int Open()
        {
            return commDevice.Open();
        }

        /// <summary>
        /// Enqueues all of data or none of it and returns data.Length or 0; null or oversize input
        /// returns 0, and the bytes go out later on the worker thread.
        /// </summary>
        public int Send(byte[] data)
        {
            if (data != null)
            {
                mut.WaitOne();
                int tailTmp = txTail;
                int headTmp = txHead;
                // Free slots, keeping one empty to tell full from empty: head 0 and tail 0 give
                // 1024 - 1 = 1023, head 10 and tail 5 give 10 - 5 - 1 = 4; the strict comparison
                // below then needs data one shorter than that.
                int spaceLeft = (tailTmp >= headTmp) ? (Mx5Comm.TX_BUF_SIZE - ((tailTmp - headTmp) + 1)) : ((headTmp - tailTmp) - 1);
                if (data.Length < spaceLeft)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        txBuf[tailTmp++] = data[i];
                        if (tailTmp >= Mx5Comm.TX_BUF_SIZE)
                        {
                            tailTmp = 0;
                        }
                    }
                    txTail = tailTmp;
                    mut.ReleaseMutex();
                    return data.Length;
                }
                mut.ReleaseMutex();
            }
            return 0;
        }

        /// <summary>
        /// Takes everything currently in the receive ring as one array and returns null when it is
        /// empty; it never waits for data.
        /// </summary>
        public byte[] Recv()
        {
            mut.WaitOne();
            int head = rxHead;
            int tail = rxTail;
            if(head!=tail)
            {
                int len = (tail >= head) ? (tail - head) : (Mx5Comm.RX_BUF_SIZE + tail - head);
                byte[] data = new byte[len];
                for(int i=0;i<data.Length;i++)
                {
                    data[i] = rxBuf[head++];
                    if(head>=Mx5Comm.RX_BUF_SIZE)
                    {
                        head = 0;
                    }
                }

                rxHead = head;
                mut.ReleaseMutex();
                return data;
            }
            mut.ReleaseMutex();
            return null;
        }
        /// <summary>
        /// Runs on a thread-pool thread when the timer elapses and only raises the flag that the
        /// ReqResp loop polls.
        /// </summary>
        private void ReqRespTimeout(Object source, System.Timers.ElapsedEventArgs e)
        {
            watchDogTimeout = true;
        }
        /// <summary>
        /// Sends req and collects reply bytes until rx2receive have arrived or timeout milliseconds
        /// pass; rx2receive 0 returns right after queuing, and a negative value turns off the count
        /// check so only the timer ends the loop.
        /// </summary>
        public bool ReqResp(byte[] req, ref byte[] resp, int rx2receive, ref int rx_received, int timeout)
        {
            // Discards anything still queued to send and any unread received bytes, so the reply
            // is not mixed with earlier traffic.
            mut.WaitOne();
            txTail = txHead;
            rxHead = rxTail;
            mut.ReleaseMutex();
            if (Send(req) == 0)
            {
                return false;
            }
            if (rx2receive == 0)
            {
                return true;
            }

            // A new timer is made for each call and disposed after the loop.
            watchDogTimer = new System.Timers.Timer(timeout);
            watchDogTimer.Enabled = false;
            watchDogTimer.AutoReset = true;
            watchDogTimer.Elapsed += ReqRespTimeout;

            byte[] rxed = new byte[0];
            watchDogTimeout = false;
            watchDogTimer.Enabled = true;
            // Polls Recv with no pause; bytes show up only as the worker thread fills the receive
            // ring.
            while (!watchDogTimeout)
            {
                byte[] data;

                if ((data=Recv())!=null)
                {
                    // Appends each chunk to the accumulated reply: 3 bytes and then 5 give an
                    // 8-byte rxed.
                    byte[] tmp = new byte[rxed.Length + data.Length];
                    Array.Copy(rxed, 0, tmp, 0, rxed.Length);
                    Array.Copy(data, 0, tmp, rxed.Length, data.Length);
                    rxed = tmp;
                }



                // A final chunk can overshoot, so rxed may hold more than rx2receive bytes.
                if (rx2receive > 0 && rxed.Length >= rx2receive)
                {
                    break;
                }

            }
            watchDogTimer.Enabled = false;
            watchDogTimer.Dispose();
            //analyse received ...
            if (rxed.Length > resp.Length)
            {
                // Copies only what fits: with a 16-byte resp and 20 bytes received, resp gets the
                // first 16 and rx_received is 20.
                Array.Copy(rxed, 0, resp, 0, resp.Length);
            }
            else
            {
                Array.Copy(rxed, 0, resp, 0, rxed.Length);
            }
            rx_received = rxed.Length;

            // Succeeds when the count was reached before the timer fired; after a timeout it still
            // succeeds if enough bytes arrived, and with a negative rx2receive the result is
            // always true.
            if(!watchDogTimeout)
            {
                return true;
            } else
            {
                if(rx_received<rx2receive)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

        }
        public int Close()
        {
            return commDevice.Close();
        }
        #endregion

        #region BUFFER FOR TRANSFER
        /// <summary>
        /// In both rings head is the next byte to read and tail the next slot to write; equal
        /// indices mean empty.
        /// </summary>
        private byte[] txBuf;
        private int txHead;
        private int txTail;
        private byte[] rxBuf;
        private int rxHead;
        private int rxTail;
        #endregion
        /// <summary>
        /// watchDogTimeout is written by the timer callback and read by the ReqResp polling loop.
        /// </summary>
        private System.Timers.Timer watchDogTimer;
        private bool watchDogTimeout;
    };



    #region communication device definition
    /// <summary>
    /// Contract the comm layer drives: TxRx treats Send's result as the number of bytes accepted
    /// and a null from Recv as nothing read; TYPE defaults to MX5COMMDEVICE_AUTO and RX_1 and TX_1
    /// to 1.
    /// </summary>
    public abstract class Mx5CommDevice
    {
        public const int MX5COMMDEVICE_SIMULATION = 0;
        public const int MX5COMMDEVICE_USBHID = 1;
        public const int MX5COMMDEVICE_SERIAL = 2;
        public const int MX5COMMDEVICE_AUTO = 3;

        public abstract bool Bind(object obj);
        public abstract int Open();
        public abstract int Send(byte[] data);
        public abstract byte[] Recv();
        public abstract byte[] Recv(uint timeout);
        public abstract int Close();
        public virtual int TYPE { get { return Mx5CommDevice.MX5COMMDEVICE_AUTO; } }
        public virtual int RX_1 { get { return 1; } }
        public virtual int TX_1 { get { return 1; } }

    }

    #region HID device
    /// <summary>
    /// Delegates sending and receiving to the Mx5Cpp.Mx5UsbPosh given to Bind; Open and Close
    /// return the no-error code, and RX_1, TX_1, Send and Recv all read posh, so Bind must come
    /// first.
    /// </summary>
    public class Mx5HidDevice : Mx5CommDevice
    {
        public Mx5HidDevice()
        {
            posh = null;
        }
        public const int MX5COMM_HID_ERR_NO_ERROR = 0x0000;
        public const int MX5COMM_HID_ERR_EMPTY_DEVICE_NAME = 0x0001;
        public const int MX5COMM_HID_ERR_CONNECT_FAILURE = 0x0002;
        public override int TYPE { get { return MX5COMMDEVICE_USBHID; } }
        public override int RX_1 { get { return posh.InputReportLength; } }
        public override int TX_1 { get { return posh.FeatureReportLength; } }
        public override bool Bind(object obj)
        {
            posh = (Mx5Cpp.Mx5UsbPosh)obj;
            return true;
        }

        public override int Open()
        {
            return MX5COMM_HID_ERR_NO_ERROR;
        }

        public override int Send(byte[] data)
        {
            return posh.Send(data);
        }

        public override byte[] Recv()
        {
            return posh.Recv(500);
        }
        public override byte[] Recv(uint TimeOut)
        {
            return posh.Recv(TimeOut);
        }
        public override int Close()
        {
            return MX5COMM_HID_ERR_NO_ERROR;
        }
        #region VARIABLE
        Mx5Cpp.Mx5UsbPosh posh;
        #endregion
    }
    #endregion

    #region Serial Port Device
    /// <summary>
    /// Bind sets the port name, Open opens the port, and Send writes every byte and reports the
    /// full length.
    /// </summary>
    public class Mx5SerialDevice : Mx5CommDevice
    {
        public Mx5SerialDevice()
        {
            this.serialPort = new System.IO.Ports.SerialPort();
        }
        public override int TYPE { get { return MX5COMMDEVICE_SERIAL; } }
        public override bool Bind(object dis)
        {
            this.serialPort.PortName = (string)dis;
            return true;
        }
        public override int Open()
        {
            // SerialPort.Open throws when the port cannot be opened, so failures surface as
            // exceptions and the return value is always 0.
            serialPort.Open();
            return 0;
        }

        public override int Send(byte[] data)
        {
            serialPort.Write(data, 0, data.Length);
            return data.Length;
        }

        public override byte[] Recv()
        {
            return null;
        }
        public override byte[] Recv(uint TimeOut)
        {
            return null;
        }
        public override int Close()
        {
            serialPort.Close();
            return 0;
        }
        #region VARIABLE
        System.IO.Ports.SerialPort serialPort;
        #endregion
    }
    #endregion

    #region Simulated Device
    /// <summary>
    /// Keeps the string given to Bind and does no I/O; Send returns 0, so TxRx never advances the
    /// transmit head and offers the same queued bytes again on every pass.
    /// </summary>
    public class Mx5SimulationDevice : Mx5CommDevice
    {
        public Mx5SimulationDevice()
        {
        }
        public override int TYPE { get { return MX5COMMDEVICE_SIMULATION; } }
        public override bool Bind(object dis)
        {
            this.dis = (string)dis;
            return true;
        }
        public override int Open()
        {
            return 0;
        }

        public override int Send(byte[] data)
        {
            return 0;
        }

        public override byte[] Recv()
        {
            return null;
        }
        public override byte[] Recv(uint TimeOut)
        {
            return null;
        }
        public override int Close()
        {
            return 0;
        }
        #region VARIABLE
        string dis;
        #endregion
    }
    #endregion
    #endregion
}
