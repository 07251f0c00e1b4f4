using System;
using DataConverter.Core.Model;
using System.Text;

namespace DataConverter.Core.Common.CustomFilter
{
    /// <summary>
    /// 服装9 到 服装5 
    /// </summary>
    [CustomFunction("服装9", "eShop服装5")]
    public class hb_FS9_FS5_Filter : CustomSqlFilter, ICustomSqlFilter
    {
        public void AppendCustomSqlWhere(TransTableInfo tableInfo, StringBuilder whereClause)
        {
            // The table name is lowercased to match the lowercase keys built from method names.
            var tableName = tableInfo.Name.ToLowerInvariant();
            if (!_customFilters.ContainsKey(tableName))
            {
                return;
            }

            // Filters start with " AND ", so a clause that gains WHERE here gets "1=1" for that
            // AND to follow.
            if (!whereClause.ToString().TrimStart().StartsWith("where", StringComparison.CurrentCultureIgnoreCase))
            {
                whereClause.Append(" WHERE 1=1 ");
            }

            Action<StringBuilder> action = _customFilters[tableName];
            action(whereClause);
        }


        private void t_bd_base_code(StringBuilder whereClause)
        {
            // Excludes the code types that hb_FS9_FS5_Conversion moves to the colour and size
            // tables.
            whereClause.Append(" AND type_no NOT IN('CO','CZ','ME','SE','SI')");
        }
    }
}
