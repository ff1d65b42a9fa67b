// Stand-in devices: the Modbus holding-register functions (3, 6, 16) that the device stand-ins answer.
using System;

namespace DeviceSim
{
    /// <summary>
    /// 从站寄存器功能：处理一个 PDU（功能码开头），返回应答 PDU
    /// </summary>
    public static class ModbusSlave
    {
        public static byte[] Process(byte[] pdu, Func<int, ushort> read, Action<int, ushort> write)
        {
            int fc = pdu[0], address = pdu[1] << 8 | pdu[2], count = pdu[3] << 8 | pdu[4];
            try
            {
                switch (fc)
                {
                    // The Modbus specification answers a read of over 125 registers, or a write of
                    // over 123, with exception code 3. This stub instead accepts any count.
                    case 3:
                        byte[] answer = new byte[2 + count * 2];
                        answer[0] = 3;
                        answer[1] = (byte)(count * 2);
                        for (int i = 0; i < count; i++)
                        {
                            ushort value = read(address + i);
                            answer[2 + i * 2] = (byte)(value >> 8);
                            answer[3 + i * 2] = (byte)value;
                        }
                        return answer;
                    case 6:
                        write(address, (ushort)count);
                        return new byte[] { 6, pdu[1], pdu[2], pdu[3], pdu[4] };
                    case 16:
                        for (int i = 0; i < count; i++)
                        {
                            write(address + i, (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]));
                        }
                        return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
                    default:
                        return new byte[] { (byte)(fc | 0x80), 1 };
                }
            }
            catch (IndexOutOfRangeException)
            {
                return new byte[] { (byte)(fc | 0x80), 2 };
            }
        }
    }
}
