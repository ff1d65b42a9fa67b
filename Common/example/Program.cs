using Common;
using Common.Communication.Mqtt;
using Common.Log;
using HslCommunication.ModBus;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace CommonExample
{
    /// <summary>
    /// Common 库调用示例：先启动 PLC 替身（README），参数为其端口
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // If args[0] is given it must be an integer, because int.Parse throws otherwise and
            // the run ends before any connection is made.
            int port = args.Length > 0 ? int.Parse(args[0]) : 5020;

            var plc = PLCCommon.InitPlc(PlcType.三菱.ToString(), "127.0.0.1", port);
            // SpinUntil gives up after 5000 ms and its result is not checked, so the write below
            // runs whether or not the PLC connected.
            SpinWait.SpinUntil(() => plc.ConnectStatus, 5000);
            plc.PLCWrite("float", "D100", 10, "12.5", out string error);
            plc.PLCRead("D100", "float", out object value, 10, 2);
            Console.WriteLine($"PLC 写入:{error} 读取D100:{value}");

            var modbus = new ModbusTcpNetEx(new ModbusTcpNet("127.0.0.1", port, 1));
            modbus.ConnectServer();
            SpinWait.SpinUntil(() => modbus.Status, 5000);
            modbus.Write("200", (short)-42);
            Console.WriteLine($"Modbus 读取200:{modbus.ReadInt16("200", 1).Content[0]}");

            var service = new Mqtt_Service { User = "admin", Password = "123456" };
            var client = new Mqtt_Client();
            service.OnMqttMessageReceived += (topic, data) => Console.WriteLine($"服务端收到 {topic}:{Encoding.UTF8.GetString(data)}");
            client.OnMqttMessageReceived += (topic, data) => Console.WriteLine($"客户端收到 {topic}:{Encoding.UTF8.GetString(data)}");
            service.Listen(port + 1);
            client.Connect("127.0.0.1", port + 1, "admin", "123456");
            SpinWait.SpinUntil(() => client.State && service.State, 5000);
            client.Send("weight", Encoding.UTF8.GetBytes("来自客户端"));
            service.Send("adjust", Encoding.UTF8.GetBytes("来自服务端"));
            // The 500 ms pause gives both message handlers time to print before the connections
            // close.
            Thread.Sleep(500);
            client.Close();
            service.Close();

            var ray = new BetaRayData
            {
                ListData = new List<decimal> { 0, 10, 12, 0, 20, 22, 0 },
                ListDataConvertCov = new List<decimal> { 10, 12, 20, 22 },
                ListDataConvertCovLow = new List<decimal> { 11, 12, 20, 21 }
            };
            ray.CalcValue(false);
            Console.WriteLine($"射线 均值:{ray.Mean} 最大:{ray.Max} 最小:{ray.Min} 分区均值:{string.Join(",", ray.MeanArea)}");

            LogHelper.LogMsg("示例运行完成");
            Thread.Sleep(1500);
            Console.WriteLine($"日志目录:{LogFilePlus.LogPath}");
        }
    }
}
