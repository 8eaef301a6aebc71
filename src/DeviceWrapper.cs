/*
 * Routes one set of tool operations to whichever backend object matches the TypeOfTool string:
 * ct210, ds100, ds200 or raspberryPiPicoW. InitializeModel must run first with the tool's device
 * handle, because it creates the matching backend field and leaves the others null. Most later
 * methods test TypeOfTool again, call only that field, and return a fixed fallback (a one-byte
 * array, a three-byte array, false, 0 or null) when the tool has no such operation. Settings held
 * on the wrapper, such as IsLittleEndian_Address, DoOpenCommsWindow, Addressing_16bit,
 * CurrentSelectedDevice and PlatformSupport, shape the addresses and calls built by the comms and
 * streaming methods. For the raspberry tool, SetupRaspberryPiPicoW reads the current IC's XML
 * document to choose PlatformSupport and fill the device address map that reads, writes and
 * streams look up.
 */
using CommonModule;
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Timers;
using System.Xml;

namespace BackEnd
{
    /// <summary>
    /// CT210, DS100 and DS200 are matched by exact, case-sensitive string equality, while the
    /// raspberry tool is matched case-insensitively by substring after those checks. A null
    /// TypeOfTool fails every equality test and then throws NullReferenceException at ToLower in
    /// any method that reaches the raspberry test.
    /// </summary>
    public class DeviceWrapper
    {
        /// <summary>
        /// Selects the backend for every dispatching method; it must hold the same value that was
        /// used when InitializeModel ran, or calls go to a field that is still null.
        /// </summary>
        public string TypeOfTool;

        /// <summary>
        /// Only the field matching TypeOfTool is assigned by InitializeModel; the other three stay
        /// null for the life of the wrapper.
        /// </summary>
        public CT210 ct210;
        public DS100 ds100;
        public DS200 ds200;
        public RaspberryPiPicoW raspberryPiPicoW;

        /// <summary>
        /// Set by SetupRaspberryPiPicoW to 0, 1 or 2 from the document's PlatformSupport attribute,
        /// and 0 until then. Any other value makes raspberry writes send nothing, raspberry reads
        /// return null and raspberry stream setup send nothing.
        /// </summary>
        public int PlatformSupport;

        public bool isstreaming { get; set; }
        public string Device_Name { get; set; }
        /// <summary>
        /// Passed to the CT210 I2C read calls by the string-address reads and I2CRead_16bitAddr;
        /// other tools never see it.
        /// </summary>
        public bool DoOpenCommsWindow { get; set; }
        public CT210_constants.I2C_PULLUP PullUp { get; set; }
        public CT210_constants.COMMS_SPEED CommsSpeed { get; set; }
        public double Voltage { get; set; }
        public CT210_constants.I2C_TYPE RDYUsage { get; set; }
        public CT210_constants.I2C_RDYPIN RDYPin { get; set; }
        public CT210_constants.I2C_POLL I2CPolling { get; set; }
        public CT210_constants.I2C_ADDRSIZE AddressSize { get; set; }
        public byte I2C_ADDRESS { get; set; }
        /// <summary>
        /// Byte order for 16-bit register addresses, passed to the CT210 16-bit calls and to every
        /// DS200 write and read.
        /// </summary>
        public bool IsLittleEndian_Address { get; set; }
        /// <summary>
        /// Read only by CommsWrite(byte[]) to choose between the CT210 8-bit and 16-bit write
        /// calls.
        /// </summary>
        public bool Addressing_16bit { get; set; }

        /// <summary>
        /// Creates the backend for TypeOfTool from an untyped handle: a HidDevice for CT210 and
        /// DS100, a ComPort for DS200 and the raspberry tool; a handle of another type throws
        /// InvalidCastException at the cast. It returns true only when the new DS200 reports
        /// IsDeviceBusy; every other branch returns false, including an unknown tool name, which
        /// leaves all four backend fields null.
        /// </summary>
        public bool InitializeModel(Object device)
        {
            if (TypeOfTool == "CT210")
            {
                ct210 = new CT210((HidDevice)device);
                return false;
            }
            else if (TypeOfTool == "DS100")
            {
                ds100 = new DS100((HidDevice)device);
                return false;
            }
            else if (TypeOfTool == "DS200")
            {
                ds200 = new DS200((ComPort)device);
                // The busy flag is read immediately after construction, so the caller learns
                // whether the DS200 port was in use from this return value.
                return ds200.IsDeviceBusy;
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                raspberryPiPicoW = new RaspberryPiPicoW((ComPort)device);
                return false;
            }

            else
                return false;
        }

        /// <summary>
        /// Nine-argument form: CT210 receives every setting, DS100 receives only the first six, and
        /// any other tool gets a one-byte array holding zero without touching hardware.
        /// </summary>
        public byte[] ConfigI2C(CT210_constants.I2C_TYPE i2c_type, CT210_constants.I2C_PULLUP i2c_pullup, byte i2c_address,
        CT210_constants.I2C_RDYPIN i2c_rdypin, CT210_constants.I2C_STOP i2c_stop, CT210_constants.I2C_POLL i2c_poll,
        CT210_constants.I2C_FASTLEVELSHIFTERS i2c_fastlevelshifters, CT210_constants.I2C_PORTNUM i2c_portnum, CT210_constants.I2C_ADDRSIZE i2c_addrsize)
        {
            if (TypeOfTool == "CT210")
                return ct210.ConfigI2C(i2c_type, i2c_pullup, i2c_address, i2c_rdypin, i2c_stop, i2c_poll, i2c_fastlevelshifters, i2c_portnum, i2c_addrsize);
            else if (TypeOfTool == "DS100")
                return ds100.ConfigI2C(i2c_type, i2c_pullup, i2c_address, i2c_rdypin, i2c_stop, i2c_poll);

            return new byte[1];
        }

        /// <summary>
        /// Same dispatch as the nine-argument form, without a port number or address size reaching
        /// the CT210 call.
        /// </summary>
        public byte[] ConfigI2C(CT210_constants.I2C_TYPE i2c_type, CT210_constants.I2C_PULLUP i2c_pullup, byte i2c_address,
        CT210_constants.I2C_RDYPIN i2c_rdypin, CT210_constants.I2C_STOP i2c_stop, CT210_constants.I2C_POLL i2c_poll,
        CT210_constants.I2C_FASTLEVELSHIFTERS i2c_fastlevelshifters)
        {
            if (TypeOfTool == "CT210")
                return ct210.ConfigI2C(i2c_type, i2c_pullup, i2c_address, i2c_rdypin, i2c_stop, i2c_poll, i2c_fastlevelshifters);
            else if (TypeOfTool == "DS100")
                return ds100.ConfigI2C(i2c_type, i2c_pullup, i2c_address, i2c_rdypin, i2c_stop, i2c_poll);

            return new byte[1];
        }

