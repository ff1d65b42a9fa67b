/*
 * Holds the automatic-test settings and stores them as strings through RegistryHelper, under the
 * application's product name, with one key per property. The property initializers give the values
 * for a fresh object. ReadConfig overwrites every property with what it reads. SaveConfig writes
 * the same eight keys that ReadConfig reads, so key names must be changed in both places together.
 */
using Common;
using System.Windows.Forms;

namespace MotorTest
{
    public class AutoTestParam
    {
        /// <summary>
        ///  测试模式
        /// </summary>
        public bool TestType { get; set; } = true;

        /// <summary>
        /// 最小移动
        /// </summary>
        public decimal MinMove { get; set; } = 0.01M;

        /// <summary>
        /// 最大移动
        /// </summary>
        public decimal MaxMove { get; set; } = 0.01M;

        /// <summary>
        /// 间隔时间
        /// </summary>
        public int IntervalTime { get; set; } = 5;

        /// <summary>
        /// 测试次数
        /// </summary>
        public int TestCount { get; set; } = 10;

        /// <summary>
        /// 容差值
        /// </summary>
        public decimal Tolerance { get; set; } = 0.005M;

        /// <summary>
        /// 重试次数
        /// </summary>
        public int RetryCount { get; set; } = 1;

        /// <summary>
        /// 重复精度
        /// </summary>
        public bool IsRepeat { get; set; } = false;

        /// <summary>
        /// 读取
        /// </summary>
        public void ReadConfig()
        {
            // A missing key falls back to the string "0", not to the initializer values above.
            // After ReadConfig, those initializers no longer act as defaults.
            TestType = RegistryHelper.ReadSettings(Application.ProductName, "TestType", "0").ToBoolean();

            MinMove = RegistryHelper.ReadSettings(Application.ProductName, "MinMove", "0").ToDecimal();

            MaxMove = RegistryHelper.ReadSettings(Application.ProductName, "MaxMove", "0").ToDecimal();

            IntervalTime = RegistryHelper.ReadSettings(Application.ProductName, "IntervalTime", "0").ToInt();

            TestCount = RegistryHelper.ReadSettings(Application.ProductName, "TestCount", "0").ToInt();

            Tolerance = RegistryHelper.ReadSettings(Application.ProductName, "Tolerance", "0").ToDecimal();

            RetryCount = RegistryHelper.ReadSettings(Application.ProductName, "RetryCount", "0").ToInt();

            IsRepeat = RegistryHelper.ReadSettings(Application.ProductName, "IsRepeat", "0").ToBoolean();
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void SaveConfig()
        {
            // Values go through their default ToString, so bools become "True" or "False" and
            // decimals use the current culture's number format. ReadConfig depends on ToBoolean
            // and ToDecimal parsing these strings back.
            RegistryHelper.SaveSettings(Application.ProductName, "TestType", TestType.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "MinMove", MinMove.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "MaxMove", MaxMove.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "IntervalTime", IntervalTime.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "TestCount", TestCount.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "Tolerance", Tolerance.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "RetryCount", RetryCount.ToString());
            RegistryHelper.SaveSettings(Application.ProductName, "IsRepeat", IsRepeat.ToString());
        }
    }
}
