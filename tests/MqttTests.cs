/*
 * Runs an Mqtt_Service and an Mqtt_Client against each other on a free loopback port. One test
 * sends a message each way and follows the State flags of both ends through connect and close. The
 * other connects with a wrong password and expects a network error, no connection and a refused
 * send. Each test closes the service in finally, so the port is freed even when an assertion
 * fails.
 */
using System;
using System.Text;
using System.Threading;
using Common.Communication.Mqtt;
using Xunit;

namespace Tests
{
    public class MqttTests
    {
        [Fact]
        public void MessagesFlowBothWaysAndStateFollowsConnection()
        {
            int port = PlcTests.FreePort();
            var service = new Mqtt_Service { User = "admin", Password = "123456" };
            var client = new Mqtt_Client();
            string atService = null, atClient = null;
            // The handlers record topic and UTF-8 payload as "topic:text", so one string
            // comparison checks both.
            service.OnMqttMessageReceived += (t, d) => atService = t + ":" + Encoding.UTF8.GetString(d);
            client.OnMqttMessageReceived += (t, d) => atClient = t + ":" + Encoding.UTF8.GetString(d);
            service.Listen(port);
            try
            {
                Assert.False(service.State);
                client.Connect("127.0.0.1", port, "admin", "123456");
                Assert.True(FormHost.WaitFor(() => client.State && service.State, 10000));

                Assert.True(client.Send("motor/up", Encoding.UTF8.GetBytes("位置 12.5")));
                // This is read without waiting, so the test expects the service's handler to have
                // run by the time client.Send returns; the service-to-client direction below is
                // polled instead.
                Assert.Equal("motor/up:位置 12.5", atService);

                service.Send("motor/down", Encoding.UTF8.GetBytes("回零"));
                Assert.True(FormHost.WaitFor(() => atClient != null, 10000));
                Assert.Equal("motor/down:回零", atClient);

                // The client's own State is false as soon as Close returns, while the service only
                // notices the disconnect later, so it is polled.
                client.Close();
                Assert.False(client.State);
                Assert.True(FormHost.WaitFor(() => !service.State, 10000));
            }
            finally
            {
                service.Close();
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            int port = PlcTests.FreePort();
            var service = new Mqtt_Service { User = "admin", Password = "123456" };
            var client = new Mqtt_Client();
            var refused = new ManualResetEventSlim();
            client.OnNetworkError += (s, e) => refused.Set();
            service.Listen(port);
            try
            {
                client.Connect("127.0.0.1", port, "admin", "wrong");
                Assert.True(refused.Wait(10000));
                Assert.False(client.State);
                Assert.False(client.Send("motor/up", new byte[] { 1 }));
                Assert.False(service.State);
            }
            finally
            {
                service.Close();
            }
        }
    }
}
