/*
 * Declares the database access contract the migration uses: connection and transaction creation,
 * parameter factories, queries returning a DataSet, DataTable or single value, non-query
 * execution, and a bulk write of a whole DataTable. Most operations come in pairs, one without a
 * connection and one taking a caller's DbConnection and an optional DbTransaction. The second form
 * lets a caller run several calls on one connection and commit them together. Bulk writes report
 * through five events, so handlers must be attached before BulkWriteData is called to receive
 * anything. The options type comes from System.Data.SqlClient, which ties BulkWriteData's
 * signature to SQL Server bulk copy.
 */
using System.Data.Common;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DataConverter.Core.DBHelper
{
    /// <summary>
    /// 批量插入数据开始时调用
    /// </summary>
    public delegate void BulkWriteDataDelegateBegin();
    /// <summary>
    /// 批量插入数据提交成功时调用
    /// </summary>
    public delegate void BulkWriteDataDelegateCommit();
    /// <summary>
    /// 批量插入数据结束时调用
    /// </summary>
    public delegate void BulkWriteDataDelegateEnd();
    /// <summary>
    /// 批量插入数据异常时调用
    /// </summary>
    /// <param name="ex"></param>
    public delegate void BulkWriteDataDelegateError(System.Exception ex);
    /// <summary>
    /// 批量插入数据进度消息
    /// </summary>
    /// <param name="state"></param>
    public delegate void BulkWriteDataDelegateMessage(object state);

    /// <summary>
    /// The multi-statement methods take an IDictionary keyed by SQL text, with parameter arrays as
    /// values. The same statement text therefore cannot appear twice in one call, so repeating a
    /// statement with other parameters needs another call or different text. These methods return
    /// bool for success instead of a row count. Their commandTimeout is in seconds and defaults to
    /// 60. BeginTransaction defaults to ReadCommitted when no isolation level is given.
    /// </summary>
    public interface IHelper
    {
        /// <summary>配置相关的超时时间</summary>
        int CommandTimeout { get; set; }

        /// <summary>连接字符串</summary>
        string ConnectionString { get; set; }

        /// <summary>Create a new connection</summary>
        DbConnection CreateConnection();

        /// <summary>
        /// Takes the connection string as an argument instead of relying on the ConnectionString
        /// property.
        /// </summary>
        DbConnection CreateConnection(string connectionString);

        /// <summary>创建事务</summary>
        /// <param name="conn"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        DbTransaction BeginTransaction(DbConnection conn, IsolationLevel level = IsolationLevel.ReadCommitted);

        /// <summary>创建普通参数</summary>
        DbParameter CreateParameter(string paraName, object paraValue, ParameterDirection direction = ParameterDirection.Input);

        /// <summary>创建表类型参数</summary>
        DbParameter CreateTableTypeParameter(string paraName, object paraValue, string typeName, ParameterDirection direction = ParameterDirection.Input);

        /// <summary>
        /// Returns a dataset which holds the resultset of the query
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        DataSet ExecuteQueryAsDataSet(string cmdText, CommandType cmdType, IList<DbParameter> paras);

        /// <summary>
        /// Returns a dataset which holds the resultset of the query
        /// </summary>
        DataSet ExecuteQueryAsDataSet(DbConnection conn, string cmdText, CommandType cmdType, IList<DbParameter> paras);

        /// <summary>
        /// A call with exactly a connection, command text, command type and parameter list matches
        /// both this overload's connection form and the one with an optional DbTransaction. C#
        /// picks the overload that omits no optional arguments, so the transaction-free version
        /// runs, and a transaction must be passed explicitly to reach the other.
        /// ExecuteQueryAsSingle behaves the same way. The DataTable and single-value methods
        /// require List&lt;DbParameter&gt;, so a parameter array cannot be passed to them. The
        /// DataSet and non-query methods accept IList&lt;DbParameter&gt;, which an array satisfies.
        /// </summary>
        DataTable ExecuteQueryAsDataTable(string cmdText, CommandType cmdType, List<DbParameter> paras);

        /// <summary>
        /// Returns a datatable which holds the resultset of the query
        /// </summary>
        DataTable ExecuteQueryAsDataTable(DbConnection conn, string cmdText, CommandType cmdType, List<DbParameter> paras);

        /// <summary>
        /// Returns a datatable which holds the resultset of the query
        /// </summary>
        DataTable ExecuteQueryAsDataTable(DbConnection conn, string cmdText, CommandType cmdType, List<DbParameter> paras, DbTransaction trans = null);

        /// <summary>
        /// 查询一个单值数据
        /// </summary>
        object ExecuteQueryAsSingle(string cmdText, CommandType cmdType, List<DbParameter> paras);

        /// <summary>
        /// 查询一个单值数据
        /// </summary>
        object ExecuteQueryAsSingle(DbConnection conn, string cmdText, CommandType cmdType, List<DbParameter> paras);

        /// <summary>
        /// 查询一个单值数据
        /// </summary>
        object ExecuteQueryAsSingle(DbConnection conn, string cmdText, CommandType cmdType, List<DbParameter> paras, DbTransaction trans = null);

        /// <summary>
        /// Executes a non-query statement and returns the number of rows effected
        /// </summary>
        int ExecuteNonQuery(string cmdText, CommandType cmdType, IList<DbParameter> paras,int commandTimeout);
        /// <summary>
        /// Executes a non-query statement and returns the number of rows effected
        /// </summary>
        int ExecuteNonQuery(string cmdText, CommandType cmdType, IList<DbParameter> paras);

        /// <summary>
        /// Executes a non-query statement and returns the number of rows effected
        /// </summary>
        int ExecuteNonQuery(DbConnection conn, string cmdText, CommandType cmdType, IList<DbParameter> paras, int commandTimeout, DbTransaction trans = null);

        /// <summary>
        /// Executes a non-query statement and returns the number of rows effected
        /// </summary>
        int ExecuteNonQuery(DbConnection conn, string cmdText, CommandType cmdType, IList<DbParameter> paras, DbTransaction trans = null);

        /// <summary>批量提交多个命令(事务提交多个Sql命令)</summary>
        /// <param name="cmdDic">批量提交Sql命令,Key:Sql命令,Value:参数数组</param>
        /// <param name="commandTimeout">超时时间 单位s</param>
        /// <returns></returns>
        bool ExecuteNonQueryWithTrans(IDictionary<string,DbParameter[]> cmdDic, int commandTimeout = 60);

        /// <summary>批量提交多个命令(事务提交多个Sql命令)</summary>
        /// <param name="conn"></param>
        /// <param name="cmdDic">批量提交Sql命令,Key:Sql命令,Value:参数数组</param>
        /// <param name="commandTimeout">超时时间 单位s</param>
        /// <returns></returns>
        bool ExecuteNonQueryWithTrans(DbConnection conn, IDictionary<string, DbParameter[]> cmdDic, int commandTimeout = 60);

        /// <summary>批量提交多个命令(手动事务启动方式)</summary>
        /// <param name="cmdDic">批量提交Sql命令,Key:Sql命令,Value:参数数组</param>
        /// <param name="commandTimeout">超时时间 单位s</param>
        /// <returns></returns>
        bool ExecuteNonQuery(IDictionary<string, DbParameter[]> cmdDic, int commandTimeout = 60);

        /// <summary>批量提交多个命令(手动事务启动方式)</summary>
        /// <param name="conn"></param>
        /// <param name="cmdDic">批量提交Sql命令,Key:Sql命令,Value:参数数组</param>
        /// <param name="commandTimeout">超时时间 单位s</param>
        /// <returns></returns>
        bool ExecuteNonQuery(DbConnection conn, IDictionary<string, DbParameter[]> cmdDic, int commandTimeout = 60);

        #region SqlBulkCopy方式批量写入

        /// <summary>
        /// 批量插入数据开始时触发
        /// </summary>
        event BulkWriteDataDelegateBegin BulkWriteDataBegin;

        /// <summary>
        /// 批量插入数据提交成功时触发
        /// </summary>
        event BulkWriteDataDelegateCommit BulkWriteDataCommit;

        /// <summary>
        /// 批量插入数据结束时触发
        /// </summary>
        event BulkWriteDataDelegateEnd BulkWriteDataEnd;

        /// <summary>
        /// 批量插入数据异常时触发
        /// </summary>
        event BulkWriteDataDelegateError BulkWriteDataError;

        /// <summary>
        /// 批量插入数据进度消息
        /// </summary>
        event BulkWriteDataDelegateMessage BulkWriteDataMessage;

        /// <summary>
        /// 将数据表插入到数据库中
        /// </summary>
        /// <param name="dt">要插入的数据</param>
        /// <param name="batchSize">每批次插入的条数</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="options"></param>
        /// <returns>插入是否成功</returns>
        bool BulkWriteData(DataTable dt, int batchSize,int timeout, SqlBulkCopyOptions options = SqlBulkCopyOptions.Default);

        /// <summary>
        /// 最后一次批量保存数据的列信息
        /// </summary>
        /// <returns></returns>
        List<string> LastBulkWriteColumns { get; }

        #endregion
        #region 操作表相关

        /// <summary>
        /// 检查列是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        bool HasColumnExists(string tableName, string columnName);

        #endregion
    }
}
