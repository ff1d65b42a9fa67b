using ClosedXML.Excel;
using DeviceSim;
using MotorTest;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The motor and scale operations driven through FrmMain, with the motor controller and the linear scale stand-ins on socat pty pairs.
    /// </summary>
    public class MotorTests : KeepsSettings
    {
        /// <summary>
        /// The window, the two lines and the devices behind them; Dispose closes the ports, the window and socat.
        /// </summary>
        private sealed class Rig : IDisposable
        {
            public readonly MotorController Motor;
            public readonly FormHost Host;
            /// <summary>
            /// One folder per rig holds the pty links and the exported workbooks; Dispose deletes
            /// it.
            /// </summary>
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "motortests-" + Guid.NewGuid().ToString("N"));
            private readonly PtyPair motorLine, scaleLine;

            public Rig(MotorController motor)
            {
                Directory.CreateDirectory(Folder);
                motorLine = new PtyPair(Folder + "/motor", Folder + "/motor.dev");
                scaleLine = new PtyPair(Folder + "/scale", Folder + "/scale.dev");
                Motor = motor;
                // The devices start before the window so they answer as soon as FrmMain connects.
                // The scale is built on the motor, and setting motor[36] also changes the scale
                // reading in the tests below.
                motor.Start(motorLine.DevicePath);
                new LinearScale(motor).Start(scaleLine.DevicePath);
                Host = new FormHost();
                Host.Ui(() =>
                {
                    // Set after Load, so these values override whatever the window loaded. Zero
                    // points of 0 and raw display off make a reading equal raw / 1000 mm.
                    Host.Form.ComConfigMt.PortName = motorLine.ProgramPath;
                    Host.Form.ComConfigRs.PortName = scaleLine.ProgramPath;
                    Host.Form.ZeroPoint.MtLocation = Host.Form.ZeroPoint.RsLocation = 0;
                    Host.Form.ZeroPoint.ShowRawLocation = false;
                    Host.Get<UISwitch>("swRawLocation").Active = false;
                });
            }

            public void Connect()
            {
                Host.Click("btnConnectMt");
                Host.Click("btnConnectRs");
                // lblMtState leaves "--" only after the first status read, so a lamp alone is not
                // enough.
                Assert.True(FormHost.WaitFor(() => Lamp("LightStateMt") && Lamp("LightStateRs") && Text("lblMtState") != "--"));
            }

            public bool Lamp(string light)
            {
                return Host.Ui(() => Host.Get<UILight>(light).State == UILightState.On);
            }

            public string Text(string control)
            {
                return Host.Ui(() => Host.Get<Control>(control).Text);
            }

            public string Log()
            {
                return Host.Ui(() => string.Join("\n", Host.Get<UIListBox>("lbLog").Items.Cast<object>()));
            }

            public void Shows(params string[] pairs)
            {
                // pairs alternates control name and expected text. The wait's result is not
                // checked; the asserts below name the control that differs.
                FormHost.WaitFor(() => Enumerable.Range(0, pairs.Length / 2).All(i => Text(pairs[i * 2]) == pairs[i * 2 + 1]));
                for (int i = 0; i < pairs.Length; i += 2)
                {
                    Assert.Equal(pairs[i + 1], Text(pairs[i]));
                }
            }

            /// <summary>
            /// Waits until the controller reached the raw target and FrmMain read the position back.
            /// </summary>
            public void Reaches(int raw)
            {
                // Raw counts are thousandths of a millimetre, e.g. 1500 reads as 1.500 mm. The
                // ushort cast makes negative targets compare as they are stored.
                Assert.True(FormHost.WaitFor(() => Motor[36] == (ushort)raw && Motor[38] == (ushort)raw && Host.Ui(() => Host.Form.MtLocation) == raw / 1000m), $"target {raw}: {(short)Motor[36]} at {(short)Motor[38]}");
            }

            /// <summary>
            /// Raises a control's event method (OnClick, OnMouseClick) on the UI thread, as a user action does.
            /// </summary>
            public void Raise(string control, string method, EventArgs e = null)
            {
                Control c = Host.Get<Control>(control);
                // The method runs on the calling thread, so callers must already be on the UI
                // thread.
                typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e ?? EventArgs.Empty });
            }

            /// <summary>
            /// Edits a parameter box as a user does: the click marks it edited (call on the UI thread).
            /// </summary>
            public void Edit(string box, string text)
            {
                // Without this click the text is not written: txtI is set to 9.9 below without one
                // and the controller keeps 20.
                Raise(box, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Host.Get<UITextBox>(box).Text = text;
            }

            public void Dispose()
            {
                // Ports first, then the window, then the pty pairs that carry them, and last the
                // folder holding the links.
                Host.Form.MtMbRtu.Close();
                Host.Form.RsMbRtu.Close();
                Host.Dispose();
                motorLine.Dispose();
                scaleLine.Dispose();
                Directory.Delete(Folder, true);
            }
        }

        [Fact]
        public void ConnectShowsReadingsAndDisconnects()
        {
            using (Rig rig = new Rig(new MotorController()))
            {
                rig.Motor[36] = 1500;
                // A path with no device behind it: both connects must fail without lamps, a
                // changed button text or a "已连接" log line.
                rig.Host.Ui(() => rig.Host.Form.ComConfigMt.PortName = rig.Host.Form.ComConfigRs.PortName = rig.Folder + "/none");
                rig.Host.Click("btnConnectRs");
                rig.Host.Click("btnConnectMt");
                // Invoke waits behind the two queued clicks, so both have run before the asserts.
                rig.Host.Ui(() => { });
                Assert.False(rig.Lamp("LightStateMt") || rig.Lamp("LightStateRs") || rig.Host.Form.MtMbRtu.IsOpen());
                Assert.Equal("连接电机", rig.Text("btnConnectMt"));
                Assert.DoesNotContain("已连接", rig.Log());

                rig.Host.Ui(() =>
                {
                    rig.Host.Form.ComConfigMt.PortName = rig.Folder + "/motor";
                    rig.Host.Form.ComConfigRs.PortName = rig.Folder + "/scale";
                });
                rig.Connect();
                rig.Shows("btnConnectMt", "断开", "btnConnectRs", "断开光栅", "lblMtLocation", "1.500mm", "lblDest", "1.500mm", "lblRsLocation", "1.500mm",
                    "lblSpeed", "0.0", "lblMtCurrent", "20mA", "lblMtTemperature", "25.3°C", "lblMtState", "空闲", "lblMtAlarm", "正常", "lblVer", "V1010",
                    "lblXiShu", "1", "txtP", "10.0", "txtI", "2.0", "txtD", "0.5", "txtMinSpeed", "1.0", "lblMotorId", "1", "btnEnable", "使能");
                Assert.Contains("电机已连接", rig.Log());
                Assert.Contains("光栅已连接", rig.Log());
                SamplingData last = rig.Host.Ui(() => rig.Host.Form.Sampling.ListSamplingData.Last());
                Assert.Equal(1.5m, last.MtLocation);
                Assert.Equal(1.5m, last.RsLocation);
                // A negative count: the first byte is the sign, the 24-bit count is two's complement.
                rig.Motor[36] = unchecked((ushort)-500);
                rig.Shows("lblRsLocation", "-0.500mm");

                rig.Host.Click("btnConnectRs");
                rig.Shows("btnConnectRs", "连接光栅");
                Assert.False(rig.Lamp("LightStateRs"));
                rig.Host.Click("btnConnectMt");
                rig.Shows("btnConnectMt", "连接电机");
                Assert.False(rig.Lamp("LightStateMt") || rig.Host.Form.MtMbRtu.IsOpen());
            }
        }

        [Fact]
        public void OldFirmwareShowsMissingAlarmRegister()
        {
            using (Rig rig = new Rig(new MotorController(5, 1007)))
            {
                rig.Connect();
                rig.Shows("lblMtAlarm", "固件没刷", "lblVer", "V1007(异常)");
            }
        }

        [Fact]
        public void MotionButtonsDriveTheController()
        {
            using (Rig rig = new Rig(new MotorController(2)))
            {
                MotorController motor = rig.Motor;
                rig.Connect();
                rig.Host.Ui(() =>
                {
                    // AdjustAmp 0.5 makes btnPut move 500 raw. With zero point 1 mm and
                    // MaxDistance 3, btnPutFull aims at 1000 + 3000 = 4000 and btnShrinkZero at
                    // 1000.
                    rig.Host.Form.ComConfigMt.AdjustAmp = 0.5m;
                    rig.Host.Form.ComConfigMt.MaxDistance = 3;
                    rig.Host.Form.ZeroPoint.MtLocation = 1;
                });
                rig.Reaches(0);
                rig.Host.Click("btnPut");
                rig.Reaches(500);
                rig.Host.Click("btnShrink");
                rig.Reaches(0);

                rig.Host.Click("btnPutFull");
                Assert.True(FormHost.WaitFor(() => motor[44] == 2 && motor[36] == 4000));
                // Stopped in mid-travel: the two registers match, somewhere strictly between 0 and
                // 4000.
                rig.Host.Click("btnScram");
                Assert.True(FormHost.WaitFor(() => motor[44] == 1));
                Assert.Equal(motor[38], motor[36]);
                Assert.InRange(motor[38], 1, 3999);
                rig.Shows("lblMtState", "停止");

                rig.Host.Click("btnShrinkZero");
                rig.Reaches(1000);
                // 0.25 mm is relative to the 1 mm zero point, giving 1250; with raw location on,
                // the next run goes to 250.
                rig.Host.Ui(() => rig.Host.Get<UITextBox>("txtNewPos").Text = "0.25");
                rig.Host.Click("btnRunTo");
                rig.Reaches(1250);
                rig.Host.Ui(() => rig.Host.Get<UISwitch>("swRawLocation").Active = true);
                rig.Host.Click("btnRunTo");
                rig.Reaches(250);
                rig.Host.Click("btnShrinkZero");
                rig.Reaches(0);

                motor[45] = 1;
                rig.Shows("lblMtAlarm", "过流", "lblMtState", "故障");
                rig.Host.Click("btnClearFault");
                rig.Shows("lblMtAlarm", "正常", "lblMtState", "空闲");
                Assert.Equal(0, motor[45]);

                rig.Host.Click("btnEnable");
                rig.Shows("btnEnable", "失能", "lblMtState", "失能");
                Assert.Equal(1, motor[10]);
                rig.Host.Click("btnEnable");
                rig.Shows("btnEnable", "使能");
                Assert.Equal(0, motor[10]);
                Assert.Contains("电机急停", rig.Log());
            }
        }

        [Fact]
        public void ParameterButtonsWriteTheController()
        {
            using (Rig rig = new Rig(new MotorController()))
            {
                MotorController motor = rig.Motor;
                motor[36] = 1000;
                rig.Connect();
                rig.Reaches(1000);

                rig.Host.Click("lblChangeMotorId");
                // The new id must land both in the live registers and in Saved.
                rig.Host.Answer(true, "3");
                rig.Shows("lblMotorId", "3");
                Assert.Equal(3, motor[6]);
                Assert.Equal(3, motor.Saved[6]);

                rig.Host.Click("btnSetMtZeroPoint");
                // Only the motor position is zeroed: the motor reads 0 while the scale still shows
                // 1.000 mm.
                rig.Host.Answer(true);
                rig.Reaches(0);
                rig.Shows("lblMtLocation", "0.000mm", "lblRsLocation", "1.000mm");

                rig.Host.Ui(() =>
                {
                    rig.Edit("txtP", "12.5");
                    rig.Host.Get<UITextBox>("txtI").Text = "9.9";
                    rig.Raise("butSetPID", "OnClick");
                });
                Assert.Equal(new ushort[] { 125, 20, 5 }, new[] { motor[49], motor[50], motor[51] });
                Assert.Equal(Color.FromArgb(15, 43, 65), rig.Host.Ui(() => rig.Host.Get<UITextBox>("txtP").FillColor));
                rig.Host.Ui(() =>
                {
                    // Minimum speed 3 is written as 30.
                    rig.Edit("txtMinSpeed", "3");
                    rig.Raise("butSetMinSpeed", "OnClick");
                });
                Assert.Equal(30, motor[52]);
                // txtNewXiShu needs no click: 1.002 is written as 1002.
                rig.Host.Ui(() => rig.Host.Get<UITextBox>("txtNewXiShu").Text = "1.002");
                rig.Host.Ui(() => rig.Raise("butSetXiShu", "OnClick"));
                Assert.Equal(1002, motor[53]);
                rig.Shows("txtP", "12.5", "lblXiShu", "1.002");

                rig.Host.Click("butSave");
                Assert.True(FormHost.WaitFor(() => motor.Saved[49] == 125 && motor.Saved[53] == 1002));

                rig.Host.Click("butFac");
                rig.Host.Answer(true);
                // After the factory reset the motor reads 1000 again, and the parameters return to
                // the listed values.
                rig.Reaches(1000);
                Assert.Equal(new ushort[] { 100, 20, 5, 10, 1000 }, new[] { motor[49], motor[50], motor[51], motor[52], motor[53] });
                Assert.Contains("恢复出厂设置", rig.Log());
            }
        }

        [Fact]
        public void AutoTestExportsEveryStep()
        {
            using (Rig rig = new Rig(new MotorController()))
            {
                FrmMain form = rig.Host.Form;
                rig.Host.Click("btnAutoTest");
                Assert.True(FormHost.WaitFor(() => rig.Log().Contains("请先连接电机控制器")));
                // The hint also reaches Console.Out, which FormHost.Output captures.
                Assert.Contains("请先连接电机控制器", FormHost.Output);

                // With coefficient 0.998 the scale always moves a little less than the step, so the motor's own
                // position decides a miss, and RetryCount 0 ends the test at the first one.
                rig.Motor[53] = 998;
                rig.Connect();
                rig.Host.Ui(() =>
                {
                    // Steps of 0.55–0.65 mm over MaxDistance 1 give the two out and two in rows
                    // asserted below.
                    form.ComConfigMt.MaxDistance = 1;
                    form.AutoTestParam = new AutoTestParam { TestType = false, MinMove = 0.55m, MaxMove = 0.65m, IntervalTime = 1, TestCount = 1, Tolerance = 0.005m, RetryCount = 0, IsRepeat = false };
                });
                // A disabled motor does not move: the test stops at the first miss with every record at 0, and still
                // exports and keeps the coefficient 1.
                rig.Host.Click("btnEnable");
                rig.Shows("btnEnable", "失能");
                // One row: the test ends at the first miss.
                Assert.Single(Run(rig, "still.xlsx", 1));
                Assert.Equal("1", rig.Text("txtNewXiShu"));
                // Enabled again, the motor goes on to the step it was given, so the next test starts away from zero.
                rig.Host.Click("btnEnable");
                rig.Shows("btnEnable", "使能");

                List<TestData> rows = Run(rig, "outin.xlsx", 2);
                Assert.Equal(4, rows.Count);
                Assert.Equal(1m, rows.Where(r => r.MoveDistance > 0).Sum(r => r.MoveDistance));
                Assert.Equal(-1m, rows.Where(r => r.MoveDistance < 0).Sum(r => r.MoveDistance));
                Assert.Equal(0m, rows.Last().MtLocation);
                Assert.InRange(decimal.Parse(rig.Text("txtNewXiShu")), 0.997m, 0.999m);

                // Fixed step, out and in: retraction steps are negative, and a path taken by something else meanwhile
                // is reported, not shown as done.
                rig.Host.Ui(() =>
                {
                    form.AutoTestParam.TestType = true;
                    form.AutoTestParam.MaxMove = form.AutoTestParam.MinMove = 0.5m;
                });
                rig.Host.Click("btnAutoTest");
                rig.Host.SaveAs(rig.Folder + "/taken.xlsx");
                // A folder at the export path makes the save fail after the file was chosen.
                Directory.CreateDirectory(rig.Folder + "/taken.xlsx");
                Assert.True(FormHost.WaitFor(() => rig.Log().Contains("测试数据保存失败"), 20000));
                rows = rig.Host.Ui(() => form.AutoTestDataRecord.ListTestData.ToList());
                Assert.Equal(new[] { 0.5m, 0.5m, -0.5m, -0.5m }, rows.Select(r => r.MoveDistance));
                // A failed save still counts as finished: two completions so far.
                Assert.Equal(2, rig.Log().Split('\n').Count(l => l.EndsWith("自动测试完成")));

                rig.Host.Ui(() =>
                {
                    form.AutoTestParam.TestType = form.AutoTestParam.IsRepeat = true;
                    form.AutoTestParam.MaxMove = form.AutoTestParam.MinMove = 0.3m;
                    form.AutoTestParam.RetryCount = 2;
                });
                rows = Run(rig, "repeat.xlsx", 3);
                Assert.Equal(new[] { 0.3m, -0.3m }, rows.Select(r => r.MoveDistance));
                // In repeat mode each step goes out and comes back, ending at 0.
                Assert.Equal(new[] { 0.3m, 0m }, rows.Select(r => r.MtLocation));

                rig.Host.Ui(() => form.AutoTestParam.RetryCount = 20);
                rig.Host.Click("btnAutoTest");
                rig.Host.SaveAs(rig.Folder + "/stop.xlsx");
                Assert.True(FormHost.WaitFor(() => rig.Host.Ui(() => form.AutoTestDataRecord.ListTestData.Count) >= 1));
                rig.Host.Click("btnScram");
                Assert.True(FormHost.WaitFor(() => rig.Log().Contains("自动测试中断，已手动停止") && rig.Host.Ui(() => rig.Host.Get<UIButton>("btnAutoTest").Enabled), 10000));
                // Stopping still exports the rows recorded so far.
                Assert.InRange(Read(rig.Folder + "/stop.xlsx").Count, 1, 3);

                // A cancelled file choice starts no test, even after earlier runs.
                rig.Host.Click("btnAutoTest");
                rig.Host.Answer(false);
                // Gives a test time to start, if one would; the five starts are still, outin,
                // taken, repeat and stop.
                Thread.Sleep(1000);
                Assert.Equal(5, rig.Log().Split('\n').Count(l => l.EndsWith("自动测试开始")));
            }
        }

        /// <summary>
        /// Runs the auto test into the named file, waits for the n-th "自动测试完成", and checks the sheet against the record.
        /// </summary>
        private static List<TestData> Run(Rig rig, string file, int n)
        {
            rig.Host.Click("btnAutoTest");
            rig.Host.SaveAs(Path.Combine(rig.Folder, file));
            // The log keeps the lines of earlier runs, so the count is cumulative and n is the
            // overall run number.
            Assert.True(FormHost.WaitFor(() => rig.Log().Split('\n').Count(l => l.EndsWith("自动测试完成")) == n, 20000));
            List<TestData> rows = rig.Host.Ui(() => rig.Host.Form.AutoTestDataRecord.ListTestData.ToList());
            List<TestData> sheet = Read(Path.Combine(rig.Folder, file));
            // The sheet holds values rounded to 3 decimals.
            Assert.Equal(rows.Select(r => Math.Round(r.MoveDistance, 3)), sheet.Select(r => r.MoveDistance));
            Assert.Equal(rows.Select(r => Math.Round(r.MtLocation, 3)), sheet.Select(r => r.MtLocation));
            return rows;
        }

        private static List<TestData> Read(string path)
        {
            using (XLWorkbook book = new XLWorkbook(path))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal("时间", sheet.Cell(1, 1).GetString());
                // Row 1 is the header; column 3 holds the move distance and column 5 the motor
                // location.
                return sheet.RowsUsed().Skip(1).Select(r => new TestData { MoveDistance = r.Cell(3).GetValue<decimal>(), MtLocation = r.Cell(5).GetValue<decimal>() }).ToList();
            }
        }
    }
}
