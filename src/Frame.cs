/*
 * Builds and parses a frame made of two start bytes, a format byte, two 8-byte big-endian
 * addresses (extended formats only), four header bytes, a 16-bit little-endian length, the payload
 * and a little-endian CRC-16. BuildMsg produces a whole frame in one call. Process consumes one
 * received byte per call, keeping its progress in private fields, and returns DONE when the last
 * CRC byte arrives and matches. After DONE the public fields hold the frame until the next call
 * resets them, so a caller must read them before feeding another byte.
 */
using System;
using System.Collections.Generic;

namespace BackEnd
{
    public class Frame
    {
        /// <summary>
        /// Current parser step; every rejection or completed frame sets it back to INIT.
        /// </summary>
        private FrameState _state;
        public FrameFormat _fformat;
        public UInt64 _address_dst;
        public UInt64 _address_src;
        /// <summary>
        /// Shared position counter for the address, data and CRC steps; each of those steps expects
        /// it to be 0 on entry and resets it to 0 on leaving.
        /// </summary>
        private int _frame_i;
        public byte _msg_id_counter;
        public byte _msg_cat;
        public byte _msg_subcat;
        public byte _msg_dir;
        public UInt16 _data_len;
        public byte[] _data_buf;
        public UInt16 _crc;
        private UInt16 _crc_calc;
        private bool ProcessBusy = false;
        private bool _crc_enabled = true;

        public Frame()
        {
        }

        /// <summary>
        /// With dflt true, the format and header bytes are preset from FRAME defaults; otherwise
        /// every field keeps its type default.
        /// </summary>
        public Frame(bool dflt)
        {
            if (dflt)
            {
                _fformat = FrameFormat.STANDARD;
                _msg_id_counter = FRAME.DFLT_MSG_ID;
                _msg_cat = FRAME.DFLT_MSG_CAT;
                _msg_subcat = FRAME.DFLT_MSG_SUBCAT;
                _msg_dir = FRAME.DFLT_MSG_DIR;
            }
        }
        /// <summary>
        /// Shifts one byte into a CRC-16 with polynomial 0x1021, most significant bit first. The
        /// byte is XORed into the high half, and each of eight left shifts XORs in 0x1021 when the
        /// bit shifted out was set. For example, byte 0x01 on 0 ends as 0x1021. Feeding bytes in
        /// order with the running value carries the checksum across a frame.
        /// </summary>
        public UInt16 PropCrcByte(byte data, UInt16 init)
        {
            UInt16 c = init;

            c ^= (UInt16)(data << 8);
            for (int i = 0; i < 8; i++)
            {
                if ((c & 0x8000) > 0)
                {
                    c = (UInt16)((c << 1) ^ 0x1021);
                }
                else
                {
                    c = (UInt16)(c << 1);
                }
            }
            return c;
        }

        public byte[] BuildMsg(FrameFormat fformat, UInt64 address_dst, UInt64 address_src, byte dev_typ, byte msg_id_counter, byte msg_cat, byte msg_subcat, byte msg_dir, byte[] data, bool crc_enabled)
        {
            int bytes_initial = 0;
            UInt16 crc;
            byte j;
            byte k;
            byte len;
            int msg_n = 0;
            byte HI;
            byte LO;

            // Total size is the format's overhead plus the payload; an unknown format or a size
            // above FRAME.LEN_MAX returns an empty array, not a frame.
            if (fformat == FrameFormat.STANDARD)
            {
                bytes_initial = FRAME.OVERHEAD_STD_LEN + data.Length;
            }
            else if ((fformat == FrameFormat.EXTENDED) | (fformat == FrameFormat.EXTENDED_UI))
            {
                bytes_initial = FRAME.OVERHEAD_XTD_LEN + data.Length;
            }
            else
            {
                bytes_initial = 0;
            }

            if ((bytes_initial == 0) | (bytes_initial > FRAME.LEN_MAX))
            {
                return new byte[0];
            }

            byte[] msg = new byte[bytes_initial];


            msg[msg_n++] = FRAME.ASCII_SOF0;
            msg[msg_n++] = FRAME.ASCII_SOF1;
            msg[msg_n++] = (byte)fformat;
            if (fformat != FrameFormat.STANDARD)
            {
                // Addresses go out most significant byte first: k = 0 takes bits 63 to 56 and k =
                // 7 takes bits 7 to 0.
                for (k = 0; k < 8; k++)
                {
                    j = (byte)((address_dst >> ((7 - k) * 8)) & 255);
                    msg[msg_n++] = j;
                }
                for (k = 0; k < 8; k++)
                {
                    j = (byte)((address_src >> ((7 - k) * 8)) & 255);
                    msg[msg_n++] = j;
                }
            }
            msg[msg_n++] = msg_id_counter;
            msg[msg_n++] = msg_cat;
            msg[msg_n++] = msg_subcat;
            msg[msg_n++] = msg_dir;
            len = (byte)data.Length;
            LO = (byte)(len & 0xFF);
            HI = (byte)((len >> 8) & 0xFF);
            msg[msg_n++] = LO;
            msg[msg_n++] = HI;
            data.CopyTo(msg, msg_n);
            msg_n += len;

            // The CRC covers every byte written so far, start bytes through payload, and is
            // appended low byte first, the order Process reassembles it in.
            crc = FRAME.CRC_INIT;
            for (int m = 0; m < msg_n; m++)
            {
                crc = PropCrcByte(msg[m], crc);
            }
            HI = (byte)((crc >> 8) & 0xFF);
            LO = (byte)((crc >> 0) & 0xFF);

            msg[msg_n++] = LO;
            msg[msg_n++] = HI;

            return msg;
        }

