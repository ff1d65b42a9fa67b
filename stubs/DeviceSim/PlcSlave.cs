// Stand-in for the PLC: a Modbus TCP slave with its holding registers in memory, on 127.0.0.1.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceSim
{
    /// <summary>
    /// PLC 替身：Modbus TCP 从站
    /// </summary>
    public class PlcSlave
    {
        private readonly int port;
        private readonly ushort[] registers = new ushort[65536];
        private readonly List<Socket> clients = new List<Socket>();
        private TcpListener listener;

        public PlcSlave(int port)
        {
            this.port = port;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start(listener);
        }

        /// <summary>
        /// 停止监听并断开所有客户端
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }

        private void Accept(object server)
        {
            try
            {
                while (true)
                {
                    var client = ((TcpListener)server).AcceptSocket();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch
            {
                // 监听已停止
            }
        }

        private void Serve(Socket client)
        {
            try
            {
                var reader = new BinaryReader(new NetworkStream(client));
                for (var head = reader.ReadBytes(7); head.Length == 7; head = reader.ReadBytes(7))
                {
                    byte[] answer, pdu = reader.ReadBytes((head[4] << 8 | head[5]) - 1);
                    lock (registers)
                    {
                        answer = ModbusSlave.Process(pdu, a => registers[a], (a, v) => registers[a] = v);
                    }
                    var frame = new byte[7 + answer.Length];
                    head.CopyTo(frame, 0);
                    frame[5] = (byte)(answer.Length + 1);
                    answer.CopyTo(frame, 7);
                    client.Send(frame);
                }
            }
            catch
            {
                // 连接已断开
            }
            lock (clients)
            {
                clients.Remove(client);
            }
            client.Close();
        }
    }
}
