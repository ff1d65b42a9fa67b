using ClosedXML.Excel;
using Common;
using Common.Log;
using Microsoft.Win32;
using MotorTest;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace Tests
{
    public class CommonTests : KeepsSettings
    {
        private static BetaRayData Ray(params decimal[] data)
        {
            return new BetaRayData { Side = "A", ListData = new List<decimal>(data) };
        }

        [Fact]
        public void BetaRayDataCalcValueOnBothBranches()
        {
            var ray = Ray(0, 5, 6, 0, 7);
            ray.CalcValue(true);
            Assert.Equal(new object[] { 7m, 5m, 3.6m }, new object[] { ray.Max, ray.Min, ray.Mean });
            Assert.Equal(new[] { 5.5m }, ray.MeanArea);

            // The compensated set is taken only while its sigma is the smaller one.
            ray.ListDataConvertCov = new List<decimal> { 1, 3 };
            ray.ListDataConvertCovLow = new List<decimal> { 1, 2 };
            ray.CalcValue(false);
            Assert.Equal(2m, ray.Max);
            ray.ListDataConvertCov = new List<decimal> { 4, 4.5m };
            ray.CalcValue(false);
            Assert.Equal(4.5m, ray.Max);
            ray.ListDataConvertCov = ray.ListDataConvertCovLow = new List<decimal>();
            ray.CalcValue(false);
            Assert.Equal(new object[] { 0m, 0m, 0m }, new object[] { ray.Max, ray.Min, ray.Mean });
        }

        [Fact]
        public void BetaRayPositionsEqualsAndClone()
        {
            var positions = Ray(9, 0, 5, 6, 0, 3, 0, 7).GetBetaRayPosition();
            Assert.Equal(2, positions.Length);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { positions[0].Index, positions[0].Start, positions[0].End });
            Assert.Equal(new[] { 2, 5, 5 }, new[] { positions[1].Index, positions[1].Start, positions[1].End });

            var ray = Ray(1, 2);
            var clone = ray.Clone();
            Assert.True(ray.Equals(clone));
            Assert.Same(ray.ListData, clone.ListData);
            Assert.True(ray.Equals(Ray(1, 2)));
            Assert.False(ray.Equals(Ray(1, 3)));
            Assert.False(ray.Equals(Ray(1, 2, 3)));
            Assert.False(ray.Equals(null));
            Assert.False(ray.Equals("A"));
        }

        [Fact]
        public void LogWritesTheDatedFile()
        {
            string text = "日志测试 " + Guid.NewGuid();
            LogHelper.LogMsg(text);
            string file = Path.Combine(LogFilePlus.LogPath, DateTime.Now.ToString("yyyy-MM-dd") + "_SystemLog.log");
            Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(text), 5000));
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} " + text + "\r\n", File.ReadAllText(file));
        }

        [Fact]
        public void SettingsDefaultWithoutTheRegistryKey()
        {
            // MotorTest's classes read Application.ProductName from their own assembly under Mono.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            var rs = new ComConfigRs();
            rs.ReadConfig();
            var auto = new AutoTestParam();
            auto.ReadConfig();
            Assert.Equal(new object[] { "", 38400, StopBits.Two }, new object[] { rs.PortName, rs.BaudRate, rs.StopBits });
            Assert.Equal(new object[] { false, 0m, 0 }, new object[] { auto.TestType, auto.Tolerance, auto.TestCount });
        }

        [Fact]
        public void TestDataIsRecordedAndExported()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            var record = new AutoTestDataRecord { FilePath = file, Tolerance = 0.005m };
            record.ExportTestData();
            Assert.False(File.Exists(file));
            record.AddData(0, 1, 0.998m, 1.002m, 1);
            record.AddData(1, 1, 1.999m, 2.001m, 2);
            record.AddData(2, -1, 1.001m, 1.010m, 1);
            // A target visited again: the change of the scale reading since the first visit.
            Assert.Equal(new[] { 0m, 0m, 0.008m }, record.ListTestData.ConvertAll(x => x.RepeatDifference));
            record.ExportTestData();
            using (var wb = new XLWorkbook(file))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("光栅位置", ws.Cell(1, 6).GetString());
                Assert.Equal(4, ws.LastRowUsed().RowNumber());
                Assert.Equal(-0.009, ws.Cell(4, 7).GetDouble(), 6);
                Assert.Equal(-0.001, ws.Cell(4, 8).GetDouble(), 6);
                Assert.Equal(0.008, ws.Cell(4, 9).GetDouble(), 6);
                Assert.Equal(XLColor.Red.Color.ToArgb(), ws.Cell(4, 7).Style.Font.FontColor.Color.ToArgb());
                Assert.False(ws.Cell(3, 7).Style.Font.FontColor.ColorType == XLColorType.Color && ws.Cell(3, 7).Style.Font.FontColor.Color.ToArgb() == XLColor.Red.Color.ToArgb());
            }
            File.Delete(file);
        }

        [Fact]
        public void SamplingKeepsTheLastSixtyReadings()
        {
            var sampling = new Sampling();
            for (int i = 0; i < 61; i++)
            {
                sampling.Add(i, -i);
            }
            Assert.Equal(60, sampling.ListSamplingData.Count);
            Assert.Equal(new[] { 1m, -1m }, new[] { sampling.ListSamplingData[0].MtLocation, sampling.ListSamplingData[0].RsLocation });
            Assert.Equal(60m, sampling.ListSamplingData[59].MtLocation);
        }
    }
}
