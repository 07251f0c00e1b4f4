/*
 * Holds one SQLite connection built from ConnectionString and runs SQL text on it. OpenLite must
 * be called before Query or ExecuteSql, because both use the stored connection as it is. CloseLite
 * closes and disposes the connection and clears the field, so a later OpenLite starts fresh.
 */
#region

using System;
using System.Data;
using System.Data.SQLite;

#endregion

namespace DataConverter.Core.DBHelper
{
    /// <summary>
    /// 本地SQLite资料库操作类(OpenLite打开连接, CloseLite关闭连接)
    /// </summary>
    public class SqlLiteHelper
    {
        /// <summary>
        /// Null until OpenLite runs, and null again after CloseLite.
        /// </summary>
        private SQLiteConnection _conn;

        /// <summary>
        /// SQLite数据库连接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        public void OpenLite()
        {
            _conn = new SQLiteConnection(ConnectionString);
            _conn.Open();
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void CloseLite()
        {
            // The null check lets CloseLite be called before OpenLite, or more than once.
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }

        /// <summary>
        /// 执行查询语句, 返回结果集
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <returns>返回查询的结果集</returns>
        public DataTable Query(String sql)
        {
            DataTable dt = new DataTable();
            using (var adapter = new SQLiteDataAdapter(sql, _conn))
            {
                // Fill adds the result columns and rows to the new table. A statement that returns
                // no rows gives an empty DataTable.
                adapter.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// 执行非语句命令, 返回影响行数
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <returns>返回影响行数</returns>
        public int ExecuteSql(String sql)
        {
            using (var cmd = new SQLiteCommand(sql, _conn))
            {
                // Returns the number of rows the statement changed.
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
