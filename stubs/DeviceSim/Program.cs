// Stand-in devices: the launcher (pty pairs, motor controller, linear scale, MotorTest) and the PLC stand-in.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DeviceSim
{
    public static class Program
    {
        /// <summary>
        /// DeviceSim.exe [MotorTest.exe 路径]：串口设备 + MotorTest；DeviceSim.exe plc 端口：PLC（Modbus TCP）
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "plc")
            {
                PlcSlave plc = new PlcSlave(int.Parse(args[1]));
                plc.Start();
                Console.WriteLine($"PLC (Modbus TCP) 127.0.0.1:{args[1]}，回车退出");
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                plc.Stop();
                return;
            }
            string exe = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("stubs", "DeviceSim"), "MotorTest"), "MotorTest.exe"));
            string folder = "/tmp/motortest";
            Directory.CreateDirectory(folder);
            using (PtyPair motorLine = new PtyPair(folder + "/motor", folder + "/motor.dev"))
            using (PtyPair scaleLine = new PtyPair(folder + "/scale", folder + "/scale.dev"))
            {
                MotorController motor = new MotorController();
                motor.Start(motorLine.DevicePath);
                new LinearScale(motor).Start(scaleLine.DevicePath);
                Console.WriteLine($"电机控制器端口（第 1 页）：{motorLine.ProgramPath}");
                Console.WriteLine($"光栅端口（第 2 页）：{scaleLine.ProgramPath}");
                ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{exe}\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process.Start(start).WaitForExit();
            }
        }
    }
}