        /// <summary>
        /// Advances the parser by one byte and returns NONE on every byte except the final matching
        /// CRC byte, which returns DONE.
        /// </summary>
        public FrameResult Process(byte b)
        {
            FrameResult frame_result = FrameResult.NONE;

            // The reset happens in the same call as the byte that caused it, and control falls
            // through to the SOF0 test, so that byte is still checked as a start byte.
            if (_state == FrameState.INIT)
            {
                _fformat = FrameFormat.NONE;
                _address_dst = 0;
                _address_src = 0;
                _frame_i = 0;
                _msg_id_counter = 0;
                _msg_cat = 0;
                _msg_subcat = 0;
                _msg_dir = 0;
                _data_len = 0;
                _data_buf = new byte[1024];
                _crc = 0;
                _crc_calc = FRAME.CRC_INIT;

                frame_result = FrameResult.NONE;
                _state = FrameState.SOF0;
            }

            if (_state == FrameState.SOF0)
            {
                if (b == FRAME.ASCII_SOF0)
                {
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    _state = FrameState.SOF1;
                }
                else
                {
                    // Unrecognised character
                    frame_result = FrameResult.NONE;
                    _state = FrameState.INIT;
                }
            }
            else if (_state == FrameState.SOF1)
            {
                if (b == FRAME.ASCII_SOF1)
                {
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    _state = FrameState.FFORMAT;
                }
                else
                {
                    // Unrecognised character
                    frame_result = FrameResult.NONE;
                    // A mismatch here returns to INIT without rechecking this byte, so the next
                    // byte begins the search for a start byte.
                    _state = FrameState.INIT;
                }
            }
            else if (_state == FrameState.FFORMAT)
            {
                // The format byte picks the path: STANDARD goes straight to MSG_ID, while both
                // extended formats read 16 address bytes first.
                if (b == (byte)FrameFormat.STANDARD)
                {
                    _fformat = FrameFormat.STANDARD;
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    _state = FrameState.MSG_ID;
                }
                else if (b == (byte)FrameFormat.EXTENDED)
                {
                    _fformat = FrameFormat.EXTENDED;
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    _state = FrameState.ADDR_DST;
                }
                else if (b == (byte)FrameFormat.EXTENDED_UI)
                {                    
                    _fformat = FrameFormat.EXTENDED_UI;
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    _state = FrameState.ADDR_DST;
                }
                else
                {
                    // Unrecognised character
                    frame_result = FrameResult.NONE;
                    _state = FrameState.INIT;
                }
            }
            else if (_state == FrameState.ADDR_DST)
            {
                UInt64 v = 0;

                // Byte k lands at shift (7 − k) * 8, so the first byte received is the most
                // significant; the third byte (k = 2) fills bits 47 to 40. The |= relies on INIT
                // having cleared the address.
                if (_frame_i <= 7)
                {
                    v = ((UInt64)b) << ((7 - _frame_i) * 8);
                    _frame_i++;
                    _address_dst |= v;

                    _crc_calc = PropCrcByte(b, _crc_calc);
                }

                if (_frame_i > 7)
                {
                    _frame_i = 0;
                    frame_result = FrameResult.NONE;
                    _state = FrameState.ADDR_SRC;
                }
            }
            else if (_state == FrameState.ADDR_SRC)
            {
                UInt64 v = 0;

                if (_frame_i <= 7)
                {
                    v = ((UInt64)b) << ((7 - _frame_i) * 8);
                    _frame_i++;
                    _address_src |= v;
                    _crc_calc = PropCrcByte(b, _crc_calc);
                }
                if (_frame_i > 7)
                {
                    _frame_i = 0;
                    frame_result = FrameResult.NONE;
                    _state = FrameState.MSG_ID;
                }
            }
            else if (_state == FrameState.MSG_ID)
            {
                _msg_id_counter = b;
                _crc_calc = PropCrcByte(b, _crc_calc);
                frame_result = FrameResult.NONE;
                _state = FrameState.MSG_CAT;
            }
            else if (_state == FrameState.MSG_CAT)
            {
                _msg_cat = b;
                // A zero category, subcategory or direction abandons the frame, so these three
                // header bytes must be non-zero.
                if (_msg_cat != 0)
                {
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    _state = FrameState.MSG_SUBCAT;
                }
                else
                {
                    frame_result = FrameResult.NONE;
                    _state = FrameState.INIT;
                }
            }
            else if (_state == FrameState.MSG_SUBCAT)
            {
                _msg_subcat = b;
                if (_msg_subcat != 0)
                {
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    _state = FrameState.MSG_DIR;
                }
                else
                {
                    frame_result = FrameResult.NONE;
                    _state = FrameState.INIT;
                }
            }
            else if (_state == FrameState.MSG_DIR)
            {
                _msg_dir = b;
                if (_msg_dir != 0)
                {
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    _state = FrameState.MSG_LEN_1;
                }
                else
                {
                    frame_result = FrameResult.NONE;
                    _state = FrameState.INIT;
                }
            }
            else if (_state == FrameState.MSG_LEN_1)
            {
                // Length comes low byte first: 0x10 then 0x00 gives 16.
                _data_len = (byte)(b & 255);
                _crc_calc = PropCrcByte(b, _crc_calc);
                frame_result = FrameResult.NONE;
                _state = FrameState.MSG_LEN_2;
            }
            else if (_state == FrameState.MSG_LEN_2)
            {
                _data_len |= (UInt16)((b & 255) << 8);
                // The length is checked against the 1024-byte buffer allocated at INIT; a longer
                // declared payload drops the frame before any data is stored.
                if (_data_len <= _data_buf.Length)
                {
                    _crc_calc = PropCrcByte(b, _crc_calc);
                    frame_result = FrameResult.NONE;
                    // With no payload the next byte is already the first CRC byte.
                    _state = _data_len == 0 ? FrameState.CRC : FrameState.DATA;
                }
                else
                {
                    frame_result = FrameResult.NONE;
                    _state = FrameState.INIT;
                }
            }
            else if (_state == FrameState.DATA)
            {
                // Payload bytes are stored from index 0 and added to the CRC; after _data_len
                // bytes the counter resets and the CRC step begins.
                if (_frame_i < _data_len)
                {
                    _data_buf[_frame_i] = b;
                    _frame_i++;
                    _crc_calc = PropCrcByte(b, _crc_calc);
                }
                if (_frame_i >= _data_len)
                {
                    _frame_i = 0;
                    frame_result = FrameResult.NONE;
                    _state = FrameState.CRC;
                }
            }
            else if (_state == FrameState.CRC)
            {
                UInt16 v = 0;

                // The received CRC is little-endian: the first byte fills bits 0 to 7 and the
                // second bits 8 to 15, so 0x34 then 0x12 gives 0x1234.
                if (_frame_i <= 1)
                {
                    v = b;
                    v <<= (_frame_i * 8);
                    _frame_i++;
                    _crc |= v;
                }

                if (_frame_i > 1)
                {
                    // A mismatch yields NONE and a return to INIT, so a corrupted frame is dropped
                    // without any distinct result.
                    if ((_crc_calc == _crc) || !_crc_enabled)
                    {
                        frame_result = FrameResult.DONE;
                    }
                    else
                    {
                        frame_result = FrameResult.NONE;
                    }
                    _state = FrameState.INIT;
                }
            }
            return frame_result;
        }
    }
}
