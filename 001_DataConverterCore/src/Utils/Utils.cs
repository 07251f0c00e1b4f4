/*
 * Collects static helpers that the migration code calls on single values. They read and update
 * appSettings in the executable's config file, and encode decimal prices and discounts as text
 * with a reversible character shift. They also translate customer price-level codes between
 * database versions and parse database cells into integers leniently. Each encode method must be
 * paired with its decode method, because each undoes the other's steps in reverse order. One level
 * mapping reads the source version name from the ITransHelper settings, so that name must be set
 * before rows are converted.
 */
using DataConverter.Core.Model;
using System;
using System.Configuration;
using System.Security.Cryptography;

namespace DataConverter.Core.Utils
{
    public class Utils
    {
        #region 操作exe.config的AppSetting方法

        /// <summary>
        /// Returns defaultvalue both when the key is absent and when its value is empty, so an
        /// empty setting cannot be told apart from a missing one.
        /// </summary>
        public static string GetAppSettings(string key,string defaultvalue="")
        {
            string appValue = System.Configuration.ConfigurationManager.AppSettings[key];

            if (!string.IsNullOrEmpty(appValue))
            {
                return appValue;
            }

            return defaultvalue;
        }

        /// <summary>
        /// Only an existing entry's Value is set, so the key must already be present in
        /// appSettings. Save writes the whole configuration back to the executable's .config file.
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            var cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            cfa.AppSettings.Settings[key].Value = value;
            cfa.Save();
        }

        #endregion

        #region decimal加解密方法

