/*
 * Checks that Gfunc.DESEncrypt alters the text and that Gfunc.DESDecrypt gives it back.
 */
using DataConverter.Core.Common;
using Xunit;

namespace DataConverter.Tests
{
    public class CoreTests
    {
        [Fact]
        public void DesEncryptRoundTripsAndHidesTheText()
        {
            string enc = Gfunc.DESEncrypt("sa123");
            Assert.NotEqual("sa123", enc);
            Assert.Equal("sa123", Gfunc.DESDecrypt(enc));
        }
    }
}
