/*
 * Records one value correction as a table name, a column name, the value before and the value
 * after, each exposed as a string property over a private backing field.
 */
namespace DataConverter.Core.Model
{
    public class DataRecoveryInfo
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }
        /// <summary>
        /// 列名
        /// </summary>
        public string ColumnName
        {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }
        /// <summary>
        /// 原值
        /// </summary>
        public string OldValue
        {
            get { return _OldValue; }
            set { _OldValue = value; }
        }
        /// <summary>
        /// 新值
        /// </summary>
        public string NewValue
        {
            get { return _NewValue; }
            set { _NewValue = value; }
        }

        #region internal variable

        /// <summary>
        /// All four start as string.Empty, so a new instance reads empty rather than null; the
        /// setters still accept null.
        /// </summary>
        private string _TableName = string.Empty;
        private string _ColumnName = string.Empty;
        private string _OldValue = string.Empty;
        private string _NewValue = string.Empty;

        #endregion
    }
}
