/*
 * Backs the converter with a local SQLite store and SQL Server catalog queries: it reads the list
 * of tables to convert, keeps per-table resume points in t_bd_breakpoint, runs shell commands and
 * builds metadata queries as text. Every database method creates its own SqlLiteDalBase, opens it,
 * runs one statement and closes it, so no connection is held between calls. InitBreakPointData
 * empties the breakpoint table before reading it, while InitSecBreakPointData reads what is
 * already saved; InsertBreakPoint and UpdateBreakPoint then write rows keyed by table_no. String
 * values pass through SqlEscape before being placed into SQL text.
 */
using DataConverter.Core.DBHelper;
using DataConverter.Core.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace DataConverter.Core.BLL
{
    public class SqlLiteTransBLL
    {

        public List<eShop5TransKLTable> GetTables()
        {
            List<eShop5TransKLTable> list = new List<eShop5TransKLTable>();
            SqlLiteDalBase dal = new SqlLiteDalBase();
            try
            {
                dal.dbOpen();
                // Rows whose tranform_type is truncate are left out, so they never appear in the
                // returned list.
                System.Data.DataTable dt = dal.DB.Query("select * from t_bd_table where tranform_type!='truncate'");
                // The connection is closed before mapping because the DataTable already holds the
                // query results.
                dal.dbClose();
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    list.Add(new eShop5TransKLTable()
                    {
                        ProductCode = row["product_code"].ToString(),
                        Name = row["name"].ToString(),
                        SourceName = row["source_name"].ToString(),
                        TargetName = row["target_name"].ToString(),
                        TranformType = row["tranform_type"].ToString()
                    });
                }
            }
            catch (Exception) 
            { 
                // Closes the connection when the open or query fails and rethrows, so the caller
                // still sees the original exception.
                dal.dbClose();
                throw;
            }
            return list;
        }

        public string ExeCommand(string commandText)
        {
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            string strOutput = null;
            try
            {
                p.Start();
                // Standard error is drained asynchronously so the child cannot stall on a full
                // error pipe while standard output is read to the end.
                p.BeginErrorReadLine();
                // Switches to drive C: first, then runs the command, then sends exit so cmd.exe
                // ends and ReadToEnd can return.
                p.StandardInput.WriteLine("C:");
                p.StandardInput.WriteLine(commandText);
                p.StandardInput.WriteLine("exit");
                strOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            }
            catch (Exception e)
            {
                // A start or I/O failure returns the exception message in place of output, so
                // callers get a string either way.
                strOutput = e.Message;
            }
            return strOutput;
        }

        private bool TruncateBreakPoint()
        {
            SqlLiteDalBase dal = new SqlLiteDalBase();
            dal.dbOpen();
            // Returns false when the table was already empty, since zero rows were deleted.
            int result = dal.DB.ExecuteSql(" delete from t_bd_breakpoint");
            dal.dbClose();
            if (result <= 0)
            {
                return false;
            }
            return true;
        }

        public bool InsertBreakPoint(string tableNo,string breakPoint)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into t_bd_breakpoint(table_no,break_point) values(");
            // Each value is wrapped in single quotes after SqlEscape doubles embedded quotes, e.g.
            // a'b becomes 'a''b'.
            strSql.Append("'" + SqlEscape(tableNo) + "','" + SqlEscape(breakPoint) + "'" + ")");
            SqlLiteDalBase dal = new SqlLiteDalBase();
            dal.dbOpen();
            int result = dal.DB.ExecuteSql(strSql.ToString());
            dal.dbClose();
            if (result <= 0)
            {
                return false;
            }
            return true;
        }

        public bool UpdateBreakPoint(string tableNo, string breakPoint)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update t_bd_breakpoint set break_point = ");
            strSql.Append("'" + SqlEscape(breakPoint) + "'" + " where table_no = " + "'" + SqlEscape(tableNo) + "'");
            SqlLiteDalBase dal = new SqlLiteDalBase();
            dal.dbOpen();
            int result = dal.DB.ExecuteSql(strSql.ToString());
            dal.dbClose();
            // False means no row carries that table_no, so nothing was changed.
            if (result <= 0)
            {
                return false;
            }
            return true;
        }

        public System.Data.DataTable InitBreakPointData()
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            // The result of clearing is ignored, so the query below runs on an emptied table and
            // returns its columns with no rows.
            TruncateBreakPoint();
            SqlLiteDalBase dal = new SqlLiteDalBase();
            dal.dbOpen();
            dt = dal.DB.Query("select * from t_bd_breakpoint");
            dt.TableName = "t_bd_breakpoint";
            dal.dbClose();
            return dt;
        }

        /// <summary>
        /// Runs the same query as InitBreakPointData without clearing first, so previously saved
        /// break points are returned.
        /// </summary>
        public System.Data.DataTable InitSecBreakPointData()
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            SqlLiteDalBase dal = new SqlLiteDalBase();
            dal.dbOpen();
            dt = dal.DB.Query("select * from t_bd_breakpoint");
            dt.TableName = "t_bd_breakpoint";
            dal.dbClose();
            return dt;
        }

        public string ColumnSQL(string tableName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" SELECT c.NAME AS [ColumnName],");
            // The left join matches only columns of the primary key index, so ISNULL turns a
            // missing match into 0 and PrimaryKey is 1 only for key columns.
            sb.Append("     ISNULL(i.is_primary_key, 0) [PrimaryKey],c.system_type_id");
            sb.Append(" FROM sys.columns c");
            sb.Append(" LEFT OUTER JOIN(sys.index_columns ic");
            sb.Append(" INNER JOIN sys.indexes i ON ic.object_id = i.object_id AND i.is_primary_key = 1 AND ic.index_id = i.index_id");
            sb.Append(" ) ON ic.object_id = c.object_id AND ic.column_id = c.column_id");
            // Only builds the text; it has to be run on the SQL Server database that owns
            // tableName, and rows come back in column order.
            sb.Append(" WHERE c.object_id = OBJECT_ID('"+ SqlEscape(tableName) + "') ORDER BY c.Column_ID");
            return sb.ToString();
        }

        public string ColumnDefaultValueSQL(string tableName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" SELECT  SCOL.name, SCOM.text AS value");
            sb.Append("    FROM    syscolumns SCOL");
            sb.Append("   LEFT JOIN syscomments SCOM ON SCOL.cdefault = SCOM.id");
            // value is null for columns without a default, because the left join finds no
            // syscomments row.
            sb.Append(" WHERE   SCOL.id = OBJECT_ID('" + SqlEscape(tableName) + "')");
            return sb.ToString();
        }

        private static string SqlEscape(string value)
        {
            // Null becomes an empty string, and each single quote is doubled so the value stays
            // inside one SQL literal.
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
