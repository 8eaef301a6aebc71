using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HidSharp;
using CommonModule;
using static CommonModule.StopGUIClass;
using static CommonModule.MessageClass;
using System.Windows.Media;
using static BackEnd.BackEnd;

namespace BackEnd
{
    /// <summary>
    /// Wraps one opened HID device: commands go out as 36-byte reports and a background task sorts
    /// incoming reports into reply and streaming queues.
    /// </summary>
    public class USBHID
    {
        private static List<HidDevice> azDevices = new List<HidDevice>();
        private HidStream stream;

        public HidDevice dev;
        public static bool busy = false;
        private static readonly object busyLock = new object();

        private HidDeviceLoader loader = new HidDeviceLoader();

        private byte messageID;
        private byte prevmessageID;
        private byte reportID;

        /// <summary>
        /// Both buffers are sized to the 36-byte report used for every write and read in this
        /// class.
        /// </summary>
        public volatile byte[] buffer = new byte[36];
        public volatile byte[] received_buffer = new byte[36];

        /// <summary>
        /// Filled by USBListen with reports whose byte 1 is 0x0F; any other report except the
        /// streaming timeout notice goes to receive_queue.
        /// </summary>
        public BlockingCollection<byte[]> read_queue = new BlockingCollection<byte[]>();    // Queue for keeping received streaming messages.
        public ConcurrentQueue<byte[]> receive_queue = new ConcurrentQueue<byte[]>();
        public Dictionary<byte, byte[]> receivedict = new Dictionary<byte, byte[]>();

        // Queues for streaming commands.
        public BlockingCollection<byte[]> stream_queue = new BlockingCollection<byte[]>();
        public BlockingCollection<byte[]> error_queue = new BlockingCollection<byte[]>();

        public Thread threadtest;

        /// <summary>
        /// Opening the device is required: if TryOpen fails the whole process exits with code 2, so
        /// no half-built instance is ever returned.
        /// </summary>
        public USBHID(HidDevice device)
        {
            dev = device;

            // Open the HID device.
            if (!dev.TryOpen(out stream))
            {
                Console.WriteLine("Failed to open device.");
                Environment.Exit(2);
            }

            // Start background thread.
            Instance.USBListenThread = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
            });
            Instance.USBListenThread.Start();

