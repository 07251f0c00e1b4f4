using System;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// Code and Message report the result; Version lets the client decide whether to upgrade.
    /// </summary>
    [System.Reflection.Obfuscation]
    public class Response<T> where T : class
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 消息描述 可以为空
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 加密后的数据 encrypt content
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// 服务端返回版本，用于判断是否升级
        /// </summary>
        public string Version { get; set; }


    }

    /// <summary>
    /// Content carries the encrypted payload; DataContent adds a signature for it.
    /// </summary>
    [System.Reflection.Obfuscation]
    public class Default
    {
        public string Content { get; set; } //加密串
    }

    [System.Reflection.Obfuscation]
    public class DataContent : Default
    {
        public string Sign { get; set; }//签名
    }
}
