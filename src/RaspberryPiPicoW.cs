/*
 * Builds framed command packets for a serial-attached board, sends them through the inherited
 * Send, and for register reads waits for the reply that carries the same packet ID. Every outgoing
 * frame goes through BuildMessage, which wraps a payload in 0xCC 0xEF markers with a length byte,
 * the packet ID and a CRC-16 from GetCrc. Read methods note the current PacketID and the requested
 * byte count before sending. They then poll a shared reply queue or dictionary, giving up after
 * about 2 s with { 0, 14 }. Write, stop and streaming methods send and return without waiting. The
 * file also defines the reply record, a COM port descriptor sorted by name, and a static list of
 * excluded port names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static CommonModule.MessageClass;
using System.Windows.Media;
using System.Windows;
using static BackEnd.RaspberryPicoPiW_constants;

namespace BackEnd
{
    // COMMAND_ID byte
    //     PING                    1
    //     GET_COLS_ROWS           2
    //     IQS220_READ_CALLBACK    3
    //     IQS210_READ_CALLBACK    4
    //     IQS9320_READ_CALLBACK   5
    //     IQS7220A_READ_CALLBACK  6
    //     IQS7320A_READ_CALLBACK  7
    //     SCAN_FOR_DEVICES        8
    //     SCANNING_DONE           9
    //     ERROR                   10
    //     I2C_READ                0x30
    //     I2C_WRITE               0x31
    //     STREAM_I2C_READ         0x34
    //     STREAM_I2C_READ_MULTI   0x35

    public class RaspberryPiPicoW : SerialComms
    {
        public int SelectedPlatform;
        public Dictionary<int, byte> DeviceI2CAddresses = new Dictionary<int, byte>();
        public RaspberryPiPicoW(ComPort name) : base(name)
        {
        }

        /// <summary>
        /// Frame layout: CC EF, length (payload length + 1 for the ID byte), packet ID, payload,
        /// CRC low, CRC high, CC EF. For example, payload { 0x05 } with PacketID 3 gives CC EF 02
        /// 03 05 lo hi CC EF. The length byte only fits payloads of up to 254 bytes.
        /// </summary>
        public byte[] BuildMessage(byte[] senddata, byte PacketID)
        {
            byte[] senddata1 = new byte[4];
            senddata1[0] = 0xCC;
            senddata1[1] = 0xEF;
            senddata1[2] = (byte)(senddata.Length + 1);
            senddata1[3] = PacketID;
            senddata1 = senddata1.Concat(senddata).ToArray();
            // The CRC covers only the packet ID and payload. The markers and the length byte are
            // not included.
            byte[] crcdata = new byte[] { PacketID };
            crcdata = crcdata.Concat(senddata).ToArray();
            var crc16 = GetCrc(crcdata);

            // The CRC goes out low byte first.
            senddata1 = senddata1.Concat(new byte[] { (byte)(crc16 & 0x00FF) }).ToArray();
            senddata1 = senddata1.Concat(new byte[] { (byte)((crc16 & 0xFF00) >> 8) }).ToArray();

            senddata1 = senddata1.Concat(new byte[] { (0xCC), (0xEF) }).ToArray();

            return senddata1;
        }

        /// <summary>
        /// Same frame as the overload above, but it uses the current PacketID value. Callers that
        /// want a fresh ID must change PacketID first, as SetupDevice does.
        /// </summary>
        public byte[] BuildMessage(byte[] senddata)
        {
            byte[] senddata1 = new byte[4];
            senddata1[0] = 0xCC;
            senddata1[1] = 0xEF;
            senddata1[2] = (byte)(senddata.Length + 1);
            senddata1[3] = PacketID;
            senddata1 = senddata1.Concat(senddata).ToArray();
            byte[] crcdata = new byte[] { PacketID };
            crcdata = crcdata.Concat(senddata).ToArray();
            var crc16 = GetCrc(crcdata);

            senddata1 = senddata1.Concat(new byte[] { (byte)(crc16 & 0x00FF) }).ToArray();
            senddata1 = senddata1.Concat(new byte[] { (byte)((crc16 & 0xFF00) >> 8) }).ToArray();

            senddata1 = senddata1.Concat(new byte[] { (0xCC), (0xEF) }).ToArray();
            return senddata1;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0xFFFF, MSB-first and no final XOR (the
        /// CCITT-FALSE parameters). An empty array returns 0xFFFF.
        /// </summary>
        public UInt16 GetCrc(byte[] dataArray)
        {
            UInt16 result = 0xFFFF;

            // Each byte is widened to 16 bits and XORed into the high half of the running value.
            foreach (UInt16 data in dataArray)
            {
                result ^= (UInt16)(data << 8);
                result &= 0xffff;

                for (int j = 0; j < 8; j++)
                {
                    // One step per bit: shift left, and XOR the polynomial when the bit shifted
                    // out was set.
                    if ((result & 0x8000) != 0)
                    {
                        result = (UInt16)((result << 1) ^ 0x1021);
                        result &= 0xffff;
                    }
                    else
                    {
                        result <<= 1;
                        result &= 0xffff;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Payload example: device_type 5 with 3 columns and 4 rows sends { CMD_SETUP, 5, 3, 4 }.
        /// Values above 255 keep only their low 8 bits.
        /// </summary>
        public void SetupDevice(int device_type, int num_columns, int num_rows)
        {
            // The increment comes before BuildMessage, so the frame carries the new ID.
            PacketID += 1;
            var senddata = BuildMessage(new byte[] { (byte)GENERAL_COMMANDS.CMD_SETUP, (byte)device_type, (byte)num_columns, (byte)num_rows });

            Send(senddata);
        }

        /// <summary>
        /// Short form of the setup command that leaves out the column and row bytes.
        /// </summary>
        public void SetupDevice(int device_type)
        {
            PacketID += 1;
            var senddata = BuildMessage(new byte[] { (byte)GENERAL_COMMANDS.CMD_SETUP, (byte)device_type });

            Send(senddata);
        }

        public bool StopStreaming()
        {
            // Initialize the received flag to false
            StopStreamingReceived = false;

            // Send the stop streaming command
            var senddata = BuildMessage(new byte[] { (byte)GENERAL_COMMANDS.CMD_STOP_STREAMING });
            Send(senddata);

            // Wait for the flag to become true
            Stopwatch delaytimer = new Stopwatch();
            delaytimer.Start();
            // Polls once per millisecond. This method never sets StopStreamingReceived to true, so
            // the loop ends early only if something else sets it while this thread sleeps.
            while (StopStreamingReceived != true)
            {
                System.Threading.Thread.Sleep(1); // no need to hog the cpu
                // After about 1 s it warns and leaves the loop, so the method then returns false.
                if (delaytimer.ElapsedMilliseconds > 1000)
                {
                    PublishMessage("Stop streaming not acknowledged. Device may have been removed.", Brushes.Orange);
                    delaytimer.Stop();
                    break;
                }
            }

            // Return the flag value
            return StopStreamingReceived;
        }

        /// <summary>
        /// Fire-and-forget: it does not change PacketID and does not wait for a reply.
        /// </summary>
        public void StopSerialComms()
        {
            var senddata = BuildMessage(new byte[] { (byte)GENERAL_COMMANDS.CMD_STOP_SERIAL_COMMS });
            Send(senddata);
        }

        public byte[] iqs9320_i2c_read_single(string register_addr, int num_bytes, byte device_addr)
        {
            // The ID is read without incrementing. BuildMessage(senddata) puts this same value in
            // the frame, and the reply is matched against it.
            int this_packet_id = PacketID;
            List<byte> LE_register_addr = new List<byte>();
            // Register strings are hex. Longer than two characters means a 16-bit address sent
            // little-endian, so "1A2B" gives 0x2B, 0x1A. Otherwise it is one byte padded with
            // zero, so "3F" gives 0x3F, 0x00.
            if (register_addr.Length > 2)
            {
                ushort reg_addr_ushort = Convert.ToUInt16(register_addr, 16);
                LE_register_addr.Add((byte)reg_addr_ushort);
                LE_register_addr.Add((byte)(reg_addr_ushort >> 8));
            }
            else
            {
                byte reg_addr_byte = (byte)Convert.ToInt32(register_addr, 16);
                LE_register_addr.Add(reg_addr_byte);
                LE_register_addr.Add(0);
            }
            var senddata = BuildMessage(new byte[] { (byte)IQS9320_I2C_COMMANDS.CMD_IQS9320_I2C_READ_SINGLE, device_addr, LE_register_addr[0], LE_register_addr[1], (byte)num_bytes });
            // The byte count is stored in the instance field and in the shared static queue before
            // Send, so both are in place by the time a reply comes in.
            AmountOfBytesRequested = num_bytes;
            SerialComms.AmountOfReadBytesRequested.Enqueue(num_bytes);

            Send(senddata);
            Stopwatch delaytimer = new Stopwatch();
            delaytimer.Start();
            do
            {
                RPi_Message message_reply;
                // Busy-waits without sleeping. Replies with a different PACKET_ID are still
                // dequeued here and are then dropped.
                if (message_reply_queue_rpi.Count > 0 && message_reply_queue_rpi.TryDequeue(out message_reply))
                {
                    if (message_reply.PACKET_ID == this_packet_id)
                    {
                        return message_reply.DATA;
                    }
                }
            } while (delaytimer.ElapsedMilliseconds <= 2000);
            // The timeout result is the two bytes { 0, 14 }, marked I2C_NOACK, which callers
            // cannot tell apart from real data of the same value.
            return new byte[] { 0, 14 }; // I2C_NOACK
        }

        public byte[] iqs9320_i2c_write_single(string register_addr, int num_bytes, byte device_addr, byte[] writedata)
        {
            List<byte> LE_register_addr = new List<byte>();
            if (register_addr.Length > 2)
            {
                ushort reg_addr_ushort = Convert.ToUInt16(register_addr, 16);
                LE_register_addr.Add((byte)reg_addr_ushort);
                LE_register_addr.Add((byte)(reg_addr_ushort >> 8));
            }
            else
            {
                byte reg_addr_byte = (byte)Convert.ToInt32(register_addr, 16);
                LE_register_addr.Add(reg_addr_byte);
                LE_register_addr.Add(0);
            }

            // Payload: command, device address, register low, register high, num_bytes, then
            // writedata unchanged.
            var senddata = BuildMessage(new byte[] { (byte)IQS9320_I2C_COMMANDS.CMD_IQS9320_I2C_WRITE_SINGLE, device_addr, LE_register_addr[0], LE_register_addr[1], (byte)num_bytes }.Concat(writedata).ToArray());

            Send(senddata);
            // No reply is awaited. Four zero bytes are returned whatever happened on the bus.
            return new byte[4];
        }

        public void iqs9320_stream_i2c_read_single(int report_interval_ms, string[] register_addr, byte[] num_bytes, byte device_addr)
        {
            List<byte> LE_register_addr = new List<byte>();
            foreach (string reg in register_addr)
            {
                if (reg.Length > 2)
                {
                    ushort reg_addr_ushort = Convert.ToUInt16(reg, 16);
                    LE_register_addr.Add((byte)reg_addr_ushort);
                    LE_register_addr.Add((byte)(reg_addr_ushort >> 8));
                }
                else
                {
                    byte reg_addr_byte = (byte)Convert.ToInt32(reg, 16);
                    LE_register_addr.Add(reg_addr_byte);
                    LE_register_addr.Add(0);
                }
            }
            // Payload example: interval 10, registers { "1000", "20" } and num_bytes { 4, 2 } give
            // cmd, 10, addr, 2, 0x00, 0x10, 0x20, 0x00, 4, 2. The interval is a single byte, so it
            // only covers 0 to 255 ms.
            var senddata = BuildMessage(new byte[] { (byte)IQS9320_I2C_COMMANDS.CMD_IQS9320_STREAM_I2C_READ_SINGLE, (byte)report_interval_ms, device_addr, (byte)register_addr.Count() }.Concat(LE_register_addr).Concat(num_bytes).ToArray());
            Send(senddata);
        }

        public void iqs9320_stream_i2c_read_multi(int report_interval_ms, string[] register_addr, byte[] num_bytes, byte[] device_addr)
        {
            List<byte> LE_register_addr = new List<byte>();
            foreach (string reg in register_addr)
            {
                if (reg.Length > 2)
                {
                    ushort reg_addr_ushort = Convert.ToUInt16(reg, 16);
                    LE_register_addr.Add((byte)reg_addr_ushort);
                    LE_register_addr.Add((byte)(reg_addr_ushort >> 8));
                }
                else
                {
                    byte reg_addr_byte = (byte)Convert.ToInt32(reg, 16);
                    LE_register_addr.Add(reg_addr_byte);
                    LE_register_addr.Add(0);
                }
            }
            // The device count byte comes from AmountOfDevices, not from device_addr.Length. The
            // register list and num_bytes apply once and are not repeated per device.
            var senddata = BuildMessage(new byte[] { (byte)IQS9320_I2C_COMMANDS.CMD_IQS9320_STREAM_I2C_READ_MULTI, (byte)report_interval_ms, (byte)AmountOfDevices }.Concat(device_addr).Append((byte)register_addr.Count()).Concat(LE_register_addr).Concat(num_bytes).ToArray());
            Send(senddata);
        }

        public byte[] iqs7220a_i2c_read_single(int device_select, string register_addr, int num_bytes, byte device_addr)
        {
            int this_packet_id = PacketID;
            // Only a single register byte is sent: "1A" gives 0x1A, and longer addresses keep only
            // their low 8 bits.
            byte reg_addr = (byte)Convert.ToInt32(register_addr, 16);
            var senddata = BuildMessage(new byte[] { (byte)IQS7220A_COMMANDS.CMD_IQS7220A_I2C_READ_SINGLE, (byte)device_select, device_addr, reg_addr, (byte)num_bytes });
            AmountOfBytesRequested = num_bytes;
            SerialComms.AmountOfReadBytesRequested.Enqueue(num_bytes);

            Send(senddata);
            // Waits until a reply keyed by this packet ID appears. If none arrives within 2 s, it
            // returns { 0, 14 }, as iqs9320_i2c_read_single does.
            Stopwatch delaytimer = new Stopwatch();
            delaytimer.Start();
            while (!DataReceivedDict_Pi.ContainsKey(this_packet_id))
            {
                System.Threading.Thread.Sleep(1); // no need to hog the cpu
                if (delaytimer.ElapsedMilliseconds > 2000)
                {
                    return new byte[] { 0, 14 }; // I2C_NOACK
                }
            }
            // Removing the entry stops a later read that captures the same, unincremented packet
            // ID from picking up this old reply.
            var ret = DataReceivedDict_Pi[this_packet_id].DATA;
            DataReceivedDict_Pi.Remove(this_packet_id);
            return ret;
        }

        public byte[] iqs7220a_i2c_write_single(int device_select, string register_addr, int num_bytes, byte device_addr, byte[] writedata)
        {
            byte reg_addr = (byte)Convert.ToInt32(register_addr, 16);
            // Payload: command, device_select, device address, one register byte, num_bytes, then
            // writedata. No reply is awaited.
            var senddata = BuildMessage(new byte[] { (byte)IQS7220A_COMMANDS.CMD_IQS7220A_I2C_WRITE_SINGLE, (byte)device_select, device_addr, reg_addr, (byte)num_bytes }.Concat(writedata).ToArray());

            Send(senddata);
            return new byte[4];
        }

        public void iqs7220a_stream_i2c_read_single(int report_interval_ms, int device_select, string[] register_addr, byte[] num_bytes, byte device_addr)
        {
            List<byte> LE_register_addr = new List<byte>();
            foreach (string reg in register_addr)
            {
                LE_register_addr.Add((byte)Convert.ToInt32(reg, 16));
            }
            // Payload: command, interval, device_select, device address, register count, one byte
            // per register, then num_bytes.
            var senddata = BuildMessage(new byte[] { (byte)IQS7220A_COMMANDS.CMD_IQS7220A_STREAM_I2C_READ_SINGLE, (byte)report_interval_ms, (byte)device_select, device_addr, (byte)register_addr.Count() }.Concat(LE_register_addr).Concat(num_bytes).ToArray());
            Send(senddata);
        }

        public void iqs7220a_stream_i2c_read_multi(int report_interval_ms, string[] register_addr, byte[] num_bytes, byte[] device_addr)
        {
            List<byte> LE_register_addr = new List<byte>();
            foreach (string reg in register_addr)
            {
                LE_register_addr.Add((byte)Convert.ToInt32(reg, 16));
            }
            // Unlike the IQS9320 and IQS7320A multi streams, this frame has no device count byte.
            // The device addresses follow the interval directly.
            var senddata = BuildMessage(new byte[] { (byte)IQS7220A_COMMANDS.CMD_IQS7220A_STREAM_I2C_READ_MULTI, (byte)report_interval_ms }.Concat(device_addr).Append((byte)register_addr.Count()).Concat(LE_register_addr).Concat(num_bytes).ToArray());
            Send(senddata);
        }

        /// <summary>
        /// Same exchange as iqs7220a_i2c_read_single, using the IQS7320A read command. It waits on
        /// DataReceivedDict_Pi for this packet ID and returns { 0, 14 } after 2 s.
        /// </summary>
        public byte[] iqs7320a_i2c_read_single(int device_select, string register_addr, int num_bytes, byte device_addr)
        {
            int this_packet_id = PacketID;
            byte reg_addr = (byte)Convert.ToInt32(register_addr, 16);
            var senddata = BuildMessage(new byte[] { (byte)IQS7320A_COMMANDS.CMD_IQS7320A_I2C_READ_SINGLE, (byte)device_select, device_addr, reg_addr, (byte)num_bytes });
            AmountOfBytesRequested = num_bytes;
            SerialComms.AmountOfReadBytesRequested.Enqueue(num_bytes);

            Send(senddata);
            Stopwatch delaytimer = new Stopwatch();
            delaytimer.Start();
            while (!DataReceivedDict_Pi.ContainsKey(this_packet_id))
            {
                System.Threading.Thread.Sleep(1); // no need to hog the cpu
                if (delaytimer.ElapsedMilliseconds > 2000)
                {
                    return new byte[] { 0, 14 }; // I2C_NOACK
                }
            }
            var ret = DataReceivedDict_Pi[this_packet_id].DATA;
            DataReceivedDict_Pi.Remove(this_packet_id);
            return ret;
        }

        public byte[] iqs7320a_i2c_write_single(int device_select, string register_addr, int num_bytes, byte device_addr, byte[] writedata)
        {
            byte reg_addr = (byte)Convert.ToInt32(register_addr, 16);
            var senddata = BuildMessage(new byte[] { (byte)IQS7320A_COMMANDS.CMD_IQS7320A_I2C_WRITE_SINGLE, (byte)device_select, device_addr, reg_addr, (byte)num_bytes }.Concat(writedata).ToArray());

            Send(senddata);
            return new byte[4];
        }

        public void iqs7320a_stream_i2c_read_single(int report_interval_ms, int device_select, string[] register_addr, byte[] num_bytes, byte device_addr)
        {
            List<byte> LE_register_addr = new List<byte>();
            foreach (string reg in register_addr)
            {
                LE_register_addr.Add((byte)Convert.ToInt32(reg, 16));
            }
            var senddata = BuildMessage(new byte[] { (byte)IQS7320A_COMMANDS.CMD_IQS7320A_STREAM_I2C_READ_SINGLE, (byte)report_interval_ms, (byte)device_select, device_addr, (byte)register_addr.Count() }.Concat(LE_register_addr).Concat(num_bytes).ToArray());
            Send(senddata);
        }

        public void iqs7320a_stream_i2c_read_multi(int report_interval_ms, string[] register_addr, byte[] num_bytes, byte[] device_addr)
        {
            List<byte> LE_register_addr = new List<byte>();
            foreach (string reg in register_addr)
            {
                LE_register_addr.Add((byte)Convert.ToInt32(reg, 16));
            }
            // Includes the AmountOfDevices count byte before the address list, as the IQS9320
            // multi stream does.
            var senddata = BuildMessage(new byte[] { (byte)IQS7320A_COMMANDS.CMD_IQS7320A_STREAM_I2C_READ_MULTI, (byte)report_interval_ms, (byte)AmountOfDevices }.Concat(device_addr).Append((byte)register_addr.Count()).Concat(LE_register_addr).Concat(num_bytes).ToArray());
            Send(senddata);
        }
    }

    /// <summary>
    /// A decoded reply: command byte, payload bytes, and the packet ID that the read methods
    /// compare against the ID they sent.
    /// </summary>
    public class RPi_Message
    {
        public byte COMMAND_ID { get; set; }
        public byte[] DATA { get; set; }

        public int PACKET_ID { get; set; }
    }

    public class ComPort : IComparable<ComPort>
    {
        public string name;
        public string vid;
        public string pid;
        public string description;
        public string dev_name;

        /// <summary>
        /// Ordinal comparison of names, so "COM10" sorts before "COM3" because '1' is less than
        /// '3'. A null other, or a null name there, sorts before any non-null name, and two null
        /// names compare equal.
        /// </summary>
        public int CompareTo(ComPort other)
        {
            return string.CompareOrdinal(name, other?.name);
        }
    }

    public static class Exclusions
    {
        /// <summary>
        /// A process-wide list of port names, shared by every caller. It starts empty and can be
        /// replaced through the setter.
        /// </summary>
        public static List<string> ExcludedComPorts { get; set; } = new List<string>();
    }
}
