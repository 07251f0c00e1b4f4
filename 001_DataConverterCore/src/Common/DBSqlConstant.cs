/*
 * Holds SQL text run against SQL Server's legacy catalog views (syscolumns, sysobjects, systypes,
 * syscomments). The queries read a table's column structure and test whether a connection, a table
 * or a column exists. The column aliases are Chinese, so any code reading the results must use
 * those exact names. Each query takes its table name, and where needed its column name, as the
 * parameters @TableName and @ColumnName.
 */
using System.Linq;

namespace DataConverter.Core.Common
{
    public class DBSqlConstant
    {
        public const string TableStructureSQL = "SELECT     \r\n" +
"          表名           =   d.name,     \r\n" +
"          字段序号       =   a.colorder,   \r\n" +
"          字段名           =   a.name,   \r\n" +
"          标识               =   case   when   COLUMNPROPERTY(   a.id,a.name,'IsIdentity')=1   then   '1'else   '0'   end,   \r\n" +
"          主键               =   case   when   exists(SELECT   1   FROM   sysobjects   where   xtype='PK'   and   parent_obj=a.id   and   name   in   (   \r\n" +
"                                            SELECT   name   FROM   sysindexes   WHERE   indid   in(   \r\n" +
"                                                  SELECT   indid   FROM   sysindexkeys   WHERE   id   =   a.id   AND   colid=a.colid)))   then   '1'   else   '0'   end,   \r\n" +
"          类型               =   b.name,   \r\n" +
"          占用字节数   =   a.length,   \r\n" +
"          长度               =   COLUMNPROPERTY(a.id,a.name,'PRECISION'),   \r\n" +
"          小数位数       =   isnull(COLUMNPROPERTY(a.id,a.name,'Scale'),0),   \r\n" +
"          允许空           =   case   when   a.isnullable=1   then   '1'else   '0'   end,   \r\n" +
"          默认值           =   isnull(e.text,'')    \r\n" +
"        FROM     \r\n" +
"                  syscolumns   a   \r\n" +
"        left   join     \r\n" +
"                  systypes   b     \r\n" +
"        on     \r\n" +
"                  a.xusertype=b.xusertype   \r\n" +
"        inner   join     \r\n" +
"                  sysobjects   d     \r\n" +
"        on     \r\n" +
"                  a.id=d.id     and   d.xtype='U'   and     d.name<>'dtproperties'   \r\n" +
"        left   join     \r\n" +
"                  syscomments   e     \r\n" +
"        on     \r\n" +
"                  a.cdefault=e.id           \r\n" +
"        where     \r\n" +
"                  d.name = @TableName        --如果只查询指定表,加上此条件   \r\n" +
"        order   by     \r\n" +
"                  a.id,a.colorder";

        /// <summary>
        /// A narrower form of the structure query for one column: it returns table name, column
        /// name, type, precision and key flag. It still joins syscomments but selects nothing from
        /// it.
        /// </summary>
        public const string ColumnInfoSQL = "SELECT     \r\n" +
"          表名           =   d.name,    \r\n" +
"          字段名           =   a.name,  \r\n" +
"          类型               =   b.name,  \r\n" +
"          长度               =   COLUMNPROPERTY(a.id,a.name,'PRECISION'),\r\n" +
"          主键               =   case   when   exists(SELECT   1   FROM   sysobjects   where   xtype='PK'   and   parent_obj=a.id   and   name   in   (   \r\n" +
"                                                    SELECT   name   FROM   sysindexes   WHERE   indid   in(   \r\n" +
"                                                          SELECT   indid   FROM   sysindexkeys   WHERE   id   =   a.id   AND   colid=a.colid)))   then   '1'   else   '0'   end   \r\n" +
"        FROM     \r\n" +
"                  syscolumns   a   \r\n" +
"        left   join     \r\n" +
"                  systypes   b     \r\n" +
"        on     \r\n" +
"                  a.xusertype=b.xusertype   \r\n" +
"        inner   join     \r\n" +
"                  sysobjects   d     \r\n" +
"        on     \r\n" +
"                  a.id=d.id     and   d.xtype='U'   and     d.name<>'dtproperties'   \r\n" +
"        left   join     \r\n" +
"                  syscomments   e     \r\n" +
"        on     \r\n" +
"                  a.cdefault=e.id          \r\n" +
"        where     \r\n" +
"                  d.name = @TableName and a.Name = @ColumnName\r\n" +
"        order   by     \r\n" +
"                  a.id,a.colorder";

        /// <summary>
        /// Any returned row shows that the connection can run queries against the catalog.
        /// </summary>
        public const string IsConnectionSQL = @"SELECT top 1 [name] from [sysobjects]";

        /// <summary>
        /// Matches only user tables (type 'U'), so a view or procedure with that name gives no row.
        /// </summary>
        public const string IsExistTableSQL = @"SELECT [name] from [sysobjects] where [TYPE] = 'U' AND [NAME] = @TableName";

        /// <summary>
        /// object_id resolves the table name, so an unknown table yields NULL and no row comes
        /// back.
        /// </summary>
        public const string IsExistColumnSQL = @"SELECT [name] FROM [syscolumns] WHERE [ID] = object_id(@TableName) AND [NAME] = @ColumnName";
    }
}
