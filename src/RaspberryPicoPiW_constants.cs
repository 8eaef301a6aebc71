/*
 * Defines a device selector and command codes as nested enums. Command values are banded by their
 * high nibble: 0x0 for general commands, then 0x1, 0x2, 0x3 and 0x4 for the four device groups, so
 * no code repeats across enums and the high nibble shows which group a code belongs to.
 */
namespace BackEnd
{
    public class RaspberryPicoPiW_constants
    {        
        /// <summary>
        /// Devices are numbered 0 to 3 in the same order as the command bands 0x10 to 0x40.
        /// </summary>
        public enum DEVICE_SELECT
        {
            DEVICE_IQS7220A = 0,
            DEVICE_IQS7320A = 1,
            DEVICE_IQS9320_I2C = 2,
            DEVICE_IQS9320_KS = 3
        }

        /// <summary>
        /// General commands occupy 0x00 to 0x02, below every device band.
        /// </summary>
        public enum GENERAL_COMMANDS
        {
            CMD_SETUP = 0x00,
            CMD_STOP_STREAMING = 0x01,
            CMD_STOP_SERIAL_COMMS = 0x02
        }

        /// <summary>
        /// Band 0x10 to 0x17: a KS command, single and multi I2C reads and writes, and three
        /// streaming variants.
        /// </summary>
        public enum IQS7220A_COMMANDS
        {        
            CMD_IQS7220A_KS = 0x10,
            CMD_IQS7220A_I2C_READ_SINGLE = 0x11,
            CMD_IQS7220A_I2C_WRITE_SINGLE = 0x12,
            CMD_IQS7220A_I2C_READ_MULTI = 0x13,
            CMD_IQS7220A_I2C_WRITE_MULTI = 0x14,
            CMD_IQS7220A_STREAM_KS = 0x15,
            CMD_IQS7220A_STREAM_I2C_READ_SINGLE = 0x16,
            CMD_IQS7220A_STREAM_I2C_READ_MULTI = 0x17
        }

        /// <summary>
        /// Band 0x20 to 0x29 is the only one with autonomous and standby mode codes besides the KS,
        /// I2C and streaming commands.
        /// </summary>
        public enum IQS7320A_COMMANDS
        {     
            CMD_IQS7320A_KS = 0x20,
            CMD_IQS7320A_I2C_READ_SINGLE = 0x21,
            CMD_IQS7320A_I2C_WRITE_SINGLE = 0x22,
            CMD_IQS7320A_I2C_READ_MULTI = 0x23,
            CMD_IQS7320A_I2C_WRITE_MULTI = 0x24,
            CMD_IQS7320A_AUTONOMOUS_MODE = 0x25,
            CMD_IQS7320A_STANDBY_MODE = 0x26,
            CMD_IQS7320A_STREAM_KS = 0x27,
            CMD_IQS7320A_STREAM_I2C_READ_SINGLE = 0x28,
            CMD_IQS7320A_STREAM_I2C_READ_MULTI = 0x29
        }

        /// <summary>
        /// Band 0x30 to 0x35 holds only I2C and I2C streaming commands, with no KS command.
        /// </summary>
        public enum IQS9320_I2C_COMMANDS
        {        
            CMD_IQS9320_I2C_READ_SINGLE = 0x30,
            CMD_IQS9320_I2C_WRITE_SINGLE = 0x31,
            CMD_IQS9320_I2C_READ_MULTI = 0x32,
            CMD_IQS9320_I2C_WRITE_MULTI = 0x33,
            CMD_IQS9320_STREAM_I2C_READ_SINGLE = 0x34,
            CMD_IQS9320_STREAM_I2C_READ_MULTI = 0x35
        }

        /// <summary>
        /// Band 0x40 to 0x48 adds a standby code between the I2C writes and the streaming commands.
        /// </summary>
        public enum IQS9320_KS_COMMANDS
        {        
            CMD_IQS9320_KS = 0x40,
            CMD_IQS9320_KS_I2C_READ_SINGLE = 0x41,
            CMD_IQS9320_KS_I2C_WRITE_SINGLE = 0x42,
            CMD_IQS9320_KS_I2C_READ_MULTI = 0x43,
            CMD_IQS9320_KS_I2C_WRITE_MULTI = 0x44,
            CMD_IQS9320_KS_STANDBY = 0x45,
            CMD_IQS9320_KS_STREAM_KS = 0x46,
            CMD_IQS9320_KS_STREAM_I2C_READ_SINGLE = 0x47,
            CMD_IQS9320_KS_STREAM_I2C_READ_MULTI = 0x48
        }
    }
}
