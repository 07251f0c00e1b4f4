/*
 * Generic request envelope pairing a version string with a typed data payload.
 */
using System;

namespace DataConverter.Core.Common
{
    [System.Reflection.Obfuscation]
    public class Request<T>
    {
        public string Version { get; set; }

        /// <summary>
        /// 加密后的数据
        /// </summary>
        public T Data { get; set; }
    }
}
