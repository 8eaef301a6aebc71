using System;
using System.Linq;
using Xunit;

namespace BackEnd.Tests
{
    public class BuildInfoTests
    {
        [Fact]
        public void DeserializeRefusesDataShorterThanABuildInfoRecord()
        {
            Assert.Throws<ArgumentException>(() => DS200_BuildInfo.Deserialize(Enumerable.Repeat((int)'A', 52).ToList()));
        }
    }
}
