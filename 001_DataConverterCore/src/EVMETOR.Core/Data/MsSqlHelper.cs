/*
 * Extends the base SQL Server helper with a cached description of the database tables and with
 * params-array versions of the query and command methods. The first read of Tables runs
 * LoadSchema, which queries the system catalog and turns each column row into a Column inside its
 * Table. Later reads return the same list until LoadSchema is called again. SQL type names are
 * mapped to C# type names by ToCSharpType. The three params overloads only hand their array to the
 * list-taking overloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using EVMETOR.Core.Data.Schema;

namespace EVMETOR.Core.Data
{
    /// <summary>
    /// SQL Server 访问帮助类：在 DataConverter.Core.DBHelper.MsSqlHelper 之上提供表结构和可变参数的执行方法
    /// </summary>
    public class MsSqlHelper : DataConverter.Core.DBHelper.MsSqlHelper
    {
        /// <summary>
        /// Returns one row per column of every user table, ordered by table name and then column
        /// position. Precision and Scale come from COLUMNPROPERTY, with NULL turned into 0.
        /// IsPrimaryKey is 1 when the column belongs to the table's primary-key index. DefaultValue
        /// is the text of the column's default definition, or an empty string.
        /// </summary>
        private const string SchemaSQL = @"SELECT t.name AS TableName, c.name AS ColumnName, TYPE_NAME(c.system_type_id) AS SqlType,
    ISNULL(COLUMNPROPERTY(c.object_id, c.name, 'PRECISION'), 0) AS [Precision], ISNULL(COLUMNPROPERTY(c.object_id, c.name, 'Scale'), 0) AS Scale,
    c.is_nullable AS IsNullable, c.is_identity AS IsIdentity,
    CASE WHEN EXISTS (SELECT 1 FROM sys.indexes i JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
        WHERE i.is_primary_key = 1 AND ic.object_id = c.object_id AND ic.column_id = c.column_id) THEN 1 ELSE 0 END AS IsPrimaryKey,
    ISNULL(OBJECT_DEFINITION(c.default_object_id), '') AS DefaultValue
FROM sys.tables t JOIN sys.columns c ON c.object_id = t.object_id
ORDER BY t.name, c.column_id";

        /// <summary>
        /// Null until the schema is first read. Each LoadSchema call replaces the whole list.
        /// </summary>
        private List<Table> tables;

        public MsSqlHelper(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// 数据库中各表的结构，首次使用时从系统目录读取
        /// </summary>
        public List<Table> Tables
        {
            get
            {
                if (tables == null)
                {
                    LoadSchema();
                }
                return tables;
            }
        }

        /// <summary>
        /// 重新读取表结构
        /// </summary>
        public void LoadSchema()
        {
            // Rows are grouped by table name, and the query's ordering keeps each Table's columns
            // in column order. Example: a decimal(10,2) column gets CSharpType "decimal",
            // Precision 10 and Scale 2.
            tables = ExecuteQueryAsDataTable(SchemaSQL).Rows.Cast<DataRow>()
                .GroupBy(r => r["TableName"].ToString())
                .Select(g => new Table
                {
                    TableName = g.Key,
                    Columns = g.Select(r => new Column
                    {
                        ColumnName = r["ColumnName"].ToString(),
                        CSharpType = ToCSharpType(r["SqlType"].ToString()),
                        // (n)varchar(max) 的长度为 -1，即不限长度
                        Precision = Convert.ToInt32(r["Precision"]) < 0 ? int.MaxValue : Convert.ToInt32(r["Precision"]),
                        Scale = Convert.ToInt32(r["Scale"]),
                        IsNullable = Convert.ToBoolean(r["IsNullable"]),
                        IsIdentity = Convert.ToBoolean(r["IsIdentity"]),
                        IsPrimaryKey = Convert.ToInt32(r["IsPrimaryKey"]) == 1,
                        DefaultValue = r["DefaultValue"].ToString()
                    }).ToList()
                }).ToList();
        }

        /// <summary>
        /// SQL 类型名转为 C# 类型名
        /// </summary>
        public static string ToCSharpType(string sqlType)
        {
            // Matching ignores case, so "NVarChar" gives "string". Any type not listed, such as
            // binary or time, gives "object". A null argument throws.
            switch (sqlType.ToLower())
            {
                case "char":
                case "varchar":
                case "nchar":
                case "nvarchar":
                case "text":
                case "ntext":
                case "xml":
                    return "string";
                case "int":
                    return "int";
                case "smallint":
                    return "short";
                case "tinyint":
                    return "byte";
                case "bigint":
                    return "long";
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney":
                    return "decimal";
                case "float":
                    return "double";
                case "real":
                    return "float";
                case "bit":
                    return "bool";
                case "date":
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                    return "DateTime";
                case "uniqueidentifier":
                    return "Guid";
                default:
                    return "object";
            }
        }

        /// <summary>
        /// Passes the params array on as a list, and a null array stays null, so callers can write
        /// parameters inline.
        /// </summary>
        public DataTable ExecuteQueryAsDataTable(string cmdText, CommandType cmdType = CommandType.Text, params DbParameter[] paras)
        {
            return ExecuteQueryAsDataTable(cmdText, cmdType, paras == null ? null : paras.ToList());
        }

        public object ExecuteQueryAsSingle(string cmdText, CommandType cmdType = CommandType.Text, params DbParameter[] paras)
        {
            return ExecuteQueryAsSingle(cmdText, cmdType, paras == null ? null : paras.ToList());
        }

        public int ExecuteNonQuery(string cmdText, CommandType cmdType = CommandType.Text, params DbParameter[] paras)
        {
            // An array already implements IList<DbParameter>, so it is cast rather than copied. A
            // null array stays null.
            return ExecuteNonQuery(cmdText, cmdType, (IList<DbParameter>)paras);
        }
    }
}
