/*
 * Enums for a connection's role, client or server, and for its transport, TCP or MQTT.
 */
namespace Common.Communication
{
    public enum ConnectionSC
    {
        客户端,
        服务端
    }
    public enum ConnectionType
    {
        Tcp,
        Mqtt
    }
}
