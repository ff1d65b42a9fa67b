// Stand-in for HslCommunication.MQTT: options, messages, sessions and the MQTT 3.1.1 packet coding.
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace HslCommunication.MQTT
{
    /// <summary>
    /// 服务质量等级
    /// </summary>
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce,
        AtLeastOnce,
        ExactlyOnce
    }

    /// <summary>
    /// 连接参数
    /// </summary>
    public class MqttConnectionOptions
    {
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public MqttCredential Credentials { get; set; }
    }

    /// <summary>
    /// 用户名和密码
    /// </summary>
    public class MqttCredential
    {
        public MqttCredential(string name, string pwd)
        {
            UserName = name;
            Password = pwd;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// 发布的消息
    /// </summary>
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }

    /// <summary>
    /// 服务器收到的客户端消息
    /// </summary>
    public class MqttClientApplicationMessage : MqttApplicationMessage
    {
    }

    /// <summary>
    /// 服务器端的一个客户端连接
    /// </summary>
    public class MqttSession
    {
        internal TcpClient Tcp;
        internal Stream Stream;
    }

    /// <summary>
    /// MQTT 3.1.1 报文的编码与读取
    /// </summary>
    internal static class MqttHelper
    {
        public static byte[] Packet(int header, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            var ms = new MemoryStream();
            ms.WriteByte((byte)header);
            int len = body.Length;
            do
            {
                int digit = len % 128;
                len /= 128;
                ms.WriteByte((byte)(len > 0 ? digit | 0x80 : digit));
            } while (len > 0);
            ms.Write(body, 0, body.Length);
            return ms.ToArray();
        }

        public static byte[] Word(int value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] Str(string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s ?? "");
            return Word(b.Length).Concat(b).ToArray();
        }

        public static string ReadStr(byte[] body, ref int i)
        {
            int n = body[i] << 8 | body[i + 1];
            i += 2 + n;
            return Encoding.UTF8.GetString(body, i - n, n);
        }

        public static byte[] Publish(string topic, byte[] payload, int qos, int id)
        {
            return Packet(0x30 | qos << 1, Str(topic), qos > 0 ? Word(id) : new byte[0], payload ?? new byte[0]);
        }

        public static void ParsePublish(int header, byte[] body, out string topic, out byte[] payload, out int id)
        {
            int i = 0;
            topic = ReadStr(body, ref i);
            id = 0;
            if ((header & 0x06) != 0)
            {
                id = body[i] << 8 | body[i + 1];
                i += 2;
            }
            payload = body.Skip(i).ToArray();
        }

        /// <summary>
        /// 读一个报文，返回可变部分；连接结束时返回 null
        /// </summary>
        public static byte[] Read(Stream s, out int header)
        {
            header = s.ReadByte();
            int len = 0, mul = 1, b;
            do
            {
                b = s.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                len += (b & 0x7F) * mul;
                mul *= 128;
            } while ((b & 0x80) != 0);
            var body = new byte[len];
            for (int n = 0, r; n < len; n += r)
            {
                r = s.Read(body, n, len - n);
                if (r <= 0)
                {
                    return null;
                }
            }
            return body;
        }

        public static void Write(Stream s, byte[] packet)
        {
            lock (s)
            {
                s.Write(packet, 0, packet.Length);
            }
        }
    }
}
