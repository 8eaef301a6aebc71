/*
 * Talks to a serial-port adapter by wrapping each command payload in a frame built by one shared
 * Frame instance and passing it to Send from the SerialComms base. Each frame names a message
 * category, a subtype and a direction from DS200_constants, and carries the current PacketID.
 * Register access goes through QueueTransmission. Writes return at once, while I2CRead queues a
 * read and busy-waits on message_reply_queue_ds200 for the reply carrying the same identifier.
 * SetupStreaming clears the device queue, queues repeating reads and records their identifiers in
 * StreamingIdentifiers, which I2CRead then steps past. Construction sends a reset straight away.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;

namespace BackEnd
{
    /// <summary>
    /// Most methods only send a frame and return without waiting. I2CRead and GetReply are the ones
    /// that wait, each for about 2 s at most.
    /// </summary>
    public class DS200 : SerialComms
    {
        /// <summary>
        /// Reset runs inside the constructor, so a reset frame is sent as soon as the base has been
        /// set up with the port.
        /// </summary>
        public DS200(ComPort name) : base(name)
        {
            Reset();
        }
        /// <summary>
        /// Set for the whole of an I2CRead call; any other I2CRead call spins in 1 ms sleeps until
        /// it is cleared.
        /// </summary>
        bool IsReadBusy = false;
        public DS200_BuildInfo buildInfo { get; set; }
        /// <summary>
        /// The single Frame used by every method here to build outgoing messages.
        /// </summary>
        private readonly Frame frame = new Frame(true);

        /// <summary>
        /// Sends an ETE configuration reset as a SET message with the one-byte payload {1}.
        /// </summary>
        public void Reset()
        {
            byte[] data = new byte[1];
            data[0] = 0x07;
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_ETE_CONFIG, (int)DS200_constants.ETE_CONF.ETE_CONF_RESET,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, new byte[] { 1 }, true);
            Send(newmessage);
        }
        /// <summary>
        /// Sends a DUT power configuration SET with the fixed two-byte payload {0xB8, 11}.
        /// </summary>
        public void SetPower()
        {
            byte[] data = new byte[1];
            data[0] = 0x02;
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_POWER, (int)DS200_constants.DUT_POWER_SUBTYPES.DUT_PWR_CONFIG,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, new byte[] { 0xB8, 11 }, true);
            Send(newmessage);
        }
        /// <summary>
        /// Sends a DUT_PWR_STATE SET; PowerOff sends the same frame with POWER_OFF instead.
        /// </summary>
        public void PowerOn()
        {
            byte[] data = new byte[1]; //2 = Power On
            data[0] = (byte)DS200_constants.POWER_COMMANDS.POWER_ON;
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_POWER, (int)DS200_constants.DUT_POWER_SUBTYPES.DUT_PWR_STATE,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Counterpart of PowerOn, with the same category and subtype and the payload POWER_OFF. It
        /// also passes 0x01 instead of 0 as BuildMsg's fourth argument.
        /// </summary>
        public void PowerOff()
        {
            byte[] data = new byte[1]; //1 = Power Off
            data[0] = (byte)DS200_constants.POWER_COMMANDS.POWER_OFF;
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x01, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_POWER, (int)DS200_constants.DUT_POWER_SUBTYPES.DUT_PWR_STATE,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Configures the DUT peripheral with a fixed nine-byte payload; nothing in it depends on
        /// arguments.
        /// </summary>
        public void SetupI2CPeripheral()
        {
            byte[] data = new byte[] { 1, 1, 0, 232, 3, 0, 0, 1, 0 };
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_CONFIG, (int)DS200_constants.DUT_CONF.DUT_CONF_PERHIPERAL,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Sends a 17-byte device configuration. Only the type, selection, interrupt, address,
        /// pull-up, RDY pin and id vary; the other bytes are fixed.
        /// </summary>
        public void SetupDevice(int periph_type, int periph_select, int interrupt_select, int address, int id)
        {
            int pullup;
            int rdy_pin;
            // An interrupt_select of 0 picks pull-up 2 with RDY pin 1; any other value swaps them
            // to pull-up 1 and RDY pin 2.
            if (interrupt_select == 0)
            {
                pullup = 2; //enabled
                rdy_pin = 1;
            }
            else
            {
                pullup = 1;
                rdy_pin = 2;
            }

            // Each int argument is cast to a byte, so values above 255 wrap; an address of 0x150
            // is sent as 0x50.
            byte[] data = new byte[] { (byte)periph_type, (byte)periph_select, (byte)interrupt_select, (byte)address, (byte)pullup, 232, 2, 0, 0,
        (byte)rdy_pin,255, 0, (byte)id, 0, 0, 0, 0 };
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x01, PacketID,
            (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_CONFIG, (int)DS200_constants.DUT_CONF.DUT_CONF_DEVICE,
            (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Sends a GET for build information with an empty payload and returns at once; it neither
        /// reads nor parses the reply.
        /// </summary>
        public void GetBuildInfo()
        {
            byte[] data = new byte[0];
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x01, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_ETE_CONFIG, (int)DS200_constants.ETE_CONF.ETE_CONF_BUILD_INFO,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_GET, data, true);
            Send(newmessage);
        }

        /// <summary>
        /// Builds one transmission request: a 13-byte header followed by data, sent as a DUT
        /// interface queue-transmission SET. ForceStop picks final action FORCE_STOP (3); otherwise
        /// the action is NO_FORCE (2).
        /// </summary>
        public void QueueTransmission(int identifier, int peripheral_type, int peripheral_select, int transmission_type, int transmission_repeat, int register,
            int number_of_bytes, byte[] data, bool ForceStop)
        {
            byte stopOptions;
            if (ForceStop) { stopOptions = (byte)DS200_constants.TRANSMISSION_FINAL_ACTION.TRANSMISSION_FINAL_ACTION_FORCE_STOP; }
            else { stopOptions = (byte)DS200_constants.TRANSMISSION_FINAL_ACTION.TRANSMISSION_FINAL_ACTION_NO_FORCE; }
            // The register is split little-endian into four bytes, and these go into header bytes
            // 6 to 9 whatever register_size says.
            byte register_byte0 = (byte)register;
            byte register_byte1 = (byte)(register >> 8);
            byte register_byte2 = (byte)(register >> 16);
            byte register_byte3 = (byte)(register >> 24);
            // register_size counts significant address bytes, starting at 1. When device 1's
            // address is flagged big-endian, a nonzero byte 1 makes it 2. When it is flagged
            // little-endian, callers have already swapped the two low bytes, so a nonzero byte 0
            // makes it 2. For example, a 16-bit 0x1234 arrives as 0x3412, where byte 0 is 0x12,
            // giving size 2; an 8-bit 0x12 arrives as 0x1200, giving size 1. A nonzero byte 2 or
            // byte 3 raises the size to 3 or 4.
            int register_size = 1;
            if (DeviceDictionary.GetDevDict(1).IsLittleEndian_Address == false)
            {
                if (register_byte1 > 0x00) { register_size = 2; }
            }
            else if (register_byte0 > 0x00) { register_size = 2; }
            if (register_byte2 > 0x00) { register_size = 3; }
            if (register_byte3 > 0x00) { register_size = 4; }
            // Header layout: identifier, peripheral type, selection, transmission type, final
            // action, repeat flag, four register bytes, register size, then a two-byte count. The
            // data starts at index 13.
            byte[] temp = new byte[13 + data.Count()];
            temp[0] = (byte)identifier;
            temp[1] = (byte)peripheral_type;
            temp[2] = (byte)peripheral_select;
            temp[3] = (byte)transmission_type; // 1=Write, 2=Read, 3=Force_Comms
            temp[4] = stopOptions;
            temp[5] = (byte)transmission_repeat; // 1=Disabled, 2=Enabled
            temp[6] = register_byte0;
            temp[7] = register_byte1;
            temp[8] = register_byte2;
            temp[9] = register_byte3;
            temp[10] = (byte)register_size;
            // The count is little-endian, low byte first: 300 (0x012C) becomes 0x2C then 0x01.
            // Counts above 65535 lose their upper bits.
            temp[11] = (byte)(number_of_bytes & 0xFF);
            temp[12] = (byte)((number_of_bytes >> 8) & 0xFF);

            for (int i = 13; i < 13 + data.Count(); i++)
            {
                temp[i] = data[i - 13];
            }

            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_INTERFACE, (int)DS200_constants.DUT_INTF.DUT_INTF_QUEUE_TRANSMISSION,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, temp, true);

            Send(newmessage);
        }
        /// <summary>
        /// Queues a one-off read of amountofbytestoread bytes from register v and waits up to 2 s
        /// for the matching reply. The result is four leading bytes followed by the reply data, so
        /// the data starts at index 4.
        /// </summary>
        public byte[] I2CRead(int v, int amountofbytestoread, bool islittleendian, bool DoForceStop)
        {
            while (IsReadBusy) System.Threading.Thread.Sleep(1); //Only do one read at a time
            IsReadBusy = true;
            while (StreamingIdentifiers.Contains(Identifier)) Identifier++; // Never use simultaneous identifiers for streaming and normal reads!
            // Swaps the two low bytes of v and drops anything above them: 0x1234 becomes 0x3412,
            // and 0x12 becomes 0x1200.
            if (islittleendian)
            {
                byte[] register = new byte[2] { (byte)v, (byte)(v >> 8) };
                v = (register[0] << 8) + register[1];
            }
            // Captured here so the reply is matched against the identifier this request actually
            // used.
            int current_identifier = Identifier;
            // A read sends a single zero byte as data, so the queued payload is 14 bytes.
            QueueTransmission(current_identifier, (int)DS200_constants.PERIPHERAL_TYPES.PERIPH_TYPE_DEVICE, 0,
                (int)DS200_constants.TRANSMISSION_TYPE.READ, ((int)DS200_constants.TRANSMISSION_REPEAT.DISABLED), v,
                amountofbytestoread, new byte[1], DoForceStop);
            byte[] fullBuffer = new byte[4];
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (true)
            {
                // Polls without sleeping. A dequeued message with a different identifier is
                // discarded and not returned to the queue.
                if (message_reply_queue_ds200.Count > 0 && message_reply_queue_ds200.TryDequeue(out DS200_message message))
                {
                    if (message._identifier == current_identifier) //This message has the correct identifier
                    {
                        fullBuffer = fullBuffer.Concat(message._data_buffer).ToArray();
                        break;
                    }
                }
                // On timeout the result is only the four zero bytes. Setting 0b1110 in byte 1
                // marks the failure, the same marker that GetReply returns.
                if (sw.ElapsedMilliseconds > 2000) //2s timeout
                {
                    CommonModule.MessageClass.PublishMessage(
                        "Timed out after 2s waiting for " + amountofbytestoread.ToString() + " bytes from 0x" + v.ToString("X2")
                        , Brushes.Red);
                    fullBuffer[1] |= 0b1110;
                    break;
                }
            }
            // Cleared on both the success path and the timeout path, so a waiting caller can
            // proceed.
            IsReadBusy = false;
            return fullBuffer;
        }
        public byte[] GetReply(int current_identifier)
        {
            // Busy-waits until the identifier shows up, then removes the entry so it is used only
            // once. After 2 s it gives up and, as I2CRead does, returns only the 4-byte prefix
            // with bits 1 to 3 of byte 1 set.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (true)
            {
                if (DataReceivedDict.ContainsKey(current_identifier))
                {
                    break;
                }
                if (sw.ElapsedMilliseconds > 2000) //2s timeout
                {
                    return new byte[] { 0, 0b1110, 0, 0 };
                }
            }
            byte[] bytesToReceive = new byte[4];

            // On success the stored data follows four zero bytes, which gives the same layout as
            // I2CRead.
            bytesToReceive = bytesToReceive.Concat(DataReceivedDict[current_identifier]._data_buffer).ToArray();
            DataReceivedDict.Remove(current_identifier);
            return bytesToReceive;
        }
        /// <summary>
        /// Queues a write of data to register v and returns a one-byte zero array at once, without
        /// waiting for a reply. The identifier is used as it stands, without I2CRead's step past
        /// streaming identifiers. isstopbitenabled becomes QueueTransmission's ForceStop.
        /// </summary>
        public byte[] CommsWrite(int v, byte[] data, bool islittleendian, bool isstopbitenabled)
        {
            int current_identifier = Identifier;
            // Same two-byte swap as in I2CRead.
            if (islittleendian)
            {
                byte[] register = new byte[2] { (byte)v, (byte)(v >> 8) };
                v = (register[0] << 8) + register[1];
            }
            QueueTransmission(current_identifier, (int)DS200_constants.PERIPHERAL_TYPES.PERIPH_TYPE_DEVICE, 0,
                (int)DS200_constants.TRANSMISSION_TYPE.WRITE, ((int)DS200_constants.TRANSMISSION_REPEAT.DISABLED), v,
                data.Count(), data, isstopbitenabled);
            return new byte[1];
        }
        /// <summary>
        /// Sends a DUT interrupt configuration whose last byte is v cast to a byte; the first four
        /// bytes are fixed.
        /// </summary>
        public void SetInterrupt(int v)
        {
            byte[] data = new byte[] { 3, 1, 2, 3, (byte)v };
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_CONFIG, (int)DS200_constants.DUT_CONF.DUT_CONF_INTERRUPT,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }

        /// <summary>
        /// Replaces any existing stream setup. It clears the local identifier list and the device
        /// queue, then queues one repeating read per address, recording each identifier it uses.
        /// listLen must have at least as many entries as listAddress, or the indexing throws.
        /// </summary>
        internal void SetupStreaming(int[] listAddress, int[] listLen)
        {

            // StreamingStarted stays false while the queue is rebuilt and becomes true only after
            // every read has been queued.
            StreamingStarted = false;
            int i = 0;
            int identifier = Identifier;
            StreamingIdentifiers.Clear();
            // Sent before any new read is queued, so the dequeue-all request precedes them on the
            // wire.
            Clear_Queue();
            foreach (var item in listAddress)
            {
                StreamingIdentifiers.Add(Identifier);
                int tmpAddr = item;
                // Here the swap depends on device 1's address flag rather than on a parameter as
                // in I2CRead; 0x1234 becomes 0x3412.
                if (DeviceDictionary.GetDevDict(1).IsLittleEndian_Address)
                {
                    byte[] register = new byte[2] { (byte)item, (byte)(item >> 8) };
                    tmpAddr = (register[0] << 8) + register[1];
                }
                // TRANSMISSION_REPEAT.ENABLED (2) marks the read as repeating. ForceStop is false,
                // which gives final action NO_FORCE.
                QueueTransmission(Identifier, (int)DS200_constants.PERIPHERAL_TYPES.PERIPH_TYPE_DEVICE, 0,
                (int)DS200_constants.TRANSMISSION_TYPE.READ, ((int)DS200_constants.TRANSMISSION_REPEAT.ENABLED), tmpAddr,
                listLen[i], new byte[1], false);
                i += 1;
            }
            StreamingStarted = true;
        }

        /// <summary>
        /// Each queue-control method sends a DUT interface SETUP_QUEUE SET whose payload is a
        /// command byte plus a zero byte; this one asks for every queued transmission to be
        /// removed.
        /// </summary>
        internal void Clear_Queue()
        {
            byte[] data = new byte[2];
            data[0] = (byte)DS200_constants.DEVICE_SETUP_QUEUE_TYPES.DUT_SETUP_QUEUE_DEQUEUE_ALL_TRANSMISSIONS; //4 = Clear
            data[1] = 0x00; //Ignored by firmware?
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_INTERFACE, (int)DS200_constants.DUT_INTF.DUT_INTF_SETUP_QUEUE,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Same frame as Clear_Queue, with the RELEASE_QUEUE command.
        /// </summary>
        internal void Release_Queue()
        {
            byte[] data = new byte[2];
            data[0] = (byte)DS200_constants.DEVICE_SETUP_QUEUE_TYPES.DUT_SETUP_QUEUE_RELEASE_QUEUE; //2 = Release Queue
            data[1] = 0x00; //Ignored by firmware?
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_INTERFACE, (int)DS200_constants.DUT_INTF.DUT_INTF_SETUP_QUEUE,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Same frame as Clear_Queue, with the HOLD_QUEUE command.
        /// </summary>
        internal void Hold_Queue()
        {
            byte[] data = new byte[2];
            data[0] = (byte)DS200_constants.DEVICE_SETUP_QUEUE_TYPES.DUT_SETUP_QUEUE_HOLD_QUEUE; //1 = Hold Queue
            data[1] = 0x00; //Ignored by firmware?
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_INTERFACE, (int)DS200_constants.DUT_INTF.DUT_INTF_SETUP_QUEUE,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Same frame as Clear_Queue, with the stream-queue hold command.
        /// </summary>
        internal void Hold_Queue_Stream()
        {
            byte[] data = new byte[2];
            data[0] = (byte)DS200_constants.DEVICE_SETUP_QUEUE_TYPES.DUT_SETUP_STREAM_QUEUE_HOLD; //5 = Hold Stream Queue
            data[1] = 0x00; //Ignored by firmware?
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_INTERFACE, (int)DS200_constants.DUT_INTF.DUT_INTF_SETUP_QUEUE,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Same frame as Clear_Queue, with the stream-queue release command.
        /// </summary>
        internal void Release_Queue_Stream()
        {
            byte[] data = new byte[2];
            data[0] = (byte)DS200_constants.DEVICE_SETUP_QUEUE_TYPES.DUT_SETUP_STREAM_QUEUE_RELEASE; //6 = Release Stream Queue
            data[1] = 0x00; //Ignored by firmware?
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_DUT_INTERFACE, (int)DS200_constants.DUT_INTF.DUT_INTF_SETUP_QUEUE,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
        /// <summary>
        /// Maps a CT210 LED colour onto this device: value 0 gives green, and every other value
        /// gives red. It is sent as an ETE interface SET using the STANDALONE subtype value.
        /// </summary>
        internal void SetLED(CT210_constants.LED_COLOURS colour)
        {
            byte[] data = new byte[2];
            if ((int)colour == 0)
            {
                data[0] = 0x01; //1 = Conf
                data[1] = 0x01; //1 = Green
            }
            else //Red
            {
                data[0] = 0x01; //1 = Conf
                data[1] = 0x02; //2 = Red
            }
            byte[] newmessage = frame.BuildMsg(FrameFormat.STANDARD, 0x00, 0x00, 0x00, PacketID,
                (int)DS200_constants.MESSAGE_CATEGORY_TYPES.MSG_CAT_ETE_INTERFACE, (int)DS200_constants.ETE_CONF.ETE_CONF_STANDALONE,
                (int)DS200_constants.MESSAGE_DIRECTION.MSG_DIR_SET, data, true);
            Send(newmessage);
        }
    }
    /// <summary>
    /// DS200 casts these values straight into frame bytes, so changing any number changes what is
    /// sent.
    /// </summary>
    internal class DS200_constants
    {
        public enum DEVICE_FORCE_COMMUNICATION_STATE
        {
            FORCE_COMMUNICATION_NONE = 0x00,
            FORCE_COMMUNICATION_DISABLED = 0x01,
            FORCE_COMMUNICATION_ENABLED = 0x02,
        }
        public enum DEVICE_INTERFACE_PIN_TYPES
        {
            DEV_PIN_NONE = 0x00,
            DEV_PIN_1 = 0x01,
            DEV_PIN_2 = 0x02,
            DEV_PIN_3 = 0x03,
            DEV_PIN_4 = 0x04,
            DEV_PIN_5 = 0x05,
            DEV_PIN_6 = 0x06,
            DEV_PIN_7 = 0x07,
            DEV_PIN_8 = 0x08,
            DEV_PIN_9 = 0x09,
            DEV_PIN_10 = 0x0A,
            DEV_PIN_11 = 0x0B,
            DEV_PIN_12 = 0x0C,
            DEV_PIN_13 = 0x0D,
            DEV_PIN_14 = 0x0E,
            DEV_PIN_15 = 0x0F,
            DEV_PIN_16 = 0x10,
            DEV_PIN_17 = 0x11,
            DEV_PIN_18 = 0x12,
            DEV_PIN_19 = 0x13,
            DEV_PIN_20 = 0x14,
        }
        public enum DEVICE_INTERFACE_TYPES
        {
            DUT_INTF_NONE = 0x00,                       /*!< Null identifier */
            DUT_INTF_QUEUE_TRANSMISSION = 0x01,                     /*!< DUT: Interface: Queue Transmission */
            DUT_INTF_SETUP_QUEUE = 0x02,                             /*!< DUT: Interface: Setup Queue */
            DUT_INTF_SCAN_ADDRESSES = 0x03,                            /*!< DUT: Interface: Scan Peripheral Addresses */
            DUT_INTF_ENTER_TEST_MODE = 0x04,                            /*!< DUT: Interface: Enter DUT Test Mode */
            DUT_INTF_INPUT_OUTPUT = 0x05,                                   /*!< DUT: Interface: Input/Output */
            /// <summary>
            /// Takes the next implicit value, 6, one past the last real entry.
            /// </summary>
            NR_OF_DUT_INTFS                                   /*!< LEAVE THIS LAST! Number of DUT Interface configurations */
        }
        public enum DEVICE_POLLING_STATE
        {
            GEN_DEV_POLLING_NONE = 0x00,
            GEN_DEV_POLLING_DISABLED = 0x01,
            GEN_DEV_POLLING_ENABLED = 0x02,
        }
        public enum DEVICE_SETUP_QUEUE_TYPES
        {
            DUT_SETUP_QUEUE_NONE = 0x00,            /*!< Null identifier */
            DUT_SETUP_QUEUE_HOLD_QUEUE = 0x01,              /*!< DUT: Setup Queue: Hold Queue*/
            DUT_SETUP_QUEUE_RELEASE_QUEUE = 0x02,          /*!< DUT: Setup Queue: Release Queue */
            DUT_SETUP_QUEUE_DEQUEUE_TRANSMISSION = 0x03,             /*!< DUT: Setup Queue: Remove last Transmission */
            DUT_SETUP_QUEUE_DEQUEUE_ALL_TRANSMISSIONS = 0x04,            /*!< DUT: Setup Queue: Clear Queue */
            DUT_SETUP_STREAM_QUEUE_HOLD = 0x05,                 /*!< DUT: Setup Queue: Hold Stream Queue */
            DUT_SETUP_STREAM_QUEUE_RELEASE = 0x06,                 /*!< DUT: Setup Queue: Release Stream Queue */
        }
        public enum DUT_CONF
        {
            DUT_CONF_NONE = 0x00,                   /*!< Null identifier */
            DUT_CONF_PERHIPERAL = 0x01,             /*!< DUT: Configuration: Peripheral */
            DUT_CONF_INTERRUPT = 0x02,              /*!< DUT: Configuration: Interrupt */
            DUT_CONF_TRANSMISSION = 0x03,           /*!< DUT: Configuration: Transmission */
            DUT_CONF_DEVICE = 0x04,                 /*!< DUT: Configuration: Device */
            DUT_CONF_INPUT_OUTPUT = 0x05,           /*!< DUT: Configuration: Input/Output */
            /// <summary>
            /// Implicitly 6, one past DUT_CONF_INPUT_OUTPUT.
            /// </summary>
            NR_OF_DUT_CONFS                         /*!< LEAVE THIS LAST! Number of DUT Test configurations */
        }
        public enum DUT_INTF
        {
            DUT_INTF_NONE = 0x00,                       /*!< Null identifier */
            DUT_INTF_QUEUE_TRANSMISSION = 0x01,         /*!< DUT: Interface: Queue Transmission */
            DUT_INTF_SETUP_QUEUE = 0x02,                /*!< DUT: Interface: Setup Queue */
            DUT_INTF_SCAN_ADDRESSES = 0x03,             /*!< DUT: Interface: Scan Peripheral Addresses */
            DUT_INTF_ENTER_TEST_MODE = 0x04,            /*!< DUT: Interface: Enter DUT Test Mode */
            DUT_INTF_INPUT_OUTPUT = 0x05,               /*!< DUT: Interface: Input/Output */
            NR_OF_DUT_INTFS                             /*!< LEAVE THIS LAST! Number of DUT Interface configurations */
        }
        public enum DUT_POWER_SUBTYPES
        {
            DUT_PWR_NONE = 0x00,
            DUT_PWR_CONFIG = 0x01,
            DUT_PWR_STATE = 0x02,
            DUT_PWR_MEASURE = 0x03,
            DUT_PWR_VPP_CONFIG = 0x04,
            DUT_PWR_VPP_STATE = 0x05,
            DUT_PWR_VPP_MEASURE = 0x06,
            DUT_PWR_VPP_CONTROL = 0x07,
            NR_OF_DUT_PWRS = 0x08,
        }
        public enum ETE_CONF
        {
            ETE_CONF_NONE = 0x00,                   /*!< Null identifier */
            ETE_CONF_STANDALONE = 0x01,             /*!< ETE: Configuration: Standalone */
            ETE_CONF_WIRELESS = 0x02,               /*!< ETE: Configuration: Wireless */
            ETE_CONF_SCRIPTING = 0x03,              /*!< ETE: Configuration: Scripting */
            ETE_CONF_DEVICE_INFO = 0x04,            /*!< ETE: Configuration: Device Information */
            ETE_CONF_BUILD_INFO = 0x05,             /*!< ETE: Configuration: Build Information */
            ETE_CONF_FIRMWARE = 0x06,               /*!< ETE: Configuration: Firmware Version */
            ETE_CONF_RESET = 0x07,                  /*!< ETE: Configuration: Reset */
            /// <summary>
            /// Implicitly 8, one past ETE_CONF_RESET.
            /// </summary>
            NR_OF_ETE_CONFS                         /*!< LEAVE THIS LAST! Number of ETE Configuration configurations */
        }
        public enum I2C_REGISTER_SIZE
        {
            REGISTER_SIZE_NONE = 0x00,  /*!< No Register Size */
            REGISTER_SIZE_8BIT = 0x01,  /*!< 8-bit Register Size */
            REGISTER_SIZE_16BIT = 0x02,  /*!< 16-bit Register Size */
            REGISTER_SIZE_24BIT = 0x03,  /*!< 24-bit Register Size */
            REGISTER_SIZE_32BIT = 0x04   /*!< 32-bit Register Size */
        }
        public enum INTERRUPT_STATE_SELECT
        {
            AZQ_STATE_NONE = 0x00,
            AZQ_STATE_LOW = 0x01,
            AZQ_STATE_HIGH = 0x02,
        }
        public enum INTERRUPT_TYPES
        {
            LL_EXTI_TRIGGER_NONE = 0x00,
            LL_EXTI_TRIGGER_RISING = 0x01,
            LL_EXTI_TRIGGER_FALLING = 0x02,
            LL_EXTI_TRIGGER_RISING_FALLING = 0x03,
        }
        public enum MESSAGE_CATEGORY_TYPES
        {
            MSG_CAT_NONE = 0x00,
            MSG_CAT_DUT_CONFIG = 0x01,              /**< Device Under Test - Configuration    */
            MSG_CAT_DUT_INTERFACE = 0x02,           /**< Device Under Test - Interface         */
            MSG_CAT_DUT_POWER = 0x03,               /**< Device Under Test - Power             */
            MSG_CAT_ETE_CONFIG = 0x04,              /**< End to End Mode - Configuration       */
            MSG_CAT_ETE_INTERFACE = 0x05,           /**< End to End Mode - Interface           */
            MSG_CAT_ETE_POWER = 0x06,               /**< End to End Mode - Power               */
            /// <summary>
            /// Implicitly 7, one past MSG_CAT_ETE_POWER.
            /// </summary>
            NR_OF_MSG_CATS                          /**< Last Identifier                       */
        }
        public enum MESSAGE_DIRECTION
        {
            MSG_DIR_NONE = 0x00,                    /**< No Data Command            */
            MSG_DIR_GET = 0x01,                     /**< Get Data Command           */
            MSG_DIR_SET = 0x02,                     /**< Set Data Command           */
            MSG_DIR_ACKNOWLEDGE = 0x03,             /**< Acknowledgment             */
            MSG_DIR_NOT_ACKNOWLEDGE = 0x04,         /**< Not Acknowledgement        */
            MSG_DIR_STREAMING = 0x05,               /**< Data Stream                */
            NR_OF_MSG_DIRS                          /**< Last Identifier            */
        }
        public enum PERIPHERAL_SELECTION_TYPES
        {
            SELECTION_NONE = 0x00,
            SELECTION_DUT_INTERFACE = 0x01,
            SELECTION_DUT_ALTERNATIVE = 0x02,
            SELECTION_ACCESSORIES = 0x03,
        }
        public enum PERIPHERAL_TYPES
        {
            PERIPH_TYPE_NONE = 0x00,                    /*!< Null identifier      */
            PERIPH_TYPE_I2C = 0x01,             /*!< Peripheral Type: I2C - Default   */
            PERIPH_TYPE_SPI = 0x02,              /*!< Peripheral Type: SPI - 4-Wire    */
            PERIPH_TYPE_UART = 0x03,               /*!< Peripheral Type: UART - Async    */
            PERIPH_TYPE_ONE_WIRE = 0x04,            /** Peripheral Type: One Wire - Dallas     */
            PERIPH_TYPE_DEVICE = 0x05,                  /*!< Generic Device - Testmode Only   */
            NR_OF_PERIPH_TYPES                          /*!< LEAVE THIS LAST! Number of peripheral types */
        }
        /// <summary>
        /// PowerOn sends POWER_ON (2) and PowerOff sends POWER_OFF (1).
        /// </summary>
        public enum POWER_COMMANDS
        {
            POWER_OFF = 0x01,
            POWER_ON = 0x02,
            POWER_EXTERNAL = 0x03
        }
        /// <summary>
        /// QueueTransmission sends FORCE_STOP when ForceStop is true and NO_FORCE otherwise.
        /// </summary>
        public enum TRANSMISSION_FINAL_ACTION
        {
            TRANSMISSION_FINAL_ACTION_NONE = 0x00,                      /*!< Undefined transmission type  */
            TRANSMISSION_FINAL_ACTION_NO_STOP = 0x01,                       /*!< Final action: No Stop/Force Communications bit  */
            TRANSMISSION_FINAL_ACTION_NO_FORCE = 0x02,                      /*!< Final action: Stop bit, but no Force Communications  */
            TRANSMISSION_FINAL_ACTION_FORCE_STOP = 0x03,                        /*!< Final action: Stop and Force Communications */
        }
        /// <summary>
        /// DISABLED is 1 and ENABLED is 2, not 0 and 1. I2CRead and CommsWrite send 1, and
        /// SetupStreaming sends 2.
        /// </summary>
        public enum TRANSMISSION_REPEAT
        {
            NONE = 0x00,
            ENABLED = 0x02,
            DISABLED = 0x01
        }
        /// <summary>
        /// I2CRead and SetupStreaming queue READ (2); CommsWrite queues WRITE (1).
        /// </summary>
        public enum TRANSMISSION_TYPE
        {
            NONE = 0x00,
            WRITE = 0x01,
            READ = 0x02,
            FORCE_COMMS = 0x03,
        }
    }

}
