// Replaces the cloud member client: the attribute that marks a property as an Excel column.
using System;

namespace SiXun.eShop.CloudVIpService.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelColumnAttribute : Attribute
    {
        /// <summary>
        /// 列标题
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// 必填
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        /// 列顺序
        /// </summary>
        public int Order { get; set; }
    }
}
