/*
 * Wraps a native library's startup, encryption and decryption exports: .NET strings and decimals
 * are passed in, results come back through StringBuilder buffers, and trailing null characters are
 * trimmed from each returned string. Startup builds an RSA-encrypted info block that includes a
 * random key made once per process, and records each server|database pair whose native InitPos
 * returned 0 in a shared table. The Money helpers and PhoneDecrypt check that table and return an
 * empty string for pairs that were never set up. Log lines go to a delegate supplied at startup
 * or, when none is set, to a daily text file under the application's log folder. All state is
 * static, so every caller in the process shares the dynamic key, the table of initialized pairs
 * and the logger.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using DataConverter.Core.Utils;

namespace DataConverter.Core.Common
{
    /// <summary>
    /// IssO2O接口操作类
    /// </summary>
    public class IssO2OApi
    {
        /// <summary>
        /// Logger delegate, replaced by InitPosApi_ESXN or InitPosApi_Myab on each call that does
        /// not return early; WriteLog uses it when it is non-null and falls back to WriteVipLog
        /// otherwise.
        /// </summary>
        private static Action<string> WriteInfo;
        /// <summary>
        /// 动态密钥
        /// </summary>
        private static string m_dynamicKey = string.Empty;
        #region IssO2O dll
        /// <summary>   
        /// 产品初始化（调用TXSS系列产品都需要先调用本方法，传入相应的产品码，否则会报错）  
        /// </summary>   
        /// <param name="lpszProductcode">产品关键字标记</param>   
        /// <param name="lpszTitle">连接名称，用于调用错误时提示</param>   
        /// <param name="lpszServer">数据库服务器的IP地址,空串表示本机</param>
        /// <param name="lpszDbName">数据库名称</param>
        /// <param name="lpszUid">数据库登录名</param>
        /// <param name="lpszPwd">数据库登录密码</param>
        /// <param name="spid">数据库SPID,传入0则表示无须判断SPID</param>
        /// <param name="info">校验信息内容</param>   
        /// <returns>[0]=初始化成功，[其他]=初始化失败</returns>   
        [DllImport("IssO2O.dll", EntryPoint = "InitPos", CharSet = CharSet.Ansi)]
        static extern int InitPos(string lpszProductcode, string lpszTitle, string lpszServer, string lpszDbName,
                   string lpszUid, string lpszPwd, int spid, string info);
        /// <summary>
        /// 获取加密锁的内容描述
        /// </summary>
        /// <param name="lpszServer"></param>
        /// <param name="dbName"></param>
        /// <param name="sbInfo"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        [DllImport("IssO2O.dll", EntryPoint = "GetDongleInfo", CharSet = CharSet.Ansi)]
        public static extern bool GetDongleInfo(string lpszServer, string dbName, StringBuilder sbInfo, int size);

        /// <summary>
        /// In-place exports: the StringBuilder carries the input in and the result out, and no
        /// capacity argument is passed; pbStrEncrypt, pbStrDecrypt, pbNewEncrypt and pbNewDecrypt
        /// below wrap these four.
        /// </summary>
        [DllImport("IssO2O.dll", EntryPoint = "pbEncrypt", CharSet = CharSet.Ansi)]
        static extern void pbEncrypt(string lpszServer, string dbName, StringBuilder sb);
        [DllImport("IssO2O.dll", EntryPoint = "pbDecrypt", CharSet = CharSet.Ansi)]
        static extern void pbDecrypt(string lpszServer, string dbName, StringBuilder sb);
        [DllImport("IssO2O.dll", EntryPoint = "pbNewEncrypt", CharSet = CharSet.Ansi)]
        static extern void pbNewEncrypt(string lpszServer, string dbName, StringBuilder sb);
        [DllImport("IssO2O.dll", EntryPoint = "pbNewDecrypt", CharSet = CharSet.Ansi)]
        static extern void pbNewDecrypt(string lpszServer, string dbName, StringBuilder sb);

        // 函数声明多加了个 CharSet = CharSet.Ansi 参数
        [DllImport("IssO2O.dll", EntryPoint = "desEncrypt", CharSet = CharSet.Ansi)]
        public static extern bool desEncrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "desDecrypt", CharSet = CharSet.Ansi)]
        public static extern bool desDecrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "desEnStr", CharSet = CharSet.Ansi)]
        public static extern bool desEnStr(string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "desDeStr", CharSet = CharSet.Ansi)]
        public static extern bool desDeStr(string source, StringBuilder sbBuffer, int size);
        /// <summary>
        /// Each of these exports takes an output buffer and its size; the public overloads with the
        /// same names compute that size and give the StringBuilder the same capacity.
        /// </summary>
        [DllImport("IssO2O.dll", EntryPoint = "of_2015encrypt", CharSet = CharSet.Ansi)]
        static extern int of_2015encrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_2015decrypt", CharSet = CharSet.Ansi)]
        static extern int of_2015decrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_2019encrypt", CharSet = CharSet.Ansi)]
        static extern int of_2019encrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_2019decrypt", CharSet = CharSet.Ansi)]
        static extern int of_2019decrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_2020encrypt", CharSet = CharSet.Ansi)]
        static extern int of_2020encrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_2020decrypt", CharSet = CharSet.Ansi)]
        static extern int of_2020decrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_2021encrypt", CharSet = CharSet.Ansi)]
        static extern int of_2021encrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_2021decrypt", CharSet = CharSet.Ansi)]
        static extern int of_2021decrypt(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_encryptphoneno", CharSet = CharSet.Ansi)]
        static extern int of_encryptphoneno(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_decryptphoneno", CharSet = CharSet.Ansi)]
        static extern int of_decryptphoneno(string lpszServer, string dbName, string source, StringBuilder sbBuffer, int size);
        /// <summary>
        /// The amount exports differ from the string ones: encryption takes a double, and
        /// decryption returns the amount directly as a double instead of filling a buffer.
        /// </summary>
        [DllImport("IssO2O.dll", EntryPoint = "of_amt_encrypt", CharSet = CharSet.Ansi)]
        static extern int of_amt_encrypt(string lpszServer, string dbName, double amt, StringBuilder sbBuffer, int size);
        [DllImport("IssO2O.dll", EntryPoint = "of_amt_decrypt", CharSet = CharSet.Ansi)]
        static extern double of_amt_decrypt(string lpszServer, string dbName, string str);
        [DllImport("IssO2O.dll", EntryPoint = "of_Hb9Decrypt", CharSet = CharSet.Ansi)]
        static extern bool of_Hb9Decrypt(string lpszServer, string dbName, string lpszData, StringBuilder sbBuffer, int size);
        /// <summary>
        /// Combines a document number, a time string and an amount into one encrypted output
        /// written to the buffer.
        /// </summary>
        [DllImport("IssO2O.dll", EntryPoint = "of_data_encrypt", CharSet = CharSet.Ansi)]
        static extern int of_data_encrypt(string lpszServer, string dbName, string no, string time, double amt, StringBuilder sbBuffer, int size);
        /// <summary>
        /// Writes the library's message text for the given server and database into the buffer;
        /// GetLastMessage reads it this way.
        /// </summary>
        [DllImport("IssO2O.dll", EntryPoint = "GetCloudDllErr", CharSet = CharSet.Ansi)]
        static extern void GetCloudDllErr(string lpszServer, string dbName, StringBuilder sbBuffer, int size);
        #endregion

        #region dll

        /// <summary>
        /// 产品初始化
        /// </summary>
        /// <param name="productcode">产品关键字标记</param>
        /// <param name="lpszTitle">连接名称，用于调用错误时提示</param>
        /// <param name="lpszServer">数据库服务器的IP地址,空串表示本机</param>
        /// <param name="lpszDbName">数据库名称</param>
        /// <param name="lpszUid">数据库登录名</param>
        /// <param name="lpszPwd">数据库登录密码</param>
        /// <param name="spid">SPID</param>
        /// <returns></returns>
        public static int InitPos(string productcode, string lpszTitle, string lpszServer, string lpszDbName, string lpszUid, string lpszPwd, int spid)
        {
            // The key is made only while it is still empty, so every later InitPos call in the
            // process reuses the same value.
            if (string.IsNullOrEmpty(m_dynamicKey))
            {
                Guid nguid = Guid.NewGuid();
                // Format "N" gives 32 hex digits with no hyphens, and the first 16 are kept as the
                // key.
                m_dynamicKey = nguid.ToString("N").Substring(0, 16);
            }

            // The public key is put together from four string literals and is used only by the
            // RSAEncrypt call below.
            string public_key = string.Empty;
            public_key += "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQC2V6PqNqdfVK5e7u1S80md7GXT";
            public_key += "knXj81kciUe2Qbldo+7Q9AmfkH31t8Zx3x7u5fOM6JTW5iYlWXkx2w7+4GuAN0OF";
            public_key += "mTukrdxxfAx6Jxjavs7qXuJ6EyTytqYlMw404JKe0onmzj72/lyKp5fNpv1ORe8w";
            public_key += "eP1SNKou1DnR31l3IwIDAQAB";

            // The plaintext is a header line, the local time as yyyy-MM-dd HH:mm:ss, the product
            // code and the dynamic key, each ending in a newline.
            string sourceText = "[SIXUN]\n" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n" + productcode + "\n" + m_dynamicKey + "\n";
            // The text is encoded as GB2312 before RSA encryption, and the ciphertext becomes the
            // info argument of the native InitPos.
            sourceText = SignatureTool.RSAEncrypt(sourceText, public_key, "GB2312", false);
            // The extra string argument makes this call resolve to the eight-parameter extern;
            // InitPosApi_ESXN and InitPosApi_Myab treat a return of 0 as success.
            return InitPos(productcode, lpszTitle, lpszServer, lpszDbName, lpszUid, lpszPwd, spid, sourceText);
        }
        /// <summary>
        /// of加密，用于加密 销售单号、单据时间、单据金额等，可以防止单据被修改
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="no">单号</param>
        /// <param name="time">时间</param>
        /// <param name="amt">金额（大写金额）</param>
        /// <returns></returns>
        public static string of_data_encrypt(string dbServer, string dbname, string no, string time, decimal amt)
        {
            // Fixed 128-character buffer, whatever the lengths of the number and time strings.
            StringBuilder _sb = new StringBuilder(128);
            // The export takes a double, so the decimal is converted first; digits beyond what a
            // double can hold are rounded away at this point.
            double am = (double)amt;
            of_data_encrypt(dbServer, dbname, no, time, am, _sb, 128);
            // Trailing null characters left in the buffer are removed, as in every other wrapper
            // here that returns a string.
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// of_2015加密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_2015encrypt(string dbServer, string dbname, string str)
        {
            // Capacity is based on the GB2312 byte count rather than the .NET character count, so
            // each Chinese character counts as two bytes; a null str throws ArgumentNullException
            // here.
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            // Rounds the byte count up to a multiple of 8, doubles it and adds one: 5 bytes → 8 →
            // 16 → 17, and 9 bytes → 16 → 32 → 33.
            len = ((len + 7) / 8 * 8) * 2 + 1;
            StringBuilder _sb = new StringBuilder(len);
            // Only the buffer contents are used as the result; the export's int return value is
            // not examined.
            of_2015encrypt(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// of_2015解密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_2015decrypt(string dbServer, string dbname, string str)
        {
            // Decrypt wrappers size the buffer to the ciphertext's GB2312 byte count, so an empty
            // ciphertext gives a zero-capacity buffer and size 0.
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            StringBuilder _sb = new StringBuilder(len);
            of_2015decrypt(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }
        /// <summary>
        /// of_2019加密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_2019encrypt(string dbServer, string dbname, string str)
        {
            // Same sizing as of_2015encrypt; the two differ only in which export they call.
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            len = ((len + 7) / 8 * 8) * 2 + 1;
            StringBuilder _sb = new StringBuilder(len);
            of_2019encrypt(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// of_2019解密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_2019decrypt(string dbServer, string dbname, string str)
        {
            // Same sizing by ciphertext byte count as of_2015decrypt.
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            StringBuilder _sb = new StringBuilder(len);
            of_2019decrypt(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// of_2020加密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_2020encrypt(string dbServer, string dbname, string str)
        {
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            // Capacity is ceil(n/3)*4 + 1, the Base64 length of n bytes plus one: 6 bytes → 2*4+1
            // = 9, and 7 bytes → 3*4+1 = 13.
            if (len % 3 == 0)
            {
                len = (len / 3) * 4 + 1;
            }
            else
            {
                len = ((len / 3) + 1) * 4 + 1;
            }
            StringBuilder _sb = new StringBuilder(len);
            of_2020encrypt(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// of_2020解密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_2020decrypt(string dbServer, string dbname, string str)
        {
            // Buffer sized to the ciphertext's GB2312 byte count, as in the other decrypt
            // wrappers.
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            StringBuilder _sb = new StringBuilder(len);
            of_2020decrypt(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// of_2021加密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_2021encrypt(string dbServer, string dbname, string str)
        {
            // Fixed 256-character buffer that does not depend on the input length; MoneyEncrypt
            // calls this with the string form of a parsed decimal.
            StringBuilder _sb = new StringBuilder(256);
            of_2021encrypt(dbServer, dbname, str, _sb, 256);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }
        /// <summary>
        /// of_2021解密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_2021decrypt(string dbServer, string dbname, string str)
        {
            // MoneyDecrypt goes through here; capacity is the ciphertext's GB2312 byte count.
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            StringBuilder _sb = new StringBuilder(len);
            of_2021decrypt(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }
        /// <summary>
        /// 手机号加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_encryptphoneno(string str)
        {
            StringBuilder _sb = new StringBuilder(128);
            // Empty server and database names are passed, so this wrapper takes no connection
            // arguments, unlike of_decryptphoneno; the output has 128 characters of room.
            of_encryptphoneno("", "", str, _sb, 128);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }
        /// <summary>
        /// 手机号解密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_decryptphoneno(string dbServer, string dbname, string str)
        {
            // PhoneDecrypt calls this only for inputs longer than 11 characters, and only after
            // its initialization check passes.
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            StringBuilder _sb = new StringBuilder(len);
            of_decryptphoneno(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// Hb9解密
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbname"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string of_Hb9Decrypt(string dbServer, string dbname, string str)
        {
            // Buffer sized to the input's GB2312 byte count, as in the other decrypt wrappers.
            int len = Encoding.GetEncoding("GB2312").GetByteCount(str);
            StringBuilder _sb = new StringBuilder(len);
            of_Hb9Decrypt(dbServer, dbname, str, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }
        /// <summary>
        /// 对金额进行加密
        /// </summary>
        /// <param name="dbServer">SQLSERVER数据库IP</param>
        /// <param name="dbname">数据库名</param>
        /// <param name="amt">要加密的金额</param>
        /// <returns>返回一个加密的字符</returns>
        public static string AmountEncrypt(string dbServer, string dbname, decimal amt)
        {
            // Fixed capacity of 8 * 4 + 1 = 33 characters.
            int len = 8 * 4 + 1;
            StringBuilder _sb = new StringBuilder(len);
            // The decimal is narrowed to the double the export expects.
            double value = (double)amt;
            of_amt_encrypt(dbServer, dbname, value, _sb, len);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// 对加密的金额进行解密
        /// </summary>
        /// <param name="dbServer">SQLSERVER数据库IP</param>
        /// <param name="dbname">数据库名</param>
        /// <param name="str">要解密的金额密文</param>
        /// <returns>返回一个解密的金额</returns>
        public static decimal AmountDecrypt(string dbServer, string dbname, string str)
        {
            // The export returns the amount itself, so no buffer sizing or trimming is needed.
            double value = of_amt_decrypt(dbServer, dbname, str);
            // Rounding to 4 places removes floating-point residue before the decimal cast, so
            // 12.49999999998 becomes 12.5; a NaN or out-of-range double makes the cast throw
            // OverflowException.
            return (decimal)(Math.Round(value, 4));
        }

        /// <summary>
        /// 获取加密锁中的信息
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static string GetDongleInfo(string dbServer, string dbName)
        {
            // 1024-character buffer for the dongle description text.
            StringBuilder _sb = new StringBuilder(1024);
            GetDongleInfo(dbServer, dbName, _sb, 1024);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        /// <summary>二维码正式环境加密方法声明</summary>
        /// <param name="str">明文 或者 密文 取决于调用的函数的加密和解密</param>
        /// <returns>密文 或者 明文 取决于调用的函数的加密和解密</returns>

        public static string pbStrEncrypt(string dbServer, string dbName, string str)
        {
            // 第一个参数为数据库SERVER地址，如果有多个数据库连接就用多个参数接收；
            StringBuilder sb = new StringBuilder(str);
            // The builder starts out holding the input text, and the export rewrites it in place;
            // the result is whatever the builder holds afterwards, with trailing nulls trimmed.
            pbEncrypt(dbServer, dbName, sb);
            return sb.ToString().TrimEnd(new char[] { '\0' });
        }
        /// <summary>
        /// 二维码正式环境解密方法声明
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbName"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string pbStrDecrypt(string dbServer, string dbName, string str)//str是要解密的串
        {
            StringBuilder sb = new StringBuilder(str);
            // Same in-place pattern as pbStrEncrypt, using the matching decrypt export.
            pbDecrypt(dbServer, dbName, sb);
            return sb.ToString().TrimEnd(new char[] { '\0' });
        }
        /// <summary>
        /// 二维码测试环境加密方法声明
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbName"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string pbNewEncrypt(string dbServer, string dbName, string str)
        {
            StringBuilder sb = new StringBuilder(str);
            // Same in-place pattern, using the pbNew encrypt export.
            pbNewEncrypt(dbServer, dbName, sb);
            return sb.ToString().TrimEnd(new char[] { '\0' });
        }
        /// <summary>
        /// 二维码测试环境解密方法声明
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbName"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string pbNewDecrypt(string dbServer, string dbName, string str)
        {
            StringBuilder sb = new StringBuilder(str);
            // Same in-place pattern, using the pbNew decrypt export.
            pbNewDecrypt(dbServer, dbName, sb);
            return sb.ToString().TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// Reads the native message text into a 1024-character buffer; the InitPosApi methods log
        /// it after InitPos when useLog is true.
        /// </summary>
        public static string GetLastMessage(string dbServer, string dbName)
        {
            StringBuilder _sb = new StringBuilder(1024);
            GetCloudDllErr(dbServer, dbName, _sb, 1024);
            return _sb.ToString().TrimEnd(new[] { '\0' });
        }

        public delegate object GetSingleFun(string sql);

        /// <summary>
        /// Hashtable.Synchronized wraps the table so that writes are serialized by a lock; keys are
        /// the trimmed server and database names joined with '|', such as "srv|db", and the value
        /// "1" marks a pair whose InitPos returned 0.
        /// </summary>
        private static System.Collections.Hashtable m_hash = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
        private static string m_server = string.Empty, m_dbName = string.Empty;
        /// <summary>
        /// 初始化一次性
        /// </summary>
        /// <param name="server"></param>
        /// <param name="dbName"></param>
        /// <param name="func">获取单据的方法</param>
        /// <param name="Logger">日志方法</param>
        /// <param name="useLog">是否输出日志</param>
        /// <param name="user">用户名</param>
        /// <param name="pwd">密码</param>
        /// <returns></returns>
        public static bool InitPosApi_ESXN(string server, string dbName, GetSingleFun func, Action<string> Logger, bool useLog = false, string user = "pos_user", string pwd = "<DB_PASSWORD>")
        {
            // An entry of "1" for the pair returns true at once, even if InitPosApi_Myab set it,
            // because both initializers use the same key format; a failed earlier attempt leaves
            // no entry, so the next call tries again.
            if (m_hash.ContainsKey(server.Trim() + "|" + dbName.Trim()) && (m_hash[server.Trim() + "|" + dbName.Trim()] as string).Equals("1"))
            {
                //已经初始化过
                return true;
            }
            m_server = server;
            m_dbName = dbName;
            // The logger is replaced before InitPos is attempted, so it stays in effect even when
            // initialization fails.
            WriteInfo = Logger;
            //正式环境：eshopxn6
            string productCode = "eshopxn6";
            //正式环境：思迅eShop小牛6
            string title = "思迅eShop小牛6";
            int spid = -1;
            // The session id read here is passed to InitPos as the SPID argument.
            object obj = func.Invoke("select @@spid as ID");
            if (obj == null || obj.ToString() == string.Empty)
            {
                spid = -1;
            }
            spid = Convert.ToInt32(obj);
            // The database login comes from the optional user and pwd parameters.
            int result = InitPos(productCode, title, server, dbName, user, pwd, spid);
            if (useLog)
            {
                // The native message is fetched only when logging is requested, and it is written
                // together with the return code and every input except the credentials.
                var strMsg = GetLastMessage(server, dbName);
                WriteLog(string.Format("加密dll初始化:retCode:{0},spid:{1},productCode:{2},title:{3},server:{4},dbName:{5},message:{6}", result, spid, productCode, title, server, dbName, strMsg));
            }

            if (result == 0)
            {
                // Only a return of 0 marks the pair; any other code returns false and leaves the
                // table unchanged.
                m_hash[server.Trim() + "|" + dbName.Trim()] = "1";
                return true;
            }
            return false;
        }

        /// <summary>
        /// 金额加密
        /// </summary>
        /// <param name="server"></param>
        /// <param name="dbName"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static string MoneyEncrypt(string server, string dbName, string amount, bool writeLog = true)
        {
            bool flag = false;
            // Initialization check against m_hash; for a pair that was never initialized, the raw
            // amount is logged with marker #0 and an empty string is returned.
            if (m_hash.ContainsKey(server.Trim() + "|" + dbName.Trim()) && (m_hash[server.Trim() + "|" + dbName.Trim()] as string).Equals("1"))
            {
                flag = true;
            }
            if (!flag)
            {
                WriteLog(string.Format("金额加密前字符串.{0},#0", amount));
                return "";
            }
            // Whitespace is trimmed before validation; an empty result logs marker #1 and a
            // non-decimal string logs #2, and both return an empty string. A null amount throws
            // here once the pair is initialized.
            string str = amount.Trim();
            decimal amt = 0;
            if (string.IsNullOrEmpty(str))
            {
                WriteLog(string.Format("金额加密前字符串.{0},#1", str));
                return "";
            }
            if (!decimal.TryParse(str, out amt))
            {
                WriteLog(string.Format("金额加密前字符串.{0},#2", str));
                return "";
            }
            // The parsed decimal is formatted again with ToString before encryption, so
            // surrounding spaces are dropped and the scale is kept: " 12.50 " is encrypted as
            // "12.50".
            string md5Str = of_2021encrypt(server, dbName, amt.ToString());

            // writeLog only controls the success message; the #0, #1 and #2 failure lines are
            // always written.
            if (writeLog)
            {
                WriteLog(string.Format("金额加密前字符串.{0},加密后：{1}", amount, md5Str));
            }
            return md5Str;
        }

        /// <summary>
        /// 金额解密
        /// </summary>
        /// <param name="server"></param>
        /// <param name="dbName"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string MoneyDecrypt(string server, string dbName, string str, bool writeLog = true)
        {
            bool flag = false;
            // A pair that was never initialized, or an empty ciphertext, returns an empty string
            // and writes nothing to the log.
            if (m_hash.ContainsKey(server.Trim() + "|" + dbName.Trim()) && (m_hash[server.Trim() + "|" + dbName.Trim()] as string).Equals("1"))
            {
                flag = true;
            }
            if (!flag)
            {
                return "";
            }
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }

            // The decrypted text is returned as a string, with no numeric parsing or validation.
            string md5Str = of_2021decrypt(server, dbName, str);
            if (writeLog)
            {
                WriteLog(string.Format("金额解密前.{0},解密后：{1}", str, md5Str));
            }
            return md5Str;
        }

        /// <summary>
        /// 手机解密
        /// </summary>
        /// <param name="server"></param>
        /// <param name="dbName"></param>
        /// <param name="str"></param>
        /// <param name="writeLog"></param>
        /// <returns></returns>
        public static string PhoneDecrypt(string server, string dbName, string str, bool writeLog = true)
        {
            // Null or empty input returns an empty string before any initialization check.
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            //手机号码长度小于11位就不需要解密，直接返回
            if (str.Length <= 11)
            {
                // This pass-through comes before the m_hash check, so inputs of 11 characters or
                // fewer come back unchanged even for a pair that was never initialized.
                return str;
            }
            bool flag = false;
            // Longer inputs are decrypted only when the pair has been initialized; otherwise an
            // empty string is returned.
            if (m_hash.ContainsKey(server.Trim() + "|" + dbName.Trim()) && (m_hash[server.Trim() + "|" + dbName.Trim()] as string).Equals("1"))
            {
                flag = true;
            }
            if (!flag)
            {
                return "";
            }
            string md5Str = of_decryptphoneno(server, dbName, str);
            if (writeLog)
            {
                WriteLog(string.Format("手机号解密前.{0}解密后：{1}", str, md5Str));
            }
            return md5Str;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="str"></param>
        public static void WriteLog(string str)
        {
            // A delegate set by an InitPosApi call comes first; without one, the line goes to the
            // daily file.
            if (WriteInfo != null)
            {
                WriteInfo(str);
            }
            else
            {
                WriteVipLog(str);
            }
        }
        /// <summary>
        /// 爱贝初始化加密类
        /// </summary>
        /// <param name="server"></param>
        /// <param name="dbName"></param>
        /// <param name="func"></param>
        /// <param name="Logger"></param>
        /// <returns></returns>
        public static bool InitPosApi_Myab(string server, string dbName, GetSingleFun func, Action<string> Logger, bool useLog = false, string user = "pos_user", string pwd = "<DB_PASSWORD>")
        {

            // Same flow as InitPosApi_ESXN with a different product code and title; a pair already
            // marked by either initializer returns true without calling InitPos again.
            if (m_hash.ContainsKey(server.Trim() + "|" + dbName.Trim()) && (m_hash[server.Trim() + "|" + dbName.Trim()] as string).Equals("1"))
            {
                //已经初始化过
                return true;
            }
            m_server = server;
            m_dbName = dbName;
            // As in InitPosApi_ESXN, the logger is replaced before the attempt, whatever the
            // outcome.
            WriteInfo = Logger;
            //正式环境：issabmyv7
            string productCode = "issabmyv7";
            //正式环境：思迅专卖爱贝
            string title = "思迅专卖爱贝";
            int spid = -1;
            object obj = func.Invoke("select @@spid as ID");
            if (obj == null || obj.ToString() == string.Empty)
            {
                spid = -1;
            }
            spid = Convert.ToInt32(obj);
            int result = InitPos(productCode, title, server, dbName, user, pwd, spid);

            if (useLog)
            {
                var strMsg = GetLastMessage(server, dbName);
                WriteLog(string.Format("加密dll初始化:retCode:{0},spid:{1},productCode:{2},title:{3},server:{4},dbName:{5},message:{6}", result, spid, productCode, title, server, dbName, strMsg));
            }

            if (result == 0)
            {
                // Shares m_hash with InitPosApi_ESXN, so a success here also passes the Money and
                // Phone checks for this pair.
                m_hash[server.Trim() + "|" + dbName.Trim()] = "1";
                return true;
            }
            return false;
        }

        /// <summary>
        /// 写VIP日志
        /// </summary>
        /// <param name="mess"></param>
        public static void WriteVipLog(string mess)
        {
            try
            {
                // The folder is the application base directory plus "\log", and it is created on
                // first use.
                string logFolder = AppDomain.CurrentDomain.BaseDirectory + @"\log";
                // One file per day, named VipLog followed by the current date in yyyyMMdd form.
                string logFile = string.Format("VipLog{0}.txt", System.DateTime.Now.ToString("yyyyMMdd"));
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
                string path = logFolder + @"\" + logFile;
                // FileMode.Append creates the file if it is missing and starts writing at its end,
                // so new entries follow the earlier ones.
                FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                // Each entry is two lines: a timestamp line, then the message.
                sw.WriteLine("时间：{0}", DateTime.Now);
                sw.WriteLine(mess);
                // Any exception in this block is swallowed by the empty catch, so a logging
                // failure does not reach the caller.
                sw.Close();
                fs.Close();
            }
            catch
            {
            }
        }
        #endregion
    }
}