            // Task that monitors incoming packets.
            Task.Factory.StartNew(() => USBListen(read_queue));
        }

        /// <summary>
        /// Print an array of bytes in hexadecimal notation.
        /// </summary>
        public static void printArray(byte[] ba)
        {
            foreach (byte b in ba)
            {
                Console.Write("{0:X} ", b);
            }
        }

        /// <summary>
        /// Sends data to the device.
        /// </summary>
        public bool Send(byte[] sendArray)
        {
            byte[] buf = new byte[36];
            sendArray.CopyTo(buf, 2);
            buf[0] = reportID;
            buf[1] = messageID;

            try
            {
                // prevmessageID is set before the write so Receive can match the reply to this
                // request; messageID only advances when Write does not throw.
                prevmessageID = messageID;
                stream.Write(buf);
                messageID++;
            }
            catch
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Takes one reply from receive_queue; a reply whose byte 2 differs from prevmessageID
        /// empties the whole queue and leaves readBuffer unchanged. The result tells whether the
        /// reply matched.
        /// </summary>
        public bool Receive(byte[] readBuffer)
        {
            if (receive_queue.TryDequeue(out byte[] buf))
            {
                if (buf[2] == prevmessageID)
                {
                    buf.CopyTo(readBuffer, 0);
                }
                else
                {
                    while (receive_queue.TryDequeue(out _)) { }
                }
                if (buf[2] == prevmessageID)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends and waits for the reply tagged with the same messageID; the static busy flag
        /// allows only one exchange at a time across all instances.
        /// </summary>
        public byte[] SendReceive(byte[] sendBuffer)
        {
            var watch = new Stopwatch();
            watch.Start();

            // Busy-waits up to 5000 ms for another exchange to finish, then stops the GUI and
            // returns a single-byte array. The lock lets only one thread at a time see busy clear
            // and set it.
            lock (busyLock)
            {
                while (busy)
                {
                    if (watch.ElapsedMilliseconds > 5000)
                    {
                        ICModel.CurrentIC.StopTryingComms = true;
                        StopGUIClass.StopGUI();
                        ICModel.CurrentIC.StopTryingComms = false;
                        return new byte[1];
                    }
                }

                busy = true;
            }

            byte[] outputbuffer = new byte[36];

            sendBuffer.CopyTo(outputbuffer, 2);
            outputbuffer[0] = reportID;
            outputbuffer[1] = messageID;

            try
            {
                stream.Write(outputbuffer);
            }
            catch { }
            var watch1 = new Stopwatch();
            watch1.Start();

            // On a reply with the wrong ID, or after 2000 ms, the wait ends and busy is cleared
            // below.
            while (busy)
            {
                if (receive_queue.TryDequeue(out byte[] rec))
                {
                    // Byte 2 of the reply must equal the ID sent; messageID advances only on a
                    // match, so a byte wrap from 255 to 0 keeps sender and device aligned.
                    if (rec[2] != messageID)
                        break;
                    messageID++;
                    busy = false;
                    return rec;
                }
                if (watch1.ElapsedMilliseconds > 2000)
                {
                    StopGUIClass.StopGUI();
                    break;
                }
            }

            busy = false;
            // A one-byte array is the failure marker; callers must check the length before reading
            // reply fields.
            return new byte[1];
        }

        /// <summary>
        /// Sends a byte array to the USB device and then receives one.
        /// </summary>
        /// <param name="sendBuffer"> Buffer to send. (34 bytes + reportID)</param>
        /// <param name="receiveBuffer"> Container for the received data.</param>
        /// <returns>Always true.</returns>
        public bool SendReceive2(byte[] sendBuffer, byte[] receiveBuffer)
        {
            bool CommErrorOccurred = false;
            int timeout = 0;
            Send(sendBuffer);
            // Polls every 1 ms, so 1000 polls give a timeout of at least one second, longer in
            // practice because of sleep granularity.
            while (receive_queue.Count == 0)
            {
                Thread.Sleep(1);
                timeout++;
                if (timeout > 1000)
                {
                    MessageClass.PublishMessage("SendReceive timed out", Brushes.Red);
                    CommErrorOccurred = true;
                    ICModel.CurrentIC.StopTryingComms = true;
                    StopGUIClass.StopGUI();
                    break;
                }
            }

            if (!CommErrorOccurred)
            {
                Receive(receiveBuffer);
            }

            return (true);
        }

        /// <summary>
        /// Shows the streaming timeout notice once per run of timeouts; it resets when the next
        /// streaming report arrives.
        /// </summary>
        private bool StreamingTimeOutMsgDisplayed = false;
        /// <summary>
        /// Listens for incoming messages.
        /// </summary>
        /// <param name="read_queue"> Concurrent queue for adding the received streaming packet.</param>
        private void USBListen(BlockingCollection<byte[]> read_queue)
        {
            threadtest = Thread.CurrentThread;
            ICModel.CurrentIC.DoListen = true;

            while (ICModel.CurrentIC.DoListen)
            {
                byte[] buf = new byte[36];
                try
                {
                    stream.Read(buf, 0, 36);

                    // A fresh copy per report, so the queued arrays never share storage with the
                    // read buffer.
                    byte[] serializedDataBuffer = new byte[buf.Length];
                    Array.Copy(buf, serializedDataBuffer, buf.Length);

                    // Determine whether it is a regular message or a streaming message.
                    if ((serializedDataBuffer[1] == 0x0F))
                    {
                        try
                        {
                            read_queue.Add(serializedDataBuffer.ToArray());
                        }
                        catch
                        {
                            read_queue = new BlockingCollection<byte[]>();
                            read_queue.Add(serializedDataBuffer.ToArray());
                        }
                        StreamingTimeOutMsgDisplayed = false;
                    }
                    else if ((serializedDataBuffer[1] == 0x0E) && (serializedDataBuffer[3] == 0x02) && (serializedDataBuffer[4] == 0x00) && (serializedDataBuffer[5] == 0x03))
                    {
                        if (!StreamingTimeOutMsgDisplayed)
                        {
                            MessageClass.PublishMessage("Timeout occurred during streaming", Brushes.Red);
                            StreamingTimeOutMsgDisplayed = true;
                        }
                    }
                    else
                    {
                        // receive_queue is a ConcurrentQueue: it is filled here and emptied by
                        // sender methods on other threads.
                        receive_queue.Enqueue(serializedDataBuffer.ToArray());
                    }
                }
                catch (Exception e)
                {
                    switch (e)
                    {
                        // IOException means the device is gone: the stream is closed, the connection
                        // is marked down, the GUI stopped and listening ends for good.
                        case IOException _:
                            stream.Close();
                            Instance.CTConnected = false;
                            StopGUIClass.StopGUI();
                            return;
                        // Read timeouts are retried; any other exception type also falls through
                        // and the loop carries on.
                        case TimeoutException _:
                            continue;
                    }
                }
            }
        }
    }
}
