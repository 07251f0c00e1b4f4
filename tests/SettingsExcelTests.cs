using System;
using System.Configuration;
using System.IO;
using DataConverter.Core;
using Xunit;

namespace DataConverter.Tests
{
    public class SettingsExcelTests
    {
        // Config works on the running program's .config; under xunit that is DataConverter.Tests.dll.config.
        // A reload (RefreshSection) stands for the next start of the program.
        [Fact]
        public void ConfigSavesTheConnectionStringIntoTheProgramsConfigAndLoadsItBack()
        {
            string path = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string before = File.ReadAllText(path);
            try
            {
                var config = Config.LoadConfig();
                config.DbConnectionString = "Data Source=shop;Initial Catalog=eShop5;";
                Assert.True(config.SaveConfig());
                ConfigurationManager.RefreshSection("connectionStrings");
                Assert.Equal("Data Source=shop;Initial Catalog=eShop5;", Config.LoadConfig().DbConnectionString);
                Assert.Equal("30", ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None).AppSettings.Settings["TransferSaleHistoryDays"].Value);
            }
            finally
            {
                File.WriteAllText(path, before);
                ConfigurationManager.RefreshSection("connectionStrings");
            }
        }
    }
}
