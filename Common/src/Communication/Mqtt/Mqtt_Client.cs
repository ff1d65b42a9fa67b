/*
 * Wraps an HslCommunication MQTT client. Connect builds the options and credentials, hooks three
 * library events and starts an asynchronous connect. The library callbacks update State and pass
 * each event on through this class's own events. State becomes true on connect or on any received
 * message, and false on a network error or Close. Client is created only in Connect, so Connect
 * must run before Close, and Send returns false until State is true.
 */
using System;
using HslCommunication.MQTT;

namespace Common.Communication.Mqtt
{
    public class Mqtt_Client 
    {
        private MqttClient Client;

        public bool State { set; get; }
        
        public event EventHandler OnClientConnected;
        public event EventHandler OnNetworkError;
        public event Action<string, byte[]> OnMqttMessageReceived;

        public void Connect(string ip, int port, string user, string pwd)
        {
            MqttConnectionOptions o = new MqttConnectionOptions()
            {
                IpAddress = ip,
                Port = port,
                Credentials = new MqttCredential(user,pwd)
            };
            Client = new MqttClient(o);
            Client.OnClientConnected += Client_OnClientConnected;
            Client.OnMqttMessageReceived += Client_OnMqttMessageReceived;
            Client.OnNetworkError += Client_OnNetworkError;
            // The returned task is not awaited, so Connect returns at once and State stays false
            // until the library raises its connected callback.
            Client.ConnectServerAsync();

        }

        private void Client_OnMqttMessageReceived(MqttClient client, string topic, byte[] payload)
        {
            // A received message also shows the link is up, so State is set true here as well as
            // on connect.
            State = true;
            OnMqttMessageReceived?.Invoke(topic, payload);
        }

        private void Client_OnNetworkError(object sender, EventArgs e)
        {
            State = false;
            OnNetworkError?.Invoke(sender, e);
        }

        private void Client_OnClientConnected(MqttClient client)
        {
            State = true;
            OnClientConnected?.Invoke(null,null);
        }
        public bool Send(string topic, byte[] data)
        {
            // Returns false without publishing while State is false, for example before the
            // connect callback or after Close or a network error.
            if (!State)
            {
                return false;
            }
            var ret = Client.PublishMessage(new MqttApplicationMessage()
            {
                Payload = data,
                QualityOfServiceLevel = MqttQualityOfServiceLevel.ExactlyOnce,
                Topic = topic
            });
            return ret.IsSuccess;
        }
        public void Close()
        {
            State = false;
            Client.ConnectClose();
        }
    }
}
