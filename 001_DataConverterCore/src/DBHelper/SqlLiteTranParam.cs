/*
 * Pairs one SQL statement with its SQLite parameter array; both fields are public and can be set
 * directly or through the two-argument constructor.
 */
using System.Data.SQLite;

namespace DataConverter.Core.DBHelper
{
    public class SqlLiteTranParam
    {
        public string sql;
        public SQLiteParameter[] param;

        public SqlLiteTranParam() { }
        public SqlLiteTranParam(string sql, SQLiteParameter[] param)
        {
            this.sql = sql;
            this.param = param;
        }
    }
}
