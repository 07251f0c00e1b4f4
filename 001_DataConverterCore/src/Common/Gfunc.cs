/*
 * Static helpers for DES encryption and decryption of string fields, reading the entry program's
 * file version, and posting a JSON run report over HTTP. The one-argument DES overloads turn empty
 * input into "" and otherwise call the two-argument overloads with a fixed key. Encrypt and
 * decrypt derive the key and IV the same way, so text is only recovered with the key used to
 * encrypt it. Every method that can fail swallows the exception and returns "", so callers cannot
 * tell failure from empty output.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Net;

///描述：系统全局函数池
namespace DataConverter.Core.Common
{
    public class Gfunc
    {
        /// <summary>
        /// 字段DES加密（默认秘钥）
        /// </summary>
        /// <param name="originalValue"></param>
        /// <returns></returns>
        static public string DESEncrypt(string originalValue)
        {
            if (String.IsNullOrEmpty(originalValue)) return "";
            return DESEncrypt(originalValue, "DES_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// 字段DES解密（默认秘钥）
        /// </summary>
        /// <param name="encryptedValue"></param>
        /// <returns></returns>
        static public string DESDecrypt(string encryptedValue)
        {
            if (String.IsNullOrEmpty(encryptedValue)) return "";
            return DESDecrypt(encryptedValue, "DES_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// 字段DES加密
        /// </summary>
        /// <param name="originalValue"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        static public string DESEncrypt(string originalValue, string key)
        {
            try
            {
                // Padding with eight digits guarantees at least 8 characters before cutting, so
                // short or empty keys still yield a key. A null key also works, because C#
                // concatenation treats null as empty and gives "12345678".
                key = key + "12345678";
                // Because key already carries the padding, the first 8 characters here always
                // equal the key's. For example, "abc" gives key "abc12345" and IV "abc12345".
                string _iv8 = key + "12345678";
                key = key.Substring(0, 8);
                _iv8 = _iv8.Substring(0, 8);

                System.Security.Cryptography.SymmetricAlgorithm m_Des = new System.Security.Cryptography.DESCryptoServiceProvider();
                // Substring counts characters while DES needs exactly 8 bytes, so a non-ASCII
                // character in the first 8 yields more bytes. The setter then throws and the
                // method returns "".
                m_Des.Key = System.Text.Encoding.UTF8.GetBytes(key);
                m_Des.IV = System.Text.Encoding.UTF8.GetBytes(_iv8);

                System.Security.Cryptography.ICryptoTransform m_Encryption = m_Des.CreateEncryptor();
                // A null originalValue passed directly to this overload throws here and ends in
                // the catch.
                byte[] src = System.Text.Encoding.UTF8.GetBytes(originalValue);

                MemoryStream ms = new MemoryStream();
                System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(ms, m_Encryption, System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(src, 0, src.Length);
                // FlushFinalBlock writes the last padded block; without it the final partial block
                // would be missing from ms.
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();
                // Output is Base64, which is why DESDecrypt starts with FromBase64String.
                return System.Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// 字段DES解密
        /// </summary>
        /// <param name="encryptedValue"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        static public string DESDecrypt(string encryptedValue, string key)
        {
            try
            {

                key = key + "12345678";
                string _iv8 = key + "12345678";
                key = key.Substring(0, 8);
                _iv8 = _iv8.Substring(0, 8);

                System.Security.Cryptography.SymmetricAlgorithm m_Des = new System.Security.Cryptography.DESCryptoServiceProvider();
                m_Des.Key = System.Text.Encoding.UTF8.GetBytes(key);
                m_Des.IV = System.Text.Encoding.UTF8.GetBytes(_iv8);

                System.Security.Cryptography.ICryptoTransform m_Encryption = m_Des.CreateDecryptor();
                // Text that is not valid Base64, or was encrypted with another key, throws here or
                // at FlushFinalBlock, and the method returns "".
                byte[] src = System.Convert.FromBase64String(encryptedValue);

                MemoryStream ms = new MemoryStream();
                System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(ms, m_Encryption, System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(src, 0, src.Length);
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            // GetEntryAssembly is null when there is no managed entry point, and then "" is
            // returned.
            Assembly Asm = Assembly.GetEntryAssembly();
            if (Asm == null) return "";
            FileInfo FI = new FileInfo(Asm.Location);
            
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Asm.Location);
            if (info == null) return "";
            return "V" + info.FileVersion;
        }

        /// <summary>
        /// 上传运行日志
        /// </summary>
        /// <param name="dog_no">软件序列号|狗号</param>
        /// <param name="s_product">安装版本</param>
        /// <param name="d_product">运行版本</param>
        /// <param name="truns_no">业务类型</param>
        /// <param name="memo">业务备注内容</param>
        /// <returns></returns>
        public static string httpPosReportc(string dog_no, string version_t, string s_product, string d_product, string sd_db, string truns_no, string memo)
        {
            // Over-long values are trimmed and then cut, so "  abc " (length within its limit)
            // keeps its spaces. A null argument throws here, outside the try, so it reaches the
            // caller; sd_db and memo are never cut.
            if (dog_no.Trim().Length > 12) dog_no = dog_no.Trim().Substring(0, 12);
            if (version_t.Trim().Length > 10) version_t = version_t.Trim().Substring(0, 10);
            if (s_product.Trim().Length > 25) s_product = s_product.Trim().Substring(0, 25);
            if (d_product.Trim().Length > 25) d_product = d_product.Trim().Substring(0, 25);
            if (truns_no.Trim().Length > 25) truns_no = truns_no.Trim().Substring(0, 25);

            string query = "{\"c\":\"trunstool\",";
            // JavaScriptStringEncode escapes quotes, backslashes and control characters, so
            // hand-built concatenation still yields valid JSON strings.
            query += "\"dat\":{\"dog_no\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(dog_no) + "\",";
            query += "\"version_t\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(version_t) + "\",\"s_product\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(s_product) + "\",\"d_product\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(d_product) + "\",\"sd_db\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(sd_db) + "\",";
            query += "\"truns_no\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(truns_no) + "\",\"memo\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(memo) + "\"}}";
            string url = "http://monitor.example/traceplatform/api/app/reportc";
            try
            {
                var buffer = Encoding.UTF8.GetBytes(query);

                var webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/json";
                // The exact byte count is set before GetRequestStream, and the body must then be
                // exactly that many bytes.
                webRequest.ContentLength = buffer.Length;

                var requestStream = webRequest.GetRequestStream();
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();

                // GetResponse throws on non-success HTTP status codes or network errors, which the
                // catch turns into "".
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                using (var responseStream = webResponse.GetResponseStream())
                using (var ms = new MemoryStream())
                {
                    var data = new byte[512];
                    var length = 0;

                    // Copies the body in 512-byte chunks until Read returns 0, since a single Read
                    // may return only part of it.
                    while ((length = responseStream.Read(data, 0, data.Length)) > 0)
                    {
                        ms.Write(data, 0, length);
                    }
                    string jsonResult = Encoding.UTF8.GetString(ms.ToArray());
                    return jsonResult;
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Static and shared across the process; these auto-properties are null until some caller
        /// assigns them.
        /// </summary>
        public static Dictionary<string, string> dictEncMobile { get; set; }
        public static Dictionary<string, string> dictEncAmt { get; set; }
    }
}
