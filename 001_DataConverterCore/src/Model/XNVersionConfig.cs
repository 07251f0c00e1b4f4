/*
 * Holds the process-wide conversion context in static fields. Init copies the chosen source and
 * target versions from the user setting, queries both databases for whether member data is
 * isolated, and reads the target's version string. The shown code fills these fields only in Init,
 * so code that reads them before Init sees the empty defaults, and a second Init overwrites the
 * first.
 */
using DataConverter.Core.Common;
using DataConverter.Core.DBHelper;
using DataConverter.Core.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DataConverter.Core.Model
{
    /// <summary>
    /// 数据转换的来源和目标
    /// </summary>
    public class XNVersionConfig
    {
        /// <summary>
        /// 来源版本名称
        /// </summary>
        public static string SourceVersionName = string.Empty;

        /// <summary>
        /// 目标版本名称
        /// </summary>
        public static string TargetVersionName = string.Empty;

        /// <summary>
        /// 来源数据库是否开启隔离模式
        /// </summary>
        public static bool SourceDBIsIsolate = false;

        /// <summary>
        /// 目标数据是否启用隔离模式
        /// </summary>
        public static bool TargetDBIsIsolate = false;

        /// <summary>
        /// 目标数据库版本
        /// </summary>
        public static string TargetDBVersion = string.Empty;

        /// <summary>
        /// 已经转换过的表名称
        /// </summary>
        public static List<string> AlreadyTransTable = new List<string>();

        /// <summary>
        /// 用户设置
        /// </summary>
        public static UserSetting userSetting;

        public static Dictionary<string, string> DicBranOri2BranTo;

        /// <summary>
        /// Runs three database queries in order: source isolation, target isolation, target
        /// version. A failure while checking isolation is not caught and propagates out, leaving
        /// the names already set while the flags and version keep the previous call's values.
        /// </summary>
        public static void Init(UserSetting setting)
        {
            userSetting = setting;
            //获取来源及目标的版本名称
            SourceVersionName = setting.SourceDB.VersionName;
            TargetVersionName = setting.TargetDB.VersionName;

            //获取来源数据库是否开启隔离模式
            SourceDBIsIsolate = CheckVipIsIsolateMode(setting.SourceDB);
            //获取目标数据库是否开启隔离模式
            TargetDBIsIsolate = CheckVipIsIsolateMode(setting.TargetDB);

            //获取目标数据库的版本
            TargetDBVersion = GetTargetDBVersion(setting.TargetDB);
        }

        /// <summary>
        /// 检测数据库是否开启了会员隔离
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static bool CheckVipIsIsolateMode(DBSetting setting)
        {
            //佳为以前的版本是没有屏蔽会员中心的，故此版本都不判断是否开启会员隔离
            if (setting.VersionName.Contains("佳为") || setting.VersionName.Contains("智百威"))
                return false;
            IHelper helper = DBFactory.GetNewDataBaseHelper(setting.GetDBConnectString());
            string sqlSelectVipOff = @"select sys_var_value from t_sys_system where sys_var_id ='Vip_Offline_Key'";
            // Reads one system variable. Any non-blank value of Vip_Offline_Key counts as
            // isolation switched on, whatever the value is; a missing row or a blank value counts
            // as off.
            object sysVarValue = helper.ExecuteQueryAsSingle(sqlSelectVipOff, CommandType.Text, null);
            if (sysVarValue == null || sysVarValue.ToString().Trim() == string.Empty)
            {
                //如果sys_var_value没找到值，则表示未开启隔离会员中心
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取目标数据库的版本
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static string GetTargetDBVersion(DBSetting setting)
        {
            // Returns the empty string whenever the version cannot be read, so callers can't tell
            // a missing row from a failed query or a malformed value.
            string dbVersion = string.Empty;
            try
            {
                IHelper helper = DBFactory.GetNewDataBaseHelper(setting.GetDBConnectString());
                string sqlSelectDBVersion = @"select sys_var_value from t_sys_system where sys_var_id = 'DataBase_Version'";
                object sysVarValue = helper.ExecuteQueryAsSingle(sqlSelectDBVersion, CommandType.Text, null);
                if (sysVarValue == null || sysVarValue.ToString().Trim() == string.Empty)
                {
                    return string.Empty;
                }
                // Keeps the eight characters starting at the first '2'. For example, "v12345678x"
                // gives index 2 and the result "2345678x". With no '2' the index is -1, and with
                // fewer than eight characters from it Substring throws; both cases end in the
                // catch and yield an empty string.
                int start = sysVarValue.ToString().Trim().IndexOf('2');
                dbVersion = sysVarValue.ToString().Trim().Substring(start, 8);
            }
            catch (Exception)
            {
                dbVersion = string.Empty;
            }
            return dbVersion;
        }
    }
}
