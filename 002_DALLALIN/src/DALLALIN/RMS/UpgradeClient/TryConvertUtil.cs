/*
 * Converts loosely typed values, such as database fields, into numbers, booleans, dates, strings
 * and colors, and returns a default instead of throwing when text does not parse. Each converter
 * first maps null and DBNull to the given default. Most then parse value.ToString() with the
 * type's TryParse, though ToInt and ToUInt cast decimal and float inputs directly. The
 * one-argument overloads only pick a default and pass the call to the two-argument forms. ToColor
 * is different: it parses hex text and throws on malformed input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DALLALIN.RMS.UpgradeClient {
    /// <summary>
    /// 类型转换类
    /// </summary>
    public static class TryConvertUtil {
        /// <summary>
        /// 转换为Int
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static int ToInt(object value, int defValue) {
            //判空
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            int result = 0;

            // Decimal and float are cast rather than parsed, so the fraction is cut toward zero:
            // 3.9m gives 3 and -2.5f gives -2. A decimal outside the int range throws
            // OverflowException instead of returning defValue.
            if (value is Decimal) {
                return (int)(Decimal)value;
            }
            if (value is float) {
                return (int)(float)value;
            }
            // Other types go through their text with integer parsing in the current culture. A
            // double 3.5 ("3.5") or the string "1,000" fails and yields defValue, while " 42 "
            // parses to 42.
            if (!int.TryParse(value.ToString(), out result)) {
                return defValue;
            }
            return result;
        }

        /// <summary>
        /// 转换为Int
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转化结果</returns>
        public static int ToInt(object obj) {
            // int.MinValue is the default here, so a missing or unparsable value stays distinct
            // from a real 0.
            return ToInt(obj, int.MinValue);
        }

        /// <summary>
        /// 将值类型转换为无符号整型类型
        /// </summary>
        /// <param name="Value">一个值类型，如果该类型无法转换为无符号整型类型将返回0</param>
        /// <returns>无符号整型数</returns>
        public static uint ToUInt(object value) {
            return ToUInt(value, 0);
        }

        /// <summary>
        /// 将值类型转换为无符号整型类型
        /// </summary>
        /// <param name="Value">一个值类型，如果该类型无法转换为无符号整型类型将返回默认值</param>
        /// <returns>无符号整型数</returns>
        public static uint ToUInt(object value, uint defaultValue) {
            if (value == null || Convert.IsDBNull(value)) {
                return defaultValue;
            }
            uint result = 0;
            // As in ToInt, decimal and float are cut by a cast. A negative decimal such as -1m
            // throws OverflowException, while the string "-5" fails uint parsing and returns
            // defaultValue.
            if (value is decimal) {
                return (uint)(decimal)value;
            }
            if (value is float) {
                return (uint)(float)value;
            }
            if (!uint.TryParse(value.ToString(), out result)) {
                return defaultValue;
            }
            return result;
        }

        /// <summary>
        /// 转换为 Byte
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static byte ToTinyInt(object value, byte defValue) {
            //判空
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            byte result = 0;
            // Only whole numbers from 0 to 255 parse, so "256", "-1" and "3.0" all return
            // defValue.
            if (!byte.TryParse(value.ToString(), out result)) {
                return defValue;
            }
            return result;
        }

        /// <summary>
        /// 转换为Short
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static short ToSmallInt(object value, short defValue) {
            //判空
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            short result = 0;
            // The same rule holds within the short range -32768 to 32767, and ToShort below
            // behaves the same way.
            if (!short.TryParse(value.ToString(), out result)) {
                return defValue;
            }
            return result;
        }

        /// <summary>
        /// 转换成Decimal
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static decimal ToDecimal(object value, decimal defValue) {
            //判空
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            decimal result = 0.00M;
            // Parsing uses the current culture, so how "," and "." are read depends on the
            // machine's settings.
            if (!decimal.TryParse(value.ToString(), out result)) {
                return defValue;
            }
            return result;
        }

        /// <summary>
        /// 转换成Float
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static Single ToFloat(object value, Single defValue) {
            //判空
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            float result = 0;
            // Uses the same culture-dependent parsing as ToDecimal, but into single precision.
            if (!float.TryParse(value.ToString(), out result)) {
                return defValue;
            }
            return result;
        }

        /// <summary>
        /// 转换成Short
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static short ToShort(object value, short defValue) {
            //判空
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            short result = 0;
            if (!short.TryParse(value.ToString(), out result)) {
                return defValue;
            }
            return result;
        }

        /// <summary>
        /// 转换成BigInt
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static long ToBigInt(object value, long defValue) {
            //判空
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            long result = 0;
            // Text outside the long range, such as "9223372036854775808", fails to parse and
            // returns defValue.
            if (!long.TryParse(value.ToString(), out result)) {
                return defValue;
            }
            return result;
        }

        /// <summary>
        /// 转信boolean
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool ToBool(object value, bool defValue) {
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            if (value != null) {
                // Compares the lower-cased text, so "TRUE", "True" and a boxed true (which prints
                // "True") all give true, and "1" and "0" map to true and false. Anything else,
                // such as "yes" or 2, falls through to defValue.
                if (value.ToString().ToLower() == "true") {
                    return true;
                }
                if (value.ToString().ToLower() == "false") {
                    return false;
                }
                if (value.ToString().ToLower().Equals("1")) {
                    return true;
                }
                if (value.ToString().ToLower().Equals("0")) {
                    return false;
                }
            }
            return defValue;
        }

        /// <summary>
        /// 转换为 Byte
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转换结果</returns>
        public static byte ToTinyInt(object value) {
            return ToTinyInt(value, 0);
        }

        /// <summary>
        /// 转换为Short
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转化结果</returns>
        public static short ToSmallInt(object value) {
            return ToSmallInt(value, 0);
        }

        /// <summary>
        /// 转换成Decimal
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转换结果</returns>
        public static decimal ToDecimal(object value) {
            return ToDecimal(value, 0.00M);
        }

        /// <summary>
        /// 转换成Float
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转换结果</returns>
        public static Single ToFloat(object value) {
            return ToFloat(value, 0);
        }

        /// <summary>
        /// 转换成BigInt
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转换结果</returns>
        public static long ToBigInt(object value) {
            return ToBigInt(value, 0);
        }

        /// <summary>
        /// 转信boolean
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool ToBool(object value) {
            return ToBool(value, false);
        }

        /// <summary>
        /// 转换为DateTime
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转换结果</returns>
        public static DateTime ToDateTime(object value) {
            return ToDateTime(value, DateTime.MinValue);
        }

        /// <summary>
        /// 转换为String
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转换结果</returns>
        public static string ToString(object value) {
            return ToString(value, string.Empty);
        }



        /// <summary>
        /// 转换为DateTime
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static DateTime ToDateTime(object value, DateTime defValue) {
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            // A dictionary is read as date parts. Each of the keys Year, Month, Day, Hour, Minute,
            // Second and Millisecond must exist and hold a boxed int; otherwise the lookup or
            // unboxing throws instead of returning defValue. Parts out of range make the DateTime
            // constructor throw.
            if (value is Dictionary<string, object>) {
                Dictionary<string, object> dic = value as Dictionary<string, object>;
                return new DateTime((int)dic["Year"], (int)dic["Month"], (int)dic["Day"], (int)dic["Hour"], (int)dic["Minute"], (int)dic["Second"], (int)dic["Millisecond"]);
            }
            DateTime result = DateTime.MinValue;
            // Any other value is parsed from its text using the current culture's date formats.
            if (!DateTime.TryParse(value.ToString(), out result)) {
                return defValue;
            }
            return result;
        }

        /// <summary>
        /// 转换为String
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="defValue">默认值</param>
        /// <returns>转换结果</returns>
        public static string ToString(object value, string defValue) {
            if (value == null || Convert.IsDBNull(value)) {
                return defValue;
            }
            // Any value that is not null returns its own ToString text, so an empty string stays
            // empty and does not become defValue.
            return value.ToString();
        }

        /// <summary>
        /// 转换为Color类型
        /// </summary>
        /// <param name="color">颜色值，可以为十六进制颜色值，如: #123456, 也可以为 ARGB颜色值，如：#ff123456</param>
        /// <returns></returns>
        public static Color ToColor(string color) {
            // Every '#' is removed. Eight hex digits are read as alpha, red, green and blue; any
            // other length is read as red, green and blue with alpha 255. "#123456" gives (255,
            // 18, 52, 86) and "#80FF0000" gives (128, 255, 0, 0). Fewer than six digits makes
            // Substring throw, and text that is not hex makes Convert.ToByte throw
            // FormatException. Digits past the first six are ignored unless there are exactly
            // eight.
            color = color.Replace("#", string.Empty);
            byte a = Convert.ToByte("ff", 16);
            byte index = 0;
            if (color.Length == 8) {
                a = Convert.ToByte(color.Substring(index, 2), 16);
                index = 2;
            }
            byte r = Convert.ToByte(color.Substring(index, 2), 16);
            index += 2;
            byte g = Convert.ToByte(color.Substring(index, 2), 16);
            index += 2;
            byte b = Convert.ToByte(color.Substring(index, 2), 16);
            return Color.FromArgb(a, r, g, b);
        }
    }
}
