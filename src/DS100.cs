/*
 * Encodes commands for a USB HID adapter as fixed 34-byte output reports and sends each one
 * through SendReceive from the USBHID base, returning that call's result in most cases. Byte 0
 * carries a CT210_constants function ID. In most requests byte 1 holds the payload length and the
 * payload starts at byte 2, with multi-byte numbers split high byte first. The methods keep no
 * state of their own between calls. EnterTM_PROM and LongStreamSetupByAddr chain the single-report
 * methods in a fixed order to build longer sequences.
 */
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BackEnd
{
    /// <summary>
    /// Each public method builds its reports into a new 34-byte array, so calls never share a
    /// buffer; values that do not fit a byte are truncated by the casts.
    /// </summary>
    public class DS100 : USBHID
    {
        public DS100(HidDevice name) : base(name)
        {

        }
        /// <summary>
        /// Two-byte payload: a fixed 0x00, then the IC type as a byte.
        /// </summary>
        public byte[] SetICType(CT210_constants.IC_TYPE ic_type)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_SetICType;
            outputreport_data[1] = 0x02;
            outputreport_data[2] = 0x00;
            outputreport_data[3] = (byte)ic_type;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Sends the bare PowerOn function ID with length 0. PowerOnPSU reuses the same ID but adds
        /// a one-byte payload of 0x01, and that payload is the only thing telling the two requests
        /// apart.
        /// </summary>
        public byte[] PowerOn()
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_PowerOn;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Bare PowerOff ID with length 0, the counterpart of PowerOn; PowerOffPSU adds the 0x01
        /// payload.
        /// </summary>
        public byte[] PowerOff()
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_PowerOff;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Converts volts to a 12-bit DAC code on a 6.6 V full scale and packs it left-justified
        /// into bytes 2 and 3, with a length of 2.
        /// </summary>
        public byte[] SetDUTVoltage(double voltage)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_SetOutput;
            double dac_value = ((voltage / 6.6) * 4096);
            // HI takes code bits 11..4 and LO puts bits 3..0 in its upper nibble. For 1.8 V, 1.8 /
            // 6.6 * 4096 = 1117.09, and the int cast truncates it to 1117 = 0x45D, giving HI =
            // 0x45 and LO = 0xD0. At 6.6 V or more the code reaches 0x1000 or beyond and the masks
            // drop the excess, so 6.6 V encodes as 0x00 0x00.
            byte HI = (byte)(((int)dac_value & 0xFF0) >> 4);
            byte LO = (byte)(((int)dac_value & 0x00F) << 4);
            outputreport_data[1] = 0x02;
            outputreport_data[2] = HI;
            outputreport_data[3] = LO;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Same function ID and length as PowerOn's counterpart request, but with length 1 and
        /// payload 0x01; that payload is the only difference from PowerOn.
        /// </summary>
        public byte[] PowerOnPSU()
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_PowerOn;
            outputreport_data[1] = 0x01;
            outputreport_data[2] = 0x01;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Mirrors PowerOnPSU with the PowerOff ID.
        /// </summary>
        public byte[] PowerOffPSU()
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_PowerOff;
            outputreport_data[1] = 0x01;
            outputreport_data[2] = 0x01;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Uses the same 6.6 V, 12-bit conversion as SetDUTVoltage. The only difference on the wire
        /// is bit 0 of byte 3, which is set here through the free low nibble of LO. Example: 3.3 V
        /// gives 2048 = 0x800, sent as 0x80 0x01 here and as 0x80 0x00 by SetDUTVoltage.
        /// </summary>
        public byte[] SetPSUVoltage(double voltage)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_SetOutput;
            double dac_value = ((voltage / 6.6) * 4096);
            byte HI = (byte)(((int)dac_value & 0xFF0) >> 4);
            byte LO = (byte)((((int)dac_value & 0x00F) << 4) | 0x01);
            outputreport_data[1] = 0x02;
            outputreport_data[2] = HI;
            outputreport_data[3] = LO;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Byte 1 is TMEntry_data.Length cast to a byte and the data is copied from byte 2, so it
        /// can hold at most 32 bytes; CopyTo throws ArgumentException for anything longer.
        /// </summary>
        public byte[] EnterTM(byte[] TMEntry_data)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_TestMode;
            outputreport_data[1] = (byte)TMEntry_data.Length;
            TMEntry_data.CopyTo(outputreport_data, 2);
            SendReceive(outputreport_data);
            return inputreport_data;
        }
        /// <summary>
        /// Drives IO 2 low and then high, so the line sees a rising edge, then waits delay_ms.
        /// After the wait it issues a one-byte I2CRead at 0x0F. Each step is its own report, sent
        /// in call order. The read result is not examined, and the method always returns true.
        /// </summary>
        public bool EnterTM_PROM(int delay_ms)
        {
            WriteIO(CT210_constants.IO_NR.IONr2, CT210_constants.IO_STATE.IOState_LOW);
            WriteIO(CT210_constants.IO_NR.IONr2, CT210_constants.IO_STATE.IOState_HIGH);
            Thread.Sleep(delay_ms);
            I2CRead(0x0F, 1);
            return true;
        }

        /// <summary>
        /// Two-byte payload: the comms type, then the speed, both as their enum byte values.
        /// </summary>
        public byte[] SetupComms(CT210_constants.COMMS_TYPE comms_type, CT210_constants.COMMS_SPEED comms_speed)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_Setup_Comms;
            outputreport_data[1] = 0x02;
            outputreport_data[2] = (byte)comms_type;
            outputreport_data[3] = (byte)comms_speed;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Five-byte payload: two fixed 0x04 bytes followed by the 24-bit rate.
        /// </summary>
        public byte[] SetupComms_I2C_Custom_Baud(double baudrate)
        {
            byte[] inputreport_data = new byte[36];
            // Splits the rate into three bytes, most significant first, using floating-point
            // division and a truncating cast. For 400000 (0x061A80), 400000 / 65536 = 6.1 gives 6,
            // (400000 / 256) % 256 = 26.5 gives 26 = 0x1A, and 400000 % 256 = 128 = 0x80. Rates of
            // 16777216 or more lose their top bits.
            byte FIRSTBYTE = (byte)((baudrate / 0x10000) % 0x100);
            byte SECONDBYTE = (byte)((baudrate / 0x100) % 0x100);
            byte THIRDBYTE = (byte)(baudrate % 0x100);
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_Setup_Comms;
            outputreport_data[1] = 0x05;
            outputreport_data[2] = 0x04;
            outputreport_data[3] = 0x04;
            outputreport_data[4] = FIRSTBYTE;
            outputreport_data[5] = SECONDBYTE;
            outputreport_data[6] = THIRDBYTE;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Request with an empty payload (length 0); the reply is returned as SendReceive gives it,
        /// unparsed.
        /// </summary>
        public byte[] GetFWVersion()
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_GetFWversion;
            outputreport_data[1] = 0x00;
            outputreport_data[2] = 0x00;
            return SendReceive(outputreport_data);
        }

        /// <summary>
        /// Same empty-payload shape as GetFWVersion, with the MCU ID function.
        /// </summary>
        public byte[] GetMCUID()
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_GetMCUid;
            outputreport_data[1] = 0x00;
            outputreport_data[2] = 0x00;
            return SendReceive(outputreport_data);
        }

        /// <summary>
        /// One-byte payload giving how many bytes to read, so one request asks for at most 255.
        /// </summary>
        public byte[] CommsRead(byte length)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_CommsRead;
            outputreport_data[1] = 0x01;
            outputreport_data[2] = length;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Same layout as EnterTM: length in byte 1 and data from byte 2, at most 32 bytes before
        /// CopyTo throws.
        /// </summary>
        public byte[] CommsWrite(byte[] data)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_CommsWrite;
            outputreport_data[1] = (byte)data.Length;
            data.CopyTo(outputreport_data, 2);
            SendReceive(outputreport_data);
            return inputreport_data;
        }
        /// <summary>
        /// Packs the six settings into bytes 2 to 7 in parameter order, matching the length of 6 in
        /// byte 1.
        /// </summary>
        public byte[] ConfigI2C(CT210_constants.I2C_TYPE i2c_type, CT210_constants.I2C_PULLUP i2c_pullup, byte i2c_address, CT210_constants.I2C_RDYPIN i2c_rdypin, CT210_constants.I2C_STOP i2c_stop, CT210_constants.I2C_POLL i2c_poll)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_I2C_Config; //Command
            outputreport_data[1] = 0x06; //Length
            outputreport_data[2] = (byte)i2c_type;
            outputreport_data[3] = (byte)i2c_pullup; //Pull up resistors
            outputreport_data[4] = i2c_address; //Slave address
            outputreport_data[5] = (byte)i2c_rdypin; //rdy pin
            outputreport_data[6] = (byte)i2c_stop; //Stop bit control
            outputreport_data[7] = (byte)i2c_poll; //Polling state
            SendReceive(outputreport_data);
            return inputreport_data;
        }

        /// <summary>
        /// One-byte payload naming the IO; the pin state comes back in the SendReceive result.
        /// </summary>
        public byte[] ReadIO(CT210_constants.IO_NR io_nr)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_ReadIO; //Command
            outputreport_data[1] = 0x01; //Length
            outputreport_data[2] = (byte)io_nr; //IO nr
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Two-byte payload: the IO number, then the state value. EnterTM_PROM relies on this to
        /// toggle IO 2.
        /// </summary>
        public byte[] WriteIO(CT210_constants.IO_NR io_nr, CT210_constants.IO_STATE io_state)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_WriteIO; //Command
            outputreport_data[1] = 0x02; //Length
            outputreport_data[2] = (byte)io_nr; //IO nr
            outputreport_data[3] = (byte)io_state; //High/Low
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Writes the register address to byte 2 and the count to byte 3. The count is cast to a
        /// byte, so 256 is sent as 0 and 300 as 44.
        /// </summary>
        public byte[] I2CRead(byte addr, int amountofbytestoread)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_I2CRead;
            outputreport_data[1] = 0x01;
            outputreport_data[2] = addr;
            outputreport_data[3] = (byte)amountofbytestoread;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// One-byte payload carrying the stop-bit setting.
        /// </summary>
        public byte[] StopBitControl(CT210_constants.STOPBIT_CONTROL stopBit)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_STOPBIT_Control;
            outputreport_data[1] = 0x01;
            outputreport_data[2] = (byte)stopBit;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Takes no argument and always sends the fixed payload 0x01 with the SetFixRef function
        /// ID.
        /// </summary>
        public byte[] SetLSVoltage()
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_SetFixRef;
            outputreport_data[1] = 0x01;
            outputreport_data[2] = 0x01;
            return SendReceive(outputreport_data);
        }

        /// <summary>
        /// Sends the total stream length as a big-endian 16-bit value. For 300 (0x012C), byte 2 is
        /// 0x01 and byte 3 is 0x2C; lengths above 65535 lose their upper bits.
        /// </summary>
        public byte[] LongStreamSetLength(int length)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_SStreamingSetLen;
            outputreport_data[1] = 0x02;
            outputreport_data[2] = (byte)((length >> 8) % 0x100);
            outputreport_data[3] = (byte)(length % 0x100);
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Bare StreamingReset ID with no payload.
        /// </summary>
        public byte[] StopStreaming()
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_StreamingReset;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Always sends exactly three reports. Byte 1 holds the chunk index 0, 1 or 2 instead of a
        /// length, and each chunk of up to 32 bytes is copied from byte 2. All three reports go out
        /// even when a chunk is empty. Data longer than 96 bytes leaves more than 32 bytes in the
        /// third chunk, and its CopyTo then throws. The method always returns true regardless of
        /// the replies.
        /// </summary>
        public bool LongStreamStartStreaming(byte[] data)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            List<byte> bufferContents = new List<byte>();
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_SStreamingLoad;
            int maxDataPerReport = outputreport_data.Length - 3;
            int nrReports = (int)Math.Ceiling((decimal)data.Length / maxDataPerReport);
            byte[] steppedData = new byte[34];

            int zeroCount = 0;
            int firstReportByte = 0;
            List<byte> packetOne = new List<byte>();
            List<byte> packetTwo = new List<byte>();
            List<byte> packetThree = new List<byte>();
            // Every byte of data, zero or not, is appended to packetOne in order, so packetOne
            // starts as a full copy of data.
            foreach (byte b in data)
            {
                if (b != 0)
                {

                    if (firstReportByte < 2)
                    {
                        zeroCount = 0;
                    }
                    firstReportByte++;
                }
                else
                {
                    zeroCount++;
                }
                packetOne.Add(b);
            }
            // Splits the copy into 32-byte chunks. For 70 bytes, packetOne gets 0-31, packetTwo
            // 32-63 and packetThree 64-69. For 40 bytes, the else branch keeps 32 bytes in
            // packetOne and moves 8 into packetTwo, leaving packetThree empty. Data of 32 bytes or
            // fewer stays entirely in packetOne.
            if (packetOne.Count > 64)
            {
                packetThree = packetOne.GetRange(64, packetOne.Count - 64);
                packetTwo = packetOne.GetRange(32, 32);
                packetOne = packetOne.GetRange(0, 32);
            }
            else if (packetOne.Count > 32)
            {
                packetTwo = packetOne.GetRange(32, packetOne.Count - 32);
                packetOne.RemoveRange(32, packetOne.Count - 32);
            }
            // Chunks go out in index order 0, 1, 2, and each SendReceive call returns before the
            // next chunk is written.
            outputreport_data[1] = 0x00;
            packetOne.CopyTo(outputreport_data, 2);
            SendReceive(outputreport_data);
            outputreport_data[1] = 0x01;
            packetTwo.CopyTo(outputreport_data, 2);
            SendReceive(outputreport_data);
            outputreport_data[1] = 0x02;
            packetThree.CopyTo(outputreport_data, 2);
            SendReceive(outputreport_data);
            return true;
        }

        /// <summary>
        /// Builds a stream template in which each address is followed by zero padding to fill its
        /// length. It then sends the total length and the template. Throws IOException when the two
        /// lists differ in length; otherwise it always returns true.
        /// </summary>
        public bool LongStreamSetupByAddr(byte[] listAddress, int[] listLen)
        {
            if (listAddress.Length != listLen.Length)
            {
                throw new System.IO.IOException("The address list and length list must have the same length");
            }
            int totalLength = listLen.Sum();
            List<byte> buffer = new List<byte>();
            byte[] data;
            // Entry x takes listLen[x] bytes: the address, then listLen[x] - 1 zeros. For
            // addresses {0x10, 0x20} and lengths {3, 2}, the data is 0x10 0 0 0x20 0 and
            // totalLength is 5. A length of 0 still adds the address byte, so the data is then one
            // byte longer than totalLength.
            for (int x = 0; x < listAddress.Length; x++)
            {
                buffer.Add(listAddress[x]);
                for (int s = 0; s < listLen[x] - 1; s++)
                {
                    buffer.Add(0);
                }
            }
            data = buffer.ToArray();
            // The length is sent before the data is loaded. The template goes through
            // LongStreamStartStreaming, so it is bound by that method's 96-byte limit.
            LongStreamSetLength(totalLength);
            LongStreamStartStreaming(data);
            return true;
        }
        /// <summary>
        /// Single-byte form: the payload is just the event-mode state.
        /// </summary>
        public byte[] EventMode(CT210_constants.EVENTMODE eventmode_state)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_EventMode;
            outputreport_data[1] = 0x01;
            outputreport_data[2] = (byte)eventmode_state;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// Seven-byte form: an RDY usage byte, then speed, duration and window as big-endian 16-bit
        /// values. For polling_speed 1000 (0x03E8), bytes 3 and 4 are 0x03 and 0xE8; values above
        /// 65535 lose their upper bits.
        /// </summary>
        public byte[] EventMode(int rdy_usage, int polling_speed,
            int polling_duration, int polling_window)
        {
            byte[] inputreport_data = new byte[36];
            byte[] outputreport_data = new byte[34];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_EventMode;
            outputreport_data[1] = 0x07;
            outputreport_data[2] = (byte)rdy_usage;
            byte polling_speedHI = (byte)((polling_speed / 256) % 256);
            byte polling_speedLO = (byte)(polling_speed % 256);
            byte polling_durationHI = (byte)((polling_duration / 256) % 256);
            byte polling_durationLO = (byte)(polling_duration % 256);
            byte polling_windowHI = (byte)((polling_window / 256) % 256);
            byte polling_windowLO = (byte)(polling_window % 256);
            outputreport_data[3] = polling_speedHI;
            outputreport_data[4] = polling_speedLO;
            outputreport_data[5] = polling_durationHI;
            outputreport_data[6] = polling_durationLO;
            outputreport_data[7] = polling_windowHI;
            outputreport_data[8] = polling_windowLO;
            return SendReceive(outputreport_data);
        }
        /// <summary>
        /// One-byte payload with the colour enum value.
        /// </summary>
        public byte[] setLed(CT210_constants.LED_COLOURS colour)
        {
            byte[] outputreport_data = new byte[34];
            byte[] inputreport_data = new byte[36];
            outputreport_data[0] = (byte)CT210_constants.FUNCTION_IDS.FUNCID_LED;
            outputreport_data[1] = 0x01;
            outputreport_data[2] = (byte)colour;
            return SendReceive(outputreport_data);
        }
    }
}