        /// <summary>
        /// Only the CT210 has this operation; every other tool reports false.
        /// </summary>
        public bool OpenCommsWindow()
        {
            if (TypeOfTool == "CT210")
                return ct210.OpenCommsWindow();

            return false;
        }

        /// <summary>
        /// Forwards the IC type to CT210 or DS100; other tools get the one-byte fallback.
        /// </summary>
        public byte[] SetICType(CT210_constants.IC_TYPE ic_type)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetICType(ic_type);
            else if (TypeOfTool == "DS100")
                return ds100.SetICType(ic_type);

            return new byte[1];
        }

        /// <summary>
        /// The raw command bytes reach the CT210 only; DS100 and all other tools get a one-byte
        /// array and nothing is sent.
        /// </summary>
        public byte[] CustomCTCommand(List<byte> bytes)
        {
            if (TypeOfTool == "CT210")
                return ct210.CustomCTCommand(bytes);
            else if (TypeOfTool == "DS100")
                return new byte[1];

            return new byte[1];
        }

        /// <summary>
        /// DS200 powers on, but its call returns nothing here, so the caller receives the same
        /// one-byte array it would get from an unsupported tool.
        /// </summary>
        public byte[] PowerOn()
        {
            if (TypeOfTool == "CT210")
                return ct210.PowerOn();
            else if (TypeOfTool == "DS200")
            {
                ds200.PowerOn();
                return new byte[1];
            }
            else if (TypeOfTool == "DS100")
                return ds100.PowerOn();

            return new byte[1];
        }

        public bool EnterDFU()
        {
            if (TypeOfTool == "CT210")
                return ct210.EnterDFU();

            return false;
        }

        /// <summary>
        /// CT210 only; the DS100 branch returns the same fallback as an unknown tool.
        /// </summary>
        public byte[] WaitForRDY(bool enabled)
        {
            if (TypeOfTool == "CT210")
                return ct210.WaitForRDY(enabled);
            else if (TypeOfTool == "DS100")
                return new byte[1];

            return new byte[1];
        }

        /// <summary>
        /// Mirrors PowerOn, with DS200 again answered by a one-byte array regardless of what the
        /// hardware did.
        /// </summary>
        public byte[] PowerOff()
        {
            if (TypeOfTool == "CT210")
                return ct210.PowerOff();
            else if (TypeOfTool == "DS200")
            {
                ds200.PowerOff();
                return new byte[1];
            }
            else if (TypeOfTool == "DS100")
                return ds100.PowerOff();

            return new byte[1];
        }

        /// <summary>
        /// CT210 and DS100 receive the requested voltage; the DS200 branch calls SetPower with no
        /// argument, so the voltage value never reaches it.
        /// </summary>
        public byte[] SetDUTVoltage(double voltage)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetDUTVoltage(voltage);
            else if (TypeOfTool == "DS200")
            {
                ds200.SetPower();
                return new byte[1];
            }
            else if (TypeOfTool == "DS100")
                return ds100.SetDUTVoltage(voltage);

