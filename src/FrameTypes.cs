/*
 * Declares the enums and constants for a frame parser that takes one byte at a time. SerialComms
 * passes each received byte to Frame.Process and acts only when the result is FrameResult.DONE.
 */
namespace BackEnd
{
    /// <summary>
    /// The members follow the order of a frame's fields: the two start bytes, the format, the
    /// addresses, the message fields, the two length bytes, the data and the CRC.
    /// </summary>
    public enum FrameState : byte
    {
        INIT,
        SOF0,
        SOF1,
        FFORMAT,
        ADDR_DST,
        ADDR_SRC,
        MSG_ID,
        MSG_CAT,
        MSG_SUBCAT,
        MSG_DIR,
        MSG_LEN_1,
        MSG_LEN_2,
        DATA,
        CRC
    };
    public enum FrameFormat : byte
    {
        NONE = 0,
        STANDARD_DEPRECIATED = 0x41,
        STANDARD = 0x61,
        EXTENDED = 0x58,
        EXTENDED_UI = 0x5A,
    }

    public static class FRAME
    {
        public const byte DATA_LEN_MAX = 76;

        public const byte ASCII_SOF0 = 0x20; // ' '

        public const byte ASCII_SOF1 = 0x3C; // '<'

        public const ushort CRC_INIT = 0xFFFF;

        public const bool CRC_ENABLED = true;

        public const byte OVERHEAD_STD_LEN = 11;

        public const byte OVERHEAD_XTD_LEN = 27;

        public const byte LEN_MAX = 100;

        public const FrameFormat DFLT_FFORMAT = FrameFormat.STANDARD;

        public const byte FIELD_NONE = 0;

        public const byte DFLT_MSG_ID = 0x0F;

        public const byte DFLT_MSG_CAT = 0x00;

        public const byte DFLT_MSG_SUBCAT = 0x00;

        public const byte DFLT_MSG_DIR = 0x00;
    }

    public enum FrameResult : byte
    {
        NONE,
        BUSY,
        DONE,
        BYTE_ERROR,
        DISCARD_BYTE,
        PTR_ERROR
    };
}
