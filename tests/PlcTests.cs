/*
 * Drives the PLC wrappers against a PlcSlave simulator on a free loopback port, with RoundTrip
 * writing a typed value through a NetworkDeviceBaseEx from PLCCommon.InitPlc and reading it back.
 * The tests cover typed and by-type-name reads and writes, and the not-connected answers before
 * any slave is up. They also cover the switch to disconnected when the slave stops, the reconnect
 * when it returns, and how ModbusTcpNetEx tells a lost connection from a slave exception reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Common;
using DeviceSim;
using HslCommunication.ModBus;
using Xunit;

namespace Tests
{
    public class PlcTests
    {
        internal static int FreePort()
        {
            // Port 0 asks the system for any free port. The listener is stopped again before
            // returning, so the caller can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void RoundTrip<T>(NetworkDeviceBaseEx plc, string addr, T value)
        {
            Assert.True(plc.PLCWrite(addr, value).IsSuccess);
            Assert.Equal(value, plc.PLCRead<T>(addr).Content);
        }

        [Fact]
        public void InitPlcWritesAndReadsEveryType()
        {
            int port = FreePort();
            var slave = new PlcSlave(port);
            slave.Start();
            var plc = PLCCommon.InitPlc(PlcType.三菱.ToString(), "127.0.0.1", port);
            try
            {
                Assert.True(FormHost.WaitFor(() => plc.ConnectStatus, 10000));
                // Addresses step by each value's width in 16-bit D registers, two for 32-bit and
                // four for 64-bit types, so no write overlaps the next.
                RoundTrip(plc, "D100", (short)-12);
                RoundTrip(plc, "D101", (ushort)65000);
                RoundTrip(plc, "D102", -123456);
                RoundTrip(plc, "D104", 4000000000u);
                RoundTrip(plc, "D106", -9000000000L);
                RoundTrip(plc, "D110", 18000000000000000000ul);
                RoundTrip(plc, "D114", 1.5f);
                RoundTrip(plc, "D116", -2.25);
                RoundTrip(plc, "D120", true);
                RoundTrip(plc, "D121", "OK");
                Assert.True(plc.PLCWrite("D122", "MOTOR1").IsSuccess);
                // The length 3 counts registers: "MOTOR1" is six bytes, two characters per
                // register.
                Assert.Equal("MOTOR1", plc.PLCRead<string>("D122", 3).Content);
                // 地址无寄存器号：失败而不抛出，也不算断线
                Assert.False(plc.PLCWrite("D", (short)1).IsSuccess);
                Assert.True(plc.ConnectStatus);

                // 按类型名读写：倍率与保留位数
                var cases = new[]
                {
                    new { Type = "int16", Change = 10, Value = "-1.5", Digit = 1, Read = "-1.5" },
                    new { Type = "uint16", Change = 0, Value = "65000", Digit = 0, Read = "65000" },
                    new { Type = "int32", Change = 100, Value = "12.34", Digit = 2, Read = "12.34" },
                    new { Type = "float", Change = 0, Value = "3.25", Digit = 0, Read = "3.25" },
                    new { Type = "double", Change = 0, Value = "6.283", Digit = 2, Read = "6.28" },
                    new { Type = "bool", Change = 0, Value = "1", Digit = 0, Read = "True" },
                    new { Type = "bool", Change = -1, Value = "1", Digit = 0, Read = "False" },
                    new { Type = "string", Change = 0, Value = "AB", Digit = 0, Read = "AB" },
                };
                // Every case reuses D130, so each value is read back before the next write
                // overwrites it. Change scales the value and Digit sets the decimals of the read.
                // For example, int16 with Change 10 round-trips "-1.5", which a bare int16 could
                // not hold, and double with Digit 2 turns 6.283 into 6.28. For bool, Change -1
                // makes the written "1" read back as False.
                foreach (var c in cases)
                {
                    Assert.True(plc.PLCWrite(c.Type, "D130", c.Change, c.Value, out string error), c.Type + error);
                    Assert.True(plc.PLCRead("D130", c.Type, out object read, c.Change, c.Digit), c.Type);
                    Assert.Equal(c.Read, read.ToString());
                }
            }
            finally
            {
                plc.IsDispose = true;
                slave.Stop();
            }
        }

        [Fact]
        public void PlcNotConnectedUntilSlaveAndReconnectsAfterRestart()
        {
            int port = FreePort();
            // No slave listens on this port yet, so the device starts disconnected.
            var plc = PLCCommon.InitPlc(PlcType.西门子S1200.ToString(), "127.0.0.1", port);
            Assert.Equal("PLC未连接", plc.PLCRead<short>("DB1.100").Message);
            Assert.Equal("PLC未连接", plc.PLCWrite("DB1.100", (short)7).Message);
            // The by-type-name read reports the same not-connected message through its out object.
            Assert.False(plc.PLCRead("DB1.100", "int16", out object text));
            Assert.Equal("PLC未连接", text);

            var slave = new PlcSlave(port);
            slave.Start();
            try
            {
                Assert.True(FormHost.WaitFor(() => plc.ConnectStatus, 10000));
                Assert.True(plc.PLCWrite("DB1.100", (short)7).IsSuccess);

                // The first operation after the slave stops fails with a negative ErrorCode and
                // sets ConnectStatus to false. The next one already gets the not-connected
                // message.
                slave.Stop();
                var lost = plc.PLCRead<short>("DB1.100");
                Assert.False(lost.IsSuccess);
                Assert.True(lost.ErrorCode < 0);
                Assert.False(plc.ConnectStatus);
                Assert.Equal("PLC未连接", plc.PLCRead<short>("DB1.100").Message);

                slave.Start();
                Assert.True(FormHost.WaitFor(() => plc.ConnectStatus, 10000));
                // The slave object keeps its registers across Stop and Start, so the 7 written
                // before the outage is read back once ConnectStatus turns true again without any
                // call from the test.
                Assert.Equal(7, plc.PLCRead<short>("DB1.100").Content);

                // A lost connection is seen by the reads and writes by type name too.
                slave.Stop();
                Assert.False(plc.PLCRead("DB1.100", "int16", out text));
                Assert.False(plc.ConnectStatus);
                slave.Start();
                Assert.True(FormHost.WaitFor(() => plc.ConnectStatus, 10000));
                slave.Stop();
                Assert.False(plc.PLCWrite("int16", "DB1.100", 0, "8", out _));
                Assert.False(plc.ConnectStatus);
            }
            finally
            {
                plc.IsDispose = true;
                slave.Stop();
            }
        }

        [Fact]
        public void ModbusTcpNetExWritesThenReadsRegisters()
        {
            int port = FreePort();
            var slave = new PlcSlave(port);
            slave.Start();
            try
            {
                // The wrapper answers with its not-connected message until ConnectServer has been
                // called and Status turns true.
                var modbus = new ModbusTcpNetEx(new ModbusTcpNet("127.0.0.1", port));
                Assert.Equal("设备未连接", modbus.ReadInt16("0", 2).Message);
                Assert.Equal("设备未连接", modbus.Write("0", (short)1).Message);

                modbus.ConnectServer();
                Assert.True(FormHost.WaitFor(() => modbus.Status, 10000));
                Assert.True(modbus.Write("10", (short)-5).IsSuccess);
                Assert.True(modbus.Write("11", (ushort)60000).IsSuccess);
                Assert.True(modbus.Write("12", new byte[] { 0x12, 0x34, 0x56, 0x78 }).IsSuccess);
                // Register 11 holds 60000, which read as int16 is 60000 - 65536 = -5536. The four
                // bytes fill registers 12 and 13 high byte first, giving 0x1234 and 0x5678.
                Assert.Equal(new short[] { -5, -5536, 0x1234, 0x5678 }, modbus.ReadInt16("10", 4).Content);

                // 从站异常应答：错误码为正，不算断线
                var beyond = modbus.ReadInt16("65535", 2);
                Assert.False(beyond.IsSuccess);
                // Start 65535 with count 2 reaches past the last 16-bit register address, and the
                // slave answers with Modbus exception code 2, illegal data address.
                Assert.Equal(2, beyond.ErrorCode);
                Assert.False(modbus.ReadInt16("abc", 1).IsSuccess);
                Assert.True(modbus.Status);
            }
            finally
            {
                slave.Stop();
            }
        }
    }
}
