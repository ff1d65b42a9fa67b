/*
 * Keeps an in-memory log of motor test readings and writes it to an Excel workbook. Each AddData
 * call stamps the current time and stores the motor reading next to the scale reading. When the
 * same target was recorded before, it also stores how far the scale reading has moved since the
 * first such record. ExportTestData later writes the whole list to one sheet at FilePath and marks
 * rows whose deviation exceeds Tolerance. Both fields must be set before it is called.
 */
using ClosedXML.Excel;
using HslCommunication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MotorTest
{
    public class AutoTestDataRecord
    {
        /// <summary>
        /// 测试数据列表
        /// </summary>
        public List<TestData> ListTestData = new List<TestData>();

        /// <summary>
        ///  保存文件路径
        /// </summary>
        public string FilePath;

        /// <summary>
        /// 容差值
        /// </summary>
        public decimal Tolerance;

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="mtLocationRaw"></param>
        /// <param name="moveDistance"></param>
        /// <param name="mtLocation"></param>
        /// <param name="rsLocation"></param>
        public void AddData(decimal mtLocationRaw,decimal moveDistance, decimal mtLocation, decimal rsLocation, decimal mtTarget)
        {
            // Difference is motor minus scale position: motor 5.003 and scale 5.000 give 0.003.
            // Export checks this value against Tolerance.
            TestData data = new TestData()
            {
                Time = DateTime.Now,
                MtLocationRaw = mtLocationRaw,
                MoveDistance = moveDistance,
                MtTargetLocation= mtTarget,
                MtLocation = mtLocation,
                RsLocation = rsLocation,
                Difference = mtLocation - rsLocation
            };

            // Stays 0 on the first visit to a target, so a first pass records no repeat error.
            decimal diff = 0;

            // Runs before the new record is added, so any match is an earlier record. Find returns
            // the first match, so each later visit to a target is compared with its first visit,
            // not the previous one. Targets must be exactly equal as decimals to match.
            TestData item = ListTestData.Find(s => s.MtTargetLocation == mtTarget);

            if (item != null)
            {
                // The change of the scale reading since that visit: 5.002 earlier and 5.000 now give
                // -0.002.
                diff = rsLocation - item.RsLocation;
            }

            data.RepeatDifference = diff;

            ListTestData.Add(data);
        }

        /// <summary>
        /// 导出测试数据
        /// </summary>
        /// <returns>保存失败时带原因</returns>
        public OperateResult ExportTestData()
        {
            // With no records, no file is written and success is returned.
            if (ListTestData.Count <= 0)
                return OperateResult.CreateSuccessResult();

            using (XLWorkbook wb = new XLWorkbook())
            {
                IXLWorksheet ws0 = wb.Worksheets.Add("Sheet1");
                {
                    try
                    {
                        // Row 1 holds the headers and data rows start at row 2, hence i + 2 below.
                        ws0.Cell(1, 1).Value = "时间";
                        ws0.Cell(1, 2).Value = "原电机位置";
                        ws0.Cell(1, 3).Value = "移动距离";
                        ws0.Cell(1, 4).Value = "目标位置";
                        ws0.Cell(1, 5).Value = "电机位置";
                        ws0.Cell(1, 6).Value = "光栅位置";
                        ws0.Cell(1, 7).Value = "偏差值";
                        ws0.Cell(1, 8).Value = "目标差";
                        ws0.Cell(1, 9).Value = "重复差";

                        for (int i = 0; i < ListTestData.Count; i++)
                        {
                            var item = ListTestData[i];
                            // Time is written as formatted text, not as a date value.
                            ws0.Cell(i + 2, 1).Value = string.Format("{0:yyyy-MM-dd HH:mm:ss}", item.Time);
                            ws0.Cell(i + 2, 1).Style.NumberFormat.Format = "yyyy-MM-dd HH:mm:ss";
                            ws0.Cell(i + 2, 2).Value = item.MtLocationRaw;
                            ws0.Cell(i + 2, 2).Style.NumberFormat.Format = "0.000";
                            ws0.Cell(i + 2, 3).Value = item.MoveDistance;
                            ws0.Cell(i + 2, 3).Style.NumberFormat.Format = "0.000";

                            ws0.Cell(i + 2, 4).Value = item.MtTargetLocation;
                            ws0.Cell(i + 2, 4).Style.NumberFormat.Format = "0.000";
                            ws0.Cell(i + 2, 5).Value = item.MtLocation;
                            ws0.Cell(i + 2, 5).Style.NumberFormat.Format = "0.000";
                            ws0.Cell(i + 2, 6).Value = item.RsLocation;
                            ws0.Cell(i + 2, 6).Style.NumberFormat.Format = "0.000";
                            ws0.Cell(i + 2, 7).Value = item.Difference;
                            ws0.Cell(i + 2, 7).Style.NumberFormat.Format = "0.000";
                            // Target difference is computed here rather than stored: target 5.000
                            // and motor 4.998 give 0.002.
                            ws0.Cell(i + 2, 8).Value = item.MtTargetLocation - item.MtLocation;
                            ws0.Cell(i + 2, 8).Style.NumberFormat.Format = "0.000";
                            ws0.Cell(i + 2, 9).Value = item.RepeatDifference;
                            ws0.Cell(i + 2, 9).Style.NumberFormat.Format = "0.000";

                            // Only a magnitude strictly above Tolerance is marked. With 0.005, a
                            // deviation of -0.005 stays black and 0.006 turns red.
                            if (Math.Abs(item.Difference) > Tolerance)
                            {
                                ws0.Cell(i + 2, 7).Style.Font.FontColor = XLColor.Red;
                            }
                        }

                        // Keeps the header row and the time column in view while scrolling.
                        ws0.SheetView.Freeze(1, 1);
                        ws0.Columns().AdjustToContents();

                        // A failure, such as the file being open in Excel or a bad path, is
                        // returned to the caller.
                        wb.SaveAs(FilePath);
                        wb.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Any exception while filling or saving the sheet comes back as a failed
                        // result carrying its message instead of being thrown.
                        return new OperateResult(ex.Message);
                    }
                }
            }
            GC.Collect();
            return OperateResult.CreateSuccessResult();
        }

        public decimal LastLocation = 0;

        public bool Stop = false;

    }
}
