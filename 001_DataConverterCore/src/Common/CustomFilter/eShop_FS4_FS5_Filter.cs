using DataConverter.Core.Model;

using System.Text;
using System.Linq.Expressions;
using System;

namespace DataConverter.Core.Common.CustomFilter
{
    /// <summary>
    /// 服装4 FS4 转换到 服装5 FS5
    /// </summary>
    [CustomFunction("eShop服装4", "eShop服装5")]
    public class eShop_FS4_FS5_Filter : CustomSqlFilter, ICustomSqlFilter
    {
        /// <summary>
        /// 构建自定义表 WHERE 条件式
        /// </summary>
        /// <param name="tableInfo">用于判断表名</param>
        /// <param name="whereClause">构建WHERE 条件</param>
        public void AppendCustomSqlWhere(TransTableInfo tableInfo, StringBuilder whereClause)
        {
            // Filter keys are lowercase method names, so the table name is lowercased to match.
            var tableName = tableInfo.Name.ToLowerInvariant();
            if (!_customFilters.ContainsKey(tableName))
            {
                return;
            }

            // Adds WHERE only when the clause does not already start with one. Every filter begins
            // with " AND ", so an added WHERE carries "1=1" for that AND to follow.
            if (!whereClause.ToString().TrimStart().StartsWith("where", StringComparison.CurrentCultureIgnoreCase))
            {
                whereClause.Append(" WHERE 1=1 ");
            }

            Action<StringBuilder> action = _customFilters[tableName];
            action(whereClause);
        }

        /// <summary>
        /// FS4与FS5字典表
        /// </summary>
        /// <param name="whereClause"></param>
        private void t_bd_base_code(StringBuilder whereClause)
        {
            // Colour, size and size-group codes are copied by eShop_FS4_FS5_Conversion into their
            // own tables, so they are excluded from the generic base-code copy.
            whereClause.Append(" AND type_no NOT IN('CO','CZ','ME','SE','SI')");
        }
    }
}
