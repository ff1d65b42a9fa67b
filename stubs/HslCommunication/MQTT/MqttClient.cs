// Stand-in for HslCommunication.MQTT.MqttClient: an MQTT 3.1.1 client over TCP (no subscriptions, no keep-alive).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace HslCommunication.MQTT
{
    /// <summary>
    /// MQTT客户端
    /// </summary>
    public class MqttClient
    {
        private readonly MqttConnectionOptions options;
        private readonly object publishLock = new object();
        private readonly ManualResetEventSlim acked = new ManualResetEventSlim();
        private TcpClient tcp;
        private Stream stream;
        private volatile bool closing;
        private int pendingId;

        public MqttClient(MqttConnectionOptions options)
        {
            this.options = options;
        }

        public event Action<MqttClient> OnClientConnected;
        public event Action<MqttClient, string, byte[]> OnMqttMessageReceived;
        public event EventHandler OnNetworkError;

        /// <summary>
        /// 后台连接服务器，成功后触发 OnClientConnected，失败或被拒绝时触发 OnNetworkError
        /// </summary>
        public Task<OperateResult> ConnectServerAsync()
        {
            return Task.Run(() =>
            {
                closing = false;
                try
                {
                    tcp = new TcpClient();
                    tcp.Connect(options.IpAddress, options.Port);
                    stream = tcp.GetStream();
                    MqttCredential c = options.Credentials;
                    // The client id is a fresh random value and the keep-alive is sent as 0, so no
                    // pings are ever needed, whereas HslCommunication's client takes its id and
                    // keep-alive period from the connection options.
                    MqttHelper.Write(stream, MqttHelper.Packet(0x10, MqttHelper.Str("MQTT"),
                        new byte[] { 4, (byte)(c == null ? 0x02 : 0xC2), 0, 0 }, MqttHelper.Str(Guid.NewGuid().ToString("N")),
                        c == null ? new byte[0] : MqttHelper.Str(c.UserName), c == null ? new byte[0] : MqttHelper.Str(c.Password)));
                    byte[] ack = MqttHelper.Read(stream, out int header);
                    if (header != 0x20 || ack == null || ack[1] != 0)
                    {
                        throw new IOException("MQTT服务器拒绝连接，返回码：" + (ack == null ? -1 : ack[1]));
                    }
                }
                catch (Exception ex)
                {
                    NetworkError();
                    return new OperateResult(-1, ex.Message);
                }
                new Thread(ReceiveLoop) { IsBackground = true }.Start();
                OnClientConnected?.Invoke(this);
                return OperateResult.CreateSuccessResult();
            });
        }

        /// <summary>
        /// 发布消息；QoS 1/2 等待服务器应答（PUBACK / PUBCOMP）
        /// </summary>
        public OperateResult PublishMessage(MqttApplicationMessage message)
        {
            int qos = (int)message.QualityOfServiceLevel;
            lock (publishLock)
            {
                try
                {
                    pendingId = pendingId % 65535 + 1;
                    acked.Reset();
                    MqttHelper.Write(stream, MqttHelper.Publish(message.Topic, message.Payload, qos, pendingId));
                    if (qos > 0 && !acked.Wait(5000))
                    {
                        return new OperateResult(-1, "等待MQTT服务器应答超时");
                    }
                    return OperateResult.CreateSuccessResult();
                }
                catch (Exception ex)
                {
                    return new OperateResult(-1, ex.Message);
                }
            }
        }

        /// <summary>
        /// 发送 DISCONNECT 并关闭连接
        /// </summary>
        public void ConnectClose()
        {
            if (tcp == null)
            {
                return;
            }
            closing = true;
            try
            {
                MqttHelper.Write(stream, new byte[] { 0xE0, 0 });
            }
            catch (Exception)
            {
            }
            tcp.Close();
        }

        private void ReceiveLoop()
        {
            try
            {
                byte[] body;
                while ((body = MqttHelper.Read(stream, out int header)) != null)
                {
                    int type = header >> 4;
                    if (type == 3)
                    {
                        MqttHelper.ParsePublish(header, body, out string topic, out byte[] payload, out _);
                        OnMqttMessageReceived?.Invoke(this, topic, payload);
                    }
                    else if (type == 5)
                    {
                        MqttHelper.Write(stream, MqttHelper.Packet(0x62, body));
                    }
                    else if ((type == 4 || type == 7) && (body[0] << 8 | body[1]) == pendingId)
                    {
                        acked.Set();
                    }
                }
            }
            catch (Exception)
            {
            }
            NetworkError();
        }

        private void NetworkError()
        {
            if (closing)
            {
                return;
            }
            closing = true;
            tcp?.Close();
            OnNetworkError?.Invoke(this, EventArgs.Empty);
        }
    }
}
