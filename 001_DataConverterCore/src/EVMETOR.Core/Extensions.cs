/*
 * Extension helpers used by the import code. They cover a sequential GUID builder, lenient
 * converters and format checks for strings and objects, an attribute lookup, and a
 * DataTable-to-entity mapper. TryDecimal, IsDecimal, TryConvert and ToList parse with the
 * invariant culture, while IsDateTime and IsInt use the current culture. Every string check
 * returns false for null, and RemoveSpecialCharacter treats null as empty.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace EVMETOR.Core
{
    /// <summary>
    /// 通用扩展方法
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// 生成按时间递增的GUID(后6字节为时间戳，与SQL Server的uniqueidentifier排序一致)
        /// </summary>
        public static Guid SequentialGUID(this Guid guid)
        {
            // ToByteArray places the last six GUID bytes at indexes 10 to 15, which is where the
            // tick bytes are copied.
            byte[] bytes = guid.ToByteArray();
            byte[] ticks = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            if (BitConverter.IsLittleEndian)
            {
                // Reversing makes the tick bytes big-endian, most significant first.
                Array.Reverse(ticks);
            }
            // Skipping the two highest bytes keeps the low 48 bits of the tick count, written most
            // significant first into bytes 10 to 15. The first ten bytes come unchanged from the
            // given guid.
            Array.Copy(ticks, 2, bytes, 10, 6);
            return new Guid(bytes);
        }

        /// <summary>
        /// 转为decimal，无法转换时返回默认值
        /// </summary>
        public static decimal TryDecimal(this object value, decimal defaultValue = 0)
        {
            decimal result;
            // NumberStyles.Any accepts signs, whitespace, thousands separators, a decimal point
            // and exponents. So " 1,234.5 " gives 1234.5 and "1e3" gives 1000. Null, DBNull (whose
            // text is empty) and unparsable text give defaultValue.
            return value != null && decimal.TryParse(value.ToString().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// 是否为数字
        /// </summary>
        /// <param name="allowNegative">是否允许负数</param>
        public static bool IsDecimal(this string value, bool allowNegative = true)
        {
            decimal result;
            // NumberStyles.Number allows signs, whitespace, thousands separators and a decimal
            // point, but no exponent, so "1e3" fails. With allowNegative false, "-5" fails while
            // "0" passes.
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) && (allowNegative || result >= 0);
        }

        /// <summary>
        /// 是否为日期
        /// </summary>
        public static bool IsDateTime(this string value)
        {
            DateTime result;
            // Uses the current culture's date formats. Empty text gives false.
            return DateTime.TryParse(value, out result);
        }

        /// <summary>
        /// 是否为11位手机号码
        /// </summary>
        public static bool IsMobilePhone(this string value)
        {
            // Needs exactly eleven digits starting with 1. A value with a country prefix, spaces
            // or dashes fails.
            return value != null && Regex.IsMatch(value, @"^1\d{10}$");
        }

        /// <summary>
        /// 去除特殊字符(空白、引号、标点等)，保留文字、数字、下划线、横线和点
        /// </summary>
        public static string RemoveSpecialCharacter(this string value)
        {
            // In .NET, \w matches letters of any script. So Chinese text, digits and underscores
            // survive, while spaces, quotes and other punctuation are removed: "A 1'2-3" becomes
            // "A12-3".
            return Regex.Replace(value ?? string.Empty, @"[^\w\-\.]", string.Empty);
        }

        /// <summary>
        /// 是否含有汉字或特殊字符(只允许字母、数字、下划线、横线和点)
        /// </summary>
        public static bool FlagSpecialCharacter(this string value)
        {
            // Unlike RemoveSpecialCharacter, only ASCII letters and digits are allowed. Any
            // Chinese character, space or other symbol makes the result true, and an empty string
            // gives false.
            return Regex.IsMatch(value ?? string.Empty, @"[^0-9A-Za-z_\-\.]");
        }

        /// <summary>
        /// 是否为真("true"或"1")
        /// </summary>
        public static bool IsTrue(this string value)
        {
            value = (value ?? string.Empty).Trim();
            // After trimming, only "1" and "true" in any case count. "yes" or "2" give false.
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 是否为整数
        /// </summary>
        public static bool IsInt(this string value)
        {
            int result;
            // Default integer parsing, so "12" passes while "12.0" and "" fail.
            return int.TryParse(value, out result);
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="returnDefaultOnError">转换失败时返回默认值，否则抛出异常</param>
        public static T TryConvert<T>(this string value, bool returnDefaultOnError, T defaultValue)
        {
            try
            {
                // Example: "3.5" to decimal gives 3.5. "abc" to int throws and is handled below.
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // On failure the method either rethrows the original exception or returns
                // defaultValue.
                if (!returnDefaultOnError)
                {
                    throw;
                }
                return defaultValue;
            }
        }

        /// <summary>
        /// 取成员上的特性
        /// </summary>
        /// <param name="inherit">是否查找继承链</param>
        /// <param name="isRequired">没有该特性时是否抛出异常</param>
        public static T GetCustomAttribute<T>(this MemberInfo member, bool inherit, bool isRequired) where T : Attribute
        {
            // Returns the first attribute of type T. When isRequired is false, a missing attribute
            // gives null.
            var attribute = member.GetCustomAttributes(typeof(T), inherit).OfType<T>().FirstOrDefault();
            if (attribute == null && isRequired)
            {
                throw new InvalidOperationException(string.Format("{0} 缺少特性 {1}", member.Name, typeof(T).Name));
            }
            return attribute;
        }

        /// <summary>
        /// DataTable 转为实体列表(按列名对应可写属性，忽略大小写)
        /// </summary>
        public static List<T> ToList<T>(this DataTable table) where T : new()
        {
            // Only settable public properties are candidates. Each column is matched to one of
            // them by name, ignoring case.
            var properties = typeof(T).GetProperties().Where(p => p.CanWrite).ToList();
            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (DataColumn dc in table.Columns)
                {
                    var property = properties.FirstOrDefault(p => p.Name.Equals(dc.ColumnName, StringComparison.OrdinalIgnoreCase));
                    // Columns with no matching property, and DBNull cells, are skipped. The
                    // property then keeps the value the parameterless constructor gave it.
                    if (property == null || row[dc] == DBNull.Value)
                    {
                        continue;
                    }
                    // A nullable property is filled through its underlying type, so an int?
                    // property receives a converted int.
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    // A value that cannot be converted throws and stops the whole conversion.
                    property.SetValue(item, Convert.ChangeType(row[dc], type, CultureInfo.InvariantCulture), null);
                }
                list.Add(item);
            }
            return list;
        }
    }
}
