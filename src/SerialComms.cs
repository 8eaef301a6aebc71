/*
 * Opens the USB serial port of a known device and turns its incoming bytes into replies and
 * streaming packets. Port_DataReceived reads each chunk and adds it to ds200queue or rpiqueue,
 * chosen by the device's VID/PID pair. A task started in OpenCOMPortAndStartListening consumes
 * that queue. HandleRPIData splits header-framed replies using lengths queued in
 * AmountOfReadBytesRequested, while HandleDS200BufferData feeds bytes to Frame.Process. Results
 * land in streaming_queue, the reply queues and the DataReceivedDict dictionaries.
 * GetAllSerialPorts must fill comList before an instance is built, because the port is looked up
 * there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonModule;
using static BackEnd.Exclusions;
using static BackEnd.BackEnd;
using static BackEnd.RaspberryPicoPiW_constants;
using System.Windows.Controls;
using System.Resources;
using Action = System.Action;
using Microsoft.Win32;
using System.Net.NetworkInformation;



namespace BackEnd
{
    /// <summary>
    /// Each instance owns one port for one ComPort. The serial event thread, the parser task and
    /// outside readers of the queues all share its fields.
    /// </summary>
    public class SerialComms
    {
        /// <summary>
        /// Device descriptor whose vid and pid decide the device name in the constructor and the
        /// queue each chunk goes to in Port_DataReceived.
        /// </summary>
        private ComPort dev;
        /// <summary>
        /// PacketID and Identifier both advance by one on every Send call and go from 255 back to
        /// 0.
        /// </summary>
        public byte PacketID { get; set; }
        public string DeviceName { get; set; }
        public byte Identifier { get; set; }
        public int StreamingOnID { get; set; }
        public int StreamingOffID { get; set; }
        /// <summary>
        /// VID and PID are parallel arrays: index i names one known device, so both must be edited
        /// together. Indexes 0 and 4 are DS200 and DS200B, 1 to 3 Pico variants; index 5 shares
        /// the DS200 VID, so it is named and parsed as a DS200.
        /// </summary>
        public static string[] VID = { "2150", "239A", "2E8A", "2E8A", "2150", "2150" };
        /// <summary>
        /// Must keep the same length as VID, because GetAllSerialPorts loops over VID.Count() and
        /// reads PID with the same index.
        /// </summary>
        public static string[] PID = new string[] { "010B", "CAFE", "000A", "F00A", "010C", "0107" };
        /// <summary>
        /// Each pattern captures the four hex digits after VID_ or PID_ in a PNP device ID. For
        /// example, a string containing VID_2E8A&amp;PID_000A gives "2E8A" and "000A".
        /// </summary>
        public const string vidPattern = "VID_([0-9A-F]{4})";
        public const string pidPattern = "PID_([0-9A-F]{4})";
        public bool IsPortOpen { get; set; }
        public SerialPort Port { get; set; }
        public bool IsDeviceBusy = false;
        public static List<int> StreamingBytesRequested = new List<int>();
        /// <summary>
        /// Static FIFO of the expected data lengths of read replies, shared by every instance.
        /// HandleRPIData takes one entry each time it starts waiting for a new reply.
        /// </summary>
        public static Queue<int> AmountOfReadBytesRequested = new Queue<int>();
        public int callbackcounter = 0;
        public int NumDevices;
        public System.Threading.Timer handlebuffertimer;
        public bool RPiStreamingOn = false;
        public bool RPiBufferBusy = false;
        public int AmountOfDevices = 1;
        public bool timerbusy = false;
        public static System.Threading.Timer rPiStreamingTimer = null;
        private string LogFileName;
        private bool StreamWriterBusy = false;
        public List<byte> StreamingIdentifiers = new List<byte>();
        public bool StreamingStarted = false;
        /// <summary>
        /// Packet size for RPi streaming: while RPiStreamingOn is set, CurrentBuffer is cut into
        /// packets of exactly this many bytes.
        /// </summary>
        public int AmountOfBytesToStream = 0;
        public int AmountOfBytesRequested = 0;
        public BlockingCollection<byte[]> StreamingData { get; set; }
        public bool busy = false;
        /// <summary>
        /// Data length of the RPi read reply being awaited. It keeps its last value when the
        /// request queue is empty.
        /// </summary>
        private int AMOUNT;
        public int streaming_counter = 0;

        /// <summary>
        /// Gets packets from both parsers. RPi entries are raw packets of AmountOfBytesToStream
        /// bytes. DS200 entries start with the frame's message ID counter and the identifier,
        /// followed by the data.
        /// </summary>
        public BlockingCollection<byte[]> streaming_queue = new BlockingCollection<byte[]>();
        public ConcurrentQueue<List<byte>> key_scan_queue = new ConcurrentQueue<List<byte>>();
        public ConcurrentQueue<DS200_message> message_reply_queue_ds200 = new ConcurrentQueue<DS200_message>();
        public ConcurrentQueue<RPi_Message> message_reply_queue_rpi = new ConcurrentQueue<RPi_Message>();
        private DispatcherTimer dt = new DispatcherTimer();
        private bool firstDataToLog = true;
        /// <summary>
        /// Formatted log lines waiting for LogTimer_Tick to append them to the file.
        /// </summary>
        private List<string> LogList = new List<string>();
        private DispatcherTimer LogTimer = new DispatcherTimer();

        /// <summary>
        /// Picks DeviceName from the VID alone and then opens the port at once, so building an
        /// instance also starts the parser task. A VID matching no branch leaves DeviceName unset.
        /// </summary>
        public SerialComms(ComPort device)
        {
            dev = device;
            if (dev.vid == VID[0])
                DeviceName = "DS200";
            else if (dev.vid == VID[4])
                DeviceName = "DS200B";
            else if (dev.vid == VID[1] || dev.vid == VID[2] || dev.vid == VID[3])
                DeviceName = "RaspberryPiPicoW";

            OpenCOMPortAndStartListening(dev.vid, dev.pid, dev.name);
        }
        /// <summary>
        /// Holds the latest DS200 reply for each identifier. A later reply with the same identifier
        /// replaces the earlier one.
        /// </summary>
        public Dictionary<int, DS200_message> DataReceivedDict = new Dictionary<int, DS200_message>();
        /// <summary>
        /// Holds the latest RPi reply for each packet ID, replaced in the same way.
        /// </summary>
        public Dictionary<int, RPi_Message> DataReceivedDict_Pi = new Dictionary<int, RPi_Message>();

        public object lockObject = new object();

        // Location for received serial data from the physical device
        // raw incoming serial data. Enque in DataReceived serial event
        // deqeue and send to correct parser (RPi or DS200)
        public BlockingCollection<byte[]> rpiqueue = new BlockingCollection<byte[]>();
        public BlockingCollection<byte[]> ds200queue = new BlockingCollection<byte[]>();
        private List<byte> buffer_list = new List<byte>();
        /// <summary>
        /// An RPi frame carries this header at bytes 0–1 and again at bytes 4–5, with the packet ID
        /// at byte 2 and the command at byte 3.
        /// </summary>
        private const byte HeaderA = 0xCC, HeaderB = 0xEF;
        /// <summary>
        /// Bytes carried between chunks in HandleRPIData until they form a whole reply or packet.
        /// </summary>
        public List<byte> CurrentBuffer = new List<byte>();
        public BlockingCollection<byte[]> CurrentBufferCollection = new BlockingCollection<byte[]>();
        public List<byte> StreamingBuffer = new List<byte>();
        /// <summary>
        /// True while no reply length is pending. HandleRPIData clears it when it takes AMOUNT and
        /// sets it again once a frame is consumed.
        /// </summary>
        public bool full_message = true;
        /// <summary>
        /// Set when a stop-streaming frame is parsed. Nothing in this class clears it.
        /// </summary>
        public bool StopStreamingReceived { get; set; }
        public bool RPiLogging { get; set; }
        public bool DS200Logging { get; set; }
        private List<byte> incomingserialBuffer = new List<byte>();
        private object bufferLock = new object();
        /// <summary>
        /// Opens the COM port matching VID and PID and starts listening.
        /// </summary>
        public void OpenCOMPortAndStartListening(string VID, string PID, string productname)
        {
            // Find COM port matching VID, PID and instantiate a serial port object for that port
            // Works from the last scanned comList, so GetAllSerialPorts must have run first or no
            // port is found.
            string name = FindComPortNameByID(VID, PID, productname, comList);
            // Closes any earlier port before a new one is made, and ignores errors on close.
            if (IsPortOpen)
            {
                try
                {
                    Port.Close();
                }
                catch { }
            }

            // Found port
            if (name != null)
            {
                Port = new SerialPort(name);

                if (DeviceName.ToLower().Contains("raspberry"))
                {
                    // Raspberry Pi configuration details
                    Port.BaudRate = 115200;
                    Port.DataBits = 8;
                    Port.Parity = Parity.None;
                    Port.StopBits = StopBits.One;
                    Port.DtrEnable = true;
                    Port.RtsEnable = true;

                    // The parser task starts before Port.Open and blocks on rpiqueue until the
                    // first chunk arrives.
                    Task.Factory.StartNew(() => HandleRPIData());
                }
                else
                {
                    if (DeviceName.ToLower().Contains("ds200"))
                    {
                        // HandleDS200BufferData calls Process on newPacket, so a Frame must exist
                        // before its task starts.
                        newPacket = new Frame();
                        Task.Factory.StartNew(() => HandleDS200BufferData());
                    }
                }

                // The port is added to the list even when the Open below fails.
                Instance.ListOfSerialPorts.Add(Port);

                // Attach an event handler when data received.
                StreamingData = new BlockingCollection<byte[]>();
                // The handler is attached before Open, so no received data is missed.
                Port.DataReceived += new SerialDataReceivedEventHandler(Port_DataReceived);
                try
                {
                    // If Open throws, for example because another program holds the port,
                    // IsDeviceBusy is set and the exception goes no further.
                    Port.Open();
                    IsPortOpen = true;
                }
                catch
                {
                    IsDeviceBusy = true;
                }
            }
            else
            {
                MessageBox.Show("COM port not found", "Error", MessageBoxButton.OK);
            }
        }
        
        /// <summary>
        /// Runs on its own task for the life of rpiqueue. It checks the streaming state first, then
        /// frames replies by command.
        /// </summary>
        public void HandleRPIData()
        {
            // Each chunk is parsed until a pass takes nothing more from CurrentBuffer, so a chunk
            // holding several frames is handled whole and an incomplete frame waits for more.
            foreach (var item in this.rpiqueue.GetConsumingEnumerable())
            {
                this.CurrentBuffer.AddRange(item.ToList());
                int parsedCount = -1;
                while (this.CurrentBuffer.Count > 0 && this.CurrentBuffer.Count != parsedCount)
                {
                    parsedCount = this.CurrentBuffer.Count;
                    if (RPiStreamingOn)
                    {
                        // In streaming mode, a 6-byte stop frame at the start of the buffer is
                        // checked before any packet is cut. It ends streaming and sets
                        // StopStreamingReceived.
                        if ((this.CurrentBuffer.Count >= 6) && (this.CurrentBuffer[0] == HeaderA) && (this.CurrentBuffer[1] == HeaderB) && (this.CurrentBuffer[4] == HeaderA) && (this.CurrentBuffer[5] == HeaderB) && (this.CurrentBuffer[3] == (int)GENERAL_COMMANDS.CMD_STOP_STREAMING))
                        {
                            this.CurrentBuffer.RemoveRange(0, 6);
                            full_message = true;
                            RPiStreamingOn = false;
                            StopStreamingReceived = true;
                        }
                        else
                        {
                            // Cuts exact-size packets. With AmountOfBytesToStream at 20 and 45
                            // bytes buffered, two passes queue two packets and the last 5 bytes
                            // wait for the next chunk.
                            if (this.CurrentBuffer.Count >= AmountOfBytesToStream)
                            {
                                byte[] packet = new byte[AmountOfBytesToStream];
                                Array.Copy(this.CurrentBuffer.Take(AmountOfBytesToStream).ToArray(), packet, AmountOfBytesToStream);
                                if (packet.Length == AmountOfBytesToStream)
                                {
                                    this.streaming_queue.Add(packet);
                                    this.CurrentBuffer.RemoveRange(0, AmountOfBytesToStream);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (full_message)
                        {
                            // A new reply length is taken only when none is pending, so each
                            // queued length pairs with one reply in arrival order.
                            if (AmountOfReadBytesRequested.Count > 0)
                            {
                                AMOUNT = AmountOfReadBytesRequested.Dequeue();
                                full_message = false;
                            }
                        }
                        if ((this.CurrentBuffer.Count >= 6) && (this.CurrentBuffer[0] == HeaderA) && (this.CurrentBuffer[1] == HeaderB) && (this.CurrentBuffer[4] == HeaderA) && (this.CurrentBuffer[5] == HeaderB))
                        {
                            if (this.CurrentBuffer[3] == (int)IQS9320_I2C_COMMANDS.CMD_IQS9320_I2C_READ_SINGLE || this.CurrentBuffer[3] == (int)IQS7220A_COMMANDS.CMD_IQS7220A_I2C_READ_SINGLE || this.CurrentBuffer[3] == (int)IQS7320A_COMMANDS.CMD_IQS7320A_I2C_READ_SINGLE)
                            {
                                // A read reply needs 6 header bytes plus AMOUNT data bytes. With
                                // AMOUNT 4 it needs 10 bytes. If only 8 have arrived, nothing is
                                // removed, the loop ends and the bytes wait.
                                if (this.CurrentBuffer.Count >= (6 + AMOUNT))
                                {
                                    RPi_Message reply = new RPi_Message() { PACKET_ID = CurrentBuffer[2], COMMAND_ID = CurrentBuffer[3], DATA = CurrentBuffer.Skip(6).Take(AMOUNT).ToArray() };
                                    this.message_reply_queue_rpi.Enqueue(reply);
                                    // Overwrites any earlier reply with the same packet ID.
                                    this.DataReceivedDict_Pi[reply.PACKET_ID] = reply;
                                    full_message = true;
                                    this.CurrentBuffer.RemoveRange(0, AMOUNT + 6);
                                }
                            }
                            else if (this.CurrentBuffer[3] == (int)IQS9320_I2C_COMMANDS.CMD_IQS9320_STREAM_I2C_READ_SINGLE || this.CurrentBuffer[3] == (int)IQS7220A_COMMANDS.CMD_IQS7220A_STREAM_I2C_READ_SINGLE || this.CurrentBuffer[3] == (int)IQS7320A_COMMANDS.CMD_IQS7320A_STREAM_I2C_READ_SINGLE)
                            {
                                // Stream-start acknowledgements are 10 bytes long. Consuming one
                                // switches to streaming mode, so the bytes after it are cut as
                                // packets.
                                if (this.CurrentBuffer.Count >= 10)
                                {
                                    this.CurrentBuffer.RemoveRange(0, 10);
                                    RPiStreamingOn = true;
                                    full_message = true;
                                }
                            }
                            else if (this.CurrentBuffer[3] == (int)IQS9320_I2C_COMMANDS.CMD_IQS9320_STREAM_I2C_READ_MULTI || this.CurrentBuffer[3] == (int)IQS7220A_COMMANDS.CMD_IQS7220A_STREAM_I2C_READ_MULTI || this.CurrentBuffer[3] == (int)IQS7320A_COMMANDS.CMD_IQS7320A_STREAM_I2C_READ_MULTI)
                            {
                                if (this.CurrentBuffer.Count >= 10)
                                {
                                    this.CurrentBuffer.RemoveRange(0, 10);
                                    RPiStreamingOn = true;
                                    full_message = true;
                                }
                            }
                            else if (this.CurrentBuffer[3] == (int)GENERAL_COMMANDS.CMD_SETUP)
                            {
                                // Setup acknowledgements are just the 6 header bytes, with no
                                // data.
                                this.CurrentBuffer.RemoveRange(0, 6);
                                full_message = true;
                            }
                            else if (this.CurrentBuffer[3] == (int)GENERAL_COMMANDS.CMD_STOP_STREAMING)
                            {
                                this.CurrentBuffer.RemoveRange(0, 6);
                                full_message = true;
                                RPiStreamingOn = false;
                                StopStreamingReceived = true;
                            }
                            else if (this.CurrentBuffer[3] == (int)IQS9320_I2C_COMMANDS.CMD_IQS9320_I2C_WRITE_SINGLE || this.CurrentBuffer[3] == (int)IQS7220A_COMMANDS.CMD_IQS7220A_I2C_WRITE_SINGLE || this.CurrentBuffer[3] == (int)IQS7320A_COMMANDS.CMD_IQS7320A_I2C_WRITE_SINGLE)
                            {
                                // Write acknowledgements are consumed as 10 bytes and produce no
                                // reply entry.
                                if (this.CurrentBuffer.Count >= 10)
                                {
                                    this.CurrentBuffer.RemoveRange(0, 10);
                                    full_message = true;
                                }
                            }
                        }
                        else if (this.CurrentBuffer.Count >= 6)
                        {
                            // Not a header: the byte is dropped so the next pass looks for one
                            // further on.
                            this.CurrentBuffer.RemoveAt(0);
                        }
                    }
                }
            }
        }
                

        /// <summary>
        /// Send function. Writes the payload to the serial port.
        /// </summary>
        public void Send(byte[] senddata)
        {
            // Both counters advance on every call, whether the write succeeds or not. Neither
            // counter is put into senddata here, so callers build the bytes themselves.
            if (Identifier == 255)
            {
                Identifier = 0;
            }
            else
            {
                Identifier += 1;
            }


            if (PacketID == 255)
            {
                PacketID = 0;
            }
            else
            {
                PacketID += 1;
            }

            try
            {
                // Write errors are swallowed and nothing is logged for them. Logging happens only
                // after a write returns.
                Port.Write(senddata, 0, senddata.Length);
                if ((RPiLogging == true) || (DS200Logging == true))
                {
                    WriteDataToLog(senddata, "SEND:");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Queues traffic data for writing to a csv file.
        /// </summary>
        public void WriteDataToLog(byte[] data, string dir)
        {
            // The first call creates an empty CSV file named with the local date and time in a
            // subfolder of the user's documents folder. It then starts the 500 ms flush timer.
            if (firstDataToLog == true)
            {
                firstDataToLog = false;

                // Create a file to log the traffic data.
                DateTime dt1 = DateTime.Now;
                LogFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Obvevo\\Resources\\DS200_Log_" + dt1.ToString("yyyy_MM_dd") + "_" + dt1.ToString("HH_mm_ss") + ".csv";
                File.Create(LogFileName).Close();

                LogTimer.Tick += LogTimer_Tick;
                LogTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                LogTimer.Start();
            }

            StringBuilder sb = new StringBuilder();
            DateTime dt = DateTime.Now;
            // Each line holds the direction, the time to the millisecond, then every byte in
            // decimal with a trailing comma. For example, bytes {1, 255} sent give
            // "SEND:,<time>,1,255,".
            sb.Append(dt.ToString("HH:mm:ss.fff") + ",");

            foreach (var b in data)
            {
                sb.Append(b.ToString());
                sb.Append(',');
            }

            // Waits while LogTimer_Tick is flushing, so no line is added to LogList mid-flush.
            while (StreamWriterBusy)
            {
                Thread.Sleep(1);
            }
            LogList.Add(dir + "," + sb.ToString() + Environment.NewLine);
        }

        /// <summary>
        /// Runs on the dispatcher of the thread that built the instance. It joins all pending
        /// lines, appends them in one write and clears the list. WriteLine adds one blank line
        /// after each batch.
        /// </summary>
        private void LogTimer_Tick(object sender, EventArgs e)
        {
            if (LogList.Count > 0)
            {
                StreamWriterBusy = true;
                List<string> TempList = LogList;
                StringBuilder sb = new StringBuilder();
                foreach (var item in TempList)
                {
                    sb.Append(item);
                }
                using (StreamWriter outputFile = new StreamWriter(this.LogFileName, true))
                {
                    outputFile.WriteLine(sb);
                }
                LogList.Clear();
                StreamWriterBusy = false;
            }
        }

        /// <summary>
        /// The frame being filled byte by byte. It is replaced after every completed frame.
        /// </summary>
        public Frame newPacket { get; set; }
        /// <summary>
        /// Runs on the SerialPort event thread and reads whatever bytes are available. Parsing is
        /// left to the queue's consumer task.
        /// </summary>
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (Port.IsOpen)
            {
                SerialPort _serialPort = Port;

                int bytesToRead = _serialPort.BytesToRead;
                byte[] recData = new byte[bytesToRead];
                try
                {
                    // If the read fails, the chunk is dropped and nothing is queued or logged. Read
                    // may return fewer bytes than BytesToRead gave, so the array keeps only those.
                    Array.Resize(ref recData, _serialPort.Read(recData, 0, bytesToRead));
                }
                catch
                {
                    return;
                }
                
                // Routes by exact VID and PID pair. A chunk from a pair in neither group is read
                // and dropped.
                if (((dev.vid == VID[0]) && (dev.pid == PID[0])) || ((dev.vid == VID[4]) && (dev.pid == PID[4])) || ((dev.vid == VID[5]) && (dev.pid == PID[5])))
                {
                    this.ds200queue.Add(recData);
                    
                    if ((DS200Logging == true))
                    {
                        WriteDataToLog(recData, "REC:");
                    }
                }
                else if (((dev.vid == VID[1]) && (dev.pid == PID[1])) || ((dev.vid == VID[2]) && (dev.pid == PID[2])) || ((dev.vid == VID[3]) && (dev.pid == PID[3])))
                {
                    rpiqueue.Add(recData);
                    if (RPiLogging == true)
                    {
                        WriteDataToLog(recData, "REC:");
                    }
                }
            }
        }

        /// <summary>
        /// Parses frames from the received DS200 serial data.
        /// Handles streaming messages separately.
        /// </summary>
        public void HandleDS200BufferData()
        {
            // Runs on its own task, passing every byte of every chunk to newPacket.Process in
            // order, so a frame may span chunks.
            byte? b = null;
            
            foreach (byte[] item in ds200queue.GetConsumingEnumerable())
            {
                if (item != null)
                {
                    for (int count = 0; count < item.Count(); count++)
                    {
                        b = item[count];

                        if (newPacket.Process((byte)b) == FrameResult.DONE)
                        {
                            bool AddedStreaming = false;
                            // Only DUT-interface queue-transmission frames in the streaming
                            // direction, and build-info frames, are used. Every other completed
                            // frame is dropped.
                            if (newPacket._msg_cat == (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_INTERFACE && newPacket._msg_subcat == (int)DS200_constants.DUT_INTF.DUT_INTF_QUEUE_TRANSMISSION)
                            {
                                if (newPacket._msg_dir == (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_STREAMING)
                                {
                                    DS200_message rec_DS200_Message = new DS200_message(newPacket._data_buf, newPacket._data_len);
                                    // A message counts as streaming data only after
                                    // StreamingStarted is set and its identifier is registered.
                                    // Otherwise it goes to the reply queue and dictionary.
                                    if (StreamingStarted && StreamingIdentifiers.Contains((byte)rec_DS200_Message._identifier))
                                    {
                                        List<byte> StreamingData = new List<byte>() { newPacket._msg_id_counter, (byte)rec_DS200_Message._identifier };
                                        StreamingData.AddRange(rec_DS200_Message._data_buffer);
                                        this.streaming_queue.Add(StreamingData.ToArray());
                                        AddedStreaming = true;
                                    }

                                    if (AddedStreaming == false)
                                    {

                                        this.message_reply_queue_ds200.Enqueue(rec_DS200_Message);
                                        this.DataReceivedDict[rec_DS200_Message._identifier] = rec_DS200_Message;
                                    }
                                }
                            }
                            else if (newPacket._msg_cat == (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_ETE_CONFIG && newPacket._msg_subcat == (int)DS200_constants.ETE_CONF.ETE_CONF_BUILD_INFO)
                            {
                                // The whole data buffer is passed to build-info deserialization as
                                // a list of ints.
                                DS200_BuildInfo.Deserialize((from b1 in newPacket._data_buf
                                                             select (int)b1).ToList());
                            }
                            // A fresh Frame makes the next byte start a new frame from its initial
                            // state.
                            newPacket = new Frame();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets all serial ports that have either DS200 or RPiPico CDC VID & PID combos.
        /// </summary>
        /// <returns></returns>
        public static List<ComPort> GetAllSerialPorts_()
        {
            // WMI-based scan: reads each serial port's DeviceID, PNPDeviceID and Caption, then
            // keeps ports whose VID and PID appear in the tables.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
            {
                return searcher.Get()
                .Cast<ManagementBaseObject>().ToList()
                .Select(p => new ComPort
                {
                    name = p.GetPropertyValue("DeviceID").ToString(),
                    vid = p.GetPropertyValue("PNPDeviceID").ToString(),
                    description = p.GetPropertyValue("Caption").ToString()
                })
                .Select(delegate (ComPort d)
                {
                    // Both patterns run on the PNPDeviceID held in d.vid. If the VID match fails,
                    // d.vid keeps the whole string, which is not in VID, so the port is left out.
                    Match match = Regex.Match(d.vid, vidPattern, RegexOptions.IgnoreCase);
                    Match match2 = Regex.Match(d.vid, pidPattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        d.vid = match.Groups[1].Value;
                    }
                    if (match2.Success)
                    {
                        d.pid = match2.Groups[1].Value;
                    }
                    if (VID.Contains(d.vid) && PID.Contains(d.pid))
                    {
                        return d;
                    }
                        return null;
                })
                .Where(d => d != null)
                .ToList();
            }
        }

        // Scans through the registry to find ports with VID+PID matching with our known device VID+PID
        public static bool IsBusyScanningSerial = false;
        /// <summary>
        /// Static list shared by all instances. It is cleared at the start of each scan and read by
        /// OpenCOMPortAndStartListening.
        /// </summary>
        public static List<ComPort> comList = new List<ComPort>();
        /// <summary>
        /// A call made while a scan is running returns comList as it stands, without scanning.
        /// </summary>
        public static List<ComPort> GetAllSerialPorts()
        {
            // A pair whose scan throws is skipped; the busy flag is reset once every pair is done.
            if (IsBusyScanningSerial == false)
            {
                IsBusyScanningSerial = true;
                comList.Clear();
                // Loop through all our known VID-PID pairs
                for (int vidPidCounter = 0; vidPidCounter < VID.Count(); vidPidCounter++)
                {
                    // Get the ports
                    try
                    {
                        // For index 2 the pattern is "^VID_2E8A.PID_000A". The '.' matches any
                        // separator, and with no end anchor, keys with a suffix after the PID also
                        // match.
                        Regex vidpid = new Regex(String.Format("^VID_{0}.PID_{1}", VID[vidPidCounter], PID[vidPidCounter]), RegexOptions.IgnoreCase);

                        RegistryKey LMkey = Registry.LocalMachine;
                        // Walks each enumerator key, its device keys and their instance keys under
                        // the device enumeration tree.
                        RegistryKey pidvidreader = LMkey.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
                        string[] enumeratorNames = pidvidreader.GetSubKeyNames();
                        foreach (string enumeratorName in enumeratorNames)    // USB, FTDIBUS, BTHENUM, BTHLEDevice, SWD, ROOT, PCI, SCSI, HID, {GUID}
                        {
                            RegistryKey enumeratorKey = pidvidreader.OpenSubKey(enumeratorName);
                            string[] deviceIds = enumeratorKey.GetSubKeyNames();
                            foreach (string deviceId in deviceIds)
                            {
                                if (vidpid.Match(deviceId).Success)
                                {
                                    RegistryKey deviceKey = enumeratorKey.OpenSubKey(deviceId);
                                    string[] instanceIds = deviceKey.GetSubKeyNames();
                                    foreach (string instanceId in instanceIds)
                                    {
                                        // A port is listed only if its instance has a PortName and
                                        // that name is among the ports SerialPort reports now.
                                        string portname = (string)deviceKey.OpenSubKey(instanceId).OpenSubKey("Device Parameters")?.GetValue("PortName");
                                        string[] SerialPorts = SerialPort.GetPortNames();
                                        if (!string.IsNullOrEmpty(portname) && SerialPorts.ToList().Contains(portname))
                                        {
                                            SerialPort Serial_Port = null;
                                            try
                                            {
                                                // The port of the current device, Pico first and
                                                // then DS200, is looked at first: if it is open,
                                                // the found port is listed at once; if closed, the
                                                // found port is opened to test it.
                                                Serial_Port = DeviceDictionary.GetDevDict(1)?.raspberryPiPicoW?.Port;
                                                if (Serial_Port == null)
                                                {
                                                    Serial_Port = DeviceDictionary.GetDevDict(1)?.ds200?.Port;
                                                }
                                                if (!(Serial_Port is null))
                                                {
                                                    if (Serial_Port.IsOpen)
                                                    {
                                                        ComPort serialport = new ComPort
                                                        {
                                                            name = portname,
                                                            vid = VID[vidPidCounter],
                                                            pid = PID[vidPidCounter]
                                                        };
                                                        // Indexes 1 to 3 get the "Keyboard Interface" label.
                                                        if ((vidPidCounter == 1) || (vidPidCounter == 2) || (vidPidCounter == 3))
                                                        {
                                                            serialport.dev_name = "Keyboard Interface";
                                                        }
                                                        // Names in ExcludedComPorts are never added to
                                                        // comList.
                                                        if (!ExcludedComPorts.Contains(portname))
                                                            comList.Add(serialport);
                                                    }
                                                    else
                                                    {
                                                        Serial_Port = new SerialPort(portname);
                                                        try
                                                        {
                                                            // If the test open fails, the port is not listed and
                                                            // break leaves the instance loop for this device
                                                            // key.
                                                            Serial_Port.Open();
                                                        }
                                                        catch
                                                        {
                                                            Serial_Port.Close();
                                                            Serial_Port.Dispose();
                                                            break;
                                                        }
                                                        var serialport = new ComPort
                                                        {
                                                            name = portname,
                                                            vid = VID[vidPidCounter],
                                                            pid = PID[vidPidCounter]
                                                        };
                                                        if ((vidPidCounter == 1) || (vidPidCounter == 2) || (vidPidCounter == 3))
                                                        {
                                                            serialport.dev_name = "Keyboard Interface";
                                                        }
                                                        if (!ExcludedComPorts.Contains(portname))
                                                            comList.Add(serialport);
                                                        // The test port is closed again so a later
                                                        // OpenCOMPortAndStartListening can open it.
                                                        Serial_Port.Close();
                                                        Serial_Port.Dispose();
                                                    }
                                                }
                                                else
                                                {
                                                    var serialport = new ComPort
                                                    {
                                                        name = portname,
                                                        vid = VID[vidPidCounter],
                                                        pid = PID[vidPidCounter]
                                                    };
                                                    if ((vidPidCounter == 1) || (vidPidCounter == 2) || (vidPidCounter == 3))
                                                    {
                                                        serialport.dev_name = "Keyboard Interface";
                                                    }
                                                    if (!ExcludedComPorts.Contains(portname))
                                                        comList.Add(serialport);
                                                }
                                            }
                                            catch (IOException)
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Sort orders the ports by name.
                        comList.Sort();
                    }
                    catch
                    {
                    }
                }
                IsBusyScanningSerial = false;
            }
            return comList;
        }

        /// <summary>
        /// Finds the corresponding COM port name of a USB bridge using the VID and PID.
        /// </summary>
        /// <returns></returns>
        public string FindComPortNameByID(string VID, string PID, string comportname, List<ComPort> ComPorts)
        {
            foreach (var item in ComPorts)
            {
                if ((item.vid == VID) && (item.pid == PID) && (item.name == comportname))
                {
                    return item.name;
                }
            }
            return null;
        }

    }
}
