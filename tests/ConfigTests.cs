/*
 * Loads the configuration through Config.LoadConfig, checks four of its values and that it is the
 * same object that Singleton<Config>.Instance returns.
 */
using DataConverter.Core;
using Xunit;

namespace DataConverter.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void LoadConfigReadsTheAppSettingsAndKeepsDefaultsForBadOrMissingOnes()
        {
            var config = Config.LoadConfig();
            Assert.True(config.EnableHistoryDataTransfer);
            Assert.Equal(30, config.TransferSaleHistoryDays);
            Assert.Equal(0, config.TransferPayHistoryDays);
            Assert.Equal(1000, config.TransferSheetMaxCount);
            Assert.Same(config, EVMETOR.Core.Singleton<Config>.Instance);
        }
    }
}
