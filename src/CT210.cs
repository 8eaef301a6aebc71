/*
 * Drives a USB HID test adapter through its command set. Each public method builds a 34-byte
 * request and passes it to the base class's SendReceive; EnterDFU is the one that uses Send
 * instead. Most requests put a FUNCTION_IDS op-code in byte 0, the count of following bytes in
 * byte 1 and the parameters after that. Multi-byte values are split into bytes high byte first,
 * except for address bytes, whose order some methods take from an endianness flag. A few methods
 * decode the reply themselves, reading bytes 1, 4 and 5, while the rest return it raw. Longer
 * sequences chain calls in a fixed order: OpenCommsWindow writes to address 0xFF and then polls IO
 * 10, and long-stream setup sends the total length before loading the address list in 32-byte
 * packets.
 */
using System;
using CommonModule;
using BackEnd;
using System.Timers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;
using System.Xml.Serialization;
using System.Linq.Expressions;
using HidSharp;
using System.Windows.Documents;
using System.Threading;
using static BackEnd.CT210_constants;
using System.Linq;

namespace BackEnd
{
    /// <summary>
    /// Inherits its transport from USBHID. Every method here only encodes parameters into a fixed
    /// 34-byte request layout and, for a few commands, decodes fixed reply offsets.
    /// </summary>
    public class CT210 : USBHID
    {
        /// <summary>
        /// Defaults used when the adapter settings are first created: pull-ups disabled, medium
        /// comms speed, 3.3 and active-high ready.
        /// </summary>
        public I2C_PULLUP PullUp { get; set; } = I2C_PULLUP.I2CPullUps_Disabled;
        public COMMS_SPEED CommsSpeed { get; set; } = COMMS_SPEED.CommsSpeed_Medium;
        public double Voltage { get; set; } = 3.3;
        public I2C_TYPE RDYUsage { get; set; } = I2C_TYPE.I2CType_Ready_Active_High;


        /// <summary>
        /// The HidDevice goes straight to the USBHID base, which owns the connection that every
        /// SendReceive call below goes through.
        /// </summary>
        public CT210(HidDevice name) : base(name)
        {
        }

        public byte[] isstreaming { get; set; }

        public byte[] stoptryingcomms { get; set; }


        public byte[] Addressing_16Bit { get; set; }


        /// <summary>
        /// Sends caller-supplied bytes as a raw request with no op-code or length added, so the
        /// list must already hold the full frame.
        /// </summary>
        public byte[] CustomCTCommand(List<byte> bytes)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            int idx = 0;
            // Copies at most 34 bytes. For a 40-byte list only the first 34 are sent and the rest
            // are dropped, and a short list leaves the remaining request bytes at zero.
            foreach(byte b in bytes)
            {
                if (idx >= pWriteBuffer.Length)
                {
                    break;
                }
                pWriteBuffer[idx] = b;
                idx++;
            }
            return SendReceive(pWriteBuffer);


        }



        /// <summary>
        /// Byte 2 stays zero, so the two counted bytes are 0 followed by the IC type value.
        /// </summary>
        public byte[] SetICType(IC_TYPE ic_type)
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_SetICType; // IC Type
            pWriteBuffer[1] = 2;  // Number of bytes following
            pWriteBuffer[2] = 0;
            pWriteBuffer[3] = (byte)ic_type;  // Function selector (from CT210_constants.cs.IC_TYPE)

