/*
 * Without the dongle, initialisation returns false and both decryption calls return an empty
 * string instead of throwing.
 */
using DataConverter.Core.Common;
using Xunit;

namespace DataConverter.Tests
{
    public class IssO2OTests
    {
        [Fact]
        public void WithoutADongleInitFailsAndNothingIsDecrypted()
        {
            Assert.False(IssO2OApi.InitPosApi_ESXN("127.0.0.1", "ShopDb", sql => "55", msg => { }));
            Assert.Equal("", IssO2OApi.MoneyDecrypt("127.0.0.1", "ShopDb", "ABCDEF", false));
            Assert.Equal("", IssO2OApi.of_2021decrypt("127.0.0.1", "ShopDb", "ABCDEF"));
        }
    }
}
