/*
 * Checks that DS200_BuildInfo.Deserialize reads a record of fixed-width, NUL-padded text fields
 * plus a count, stores it on device 1's DS200, and refuses input that is too short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace BackEnd.Tests
{
    public class BuildInfoTests
    {
        /// <summary>
        /// Example: Field("v1.4.2", 12) gives the six character codes followed by six zeros.
        /// </summary>
        private static IEnumerable<int> Field(string text, int width)
        {
            return Encoding.UTF8.GetBytes(text.PadRight(width, '\0')).Select(b => (int)b);
        }

        [Fact]
        public void DeserializeGivesDeviceOneTheBuildInfo()
        {
            DS200 ds200 = UnconnectedTool.Create<DS200>();
            DeviceDictionary.AddDevDict(1, new DeviceWrapper { TypeOfTool = "DS200", ds200 = ds200 });
            try
            {
                // The fields are 12, 8, 16 and 16 values of text, then one count value, 53 values
                // in all. The count 12 is expected back as the string "12".
                List<int> data = Field("v1.4.2", 12).Concat(Field("9f3a1c2e", 8)).Concat(Field("2026-11-30 14:05", 16))
                    .Concat(Field("release", 16)).Concat(new[] { 12 }).ToList();

                DS200_BuildInfo.Deserialize(data);

                Assert.Equal("v1.4.2", ds200.buildInfo.Gittag);
                Assert.Equal("9f3a1c2e", ds200.buildInfo.CommitHash);
                Assert.Equal("2026-11-30 14:05", ds200.buildInfo.BuildDateTime);
                Assert.Equal("release", ds200.buildInfo.BuildName);
                Assert.Equal("12", ds200.buildInfo.CommitsAhead);
            }
            finally
            {
                // Clears device 1 so that later tests do not see this DS200.
                DeviceDictionary.AddDevDict(1, null);
            }
        }

        [Fact]
        public void DeserializeRefusesDataShorterThanABuildInfoRecord()
        {
            // 52 values is one fewer than the 53-value record built above.
            Assert.Throws<ArgumentException>(() => DS200_BuildInfo.Deserialize(Enumerable.Repeat((int)'A', 52).ToList()));
        }
    }
}
