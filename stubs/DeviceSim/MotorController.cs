// Stand-in devices: the linear motor controller (Modbus RTU holding registers as MotorTest reads and writes them).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DeviceSim
{
    /// <summary>
    /// 直线电机控制器：使能时位置以 speed（mm/s）向目标移动
    /// </summary>
    public class MotorController : RtuDevice
    {
        private static readonly int[] Parameters = { 6, 49, 50, 51, 52, 53 };
        private readonly Dictionary<int, ushort> registers = new Dictionary<int, ushort>();
        private readonly Dictionary<int, ushort> saved = new Dictionary<int, ushort>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double last;
        private double position;
        private double physical;
        private double zeroShift;
        private bool stopped;
        private readonly double speed;

        /// <summary>
        /// 已保存（寄存器 12）的参数
        /// </summary>
        public Dictionary<int, ushort> Saved
        {
            get
            {
                lock (Sync)
                {
                    return new Dictionary<int, ushort>(saved);
                }
            }
        }

        /// <summary>
        /// 固件版本低于 1008 时没有报警寄存器 45
        /// </summary>
        public MotorController(double speed = 5, ushort version = 1010)
        {
            this.speed = speed;
            foreach (int address in new[] { 8, 9, 10, 12, 36, 38, 39, 40, 44, 45, 48, 54, 0x0820, 0x0821, 0x0822, 0x0823 })
            {
                registers[address] = 0;
            }
            registers[2] = version;
            if (version < 1008)
            {
                registers.Remove(45);
            }
            registers[6] = 1;
            registers[43] = 253;
            FactoryParameters();
        }

        /// <summary>
        /// 面板：读（先推进运动）、改寄存器
        /// </summary>
        public ushort this[int address]
        {
            get
            {
                lock (Sync)
                {
                    return Read(address);
                }
            }
            set
            {
                lock (Sync)
                {
                    registers[address] = value;
                }
            }
        }

        /// <summary>
        /// 实际位置（mm，光栅所见）= 位移 × 系数
        /// </summary>
        public double Physical
        {
            get
            {
                lock (Sync)
                {
                    Move();
                    return physical;
                }
            }
        }

        protected override bool Accepts(byte[] frame)
        {
            // 读 ID（寄存器 6）不论地址都应答
            return frame[0] == registers[6] || frame[1] == 3 && frame[2] == 0 && frame[3] == 6;
        }

        protected override ushort Read(int address)
        {
            Move();
            return registers.TryGetValue(address, out ushort value) ? value : throw new IndexOutOfRangeException();
        }

        protected override void Write(int address, ushort value)
        {
            Move();
            if (!registers.ContainsKey(address))
            {
                throw new IndexOutOfRangeException();
            }
            registers[address] = value;
            switch (address)
            {
                case 8:
                    registers[0x0820] = registers[0x0821] = registers[0x0822] = registers[0x0823] = 0;
                    if (registers.ContainsKey(45))
                    {
                        registers[45] = 0;
                    }
                    break;
                case 9:
                    registers[36] = registers[38];
                    stopped = true;
                    break;
                case 12:
                    foreach (int parameter in Parameters)
                    {
                        saved[parameter] = registers[parameter];
                    }
                    break;
                case 36:
                    stopped = false;
                    break;
                case 48:
                    zeroShift += position;
                    position = 0;
                    registers[36] = 0;
                    break;
                case 54:
                    position += zeroShift;
                    registers[36] = Raw((short)registers[36] / 1000.0 + zeroShift);
                    zeroShift = 0;
                    FactoryParameters();
                    break;
            }
            Move();
        }

        private void FactoryParameters()
        {
            registers[49] = 100;
            registers[50] = 20;
            registers[51] = 5;
            registers[52] = 10;
            registers[53] = 1000;
        }

        private static ushort Raw(double millimetres)
        {
            return (ushort)(short)Math.Round(millimetres * 1000);
        }

        /// <summary>
        /// 按经过的时间推进位置，刷新位置、电流、速度、状态寄存器
        /// </summary>
        private void Move()
        {
            double now = clock.Elapsed.TotalSeconds, step = speed * (now - last), target = (short)registers[36] / 1000.0;
            last = now;
            bool fault = registers.TryGetValue(45, out ushort alarm) && alarm != 0, run = registers[10] == 0 && !fault && target != position;
            if (run)
            {
                double before = position;
                position = Math.Abs(target - position) <= step ? target : position + Math.Sign(target - position) * step;
                physical += (position - before) * registers[53] / 1000;
            }
            registers[38] = Raw(position);
            registers[39] = (ushort)(run ? 350 : 20);
            registers[40] = (ushort)(run ? speed : 0);
            registers[44] = (ushort)(registers[10] == 1 ? 4 : fault ? 3 : run ? 2 : stopped ? 1 : 0);
        }
    }
}