        /// <summary>
        /// Undoes Encrypt by subtracting the same per-position offsets, reversing the characters
        /// back and dividing by 10000. Empty or "0" input gives 0. Decoded text that does not parse
        /// also gives 0, because TryParse leaves value at 0.
        /// </summary>
        public static decimal Decrypt(string source)
        {
            source = source.Trim();
            if (string.IsNullOrEmpty(source) || source == "0")
            { return 0; }

            char[] chars = source.ToCharArray();
            int length = chars.Length;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; i < length; i++)
            {
                // The offset is 2 * (length - i - 3). Encoding does not change the length, so
                // these are the same offsets Encrypt added; for five characters they are +4, +2,
                // 0, -2, -4.
                char ch = Convert.ToChar(Convert.ToInt16(chars[i]) - ((length - (i + 1) - 2) * 2));
                builder.Append(ch);
            }
            chars = builder.ToString().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Only the first half swaps with its mirrored position, so each pair is swapped
                // once and the middle character of an odd length stays in place.
                if (i <= chars.Length / 2 - 1)
                {
                    char front = chars[i];
                    chars[i] = chars[chars.Length - 1 - i];
                    chars[chars.Length - 1 - i] = front;
                }
            }
            decimal value = 0;
            decimal.TryParse(new string(chars), out value);
            value = value / 10000;

            return value;
        }

        /// <summary>
        /// Example for "2": 2 * 10000 is 20000, which reverses to "00002". Adding the offsets +4,
        /// +2, 0, -2, -4 gives "420..", which Decrypt turns back into 2. Empty or non-numeric input
        /// returns an empty string instead of throwing.
        /// </summary>
        public static string Encrypt(string source)
        {
            decimal price = 0;
            source = source.Trim();
            if (string.IsNullOrEmpty(source))
            {
                return "";
            }
            else if (!decimal.TryParse(source, out price))
            {
                return "";
            }

            price = price * 10000;
            // decimal keeps the input's scale, so "1.5" becomes "15000.0" and the dot is encoded
            // along with the digits.
            source = price.ToString().Trim();
            char[] chars = source.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (i <= chars.Length / 2 - 1)
                {
                    char front = chars[i];
                    chars[i] = chars[chars.Length - 1 - i];
                    chars[chars.Length - 1 - i] = front;
                }
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; i < chars.Length; i++)
            {
                char ch = Convert.ToChar(Convert.ToInt16(chars[i]) + ((chars.Length - (i + 1) - 2) * 2));
                builder.Append(ch);
            }

            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// 类型转换 将新版本的acc_level转成旧版本的
        /// </summary>
        /// <param name="price_type"></param>
        /// <returns></returns>
        public static string GetAccLevel(string price_type)
        {
            // Maps a new-version price type back to an old acc_level code; for example "5" gives
            // "2". Any unlisted code, including "6" to "8", returns an empty string.
            switch (price_type)
            {
                case "0":
                    {
                        return "1"; break;
                    }
                case "1":
                    {
                        return "A"; break;
                    }
                case "2":
                    {
                        return "B"; break;
                    }
                case "3":
                    {
                        return "C"; break;
                    }
                case "4":
                    {
                        return "D"; break;
                    }
                case "5":
                    {
                        return "2"; break;
                    }
                case "9":
                    {
                        return "9"; break;
                    }
                default:
                    { return string.Empty; break; }
            }
        }

        /// <summary>
        /// 将老版本acc_level 转换成新版本的(k_ops)
        /// </summary>
        /// <param name="acc_level"></param>
        /// <returns></returns>
        public static string GetAccLevel(ITransHelper transHelper,string acc_level)
        {

            // Only source databases whose version name contains one of these two markers are
            // translated. For every other source this overload returns an empty string, whatever
            // acc_level is.
            if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("专卖8")
                || transHelper.UserSettingInfo.SourceDB.VersionName.Contains("isszmv8"))
            {
                // Numeric codes pass through unchanged while letter levels shift; for example "A"
                // becomes "9" and "F" becomes "A". Letters B to E and any unlisted code become
                // "0".
                switch (acc_level)
                {
                    case "1":         // 标准
                        {
                            return "1"; break;
                        }
                    case "2":         //普通会员
                        {
                            return "2"; break;
                        }
                    case "3":        //vip
                        {
                            return "3"; break;
                        }
                    case "5":        //供应商
                        {
                            return "5"; break;
                        }
                    case "8":        //临时顾客
                        {
                            return "8"; break;
                        }
                    case "A"://铜牌
                        {
                            return "9"; break;
                        }
                    case "F"://银牌
                        {
                            return "A"; break;
                        }
                    case "G"://金牌
                        {
                            return "B"; break;
                        }
                    case "H"://钻石
                        {
                            return "C"; break;
                        }
                    case "I"://水晶
                        {
                            return "D"; break;
                        }
                    case "J"://宝石
                        {
                            return "E"; break;
                        }
                    case "K"://超级VIP1
                        {
                            return "F"; break;
                        }
                    case "L"://超级VIP2
                        {
                            return "G"; break;
                        }
                    case "M"://超级VIP3
                        {
                            return "H"; break;
                        }
                    default:
                        {
                            return "0"; break;
                        }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Translates letter levels A to E for customer rows; for example "B" becomes "I". Any
        /// other value, including null, is returned as given.
        /// </summary>
        public static string GetAccLevelForCust(string acc_level)
        {
            var accLevel = acc_level;

            switch (acc_level)
            {
                case "A": accLevel = "9"; break;
                case "B": accLevel = "I"; break;
                case "C": accLevel = "J"; break;
                case "D": accLevel = "K"; break;
                case "E": accLevel = "L"; break;
            }

            return accLevel;
        }

        /// <summary>
        /// Returns defInt for null, DBNull and the empty string. Currency signs are stripped first.
        /// A value with a dot goes through double and back to text, so "￥12.0" becomes 12d, then
        /// "12", then 12. "3.7" stays "3.7", fails int parsing and returns defInt. double.Parse uses
        /// the current culture and throws on text it cannot read.
        /// </summary>
        public static int TryInt(object obj, int defInt)
        {
            int val = 0;

            if (obj == null || obj == DBNull.Value || obj.Equals(string.Empty))
            {
                return defInt;
            }
            obj = obj.ToString().Replace("￥", "").Replace("$", "");
            if (obj.ToString().Contains("."))
            {
                obj = double.Parse(obj.ToString());
            }

            if (int.TryParse(obj.ToString(), out val))
            {
                return val;
            }

            return defInt;
        }

        /// <summary>
        /// kl的折扣加密
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static decimal KLDecrypt(string source)
        {
            // Runs the same steps and offsets as Decrypt, so a value encoded by either Encrypt or
            // KLEncrypt decodes to the same number here.
            source = source.Trim();
            if (string.IsNullOrEmpty(source) || source == "0")
            { return 0; }

            char[] chars = source.ToCharArray();
            int length = chars.Length;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; i < length; i++)
            {
                char ch = Convert.ToChar(Convert.ToInt16(chars[i]) - ((length - (i + 1) - 2) * 2));
                builder.Append(ch);
            }
            chars = builder.ToString().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (i <= chars.Length / 2 - 1)
                {
                    char front = chars[i];
                    chars[i] = chars[chars.Length - 1 - i];
                    chars[chars.Length - 1 - i] = front;
                }
            }
            decimal value = 0;
            decimal.TryParse(new string(chars), out value);
            value = value / 10000;

            return value;
        }

        /// <summary>
        /// Produces exactly the same output as Encrypt for the same input.
        /// </summary>
        public static string KLEncrypt(string source)
        {
            decimal price = 0;
            source = source.Trim();
            if (string.IsNullOrEmpty(source))
            {
                return "";
            }
            else if (!decimal.TryParse(source, out price))
            {
                return "";
            }

            price = price * 10000;
            source = price.ToString().Trim();
            char[] chars = source.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (i <= chars.Length / 2 - 1)
                {
                    char front = chars[i];
                    chars[i] = chars[chars.Length - 1 - i];
                    chars[chars.Length - 1 - i] = front;
                }
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; i < chars.Length; i++)
            {
                char ch = Convert.ToChar(Convert.ToInt16(chars[i]) + ((chars.Length - (i + 1) - 2) * 2));
                builder.Append(ch);
            }

            return builder.ToString();
        }



    }

    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Case-insensitive matching lowers both strings with the current culture. Because string
        /// has its own one-argument Contains, this extension is reached only through the
        /// three-argument call.
        /// </summary>
        public static bool Contains(this string src, string target, bool ignoreCase)
        {
            // Both arguments are checked even when ignoreCase is false.
            if (src == null) { throw new ArgumentNullException(nameof(src)); }
            if (target == null) { throw new ArgumentNullException(nameof(target)); }

            if (ignoreCase) { return src.ToLower().Contains(target.ToLower()); }
            else { return src.Contains(target); };
        }
    }
}
