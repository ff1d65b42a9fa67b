// Stand-in for HslCommunication.Core.Net.NetworkDeviceBase: typed register reads and writes over Modbus TCP.
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace HslCommunication.Core.Net
{
    /// <summary>
    /// 网络设备基类：经 Modbus TCP 读写保持寄存器，地址末尾的数字为寄存器号
    /// </summary>
    public class NetworkDeviceBase
    {
        private readonly object sync = new object();
        private Socket socket;
        private ushort transaction;
        /// <summary>
        /// Station is a fixed protected field set to 1 here, whereas HslCommunication's Modbus
        /// clients expose it as a public Station property.
        /// </summary>
        protected byte Station = 1;

        public NetworkDeviceBase(string ipAddress, int port)
        {
            IpAddress = ipAddress;
            Port = port;
        }

        public string IpAddress { get; set; }
        public int Port { get; set; }
        public int ConnectTimeOut { get; set; } = 10000;
        public int ReceiveTimeOut { get; set; } = 5000;

        /// <summary>
        /// 连接设备（先断开旧连接）；失败时错误码为负数
        /// </summary>
        public OperateResult ConnectServer()
        {
            lock (sync)
            {
                socket?.Close();
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    var connect = socket.BeginConnect(IpAddress, Port, null, null);
                    if (!connect.AsyncWaitHandle.WaitOne(ConnectTimeOut))
                    {
                        throw new TimeoutException("连接超时");
                    }
                    socket.EndConnect(connect);
                    return OperateResult.CreateSuccessResult();
                }
                catch (Exception ex)
                {
                    socket.Close();
                    socket = null;
                    return new OperateResult(-1, "连接失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 按地址末尾的寄存器号生成请求 PDU 并发送，返回应答 PDU；地址无寄存器号时返回失败，
        /// 通信失败错误码为负，从站异常应答错误码为异常码
        /// </summary>
        private OperateResult<byte[]> Request(string address, Func<ushort, byte[]> makePdu)
        {
            // Only the trailing digits become the register number, so any prefix in the address is
            // dropped, whereas HslCommunication's Modbus address parsing also reads settings such
            // as a station in s=2;100.
            if (!ushort.TryParse(Regex.Match(address ?? "", @"\d+$").Value, out ushort register))
            {
                return new OperateResult<byte[]>("地址格式错误：" + address);
            }
            var pdu = makePdu(register);
            lock (sync)
            {
                if (socket == null)
                {
                    var connect = ConnectServer();
                    if (!connect.IsSuccess)
                    {
                        return new OperateResult<byte[]>(connect.ErrorCode, connect.Message);
                    }
                }
                try
                {
                    transaction++;
                    var frame = new byte[7 + pdu.Length];
                    frame[0] = (byte)(transaction >> 8);
                    frame[1] = (byte)transaction;
                    frame[4] = (byte)((pdu.Length + 1) >> 8);
                    frame[5] = (byte)(pdu.Length + 1);
                    frame[6] = Station;
                    pdu.CopyTo(frame, 7);
                    socket.ReceiveTimeout = ReceiveTimeOut;
                    socket.Send(frame);
                    var head = Receive(7);
                    var answer = Receive((head[4] << 8 | head[5]) - 1);
                    if (answer[0] > 0x80)
                    {
                        return new OperateResult<byte[]>(answer[1], "从站异常应答，异常码 " + answer[1]);
                    }
                    return OperateResult.CreateSuccessResult(answer);
                }
                catch (Exception ex)
                {
                    socket.Close();
                    socket = null;
                    return new OperateResult<byte[]>(-1, "通信失败：" + ex.Message);
                }
            }
        }

        private byte[] Receive(int length)
        {
            var buffer = new byte[length];
            for (int count = 0; count < length;)
            {
                int received = socket.Receive(buffer, count, length - count, SocketFlags.None);
                if (received == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                count += received;
            }
            return buffer;
        }

        /// <summary>
        /// 读取多个寄存器（功能码 3），返回寄存器字节
        /// </summary>
        protected OperateResult<byte[]> Read(string address, ushort length)
        {
            var answer = Request(address, register => new byte[] { 3, (byte)(register >> 8), (byte)register, (byte)(length >> 8), (byte)length });
            if (!answer.IsSuccess)
            {
                return answer;
            }
            var bytes = new byte[answer.Content.Length - 2];
            Array.Copy(answer.Content, 2, bytes, 0, bytes.Length);
            return OperateResult.CreateSuccessResult(bytes);
        }

        private OperateResult<T> ReadValue<T>(string address, ushort length, Func<byte[], int, T> convert)
        {
            var read = Read(address, length);
            return read.IsSuccess ? OperateResult.CreateSuccessResult(convert(BigEndianTransform.Swap(read.Content), 0)) : new OperateResult<T>(read.ErrorCode, read.Message);
        }

        public OperateResult<short> ReadInt16(string address) => ReadValue(address, 1, BitConverter.ToInt16);
        public OperateResult<ushort> ReadUInt16(string address) => ReadValue(address, 1, BitConverter.ToUInt16);
        public OperateResult<int> ReadInt32(string address) => ReadValue(address, 2, BitConverter.ToInt32);
        public OperateResult<uint> ReadUInt32(string address) => ReadValue(address, 2, BitConverter.ToUInt32);
        public OperateResult<long> ReadInt64(string address) => ReadValue(address, 4, BitConverter.ToInt64);
        public OperateResult<ulong> ReadUInt64(string address) => ReadValue(address, 4, BitConverter.ToUInt64);
        public OperateResult<float> ReadFloat(string address) => ReadValue(address, 2, BitConverter.ToSingle);
        public OperateResult<double> ReadDouble(string address) => ReadValue(address, 4, BitConverter.ToDouble);
        /// <summary>
        /// Reads a holding register with function code 3 and tests it for non-zero, whereas
        /// HslCommunication's Modbus clients read coils for ReadBool.
        /// </summary>
        public OperateResult<bool> ReadBool(string address) => ReadValue(address, 1, (bytes, index) => BitConverter.ToUInt16(bytes, index) != 0);

        /// <summary>
        /// 读取字符串，length 为寄存器个数
        /// </summary>
        public OperateResult<string> ReadString(string address, ushort length)
        {
            var read = Read(address, length);
            return read.IsSuccess ? OperateResult.CreateSuccessResult(BigEndianTransform.ToString(read.Content)) : new OperateResult<string>(read.ErrorCode, read.Message);
        }

        /// <summary>
        /// 写单个寄存器（功能码 6）
        /// </summary>
        public OperateResult Write(string address, ushort value)
        {
            return Request(address, register => new byte[] { 6, (byte)(register >> 8), (byte)register, (byte)(value >> 8), (byte)value });
        }

        /// <summary>
        /// 写多个寄存器（功能码 16）
        /// </summary>
        public OperateResult Write(string address, byte[] value)
        {
            return Request(address, register =>
            {
                var pdu = new byte[6 + value.Length];
                pdu[0] = 16;
                pdu[1] = (byte)(register >> 8);
                pdu[2] = (byte)register;
                pdu[4] = (byte)(value.Length / 2);
                pdu[5] = (byte)value.Length;
                value.CopyTo(pdu, 6);
                return pdu;
            });
        }

        public OperateResult Write(string address, short value) => Write(address, (ushort)value);
        /// <summary>
        /// Writes 1 or 0 to a holding register with function code 6, whereas HslCommunication's
        /// Modbus clients set a coil for a bool write.
        /// </summary>
        public OperateResult Write(string address, bool value) => Write(address, (ushort)(value ? 1 : 0));
        public OperateResult Write(string address, int value) => Write(address, BigEndianTransform.Swap(BitConverter.GetBytes(value)));
        public OperateResult Write(string address, uint value) => Write(address, BigEndianTransform.Swap(BitConverter.GetBytes(value)));
        public OperateResult Write(string address, long value) => Write(address, BigEndianTransform.Swap(BitConverter.GetBytes(value)));
        public OperateResult Write(string address, ulong value) => Write(address, BigEndianTransform.Swap(BitConverter.GetBytes(value)));
        public OperateResult Write(string address, float value) => Write(address, BigEndianTransform.Swap(BitConverter.GetBytes(value)));
        public OperateResult Write(string address, double value) => Write(address, BigEndianTransform.Swap(BitConverter.GetBytes(value)));
        public OperateResult Write(string address, string value) => Write(address, BigEndianTransform.FromString(value));
    }
}
