namespace DataConverter.Core.Common
{
    /// <summary>
    /// 程序常量类
    /// </summary>
    public class ProgramConstant
    {
        /// <summary>
        /// 数据传输配置路径常量
        /// </summary>
        public const string SettingPath = "TransSetting";

        /// <summary>
        /// 用户配置文件名称
        /// </summary>
        public const string UserSettingFileName = "UserSetting";

        /// <summary>
        /// 旧数据卡数据库备份路径
        /// </summary>
        public const string DBBackupPath = "DBBackup";
    }
}
