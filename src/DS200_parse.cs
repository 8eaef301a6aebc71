/*
 * Splits a received frame at fixed offsets, matching the STANDARD layout that Frame.BuildMsg
 * writes: seven single header bytes, a little-endian payload length at offsets 7 and 8, that many
 * payload bytes from offset 9, then two trailing CRC bytes. The payload is passed on to
 * DS200_message for field decoding.
 */
using System;
using System.Linq;

namespace BackEnd
{
    public class DS200_parse
    {
        public byte START_BYTE_0 { get; set; }
        public byte START_BYTE_1 { get; set; }
        public byte FRAME_FORMAT { get; set; }
        public byte[] ADDRESS_DEST { get; set; }
        public byte[] ADDRESS_SRC { get; set; }
        public byte SRC_DEV_TYPE { get; set; }
        public byte MSG_ID { get; set; }
        public byte MSG_CATEGORY { get; set; }
        public byte MSG_SUB_CATEGORY { get; set; }
        public byte MSG_DIR { get; set; }
        public UInt16 MSG_LENGTH { get; set; }
        public byte[] MSG_DATA { get; set; }
        public DS200_message MSG { get; set; }
        public byte CRC_1 { get; set; }
        public byte CRC_2 { get; set; }

        public DS200_parse(byte[] data)
        {
            START_BYTE_0 = data[0];
            START_BYTE_1 = data[1];
            FRAME_FORMAT = data[2];
            MSG_ID = data[3];
            MSG_CATEGORY = data[4];
            MSG_SUB_CATEGORY = data[5];
            MSG_DIR = data[6];
            // Low byte first, so data[7] = 0x14 and data[8] = 0x00 give 20.
            MSG_LENGTH = (ushort)((data[8] << 8) | (data[7]));
            MSG_DATA = data.ToList().GetRange(9, MSG_LENGTH).ToArray();
            MSG = new DS200_message(MSG_DATA, MSG_LENGTH);
            // The CRC bytes sit right after the payload, at 29 and 30 for a 20-byte payload; data
            // shorter than 11 + MSG_LENGTH makes GetRange or this indexing throw.
            CRC_1 = data[9 + MSG_LENGTH];
            CRC_2 = data[10 + MSG_LENGTH];
        }
    }
}
