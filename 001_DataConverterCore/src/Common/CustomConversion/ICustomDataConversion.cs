using DataConverter.Core.Model;

namespace DataConverter.Core.Common.CustomConversion
{
    /// <summary>
    /// 自定义数据转换
    /// </summary>
    public interface ICustomDataConversion
    {
        /// <summary>
        /// 数据转换，包括记录数的校验需自行处理
        /// </summary>
        /// <param name="transHelper"></param>
        void Transmission(ITransHelper transHelper);
    }
}
