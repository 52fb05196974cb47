/*
 * Checks that Common.CompareVersion compares dotted parts as numbers, so 1.10 is newer than 1.9,
 * and that it treats absent trailing parts as 0.
 */
using VallaLin;
using Xunit;

namespace VallaLin.Tests
{
    public class CommonTests
    {
        [Fact]
        public void CompareVersionComparesPartsAsNumbersAndMissingPartsAsZero()
        {
            Assert.Equal(1, Common.CompareVersion("1.10", "1.9"));
            Assert.Equal(-1, Common.CompareVersion("1.9", "1.10"));
            Assert.Equal(0, Common.CompareVersion("1.2", "1.2.0.0"));
            Assert.Equal(-1, Common.CompareVersion("1.2", "1.2.0.1"));
        }
    }
}
