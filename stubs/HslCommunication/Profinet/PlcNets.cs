// Stand-in for HslCommunication's PLC drivers: each keeps its constructor and speaks Modbus TCP to the PLC stand-in.
using HslCommunication.Core.Net;

namespace HslCommunication.Profinet.Melsec
{
    /// <summary>
    /// 三菱 MC（替身）
    /// </summary>
    public class MelsecMcNet : NetworkDeviceBase
    {
        public MelsecMcNet(string ipAddress, int port) : base(ipAddress, port)
        {
        }
    }
}

namespace HslCommunication.Profinet.Omron
{
    /// <summary>
    /// 欧姆龙 FINS（替身）
    /// </summary>
    public class OmronFinsNet : NetworkDeviceBase
    {
        public OmronFinsNet(string ipAddress, int port) : base(ipAddress, port)
        {
        }
    }

    /// <summary>
    /// 欧姆龙 CIP（替身）
    /// </summary>
    public class OmronCipNet : NetworkDeviceBase
    {
        public OmronCipNet(string ipAddress, int port) : base(ipAddress, port)
        {
        }
    }
}

namespace HslCommunication.Profinet.Siemens
{
    public enum SiemensPLCS
    {
        S1200,
        S300,
        S400,
        S1500,
        S200Smart,
        S200
    }

    /// <summary>
    /// 西门子 S7（替身），默认端口 102
    /// </summary>
    public class SiemensS7Net : NetworkDeviceBase
    {
        public SiemensS7Net(SiemensPLCS siemens, string ipAddress) : base(ipAddress, 102)
        {
        }
    }
}

namespace HslCommunication.Profinet.AllenBradley
{
    /// <summary>
    /// AB（替身）
    /// </summary>
    public class AllenBradleyNet : NetworkDeviceBase
    {
        public AllenBradleyNet(string ipAddress, int port) : base(ipAddress, port)
        {
        }
    }
}

namespace HslCommunication.Profinet.Beckhoff
{
    /// <summary>
    /// 倍福 ADS（替身）
    /// </summary>
    public class BeckhoffAdsNet : NetworkDeviceBase
    {
        public BeckhoffAdsNet(string ipAddress, int port) : base(ipAddress, port)
        {
        }
    }
}
