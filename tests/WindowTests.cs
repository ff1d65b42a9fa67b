/*
 * Drives the MotorTest main window through FormHost: the title built from the assembly version,
 * the start log, the motor and scale serial-line tabs, the auto-test tab and the software zero
 * point. Settings are put in place with the config classes' SaveConfig and checked by reading a
 * fresh object with ReadConfig. Helpers switch tabs, type '|'-separated values into named
 * controls, read them back in the same format and capture the console tips printed while a save
 * button is clicked.
 */
using MotorTest;
using Sunny.UI;
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The MotorTest window's own settings and actions, through FrmMain as Program starts it.
    /// </summary>
    public class WindowTests : KeepsSettings
    {
        [Fact]
        public void OpensWithBuildTitleAndStartLog()
        {
            using (var host = new FormHost())
            {
                var v = typeof(FrmMain).Assembly.GetName().Version;
                // The code reads Build as days since 1 Jan 2000 and Revision as half the seconds
                // since midnight. For example, Revision 30000 is 60000 s, which is 16:40:00 and
                // appears in the title as 164000.
                var built = new DateTime(2000, 1, 1).AddDays(v.Build).AddSeconds(v.Revision * 2);
                Assert.Equal($"电机测试工具    1.0.{built:yyMMdd}.{built:HHmmss} Alpha", host.Ui(() => host.Form.Text));
                Assert.InRange(built, new DateTime(2024, 1, 1), DateTime.Now.AddMinutes(5));
                var log = host.Get<UIListBox>("lbLog");
                Assert.Contains("程序启动", host.Ui(() => log.Items[log.Items.Count - 1].ToString()));
            }
        }

        [Fact]
        public void MotorLineSettingsSaveAndReload()
        {
            // Known values are stored first, so the tab's first display can be checked against
            // them.
            new ComConfigMt { PortName = "/tmp/mt-a", BaudRate = 19200, Parity = Parity.Odd, DataBits = 7, StopBits = StopBits.Two, AdjustAmp = 0.02m, MaxDistance = 4.5m }.SaveConfig();
            LineSettings(1, "BtnSaveMt", "/tmp/mt-a|19200|Odd|7|Two|0.02|4.5", "/tmp/mt-b|9600|Even|8|One|0.05|3",
                () => { var c = new ComConfigMt(); c.ReadConfig(); return $"{c.PortName}|{c.BaudRate}|{c.Parity}|{c.DataBits}|{c.StopBits}|{c.AdjustAmp}|{c.MaxDistance}"; },
                "cbPortNameMt", "txtBaudRateMt", "cbParityMt", "txtDataBitsMt", "cbStopBitsMt", "txtAdjustAmp", "txtMaxDistance");
        }

        [Fact]
        public void ScaleLineSettingsSaveAndReload()
        {
            new ComConfigRs { PortName = "/tmp/rs-a", BaudRate = 38400, Parity = Parity.None, DataBits = 8, StopBits = StopBits.Two }.SaveConfig();
            LineSettings(2, "BtnSaveRs", "/tmp/rs-a|38400|None|8|Two", "/tmp/rs-b|115200|Mark|7|OnePointFive",
                () => { var c = new ComConfigRs(); c.ReadConfig(); return $"{c.PortName}|{c.BaudRate}|{c.Parity}|{c.DataBits}|{c.StopBits}"; },
                "cbPortNameRs", "txtBaudRateRs", "cbParityRs", "txtDataBitsRs", "cbStopBitsRs");
        }

        [Fact]
        public void AutoTestSettingsSaveRefuseAndFixedStep()
        {
            using (var host = new FormHost())
            {
                // Field order matches the first six parts of saved(), so one string compares the
                // screen with the file.
                string[] fields = { "txtMinMove", "txtMaxMove", "txtIntervalTime", "txtTestCount", "txtTolerance", "txtRetryCount" };
                Func<string> saved = () => { var p = new AutoTestParam(); p.ReadConfig(); return $"{p.MinMove}|{p.MaxMove}|{p.IntervalTime}|{p.TestCount}|{p.Tolerance}|{p.RetryCount}|{p.TestType}|{p.IsRepeat}"; };
                Tab(host, 3);
                host.Ui(() => { host.Get<UISwitch>("swTestType").Active = false; host.Get<UICheckBox>("chkRepeat").Checked = true; });
                TypeInto(host, fields, "0.02|0.05|1|3|0.005|2");
                Assert.Contains("保存成功!", Save(host, "BtnSaveAuto"));
                Assert.Equal("0.02|0.05|1|3|0.005|2|False|True", saved());

                // A minimum above the maximum is refused with a tip and leaves the stored settings
                // as they were.
                TypeInto(host, new[] { "txtMinMove", "txtMaxMove" }, "0.5|0.1");
                Assert.Contains("最小调节量不能大于最大调节量!", Save(host, "BtnSaveAuto"));
                Assert.Equal("0.02|0.05|1|3|0.005|2|False|True", saved());

                // Toggling the test type disables the maximum and makes it show the minimum: 0.5
                // at first, then 0.03 once that is typed.
                host.Click("swTestType");
                Assert.Equal("0.5|False", host.Ui(() => host.Get<UITextBox>("txtMaxMove").Text + "|" + host.Get<UITextBox>("txtMaxMove").Enabled));
                TypeInto(host, new[] { "txtMinMove" }, "0.03");
                Assert.Equal("0.03", Shown(host, "txtMaxMove"));

                // Leaving the tab and coming back shows the stored values again, dropping the
                // unsaved minimum, maximum and switch.
                Tab(host, 0);
                Tab(host, 3);
                Assert.Equal("0.02|0.05|1|3|0.005|2", Shown(host, fields));
                Assert.Equal("False|True", host.Ui(() => host.Get<UISwitch>("swTestType").Active + "|" + host.Get<UICheckBox>("chkRepeat").Checked));
            }
        }

        [Fact]
        public void SoftwareZeroAndRawPositionSwitch()
        {
            // A fresh ZeroPoint is saved first, so the stored zero starts at 0|0|False.
            new ZeroPoint().SaveConfig();
            var zero = new ZeroPoint();
            // The same ZeroPoint object is re-read on every call, so each call reports what is
            // stored at that moment.
            Func<string> saved = () => { zero.ReadConfig(); return $"{zero.MtLocation}|{zero.RsLocation}|{zero.ShowRawLocation}"; };
            using (var host = new FormHost())
            {
                host.Ui(() => { host.Form.MtLocation = 1.234m; host.Form.RsLocation = -5.678m; });
                host.Click("btnSetZeroPoint");
                // Declining the confirmation must store nothing. The empty Ui call waits on the UI
                // thread before the file is read.
                host.Answer(false);
                host.Ui(() => { });
                Assert.Equal("0|0|False", saved());
                host.Click("btnSetZeroPoint");
                host.Answer(true);
                Assert.True(FormHost.WaitFor(() => saved() == "1.234|-5.678|False"), saved());

                host.Click("swRawLocation");
                host.Ui(() => { });
                Assert.Equal("1.234|-5.678|True", saved());
            }
            // A second window takes the raw-position switch from the stored setting, and switching
            // it off keeps the saved zero.
            using (var host = new FormHost())
            {
                Assert.True(host.Ui(() => host.Get<UISwitch>("swRawLocation").Active));
                host.Click("swRawLocation");
                host.Ui(() => { });
                Assert.Equal("1.234|-5.678|False", saved());
            }
        }

        /// <summary>
        /// A line settings tab shows the stored values, saves what was typed, and shows the saved values again after leaving it.
        /// </summary>
        private static void LineSettings(int tab, string saveButton, string stored, string typed, Func<string> saved, params string[] fields)
        {
            using (var host = new FormHost())
            {
                Tab(host, tab);
                Assert.Equal(stored, Shown(host, fields));
                TypeInto(host, fields, typed);
                Assert.Contains("保存成功!", Save(host, saveButton));
                Assert.Equal(typed, saved());
                // Only port and baud rate are changed and left unsaved, and returning to the tab
                // must show the saved values again.
                TypeInto(host, fields.Take(2).ToArray(), "/tmp/unsaved|1");
                Tab(host, 0);
                Tab(host, tab);
                Assert.Equal(typed, Shown(host, fields));
            }
        }

        private static void Tab(FormHost host, int index)
        {
            host.Ui(() => host.Get<UITabControlMenu>("uiTabControlMenu1").SelectedIndex = index);
        }

        /// <summary>
        /// Types '|'-separated values: text into text boxes and the port combo, an item name into the enum combos.
        /// </summary>
        private static void TypeInto(FormHost host, string[] fields, string values)
        {
            // values needs at least one part per field; any extra parts are ignored.
            var v = values.Split('|');
            host.Ui(() =>
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    var c = host.Get<Control>(fields[i]);
                    // Enum combos hold non-string items and are set to the item whose name
                    // matches, and First throws when none does. The port combo, with string items
                    // or none, and the text boxes take the value as Text.
                    if (c is ComboBox cb && cb.Items.Count > 0 && !(cb.Items[0] is string))
                        cb.SelectedItem = cb.Items.Cast<object>().First(x => x.ToString() == v[i]);
                    else
                        c.Text = v[i];
                }
            });
        }

        private static string Shown(FormHost host, params string[] fields)
        {
            return host.Ui(() => string.Join("|", fields.Select(f => host.Get<Control>(f).Text)));
        }

        /// <summary>
        /// Clicks a save button and returns what was written to the console meanwhile (the tips).
        /// </summary>
        private static string Save(FormHost host, string button)
        {
            // The mark is taken before the click so that only output from this save is returned.
            // The empty Ui call waits on the UI thread before the output is cut.
            int mark = FormHost.Output.Length;
            host.Click(button);
            host.Ui(() => { });
            return FormHost.Output.Substring(mark);
        }
    }
}
