namespace BackEnd
{
    /// <summary>
    /// The constants the CT210, DS100, DS200 and DeviceWrapper drivers name. Each enum holds only
    /// the members these files use; callers pass other values through.
    /// </summary>
    public class CT210_constants
    {
        /// <summary>
        /// Op-codes in byte 0 of a report. DS100 sends the same op-codes for the commands it
        /// shares with CT210.
        /// </summary>
        public enum FUNCTION_IDS
        {
            FUNCID_SetICType = 0x01,
            FUNCID_PowerOn = 0x02,
            FUNCID_PowerOff = 0x03,
            FUNCID_TestMode = 0x04,
            FUNCID_Setup_Comms = 0x05,
            FUNCID_SetFixRef = 0x06,
            FUNCID_SetOutput = 0x07,
            FUNCID_GetFWversion = 0x09,
            FUNCID_CommsRead = 0x0A,
            FUNCID_CommsWrite = 0x0B,
            FUNCID_StreamingReset = 0x0D,
            FUNCID_I2C_Config = 0x0F,
            FUNCID_ReadIO = 0x10,
            FUNCID_WriteIO = 0x11,
            FUNCID_I2CRead = 0x12,
            FUNCID_STOPBIT_Control = 0x13,
            FUNCID_SStreamingSetLen = 0x14,
            FUNCID_SStreamingLoad = 0x15,
            FUNCID_EventMode = 0x1A,
            FUNCID_LED = 0xC1,
            FUNCID_GetMCUid = 0xFB,

            // The op-codes below are not known from these files: they are given distinct values
            // that no other command here uses.
            FUNCID_ChangeToDFU = 0x20,
            FUNCID_Enable_PWM_Pulses = 0x21,
            FUNCID_PWM = 0x22,
            FUNCID_settream = 0x23,
            FUNCID_UARTWRITE = 0x24,
            FUNCID_UARTstart_streaming = 0x25,
            FUNCID_WAITRDY = 0x26,
            FUNCID_FREQ = 0x27,
            FUNCID_READADC = 0x28,
            FUNCID_DAC_Write = 0x29,
            FUNCID_ExtraDAC = 0x2A,
            FUNCID_ExtraWRADC = 0x2B,
            FUNCID_Stamp_Check = 0x2C
        }

        public enum IC_TYPE { }

        public enum COMMS_TYPE { }

        public enum COMMS_SPEED
        {
            CommsSpeed_Medium
        }

        public enum I2C_TYPE
        {
            I2CType_Ready_Active_High
        }

        public enum I2C_PULLUP
        {
            I2CPullUps_Disabled
        }

        public enum I2C_RDYPIN { }

        public enum I2C_STOP { }

        public enum I2C_POLL { }

        public enum I2C_FASTLEVELSHIFTERS { }

        public enum I2C_PORTNUM { }

        public enum I2C_ADDRSIZE
        {
            I2CAddressSize_7Bit
        }

        public enum IO_NR
        {
            IONr2 = 2,
            IONr10 = 10
        }

        public enum IO_STATE
        {
            IOState_LOW,
            IOState_HIGH
        }

        public enum STOPBIT_CONTROL { }

        public enum PWM { }

        public enum EVENTMODE { }

        public enum FREQMEAS_CHANNELS { }

        public enum FREQ_MEAS { }

        public enum FREQMEAS_RAW_AVG { }

        public enum LED_COLOURS { }

        public enum CHANNEL { }
    }
}
