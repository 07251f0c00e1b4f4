/*
 * Keeps SQL Server connection settings in one serializable object and turns them into connection
 * strings. The address and port start at local defaults, while account, password and database name
 * start as null. Only the account, password and database name setters raise PropertyChanged,
 * through an event backed by a private delegate. The two string builders format the port the same
 * way and differ only in the catalog they name.
 */
using System;
using System.ComponentModel;

namespace DataConverter.Core.Model
{
    /// <summary>
    /// 表示数据库信息的类
    /// </summary>
    [Serializable]
    public class DBSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// 版本名
        /// </summary>
        private string _VersionName = string.Empty;
        /// <summary>
        /// 版本名
        /// </summary>
        public string VersionName
        {
            get { return _VersionName; }
            set { _VersionName = value; }
        }

        /// <summary>
        /// 数据库IP
        /// </summary>
        private string _DBIP = "127.0.0.1";
        /// <summary>
        /// 数据库IP
        /// </summary>
        public string DBIP
        {
            get { return _DBIP; }
            set { _DBIP = value; }
        }

        /// <summary>
        /// 数据库端口
        /// </summary>
        private string _DBPort = "1433";
        /// <summary>
        /// 数据库端口
        /// </summary>
        public string DBPort
        {
            get { return _DBPort; }
            set { _DBPort = value; }
        }
        /// <summary>
        /// 数据库账号
        /// </summary>
        private string _DBAccount;
        /// <summary>
        /// 数据库账号
        /// </summary>
        public string DBAccount
        {
            get { return _DBAccount; }
            // Raises the notice on every assignment, even when the value is unchanged; the
            // address, port and version setters raise none.
            set { _DBAccount = value; _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("DBAccount")); }
        }
        /// <summary>
        /// 账号密码
        /// </summary>
        private string _DBPassWord;

        /// <summary>
        /// 账号密码
        /// </summary>
        public string DBPassWord
        {
            get { return _DBPassWord; }
            set { _DBPassWord = value; _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("DBPassWord")); }
        }
        /// <summary>
        /// 数据库名称
        /// </summary>
        private string _DBName;
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DBName
        {
            get { return _DBName; }
            set { _DBName = value; _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("DBName")); }
        }

        /// <summary>
        /// Backing delegate for the explicit add/remove accessors below; the null-conditional
        /// Invoke calls skip raising when nobody has subscribed.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// 属性发生变化后事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { _propertyChanged += value; } remove { _propertyChanged -= value; } }

        /// <summary>
        /// 是否连接数据库成功。
        /// </summary>
        private bool _DBConnectSuccess;
        /// <summary>
        /// 是否连接数据库成功。
        /// </summary>
        public bool DBInitSuccess
        {
            // Plain flag with no change notice; nothing in this class sets it.
            get { return _DBConnectSuccess; }
            set { _DBConnectSuccess = value; }
        }

        /// <summary>
        /// 以当前DBSetting信息生成数据库连接字符串
        /// </summary>
        /// <returns></returns>
        public string GetDBConnectString()
        {
            string portSuffix = DBPort;
            if (!string.IsNullOrEmpty(portSuffix))
            {
                portSuffix = $",{portSuffix}";
            }
            // Values are inserted as they stand, and a null DBName, account or password
            // interpolates as an empty string.
            string connectString = $"Data Source={DBIP}{portSuffix};Initial Catalog={DBName};User ID={DBAccount};Password={DBPassWord};";
            return connectString;
        }

        /// <summary>
        /// 以当前的DBSetting生成的master数据库的连接字符串
        /// </summary>
        /// <returns></returns>
        public string GetMasterConnectString()
        {
            // Same port handling as GetDBConnectString, so both strings always point at the same
            // server.
            string portSuffix = DBPort;
            if (!string.IsNullOrEmpty(portSuffix))
            {
                portSuffix = $",{portSuffix}";
            }
            // Names master instead of DBName, so this string works even when DBName is null or
            // names a database that does not exist.
            string connectString = $"Data Source={DBIP}{portSuffix};Initial Catalog=master;User ID={DBAccount};Password={DBPassWord};";
            return connectString;
        }
    }
}
