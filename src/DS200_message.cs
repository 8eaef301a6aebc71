/*
 * Unpacks a payload at fixed offsets: single-byte fields at offsets 0 to 4, two 32-bit
 * little-endian values at 5 to 8 and 9 to 12, and the bytes from offset 13 up to msg_length copied
 * into a separate data buffer.
 */
namespace BackEnd
{
    public class DS200_message
    {
        public int _transaction_type { get; set; }
        public int _status { get; set; }
        public int _identifier { get; set; }
        public int _peripheral_type { get; set; }
        public int _peripheral_select { get; set; }
        public int _timestamp { get; set; }
        public int _register_value { get; set; }
        public byte[] _data_buffer { get; set; }
        public int _length { get; set; }

        public DS200_message(byte[] data, ushort msg_length)
        {
            _transaction_type = data[0];
            _status = data[1];
            _identifier = data[2];
            _peripheral_type = data[3];
            _peripheral_select = data[4];
            _timestamp = (data[8] << 24) | (data[7] << 16) | (data[6] << 8) | (data[5]);
            _register_value = (data[12] << 24) | (data[11] << 16) | (data[10] << 8) | (data[9]);
            // The 13 header bytes are excluded, so msg_length 20 leaves a 7-byte buffer;
            // msg_length below 13 gives a negative size and the allocation throws.
            _length = msg_length - 13;     
            int d_length = msg_length - 13;
            _data_buffer = new byte[d_length];

            System.Buffer.BlockCopy(data, 13, _data_buffer, 0, d_length);
        }
    }
}
