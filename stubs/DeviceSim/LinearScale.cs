// Stand-in devices: the linear scale (光栅), Modbus RTU slave 1, registers 0-1 the motor's actual position.
using System;

namespace DeviceSim
{
    /// <summary>
    /// 光栅：寄存器 0–1 为位置（0.0001 mm），32 位补码，首字节为符号
    /// </summary>
    public class LinearScale : RtuDevice
    {
        private readonly MotorController motor;

        public LinearScale(MotorController motor)
        {
            this.motor = motor;
        }

        protected override bool Accepts(byte[] frame)
        {
            return frame[0] == 1;
        }

        protected override ushort Read(int address)
        {
            int value = (int)Math.Round(motor.Physical * 10000);
            ushort[] words = { (ushort)(value >> 16), (ushort)value };
            return words[address];
        }

        protected override void Write(int address, ushort value)
        {
            throw new IndexOutOfRangeException();
        }
    }
}
