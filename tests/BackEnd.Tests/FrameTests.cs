/*
 * Tests Frame's byte-at-a-time parser against frames built by Frame.BuildMsg, and DS200_parse on a
 * whole frame. Every frame uses fixed destination and source addresses, message id 0x2A,
 * subcategory 0x01 and direction 0x05. Each frame is fed through a Frame parser, and the test
 * checks the per-byte results and the fields the parser exposes afterwards. The cases are an empty
 * payload, recovery after a corrupt frame, a zero category, extended addressing and the LEN_MAX
 * limit in BuildMsg.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BackEnd.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Feeds the bytes one at a time, as HandleDS200BufferData does, and returns each result.
        /// </summary>
        private static List<FrameResult> Feed(Frame parser, byte[] bytes)
        {
            // Every byte before the final one is expected to give NONE, and the final byte DONE.
            return bytes.Select(parser.Process).ToList();
        }

        private static byte[] Build(FrameFormat format, byte category, byte[] data)
        {
            // The destination address comes first and the source address second, as the
            // extended-frame test checks.
            return new Frame().BuildMsg(format, 0x0102030405060708, 0x1112131415161718, 0, 0x2A, category, 0x01, 0x05, data, true);
        }

        [Fact]
        public void ReplyFrameRoundTripsThroughProcessAndParse()
        {
            // Reply payload: type, status, identifier 7, peripheral type and select, timestamp,
            // register 0x1234 little-endian, then two data bytes.
            byte[] payload = { 2, 0, 7, 5, 0, 1, 0, 0, 0, 0x34, 0x12, 0, 0, 0xAB, 0xCD };
            byte[] msg = Build(FrameFormat.STANDARD, 0x02, payload);
            var parser = new Frame();

            List<FrameResult> results = Feed(parser, msg);

            Assert.Equal(FrameResult.DONE, results.Last());
            Assert.All(results.Take(results.Count - 1), r => Assert.Equal(FrameResult.NONE, r));
            Assert.Equal(0x2A, parser._msg_id_counter);
            Assert.Equal(0x02, parser._msg_cat);
            Assert.Equal(0x01, parser._msg_subcat);
            Assert.Equal(0x05, parser._msg_dir);
            // Only the first _data_len bytes of _data_buf hold this frame's payload.
            Assert.Equal(payload, parser._data_buf.Take(parser._data_len).ToArray());

            var parsed = new DS200_parse(msg);
            // MSG_LENGTH counts only the payload (15 bytes here), not the framing.
            Assert.Equal(payload.Length, parsed.MSG_LENGTH);
            Assert.Equal(7, parsed.MSG._identifier);
            // The payload bytes 0x34, 0x12 are read little-endian, giving 0x1234.
            Assert.Equal(0x1234, parsed.MSG._register_value);
            // The two bytes after the fixed reply fields become _data_buffer.
            Assert.Equal(new byte[] { 0xAB, 0xCD }, parsed.MSG._data_buffer);
        }

        [Fact]
        public void FrameWithNoPayloadIsRead()
        {
            byte[] msg = Build(FrameFormat.STANDARD, 0x04, new byte[0]);
            var parser = new Frame();

            Assert.Equal(FrameResult.DONE, Feed(parser, msg).Last());
            Assert.Equal(0, parser._data_len);
        }

        [Fact]
        public void WrongCrcGivesNoFrameAndTheNextFrameIsStillRead()
        {
            byte[] good = Build(FrameFormat.STANDARD, 0x02, new byte[] { 1, 2, 3 });
            byte[] bad = (byte[])good.Clone();
            // Inverting every bit of the last byte makes the frame fail its check.
            bad[bad.Length - 1] ^= 0xFF;
            var parser = new Frame();

            Assert.DoesNotContain(FrameResult.DONE, Feed(parser, bad));
            // The same parser is reused, so the bad frame must leave no state that stops the good
            // one from completing.
            Assert.Equal(FrameResult.DONE, Feed(parser, good).Last());
        }

        [Fact]
        public void ZeroCategoryIsDiscarded()
        {
            byte[] msg = Build(FrameFormat.STANDARD, 0x00, new byte[] { 1, 2, 3 });

            // With category 0 no byte ever gives DONE, even though the frame is otherwise well
            // formed.
            Assert.DoesNotContain(FrameResult.DONE, Feed(new Frame(), msg));
        }

        [Fact]
        public void ExtendedFrameCarriesBothAddresses()
        {
            byte[] msg = Build(FrameFormat.EXTENDED, 0x02, new byte[] { 9 });
            var parser = new Frame();

            Assert.Equal(FrameResult.DONE, Feed(parser, msg).Last());
            Assert.Equal(FrameFormat.EXTENDED, parser._fformat);
            // A completed extended frame exposes both addresses as 64-bit values.
            Assert.Equal(0x0102030405060708UL, parser._address_dst);
            Assert.Equal(0x1112131415161718UL, parser._address_src);
            Assert.Equal(9, parser._data_buf[0]);
        }

        [Fact]
        public void BuildMsgRefusesMessagesOverTheLengthLimit()
        {
            // Example: a payload of LEN_MAX − OVERHEAD_STD_LEN bytes makes a frame exactly LEN_MAX
            // long. One byte more, and BuildMsg returns an empty array instead of throwing.
            Assert.Equal(FRAME.LEN_MAX, Build(FrameFormat.STANDARD, 0x02, new byte[FRAME.LEN_MAX - FRAME.OVERHEAD_STD_LEN]).Length);
            Assert.Empty(Build(FrameFormat.STANDARD, 0x02, new byte[FRAME.LEN_MAX - FRAME.OVERHEAD_STD_LEN + 1]));
        }
    }
}
