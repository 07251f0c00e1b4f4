/*
 * Carries the outcome of an operation as a success flag, a message and an untyped payload, which
 * the caller must cast to the type it expects.
 */
namespace DataConverter.Core.Model
{
    public class ResponseInfo
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        public object Data { get; set; }
    }
}
