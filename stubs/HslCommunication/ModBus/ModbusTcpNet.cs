// Stand-in for HslCommunication.ModBus.ModbusTcpNet: Modbus TCP master, the address is the register number.
using HslCommunication.Core.Net;

namespace HslCommunication.ModBus
{
    /// <summary>
    /// Modbus TCP 主站
    /// </summary>
    public class ModbusTcpNet : NetworkDeviceBase
    {
        public ModbusTcpNet(string ipAddress, int port = 502, byte station = 1) : base(ipAddress, port)
        {
            Station = station;
        }

        /// <summary>
        /// 读取多个寄存器
        /// </summary>
        public OperateResult<short[]> ReadInt16(string address, ushort length)
        {
            var read = Read(address, length);
            if (!read.IsSuccess)
            {
                return new OperateResult<short[]>(read.ErrorCode, read.Message);
            }
            var values = new short[length];
            for (int i = 0; i < length; i++)
            {
                values[i] = (short)(read.Content[i * 2] << 8 | read.Content[i * 2 + 1]);
            }
            return OperateResult.CreateSuccessResult(values);
        }
    }
}
