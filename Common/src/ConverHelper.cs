/*
 * Extension methods that turn loosely typed values into numbers or booleans, plus big-endian
 * helpers for 16-bit values. Every numeric and boolean conversion goes through the private Convert
 * helper. That helper returns the caller's default for null, for DBNull, and for any value whose
 * conversion throws, so callers never see a format or overflow exception.
 */
using System;
using System.Linq;

namespace Common
{
    /// <summary>
    /// 类型转换扩展方法；无法转换的值得到给定的默认值
    /// </summary>
    public static class ConverHelper
    {
        private static T Convert<T>(object value, T defaultValue, Func<object, T> convert)
        {
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }
            try
            {
                // For example, "abc".ToInt(-1) gives -1 because System.Convert.ToInt32 throws
                // FormatException, which is caught here.
                return convert(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static int ToInt(this object value, int defaultValue = 0)
        {
            // Convert.ToInt32 rounds a fractional double to even, so 2.5 gives 2 and 3.5 gives 4.
            // The string "2.5" throws instead, so it yields the default.
            return Convert(value, defaultValue, System.Convert.ToInt32);
        }

        public static decimal ToDecimal(this object value, decimal defaultValue = 0)
        {
            return Convert(value, defaultValue, System.Convert.ToDecimal);
        }

        public static float ToFloat(this object value, float defaultValue = 0)
        {
            return Convert(value, defaultValue, System.Convert.ToSingle);
        }

        public static double ToDouble(this object value, double defaultValue = 0)
        {
            return Convert(value, defaultValue, System.Convert.ToDouble);
        }

        /// <summary>
        /// "True"/"False"（不分大小写）与 "1"/"0" 都可读取
        /// </summary>
        public static bool ToBoolean(this object value, bool defaultValue = false)
        {
            return Convert(value, defaultValue, v =>
            {
                string s = v.ToString().Trim();
                // "1" and "0" are tested first because Convert.ToBoolean throws on numeric
                // strings. Any other value goes to Convert.ToBoolean, so the int 2 gives true,
                // while "yes" throws and yields the default.
                return s == "1" || (s != "0" && System.Convert.ToBoolean(v));
            });
        }

        public static bool IsNull(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// 前两个字节，高字节在前
        /// </summary>
        public static short BytesToShortBigEndian(this byte[] bytes)
        {
            // Only bytes[0] and bytes[1] are read, and a shorter array throws. For example, {0xFF,
            // 0xD6} is 0xFFD6, which the cast to short turns into -42.
            return (short)(bytes[0] << 8 | bytes[1]);
        }

        /// <summary>
        /// 两个字节，高字节在前
        /// </summary>
        public static byte[] NumberToBytesBigEndian(this short value)
        {
            // The byte casts keep only the low 8 bits of each part, so -42 gives {0xFF, 0xD6}, the
            // inverse of BytesToShortBigEndian.
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        public static double[] ToDoubles(this decimal[] values)
        {
            return values.Select(x => (double)x).ToArray();
        }
    }
}
