// Stand-in devices: a Modbus RTU slave on the device side of a serial line.
using HslCommunication.Serial;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DeviceSim
{
    /// <summary>
    /// RTU 从站：读请求帧，校验 CRC（错帧丢弃），按寄存器应答
    /// </summary>
    public abstract class RtuDevice
    {
        protected readonly object Sync = new object();

        /// <summary>
        /// 打开设备端串口并开始应答；线路关闭（socat 退出）时结束
        /// </summary>
        public void Start(string path)
        {
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            new Thread(() => Serve(stream)) { IsBackground = true }.Start();
        }

        protected abstract bool Accepts(byte[] frame);

        protected abstract ushort Read(int address);

        protected abstract void Write(int address, ushort value);

        private void Serve(FileStream stream)
        {
            byte[] buffer = new byte[256];
            List<byte> input = new List<byte>();
            using (stream)
            {
                try
                {
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        input.AddRange(new ArraySegment<byte>(buffer, 0, count));
                        int length;
                        while (input.Count >= (length = input.Count > 6 && input[1] == 16 ? 9 + input[6] : 8))
                        {
                            byte[] frame = input.GetRange(0, length).ToArray();
                            input.RemoveRange(0, length);
                            if (!SoftCRC16.CheckCRC16(frame))
                            {
                                input.Clear();
                                break;
                            }
                            byte[] pdu;
                            lock (Sync)
                            {
                                if (!Accepts(frame))
                                {
                                    continue;
                                }
                                pdu = ModbusSlave.Process(frame.Skip(1).Take(length - 3).ToArray(), Read, Write);
                            }
                            byte[] reply = SoftCRC16.CRC16(new[] { frame[0] }.Concat(pdu).ToArray());
                            stream.Write(reply, 0, reply.Length);
                            stream.Flush();
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
