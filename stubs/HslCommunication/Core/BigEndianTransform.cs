// Stand-in for HslCommunication.Core: the register byte order the typed reads and writes use.
using System;
using System.Text;

namespace HslCommunication.Core
{
    /// <summary>
    /// 寄存器字节顺序：高字在前，字内高字节在前；字符串 ASCII，每个寄存器两个字符
    /// </summary>
    public static class BigEndianTransform
    {
        /// <summary>
        /// 本机（小端）字节与寄存器字节互换
        /// </summary>
        public static byte[] Swap(byte[] value)
        {
            var bytes = (byte[])value.Clone();
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// 字符串转寄存器字节，补齐为偶数长度
        /// </summary>
        public static byte[] FromString(string value)
        {
            var bytes = new byte[(value.Length + 1) / 2 * 2];
            Encoding.ASCII.GetBytes(value, 0, value.Length, bytes, 0);
            return bytes;
        }

        /// <summary>
        /// 寄存器字节转字符串，去掉末尾的 0
        /// </summary>
        public static string ToString(byte[] registers)
        {
            return Encoding.ASCII.GetString(registers).TrimEnd('\0');
        }
    }
}
