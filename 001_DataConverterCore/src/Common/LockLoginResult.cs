/*
 * Data shapes for a lock login response. LockOperResult wraps any payload with a message and a
 * version string. LockLoginResultData carries the login fields, all as strings.
 */
using System;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// 接口通用返回
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    public class LockOperResult<TData>
    {
        /// <summary>
        /// 数据
        /// </summary>
        public TData Data { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///帐套工具版本信息
        /// </summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// Every property is a settable string with no parsing, so values such as SysNewDate hold
    /// whatever text was assigned.
    /// </summary>
    public class LockLoginResultData
    {
        public string LockNo { get; set; }
        public string SerialNo { get; set; }
        public string SysNewDate { get; set; }
        public string ControlIdentification { get; set; }
        public string RegNum { get; set; }
        public string BranchRegNum { get; set; }
        public string DynamicKey { get; set; }
        public string Content { get; set; }
        public string Sign { get; set; }

        public string Customer { get; set; }
    }

}
