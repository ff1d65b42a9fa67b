// Stand-in for HslCommunication.MQTT.MqttServer: an MQTT 3.1.1 broker on 127.0.0.1 that publishes to every connected client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HslCommunication.MQTT
{
    /// <summary>
    /// MQTT服务器
    /// </summary>
    public class MqttServer
    {
        private readonly List<MqttSession> sessions = new List<MqttSession>();
        private TcpListener listener;

        /// <summary>
        /// 登录校验，返回 0 表示接受
        /// </summary>
        public event Func<MqttSession, string, string, string, int> ClientVerification;
        public event Action<MqttSession> OnClientConnected;
        public event Action<MqttSession> OnClientDisConnected;
        public event Action<MqttSession, MqttClientApplicationMessage> OnClientApplicationMessageReceive;

        public int OnlineCount
        {
            get
            {
                lock (sessions)
                {
                    return sessions.Count;
                }
            }
        }

        public void ServerStart(int port)
        {
            // Listens on the loopback address only, whereas HslCommunication's server accepts
            // connections on every local address.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            TcpListener current = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient tcp = current.AcceptTcpClient();
                        new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void ServerClose()
        {
            listener?.Stop();
            foreach (MqttSession s in Snapshot())
            {
                s.Tcp.Close();
            }
        }

        /// <summary>
        /// 以 QoS 0 发布给所有在线客户端（不保存保留消息）
        /// </summary>
        public void PublishAllClientTopicPayload(string topic, byte[] payload, bool retain)
        {
            // The retain flag is ignored and the packet always goes out at QoS 0, so nothing is
            // kept for clients that connect later, unlike the library broker, which stores
            // retained messages.
            byte[] packet = MqttHelper.Publish(topic, payload, 0, 0);
            foreach (MqttSession s in Snapshot())
            {
                try
                {
                    MqttHelper.Write(s.Stream, packet);
                }
                catch (Exception)
                {
                }
            }
        }

        private MqttSession[] Snapshot()
        {
            lock (sessions)
            {
                return sessions.ToArray();
            }
        }

        private void Serve(TcpClient tcp)
        {
            var session = new MqttSession { Tcp = tcp, Stream = tcp.GetStream() };
            Stream s = session.Stream;
            bool online = false;
            try
            {
                byte[] body = MqttHelper.Read(s, out int header);
                if (body == null || header != 0x10)
                {
                    return;
                }
                int i = 0;
                MqttHelper.ReadStr(body, ref i);
                int flags = body[i + 1];
                i += 4;
                string clientId = MqttHelper.ReadStr(body, ref i);
                string user = (flags & 0x80) != 0 ? MqttHelper.ReadStr(body, ref i) : null;
                string pwd = (flags & 0x40) != 0 ? MqttHelper.ReadStr(body, ref i) : null;
                int code = ClientVerification?.Invoke(session, clientId, user, pwd) ?? 0;
                MqttHelper.Write(s, new byte[] { 0x20, 2, 0, (byte)(code == 0 ? 0 : 4) });
                if (code != 0)
                {
                    return;
                }
                lock (sessions)
                {
                    sessions.Add(session);
                }
                online = true;
                OnClientConnected?.Invoke(session);
                // Only PUBLISH and PUBREL get an answer here; subscribe and ping requests are read
                // and dropped, unlike the library broker, which acknowledges them.
                while ((body = MqttHelper.Read(s, out header)) != null && header != 0xE0)
                {
                    if (header >> 4 == 3)
                    {
                        MqttHelper.ParsePublish(header, body, out string topic, out byte[] payload, out int id);
                        OnClientApplicationMessageReceive?.Invoke(session, new MqttClientApplicationMessage { Topic = topic, Payload = payload });
                        int qos = header >> 1 & 3;
                        if (qos > 0)
                        {
                            MqttHelper.Write(s, MqttHelper.Packet(qos == 1 ? 0x40 : 0x50, MqttHelper.Word(id)));
                        }
                    }
                    else if (header == 0x62)
                    {
                        MqttHelper.Write(s, MqttHelper.Packet(0x70, body));
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                tcp.Close();
                if (online)
                {
                    lock (sessions)
                    {
                        sessions.Remove(session);
                    }
                    OnClientDisConnected?.Invoke(session);
                }
            }
        }
    }
}
