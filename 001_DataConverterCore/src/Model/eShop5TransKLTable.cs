/*
 * Plain data holder pairing a name and product code with a source table, a target table and a
 * transformation type string; it has no behaviour.
 */
namespace DataConverter.Core.Model
{
    public class eShop5TransKLTable
    {
        public string Name { get; set; }

        public string ProductCode { get; set; }
        /// <summary>
        /// 源表
        /// </summary>
        public string SourceName { get; set; }

        //目标对应表
        public string TargetName { get; set; }

        /// <summary>
        /// 转换类型
        /// </summary>
        public string TranformType { get; set; }
    }
}
