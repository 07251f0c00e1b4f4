/*
 * Holds the application's database connection string and history-transfer settings, read from the
 * executable's configuration file into one shared instance. LoadConfig reuses the instance held by
 * Singleton<Config> or creates one, lays values from connectionStrings and appSettings over it,
 * and stores it back. SaveConfig writes only the connection string to the file. A value that is
 * missing or malformed in the file leaves its property as it was, except for the two that are
 * given explicit defaults.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using EVMETOR.Core;

namespace DataConverter.Core
{
    [Serializable]
    public class Config
    {
        /// <summary>
        /// Name of the connection-string entry that LoadConfig reads and SaveConfig writes.
        /// </summary>
        public const string DB_CONFIG_KEY = "default";

        public string DbConnectionString { get; set; }

        public IList<MenuItem> SystemMenus { get; set; }

        /// <summary>
        /// 是否开启历史数据转换
        /// </summary>
        public bool EnableHistoryDataTransfer { get; set; }

        /// <summary>
        /// 转换客人历史数据（默认为180天历史数据，依配置）
        /// </summary>
        public int TransferCustomerHistoryDays { get; set; }

        /// <summary>
        /// 转换销售历史数据（默认为90天历史数据，依配置）
        /// </summary>
        public int TransferSaleHistoryDays { get; set; }

        /// <summary>
        /// 转换销售支付历史数据（默认为90天历史数据，依配置）
        /// </summary>
        public int TransferPayHistoryDays { get; set; }

        /// <summary>
        /// 转换会员积分历史数据（默认为90天历史数据，依配置）
        /// </summary>
        public int TransferMemberScoreHistoryDays { get; set; }

        /// <summary>
        /// 转换会员储值历史数据（默认为90天历史数据，依配置）
        /// </summary>
        public int TransferMemberAmountHistoryDays { get; set; }

        /// <summary>
        /// 是否转换历史会员流水全量
        /// </summary>
        public bool IsTransferMemberHistoryFlowAll { get; set; }

        /// <summary>
        /// 最大单据数量 0 表示不限数量
        /// </summary>
        public int TransferSheetMaxCount { get; set; }

        /// <summary>
        /// Private, so within the shown code an instance is only ever created by LoadConfig.
        /// </summary>
        private Config()
        {
        }

        public static Config LoadConfig()
        {
            // An existing shared instance is reused, so properties not overwritten below keep
            // their earlier values across reloads.
            var config = Singleton<Config>.Instance;
            if (config == null)
            {
                config = new Config();
            }
            // The name match is case-sensitive; without a "default" entry, DbConnectionString
            // keeps its previous value, which is null on a new instance.
            if (ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>().Any(x => x.Name.Equals(DB_CONFIG_KEY)))
            {
                config.DbConnectionString = ConfigurationManager.ConnectionStrings[DB_CONFIG_KEY].ConnectionString;
            }
            if (ConfigurationManager.AppSettings.AllKeys.Contains("EnableHistoryDataTransfer"))
            {
                config.EnableHistoryDataTransfer = ConfigurationManager.AppSettings["EnableHistoryDataTransfer"].IsTrue();
            }
            // Each day count is applied only when the key exists and IsInt accepts its value;
            // otherwise the property keeps its value, which is 0 on a freshly created Config.
            if (ConfigurationManager.AppSettings.AllKeys.Contains("TransferCustomerHistoryDays") && ConfigurationManager.AppSettings["TransferCustomerHistoryDays"].IsInt())
            {
                config.TransferCustomerHistoryDays = ConfigurationManager.AppSettings["TransferCustomerHistoryDays"].TryConvert(true, 180);
            }
            if (ConfigurationManager.AppSettings.AllKeys.Contains("TransferSaleHistoryDays") && ConfigurationManager.AppSettings["TransferSaleHistoryDays"].IsInt())
            {
                config.TransferSaleHistoryDays = ConfigurationManager.AppSettings["TransferSaleHistoryDays"].TryConvert(true, 90);
            }
            if (ConfigurationManager.AppSettings.AllKeys.Contains("TransferPayHistoryDays") && ConfigurationManager.AppSettings["TransferPayHistoryDays"].IsInt())
            {
                config.TransferPayHistoryDays = ConfigurationManager.AppSettings["TransferPayHistoryDays"].TryConvert(true, 90);
            }
            if (ConfigurationManager.AppSettings.AllKeys.Contains("TransferMemberScoreHistoryDays") && ConfigurationManager.AppSettings["TransferMemberScoreHistoryDays"].IsInt())
            {
                config.TransferMemberScoreHistoryDays = ConfigurationManager.AppSettings["TransferMemberScoreHistoryDays"].TryConvert(true, 90);
            }
            if (ConfigurationManager.AppSettings.AllKeys.Contains("TransferMemberAmountHistoryDays") && ConfigurationManager.AppSettings["TransferMemberAmountHistoryDays"].IsInt())
            {
                config.TransferMemberAmountHistoryDays = ConfigurationManager.AppSettings["TransferMemberAmountHistoryDays"].TryConvert(true, 90);
            }
            // Reset to false first, so removing the key from the file turns the option off on the
            // next load, unlike the day counts.
            config.IsTransferMemberHistoryFlowAll = false;
            if (ConfigurationManager.AppSettings.AllKeys.Contains("IsTransferMemberHistoryFlowAll"))
            {
                config.IsTransferMemberHistoryFlowAll = ConfigurationManager.AppSettings["IsTransferMemberHistoryFlowAll"].IsTrue();
            }
            // A missing or non-integer value falls back to 1000; per the property comment, 0 means
            // no limit.
            if (ConfigurationManager.AppSettings.AllKeys.Contains("TransferSheetMaxCount") && ConfigurationManager.AppSettings["TransferSheetMaxCount"].IsInt())
            {
                config.TransferSheetMaxCount = ConfigurationManager.AppSettings["TransferSheetMaxCount"].TryConvert(true, 1000);
            }
            else
            {
                config.TransferSheetMaxCount = 1000;
            }
            // Stored back so that later reads of Singleton<Config>.Instance see this object.
            Singleton<Config>.Instance = config;
            return config;
        }

        public bool SaveConfig()
        {
            // Path of the running application's own configuration file.
            var configPath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (!File.Exists(configPath))
            {
                // A minimal empty configuration document is written first so that
                // OpenMappedExeConfiguration has a file to load.
                File.WriteAllText(configPath, "<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
            }
            var configFile = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
            // Updates the existing "default" entry, or adds one with the System.Data.SqlClient
            // provider; the other properties are not saved.
            if (configFile.ConnectionStrings.ConnectionStrings.Cast<ConnectionStringSettings>().Any(x => x.Name.Equals(DB_CONFIG_KEY)))
            {
                configFile.ConnectionStrings.ConnectionStrings[DB_CONFIG_KEY].ConnectionString = DbConnectionString;
            }
            else
            {
                configFile.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings
                {
                    Name = DB_CONFIG_KEY,
                    ConnectionString = DbConnectionString,
                    ProviderName = "System.Data.SqlClient"
                });
            }
            // ConfigurationSaveMode.Modified writes only changed settings; the method returns true
            // whenever no exception is thrown.
            configFile.SaveAs(configPath, ConfigurationSaveMode.Modified);
            return true;
        }
    }
}