            return new byte[1];
        }

        /// <summary>
        /// Fixed 3.3 V variant of SetDUTVoltage with the same per-tool routing.
        /// </summary>
        public byte[] SetDUTVoltage_3v3()
        {
            if (TypeOfTool == "CT210")
                return ct210.SetDUTVoltage(3.3);
            else if (TypeOfTool == "DS200")
            {
                ds200.SetPower();
                return new byte[1];
            }
            else if (TypeOfTool == "DS100")
                return ds100.SetDUTVoltage(3.3);

            return new byte[1];
        }

        public byte[] SetLSVoltage()
        {
            if (TypeOfTool == "CT210")
                return ct210.SetLSVoltage();
            else if (TypeOfTool == "DS100")
                return ds100.SetLSVoltage();

            return new byte[1];
        }

        /// <summary>
        /// CT210 only; the pin number and the high and low times are passed through unchanged.
        /// </summary>
        public byte[] SetupPWM(byte PWMPinNr, byte PWMTimeHigh, byte PWMTimeLow, CT210_constants.PWM PWMPulses, CT210_constants.PWM PWMStart)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetupPWM(PWMPinNr, PWMTimeHigh, PWMTimeLow, PWMPulses, PWMStart);

            return new byte[1];
        }

        public byte[] StartPWM()
        {
            if (TypeOfTool == "CT210")
                return ct210.StartPWM();

            return new byte[1];
        }

        public byte[] StopPWM()
        {
            if (TypeOfTool == "CT210")
                return ct210.StopPWM();

            return new byte[1];
        }

        public byte[] PowerOnPSU()
        {
            if (TypeOfTool == "CT210")
                return ct210.PowerOnPSU();
            else if (TypeOfTool == "DS100")
                return ds100.PowerOnPSU();

            return new byte[1];
        }

        /// <summary>
        /// Only send_array is forwarded, and the backend's reply is handed back as the return
        /// value.
        /// </summary>
        public byte[] SendReceive(byte[] send_array, byte[] rec_array)
        {
            if (TypeOfTool == "CT210")
                return ct210.SendReceive(send_array);
            else if (TypeOfTool == "DS100")
                return ds100.SendReceive(send_array);

            return new byte[1];
        }

        public byte[] PowerOffPSU()
        {
            if (TypeOfTool == "CT210")
                return ct210.PowerOffPSU();
            else if (TypeOfTool == "DS100")
                return ds100.PowerOffPSU();

            return new byte[1];
        }

        public byte[] SetPSUVoltage(double voltage)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetPSUVoltage(voltage);
            else if (TypeOfTool == "DS100")
                return ds100.SetPSUVoltage(voltage);

            return new byte[1];
        }

        /// <summary>
        /// Unsupported tools get the three-byte fallback array that the CommsWrite overloads also
        /// return, not the one-byte array used elsewhere.
        /// </summary>
        public byte[] EnterTM(byte[] TMEntry_data)
        {
            if (TypeOfTool == "CT210")
                return ct210.EnterTM(TMEntry_data);
            else if (TypeOfTool == "DS100")
                return ds100.EnterTM(TMEntry_data);

            return new byte[] { 0, 14, 0x00, };
        }

        /// <summary>
        /// The delay in milliseconds is passed through unchanged to CT210 or DS100; other tools
        /// report false.
        /// </summary>
        public bool EnterTM_PROM(int delay_ms)
        {
            if (TypeOfTool == "CT210")
                return ct210.EnterTM_PROM(delay_ms);
            else if (TypeOfTool == "DS100")
                return ds100.EnterTM_PROM(delay_ms);

            return false;
        }

        public byte[] SetupComms(CT210_constants.COMMS_TYPE comms_type, CT210_constants.COMMS_SPEED comms_speed)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetupComms(comms_type, comms_speed);
            else if (TypeOfTool == "DS100")
                return ds100.SetupComms(comms_type, comms_speed);

            return new byte[1];
        }

        /// <summary>
        /// The baud rate is a double so non-standard rates pass through unchanged to the CT210 or
        /// DS100 call.
        /// </summary>
        public byte[] SetupComms_I2C_Custom_Baud(double baudrate)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetupComms_I2C_Custom_Baud(baudrate);
            else if (TypeOfTool == "DS100")
                return ds100.SetupComms_I2C_Custom_Baud(baudrate);

            return new byte[1];
        }

        public byte[] GetFWVersion()
        {
            if (TypeOfTool == "CT210")
                return ct210.GetFWVersion();
            else if (TypeOfTool == "DS100")
                return ds100.GetFWVersion();

            return new byte[1];
        }

        public byte[] GetMCUID()
        {
            if (TypeOfTool == "CT210")
                return ct210.GetMCUID();
            else if (TypeOfTool == "DS100")
                return ds100.GetMCUID();

            return new byte[1];
        }

        /// <summary>
        /// The length is a byte, so a single read asks for at most 255 bytes.
        /// </summary>
        public byte[] CommsRead(byte length)
        {
            if (TypeOfTool == "CT210")
                return ct210.CommsRead(length);
            else if (TypeOfTool == "DS100")
                return ds100.CommsRead(length);

            return new byte[1];
        }

        /// <summary>
        /// The address is hex text, and its character count picks the width: more than two
        /// characters gives a 16-bit address, otherwise 8-bit. For example "0A" becomes 8-bit 10,
        /// "1A2B" becomes 16-bit 6699, and "0x1A" has four characters, so it takes the 16-bit path
        /// and Convert accepts the 0x prefix, giving 0x001A. A null address throws at
        /// address.Length.
        /// </summary>
        public byte[] CommsWrite(string address, byte[] data, bool isstopbitenabled)
        {
            if (TypeOfTool == "CT210")
            {
                // The CT210 path ignores isstopbitenabled and sends 16-bit addresses in the order
                // set by IsLittleEndian_Address.
                if (address.Length > 2)
                {
                    return ct210.CommsWrite_16bit(Convert.ToUInt16(address, 16), data, IsLittleEndian_Address);
                }
                else
                    return ct210.CommsWrite_8bit(Convert.ToByte(Convert.ToInt32(address, 16)), data);
            }
            else if (TypeOfTool == "DS200")
            {

                if (address.Length > 2)
                {
                    // Both widths go to DS200 CommsWrite overloads that receive the endianness
                    // flag and the caller's stop-bit choice.
                    return ds200.CommsWrite(Convert.ToUInt16(address, 16), data, IsLittleEndian_Address, isstopbitenabled);
                }
                else
                    return ds200.CommsWrite(Convert.ToByte(Convert.ToInt32(address, 16)), data, IsLittleEndian_Address, isstopbitenabled);
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                // Raspberry writes keep the address as text and pick the call by PlatformSupport,
                // using the device address stored under CurrentSelectedDevice; a PlatformSupport
                // outside 0 to 2 matches no case and nothing is sent.
                switch (PlatformSupport)
                {
                    case 0:
                        raspberryPiPicoW.iqs7220a_i2c_write_single(CurrentSelectedDevice, address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                    case 1:
                        raspberryPiPicoW.iqs7320a_i2c_write_single(CurrentSelectedDevice, address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                    case 2:
                        // The PlatformSupport 2 call takes no device index, only the looked-up
                        // device address.
                        raspberryPiPicoW.iqs9320_i2c_write_single(address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                }

                // The raspberry branch returns three zero bytes whatever the write call did, so
                // callers cannot tell success from failure here.
                return new byte[] { 00, 00, 00 };
            }
            else if (TypeOfTool == "DS100")
            {
                // DS100 receives only the data bytes; the address string is not used on this path.
                return ds100.CommsWrite(data);
            }

            return new byte[] { 0, 14, 0x00, };
        }

        /// <summary>
        /// Same routing as the three-argument overload, except that DS200 writes always request a
        /// stop bit.
        /// </summary>
        public byte[] CommsWrite(string address, byte[] data)
        {
            if (TypeOfTool == "CT210")
            {
                if (address.Length > 2)
                {
                    return ct210.CommsWrite_16bit(Convert.ToUInt16(address, 16), data, IsLittleEndian_Address);
                }
                else
                    return ct210.CommsWrite_8bit(Convert.ToByte(Convert.ToInt32(address, 16)), data);
            }
            else if (TypeOfTool == "DS200")
            {

                if (address.Length > 2)
                {
                    return ds200.CommsWrite(Convert.ToUInt16(address, 16), data, IsLittleEndian_Address, true);
                }
                else
                    return ds200.CommsWrite(Convert.ToByte(Convert.ToInt32(address, 16)), data, IsLittleEndian_Address, true);
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                switch (PlatformSupport)
                {
                    case 0:
                        raspberryPiPicoW.iqs7220a_i2c_write_single(CurrentSelectedDevice, address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                    case 1:
                        raspberryPiPicoW.iqs7320a_i2c_write_single(CurrentSelectedDevice, address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                    case 2:
                        raspberryPiPicoW.iqs9320_i2c_write_single(address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                }

                return new byte[] { 00, 00, 00 };
            }
            else if (TypeOfTool == "DS100")
            {
                return ds100.CommsWrite(data);
            }

            return new byte[] { 0, 14, 0x00, };
        }
        /// <summary>
        /// Same routing as the three-argument overload; byte order for 16-bit addresses comes from
        /// the IsLittleEndian_Address property.
        /// </summary>
        public byte[] CommsWrite(string address, byte[] data, bool littleendian, bool isstopbitenabled)
        {
            if (TypeOfTool == "CT210")
            {
                if (address.Length > 2)
                {
                    return ct210.CommsWrite_16bit(Convert.ToUInt16(address, 16), data, IsLittleEndian_Address);
                }
                else
                    return ct210.CommsWrite_8bit(Convert.ToByte(Convert.ToInt32(address, 16)), data);
            }
            else if (TypeOfTool == "DS200")
            {

                if (address.Length > 2)
                {
                    return ds200.CommsWrite(Convert.ToUInt16(address, 16), data, IsLittleEndian_Address, isstopbitenabled);
                }
                else
                    return ds200.CommsWrite(Convert.ToByte(Convert.ToInt32(address, 16)), data, IsLittleEndian_Address, isstopbitenabled);
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                switch (PlatformSupport)
                {
                    case 0:
                        raspberryPiPicoW.iqs7220a_i2c_write_single(CurrentSelectedDevice, address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                    case 1:
                        raspberryPiPicoW.iqs7320a_i2c_write_single(CurrentSelectedDevice, address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                    case 2:
                        raspberryPiPicoW.iqs9320_i2c_write_single(address, data.Length, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice], data);
                        break;
                }

                return new byte[] { 00, 00, 00 };
            }
            else if (TypeOfTool == "DS100")
            {
                return ds100.CommsWrite(data);
            }

            return new byte[] { 0, 14, 0x00, };
        }

        /// <summary>
        /// Treats the first byte as the register address and the rest as payload. For {0x10, 0xAA,
        /// 0xBB} the CT210 writes {0xAA, 0xBB} to address 0x10; with Addressing_16bit set, the same
        /// single byte is widened to a 16-bit address, so only 0x00 to 0xFF are reachable. An empty
        /// array throws IndexOutOfRangeException at data[0] on the CT210 path.
        /// </summary>
        public byte[] CommsWrite(byte[] data)
        {
            if (TypeOfTool == "CT210")
            {
                if (Addressing_16bit == false)
                {
                    return ct210.CommsWrite_8bit(data[0], data.Skip(1).ToArray());
                }
                else
                {
                    return ct210.CommsWrite_16bit(data[0], data.Skip(1).ToArray(), IsLittleEndian_Address);
                }
            }
            else if (TypeOfTool == "DS100")
            {
                // DS100 receives the whole array, address byte included, as its payload.
                return ds100.CommsWrite(data);
            }

            return new byte[] { 0, 14, 0x00, };
        }

        /// <summary>
        /// On DS100 the address argument is dropped and only data is sent.
        /// </summary>
        public byte[] CommsWrite_8bit(byte address, byte[] data)
        {
            if (TypeOfTool == "CT210")
            {
                return ct210.CommsWrite_8bit(address, data);
            }
            else if (TypeOfTool == "DS100")
            {
                return ds100.CommsWrite(data);
            }

            return new byte[] { 0, 14, 0x00, };
        }

        /// <summary>
        /// The text is always parsed as a 16-bit hex value, whatever its length, so "0A" is sent as
        /// 16-bit address 0x000A on the CT210.
        /// </summary>
        public byte[] CommsWrite_16bit(string address, byte[] data)
        {
            if (TypeOfTool == "CT210")
            {
                return ct210.CommsWrite_16bit(Convert.ToUInt16(address, 16), data, IsLittleEndian_Address);
            }
            else if (TypeOfTool == "DS100")
            {
                return ds100.CommsWrite(data);
            }

            return new byte[] { 0, 14, 0x00, };
        }

        /// <summary>
        /// CT210 only; other tools get the one-byte fallback.
        /// </summary>
        public byte[] SetStreamingID(byte id)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetStreamingID(id);

            return new byte[1];
        }

        /// <summary>
        /// Forwards the pin to CT210 or DS100; other tools get the one-byte fallback.
        /// </summary>
        public byte[] ReadIO(CT210_constants.IO_NR io_nr)
        {
            if (TypeOfTool == "CT210")
                return ct210.ReadIO(io_nr);
            else if (TypeOfTool == "DS100")
                return ds100.ReadIO(io_nr);


            return new byte[1];
        }

        public byte[] WriteIO(CT210_constants.IO_NR io_nr, CT210_constants.IO_STATE io_state)
        {
            if (TypeOfTool == "CT210")
                return ct210.WriteIO(io_nr, io_state);
            else if (TypeOfTool == "DS100")
                return ds100.WriteIO(io_nr, io_state);

            return new byte[1];
        }

        /// <summary>
        /// Key into raspberryPiPicoW.DeviceI2CAddresses for raspberry reads and writes; it starts
        /// at 0, the first device loaded from the document.
        /// </summary>
        public int CurrentSelectedDevice { get; set; }

        /// <summary>
        /// Same hex-length rule as CommsWrite for CT210 and DS200, with DS200 always told to force
        /// a stop. DS100 and unknown tools return null, so callers must check for null before using
        /// the result. Raspberry results are prefixed with the four bytes of preArray, so if the
        /// backend returns two bytes the caller gets six, with the data at indices 4 and 5.
        /// </summary>
        public byte[] I2CRead(string addr, int amountofbytestoread)
        {
            if (TypeOfTool == "CT210")
            {
                if (addr.Length > 2)
                {
                    return ct210.I2CRead_16bitAddr(Convert.ToUInt16(addr, 16), amountofbytestoread, DoOpenCommsWindow, IsLittleEndian_Address);
                }
                else
                {
                    return ct210.I2CRead_8bitAddr(Convert.ToByte(Convert.ToInt32(addr, 16)), amountofbytestoread, DoOpenCommsWindow);
                }
            }
            else if (TypeOfTool == "DS200")
            {
                if (addr.Length > 2)
                {
                    return ds200.I2CRead(Convert.ToUInt16(addr, 16), amountofbytestoread, IsLittleEndian_Address, true);
                }
                else
                {
                    return ds200.I2CRead(Convert.ToByte(Convert.ToInt32(addr, 16)), amountofbytestoread, IsLittleEndian_Address, true);
                }
            }
            else if (TypeOfTool == "DS100")
            {
                return null;
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                switch (PlatformSupport)
                {
                    case 0:
                        // Concat and ToArray build a fresh array on each call, so preArray itself
                        // is never changed.
                        return preArray.Concat(raspberryPiPicoW.iqs7220a_i2c_read_single(CurrentSelectedDevice, addr, amountofbytestoread, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice])).ToArray();
                    case 1:
                        return preArray.Concat(raspberryPiPicoW.iqs7320a_i2c_read_single(CurrentSelectedDevice, addr, amountofbytestoread, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice])).ToArray();
                    case 2:
                        return preArray.Concat(raspberryPiPicoW.iqs9320_i2c_read_single(addr, amountofbytestoread, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice])).ToArray();
                    default:
                        // A PlatformSupport outside 0 to 2 yields null rather than an empty array.
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the DS200 honours DoForceStop; CT210 and raspberry reads behave exactly as in the
        /// two-argument overload.
        /// </summary>
        public byte[] I2CRead(string addr, int amountofbytestoread, bool DoForceStop)
        {
            if (TypeOfTool == "CT210")
            {
                if (addr.Length > 2)
                {
                    return ct210.I2CRead_16bitAddr(Convert.ToUInt16(addr, 16), amountofbytestoread, DoOpenCommsWindow, IsLittleEndian_Address);
                }
                else
                {
                    return ct210.I2CRead_8bitAddr(Convert.ToByte(Convert.ToInt32(addr, 16)), amountofbytestoread, DoOpenCommsWindow);
                }
            }
            else if (TypeOfTool == "DS200")
            {
                if (addr.Length > 2)
                {
                    return ds200.I2CRead(Convert.ToUInt16(addr, 16), amountofbytestoread, IsLittleEndian_Address, DoForceStop);
                }
                else
                {
                    return ds200.I2CRead(Convert.ToByte(Convert.ToInt32(addr, 16)), amountofbytestoread, IsLittleEndian_Address, DoForceStop);
                }
            }
            else if (TypeOfTool == "DS100")
            {
                return null;
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                switch (PlatformSupport)
                {
                    case 0:
                        return preArray.Concat(raspberryPiPicoW.iqs7220a_i2c_read_single(CurrentSelectedDevice, addr, amountofbytestoread, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice])).ToArray();
                    case 1:
                        return preArray.Concat(raspberryPiPicoW.iqs7320a_i2c_read_single(CurrentSelectedDevice, addr, amountofbytestoread, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice])).ToArray();
                    case 2:
                        return preArray.Concat(raspberryPiPicoW.iqs9320_i2c_read_single( addr, amountofbytestoread, raspberryPiPicoW.DeviceI2CAddresses[CurrentSelectedDevice])).ToArray();
                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The DoOpenCommsWindow parameter hides the property of the same name, so the caller's
        /// argument, not the stored setting, reaches the CT210.
        /// </summary>
        public byte[] I2CRead_8bitAddr(byte addr, int amountofbytestoread, bool DoOpenCommsWindow)
        {
            if (TypeOfTool == "CT210")
            {
                return ct210.I2CRead_8bitAddr(addr, amountofbytestoread, DoOpenCommsWindow);
            }
            else if (TypeOfTool == "DS100")
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Parses the text as 16-bit hex regardless of length, taking the comms-window and
        /// endianness settings from the properties.
        /// </summary>
        public byte[] I2CRead_16bitAddr(string addr, int amountofbytestoread)
        {
            if (TypeOfTool == "CT210")
            {
                return ct210.I2CRead_16bitAddr(Convert.ToUInt16(addr, 16), amountofbytestoread, DoOpenCommsWindow, IsLittleEndian_Address);
            }
            else if (TypeOfTool == "DS100")
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// CT210 only; other tools get the one-byte fallback.
        /// </summary>
        public byte[] I2CWrite_8bitAddr(byte write_addr, byte[] data)
        {
            if (TypeOfTool == "CT210")
            {
                return ct210.I2CWrite_8bitAddr(write_addr, data);
            }

            return new byte[1];
        }

        /// <summary>
        /// CT210 only; the data bytes are passed through unchanged.
        /// </summary>
        public byte[] UARTWrite(byte[] data)
        {
            if (TypeOfTool == "CT210")
            {
                return ct210.UARTWrite(data);
            }

            return new byte[1];
        }

        /// <summary>
        /// CT210 only, as is UARTstop_streaming below.
        /// </summary>
        public byte[] UARTstart_streaming()
        {
            if (TypeOfTool == "CT210")
            {
                return ct210.UARTstart_streaming();
            }

            return new byte[1];
        }

        public byte[] UARTstop_streaming()
        {
            if (TypeOfTool == "CT210")
            {
                return ct210.UARTstop_streaming();
            }

            return new byte[1];
        }

        /// <summary>
        /// Forwards the stop-bit setting to CT210 or DS100; other tools get the one-byte fallback.
        /// </summary>
        public byte[] StopBitControl(CT210_constants.STOPBIT_CONTROL stopBit)
        {
            if (TypeOfTool == "CT210")
                return ct210.StopBitControl(stopBit);
            else if (TypeOfTool == "DS100")
                return ds100.StopBitControl(stopBit);

            return new byte[1];
        }

        /// <summary>
        /// DS100 is sent its LongStreamSetLength call with the same length.
        /// </summary>
        public byte[] LongStreamSetLength_8bitAddr(int length)
        {
            if (TypeOfTool == "CT210")
                return ct210.LongStreamSetLength_8bitAddr(length);
            else if (TypeOfTool == "DS100")
                return ds100.LongStreamSetLength(length);

            return new byte[1];
        }

        /// <summary>
        /// CT210, DS200 and DS100 report true without checking their backend's outcome; only the
        /// raspberry result comes from the device. For DS200, stopping means clearing its queue.
        /// </summary>
        public bool StopStreaming()
        {
            if (TypeOfTool == "CT210")
            {
                ct210.StopStreaming();
                return true;
            }
            else if (TypeOfTool == "DS200")
            {
                ds200.Clear_Queue();
                return true;
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                return raspberryPiPicoW.StopStreaming();
            }
            else if (TypeOfTool == "DS100")
            {
                ds100.StopStreaming();
                return true;
            }

            return false;
        }

        /// <summary>
        /// No TypeOfTool check here or in the queue methods below, so each needs its backend field
        /// already created by InitializeModel or it throws NullReferenceException.
        /// </summary>
        public void StopSerialComms()
        {
            raspberryPiPicoW.StopSerialComms();
        }

        /// <summary>
        /// DS200 queue controls: Hold and Release pause and resume the general queue, the Stream
        /// variants do the same for the streaming queue, and ClearQueue empties it.
        /// </summary>
        public void HoldQueue()
        {
            ds200.Hold_Queue();
        }

        public void HoldStreamingQueue()
        {
            ds200.Hold_Queue_Stream();
        }

        public void ReleaseStreamingQueue()
        {
            ds200.Release_Queue_Stream();
        }

        public void ReleaseQueue()
        {
            ds200.Release_Queue();
        }

        public void ClearQueue()
        {
            ds200.Clear_Queue();
        }

        /// <summary>
        /// Configures a long stream of 8-bit register addresses, each paired by index with the byte
        /// count in listLen. CT210 takes the arrays directly, DS200 gets the addresses widened to
        /// int, and the raspberry tool gets a stop, a pause and a new stream request built from the
        /// document's device addresses. DS100 and unknown tools return false.
        /// </summary>
        public bool LongStreamSetupByAddr_8bit(byte[] listAddress, int[] listLen)
        {
            if (TypeOfTool == "CT210")
                return ct210.LongStreamSetupByAddr_8bitaddr(listAddress, listLen);
            else if (TypeOfTool == "DS200")
            {
                ds200.SetupStreaming(listAddress.Select(x => (int)x).ToArray(), listLen);
                return true;
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                // Raspberry lengths are narrowed to bytes; in the default unchecked context a
                // length of 300 becomes 44, so each entry must stay within 0 to 255.
                byte[] pico_listlen = new byte[listLen.Length];

                for (int i = 0; i < listLen.Count(); i++)
                {
                    pico_listlen[i] = (byte)listLen[i];
                }

                List<byte> lista = new List<byte>();

                for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                {
                    lista.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                }

                // Each platform case chooses between a single-device stream and a multi-device
                // stream by AmountOfDevices.
                switch (PlatformSupport)
                {
                    case 0:
                        // With one device, the stream uses DeviceI2CAddresses[0] regardless of
                        // CurrentSelectedDevice, and addresses are formatted as uppercase
                        // two-digit hex, so 0x1A is sent as "1A".
                        if (raspberryPiPicoW.AmountOfDevices == 1)
                        {
                            List<byte> infoDrop = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoDrop.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            // Any running stream is stopped and the calling thread blocks 50 ms
                            // before the new stream request is sent, so this method always takes
                            // at least that long on the raspberry path.
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(50);
                            // The stream interval is taken from
                            // ICModel.CurrentIC.ReportInterval_ms, so the current IC must be
                            // loaded before this call.
                            raspberryPiPicoW.iqs7220a_stream_i2c_read_single(ICModel.CurrentIC.ReportInterval_ms, 0, ConvertToHexStrings(listAddress), pico_listlen, raspberryPiPicoW.DeviceI2CAddresses[0]);
                        }
                        else
                        {
                            // With more than one device, every device address is collected in key
                            // order 0 to AmountOfDevices - 1, and each key in that range must
                            // exist in the map.
                            List<byte> infoAdrr = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoAdrr.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(50);
                            // The multi-device form formats addresses with lowercase "x2", so 0x1A
                            // is sent as "1a", while the single-device form above sends "1A".
                            raspberryPiPicoW.iqs7220a_stream_i2c_read_multi(ICModel.CurrentIC.ReportInterval_ms, listAddress.Select(x => x.ToString("x2")).ToArray(), pico_listlen, infoAdrr.ToArray());
                        }
                        break;
                    case 1:
                        // PlatformSupport 1 follows the same single and multi-device sequence as
                        // case 0, using the 7320a calls.
                        if (raspberryPiPicoW.AmountOfDevices == 1)
                        {
                            List<byte> infoDrop = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoDrop.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(50);
                            raspberryPiPicoW.iqs7320a_stream_i2c_read_single(ICModel.CurrentIC.ReportInterval_ms, 0, ConvertToHexStrings(listAddress), pico_listlen, raspberryPiPicoW.DeviceI2CAddresses[0]);
                        }
                        else
                        {
                            List<byte> infoAdrr = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoAdrr.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(50);
                            raspberryPiPicoW.iqs7320a_stream_i2c_read_multi(ICModel.CurrentIC.ReportInterval_ms, listAddress.Select(x => x.ToString("x2")).ToArray(), pico_listlen, infoAdrr.ToArray());
                        }
                        break;
                    // PlatformSupport 2 follows the same sequence; its single-device call takes no
                    // device index argument.
                    case 2:
                        if (raspberryPiPicoW.AmountOfDevices == 1)
                        {
                            List<byte> infoDrop = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoDrop.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(50);
                            raspberryPiPicoW.iqs9320_stream_i2c_read_single(ICModel.CurrentIC.ReportInterval_ms, ConvertToHexStrings(listAddress), pico_listlen, raspberryPiPicoW.DeviceI2CAddresses[0]);
                        }
                        else
                        {
                            List<byte> infoAdrr = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoAdrr.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(50);
                            raspberryPiPicoW.iqs9320_stream_i2c_read_multi(ICModel.CurrentIC.ReportInterval_ms, listAddress.Select(x => x.ToString("x2")).ToArray(), pico_listlen, infoAdrr.ToArray());
                        }
                        break;

                }

                // The raspberry branch returns true for any PlatformSupport, including values
                // outside 0 to 2, where no stream request is sent.
                return true;
            }
            else if (TypeOfTool == "DS100")
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// 16-bit counterpart of LongStreamSetupByAddr_8bit: CT210 also receives
        /// IsLittleEndian_Address, DS200 gets the addresses widened to int, and raspberry pauses
        /// are 100 ms instead of 50.
        /// </summary>
        public bool LongStreamSetupByAddr(ushort[] listAddress, int[] listLen)
        {
            if (TypeOfTool == "CT210")
                return ct210.LongStreamSetupByAddr_16bitaddr(listAddress, listLen, IsLittleEndian_Address);
            else if (TypeOfTool == "DS200")
            {
                ds200.SetupStreaming(listAddress.Select(x => (int)x).ToArray(), listLen);
                return true;
            }
            else if (TypeOfTool.ToLower().Contains("raspberry"))
            {
                // Lengths are narrowed to bytes here in the same way, so each must stay within 0
                // to 255.
                byte[] pico_listlen = new byte[listLen.Length];

                for (int i = 0; i < listLen.Count(); i++)
                {
                    pico_listlen[i] = (byte)listLen[i];
                }

                List<byte> lista = new List<byte>();

                for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                {
                    lista.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                }

                switch (PlatformSupport)
                {
                    case 0:
                        if (raspberryPiPicoW.AmountOfDevices == 1)
                        {
                            List<byte> infoDrop = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoDrop.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(100);
                            // The ushort overload of ConvertToHexStrings always gives four digits,
                            // so 0x0012 is sent as "0012".
                            raspberryPiPicoW.iqs7220a_stream_i2c_read_single(ICModel.CurrentIC.ReportInterval_ms, 0, ConvertToHexStrings(listAddress), pico_listlen, raspberryPiPicoW.DeviceI2CAddresses[0]);
                        }
                        else
                        {
                            List<byte> infoAdrr = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoAdrr.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(100);
                            // Here "x2" sets only a minimum width, so 0x1234 becomes "1234" but
                            // 0x0012 becomes "12", unlike the four-digit strings of the
                            // single-device form.
                            raspberryPiPicoW.iqs7220a_stream_i2c_read_multi(ICModel.CurrentIC.ReportInterval_ms, listAddress.Select(x => x.ToString("x2")).ToArray(), pico_listlen, infoAdrr.ToArray());
                        }
                        break;
                    case 1:
                        if (raspberryPiPicoW.AmountOfDevices == 1)
                        {
                            List<byte> infoDrop = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoDrop.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(100);
                            raspberryPiPicoW.iqs7320a_stream_i2c_read_single(ICModel.CurrentIC.ReportInterval_ms, 0, ConvertToHexStrings(listAddress), pico_listlen, raspberryPiPicoW.DeviceI2CAddresses[0]);
                        }
                        else
                        {
                            List<byte> infoAdrr = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoAdrr.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(100);
                            raspberryPiPicoW.iqs7320a_stream_i2c_read_multi(ICModel.CurrentIC.ReportInterval_ms, listAddress.Select(x => x.ToString("x2")).ToArray(), pico_listlen, infoAdrr.ToArray());
                        }
                        break;
                    case 2:
                        if (raspberryPiPicoW.AmountOfDevices == 1)
                        {
                            List<byte> infoDrop = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoDrop.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            // This single-device call is made without the StopStreaming call and
                            // pause that the other single-device branches make first.
                            raspberryPiPicoW.iqs9320_stream_i2c_read_single(ICModel.CurrentIC.ReportInterval_ms, ConvertToHexStrings(listAddress), pico_listlen, raspberryPiPicoW.DeviceI2CAddresses[0]);
                        }
                        else
                        {
                            List<byte> infoAdrr = new List<byte>();

                            for (int i = 0; i < raspberryPiPicoW.AmountOfDevices; i++)
                            {
                                infoAdrr.Add(raspberryPiPicoW.DeviceI2CAddresses[i]);
                            }
                            raspberryPiPicoW.StopStreaming();
                            System.Threading.Thread.Sleep(100);
                            raspberryPiPicoW.iqs9320_stream_i2c_read_multi(ICModel.CurrentIC.ReportInterval_ms, listAddress.Select(x => x.ToString("x2")).ToArray(), pico_listlen, infoAdrr.ToArray());
                        }
                        break;

                }

                return true;
            }
            else if (TypeOfTool == "DS100")
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Turns each byte into two uppercase hex digits, so 10 becomes "0A"; an empty array gives
        /// an empty result and a null array throws at Length.
        /// </summary>
        public static string[] ConvertToHexStrings(byte[] listAddress)
        {
            string[] hexStrings = new string[listAddress.Length];

            for (int i = 0; i < listAddress.Length; i++)
            {
                byte byteValue = listAddress[i];
                hexStrings[i] = string.Format("{0:X2}", byteValue);
            }

            return hexStrings;
        }

        /// <summary>
        /// Turns each 16-bit value into four uppercase hex digits, high byte first, so 0x1A2B
        /// becomes "1A2B" and 10 becomes "000A", whatever IsLittleEndian_Address says.
        /// </summary>
        public static string[] ConvertToHexStrings(ushort[] listAddress)
        {
            string[] hexStrings = new string[listAddress.Length];

            for (int i = 0; i < listAddress.Length; i++)
            {
                ushort ushortValue = listAddress[i];
                // Masking and shifting split the value into its low and high bytes so each can be
                // formatted as exactly two digits.
                byte lsb = (byte)(ushortValue & 0xFF);
                byte msb = (byte)((ushortValue >> 8) & 0xFF);
                hexStrings[i] = string.Format("{0:X2}{1:X2}", msb, lsb);
            }

            return hexStrings;
        }

        /// <summary>
        /// Forwards the event mode state to CT210 or DS100; other tools get the one-byte fallback.
        /// </summary>
        public byte[] EventMode(CT210_constants.EVENTMODE eventmode_state)
        {
            if (TypeOfTool == "CT210")
                return ct210.EventMode(eventmode_state);
            else if (TypeOfTool == "DS100")
                return ds100.EventMode(eventmode_state);

            return new byte[1];
        }

        /// <summary>
        /// The streaming flag reaches only the CT210; DS100 receives the four-argument form.
        /// </summary>
        public byte[] EventMode(int rdy_usage, int polling_speed, int polling_duration, int polling_window, int enstreaming)
        {
            if (TypeOfTool == "CT210")
                return ct210.EventMode(rdy_usage, polling_speed, polling_duration, polling_window, enstreaming);
            else if (TypeOfTool == "DS100")
                return ds100.EventMode(rdy_usage, polling_speed, polling_duration, polling_window);

            return new byte[1];
        }

        /// <summary>
        /// Four-argument form with the same routing; neither backend receives a streaming flag.
        /// </summary>
        public byte[] EventMode(int rdy_usage, int polling_speed, int polling_duration, int polling_window)
        {
            if (TypeOfTool == "CT210")
                return ct210.EventMode(rdy_usage, polling_speed, polling_duration, polling_window);
            else if (TypeOfTool == "DS100")
                return ds100.EventMode(rdy_usage, polling_speed, polling_duration, polling_window);

            return new byte[1];
        }


        /// <summary>
        /// CT210 only, mapped to its EventMode_ForceComms call with every argument in the same
        /// order.
        /// </summary>
        public byte[] EventMode700_ForceComms(int polling_speed, int polling_duration, int polling_window, byte streaming_enable, byte mode, byte useready, byte forcecommsaddress)
        {
            if (TypeOfTool == "CT210")
                return ct210.EventMode_ForceComms(polling_speed, polling_duration, polling_window, streaming_enable, mode, useready, forcecommsaddress);
            else if (TypeOfTool == "DS100")
                return new byte[1];

            return new byte[1];
        }

        /// <summary>
        /// Non-CT210 tools return 0, which cannot be told apart from a measured value of 0.
        /// </summary>
        public double FreqMeas(CT210_constants.FREQMEAS_CHANNELS freqmeas_channel, CT210_constants.FREQ_MEAS freqmeas_prescalar, double freqmeas_numofcaptures, CT210_constants.FREQMEAS_RAW_AVG freqmeas_raw_avg, double freqmeas_seed)
        {
            if (TypeOfTool == "CT210")
                return ct210.FreqMeas(freqmeas_channel, freqmeas_prescalar, freqmeas_numofcaptures, freqmeas_raw_avg, freqmeas_seed);

            return 0;
        }
        /// <summary>
        /// The same 0 fallback applies to ReadADC and ReadInt16ADC.
        /// </summary>
        public double ReadADC()
        {
            if (TypeOfTool == "CT210")
                return ct210.ReadADC();

            return 0;
        }

        public double ReadInt16ADC()
        {
            if (TypeOfTool == "CT210")
                return ct210.ReadInt16ADC();

            return 0;
        }

        /// <summary>
        /// CT210 only; the timing, output voltage and pin are passed through unchanged.
        /// </summary>
        public byte[] SignalGenPWM(double t_high, double t_low, double vout, int PinNr)
        {
            if (TypeOfTool == "CT210")
                return ct210.SignalGenPWM(t_high, t_low, vout, PinNr);

            return new byte[1];
        }

        /// <summary>
        /// DS200 returns an empty array, length 0, while unsupported tools return a one-byte array,
        /// so length alone does not show whether the colour was sent.
        /// </summary>
        public byte[] setLed(CT210_constants.LED_COLOURS colour)
        {
            if (TypeOfTool == "CT210")
                return ct210.setLed(colour);
            else if (TypeOfTool == "DS200")
            {
                ds200.SetLED(colour);
                return new byte[] { };
            }
            else if (TypeOfTool == "DS100")
                return ds100.setLed(colour);

            return new byte[1];
        }

        /// <summary>
        /// The DAC setup, value and extra-channel methods all go to the CT210 only.
        /// </summary>
        public byte[] SetupDAC(CT210_constants.CHANNEL channel)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetupDAC(channel);

            return new byte[1];
        }

        public byte[] SetDACValue(CT210_constants.CHANNEL channel, double voltage)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetDACValue(channel, voltage);

            return new byte[1];
        }

        public byte[] SetupExtraDAC(CT210_constants.CHANNEL channel)
        {
            if (TypeOfTool == "CT210")
                return ct210.SetupExtraDAC(channel);

            return new byte[1];
        }

        /// <summary>
        /// Non-CT210 tools return 0 here, as in the other numeric reads.
        /// </summary>
        public double ReadExtraDAC(CT210_constants.CHANNEL channel)
        {
            if (TypeOfTool == "CT210")
                return ct210.ReadExtraDAC(channel);

            return 0;
        }

        /// <summary>
        /// CT210 only, as is Reset below.
        /// </summary>
        public byte[] CalibrationStampCheck_serial()
        {
            if (TypeOfTool == "CT210")
                return ct210.CalibrationStampCheck_serial();

            return new byte[1];
        }

        public byte[] Reset()
        {
            if (TypeOfTool == "CT210")
                return ct210.Reset();


            return new byte[1];
        }

        /// <summary>
        /// The DS200-only setup methods do nothing at all for other tools and return no status.
        /// </summary>
        public void SetupI2CPeripheral()
        {
            if (TypeOfTool == "DS200")
                ds200.SetupI2CPeripheral();
        }

        /// <summary>
        /// All five integers are passed through to the DS200 unchanged.
        /// </summary>
        public void SetupDevice(int periph_type, int periph_select, int interrupt_select, int address, int id)
        {
            if (TypeOfTool == "DS200")
                ds200.SetupDevice(periph_type, periph_select, interrupt_select, address, id);
        }

        public void GetBuildInfo()
        {
            if (TypeOfTool == "DS200")
                ds200.GetBuildInfo();
        }

        /// <summary>
        /// DS200 only; for other tools the value is discarded.
        /// </summary>
        public void SetInterrupt(int v)
        {
            if (TypeOfTool == "DS200")
                ds200.SetInterrupt(v);

        }

        public bool life_indicator = true;
        /// <summary>
        /// Four bytes, zero by default, placed in front of every raspberry read result; the array
        /// is shared across calls but only read.
        /// </summary>
        private byte[] preArray = new byte[4];

        #region raspberry pi setup and helper functions

        /// <summary>
        /// Requires InitializeModel to have created raspberryPiPicoW and ICModel.CurrentIC to hold
        /// a loaded document. It chooses PlatformSupport, loads device addresses, stops any stream,
        /// waits 50 ms, then sends SetupDevice, in that order.
        /// </summary>
        public void SetupRaspberryPiPicoW()
        {
            #region Setup Keyboard
            // Both lookups use absolute XPath, and SelectSingleNode returns null when a node is
            // missing, which the checks below rely on.
            var keyboardSetup = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Keyboard");
            var keyboardAddressesSetup = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");

            if (keyboardAddressesSetup != null)
            {
                #region setPlatformSupport
                // The attribute is lowercased, so "IQS7220A" and "iqs7220a" both match; a missing
                // attribute gives null and an unmatched value leaves PlatformSupport at its
                // previous value.
                var ReturnedPlatformSupport = keyboardAddressesSetup.Attributes["PlatformSupport"]?.Value.ToLower();

                if (ReturnedPlatformSupport != null)
                {
                    //  0 = 7220a, 1 = 7320a, 2 = 9320

                    switch (ReturnedPlatformSupport)
                    {
                        case "iqs7220a":
                            PlatformSupport = 0;
                            break; 
                        case "iqs7320a":
                            PlatformSupport = 1;
                            break;
                        case "iqs9320":
                            PlatformSupport = 2;
                            break;
                    }
                }
                #endregion

                // A document with no /IC/Modules/Keyboard/Devices node loads no addresses.
                var deviceCountSpecificNodes = keyboardSetup?.SelectSingleNode("Devices");
                // Keys are child positions in document order: three device nodes give keys 0, 1
                // and 2. Every child node is read this way, so each must carry a DeviceAddress
                // attribute holding hex text, which is narrowed to a byte.
                int i = 0;

                if (deviceCountSpecificNodes != null)
                {
                    foreach (XmlNode node in deviceCountSpecificNodes.ChildNodes)
                    {
                        // Existing keys are kept, so running setup again never replaces addresses
                        // loaded earlier.
                        if (raspberryPiPicoW.DeviceI2CAddresses.ContainsKey(i) == false)
                            raspberryPiPicoW.DeviceI2CAddresses.Add(i, (byte)Convert.ToInt32(node.Attributes["DeviceAddress"].Value, 16));
                        // The counter advances even when a key already exists, so keys stay
                        // aligned with node positions.
                        i++;
                    }
                }
            }

            // Any running stream is stopped and the thread waits 50 ms before the device is
            // configured.
            raspberryPiPicoW.StopStreaming();
            System.Threading.Thread.Sleep(50);

            // If PlatformSupport is none of 0, 1 or 2, no SetupDevice call is made, and neither is
            // one for 0 or 1 when the document has no CTSettings to give the keyboard size.
            switch (PlatformSupport)
            {
                case 0 when keyboardAddressesSetup != null:
                    // int.Parse throws if either attribute is missing or not a whole number; note
                    // that columns are passed before rows to SetupDevice.
                    int rows1 = int.Parse(keyboardAddressesSetup.Attributes["KeyboardSetupRows"]?.Value);
                    int cols1 = int.Parse(keyboardAddressesSetup.Attributes["KeyboardSetupColumns"]?.Value);
                    raspberryPiPicoW.SetupDevice(PlatformSupport, cols1, rows1);
                    return;
                case 1 when keyboardAddressesSetup != null:
                    int rows2 = int.Parse(keyboardAddressesSetup.Attributes["KeyboardSetupRows"]?.Value);
                    int cols2 = int.Parse(keyboardAddressesSetup.Attributes["KeyboardSetupColumns"]?.Value);
                    raspberryPiPicoW.SetupDevice(PlatformSupport, cols2, rows2);
                    return;
                // PlatformSupport 2 needs no keyboard size, so this call is made even when the
                // document has no CTSettings node.
                case 2:
                    raspberryPiPicoW.SetupDevice(PlatformSupport);
                    return;
            }


            #endregion
        }
        #endregion
    }

}
