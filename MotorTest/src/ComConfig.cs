/*
 * Describes a serial port's settings. For the motor link, it loads and saves them in the registry
 * under the application's product name, together with two motion settings. ComConfig only holds
 * the port fields. ComConfigMt adds ReadConfig and SaveConfig, which use matching key names.
 */
using Common;
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace MotorTest
{
    public class ComConfig
    {
        /// <summary>
        /// 端口名
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate { get; set; }

        /// <summary>
        /// 奇偶检验
        /// </summary>
        public Parity Parity { get; set; }

        /// <summary>
        /// 数据位
        /// </summary>
        public int DataBits { get; set; }

        /// <summary>
        /// 停止位
        /// </summary>
        public StopBits StopBits { get; set; }
    }

    /// <summary>
    /// Port keys carry an "Mt" suffix, while the AdjustAmp and MaxDistance keys do not.
    /// </summary>
    public class ComConfigMt : ComConfig
    {
        /// <summary>
        /// 衰减比例
        /// </summary>
        public decimal AdjustAmp { get; set; }

        /// <summary>
        /// 最大移动距离
        /// </summary>
        public decimal MaxDistance { get; set; }
        /// <summary>
        /// 读取
        /// </summary>
        public void ReadConfig()
        {
            // A missing port name yields an empty string. The other keys fall back to 115200 baud,
            // 8 data bits, 0.01 and 2.
            PortName = RegistryHelper.ReadSettings(Application.ProductName, "PortNameMt", "");

            BaudRate = RegistryHelper.ReadSettings(Application.ProductName, "BaudRateMt", "115200").ToInt();
            // Enum.TryParse ignores case and also accepts numeric text. If parsing fails, the
            // property keeps its current value, which on a new object is Parity.None.
            if (Enum.TryParse(RegistryHelper.ReadSettings(Application.ProductName, "ParityMt", Parity.None.ToString()), true, out Parity parity))
            {
                Parity = parity;
            }
            DataBits = RegistryHelper.ReadSettings(Application.ProductName, "DataBitsMt", "8").ToInt();
            // If parsing fails, StopBits keeps its current value. On a new object that is
            // StopBits.None, the enum's zero value, not One.
            if (Enum.TryParse(RegistryHelper.ReadSettings(Application.ProductName, "StopBitsMt", StopBits.One.ToString()), true, out StopBits stopBits))
            {
                StopBits = stopBits;
            }

            AdjustAmp = RegistryHelper.ReadSettings(Application.ProductName, "AdjustAmp", "0.01").ToDecimal();

            MaxDistance = RegistryHelper.ReadSettings(Application.ProductName, "MaxDistance", "2").ToDecimal();
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void SaveConfig()
        {
            // Enums are stored by name through ToString, which is the form ReadConfig parses back.
            RegistryHelper.SaveSettings(Application.ProductName, "PortNameMt", PortName);
            RegistryHelper.SaveSettings(Application.ProductName, "BaudRateMt", BaudRate.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "ParityMt", Parity.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "DataBitsMt", DataBits.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "StopBitsMt", StopBits.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "AdjustAmp", AdjustAmp.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "MaxDistance", MaxDistance.ToString());
        }
    }
}
