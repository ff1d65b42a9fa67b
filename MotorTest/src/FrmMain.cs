/*
 * Main window of a motor test tool that talks Modbus RTU over serial ports to a motor drive and to
 * a second device, shows live readings, plots them and edits saved settings. Serial and test
 * settings live in config objects that are read on load and again whenever their tab opens, and
 * are written back by the save buttons. InitMtMbRtu opens the motor port and starts a background
 * task that keeps polling drive registers into the Mt* fields while the port stays open. Every
 * register read or write builds a raw frame by hand from MtMotorId, a function code and a register
 * address. The _blnChangID and Ms_Connect_state flags pause that polling, and _blnChangID also
 * pauses chart redraws.
 */
using Common;
using HslCommunication;
using HslCommunication.ModBus;
using ScottPlot;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MotorTest
{
    public partial class FrmMain : UIForm
    {
        /// <summary>
        /// Settings objects: the motor and second-device serial settings, zero-point data,
        /// auto-test parameters, sampled chart data and the auto-test record.
        /// </summary>
        public ComConfigMt ComConfigMt = new ComConfigMt();
        public ComConfigRs ComConfigRs = new ComConfigRs();
        public ZeroPoint ZeroPoint = new ZeroPoint();
        public AutoTestParam AutoTestParam = new AutoTestParam();
        public Sampling Sampling = new Sampling();
        public AutoTestDataRecord AutoTestDataRecord = new AutoTestDataRecord();
        /// <summary>
        /// Latest motor readings, written by the polling task in InitMtMbRtu. A failed read leaves
        /// the previous value in place.
        /// </summary>
        public decimal MtLocation;
        public decimal MtCurrent;
        public decimal MtTemperature;
        public decimal MTXiShu;
        public decimal MTVer;
        public string MtState;
        public string MtAlarm;
        public bool MtEnable;

        public decimal RsLocation;



        /// <summary>
        /// Motor link. InitMtMbRtu replaces this instance each time it opens the port, so earlier
        /// references to it go stale.
        /// </summary>
        public HslCommunication.ModBus.ModbusRtu MtMbRtu = new ModbusRtu();
        /// <summary>
        /// Modbus slave address put in the first byte of every motor frame. The polling loop treats
        /// -9999 as "not yet resolved" and keeps calling GetMtMotorId until it gets another value.
        /// </summary>
        public int MtMotorId = 1;

        /// <summary>
        /// While true, the polling loop skips its reads and LoadChartData returns at once.
        /// </summary>
        bool _blnChangID = false;

        public HslCommunication.ModBus.ModbusRtu RsMbRtu = new ModbusRtu();

        private decimal MtDestPos;
        private decimal MtSpeed;

        private string MtBianMa;

        /// <summary>
        /// Stays empty until a read returns all three gains. The loop only stores arrays of length
        /// 3.
        /// </summary>
        private decimal[] MtPID = new decimal[] { };
        private decimal MtMinSpeed;

        /// <summary>
        /// Connection flags that gate the polling loop. While Ms_Connect_state is false the loop
        /// reads nothing, and it closes the port when its cycle counter passes 5.
        /// </summary>
        private bool Ms_Connect_state = false;
        private bool Rs_Connect_state = false;

        /// <summary>
        /// Designer container and controls. The fields from here on are wired up by
        /// InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private UIPanel uiPanel1;
        private UILight LightStateMt;
        private UILabel uiLabel1;
        private UILight LightStateRs;
        private UILabel uiLabel2;
        private UIPanel uiPanel5;
        private UITabControlMenu uiTabControlMenu1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private TabPage tabPage4;
        private UIButton btnConnectMt;
        private UIButton btnConnectRs;
        private UILabel uiLabel8;
        private UIComboBox cbPortNameRs;
        private UILabel uiLabel5;
        private UILabel uiLabel6;
        private UITextBox txtBaudRateRs;
        private UITextBox txtDataBitsRs;
        private UILabel uiLabel7;
        private UILabel uiLabel9;
        private UIComboBox cbStopBitsRs;
        private UIComboBox cbParityRs;
        private UIButton BtnSaveRs;
        private System.Windows.Forms.Timer timer1;
        private UILabel uiLabel3;
        private UILabel lblRsLocation;
        private UILabel lblMtLocation;
        private UILabel uiLabel10;
        private UIButton BtnSaveMt;
        private UILabel uiLabel4;
        private UITextBox txtDataBitsMt;
        private UILabel uiLabel12;
        private UILabel uiLabel13;
        private UITextBox txtBaudRateMt;
        private UILabel uiLabel14;
        private UILabel uiLabel15;
        private UIComboBox cbStopBitsMt;
        private UIComboBox cbParityMt;
        private UIComboBox cbPortNameMt;
        private UIButton btnPut;
        private UIButton btnShrink;
        private UITextBox txtAdjustAmp;
        private UILabel uiLabel11;
        private UIButton btnSetZeroPoint;
        private UITextBox txtMaxDistance;
        private UILabel uiLabel16;
        private UILabel uiLabel17;
        private UISwitch swRawLocation;
        private UIButton btnAutoTest;
        private UIGroupBox uiGroupBox1;
        private UIButton btnShrinkZero;
        private UIButton btnPutFull;
        private UIButton btnClearFault;
        private UIButton btnScram;
        private UITextBox txtMinMove;
        private UILabel uiLabel18;
        private UITextBox txtTolerance;
        private UILabel uiLabel21;
        private UITextBox txtTestCount;
        private UILabel uiLabel20;
        private UITextBox txtIntervalTime;
        private UILabel uiLabel19;
        private UITextBox txtMaxMove;
        private UILabel uiLabel23;
        private UIListBox lbLog;
        private UILabel uiLabel22;
        private UIButton BtnSaveAuto;
        private PictureBox pictureBox1;
        private UITextBox txtRetryCount;
        private UILabel uiLabel24;
        private UILabel uiLabel25;
        private UILabel lblMtTemperature;
        private UILabel lblMtCurrent;
        private UILabel uiLabel28;
        private UILabel uiLabel26;
        private UILabel lblMtAlarm;
        private UILabel lblMtState;
        private UILabel uiLabel31;
        private UILabel uiLabel30;
        private UIButton btnEnable;
        private ScottPlot.FormsPlot formsPlot1;
        private UILabel uiLabel27;
        private UISwitch swTestType;
        private UILinkLabel lblUpdate;
        private UILabel lblMotorId;
        private UILabel uiLabel29;
        private UILinkLabel lblChangeMotorId;
        private UIButton btnSetMtZeroPoint;
        private UILabel lblDest;
        private UILabel uiLabel32;
        private UITextBox txtNewPos;
        private UIButton btnRunTo;
        private UILabel uiLabel33;
        private UITextBox txtD;
        private UITextBox txtP;
        private UIButton butSetPID;
        private UILabel lblSpeed;
        private UILabel uiLabel34;
        private UILabel uiLabel35;
        private UILabel uiLabel38;
        private UILabel uiLabel37;
        private UITextBox txtI;
        private UILabel uiLabel36;
        private UITextBox txtMinSpeed;
        private UIButton butSetMinSpeed;
        private UICheckBox chkRepeat;
        private UIButton butSave;
        private UIButton butSetXiShu;
        private UITextBox txtNewXiShu;
        private UILabel uiLabel39;
        private UILabel lblXiShu;
        private UILabel lblVer;
        private UILabel uiLabel40;
        private UIButton butZero;
        private UIButton butFac;
        private UILabel lblBianMa;
        private UILabel uiLabel41;

        public FrmMain()
        {
            InitializeComponent();
            //显示版本时间
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            int build = version.Build;
            int reversion = version.Revision;
            //构建日期
            DateTime dt = DateTime.Parse("2000-01-01");
            dt = dt.AddDays(build);
            //修订时间
            dt = dt.AddSeconds(reversion * 2);
            Text = string.Format("电机测试工具    {0}.{1}.{2:yyMMdd}.{3:HHmmss} Alpha", version.Major, version.Minor, dt, dt);
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // The parity and stop-bit combo boxes are filled before any config is read, so the
            // later SelectedItem assignments on tab change can match an existing item.
            LoadSensorRs();
            LoadSensorMt();
            ComConfigMt.ReadConfig();
            ComConfigRs.ReadConfig();
            ZeroPoint.ReadConfig();
            AutoTestParam.ReadConfig();
            // Both status lights start off. Nothing is connected at load time.
            LightStateMt.State = UILightState.Off;
            LightStateRs.State = UILightState.Off;
            swRawLocation.Active = ZeroPoint.ShowRawLocation;
            SetFormsPlotStyle(formsPlot1);
            WriteLog("程序启动");
        }

        private void uiTabControlMenu1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Tab 1 holds the motor serial settings, tab 2 the second device's settings and tab 3
            // the auto-test parameters. Each visit re-reads the config file, so edits left unsaved
            // on a tab are overwritten.
            if (uiTabControlMenu1.SelectedIndex == 1)
            {
                // Port names are re-listed on each visit, which picks up adapters plugged in since
                // the last one.
                LoadComMt();
                ComConfigMt.ReadConfig();
                cbPortNameMt.Text = ComConfigMt.PortName;
                txtBaudRateMt.IntValue = ComConfigMt.BaudRate;
                cbParityMt.SelectedItem = ComConfigMt.Parity;
                txtDataBitsMt.IntValue = ComConfigMt.DataBits;
                cbStopBitsMt.SelectedItem = ComConfigMt.StopBits;
                txtAdjustAmp.DoubleValue = (double)ComConfigMt.AdjustAmp;
                txtMaxDistance.DoubleValue = (double)ComConfigMt.MaxDistance;
            }
            else if (uiTabControlMenu1.SelectedIndex == 2)
            {
                LoadComRs();
                ComConfigRs.ReadConfig();
                cbPortNameRs.Text = ComConfigRs.PortName;
                txtBaudRateRs.IntValue = ComConfigRs.BaudRate;
                cbParityRs.SelectedItem = ComConfigRs.Parity;
                txtDataBitsRs.IntValue = ComConfigRs.DataBits;
                cbStopBitsRs.SelectedItem = ComConfigRs.StopBits;
            }

            else if (uiTabControlMenu1.SelectedIndex == 3)
            {
                AutoTestParam.ReadConfig();
                txtMinMove.DoubleValue = (double)AutoTestParam.MinMove;
                txtMaxMove.DoubleValue = (double)AutoTestParam.MaxMove;
                txtIntervalTime.IntValue = AutoTestParam.IntervalTime;
                txtTestCount.IntValue = AutoTestParam.TestCount;
                txtTolerance.DoubleValue = (double)AutoTestParam.Tolerance;
                txtRetryCount.IntValue = AutoTestParam.RetryCount;
                swTestType.Active = AutoTestParam.TestType;
                // Max move can only be edited when the test-type switch is off.
                txtMaxMove.Enabled = !swTestType.Active;
                chkRepeat.Checked = AutoTestParam.IsRepeat;
            }
        }

        /// <summary>
        /// 设置绘图控件样式
        /// </summary>
        private void SetFormsPlotStyle(ScottPlot.FormsPlot formsPlot)
        {
            // Gives the chart a dark theme: white labels, background matched to the form, grid and
            // axis lines in a fixed teal.
            formsPlot.Configuration.Quality = ScottPlot.Control.QualityMode.High;
            formsPlot.Configuration.DoubleClickBenchmark = false;
            var myPlot = formsPlot.Plot;
            myPlot.XAxis.TickLabelStyle(fontColor: Color.White, fontName: "微软雅黑", fontSize: 16);
            myPlot.YAxis.TickLabelStyle(fontColor: Color.White, fontName: "微软雅黑", fontSize: 16);
            myPlot.XAxis.LabelStyle(fontColor: Color.White, fontName: "微软雅黑", fontSize: 16);
            myPlot.YAxis.LabelStyle(fontColor: Color.White, fontName: "微软雅黑", fontSize: 16);
            // Keeps at least the 0 to 1 range visible on the Y axis, so a flat or empty series
            // still shows a usable scale.
            myPlot.YAxis.SetInnerBoundary(0, 1);
            var settings = myPlot.GetSettings();
            settings.DataBackground.Color = this.BackColor;
            foreach (var axis in settings.Axes)
            {
                axis.MajorGrid(color: Color.FromArgb(3, 74, 106));
                axis.MinorGrid(color: Color.FromArgb(3, 74, 106));
                axis.Line(color: Color.FromArgb(3, 74, 106));
            }

            myPlot.Legend(true, ScottPlot.Alignment.LowerLeft);
            myPlot.XLabel("Time");
            myPlot.YLabel("位置");

            // The X values are treated as date-time numbers and labelled as hours:minutes:seconds.
            myPlot.XAxis.DateTimeFormat(true);
            myPlot.XAxis.TickLabelFormat("HH:mm:ss", dateTimeFormat: true);
            formsPlot.Refresh();

        }

        /// <summary>
        /// 刷新chart数据
        /// </summary>
        private void LoadChartData()
        {
            // Does nothing while the motor ID is being changed.
            if (_blnChangID)
                return;
            var myPlot = formsPlot1.Plot;
            // Rebuilds the whole plot from the full sample list on each call. Both series use the
            // same time array, so their point counts always match.
            myPlot.Clear();
            double[] times = Sampling.ListSamplingData.Select(x => x.Time).ToArray();
            decimal[] valuesMt = Sampling.ListSamplingData.Select(x => x.MtLocation).ToArray();
            decimal[] valuesRs = Sampling.ListSamplingData.Select(x => x.RsLocation).ToArray();
            myPlot.AddScatter(times, valuesMt.ToDoubles(), color: Color.Red, lineWidth: 1, markerSize: 5, markerShape: ScottPlot.MarkerShape.filledCircle, lineStyle: ScottPlot.LineStyle.Solid, label: "电机");
            myPlot.AddScatter(times, valuesRs.ToDoubles(), color: Color.Lime, lineWidth: 1, markerSize: 5, markerShape: ScottPlot.MarkerShape.filledCircle, lineStyle: ScottPlot.LineStyle.Solid, label: "光栅");
            formsPlot1.Refresh();
        }

        #region Sensor参数设置界面


        private void BtnSaveMt_Click(object sender, EventArgs e)
        {
            // Copies the motor tab's controls into the config and saves it. Parity and stop bits
            // are cast straight from the selected combo item.
            ComConfigMt.PortName = cbPortNameMt.Text;
            ComConfigMt.BaudRate = txtBaudRateMt.IntValue;
            ComConfigMt.Parity = (Parity)cbParityMt.SelectedItem;
            ComConfigMt.DataBits = txtDataBitsMt.IntValue;
            ComConfigMt.StopBits = (StopBits)cbStopBitsMt.SelectedItem;
            ComConfigMt.AdjustAmp = (decimal)txtAdjustAmp.DoubleValue;
            ComConfigMt.MaxDistance = (decimal)txtMaxDistance.DoubleValue;
            ComConfigMt.SaveConfig();
            UIMessageTip.ShowOk("保存成功!");
            WriteLog("电机参数保存成功");
        }

        private void LoadSensorMt()
        {
            // Lists every Parity and StopBits enum value as combo items. Each block clears its box
            // before filling it, so each value appears once even though both boxes are filled
            // twice.
            cbParityMt.Items.Clear();
            Array parityValues = Enum.GetValues(typeof(Parity));
            foreach (object value in parityValues)
            {
                cbParityMt.Items.Add(value);
            }
            cbStopBitsMt.Items.Clear();
            Array stopBitsValues = Enum.GetValues(typeof(StopBits));
            foreach (object value in stopBitsValues)
            {
                cbStopBitsMt.Items.Add(value);
            }
            // 其他初始化操作
            cbParityMt.Items.Clear();
            foreach (object value in parityValues)
            {
                cbParityMt.Items.Add(value);
            }
            cbStopBitsMt.Items.Clear();
            foreach (object value in stopBitsValues)
            {
                cbStopBitsMt.Items.Add(value);
            }
        }

        private void LoadComMt()
        {
            cbPortNameMt.Items.Clear();
            // Lists the serial port names the OS currently reports. An empty result leaves the box
            // empty.
            string[] availablePorts = SerialPort.GetPortNames();
            foreach (string portName in availablePorts)
            {
                cbPortNameMt.Items.Add(portName);
            }
        }

        #endregion

        #region modbus 信号模拟器通讯

        /// <summary>
        /// Works as a toggle. If the port is already open it is closed and false is returned.
        /// Otherwise a new link is created, opened and handed to a polling task, and the result is
        /// whether the port is open after the task starts.
        /// </summary>
        private bool InitMtMbRtu()
        {
            try
            {
                if (MtMbRtu.IsOpen())
                {
                    MtMbRtu.Close();
                    return false;
                }
                // RTS is enabled on the new port before it is configured and opened.
                MtMbRtu = new ModbusRtu
                {
                    RtsEnable = true
                };
                MtMbRtu.SerialPortInni(ComConfigMt.PortName, ComConfigMt.BaudRate, ComConfigMt.DataBits, ComConfigMt.StopBits, ComConfigMt.Parity);
                var open = MtMbRtu.Open();
                // A failed open is only logged. The polling task below is started anyway and exits
                // at once because IsOpen is false.
                if (!open.IsSuccess)
                {
                    WriteLog($"电机串口打开失败：{open.Message}");
                }
                if (MtMbRtu.IsOpen())
                {
                    MtMotorId = GetMtMotorId();
                }

                // Background poller. The fast group (location, target, speed, min speed, PID,
                // alarm) runs on every pass, the slow group only when i is 0. The flag check is
                // repeated before each read, so a motor-ID change or disconnect stops the bus
                // traffic within one register read. A result of -9999 (or a PID array not of
                // length 3) keeps the old value.
                Task.Run(() =>
                {
                    int i = 0;

                    while (MtMbRtu.IsOpen())
                    {
                        Thread.Sleep(20);
                        if (_blnChangID || !Ms_Connect_state) continue;
                        if (MtMotorId == -9999)
                        {
                            MtMotorId = GetMtMotorId();
                        }
                        if (_blnChangID || !Ms_Connect_state) continue;
                        decimal Location = GetMtLocationValue();
                        if (Location != -9999) MtLocation = Location;
                        if (_blnChangID || !Ms_Connect_state) continue;
                        decimal dest = GetMtDestValue();
                        if (dest != -9999) MtDestPos = dest;
                        if (_blnChangID || !Ms_Connect_state) continue;
                        decimal speed = GetMtSpeedValue();
                        if (speed != -9999) MtSpeed = speed;
                        if (_blnChangID || !Ms_Connect_state) continue;
                        decimal minspeed = GetMtMinSpeedValue();
                        if (minspeed != -9999) MtMinSpeed = minspeed;
                        if (_blnChangID || !Ms_Connect_state) continue;
                        decimal[] pid = GetMtPID();
                        if (pid.Length == 3) MtPID = pid;
                        Thread.Sleep(20);
                        if (_blnChangID || !Ms_Connect_state) continue;
                        MtAlarm = GetMtAlarmValue();
                        // Slow group: encoder detail, current, temperature, coefficient, version
                        // and state. It runs once every six passes, because i counts 0..5 and is
                        // reset to 0 when it passes 5.
                        if (i == 0)
                        {
                            // Alarm bits 3 and 4 both produce text containing the encoder label,
                            // so either one triggers the extra encoder read. Otherwise the encoder
                            // text is cleared.
                            if (MtAlarm.Contains("编码器"))
                            {
                                Thread.Sleep(20);
                                if (_blnChangID || !Ms_Connect_state) continue;
                                MtBianMa = GetMtBianMaValue();
                            }
                            else
                            {
                                MtBianMa = "";
                            }
                            Thread.Sleep(20);
                            if (_blnChangID || !Ms_Connect_state) continue;
                            short current = GetMtCurrentValue();
                            if (current != -9999) MtCurrent = current;
                            Thread.Sleep(20);
                            if (_blnChangID || !Ms_Connect_state) continue;
                            decimal Temperature = GetMtTemperatureValue();
                            if (Temperature != -9999) MtTemperature = Temperature;

                            Thread.Sleep(20);
                            if (_blnChangID || !Ms_Connect_state) continue;
                            decimal XiShu = GetMtXiShuValue();
                            if (XiShu != -9999) MTXiShu = XiShu;
                            Thread.Sleep(20);
                            if (_blnChangID || !Ms_Connect_state) continue;
                            int Ver = GetMtVer();
                            if (Ver != -9999) MTVer = Ver;
                            Thread.Sleep(20);

                            if (_blnChangID || !Ms_Connect_state) continue;
                            MtState = GetMtStateValue();
                            // Only state code 4 counts as disabled. Failed or unknown state reads
                            // come back as the normal text, so MtEnable becomes true.
                            if (MtState == "失能")
                            {
                                MtEnable = false;
                            }
                            else
                            {
                                MtEnable = true;
                            }
                            Thread.Sleep(20);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                        i++;
                        // After six passes, a link whose connection flag is false is closed here,
                        // which also ends the loop because its condition is IsOpen.
                        if (i > 5)
                        {
                            if (!Ms_Connect_state)
                            {
                                MtMbRtu.Close();
                                Thread.Sleep(20);
                            }
                            else i = 0;
                        }
                    }
                });

                return MtMbRtu.IsOpen();
            }
            catch (Exception ex)
            {
                WriteLog($"电机串口打开失败：{ex.Message}");
                return false;
            }

        }

        /// <summary>
        /// Reads three holding registers starting at 49 (function 3). Content holds only the data
        /// bytes, two per register with the high byte first. Each is taken as unsigned and divided
        /// by 10, e.g. 0x01,0x2C gives 300 and then 30.0. Any other length or a failed read gives
        /// an empty array.
        /// </summary>
        private decimal[] GetMtPID()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
               {
                   (byte)MtMotorId,
                   3,
                   0,
                   49,
                   0,
                   3,
               }, true, true);
            if (read.IsSuccess)
            {
                if (read.Content.Length != 6)
                {
                    return new decimal[] { };
                }
                var c = read.Content;
                decimal[] arr = new decimal[3];
                for (int i = 0; i < 3; i++)
                {
                    ushort a = (ushort)(c[i * 2] << 8 | c[i * 2 + 1]);
                    arr[i] = Math.Round(a / 10m, 3);
                }
                return arr;
            }
            return new decimal[] { };
        }

        /// <summary>
        /// Reads register 40 as a signed 16-bit value, returned unscaled. Returns -9999 on failure.
        /// </summary>
        private decimal GetMtSpeedValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                    (byte)MtMotorId,
                    3,
                    0,
                    40,
                    0,
                    1,
            }, true, true);
            if (read.IsSuccess)
            {
                short a = ConverHelper.BytesToShortBigEndian(read.Content);
                return a;
            }
            return -9999;
        }

        private decimal GetMtMinSpeedValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                    (byte)MtMotorId,
                    3,
                    0,
                    52,
                    0,
                    1,
            }, true, true);
            if (read.IsSuccess)
            {
                short a = ConverHelper.BytesToShortBigEndian(read.Content);
                // Written by SetMtMinSpeed in tenths, so it is read back the same way.
                return a / 10m;
            }
            return -9999;
        }

        /// <summary>
        /// Reads register 38, the actual position, in thousandths. For example, raw 12345 gives
        /// 12.345. A signed short limits the result to about ±32.768, so a real reading can never
        /// equal the -9999 failure value.
        /// </summary>
        private decimal GetMtLocationValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                    (byte)MtMotorId,
                    3,
                    0,
                    38,
                    0,
                    1,
            }, true, true);
            if (read.IsSuccess)
            {
                short a = ConverHelper.BytesToShortBigEndian(read.Content);
                return a / 1000.0m;
            }
            return -9999;
        }

        /// <summary>
        /// Reads register 36, the same register SetMtLocation writes, so this is the commanded
        /// target in thousandths.
        /// </summary>
        private decimal GetMtDestValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                    (byte)MtMotorId,
                    3,
                    0,
                    36,
                    0,
                    1,
            }, true, true);
            if (read.IsSuccess)
            {
                short a = ConverHelper.BytesToShortBigEndian(read.Content);
                return a / 1000.0m;
            }
            return -9999;
        }

        /// <summary>
        /// Reads register 39 as a raw signed value with no scaling.
        /// </summary>
        private short GetMtCurrentValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                    (byte)MtMotorId,
                    3,
                    0,
                    39,
                    0,
                    1,
            }, true, true);
            if (read.IsSuccess)
            {
                return ConverHelper.BytesToShortBigEndian(read.Content);
            }
            return -9999;
        }

        /// <summary>
        /// Reads register 43 in tenths. For example, raw 253 gives 25.3.
        /// </summary>
        private decimal GetMtTemperatureValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                    (byte)MtMotorId,
                    3,
                    0,
                    43,
                    0,
                    1,
            }, true, true);
            if (read.IsSuccess)
            {
                short a = ConverHelper.BytesToShortBigEndian(read.Content);
                return a / 10m;
            }
            return -9999;
        }

        /// <summary>
        /// Reads register 53 in thousandths, the value shown as the coefficient.
        /// </summary>
        private decimal GetMtXiShuValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                    (byte)MtMotorId,
                    3,
                    0,
                    53,
                    0,
                    1,
            }, true, true);
            if (read.IsSuccess)
            {
                short a = ConverHelper.BytesToShortBigEndian(read.Content);
                return a / 1000m;
            }
            return -9999;
        }

        /// <summary>
        /// Maps register 44 codes 0 to 4 to state text. Any other code, and a failed read, both
        /// give the normal text.
        /// </summary>
        private string GetMtStateValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
             {
                    (byte)MtMotorId,
                    3,
                    0,
                    44,
                    0,
                    1,
             }, true, true);
            if (read.IsSuccess)
            {
                short zhuangtai = ConverHelper.BytesToShortBigEndian(read.Content);
                switch (zhuangtai)
                {
                    case 0:
                        return "空闲";
                    case 1:
                        return "停止";
                    case 2:
                        return "运行";
                    case 3:
                        return "故障";
                    case 4:
                        return "失能";
                    default:
                        return "正常";
                }
            }
            return "正常";
        }

        /// <summary>
        /// Decodes register 45 as a bit field. Bits 0 to 5 each add a label followed by '+', and
        /// the trailing '+' is then removed. For example, 12 sets bits 2 and 3 and gives the
        /// over-temperature and encoder-position labels joined by '+'. A value whose known bits are
        /// all clear, such as 64, becomes the unknown label plus the number, "未知64".
        /// </summary>
        private string GetMtAlarmValue()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
             {
                    (byte)MtMotorId,
                    3,
                    0,
                    45,
                    0,
                    1,
             }, true, true);
            if (read.IsSuccess)
            {
                short baojing = ConverHelper.BytesToShortBigEndian(read.Content);
                string value = "";
                switch (baojing)
                {
                    case 0:
                        return "正常";
                    default:
                        if ((baojing & (1 << 0)) != 0)
                        {
                            value += "过流+";
                        }
                        if ((baojing & (1 << 1)) != 0)
                        {
                            value += "校准+";
                        }
                        if ((baojing & (1 << 2)) != 0)
                        {
                            value += "过温+";
                        }
                        if ((baojing & (1 << 3)) != 0)
                        {
                            value += "编码器位置故障+";
                        }
                        if ((baojing & (1 << 4)) != 0)
                        {
                            value += "编码器通讯故障+";
                        }
                        if ((baojing & (1 << 5)) != 0)
                        {
                            value += "堵转+";
                        }
                        if (value.IsNull())
                        {
                            value = "未知" + baojing;
                        }
                        else
                        {
                            value = value.Remove(value.Length - 1, 1);
                        }

                        return value;
                }
            }
            else
            {
                // A failed read whose library message reports a 5-byte reply is shown as the
                // firmware-not-flashed text. Any other failure gives the unknown text.
                if (read.Message == "接收的数据长度太短：5")
                {
                    return "固件没刷";
                }
            }
            return "未知";
        }

        /// <summary>
        /// Reads four registers at 0x0820 and returns every byte as two hex digits followed by a
        /// space. When byte 3 is 1 or 2, a gap-too-large or gap-too-small note is added. A failed
        /// or too-short reply gives an empty string.
        /// </summary>
        private string GetMtBianMaValue()
        {
            string text = "";
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                (byte)MtMotorId,
                3,
                8,
                0x20,
                0,
                4,
            }, true, true);
            if (read.IsSuccess)
            {
                if (read.Content != null && read.Content.Length > 3)
                {
                    for (int i = 0; i < read.Content.Length; i++)
                    {
                        text += read.Content[i].ToString("X2") + " ";
                    }
                    if (read.Content[3] == 1)
                    {
                        text += "(间隙过大)";
                    }
                    else if (read.Content[3] == 2)
                    {
                        text += "(间隙过小)";
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Writes 1 to register 0x08 with function 6 (write single register). A tip is shown only
        /// on success, and a failure is silent.
        /// </summary>
        private void SetMtClearFault()
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                (byte)MtMotorId,
                6,
                0,
                0x08,
                0,
                1,
            }, false, true);
            if (read.IsSuccess)
            {
                UIMessageTip.ShowOk("故障已清除!");
            }
        }

        private void SetMtLocation(decimal value)
        {
            // Scales to thousandths and truncates toward zero, so 1.2345 becomes 1234. A decimal
            // outside the short range makes this explicit cast throw an OverflowException, so
            // targets beyond about ±32.767 never reach the bus.
            short numValue = (short)(value * 1000); // 将数值转换为两字节有符号整数

            byte[] bytes = ConverHelper.NumberToBytesBigEndian(numValue); // 将数值转换为两个字节
            // Writes the target to register 36. The polling loop then picks it up through
            // GetMtDestValue.
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                (byte)MtMotorId,
                6,
                0,
                36,
                bytes[0],
                bytes[1],
            }, true, true);
            if (read.IsSuccess)
            {

            }
            else
            {
                UIMessageTip.ShowError("设置电机位置失败!");
            }
        }

        /// <summary>
        /// Writes register 0x0A: 0 enables the drive and 1 disables it. A tip is shown only on
        /// success.
        /// </summary>
        private void SetMtEnable(bool enable)
        {
            OperateResult<byte[]> read = MtMbRtu.ReadFromCoreServer(new byte[]
            {
                (byte)MtMotorId,
                6,
                0,
                0x0A,
                0,
                (byte)(enable ? 0 : 1),
            }, false, true);
            if (read.IsSuccess)
            {
                UIMessageTip.ShowOk("使能状态已设置!");
            }
        }

        #endregion
    }
}