            return SendReceive(pWriteBuffer);

        }

        /// <summary>
        /// Sends only the op-code with a zero length byte, and returns Send's bool rather than a
        /// reply buffer.
        /// </summary>
        public bool EnterDFU()
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_ChangeToDFU;

            return Send(pWriteBuffer);
        }

        /// <summary>
        /// Opens the device's comms window by writing a single zero byte to address 0xFF, then
        /// waits up to 100 polls for IO 10 to report low.
        /// </summary>
        public bool OpenCommsWindow()
        {
            byte[] data = new byte[1] {0x00};
            // The reply to this write is not examined; success is judged only by the IO polling
            // below.
            CommsWrite_8bit(0xff, data);

            // Each failed poll sleeps 1 ms, so a timeout takes at least about 100 ms.
            // Thread.Sleep(1) can sleep longer depending on the system timer.
            int count = 100;
            
            // Wait for IO to go low to signify end of custom bootstarp writing
            while (count > 0 && !IOLow())
            {
                count--;

                Thread.Sleep(1); // Wait 1 ms
            }

            // The count only reaches zero when every poll failed.
            if (count == 0)
            {
                return false;
            }
            
            // Runs only after a successful poll, so a true result always includes this extra 10 ms
            // pause.
            Thread.Sleep(10); // Delay for finalisation of writing

            return true;

        }

        /// <summary>
        /// Reads IO 10 through ReadIO and treats reply byte 4 equal to 1 as the low condition. Any
        /// other value, including 0, gives false. The reply must be at least 5 bytes long or the
        /// index throws.
        /// </summary>
        public bool IOLow() // Function to check if IO is Low, if yes then return true otherwise return false
        {
            bool ioLow;
            byte[] returnBuffer;

            returnBuffer = ReadIO(IO_NR.IONr10);

            if (returnBuffer[4] == 1)
            {
                ioLow = true; // IOLOW = True because value 0x01 from ReadIO returnBuffer location 4
            }
            else
            {
                ioLow = false; // IOLOW = False (value not 0x01, no need to explicitly declare, but done for clarity)
            }

            return ioLow; // return value. If true, IOLOW = True. If false, IOLOW = False

        }


        /// <summary>
        /// Sends only the op-code with a zero length byte. PowerOnPSU uses the same op-code with a
        /// one-byte payload of 1.
        /// </summary>
        public byte[] PowerOn()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_PowerOn;

            return SendReceive(pWriteBuffer);
        }


        /// <summary>
        /// Like PowerOn, this sends the bare op-code with a zero length. PowerOffPSU adds a
        /// one-byte payload of 1.
        /// </summary>
        public byte[] PowerOff()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_PowerOff;

            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Scales the voltage to a count of voltage/6.6*4096, truncated by the int cast. For
        /// example, 3.3 gives 2048 = 0x800, which is sent as 0x80 and 0x00.
        /// </summary>
        public byte[] SetDUTVoltage(double voltage)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_SetOutput;  // op-code
            double val_double = ((voltage) / 6.6 * 4096);
            // Only bits 0 to 11 of the count survive the two masks. An input of 7.0 gives 4344 =
            // 0x10F8, which is sent as 0x0F and 0x80, so bit 12 is lost.
            byte val_top = (byte)(((int)val_double & 0xFF0) >> 4);  // 4 MSb's of the 12-bit value
            byte val_bottom = (byte)(((int)val_double & 0xF) << 4);   // 4 LSb's of the 12-bit value

            pWriteBuffer[1] = 2;  //Length
            pWriteBuffer[2] = val_top; // MSb
            pWriteBuffer[3] = val_bottom;  // LSb


            return SendReceive(pWriteBuffer);
        }


        /// <summary>
        /// Takes no parameters and always sends the single payload byte 0x02.
        /// </summary>
        public byte[] SetLSVoltage()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_SetFixRef;
            pWriteBuffer[1] = 0x01; //Length
            pWriteBuffer[2] = 0x02; // MSb

            return SendReceive(pWriteBuffer);
        }


        /// <summary>
        /// Uses mode byte 0x02 and leaves bytes 3 and 4 at zero. SignalGenPWM uses the same op-code
        /// with mode 0x01 and puts a voltage in those two bytes.
        /// </summary>
        public byte[] SetupPWM(byte PWMPinNr, byte PWMTimeHigh, byte PWMTimeLow, PWM PWMPulses, PWM PWMStart)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_Enable_PWM_Pulses;  // op-code
            pWriteBuffer[1] = 0x09;  //Length

            pWriteBuffer[2] = 0x02;
            pWriteBuffer[3] = 0x00;
            pWriteBuffer[4] = 0x00;
            pWriteBuffer[5] = PWMPinNr; // Pin NR
            pWriteBuffer[6] = (byte)((PWMTimeHigh & 0xFF00) >> 8); // MSb
            pWriteBuffer[7] = (byte)((PWMTimeHigh & 0xFF)); // LSb
            pWriteBuffer[8] = (byte)((PWMTimeLow & 0xFF00) >> 8); // MSb
            pWriteBuffer[9] = (byte)((PWMTimeLow & 0xFF));  // LSb

            return SendReceive(pWriteBuffer);
        }


        /// <summary>
        /// StartPWM and StopPWM share one op-code, and the selector byte distinguishes them: 0x02
        /// starts and 0x01 stops.
        /// </summary>
        public byte[] StartPWM()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_PWM;  // op-code
            pWriteBuffer[1] = 0x01;  //Length

            pWriteBuffer[2] = 0x02;
            
            return SendReceive(pWriteBuffer);
        }

        public byte[] StopPWM()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];


            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_PWM;  // op-code
            pWriteBuffer[1] = 0x01;  //Length
            pWriteBuffer[2] = 0x01;


            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Same op-code as PowerOn, but with a counted payload of one byte set to 1.
        /// </summary>
        public byte[] PowerOnPSU()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];
            
            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_PowerOn;
            pWriteBuffer[1] = 0x01;
            pWriteBuffer[2] = 0x01;

            return SendReceive(pWriteBuffer);
        }


        /// <summary>
        /// Same op-code as PowerOff, with a counted payload of one byte set to 1.
        /// </summary>
        public byte[] PowerOffPSU()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_PowerOff;
            pWriteBuffer[1] = 0x01;
            pWriteBuffer[2] = 0x01;

            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Encodes the same voltage/6.6*4096 count as SetDUTVoltage. The only difference is that
        /// bit 0 of byte 3 is set, so 3.3 is sent as 0x80 and 0x01.
        /// </summary>
        public byte[] SetPSUVoltage(double voltage)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_SetOutput;  // op-code
            double val_double = ((voltage) / 6.6 * 4096);
            byte val_top = (byte)(((int)val_double & 0xFF0) >> 4);  // 4 MSb's of the 12-bit value
            byte val_bottom = (byte)((((int)val_double & 0xF) << 4) | 0x01); // 4 LSb's of the 12-bit value

            pWriteBuffer[1] = 2;  //Length
            pWriteBuffer[2] = val_top; // MSb
            pWriteBuffer[3] = val_bottom;  // LSb


            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// The length byte is the entry data's length, and the data follows from byte 2. More than
        /// 32 bytes makes CopyTo throw an ArgumentException before anything is sent.
        /// </summary>
        public byte[] EnterTM(byte[] TMEntry_data)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_TestMode; // Vpp and Test mode exit (for EEPROM Temp Sensors)
            pWriteBuffer[1] = (byte)TMEntry_data.Length; //Length

            TMEntry_data.CopyTo(pWriteBuffer, 2);
            SendReceive(pWriteBuffer);
            
            return pReadBuffer;
            
        }

        // delay is time from the EntryTMPROM to I2C transmission
        // do adjust according to the device
        public bool EnterTM_PROM(int delay_ms)
        {

            // Drives IO 2 low and then high as two separate requests, so the pulse width depends
            // on how long the round trips take.
            WriteIO(IO_NR.IONr2, IO_STATE.IOState_LOW);
            WriteIO(IO_NR.IONr2, IO_STATE.IOState_HIGH);

            
            // Sequencing ...
            Thread.Sleep(delay_ms); // delay between toggling IO 2 and reading the device address
            



            //read the device address to test whether it is I2C transition
            I2CRead_8bitAddr(0x0F, 1, false);


            return true;



        }


        /// <summary>
        /// Both enum values are sent as single bytes, so the order is type first and then speed.
        /// </summary>
        public byte[] SetupComms(COMMS_TYPE comms_type, COMMS_SPEED comms_speed)
        {
            
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_Setup_Comms; // Comms Setup
            pWriteBuffer[1] = 0x02; // Number of bytes following

            pWriteBuffer[2] = (byte)comms_type; // Function selector (from CT210_constants.cs.COMMS_TYPE)
            pWriteBuffer[3] = (byte)comms_speed; // Function selector (from CT210_constants.cs.COMMS_SPEED)


            return SendReceive(pWriteBuffer);


        }

        /// <summary>
        /// Sends a custom I2C speed as a three-byte big-endian number built with double division
        /// and modulo, with the byte casts dropping the fractions.
        /// </summary>
        public byte[] SetupComms_I2C_Custom_Baud(double baudrate)
        {
            
            // Trace for 400000: 400000/65536 = 6.10 gives 6, (400000/256) % 256 = 26.5 gives 26,
            // and 400000 % 256 = 128. The bytes 6, 26, 128 rebuild 400000. Values of 2^24 or more
            // lose their top bits to the % 256.
            Byte pWriteByte_first = (byte)((baudrate / (65536)) % (256));
            Byte pWriteByte_second = (byte)((baudrate / (256)) % (256));
            Byte pWriteByte_third = (byte)(baudrate % (256));

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_Setup_Comms; // Comms Setup
            pWriteBuffer[1] = 0x05; // Number of bytes following

            pWriteBuffer[2] = 0x04; // I2C type
            pWriteBuffer[3] = 0x04; // custom speed
            pWriteBuffer[4] = pWriteByte_first; // top bits of speed
            pWriteBuffer[5] = pWriteByte_second; // middle bits of speed
            pWriteBuffer[6] = pWriteByte_third; // bottom bits of speed


            return SendReceive(pWriteBuffer);


        }


        /// <summary>
        /// Sends a request with no parameters. The firmware version comes back in the raw reply,
        /// and the caller must interpret it.
        /// </summary>
        public byte[] GetFWVersion()
        {
            
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_GetFWversion; // Get Firmware Version
            pWriteBuffer[1] = 0x00; // Number of bytes following
            pWriteBuffer[2] = 0x00;


            return SendReceive(pWriteBuffer);


        }

        /// <summary>
        /// Works the same way as GetFWVersion but with the MCU ID op-code; the reply is returned
        /// unparsed.
        /// </summary>
        public byte[] GetMCUID()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_GetMCUid; // Get MCU ID
            pWriteBuffer[1] = 0x00; // Number of bytes following
            pWriteBuffer[2] = 0x00;


            return SendReceive(pWriteBuffer);


        }

        /// <summary>
        /// Asks the adapter to read the given number of bytes on the configured comms bus and
        /// returns its raw reply.
        /// </summary>
        public byte[] CommsRead(byte length)
        {
            
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_CommsRead; // Communications Read
            pWriteBuffer[1] = 0x01; // Number of bytes following
            pWriteBuffer[2] = length; // Length to Read

            pReadBuffer = SendReceive(pWriteBuffer);

            return pReadBuffer;

            
        }


        /// <summary>
        /// The address counts toward the length, so 4 data bytes give a length byte of 5. The data
        /// starts at byte 3, so at most 31 bytes fit; more makes CopyTo throw.
        /// </summary>
        public byte[] CommsWrite_8bit(byte address, byte[] data)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_CommsWrite; // Communications Write
            pWriteBuffer[1] = (byte)(data.Length + 1); // Length
            pWriteBuffer[2] = address; // Chip Address

            data.CopyTo(pWriteBuffer, 3);

            SendReceive(pWriteBuffer);
            
            return pReadBuffer;
        }

        /// <summary>
        /// Address 0x1234 is sent as 0x34, 0x12 when the little-endian flag is set and as 0x12,
        /// 0x34 otherwise. Data starts at byte 4, so at most 30 bytes fit.
        /// </summary>
        public byte[] CommsWrite_16bit(ushort address, byte[] data, bool islittleendian)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_CommsWrite; // Communications Write
            pWriteBuffer[1] = (byte)(data.Length + 2); // Length
            if (islittleendian)
            {
                pWriteBuffer[2] = (byte)(address & 0x00FF); // Chip Address
                pWriteBuffer[3] = (byte)((address & 0xFF00) >> 8); // Chip Address
            }
            else
            {
                pWriteBuffer[2] = (byte)((address & 0xFF00) >> 8); // Chip Address
                pWriteBuffer[3] = (byte)(address & 0x00FF); // Chip Address
            }


            data.CopyTo(pWriteBuffer, 4);

            SendReceive(pWriteBuffer);
            
            return pReadBuffer;
        }


        /// <summary>
        /// The field layout depends on the address size. With 7-bit addressing, 8 bytes are counted
        /// and include the level-shifter and port settings. Otherwise, 7 bytes are counted, byte 8
        /// carries the address size, and the level-shifter and port arguments are not sent.
        /// </summary>
        public byte[] ConfigI2C(
            I2C_TYPE i2c_type, 
            I2C_PULLUP i2c_pullup, 
            byte i2c_address, 
            I2C_RDYPIN i2c_rdypin, 
            I2C_STOP i2c_stop, 
            I2C_POLL i2c_poll, 
            I2C_FASTLEVELSHIFTERS i2c_fastlevelshifters, 
            I2C_PORTNUM i2c_portnum, 
            I2C_ADDRSIZE i2c_addrsize )
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            // Byte 1 is filled in inside the branch below, because the count depends on the
            // address size.
            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_I2C_Config; // I2C Configure
            // Length to come later

            pWriteBuffer[2] = (byte)i2c_type; // I2C_type
            pWriteBuffer[3] = (byte)i2c_pullup; // I2C pullup
            pWriteBuffer[4] = i2c_address; // I2C address
            pWriteBuffer[5] = (byte)i2c_rdypin; // I2C ready pin
            pWriteBuffer[6] = (byte)i2c_stop; // I2C device stop bit
            pWriteBuffer[7] = (byte)i2c_poll; // I2C polling behaviour

            if (i2c_addrsize == I2C_ADDRSIZE.I2CAddressSize_7Bit)
            {
                pWriteBuffer[1] = 0x08; // Number of bytes following
                pWriteBuffer[8] = (byte)i2c_fastlevelshifters; // I2C Fast level shifter operation
                pWriteBuffer[9] = (byte)i2c_portnum; // I2C port number
            }
            else
            {
                pWriteBuffer[1] = 0x07; // Number of bytes following
                pWriteBuffer[8] = (byte)i2c_addrsize; // I2C address size
            }

            
            SendReceive(pWriteBuffer);
            
            return pReadBuffer;
        }

        /// <summary>
        /// Has the same layout as the 7-bit branch above without the port number, so the count is 7
        /// and ends at the level-shifter byte.
        /// </summary>
        public byte[] ConfigI2C(
            I2C_TYPE i2c_type,
            I2C_PULLUP i2c_pullup,
            byte i2c_address,
            I2C_RDYPIN i2c_rdypin,
            I2C_STOP i2c_stop,
            I2C_POLL i2c_poll,
            I2C_FASTLEVELSHIFTERS i2c_fastlevelshifters)
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_I2C_Config; // I2C Configure
            pWriteBuffer[1] = 0x07; // Number of bytes following

            pWriteBuffer[2] = (byte)i2c_type; // I2C_type
            pWriteBuffer[3] = (byte)i2c_pullup; // I2C pullup
            pWriteBuffer[4] = i2c_address; // I2C address
            pWriteBuffer[5] = (byte)i2c_rdypin; // I2C ready pin
            pWriteBuffer[6] = (byte)i2c_stop; // I2C device stop bit
            pWriteBuffer[7] = (byte)i2c_poll; // I2C polling behaviour

            pWriteBuffer[8] = (byte)i2c_fastlevelshifters; // I2C Fast level shifter operation



            SendReceive(pWriteBuffer);

            return pReadBuffer;
        }

        /// <summary>
        /// Sends a single stream ID byte and returns the adapter's raw reply.
        /// </summary>
        public byte[] SetStreamingID(byte id)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_settream; // Set Stream ID
            pWriteBuffer[1] = 0x01; // Number of bytes following
            pWriteBuffer[2] = id;


            return SendReceive(pWriteBuffer);


        }


        /// <summary>
        /// Returns the whole reply. IOLow reads the pin state from byte 4 of it.
        /// </summary>
        public byte[] ReadIO(IO_NR io_nr)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_ReadIO;
            pWriteBuffer[1] = 0x01; // Number of bytes following
            pWriteBuffer[2] = (byte)io_nr;


            return SendReceive(pWriteBuffer);


        }

        /// <summary>
        /// Each call is its own round trip, so setting several pins means several requests.
        /// </summary>
        public byte[] WriteIO(IO_NR io_nr, IO_STATE io_state)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_WriteIO;
            pWriteBuffer[1] = 0x02; // Number of bytes following
            pWriteBuffer[2] = (byte)io_nr;
            pWriteBuffer[3] = (byte)io_state;


            return SendReceive(pWriteBuffer);

        }

        /// <summary>
        /// When DoOpenCommsWindow is true, the read is sent only if OpenCommsWindow succeeds. On a
        /// window timeout, a message is published and the zero-filled local buffer is returned
        /// instead of a reply.
        /// </summary>
        public byte[] I2CRead_8bitAddr(byte addr, int amountofbytestoread, bool DoOpenCommsWindow)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_I2CRead; // I2C Read
            pWriteBuffer[1] = 0x01; // Number of bytes following
            pWriteBuffer[2] = addr; // I2C Chip Address
            pWriteBuffer[3] = (byte)amountofbytestoread; // Read length

            // The window wait can block for 110 ms or more before the read itself starts.
            if (DoOpenCommsWindow)
            {
                if (OpenCommsWindow())
                {
                    pReadBuffer = SendReceive(pWriteBuffer);
                }
                else
                {
                    MessageClass.PublishMessage("Waiting for IO to go low timed out",
                                                System.Windows.Media.Brushes.Red);
                }

            }
            else
            {
                pReadBuffer = SendReceive(pWriteBuffer);
            }

            // Both conditions are evaluated, with & rather than &&, and reply bytes 1 and 5 must
            // exist. When the window timed out, the buffer is all zeros, so this second message is
            // not raised.
            if (pReadBuffer[1] == 0x0E & pReadBuffer[5] == 0x03) //check for I-O timeout

            {
                MessageClass.PublishMessage("I2CRead Timeout (Device not ready)", System.Windows.Media.Brushes.Red);
            }

            return pReadBuffer;


        }

        /// <summary>
        /// Works like the overload above but always sends immediately, with no comms window wait.
        /// </summary>
        public byte[] I2CRead_8bitAddr(byte addr, int amountofbytestoread)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_I2CRead; // I2C Read
            pWriteBuffer[1] = 0x01; // Number of bytes following
            pWriteBuffer[2] = addr; // I2C Chip Address
            pWriteBuffer[3] = (byte)amountofbytestoread; // Read length
            
                pReadBuffer = SendReceive(pWriteBuffer);

            if (pReadBuffer[1] == 0x0E & pReadBuffer[5] == 0x03) //check for I-O timeout

            {
                MessageClass.PublishMessage("I2CRead Timeout (Device not ready)", System.Windows.Media.Brushes.Red);
            }

            return pReadBuffer;


        }

        /// <summary>
        /// The address bytes go in the chosen order at bytes 2 and 3, and the read length at byte
        /// 4. The window and timeout handling match the 8-bit overload.
        /// </summary>
        public byte[] I2CRead_16bitAddr(UInt16 addr, int amountofbytestoread, bool DoOpenCommsWindow, bool islittleendian)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_I2CRead; // I2C Read
            pWriteBuffer[1] = 0x02; // Number of bytes following
            if (islittleendian)
            {
                pWriteBuffer[2] = (byte)(addr & 0x00FF); // I2C Chip Address
                pWriteBuffer[3] = (byte)((addr & 0xFF00) >> 8); // I2C Chip Address
            }
            else
            {
                pWriteBuffer[2] = (byte)((addr & 0xFF00) >> 8); // I2C Chip Address
                pWriteBuffer[3] = (byte)(addr & 0x00FF); // I2C Chip Address
            }
                

            pWriteBuffer[4] = (byte)amountofbytestoread; // Read length

            if (DoOpenCommsWindow)
            {
                if (OpenCommsWindow())
                {
                    pReadBuffer = SendReceive(pWriteBuffer);
                }
                else
                {
                    MessageClass.PublishMessage("Waiting for IO to go low timed out",
                                                System.Windows.Media.Brushes.Red);
                }

            }
            else
            {
                pReadBuffer = SendReceive(pWriteBuffer);
            }
            if (pReadBuffer[1] == 0x0E & pReadBuffer[5] == 0x03) //check for I-O timeout

            {
                MessageClass.PublishMessage("I2CRead Timeout (Device not ready)", System.Windows.Media.Brushes.Red);
            }

            return pReadBuffer;
        }


        /// <summary>
        /// Works like the 16-bit overload above but sends immediately without opening the comms
        /// window.
        /// </summary>
        public byte[] I2CRead_16bitAddr(UInt16 addr, int amountofbytestoread, bool islittleendian)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_I2CRead; // I2C Read
            pWriteBuffer[1] = 0x02; // Number of bytes following
            if (islittleendian)
            {
                pWriteBuffer[2] = (byte)(addr & 0x00FF); // I2C Chip Address
                pWriteBuffer[3] = (byte)((addr & 0xFF00) >> 8); // I2C Chip Address
            }
            else
            {
                pWriteBuffer[2] = (byte)((addr & 0xFF00) >> 8); // I2C Chip Address
                pWriteBuffer[3] = (byte)(addr & 0x00FF); // I2C Chip Address
            }


            pWriteBuffer[4] = (byte)amountofbytestoread; // Read length

            pReadBuffer = SendReceive(pWriteBuffer);

            if (pReadBuffer[1] == 0x0E & pReadBuffer[5] == 0x03) //check for I-O timeout

            {
                MessageClass.PublishMessage("I2CRead Timeout (Device not ready)", System.Windows.Media.Brushes.Red);
            }

            return pReadBuffer;
        }

        /// <summary>
        /// Unlike the other commands, this has no op-code or length: byte 0 is the caller's write
        /// address and the data follows from byte 1. That allows up to 33 data bytes before CopyTo
        /// throws.
        /// </summary>
        public byte[] I2CWrite_8bitAddr(byte write_addr, byte[] data)
        {
            
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = write_addr; // I2C Write Command + Address
            
            data.CopyTo(pWriteBuffer, 1);
            
            return SendReceive(pWriteBuffer);

            
        }

        // OpenCommsWindow required to be called first before message transmit
        public byte[] UARTWrite(byte[] data)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_UARTWRITE; // UART Write Command
            pWriteBuffer[1] = (byte)data.Length; // Data Length
            data.CopyTo(pWriteBuffer, 2);

            
            return SendReceive(pWriteBuffer);

        }

        /// <summary>
        /// Shares its op-code with UARTstop_streaming; the payload byte 0x01 starts streaming.
        /// </summary>
        public byte[] UARTstart_streaming()
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_UARTstart_streaming;
            pWriteBuffer[1] = 0x01; // Data Length
            pWriteBuffer[2] = 0x01;
            return SendReceive(pWriteBuffer);

        }

        /// <summary>
        /// Sends the same op-code as UARTstart_streaming with payload 0x00 to stop.
        /// </summary>
        public byte[] UARTstop_streaming()
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_UARTstart_streaming;
            pWriteBuffer[1] = 0x01; // Data Length
            pWriteBuffer[2] = 0x00;
            return SendReceive(pWriteBuffer);
        }




        /// <summary>
        /// Sends the enum value as a single byte.
        /// </summary>
        public byte[] StopBitControl(STOPBIT_CONTROL stopBit)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_STOPBIT_Control; // Stop Bit Control
            pWriteBuffer[1] = 0x01; // Number of bytes following
            pWriteBuffer[2] = (byte)stopBit; // Stop Bit Control


            return SendReceive(pWriteBuffer);


        }


        // LONG STREAMING
        public byte[] LongStreamSetLength_8bitAddr(int length)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_SStreamingSetLen;
            pWriteBuffer[1] = 0x02; // Number of bytes following
            pWriteBuffer[2] = (byte)((length >> 8) % 256); // Length (MSB)
            pWriteBuffer[3] = (byte)((length) % 256);// Length (LSB)


            return SendReceive(pWriteBuffer);


        }

        // LONG STREAMING (16 bit addressing)
        public byte[] LongStreamSetLength_16bitAddr(int length, int setuplength)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_SStreamingSetLen;
            pWriteBuffer[1] = 0x04; // Number of bytes following
            pWriteBuffer[2] = (byte)((length >> 8) % 256); // Length (MSB)
            pWriteBuffer[3] = (byte)((length) % 256);// Length (LSB)
            pWriteBuffer[4] = (byte)((setuplength >> 8) % 256); // Setup length (MSB)
            pWriteBuffer[5] = (byte)((setuplength) % 256);// Setup length (LSB)


            return SendReceive(pWriteBuffer);


        }

        /// <summary>
        /// Sends the bare op-code with a zero length byte.
        /// </summary>
        public byte[] StopStreaming()
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_StreamingReset;

            return SendReceive(pWriteBuffer);



        }

        // LONG STREAMING
        public bool LongStreamStartStreaming_8bitAddr(byte[] data)
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_SStreamingLoad;

            List<List<byte>> databuffer = new List<List<byte>>();

            int counter = 0;



            // The number of chunks is ceil(length/32), so 70 bytes give 3 chunks of 32, 32 and 6,
            // sent with offsets 0, 1 and 2. Empty data sends nothing.
            for (int i = 0; i < (int)Math.Ceiling(Convert.ToDecimal(data.Length) / Convert.ToDecimal(32)); i++)
            {

                List<byte> tempdatabuffer = new List<byte>();


                for (int j = 0; j < 32; j++)
                {
                    if (counter >= data.Length)
                    {
                        break;
                    }
                    tempdatabuffer.Add(data[counter]);
                    counter += 1;
                }

                databuffer.Add(tempdatabuffer);
            }



            int packetcounter = 0;
            foreach (List<byte> z in databuffer)
            {
                // The index is cast to a byte, so after chunk 255 (8192 bytes of data) the offset
                // wraps back to 0.
                pWriteBuffer[1] = (byte)packetcounter; // packet offset
                z.CopyTo(pWriteBuffer, 2);
                // Replies to the individual packets are not checked. The method returns true once
                // every chunk has been sent.
                SendReceive(pWriteBuffer);
                packetcounter += 1;
            }



            return true;

        }

        // LONG STREAMING
        public bool LongStreamStartStreaming_16bitAddr(byte[] data)
        {

            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_SStreamingLoad;

            List<List<byte>> databuffer = new List<List<byte>>();

            int counter = 0;



            for (int i = 0; i < (int)Math.Ceiling(Convert.ToDecimal(data.Length) / Convert.ToDecimal(32)); i++)
            {

                List<byte> tempdatabuffer = new List<byte>();


                for (int j = 0; j < 32; j++)
                {
                    if (counter >= data.Length)
                    {
                        break;
                    }
                    tempdatabuffer.Add(data[counter]);
                    counter += 1;
                }

                databuffer.Add(tempdatabuffer);
            }



            int packetcounter = 0;
            foreach (List<byte> z in databuffer)
            {
                pWriteBuffer[1] = (byte)packetcounter; // packet offset
                z.CopyTo(pWriteBuffer, 2);
                SendReceive(pWriteBuffer);
                packetcounter += 1;
            }



            return true;

        }

        /// <summary>
        /// Builds a stream in which each address byte is followed by zero bytes so that every entry
        /// takes exactly its length. For example, addresses 0x10 and 0x20 with lengths 3 and 2 give
        /// 10 00 00 20 00 with a total of 5.
        /// </summary>
        public bool LongStreamSetupByAddr_8bitaddr(byte[] listAddress, int[] listLen) // The list size restriction may change between device to device
        {
            

            // Throws an IOException before anything is sent if the two arrays differ in length.
            if(listAddress.Length != listLen.Length)
            {
                throw new IOException("The address list and length list must have the same length");
            }

            int length = listLen.Sum();

            List<byte> dataToSend = new List<byte>();

            for (int i = 0; i < listAddress.Length; i++)
            {
                dataToSend.Add(listAddress[i]);
                // A length of 0 or 1 adds no padding, so both produce just the address byte. With
                // a 0 entry, the payload is then longer than the summed total sent as the stream
                // length.
                for (int j = 0; j < (listLen[i] - 1); j++)
                {
                    dataToSend.Add(0);
                }
            }
            byte[] dataSend = dataToSend.ToArray();

            // The total length must reach the adapter before the load packets, so this call comes
            // first. Neither reply is examined.
            LongStreamSetLength_8bitAddr(length);
            LongStreamStartStreaming_8bitAddr(dataSend);

            
            return true;
        }

        

        // This method may need to get tweaked for new device
        public bool LongStreamSetupByAddr_16bitaddr(ushort[] listAddress, int[] listLen, bool islittleendian)
        {


            if (listAddress.Length != listLen.Length)
            {
                throw new IOException("The address list and length list must have the same length");
            }

            int length = listLen.Sum();

            // The two arrays are equal in length by this point, so this is 4 bytes per entry.
            // Three addresses give a setup length of 12.
            int setuplength = (listAddress.Length * 2) + (listLen.Length * 2);




            List<byte> dataToSend = new List<byte>();

            if (islittleendian)
            {
                for (int i = 0; i < listAddress.Length; i++)
                {
                    dataToSend.Add((byte)listAddress[i]);
                    dataToSend.Add((byte)(listAddress[i] >> 8));
                    // The read length is always high byte first, whatever the endianness flag
                    // says. Little-endian address 0x1234 with length 10 becomes 34 12 00 0A.
                    dataToSend.Add((byte)(listLen[i] >> 8));
                    dataToSend.Add((byte)(listLen[i]));
                }
            }
            else
            {
                for (int i = 0; i < listAddress.Length; i++)
                {
                    dataToSend.Add((byte)(listAddress[i] >> 8));
                    dataToSend.Add((byte)listAddress[i]);
                    dataToSend.Add((byte)(listLen[i] >> 8));
                    dataToSend.Add((byte)(listLen[i]));
                }
            }

            
            byte[] dataSend = dataToSend.ToArray();

            // As in the 8-bit form, the length goes out before the records, and the replies are
            // ignored.
            LongStreamSetLength_16bitAddr(length, setuplength);
            LongStreamStartStreaming_16bitAddr(dataSend);


            return true;
        }


        /// <summary>
        /// Sends 1 to enable and 0 to disable, and returns the raw reply.
        /// </summary>
        public byte[] WaitForRDY(bool enabled)
        {
            
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_WAITRDY; // Wait for RDY
            pWriteBuffer[1] = 0x01; // Number of bytes following
            if (enabled)
            {
                pWriteBuffer[2] = 0x01;
            }
            else
            {
                pWriteBuffer[2] = 0x00;
            }
            
            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Sends the enum value as a one-byte payload.
        /// </summary>
        public byte[] EventMode(EVENTMODE eventmode_state)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_EventMode; // Event Mode
            pWriteBuffer[1] = 0x01; // Number of bytes following
            pWriteBuffer[2] = (byte)eventmode_state;
            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Sends the ready usage byte followed by three 16-bit values, high byte first, which makes
        /// 7 counted bytes. A polling speed of 1000 gives 1000/256 = 3 and 1000 % 256 = 232, so
        /// 0x03 and 0xE8.
        /// </summary>
        public byte[] EventMode(int rdy_usage,int polling_speed, int polling_duration, int polling_window)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_EventMode; // Event Mode
            pWriteBuffer[1] = 0x07; // Number of bytes following
            pWriteBuffer[2] = (byte)rdy_usage;

            Byte bytepollf = (byte)(polling_speed / (256) % (256));
            Byte bytepolls = (byte)(polling_speed % (256));

            Byte bytepolldurf = (byte)(polling_duration / (256) % (256));
            Byte bytepolldurs = (byte)(polling_duration % (256));

            Byte bytepollwindowf = (byte)(polling_window / (256) % (256));
            Byte bytepollwindows = (byte)(polling_window % (256));
            pWriteBuffer[3] = bytepollf;
            pWriteBuffer[4] = bytepolls;
            pWriteBuffer[5] = bytepolldurf;
            pWriteBuffer[6] = bytepolldurs;
            pWriteBuffer[7] = bytepollwindowf;
            pWriteBuffer[8] = bytepollwindows;
            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Byte 1 carries the mode rather than a byte count, unlike every other EventMode request.
        /// The three 16-bit values are split with shifts, which gives the same bytes as the
        /// division form for values from 0 to 65535.
        /// </summary>
        public byte[] EventMode_ForceComms(int polling_speed, int polling_duration, int polling_window, byte streamingenable, byte mode, byte useready, byte forcecommsaddress)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_EventMode; // Event Mode
            pWriteBuffer[1] = mode; //"Comms protocol 0= I2C, 1 = UART, 4 = Custom"

            pWriteBuffer[2] = useready; //"RDY Pin Action 0 = I2C: High Ready, Nactive: Low, 1 = I2C: High Nready, Active Low, 2="

            byte bytepollf = (byte)(polling_speed >> 8);
            byte bytepolls = (byte)(polling_speed);

            byte bytepolldurf = (byte)(polling_duration >> 8);
            byte bytepolldurs = (byte)(polling_duration);

            byte bytepollwindowf = (byte)(polling_window >> 8);
            byte bytepollwindows = (byte)(polling_window);

            pWriteBuffer[3] = bytepollf;
            pWriteBuffer[4] = bytepolls;
            pWriteBuffer[5] = bytepolldurf;
            pWriteBuffer[6] = bytepolldurs;
            pWriteBuffer[7] = bytepollwindowf;
            pWriteBuffer[8] = bytepollwindows;

            

            pWriteBuffer[9] = streamingenable;//" Streamingenable =0 No Streaming The stream ID to use for forced comms routine"
            pWriteBuffer[10] = forcecommsaddress; // ForceComms address
            // Byte 11 is always sent as zero.
            pWriteBuffer[11] = 0x00;
            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Has the same layout as the four-argument overload plus the streaming flag at byte 9, so
        /// 8 bytes are counted.
        /// </summary>
        public byte[] EventMode(int rdy_usage, int polling_speed, int polling_duration, int polling_window, int enstreaming)
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_EventMode; // Event Mode
            pWriteBuffer[1] = 0x08; // Number of bytes following
            pWriteBuffer[2] = (byte)rdy_usage;

            Byte bytepollf = (byte)(polling_speed / (256) % (256));
            Byte bytepolls = (byte)(polling_speed % (256));

            Byte bytepolldurf = (byte)(polling_duration / (256) % (256));
            Byte bytepolldurs = (byte)(polling_duration % (256));

            Byte bytepollwindowf = (byte)(polling_window / (256) % (256));
            Byte bytepollwindows = (byte)(polling_window % (256));
            pWriteBuffer[3] = bytepollf;
            pWriteBuffer[4] = bytepolls;
            pWriteBuffer[5] = bytepolldurf;
            pWriteBuffer[6] = bytepolldurs;
            pWriteBuffer[7] = bytepollwindowf;
            pWriteBuffer[8] = bytepollwindows;
            pWriteBuffer[9] = (byte)enstreaming;

            return SendReceive(pWriteBuffer);
        }


        /// <summary>
        /// Packs the channel, prescaler, capture count, raw/average choice and seed into 8 counted
        /// bytes, with each 16-bit field high byte first. Byte 10 stays zero.
        /// </summary>
        public double FreqMeas(FREQMEAS_CHANNELS freqmeas_channel, FREQ_MEAS freqmeas_prescalar, double freqmeas_numofcaptures, FREQMEAS_RAW_AVG freqmeas_raw_avg, double freqmeas_seed)
        {
            // The count and seed are doubles, so the byte casts drop fractions. For example, 300.7
            // gives 300.7/256 % 256 = 1.17, which becomes 1, and 300.7 % 256 = 44.7, which becomes
            // 44.
            Byte bytecapturef = (byte)(freqmeas_numofcaptures / (256) % (256));
            Byte bytecaptures = (byte)(freqmeas_numofcaptures % (256));

            Byte byteseedf = (byte)(freqmeas_seed / (256) % (256));
            Byte byteseeds = (byte)(freqmeas_seed % (256));

            Byte bytemeasf = (byte)((int)freqmeas_prescalar / (256) % (256));
            Byte bytemeass = (byte)((int)freqmeas_prescalar % (256));


            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_FREQ;
            pWriteBuffer[1] = 0x08;
            pWriteBuffer[2] = (byte)freqmeas_channel;
            pWriteBuffer[3] = bytemeasf;
            pWriteBuffer[4] = bytemeass;
            pWriteBuffer[5] = bytecapturef;
            pWriteBuffer[6] = bytecaptures;
            pWriteBuffer[7] = (byte)freqmeas_raw_avg;
            pWriteBuffer[8] = byteseedf;
            pWriteBuffer[9] = byteseeds;
            pWriteBuffer[10] = 0x00;

            pReadBuffer = SendReceive(pWriteBuffer);

            // Reads the result as an unsigned big-endian 16-bit value from reply bytes 4 and 5.
            // For example, 0x01 and 0xF4 give 500.
            double result = (pReadBuffer[4] * 256) + (pReadBuffer[5]);

            return result;



        }

        /// <summary>
        /// Sends the bare READADC op-code and scales the 16-bit count at reply bytes 4 and 5 by
        /// 3.3/2048, so a count of 1024 gives 1.65.
        /// </summary>
        public double ReadADC()
        {



            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_READADC;
            pReadBuffer = SendReceive(pWriteBuffer);

            double result = (((pReadBuffer[4] * 256) + (pReadBuffer[5])) / 2048d) * 3.3d;

            return result;



        }

        /// <summary>
        /// Sends the same request as ReadADC but returns the unscaled count. It is built as an
        /// unsigned value from 0 to 65535.
        /// </summary>
        public double ReadInt16ADC()
        {



            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_READADC;
            pReadBuffer = SendReceive(pWriteBuffer);

            double result = (((pReadBuffer[4] * 256) + (pReadBuffer[5])));

            return result;



        }

        /// <summary>
        /// Converts times in seconds to counts of 0.000001025 s. For example, t_high 0.001 gives
        /// 975.6, which rounds to 976 = 0x03D0 and is sent as 0x03 and 0xD0. Counts above 65535
        /// keep only their low 16 bits.
        /// </summary>
        public byte[] SignalGenPWM(double t_high, double t_low, double vout, int PinNr)
        {
            var t_high_int = (t_high / 0.000001025);
            var t_low_int = (t_low / 0.000001025);

            // Math.Round defaults to rounding halves to even, so a count of exactly 2.5 becomes 2.
            // This method rounds where SetDUTVoltage truncates.
            int t_high_rounded = (int)Math.Round(t_high_int);
            int t_low_rounded = (int)Math.Round(t_low_int);

            // Uses the same vout*4096/6.6 scale as SetDUTVoltage but rounds the result: 3.3 gives
            // 2048, which is sent as 0x80 and 0x00 in bytes 3 and 4.
            var voltage_div = vout*(4096 / 6.6);
            int voltage_rounded = (int)Math.Round(voltage_div);


            Byte[] pWriteBuffer = new Byte[34];
            Byte[] pReadBuffer = new Byte[36];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_Enable_PWM_Pulses;  // op-code
            pWriteBuffer[1] = 0x09;  //Length

            pWriteBuffer[2] = 0x01;
            pWriteBuffer[3] = (byte)((voltage_rounded & 0x0FF0)>>4);
            pWriteBuffer[4] = (byte)((voltage_rounded & 0x000F) << 4);
            pWriteBuffer[5] = (byte)PinNr;
            pWriteBuffer[6] = (byte)((t_high_rounded >> 8) & 0xFF); // MSb
            pWriteBuffer[7] = (byte)(t_high_rounded & 0xFF); // LSb
            pWriteBuffer[8] = (byte)((t_low_rounded >> 8) & 0xFF); 
            pWriteBuffer[9] = (byte)(t_low_rounded & 0xFF);  // LSb

            return SendReceive(pWriteBuffer);


        }

        /// <summary>
        /// Sends the colour enum as a single byte.
        /// </summary>
        public byte[] setLed(LED_COLOURS colour)
        {
            Byte[] pWriteBuffer = new Byte[34];
            Byte[] pReadBuffer = new Byte[36];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_LED;  // Op Code 
            pWriteBuffer[1] = 0x01; // length

            pWriteBuffer[2] = (byte)colour;

            return SendReceive(pWriteBuffer);
        }

        public byte[] SetupDAC(CHANNEL channel)
        {
            Byte[] pWriteBuffer = new Byte[34];
            Byte[] pReadBuffer = new Byte[36];

            // The op-code is written as the literal 0xD5 rather than a FUNCTION_IDS member; the
            // one payload byte is the channel.
            pWriteBuffer[0] = 0xD5;
            pWriteBuffer[1] = 0x01;
            pWriteBuffer[2] = (byte)channel;

            return SendReceive(pWriteBuffer);

        }


        /// <summary>
        /// Scales by 3.3 rather than the 6.6 used for the DUT and PSU outputs, and truncates the
        /// result. For example, 1.65 gives 2048, which is sent as 0x80 and 0x00.
        /// </summary>
        public byte[] SetDACValue(CHANNEL channel, double voltage)
        {
            Byte[] pWriteBuffer = new Byte[34];
            Byte[] pReadBuffer = new Byte[36];


            var voltage_div = ((voltage / 3.3)*4096);
            int voltage_rounded = (int)voltage_div;

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_DAC_Write;
            pWriteBuffer[1] = 0x03;
            pWriteBuffer[2] = (byte)channel;
            // Only bits 0 to 11 of the count are sent, the same way SetDUTVoltage packs its value.
            pWriteBuffer[3] = (byte)((voltage_rounded & 0x0FF0)>>4);
            pWriteBuffer[4] = (byte)((voltage_rounded & 0x000F) << 4);

            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Sends the channel as a single byte under the ExtraDAC op-code.
        /// </summary>
        public byte[] SetupExtraDAC(CHANNEL channel)
        {
            Byte[] pWriteBuffer = new Byte[34];
            Byte[] pReadBuffer = new Byte[36];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_ExtraDAC;

            pWriteBuffer[1] = 0x01;
            pWriteBuffer[2] = (byte)channel;
            return SendReceive(pWriteBuffer);
        }

        /// <summary>
        /// Converts the 16-bit count at reply bytes 4 and 5 with 3.3/4096, half the factor ReadADC
        /// uses. A count of 2048 reads back as 1.65.
        /// </summary>
        public double ReadExtraDAC(CHANNEL channel)
        {

            Byte[] pWriteBuffer = new Byte[34];
            Byte[] pReadBuffer = new Byte[36];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_ExtraWRADC;
            pWriteBuffer[1] = 0x01;
            pWriteBuffer[2] = (byte)channel;

            pReadBuffer = SendReceive(pWriteBuffer);

            var result = (((((pReadBuffer[4] * 256) + pReadBuffer[5]))/4096d*3.3));
            return result;
        }





        /// <summary>
        /// Sends the bare op-code and returns the stamp data unparsed in the raw reply.
        /// </summary>
        public byte[] CalibrationStampCheck_serial()
        {
            Byte[] pWriteBuffer = new Byte[34];
            Byte[] pReadBuffer = new Byte[36];

            pWriteBuffer[0] = (byte)FUNCTION_IDS.FUNCID_Stamp_Check;
            return SendReceive(pWriteBuffer);
        }




        /// <summary>
        /// Uses the literal op-code 0xFE with no length or payload.
        /// </summary>
        public byte[] Reset()
        {
            Byte[] pReadBuffer = new Byte[36];
            Byte[] pWriteBuffer = new Byte[34];

            pWriteBuffer[0] = 0xFE;


            return SendReceive(pWriteBuffer);


        }


    }
    
}
