/*
 * Tests serial tools without hardware. UnconnectedTool builds a DS200 or Pico W without running
 * its constructor and sets only the collections that the reply paths use. Replies are placed in
 * the received-data dictionaries or the raw queue by hand, and the tests then drive the wrapper's
 * I2C read, the Pico's chunk splitting and the DS200 reply wait. Waits that could hang run on a
 * task with a 10 s limit, so a hang fails the test instead of blocking the run.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xunit;

// The tests share the back end's static state: device 1, the scanned ports and the read lengths.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Serial tools with the fields their constructor sets, but no port: opening one names WPF's
    /// MessageBox, which Mono lacks, so the constructor cannot run here.
    /// </summary>
    public static class UnconnectedTool
    {
        public static T Create<T>() where T : SerialComms
        {
            // GetUninitializedObject allocates the object without running any constructor or field
            // initialiser. Every field the tests reach must therefore be set here; all others stay
            // null or zero.
            T tool = (T)FormatterServices.GetUninitializedObject(typeof(T));
            tool.full_message = true;
            tool.CurrentBuffer = new List<byte>();
            tool.rpiqueue = new BlockingCollection<byte[]>();
            tool.message_reply_queue_rpi = new ConcurrentQueue<RPi_Message>();
            tool.DataReceivedDict = new Dictionary<int, DS200_message>();
            tool.DataReceivedDict_Pi = new Dictionary<int, RPi_Message>();
            return tool;
        }
    }

    public class ToolTests
    {
        /// <summary>
        /// The tests pass two spellings of the Pico type, and both are expected to reach the Pico
        /// driver.
        /// </summary>
        private static DeviceWrapper Pico(string typeOfTool)
        {
            RaspberryPiPicoW pico = UnconnectedTool.Create<RaspberryPiPicoW>();
            pico.DeviceI2CAddresses = new Dictionary<int, byte> { { 0, 0x44 } };
            return new DeviceWrapper { TypeOfTool = typeOfTool, raspberryPiPicoW = pico };
        }

        [Fact]
        public void PicoReadThroughTheWrapperReturnsTheReplyAfterFourZeroBytes()
        {
            // Each read waits for the reply with the packet ID it was sent with: 0, then 1.
            DeviceWrapper tool = Pico("raspberry pi pico w");
            // Replies are stored ahead of time, keyed by packet ID, so each read finds its reply
            // without a port.
            tool.raspberryPiPicoW.DataReceivedDict_Pi[0] = new RPi_Message { PACKET_ID = 0, DATA = new byte[] { 0xAB, 0xCD } };
            tool.raspberryPiPicoW.DataReceivedDict_Pi[1] = new RPi_Message { PACKET_ID = 1, DATA = new byte[] { 0x12 } };

            // Example: the two reply bytes 0xAB, 0xCD come back behind four zero bytes, six bytes
            // in all.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0xAB, 0xCD }, tool.I2CRead("10", 2));
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x12 }, tool.I2CRead("10", 1, true));
        }

        [Fact]
        public void PicoReadWithNoReplyGivesUpWithNoAck()
        {
            // The give-up result must be the same for PlatformSupport 0 and 1.
            foreach (int platform in new[] { 0, 1 })
            {
                DeviceWrapper tool = Pico("RaspberryPiPicoW");
                tool.PlatformSupport = platform;

                // The read runs on a task so that a read that never gives up fails the assertion
                // after 10 s instead of blocking.
                Task<byte[]> read = Task.Run(() => tool.I2CRead("10", 2));

                Assert.True(read.Wait(10000), "platform " + platform + " read never returned");
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 14 }, read.Result);
            }
        }

        [Fact]
        public void PicoRepliesAreAllReadFromOneChunkAfterStrayBytes()
        {
            // The queue is static and holds, in order, how many data bytes each reply takes.
            // Clearing it first stops earlier tests' entries from shifting the split.
            SerialComms.AmountOfReadBytesRequested.Clear();
            SerialComms.AmountOfReadBytesRequested.Enqueue(2);
            SerialComms.AmountOfReadBytesRequested.Enqueue(1);
            RaspberryPiPicoW pico = UnconnectedTool.Create<RaspberryPiPicoW>();
            // Trace: the stray 0x00 and 0xEF come before the first 0xCC 0xEF. Packet 5 then takes
            // two data bytes (1, 2) and packet 6 takes one (3), matching the queued lengths 2 and
            // 1.
            pico.rpiqueue.Add(new byte[] { 0x00, 0xEF, 0xCC, 0xEF, 5, 0x30, 0xCC, 0xEF, 1, 2, 0xCC, 0xEF, 6, 0x11, 0xCC, 0xEF, 3 });
            // Marking the queue complete means nothing more can arrive once this one chunk is
            // consumed.
            pico.rpiqueue.CompleteAdding();

            pico.HandleRPIData();

            Assert.Equal(new byte[] { 1, 2 }, pico.DataReceivedDict_Pi[5].DATA);
            Assert.Equal(new byte[] { 3 }, pico.DataReceivedDict_Pi[6].DATA);
            // Every byte of the chunk must be used up, leaving nothing for the next reply.
            Assert.Empty(pico.CurrentBuffer);
        }

        [Fact]
        public void DS200ReplyWaitGivesUpWithTheTimeoutMark()
        {
            DS200 ds200 = UnconnectedTool.Create<DS200>();

            // No reply is stored for 3, so the wait must end on its own.
            Task<byte[]> reply = Task.Run(() => ds200.GetReply(3));

            Assert.True(reply.Wait(10000), "the reply wait never returned");
            // The timeout mark is four bytes with 0b1110 in the second.
            Assert.Equal(new byte[] { 0, 0b1110, 0, 0 }, reply.Result);
        }

        /// <summary>
        /// The expected value is a single zero byte.
        /// </summary>
        [Fact]
        public void DS100WaitForRDYSendsNothing()
        {
            // A DS100 has no wait-for-ready command; the wrapper must not reach its driver.
            Assert.Equal(new byte[1], new DeviceWrapper { TypeOfTool = "DS100" }.WaitForRDY(true));
        }
    }
}
