// Stand-in for HslCommunication's serial helpers: the Modbus CRC-16.
namespace HslCommunication.Serial
{
    /// <summary>
    /// Modbus CRC-16（多项式 0xA001，初值 0xFFFF，低字节在前）
    /// </summary>
    public static class SoftCRC16
    {
        /// <summary>
        /// 返回附加了 CRC 的新数组
        /// </summary>
        public static byte[] CRC16(byte[] data)
        {
            ushort crc = Compute(data, data.Length);
            byte[] frame = new byte[data.Length + 2];
            data.CopyTo(frame, 0);
            frame[data.Length] = (byte)crc;
            frame[data.Length + 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>
        /// 检查末尾两字节的 CRC
        /// </summary>
        public static bool CheckCRC16(byte[] frame)
        {
            if (frame.Length < 3)
            {
                return false;
            }
            ushort crc = Compute(frame, frame.Length - 2);
            return frame[frame.Length - 2] == (byte)crc && frame[frame.Length - 1] == (byte)(crc >> 8);
        }

        private static ushort Compute(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
