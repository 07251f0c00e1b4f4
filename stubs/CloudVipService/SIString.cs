// Replaces the cloud member client: its lenient conversions of database values.
using System;
using System.Text;

namespace JalviNo.eShop.CloudVIpService
{
    public static class SIString
    {
        /// <summary>
        /// null和DBNull为空串
        /// </summary>
        public static string TryStr(this object obj)
        {
            return obj == null || obj == DBNull.Value ? string.Empty : obj.ToString();
        }

        public static decimal TryDec(object obj)
        {
            decimal value;
            return decimal.TryParse(TryStr(obj).Trim(), out value) ? value : 0;
        }

        /// <summary>
        /// 小数部分舍去
        /// </summary>
        public static int TryInt(object obj)
        {
            return (int)TryDec(obj);
        }

        public static long TryLong(object obj)
        {
            return (long)TryDec(obj);
        }

        /// <summary>
        /// 不是日期时返回null
        /// </summary>
        public static DateTime? TryDateTime(object obj)
        {
            if (obj is DateTime)
            {
                return (DateTime)obj;
            }
            DateTime value;
            return DateTime.TryParse(TryStr(obj), out value) ? value : (DateTime?)null;
        }

        /// <summary>
        /// 全角转半角
        /// </summary>
        public static string ToDBC(string input)
        {
            StringBuilder sb = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                if (c == '\u3000')
                {
                    sb.Append(' ');
                }
                else if (c > '\uFF00' && c < '\uFF5F')
                {
                    sb.Append((char)(c - 0xFEE0));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
