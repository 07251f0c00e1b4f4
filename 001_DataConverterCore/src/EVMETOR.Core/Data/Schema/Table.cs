/*
 * Plain data holders for one table and its columns. MsSqlHelper.LoadSchema fills them from the
 * system catalog, and the import rules read them.
 */
using System.Collections.Generic;

namespace EVMETOR.Core.Data.Schema
{
    /// <summary>
    /// 数据库表结构
    /// </summary>
    public class Table
    {
        public string TableName { get; set; }

        public List<Column> Columns { get; set; }
    }

    /// <summary>
    /// 数据库列结构
    /// </summary>
    public class Column
    {
        public string ColumnName { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsIdentity { get; set; }

        public bool IsNullable { get; set; }

        /// <summary>
        /// 对应的C#类型名("string"、"int"、"decimal"、"DateTime"...)
        /// </summary>
        public string CSharpType { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// 字符列为最大字符数，数字列为精度
        /// </summary>
        public int Precision { get; set; }

        /// <summary>
        /// Number of digits after the decimal point. The member rules treat Precision minus Scale
        /// as the allowed count of integer digits, so decimal(10,2) allows 8.
        /// </summary>
        public int Scale { get; set; }
    }
}
