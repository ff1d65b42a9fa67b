/*
 * Reads and writes the serial port settings inherited from ComConfig as registry settings under
 * the application's product name. ReadConfig and SaveConfig use the same five keys, each ending in
 * "Rs".
 */
using Common;
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace MotorTest
{
    public class ComConfigRs : ComConfig
    {
        /// <summary>
        /// 读取配置文件
        /// </summary>
        public void ReadConfig()
        {
            // The last argument to each ReadSettings call is the text used as the fallback, such
            // as "38400" for the baud rate.
            PortName = RegistryHelper.ReadSettings(Application.ProductName, "PortNameRs", "");
            BaudRate = ConverHelper.ToInt(RegistryHelper.ReadSettings(Application.ProductName, "BaudRateRs", "38400"));
            // Enum names are matched ignoring case. When the stored text is not a Parity name,
            // Parity keeps its previous value.
            if (Enum.TryParse<Parity>(RegistryHelper.ReadSettings(Application.ProductName, "ParityRs", Parity.None.ToString()), true, out Parity parity))
            {
                Parity = parity;
            }
            DataBits = ConverHelper.ToInt(RegistryHelper.ReadSettings(Application.ProductName, "DataBitsRs", "8"));
            if (Enum.TryParse<StopBits>(RegistryHelper.ReadSettings(Application.ProductName, "StopBitsRs", StopBits.Two.ToString()), true, out StopBits stopBits))
            {
                StopBits = stopBits;
            }

        }
        /// <summary>
        /// 保存配置文件
        /// </summary>
        public void SaveConfig()
        {
            RegistryHelper.SaveSettings(Application.ProductName, "PortNameRs", PortName);
            RegistryHelper.SaveSettings(Application.ProductName, "BaudRateRs", BaudRate.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "ParityRs", Parity.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "DataBitsRs", DataBits.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "StopBitsRs", StopBits.ToString());
        }
    }
}
