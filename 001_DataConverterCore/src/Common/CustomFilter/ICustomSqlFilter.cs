using System.Text;

namespace DataConverter.Core.Common.CustomFilter
{
    /// <summary>
    /// 自定义源Db SQL过滤条件
    /// </summary>
    public interface ICustomSqlFilter
    {
        /// <summary>
        /// 构建自定义表 WHERE 条件式   
        /// </summary>
        /// <param name="tableInfo">用于判断表名</param>
        /// <param name="whereClause">构建WHERE 条件</param>
        void AppendCustomSqlWhere(Model.TransTableInfo tableInfo, StringBuilder whereClause);
    }
}
