/*
 * Keeps a rolling list of the latest 60 paired position samples and defines plain records for
 * samples and test readings. ZeroPoint holds the zero offsets for the two positions and stores
 * them, with its raw-display flag, as registry settings under the product name. Its value
 * properties return 0 while raw display is on.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MotorTest
{
    public class Sampling
    {
        public List<SamplingData> ListSamplingData = new List<SamplingData>();

        public void Add(decimal mtLocation, decimal rsLocation)
        {
            var sampling = new SamplingData
            {
                DateTime = DateTime.Now,
                Time = DateTime.Now.ToOADate(),
                MtLocation = mtLocation,
                RsLocation = rsLocation
            };
            ListSamplingData.Add(sampling);

            // The list never grows past 60. The 61st Add raises the count to 61 and removes index
            // 0, the oldest sample, which leaves 60.
            if (ListSamplingData.Count > 60)
            {
                ListSamplingData.RemoveAt(0);
            }
        }
    }

    public class SamplingData
    {

        public DateTime DateTime;
        public double Time;
        public decimal MtLocation;
        public decimal RsLocation;
    }

    public class TestData
    {

        public DateTime Time;
        public decimal MtLocationRaw;
        public decimal MoveDistance;
        public decimal MtTargetLocation;
        public decimal MtLocation;
        public decimal RsLocation;
        public decimal Difference;
        public decimal RepeatDifference;
    }
    /// <summary>
    /// 零点
    /// </summary>
    public class ZeroPoint
    {
        /// <summary>
        /// 是否显示原始位移
        /// </summary>
        public bool ShowRawLocation { get; set; } = false;

        public decimal MtLocation { get; set; } = 0;
        public decimal RsLocation { get; set; } = 0;

        /// <summary>
        /// Returns 0 while ShowRawLocation is true, and the stored offset otherwise. With
        /// MtLocation at 12.5, it yields 0 or 12.5 respectively. RsLocationValue follows the same
        /// rule.
        /// </summary>
        public decimal MtLocationValue
        {
            get
            {
                if (ShowRawLocation)
                {
                    return 0;
                }
                else
                {
                    return MtLocation;
                }
            }
        }
        public decimal RsLocationValue
        {
            get
            {
                if (ShowRawLocation)
                {
                    return 0;
                }
                else
                {
                    return RsLocation;
                }
            }
        }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        public void ReadConfig()
        {
            MtLocation = ConverHelper.ToDecimal(RegistryHelper.ReadSettings(Application.ProductName, "MtLocation", "0"));
            RsLocation = ConverHelper.ToDecimal(RegistryHelper.ReadSettings(Application.ProductName, "RsLocation", "0"));
            ShowRawLocation = ConverHelper.ToBoolean(RegistryHelper.ReadSettings(Application.ProductName, "ShowRawLocation", "0"));
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        public void SaveConfig()
        {
            // Values are written as text with ToString, and ReadConfig turns them back with the
            // ConverHelper conversions.
            RegistryHelper.SaveSettings(Application.ProductName, "MtLocation", MtLocation.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "RsLocation", RsLocation.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "ShowRawLocation", ShowRawLocation.ToString());
        }
    }
}
