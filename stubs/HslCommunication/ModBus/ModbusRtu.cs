// Stand-in for HslCommunication's ModbusRtu: Modbus RTU over a serial line (a device path opened as a stream).
using HslCommunication.Serial;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace HslCommunication.ModBus
{
    /// <summary>
    /// Modbus RTU 串口客户端；一次只做一问一答
    /// </summary>
    public class ModbusRtu
    {
        private readonly object sync = new object();
        private string portName;
        private FileStream stream;

        /// <summary>
        /// 仅作为设置保留（伪终端没有 RTS 线）
        /// </summary>
        public bool RtsEnable { get; set; }

        /// <summary>
        /// 接收超时（毫秒）
        /// </summary>
        public int ReceiveTimeout { get; set; } = 500;

        /// <summary>
        /// 设置串口；波特率等对伪终端无效
        /// </summary>
        public void SerialPortInni(string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity)
        {
            // Only the port name is kept; baudRate, dataBits, stopBits and parity are ignored,
            // whereas HslCommunication applies them to its System.IO.Ports.SerialPort.
            this.portName = portName;
        }

        public OperateResult Open()
        {
            try
            {
                stream = new FileStream(portName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                return OperateResult.CreateSuccessResult();
            }
            catch (Exception ex)
            {
                return new OperateResult(-1, ex.Message);
            }
        }

        public bool IsOpen()
        {
            return stream != null;
        }

        public void Close()
        {
            lock (sync)
            {
                stream?.Dispose();
                stream = null;
            }
        }

        public OperateResult<byte[]> ReadFromCoreServer(byte[] send)
        {
            return ReadFromCoreServer(send, true, true);
        }

        /// <summary>
        /// 发送一帧并读取应答：功能码 3 需要 5 + 2×数量 字节，6/16 需要 8 字节，异常应答 5 字节
        /// </summary>
        public OperateResult<byte[]> ReadFromCoreServer(byte[] send, bool hasResponseData, bool usePackAndUnpack)
        {
            lock (sync)
            {
                if (stream == null)
                {
                    return new OperateResult<byte[]>(-1, "串口未打开");
                }
                try
                {
                    byte[] buffer = new byte[256];
                    while (Poll(0) && stream.Read(buffer, 0, buffer.Length) > 0)
                    {
                    }
                    byte[] frame = usePackAndUnpack ? SoftCRC16.CRC16(send) : send;
                    stream.Write(frame, 0, frame.Length);
                    stream.Flush();
                    if (!hasResponseData)
                    {
                        return OperateResult.CreateSuccessResult(new byte[0]);
                    }
                    int need = send[1] == 3 ? 5 + 2 * (send[4] << 8 | send[5]) : 8;
                    List<byte> reply = new List<byte>();
                    Stopwatch watch = Stopwatch.StartNew();
                    while (true)
                    {
                        int length = reply.Count < 2 ? need : (reply[1] & 0x80) != 0 ? 5 : reply[1] != 3 ? 8 : reply.Count > 2 ? 5 + reply[2] : need;
                        if (reply.Count >= length)
                        {
                            if (reply[0] == send[0] && (reply[1] & 0x7F) == send[1])
                            {
                                reply.RemoveRange(length, reply.Count - length);
                                break;
                            }
                            // 上一次未等待应答的写入迟到的应答
                            reply.RemoveRange(0, length);
                            continue;
                        }
                        int wait = ReceiveTimeout - (int)watch.ElapsedMilliseconds;
                        int count = wait > 0 && Poll(wait) ? stream.Read(buffer, 0, buffer.Length) : 0;
                        if (count <= 0)
                        {
                            break;
                        }
                        reply.AddRange(new ArraySegment<byte>(buffer, 0, count));
                    }
                    if (reply.Count < need)
                    {
                        return new OperateResult<byte[]>("接收的数据长度太短：" + reply.Count);
                    }
                    byte[] answer = reply.ToArray();
                    if (!usePackAndUnpack)
                    {
                        return OperateResult.CreateSuccessResult(answer);
                    }
                    if (!SoftCRC16.CheckCRC16(answer))
                    {
                        return new OperateResult<byte[]>("CRC校验失败");
                    }
                    int skip = send[1] == 3 ? 3 : 2;
                    byte[] content = new byte[answer.Length - skip - 2];
                    Array.Copy(answer, skip, content, 0, content.Length);
                    return OperateResult.CreateSuccessResult(content);
                }
                catch (Exception ex)
                {
                    return new OperateResult<byte[]>(-1, ex.Message);
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc")]
        private static extern int poll(ref PollFd fd, uint count, int timeout);

        /// <summary>
        /// 等待串口有数据可读（Mono 下句柄即文件描述符）
        /// </summary>
        private bool Poll(int timeout)
        {
            PollFd fd = new PollFd { Fd = stream.SafeFileHandle.DangerousGetHandle().ToInt32(), Events = 1 };
            return poll(ref fd, 1, timeout) > 0;
        }
    }
}
