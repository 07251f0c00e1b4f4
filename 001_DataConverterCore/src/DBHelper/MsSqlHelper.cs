/*
 * Runs SQL Server work through ADO.NET: it builds connections and parameters, fills DataSets and
 * DataTables, reads scalars, executes single statements or batches of statements with or without a
 * transaction, and bulk-inserts a DataTable with SqlBulkCopy while raising events at each stage.
 * Overloads without a connection argument build their own SqlConnection from ConnectionString and
 * close it before returning. Overloads that take a DbConnection open it if needed and leave it
 * open for the caller. Non-query overloads without an explicit timeout read CommandTimeout, and
 * the self-contained bulk write records the written column names in LastBulkWriteColumns.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

#endregion

namespace DataConverter.Core.DBHelper
{
    public class MsSqlHelper : IHelper
    {
        /// <summary>
        /// 基于BulkCopy协议的海量数据导入事件
        /// </summary>
        public event BulkWriteDataDelegateBegin BulkWriteDataBegin = null;

        /// <summary>
        /// Raised after WriteToServer has sent every row but before the transaction commits, so a
        /// handler still runs while the write is uncommitted.
        /// </summary>
        public event BulkWriteDataDelegateCommit BulkWriteDataCommit = null;
        /// <summary>
        /// Raised only after the transaction has committed.
        /// </summary>
        public event BulkWriteDataDelegateEnd BulkWriteDataEnd = null;
        /// <summary>
        /// Receives the exception before the rollback is attempted and before it is rethrown to the
        /// caller.
        /// </summary>
        public event BulkWriteDataDelegateError BulkWriteDataError = null;
        /// <summary>
        /// Carries the row-count text built in copy_SqlRowsCopied.
        /// </summary>
        public event BulkWriteDataDelegateMessage BulkWriteDataMessage = null;

        /// <summary>
        /// SqlServer DbHelper的构造函数
        /// </summary>
        /// <param name="connectionString">SqlServer数据库连接字符串</param>
        public MsSqlHelper(string connectionString)
        {
            // The string is only stored; no connection is opened until a method runs, so a bad
            // string fails at the first call.
            ConnectionString = connectionString;
        }

        /// <summary>
        /// 获取数据库连接
        /// </summary>
        public DbConnection CreateConnection()
        {
            //数据库连接
            DbConnection conn = new SqlConnection(ConnectionString);
            // The connection is returned unopened; the caller opens it and owns its disposal.
            return conn;
        }
        /// <summary>
        /// 获取数据库连接
        /// </summary>
        public DbConnection CreateConnection(string connectionString)
        {
            //数据库连接
            DbConnection conn = new SqlConnection(connectionString);
            // Same as the parameterless overload but for any connection string, independent of
            // ConnectionString.
            return conn;
        }
        /// <summary>
        /// 事务的开启
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public DbTransaction BeginTransaction(DbConnection conn, IsolationLevel level = IsolationLevel.ReadCommitted)
        {

            // The connection must already be open, or BeginTransaction throws; with no level
            // given, ReadCommitted is used.
            DbTransaction t = conn.BeginTransaction(level);
            return t;
        }

        /// <summary>
        /// 获取数据库连接参数
        /// </summary>
        /// <param name="paraName">参数名称</param>
        /// <param name="paraValue">参数值</param>
        /// <param name="direction"></param>
        /// <returns>返回被创建的参数</returns>
        public DbParameter CreateParameter(string paraName, Object paraValue,
            ParameterDirection direction = ParameterDirection.Input)
        {
            // A null Value on a SqlParameter means the parameter is not sent at all, so null is
            // turned into DBNull.Value to send SQL NULL instead.
            if (paraValue == null)
            {
                paraValue = DBNull.Value;
            }
            return new SqlParameter(paraName, paraValue)
            {
                Direction = direction
            };
        }

        /// <summary>
        /// 获取数据库连接参数(带有用户自定义表变量）
        /// </summary>
        /// <param name="paraName">参数名称</param>
        /// <param name="paraValue">参数值</param>
        /// <param name="typeName">自定义类型名称</param>
        /// <param name="direction"></param>
        /// <returns>返回被创建的参数</returns>
        public DbParameter CreateTableTypeParameter(string paraName, Object paraValue, string typeName,
            ParameterDirection direction = ParameterDirection.Input)
        {
            // Structured marks a table-valued parameter; paraValue must then be a DataTable,
            // DbDataReader or IEnumerable of SqlDataRecord whose columns match the user-defined
            // table type named by typeName. Unlike CreateParameter, null is passed through
            // unchanged.
            return new SqlParameter(paraName, paraValue)
            {
                TypeName = typeName,
                SqlDbType = SqlDbType.Structured,
                Direction = direction
            };
        }


        #region 数据查询(返回结果集)

        /// <summary>
        /// 执行查询语句, 返回结果集
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <returns>返回查询的结果集</returns>
        public DataSet ExecuteQueryAsDataSet(String cmdText, CommandType cmdType, IList<DbParameter> paras)
        {
            DataSet ds = new DataSet("DataSet");
            // The adapter gets only a connection string, so Fill opens its own connection and
            // closes it afterwards; every result set the command returns becomes one table in ds,
            // named Table, Table1 and so on.
            using (var adapter = new SqlDataAdapter(cmdText, ConnectionString))
            {
                adapter.SelectCommand.CommandType = cmdType;
                // A null or empty list leaves the command without parameters.
                if (paras != null && paras.Count > 0)
                {
                    adapter.SelectCommand.Parameters.Clear();
                    adapter.SelectCommand.Parameters.AddRange(paras.ToArray());
                }
                adapter.Fill(ds);
            }
            return ds;
        }

        /// <summary>
        /// 执行查询语句, 返回结果集
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <returns>返回查询的结果集</returns>
        public DataSet ExecuteQueryAsDataSet(DbConnection conn, String cmdText, CommandType cmdType, IList<DbParameter> paras)
        {
            DataSet ds = new DataSet("DataSet");
            // Only a SqlConnection can be used here, since any other DbConnection becomes null
            // through the as cast. Fill opens a closed connection and closes it again, but leaves
            // an already open one open.
            using (var adapter = new SqlDataAdapter(cmdText, conn as SqlConnection))
            {
                adapter.SelectCommand.CommandType = cmdType;
                if (paras != null && paras.Count > 0)
                {
                    adapter.SelectCommand.Parameters.Clear();
                    adapter.SelectCommand.Parameters.AddRange(paras.ToArray());
                }
                adapter.Fill(ds);
            }
            return ds;
        }


        /// <summary>
        /// 执行查询语句, 返回结果集
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <returns>返回查询的结果集</returns>
        public DataTable ExecuteQueryAsDataTable(String cmdText, CommandType cmdType, List<DbParameter> paras)
        {
            var dt = new DataTable("DataTable");
            using (var adapter = new SqlDataAdapter(cmdText, ConnectionString))
            {
                adapter.SelectCommand.CommandType = cmdType;
                // The timeout is in seconds, so 7200 allows two hours; it is fixed here and does
                // not follow the CommandTimeout property.
                adapter.SelectCommand.CommandTimeout = 7200;
                if (paras != null && paras.Count() > 0)
                {
                    adapter.SelectCommand.Parameters.Clear();
                    adapter.SelectCommand.Parameters.AddRange(paras.ToArray());
                }
                // Filling a single DataTable loads only the first result set; later ones are
                // ignored.
                adapter.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// 执行查询语句, 返回结果集
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <returns>返回查询的结果集</returns>
        public DataTable ExecuteQueryAsDataTable(DbConnection conn, String cmdText, CommandType cmdType, List<DbParameter> paras)
        {
            var dt = new DataTable("DataTable");
            // Calls with exactly four arguments bind to this overload rather than the next one,
            // because C# prefers a candidate that needs no default argument.
            using (var adapter = new SqlDataAdapter(cmdText, conn as SqlConnection))
            {
                adapter.SelectCommand.CommandType = cmdType;
                adapter.SelectCommand.CommandTimeout = 7200;
                if (paras != null && paras.Count() > 0)
                {
                    adapter.SelectCommand.Parameters.Clear();
                    adapter.SelectCommand.Parameters.AddRange(paras.ToArray());
                }
                adapter.Fill(dt);
            }
            return dt;
        }
        /// <summary>
        /// 执行查询语句, 返回结果集
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <returns>返回查询的结果集</returns>
        public DataTable ExecuteQueryAsDataTable(DbConnection conn, String cmdText, CommandType cmdType, List<DbParameter> paras, DbTransaction trans = null)
        {
            var dt = new DataTable("DataTable");
            using (var adapter = new SqlDataAdapter(cmdText, conn as SqlConnection))
            {
                adapter.SelectCommand.CommandType = cmdType;
                adapter.SelectCommand.CommandTimeout = 7200;
                // When the connection has a pending local transaction, SqlCommand requires the
                // command to be enlisted in it, so the caller passes that transaction here; trans
                // must be a SqlTransaction or the cast throws.
                if (trans != null)
                {
                    adapter.SelectCommand.Transaction = (SqlTransaction)trans;
                }
                if (paras != null && paras.Count() > 0)
                {
                    adapter.SelectCommand.Parameters.Clear();
                    adapter.SelectCommand.Parameters.AddRange(paras.ToArray());
                }
                adapter.Fill(dt);
            }
            return dt;
        }
        #endregion

        #region 查询一条数据

        /// <summary>
        /// 执行查询语句, 返回单个结果值(第一行第一列的结果)
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数列表(可以为空)</param>
        /// <returns>返回查询结果集第一行第一列的结果(object类型)</returns>
        public object ExecuteQueryAsSingle(string cmdText, CommandType cmdType, List<DbParameter> paras)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = cmdText;
                cmd.CommandType = cmdType;

                if (paras != null && paras.Count() > 0)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddRange(paras.ToArray());
                }

                conn.Open();
                // ExecuteScalar returns null when the query yields no rows and DBNull.Value when
                // the first cell is SQL NULL; other rows and columns are discarded.
                var result = cmd.ExecuteScalar();
                conn.Close();

                return result;
            }
        }
        /// <summary>
        /// 执行查询语句, 返回单个结果值(第一行第一列的结果)
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数列表(可以为空)</param>
        /// <returns>返回查询结果集第一行第一列的结果(object类型)</returns>
        public object ExecuteQueryAsSingle(DbConnection conn, string cmdText, CommandType cmdType, List<DbParameter> paras)
        {
            // The command runs on the caller's connection, which is opened here if needed and left
            // open afterwards for the caller to close.
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = cmdText;
            cmd.CommandType = cmdType;

            if (paras != null && paras.Count() > 0)
            {
                cmd.Parameters.Clear();
                cmd.Parameters.AddRange(paras.ToArray());
            }

            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            var result = cmd.ExecuteScalar();

            return result;

        }

        /// <summary>
        /// 执行查询语句, 返回单个结果值(第一行第一列的结果)
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数列表(可以为空)</param>
        /// <returns>返回查询结果集第一行第一列的结果(object类型)</returns>
        public object ExecuteQueryAsSingle(DbConnection conn, string cmdText, CommandType cmdType, List<DbParameter> paras, DbTransaction trans = null)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = cmdText;
            cmd.CommandType = cmdType;
            // Needed when conn carries an open transaction, since the command must then be
            // enlisted in it.
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            if (paras != null && paras.Count() > 0)
            {
                cmd.Parameters.Clear();
                cmd.Parameters.AddRange(paras.ToArray());
            }

            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            var result = cmd.ExecuteScalar();

            return result;

        }
        #endregion


        #region  执行非数据查询操作(返回受影响行数)

        /// <summary>
        /// 执行非语句命令, 返回影响行数
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <param name="commandTimeout">超时时间</param>
        /// <returns>返回影响行数</returns>
        public int ExecuteNonQuery(String cmdText, CommandType cmdType, IList<DbParameter> paras, int commandTimeout)
        {
            int count = 0;
            //数据库连接
            using (DbConnection conn = new SqlConnection(ConnectionString))
            {
                DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = cmdText;
                cmd.CommandType = cmdType;
                // The value is in seconds, and zero means no time limit.
                cmd.CommandTimeout = commandTimeout;

                if (paras != null && paras.Count > 0)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddRange(paras.ToArray());
                }

                conn.Open();
                // Returns rows affected by INSERT, UPDATE and DELETE; other statements, or a batch
                // run with SET NOCOUNT ON, give -1.
                count = cmd.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }

            return count;
        }

        /// <summary>
        /// 执行非语句命令, 返回影响行数
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <returns>返回影响行数</returns>
        public int ExecuteNonQuery(String cmdText, CommandType cmdType, IList<DbParameter> paras)
        {
            // Uses the CommandTimeout property, 7200 seconds unless changed.
            return ExecuteNonQuery(cmdText, cmdType, paras, CommandTimeout);
        }
        /// <summary>
        /// 执行非语句命令, 返回影响行数
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <param name="commandTimeout">超时时间</param>
        /// <returns>返回影响行数</returns>
        public int ExecuteNonQuery(DbConnection conn, String cmdText, CommandType cmdType, IList<DbParameter> paras, int commandTimeout, DbTransaction trans = null)
        {
            int counts = 0;
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = cmdText;
            cmd.CommandType = cmdType;
            cmd.CommandTimeout = commandTimeout;
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            if (paras != null && paras.Count > 0)
            {
                cmd.Parameters.Clear();
                cmd.Parameters.AddRange(paras.ToArray());
            }
            // A closed connection is opened and stays open after the call, so the caller must
            // close it.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            counts = cmd.ExecuteNonQuery();
            return counts;
        }
        /// <summary>
        /// 执行非语句命令, 返回影响行数
        /// </summary>
        /// <param name="cmdText">Sql语句或存储过程名称</param>
        /// <param name="cmdType">命令类型(Sql文本命令还是存储过程)</param>
        /// <param name="paras">参数数组(可以为空)</param>
        /// <returns>返回影响行数</returns>
        public int ExecuteNonQuery(DbConnection conn, String cmdText, CommandType cmdType, IList<DbParameter> paras, DbTransaction trans = null)
        {
            // Passes CommandTimeout as the timeout and forwards the optional transaction
            // unchanged.
            return ExecuteNonQuery(conn, cmdText, cmdType, paras, CommandTimeout, trans);
        }

        /// <summary>
        /// 执行非查询命令的事务操作
        /// </summary>
        /// <param name="cmdDic">命令字典</param>
        /// <param name="commandTimeout">超时时间</param>
        /// <returns>执行成功返回true</returns>
        public Boolean ExecuteNonQueryWithTrans(IDictionary<String, DbParameter[]> cmdDic, int commandTimeout = 60)
        {
            Boolean succeeded = false;

            using (DbConnection conn = new SqlConnection(ConnectionString))
            {
                // The connection is created closed; the inner overload opens it, and the using
                // block disposes it whether the batch commits or throws.
                succeeded = ExecuteNonQueryWithTrans(conn, cmdDic, commandTimeout);
            }

            return succeeded;
        }

        /// <summary>
        /// 执行非查询命令的事务操作
        /// </summary>
        /// <param name="cmdDic">命令字典</param>
        /// <param name="commandTimeout">超时时间</param>
        /// <returns>执行成功返回true</returns>
        public Boolean ExecuteNonQueryWithTrans(DbConnection conn, IDictionary<String, DbParameter[]> cmdDic,
            int commandTimeout = 60)
        {
            Boolean succeeded = false;
            DbTransaction trans = null;

            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // One transaction covers every statement in the dictionary, so if any fails none
                // of them stays applied.
                trans = conn.BeginTransaction();

                DbCommand cmd = conn.CreateCommand();
                cmd.CommandTimeout = commandTimeout;
                cmd.Transaction = trans;

                // Each key is an SQL text, so a statement can appear only once per call;
                // statements run in the order the dictionary enumerates its keys, and all share
                // one command object.
                foreach (String cmdText in cmdDic.Keys)
                {
                    cmd.CommandText = cmdText;
                    cmd.CommandType = CommandType.Text;

                    // Parameters are replaced only when the entry has some; a key whose array is
                    // null or empty runs with whatever parameters the previous statement left on
                    // the command.
                    if (cmdDic[cmdText] != null && cmdDic[cmdText].Length > 0)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(cmdDic[cmdText]);
                    }

                    cmd.ExecuteNonQuery();
                }

                trans.Commit();
                succeeded = true;
            }
            catch (Exception ex)
            {
                succeeded = false;
                if (trans != null)
                {
                    // Rollback is tried only while the connection is still open, since on a closed
                    // connection it would throw and replace the original exception.
                    if (conn.State == ConnectionState.Open)
                    {
                        trans.Rollback();
                    }
                }
                throw ex;
            }

            // Reached only after a commit, so the method either returns true or throws.
            return succeeded;
        }
        /// <summary>
        /// 执行非查询命令
        /// </summary>
        /// <param name="cmdDic">命令字典</param>
        /// <param name="commandTimeout">超时时间</param>
        /// <returns>执行成功返回true</returns>
        public Boolean ExecuteNonQuery(IDictionary<String, DbParameter[]> cmdDic, int commandTimeout = 60)
        {
            Boolean succeeded = false;

            using (DbConnection conn = new SqlConnection(ConnectionString))
            {
                // Same connection handling as ExecuteNonQueryWithTrans, but the statements run
                // without a shared transaction.
                succeeded = ExecuteNonQuery(conn, cmdDic, commandTimeout);
            }

            return succeeded;
        }

        /// <summary>
        /// 执行非查询命令
        /// </summary>
        /// <param name="cmdDic">命令字典</param>
        /// <param name="commandTimeout">超时时间</param>
        /// <returns>执行成功返回true</returns>
        public Boolean ExecuteNonQuery(DbConnection conn, IDictionary<String, DbParameter[]> cmdDic, int commandTimeout = 60)
        {
            Boolean succeeded = false;

            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                // With no transaction each statement commits on its own, so when one fails the
                // earlier ones stay applied and the later ones never run.
                DbCommand cmd = conn.CreateCommand();
                cmd.CommandTimeout = commandTimeout;

                foreach (String cmdText in cmdDic.Keys)
                {
                    cmd.CommandText = cmdText;
                    cmd.CommandType = CommandType.Text;

                    // As in the transactional version, an entry without parameters keeps the
                    // previous statement's parameters on the command.
                    if (cmdDic[cmdText] != null && cmdDic[cmdText].Length > 0)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(cmdDic[cmdText]);
                    }

                    cmd.ExecuteNonQuery();
                }

                succeeded = true;
            }
            catch (Exception ex)
            {
                succeeded = false;
                throw ex;
            }

            return succeeded;
        }

        #endregion

        #region  大批量的数据到数据库服务器端(基于BulkCopy协议)

        /// <summary>
        /// 大批量数据插入处理
        /// </summary>
        /// <param name="dt">数据列表</param>
        /// <param name="batchSize">这次操作写入的行数，默认是dt.Rows.Count</param>
        /// <param name="timeout">超时时间，默认180秒</param>
        /// <param name="options">批量插入选项参数</param>
        /// <returns>是否发生异常</returns>
        public Boolean BulkWriteData(DataTable dt, Int32 batchSize, Int32 timeout,
            SqlBulkCopyOptions options = SqlBulkCopyOptions.Default)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlTransaction trans = null;

                try
                {
                    // Emptied first so the list describes only the current call; after a failure
                    // it still holds the columns mapped before the failure.
                    lastBulkWriteColumns.Clear();

                    // Example: timeout 0 becomes 180 seconds, and batchSize 0 with a 5000-row
                    // table becomes one batch of 5000 rows.
                    if (timeout <= 0)
                    {
                        timeout = 180;
                    }

                    if (batchSize <= 0)
                    {
                        batchSize = dt.Rows.Count;
                    }

                    conn.Open();
                    // The copy runs inside its own transaction so that either all rows are
                    // committed or, on error, none are.
                    trans = conn.BeginTransaction();

                    // FireTriggers makes insert triggers on the target table run for the copied
                    // rows, which bulk copy otherwise skips.
                    SqlBulkCopy bulkCopy = new SqlBulkCopy(conn, options | SqlBulkCopyOptions.FireTriggers, trans);
                    // For these two table names, compared case-insensitively, the copier is
                    // rebuilt with KeepIdentity instead of FireTriggers, so identity values from
                    // the DataTable are written as they are and insert triggers do not run.
                    if (dt.TableName.ToLower() == "t_rm_vip_acclist" || dt.TableName.ToLower() == "t_rm_vip_savelist")
                    {
                        bulkCopy = new SqlBulkCopy(conn, options | SqlBulkCopyOptions.KeepIdentity, trans);
                    }
                    bulkCopy.BatchSize = batchSize;
                    bulkCopy.BulkCopyTimeout = timeout;
                    // The destination is the DataTable's TableName, so the caller must name the
                    // table after the target table.
                    bulkCopy.DestinationTableName = dt.TableName;

                    bulkCopy.SqlRowsCopied += copy_SqlRowsCopied;

                    var columns = string.Empty;
                    // Each column is mapped to a destination column of the same name, so names
                    // must match the target; target columns absent from the DataTable get their
                    // defaults or NULL.
                    foreach (DataColumn column in dt.Columns)
                    {
                        columns += column.ColumnName + ",";
                        bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                        lastBulkWriteColumns.Add(column.ColumnName);
                    }

                    if (BulkWriteDataBegin != null)
                    {
                        BulkWriteDataBegin();
                    }

                    bulkCopy.WriteToServer(dt);

                    if (BulkWriteDataCommit != null)
                    {
                        BulkWriteDataCommit();
                    }

                    trans.Commit();

                    if (BulkWriteDataEnd != null)
                    {
                        BulkWriteDataEnd();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    if (BulkWriteDataError != null)
                    {
                        BulkWriteDataError(ex);
                    }

                    // Rollback runs only while the connection is open, because on a closed
                    // connection it would throw a second exception.
                    if (trans != null)
                    {
                        //事务回滚
                        if (conn.State == ConnectionState.Open)
                        {
                            trans.Rollback();
                        }
                    }

                    throw ex;
                }
            }
        }

        /// <summary>
        /// 在调用方的连接和事务中大批量写入数据，由调用方提交或回滚
        /// </summary>
        /// <param name="conn">已打开的数据库连接</param>
        /// <param name="trans">连接上的事务</param>
        /// <param name="dt">数据列表</param>
        /// <param name="batchSize">这次操作写入的行数</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="options">批量插入选项参数</param>
        /// <returns>写入成功返回true</returns>
        public Boolean BulkWriteData(DbConnection conn, DbTransaction trans, DataTable dt, Int32 batchSize, Int32 timeout,
            SqlBulkCopyOptions options = SqlBulkCopyOptions.Default)
        {
            // Unlike the self-contained overload, nothing is defaulted or recorded here and no
            // events are raised: batchSize 0 sends all rows as one batch and timeout 0 means no
            // limit. conn must be an open SqlConnection and trans its SqlTransaction; the caller
            // commits or rolls back.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)conn, options | SqlBulkCopyOptions.FireTriggers, (SqlTransaction)trans))
            {
                bulkCopy.BatchSize = batchSize;
                bulkCopy.BulkCopyTimeout = timeout;
                bulkCopy.DestinationTableName = dt.TableName;
                foreach (DataColumn column in dt.Columns)
                {
                    bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                }
                bulkCopy.WriteToServer(dt);
            }
            // Any failure in WriteToServer propagates as an exception, so the method returns true
            // whenever it returns.
            return true;
        }

        #region 拷贝事件触发

        /// <summary>
        /// Formats the running row total from SqlRowsCopied, such as 5000, into a message and
        /// passes it to BulkWriteDataMessage subscribers when any are attached.
        /// </summary>
        void copy_SqlRowsCopied(object sender, SqlRowsCopiedEventArgs e)
        {
            if (BulkWriteDataMessage != null)
            {
                BulkWriteDataMessage(string.Format("处理行数=>{0}", e.RowsCopied));
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// 命令超时时间
        /// </summary>
        public int CommandTimeout
        {
            get { return _CommandTimeout; }
            set { _CommandTimeout = value; }
        }

        /// <summary>
        /// Default timeout in seconds for the non-query overloads that take none; the field is
        /// public, so it can be set directly as well as through CommandTimeout.
        /// </summary>
        public int _CommandTimeout = 7200;

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        public List<string> LastBulkWriteColumns
        {
            // Returns the live list rather than a copy, so its contents change on the next
            // BulkWriteData call that creates its own connection.
            get { return lastBulkWriteColumns; }
        }

        readonly List<string> lastBulkWriteColumns = new List<string>();


        public bool HasColumnExists(string tableName, string columnName)
        {
            // sp_columns returns one row per column of the named table, with the name in
            // COLUMN_NAME; an unknown table gives no rows and so false.
            var dt = ExecuteQueryAsDataTable("sp_columns", CommandType.StoredProcedure, new List<DbParameter>()
            {
                new SqlParameter("@table_name", tableName) {SqlDbType = SqlDbType.NVarChar, Size = 384}
            });
            // The match ignores case under the current culture, so asking for itemno finds a
            // column named ItemNo.
            var exist = dt.Rows.OfType<DataRow>()
                .Any(r => r["COLUMN_NAME"].ToString().Equals(columnName, StringComparison.CurrentCultureIgnoreCase));
            return exist;
        }
    }
}
