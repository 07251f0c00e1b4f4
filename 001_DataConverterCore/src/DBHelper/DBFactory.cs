/*
 * Supplies MsSqlHelper instances: either one cached, shared helper that is rebuilt whenever a
 * different connection string is requested, or a new, unshared helper on each call.
 */
namespace DataConverter.Core.DBHelper
{
    public class DBFactory
    {
        public static IHelper _DBHelper;

        /// <summary>
        /// 获取APP主数据库连接
        /// </summary>
        /// <returns></returns>
        public static IHelper GetDataBaseHelper(string connectionString)
        {
            if (_DBHelper == null || _DBHelper.ConnectionString != connectionString)
            {
                _DBHelper = new MsSqlHelper(connectionString);
            }
            return _DBHelper;
        }

        public static IHelper GetNewDataBaseHelper(string connectionString)
        {
            return new MsSqlHelper(connectionString);
        }
    }
}
