/*
 * Hosts an MQTT broker on HslCommunication's MqttServer. The constructor wires four server events,
 * Listen starts the server on a port, and Close stops it. A client is accepted only when its user
 * name and password equal User and Password, which are read at verification time and can therefore
 * be set before or after Listen. OnConnectedState fires without arguments on every connect and
 * disconnect, so subscribers re-read State. Received messages are passed on as topic and payload,
 * and Send publishes to all clients.
 */
using System;
namespace Common.Communication.Mqtt
{
    public class Mqtt_Service
    {
        public event EventHandler OnConnectedState;
        public event Action<string, byte[]> OnMqttMessageReceived;

        public string User { set; get; }
        public string Password { set; get; }
        public bool State
        {
            get
            {
                // True while one or more sessions are online, counted by the server itself.
                return MqttServer.OnlineCount > 0;
            }
        }

        private HslCommunication.MQTT.MqttServer MqttServer = new HslCommunication.MQTT.MqttServer();
        public Mqtt_Service()
        {
            MqttServer.OnClientConnected += MqttServer_OnClientConnected;
            MqttServer.OnClientDisConnected += MqttServer_OnClientDisConnected;
            MqttServer.ClientVerification += MqttServer_ClientVerification;
            MqttServer.OnClientApplicationMessageReceive += MqttServer_OnClientApplicationMessageReceive;
        }

        

        public void Listen(int port)
        {
            MqttServer.ServerStart(port);
        }
        public void Close()
        {
            MqttServer.ServerClose();
        }
        private void MqttServer_OnClientApplicationMessageReceive(HslCommunication.MQTT.MqttSession session, HslCommunication.MQTT.MqttClientApplicationMessage message)
        {
            OnMqttMessageReceived?.Invoke(message.Topic, message.Payload);
        }

        private int MqttServer_ClientVerification(HslCommunication.MQTT.MqttSession mqttSession, string clientId, string userName, string password)
        {
            // Plain ordinal string equality on both values; 0 is returned as the accepted code and
            // 1 for any mismatch.
            if(userName == User && password == Password)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        private void MqttServer_OnClientDisConnected(HslCommunication.MQTT.MqttSession session)
        {
            OnConnectedState?.Invoke(null, null);
        }

        private void MqttServer_OnClientConnected(HslCommunication.MQTT.MqttSession session)
        {
            OnConnectedState?.Invoke(null, null);
        }
        public void Send(string topic, byte[] data)
        {
            // The third argument false publishes without the retain flag; nothing reports whether
            // any client received it.
            MqttServer.PublishAllClientTopicPayload(topic, data, false);
        }
    }
}
