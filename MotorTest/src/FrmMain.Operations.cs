/*
 * Drives a motor test bench from the main form. Motor commands go out as raw Modbus frames
 * (function 6 writes one register, function 3 reads registers), a background task polls the linear
 * scale into RsLocation, and a timer copies the shared motor and scale fields into the labels and
 * the chart. The automatic test runs on a pool thread and steps the motor, logging each step's
 * commanded, reached and measured positions into AutoTestDataRecord; it then exports them and
 * derives a ratio factor. Flags shared across threads (_blnChangID, Rs_Connect_state,
 * Ms_Connect_state, AutoTestDataRecord.Stop) pause polling, end loops or stop a running test, and
 * AutoTest and WriteLog use Invoke to touch controls from worker threads.
 */
using HslCommunication.ModBus;
using Common;
using Sunny.UI;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using HslCommunication;
using System.Drawing;

namespace MotorTest
{
    public partial class FrmMain : UIForm
    {
        /// <summary>
        /// 电机急停控制
        /// </summary>
        private void SetMtStop()
        {
            // Writes 0 to register 9 of the drive at MtMotorId, and the (byte) cast keeps only the
            // low 8 bits of the id. A failed write shows nothing.
            var res = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 6, 00, 09, 00, 00 }, false, true);
            if (res.IsSuccess)
            {
                UIMessageTip.ShowOk("电机已停止!", -1);
            }
        }

        /// <summary>
        /// 获取电机ID
        /// </summary>
        private int GetMtMotorId()
        {
            // Reads one register (address 6) and turns its two bytes into a big-endian short.
            // -9999 is the failure sentinel, and timer1_Tick watches for it to request the id
            // again.
            var res = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 3, 00, 6, 0, 01 }, true, true);
            if (res.IsSuccess)
            {
                return res.Content.BytesToShortBigEndian();
            }
            else
            {
                return -9999;
            }
        }

        /// <summary>
        /// 获取电机软件版本
        /// </summary>
        private int GetMtVer()
        {
            // Uses the same read pattern as GetMtMotorId but for register 2, and -9999 again means
            // the request failed.
            var res = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 3, 00, 2, 0, 01 }, true, true);
            if (res.IsSuccess)
            {
                return res.Content.BytesToShortBigEndian();
            }
            else
            {
                return -9999;
            }
        }

        /// <summary>
        /// 设置电机从机地址
        /// </summary>
        /// <param name="id"></param>
        private void SetMtChangeMotorId(short id)
        {
            // Splits the new id big-endian into the register value, so id 5 gives the bytes 00 05.
            var bytes = id.NumberToBytesBigEndian();
            // The whole sequence runs on the UI thread with sleeps, so the wait cursor marks the
            // blocking period. It is reset after every branch below.
            this.Cursor = Cursors.WaitCursor;
            var res = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 6, 00, 06, bytes[0], bytes[1] }, false, true);
            if (res.IsSuccess)
            {
                Thread.Sleep(100);
                // This frame is sent to the new id with value 1 in register 12, so it only
                // succeeds once the drive answers at the new address.
                res = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)id, 6, 00, 12, 0, 01 }, false, true);
                if (res.IsSuccess)
                {
                    Thread.Sleep(100);
                    // Reads the id back up to five times, 100 ms apart, and stops as soon as it
                    // matches. MtMotorId ends up holding the last read, or -9999 if that read
                    // failed.
                    for (int di = 0; di < 5; di++)
                    {
                        MtMotorId = GetMtMotorId();
                        if (MtMotorId == id)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    if (MtMotorId == id)
                    {
                        UIMessageTip.ShowOk("电机ID已修改!", -1);
                        // Clears the pause flag at once on success. lblChangeMotorId_Click also
                        // clears it from a separate thread two seconds later.
                        _blnChangID = false;
                    }
                    else
                    {
                        UIMessageTip.ShowError("电机ID修改失败!", 1000);
                    }
                }
                else
                {
                    UIMessageTip.ShowError("电机ID修改失败!", 1000);
                }
            }
            else
            {
                UIMessageTip.ShowError("电机ID修改失败!" + res.Message, 1000);
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// 设置电机零点
        /// </summary>
        private void SetMtZeroPoint()
        {
            // Writes 0 to register 48 of the current drive, then writes 0 to register 12 after 100
            // ms. A failure of the second write is reported as a save failure, and a failure of
            // the first as a zero-point failure.
            var res = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 6, 00, 48, 00, 00 }, false, true);
            if (res.IsSuccess)
            {
                Thread.Sleep(100);
                res = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 6, 00, 12, 0, 00 }, false, true);
                if (res.IsSuccess)
                {
                    Thread.Sleep(100);
                    // Re-reads the id after the writes, so the label shows the drive's reply, or
                    // -9999.
                    MtMotorId = GetMtMotorId();
                    UIMessageTip.ShowOk("电机零点已设置!", -1);
                }
                else
                {
                    UIMessageTip.ShowError("数据保存失败!", 1000);
                }
            }
            else
            {
                UIMessageTip.ShowError("电机零点设置失败!", 1000);
            }
        }

        /// <summary>
        /// 电机伸出
        /// </summary>
        private void btnPut_Click(object sender, EventArgs e)
        {
            // The target is relative to the current reported position, so each click adds
            // AdjustAmp again. At 3.000 with AdjustAmp 0.5, the command is 3.500.
            SetMtLocation(MtLocation + ComConfigMt.AdjustAmp);
            WriteLog("电机伸出");
        }

        /// <summary>
        /// 电机缩回
        /// </summary>
        private void btnShrink_Click(object sender, EventArgs e)
        {
            SetMtLocation(MtLocation - ComConfigMt.AdjustAmp);
            WriteLog("电机缩回");
        }

        /// <summary>
        /// 电机急停
        /// </summary>
        private void btnScram_Click(object sender, EventArgs e)
        {
            // Setting Stop first lets a running test pass return false at its next Stop check.
            // That check comes only after the current step's interval sleep.
            AutoTestDataRecord.Stop = true;
            SetMtStop();
            WriteLog("电机急停");
        }

        /// <summary>
        /// 电机完全伸出
        /// </summary>
        private void btnPutFull_Click(object sender, EventArgs e)
        {
            // Full extension is measured from the stored motor zero, not from raw 0. A zero of
            // 12.000 and a MaxDistance of 50 give a target of 62.000.
            SetMtLocation(this.ZeroPoint.MtLocation + this.ComConfigMt.MaxDistance);
            WriteLog("电机完全伸出");
        }

        /// <summary>
        /// 电机回零点
        /// </summary>
        private void btnShrinkZero_Click(object sender, EventArgs e)
        {
            // With the raw-location switch on, the motor goes to raw position 0; otherwise it goes
            // to the stored zero point.
            if (swRawLocation.Active)
            {
                SetMtLocation(0);
            }
            else
            {
                SetMtLocation(this.ZeroPoint.MtLocation);
            }
            WriteLog("电机回零点");
        }

        /// <summary>
        /// 电机故障清除
        /// </summary>
        private void btnClearFault_Click(object sender, EventArgs e)
        {
            SetMtClearFault();
            WriteLog("电机清除故障");
        }

        /// <summary>
        /// 电机使能
        /// </summary>
        private void btnEnable_Click(object sender, EventArgs e)
        {
            // The timer writes "使能" into this button while the drive reports enabled, so the text
            // mirrors the current state and a click requests the opposite.
            if (btnEnable.Text == "使能")
            {
                SetMtEnable(false);
                WriteLog("电机失能");
            }
            else
            {
                SetMtEnable(true);
                WriteLog("电机使能");
            }
        }

        /// <summary>
        /// 修改电机ID
        /// </summary>
        private void lblChangeMotorId_Click(object sender, EventArgs e)
        {
            int id = MtMotorId;
            // The flag is raised before the dialog opens, so timer1_Tick stops polling the drive
            // while the user types and while the id changes.
            _blnChangID = true;
            if (UIInputDialog.InputIntegerDialog(this, ref id, true, "请输入电机ID"))
            {
                SetMtChangeMotorId((short)id);
                // A short-lived thread lowers the flag after two seconds, so polling resumes even
                // when the change failed.
                new Thread(() =>
                {
                    Thread.Sleep(2000);
                    _blnChangID = false;
                }).Start();
            }
            else
            {
                // Cancelling the dialog resumes polling at once.
                _blnChangID = false;
            }
        }

        /// <summary>
        /// 设置电机零点
        /// </summary>
        private void btnSetMtZeroPoint_Click(object sender, EventArgs e)
        {
            // Only an explicit OK in the confirmation box sends the zero-point commands.
            if (UIMessageBox.Show("是否将当前电机位置设置为电机零点？", "提示", UIStyle.Red, UIMessageBoxButtons.OKCancel) == true)
            {
                SetMtZeroPoint();
            }
        }

        /// <summary>
        /// 保存光栅参数
        /// </summary>
        private void BtnSaveRs_Click(object sender, EventArgs e)
        {
            // Every field is read from the controls and saved in one go. The two casts unbox
            // SelectedItem, so each of those combo boxes needs an item selected.
            this.ComConfigRs.PortName = cbPortNameRs.Text;
            this.ComConfigRs.BaudRate = txtBaudRateRs.IntValue;
            this.ComConfigRs.Parity = (Parity)cbParityRs.SelectedItem;
            this.ComConfigRs.DataBits = txtDataBitsRs.IntValue;
            this.ComConfigRs.StopBits = (StopBits)cbStopBitsRs.SelectedItem;
            this.ComConfigRs.SaveConfig();
            UIMessageTip.ShowOk("保存成功!", -1);
            WriteLog("光栅参数保存成功");
        }

        /// <summary>
        /// 读取传感器串口校验参数
        /// </summary>
        private void LoadSensorRs()
        {
            // Each list is cleared before filling, so repeated calls do not duplicate entries. The
            // scale and motor combos get the same enum values, which BtnSaveRs_Click later casts
            // back.
            cbParityRs.Items.Clear();
            var enumValues = Enum.GetValues(typeof(Parity));
            foreach (var value in enumValues)
            {
                cbParityRs.Items.Add(value);
            }
            cbStopBitsRs.Items.Clear();
            enumValues = Enum.GetValues(typeof(StopBits));
            foreach (var value in enumValues)
            {
                cbStopBitsRs.Items.Add(value);
            }
            cbParityMt.Items.Clear();
            enumValues = Enum.GetValues(typeof(Parity));
            foreach (var value in enumValues)
            {
                cbParityMt.Items.Add(value);
            }
            cbStopBitsMt.Items.Clear();
            enumValues = Enum.GetValues(typeof(StopBits));
            foreach (var value in enumValues)
            {
                cbStopBitsMt.Items.Add(value);
            }
        }

        /// <summary>
        /// 刷新可用的端口列表
        /// </summary>
        private void LoadComRs()
        {
            cbPortNameRs.Items.Clear();
            // Lists the ports present at the moment of the call; ports added later appear only
            // after another call.
            var portNames = SerialPort.GetPortNames();
            foreach (var portName in portNames)
            {
                cbPortNameRs.Items.Add(portName);
            }
        }

        /// <summary>
        /// 初始化传感器串口
        /// </summary>
        private bool InitRsMbRtu()
        {
            try
            {
                // RsMbRtu must already hold an instance here, since IsOpen is called on it before
                // the new instance replaces it.
                if (RsMbRtu.IsOpen())
                {
                    RsMbRtu.Close();
                }
                // A fresh ModbusRtu with RTS enabled is created on each connect rather than
                // reopening the old one.
                RsMbRtu = new ModbusRtu()
                {
                    RtsEnable = true
                };
                RsMbRtu.SerialPortInni(this.ComConfigRs.PortName, this.ComConfigRs.BaudRate, this.ComConfigRs.DataBits, this.ComConfigRs.StopBits, this.ComConfigRs.Parity);
                var open = RsMbRtu.Open();
                // A failed open is only logged. The loop below then exits on its first check, and
                // the method returns false.
                if (!open.IsSuccess)
                {
                    WriteLog($"光栅串口打开失败：{open.Message}");
                }
                // Set before the loop starts; btnConnectRs_Click clears it again when the port did not open.
                Rs_Connect_state = true;
                //循环读取
                Task.Run(new Action(() =>
                {
                    // Runs on a pool thread and reads every 100 ms until the flag is cleared or
                    // the port closes. Failed reads (-9999) keep the last good RsLocation.
                    while (Rs_Connect_state && RsMbRtu.IsOpen())
                    {
                        var mStateValue = GetRsLocationValue();
                        if (mStateValue != -9999)
                        {
                            RsLocation = mStateValue;
                        }
                        Thread.Sleep(100);
                    }
                }));
                // The return value gives the port state after the loop task has been queued.
                return RsMbRtu.IsOpen();
            }
            catch (Exception ex)
            {
                WriteLog($"光栅串口打开失败：{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 获取当前传感器位置
        /// </summary>
        /// <returns></returns>
        private decimal GetRsLocationValue()
        {
            // Reads two registers from device address 1, starting at 0. The four bytes hold a
            // signed count whose magnitude sits in the lower three bytes.
            var res = RsMbRtu.ReadFromCoreServer(new byte[] { 01, 3, 00, 00, 00, 02 }, true, true);
            if (res.IsSuccess)
            {
                var arrByte = res.Content;
                //转换正负数
                int count = (arrByte[1] << 16) | (arrByte[2] << 8) | (arrByte[3]);
                if (arrByte[0] != 0)
                {
                    count = count - 16777216;
                }
                // The count is in units of 0.0001, so 10000 returns 1.0000 and −10000 returns
                // −1.0000.
                return count / 10000m;
            }
            else
            {
                return -9999;
            }
        }

        /// <summary>
        /// 保存自动测试参数
        /// </summary>
        private void BtnSaveAuto_Click(object sender, EventArgs e)
        {
            // Equal minimum and maximum values are allowed, which gives a fixed step.
            if (txtMinMove.DoubleValue > txtMaxMove.DoubleValue)
            {
                UIMessageTip.ShowError("最小调节量不能大于最大调节量!", 1000);
                return;
            }
            this.AutoTestParam.MinMove = (decimal)txtMinMove.DoubleValue;
            this.AutoTestParam.MaxMove = (decimal)txtMaxMove.DoubleValue;
            this.AutoTestParam.IntervalTime = txtIntervalTime.IntValue;
            this.AutoTestParam.TestCount = txtTestCount.IntValue;
            this.AutoTestParam.Tolerance = (decimal)txtTolerance.DoubleValue;
            this.AutoTestParam.RetryCount = txtRetryCount.IntValue;
            // TestType true selects the destination-based step mode used by the move routines, and
            // IsRepeat selects the back-and-forth routine.
            this.AutoTestParam.TestType = swTestType.Active;
            this.AutoTestParam.IsRepeat = chkRepeat.Checked;
            this.AutoTestParam.SaveConfig();
            UIMessageTip.ShowOk("保存成功!", -1);
            WriteLog("自动测试参数保存成功");
        }

        /// <summary>
        /// 开始自动测试
        /// </summary>
        private void btnAutoTest_Click(object sender, EventArgs e)
        {
            // Runs the test off the UI thread so its sleeps do not freeze the form. The timer and
            // WriteLog's Invoke keep working meanwhile.
            Task.Run(new Action(AutoTest));
        }

        /// <summary>
        /// 自动测试
        /// </summary>
        public void AutoTest()
        {
            // Without an open motor port, the test returns before any record is created.
            if (!MtMbRtu.IsOpen())
            {
                UIMessageTip.ShowError("请先连接电机控制器", 1000);
                WriteLog("请先连接电机控制器");
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog {
                Filter = "Excel文件|*.xlsx",
                Title = "请选择保存位置",
                FileName = $"{DateTime.Now:yyyy-MM-dd HHmmss} TestData.xlsx"
            };
            // The dialog must be shown on the UI thread. Invoke blocks until the record is
            // replaced, so the check below sees the new record.
            this.Invoke(new Action(() =>
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    // A record without a file, so that a cancelled choice never runs on a previous test's file.
                    this.AutoTestDataRecord = new AutoTestDataRecord();
                    return;
                }
                // The start button stays disabled from here until the results are handled below.
                btnAutoTest.Enabled = false;
                this.AutoTestDataRecord = new AutoTestDataRecord
                {
                    FilePath = dialog.FileName,
                    Tolerance = this.AutoTestParam.Tolerance
                };
            }));
            if (this.AutoTestDataRecord.FilePath.IsNull())
                return;
            WriteLog("自动测试开始");
            // Each cycle runs either one back-and-forth sequence, or a full extend pass followed
            // by a full retract pass. A false result ends all remaining cycles, and the data
            // collected so far is still exported.
            for (var i = 0; i < this.AutoTestParam.TestCount; i++)
            {
                if (this.AutoTestParam.IsRepeat)
                {
                    #region 重复调节
                    if (!AutoRepeatMove())
                    {
                        break;
                    }
                    #endregion
                }
                else
                {
                    #region 伸出方向
                    if (!AutoPutMove(i + 1)) break;
                    #endregion

                    #region 缩回方向
                    if (!AutoShrinkMove(i + 1)) break;
                    #endregion
                }
            }
            var newXiShu = 1m;
            if (this.AutoTestDataRecord.ListTestData.Count > 0)
            {
                // Records with MtLocation 0 are left out so the ratio never divides by zero.
                var listTestData = from x in this.AutoTestDataRecord.ListTestData
                                   where x.MtLocation != 0
                                   select x.RsLocation / x.MtLocation;
                // The factor is the mean of the scale/motor ratios: ratios 1.002 and 0.999 give
                // 1.0005. With no records, or every record at 0, it stays 1.
                newXiShu = listTestData.DefaultIfEmpty(1m).Average();
            }
            // Export runs on this worker thread. The button is re-enabled and the factor is shown
            // whether or not the export succeeded.
            var export = this.AutoTestDataRecord.ExportTestData();
            this.Invoke(new Action(() =>
            {
                btnAutoTest.Enabled = true;
                // The factor is only displayed here, not stored in the drive or in the config.
                txtNewXiShu.Text = newXiShu.ToString();
            }));
            if (!export.IsSuccess)
            {
                WriteLog($"测试数据保存失败：{export.Message}");
                UIMessageTip.ShowError("测试数据保存失败!", 1000);
                return;
            }
            WriteLog("自动测试完成");
            UIMessageTip.ShowOk("自动测试完成!", -1);
        }

        /// <summary>
        /// 自动伸出测试
        /// </summary>
        /// <param name="i">测试次数</param>
        private bool AutoPutMove(int i)
        {
            // mtLast and rsLast are the reference values for the first step's retry check.
            decimal mtLast = this.MtLocation;
            decimal rsLast = this.RsLocation;
            //重试次数
            int retryCount = 0;
            // Seeds from the current millisecond, so two passes started in the same millisecond
            // draw the same steps.
            Random rd = new Random(DateTime.Now.Millisecond);
            //达到零点位置
            if (Math.Abs(MtLocation - ZeroPoint.MtLocation) > AutoTestParam.Tolerance)
            {
                SetMtLocation(this.ZeroPoint.MtLocation);
                Thread.Sleep(AutoTestParam.IntervalTime * 1000);
                // The first step is checked against the zero, not the position before it.
                mtLast = this.MtLocation;
                rsLast = this.RsLocation;
            }
            decimal current = MtLocation;
            // Steps outward until the motor is within Tolerance of MaxDistance past the zero. With
            // MaxDistance 50 and Tolerance 0.02, it stops once the relative position reaches
            // 49.98.
            while ((MtLocation - this.ZeroPoint.MtLocation) < (this.ComConfigMt.MaxDistance -
                this.AutoTestParam.Tolerance))
            {
                // Draws a random step between MinMove and MaxMove, rounded to three decimals.
                // MinMove 0.1, MaxMove 0.5 and a draw of 0.25 give 0.1 + 0.25 × 0.4 = 0.200.
                decimal mMoveValue = DataCalcFunction.Round(this.AutoTestParam.MinMove + (rd.NextDouble().ToDecimal()) * (this.AutoTestParam.MaxMove - this.AutoTestParam.MinMove), 3, true);
                // In position mode the step is trimmed so the target does not pass MaxDistance. At
                // relative position 49.9, a step of 0.3 becomes 0.1.
                if (!this.AutoTestParam.TestType && MtLocation + mMoveValue - this.ZeroPoint.MtLocation > this.ComConfigMt.MaxDistance)
                {
                    mMoveValue = this.ComConfigMt.MaxDistance - (MtLocation - this.ZeroPoint.MtLocation);
                }
                WriteLog($"{i}/{AutoTestParam.TestCount}  自动测试伸出，伸出距离:{mMoveValue}，当前光栅位置:{RsLocation - this.ZeroPoint.RsLocationValue:f3}mm，当前电机位置:{MtLocation - this.ZeroPoint.MtLocationValue:f3}mm");
                var current2 = MtLocation;
                // In destination mode the new target is the last commanded destination plus the
                // step, so following errors do not add up, and the recorded step becomes the
                // target minus the actual position. Destination 5.000, step 0.2 and actual 4.998
                // give a target of 5.200 and a recorded step of 0.202.
                if (this.AutoTestParam.TestType)
                {
                    var newDest = MtDestPos + mMoveValue - this.ZeroPoint.MtLocation;
                    mMoveValue = newDest - MtLocation + this.ZeroPoint.MtLocation;
                    SetMtLocation(newDest + this.ZeroPoint.MtLocation);
                }
                else
                {
                    SetMtLocation(MtLocation + mMoveValue);
                }
                // The fixed interval is the only wait for the motion. The positions recorded next
                // are whatever the polling holds after it.
                Thread.Sleep(AutoTestParam.IntervalTime * 1000);
                // Each record holds the start position, step, reached position, scale reading and
                // destination, all relative to the stored zero.
                this.AutoTestDataRecord.AddData(current2 - this.ZeroPoint.MtLocation, mMoveValue,
                    MtLocation - this.ZeroPoint.MtLocation, RsLocation - this.ZeroPoint.RsLocation, MtDestPos - this.ZeroPoint.MtLocation);
                //判断是否需要重试，伸出方向
                if (Math.Abs(MtLocation - mtLast - mMoveValue) > this.AutoTestParam.Tolerance
                    && Math.Abs(RsLocation - rsLast) < Math.Abs(mMoveValue))
                {
                    retryCount++;
                    if (retryCount > AutoTestParam.RetryCount)
                    {
                        WriteLog("自动测试异常中止，达到最大重试次数");
                        return false;
                    }
                }
                mtLast = MtLocation;
                rsLast = RsLocation;
                // Stop is checked once per step, after the data is recorded.
                if (this.AutoTestDataRecord.Stop)
                {
                    WriteLog("自动测试中断，已手动停止");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 自动缩回测试
        /// </summary>
        /// <param name="i">测试次数</param>
        private bool AutoShrinkMove(int i)
        {
            // current holds the motor position before each step, for the retry check.
            var current = MtLocation;
            var rsLast = RsLocation;
            int retryCount = 0;
            Random rd = new Random(DateTime.Now.Millisecond);
            // Retracts until the motor is within Tolerance above the zero. A pass that starts
            // inside that band records nothing and returns true.
            while ((MtLocation - this.ZeroPoint.MtLocation) > this.AutoTestParam.Tolerance)
            {
                decimal mMoveValue = DataCalcFunction.Round(this.AutoTestParam.MinMove + (rd.NextDouble().ToDecimal()) * (this.AutoTestParam.MaxMove - this.AutoTestParam.MinMove), 3, true);
                // In position mode the step is trimmed so the destination does not go below zero.
                // Destination 0.15 with a step of 0.3 gives a step of 0.15.
                if (!this.AutoTestParam.TestType && MtDestPos - mMoveValue - this.ZeroPoint.MtLocation < 0)
                {
                    mMoveValue = MtDestPos - this.ZeroPoint.MtLocation;
                }
                WriteLog($"{i}/{AutoTestParam.TestCount}  自动测试缩回，缩回距离:{mMoveValue}，当前光栅位置:{RsLocation - this.ZeroPoint.RsLocationValue:f3}mm，当前电机位置:{MtLocation - this.ZeroPoint.MtLocationValue:f3}mm");
                var current2 = MtLocation;
                if (this.AutoTestParam.TestType)
                {
                    // Mirrors the extend case: the target is the destination minus the step, and
                    // the recorded step becomes the actual position minus the target. Destination
                    // 5.000, step 0.2 and actual 5.003 give 0.203.
                    var newDest = MtDestPos - mMoveValue - this.ZeroPoint.MtLocation;
                    mMoveValue = (MtLocation - this.ZeroPoint.MtLocation) - newDest;
                    SetMtLocation(newDest + this.ZeroPoint.MtLocation);
                }
                else
                {
                    SetMtLocation(MtLocation - mMoveValue);
                }
                Thread.Sleep(AutoTestParam.IntervalTime * 1000);
                // The step is recorded negated, so retract records carry a negative sign.
                this.AutoTestDataRecord.AddData(current2 - this.ZeroPoint.MtLocation, -mMoveValue,
                    MtLocation - this.ZeroPoint.MtLocation, RsLocation - this.ZeroPoint.RsLocation, MtDestPos - this.ZeroPoint.MtLocation);
                //判断是否需要重试，缩回方向
                if (Math.Abs(current - MtLocation - mMoveValue) > this.AutoTestParam.Tolerance
                    && Math.Abs(RsLocation - rsLast) < Math.Abs(mMoveValue))
                {
                    retryCount++;
                    if (retryCount > AutoTestParam.RetryCount)
                    {
                        WriteLog("自动测试异常中止，达到最大重试次数");
                        return false;
                    }
                }
                current = MtLocation;
                rsLast = RsLocation;
                if (this.AutoTestDataRecord.Stop)
                {
                    WriteLog("自动测试中断，已手动停止");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 重复调节
        /// </summary>
        private bool AutoRepeatMove()
        {
            decimal mtLast = this.MtLocation;
            decimal rsLast = this.RsLocation;
            //重试次数
            int retryCount = 0;
            Random rd = new Random(DateTime.Now.Millisecond);
            decimal current = MtLocation;
            // Here RetryCount sets the number of moves, not a retry limit. Even moves go out by a
            // random step, and odd moves return to the starting position.
            for (int i = 0; i < this.AutoTestParam.RetryCount; i++)
            {
                decimal mMoveValue;
                if (i % 2 == 0)
                {
                    mMoveValue = DataCalcFunction.Round(this.AutoTestParam.MinMove + (rd.NextDouble().ToDecimal()) * (this.AutoTestParam.MaxMove - this.AutoTestParam.MinMove), 3, true);
                    if (!AutoTestParam.TestType && MtLocation + mMoveValue - this.ZeroPoint.MtLocation > this.ComConfigMt.MaxDistance)
                    {
                        mMoveValue = this.ComConfigMt.MaxDistance - (MtLocation - this.ZeroPoint.MtLocation);
                    }
                }
                else
                {
                    // Odd moves aim back at the position held when the routine began, so the step
                    // is usually negative: a start of 10.0 and a current position of 10.3 give
                    // −0.3.
                    mMoveValue = current - MtLocation;
                }
                WriteLog($"{i}/{AutoTestParam.TestCount}  自动测试伸出，伸出距离:{mMoveValue}，当前光栅位置:{RsLocation - this.ZeroPoint.RsLocationValue:f3}mm，当前电机位置:{MtLocation - this.ZeroPoint.MtLocationValue:f3}mm");
                var current2 = MtLocation;
                if (this.AutoTestParam.TestType)
                {
                    var newDest = MtDestPos + mMoveValue - this.ZeroPoint.MtLocation;
                    mMoveValue = newDest - MtLocation + this.ZeroPoint.MtLocation;
                    SetMtLocation(newDest + this.ZeroPoint.MtLocation);
                }
                else
                {
                    SetMtLocation(MtLocation + mMoveValue);
                }
                Thread.Sleep(AutoTestParam.IntervalTime * 1000);
                var time = 0;
                // After the interval it also waits while the drive reports "运行", for up to 100
                // extra checks 100 ms apart (about 10 s), before recording.
                while (MtState == "运行")
                {
                    time++;
                    if (time > 100) { break; }
                    else { Thread.Sleep(100); }
                }
                this.AutoTestDataRecord.AddData(current2 - this.ZeroPoint.MtLocation, mMoveValue,
                   MtLocation - this.ZeroPoint.MtLocation, RsLocation - this.ZeroPoint.RsLocation, MtDestPos - this.ZeroPoint.MtLocation);
                mtLast = MtLocation;
                rsLast = RsLocation;
                if (this.AutoTestDataRecord.Stop)
                {
                    WriteLog("自动测试中断，已手动停止");
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="log"></param>
        public void WriteLog(string log)
        {
            // Empty text is ignored. Other messages are marshalled to the UI thread with Invoke,
            // which blocks the caller until the line is added.
            if (log != "")
            {
                this.Invoke(new Action(() =>
                {
                    // Newest entries go on top. Once the list holds more than 10000 entries, the
                    // oldest one, at the bottom, is removed.
                    lbLog.Items.Insert(0, $"{DateTime.Now}    {log}");
                    if (lbLog.Items.Count > 10000)
                    {
                        lbLog.Items.RemoveAt(lbLog.Items.Count - 1);
                    }
                }));
            }
        }

        /// <summary>
        /// 光栅连接
        /// </summary>
        private void btnConnectRs_Click(object sender, EventArgs e)
        {
            // Connects only when not already connected and init succeeds. Any other click,
            // including a failed connect, closes the port and clears the flag, which ends the
            // polling loop.
            if (!Rs_Connect_state && InitRsMbRtu())
            {
                LightStateRs.State = UILightState.On;
                WriteLog("光栅已连接");
                Rs_Connect_state = true;
            }
            else
            {
                LightStateRs.State = UILightState.Off;
                RsMbRtu.Close();
                Rs_Connect_state = false;
            }
        }

        /// <summary>
        /// 电机连接
        /// </summary>
        private void btnConnectMt_Click(object sender, EventArgs e)
        {
            if (!Ms_Connect_state)
            {
                _blnChangID = false;
                // Tries up to 30 times, 300 ms apart (about 9 s), on the UI thread, so the form
                // does not respond during the attempts.
                for (int i = 0; i < 30; i++)
                {
                    if (InitMtMbRtu())
                    {
                        LightStateMt.State = UILightState.On;
                        Ms_Connect_state = true;
                        WriteLog("电机已连接");
                        break;
                    }
                    Thread.Sleep(300);
                }
            }
            else
            {
                LightStateMt.State = UILightState.Off;
                MtMbRtu.Close();
                Ms_Connect_state = false;
            }
            // The button text follows the final flag, so after 30 failed attempts it shows the
            // connect caption again.
            if (Ms_Connect_state)
            {
                btnConnectMt.Text = "断开";
            }
            else
            {
                btnConnectMt.Text = "连接电机";
            }
        }

        /// <summary>
        /// 定时器读取
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Nothing is refreshed while an id change is pending or the motor is disconnected. The
            // scale display is therefore only updated when the motor is connected too.
            if (_blnChangID || !Ms_Connect_state)
                return;
            if (Rs_Connect_state)
            {
                if (this.LightStateRs.State == UILightState.Off)
                {
                    this.LightStateRs.State = UILightState.On;
                }
                this.btnConnectRs.Text = "断开光栅";
                lblRsLocation.Text = (RsLocation - ZeroPoint.RsLocationValue).ToString("f3") + "mm";
            }
            else
            {
                this.btnConnectRs.Text = "连接光栅";
            }
            if (Ms_Connect_state)
            {
                btnConnectMt.Text = "断开";
                if (this.LightStateMt.State == UILightState.Off)
                {
                    LightStateMt.State = UILightState.On;
                }
                lblMtLocation.Text = (MtLocation - ZeroPoint.MtLocationValue).ToString("f3") + "mm";
                lblDest.Text = (MtDestPos - ZeroPoint.MtLocationValue).ToString("f3") + "mm";
                lblSpeed.Text = this.MtSpeed.ToString("f1");
                lblBianMa.Text = this.MtBianMa;
                // A field is overwritten only while its fill colour equals this value, so a field
                // shown in another colour keeps what the user typed.
                if (txtMinSpeed.FillColor == Color.FromArgb(15, 43, 65))
                {
                    txtMinSpeed.Text = this.MtMinSpeed.ToString("f1");
                }
                // The PID fields are filled only when MtPID holds at least three values.
                if (MtPID != null && MtPID.Length >= 3)
                {
                    if (txtP.FillColor == Color.FromArgb(15, 43, 65))
                    {
                        txtP.Text = MtPID[0].ToString("f1");
                    }
                    if (txtI.FillColor == Color.FromArgb(15, 43, 65))
                    {
                        txtI.Text = MtPID[1].ToString("f1");
                    }
                    if (txtD.FillColor == Color.FromArgb(15, 43, 65))
                    {
                        txtD.Text = MtPID[2].ToString("f1");
                    }
                }
                lblMtCurrent.Text = this.MtCurrent.ToString() + "mA";
                lblMtTemperature.Text = this.MtTemperature.ToString() + "°C";
                lblXiShu.Text = MTXiShu.ToString();
                // Versions from 1008 up, and 0, are shown normally. A version of 1007 would be
                // shown in red with the "(异常)" suffix.
                if (this.MTVer >= 1008 || this.MTVer == 0)
                {
                    lblVer.Text = "V" + this.MTVer.ToString();
                    lblVer.ForeColor = Color.White;
                }
                else
                {
                    lblVer.Text = "V" + this.MTVer.ToString() + "(异常)";
                    lblVer.ForeColor = Color.Red;
                }
                lblMtState.Text = MtState;
                lblMtAlarm.Text = MtAlarm;
                lblMtAlarm.ForeColor = MtAlarm == "正常" ? Color.White : Color.Red;
                // A failed id read leaves -9999, so the id is requested again on each tick until a
                // read succeeds.
                if (MtMotorId == -9999)
                {
                    MtMotorId = GetMtMotorId();
                }
                lblMotorId.Text = MtMotorId.ToString();
                if (this.MtEnable)
                {
                    btnEnable.Style = UIStyle.Green;
                    btnEnable.Text = "使能";
                }
                else
                {
                    btnEnable.Style = UIStyle.Gray;
                    btnEnable.Text = "失能";
                }
            }
            else
            {
                btnConnectMt.Text = "连接电机";
            }
            // Every tick adds one sample of relative motor and scale position and reloads the
            // chart.
            this.Sampling.Add(MtLocation - this.ZeroPoint.MtLocationValue, RsLocation - this.ZeroPoint.RsLocationValue);
            LoadChartData();
        }

        /// <summary>
        /// 设置零点
        /// </summary>
        private void btnSetZeroPoint_Click(object sender, EventArgs e)
        {
            if (UIMessageDialog.ShowAskDialog(this, $"是否将光栅和电机的当前位置设置为零点！", UIStyle.Red))
            {
                // Both zero values are taken from the raw readings at the same moment and saved
                // together.
                this.ZeroPoint.MtLocation = MtLocation;
                this.ZeroPoint.RsLocation = RsLocation;
                this.ZeroPoint.SaveConfig();
                UIMessageTip.ShowOk("设置成功!", -1);
                WriteLog("设置零点成功");
            }
        }

        /// <summary>
        /// 光栅原始位置
        /// </summary>
        private void swRawLocation_ValueChanged(object sender, bool value) { }

        /// <summary>
        /// 自动测试伸缩方式
        /// </summary>
        private void swTestType_ValueChanged(object sender, bool value)
        {
            // Fixed-step mode disables the maximum field and copies the minimum into it, so the
            // random step range collapses to MinMove.
            txtMaxMove.Enabled = !swTestType.Active;
            if (swTestType.Active)
            {
                txtMaxMove.DoubleValue = txtMinMove.DoubleValue;
            }
        }

        /// <summary>
        /// 最小值文本变更事件
        /// </summary>
        private void txtMinMove_TextChanged(object sender, EventArgs e)
        {
            // Keeps the two fields equal while fixed-step mode is on.
            if (swTestType.Active)
            {
                txtMaxMove.DoubleValue = txtMinMove.DoubleValue;
            }
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        private void lblUpdate_Click(object sender, EventArgs e)
        {
            // The updater is looked up relative to the working directory.
            if (File.Exists("OnlineUpdate.exe"))
            {
                // A null or empty result means the host name did not resolve, and no update is
                // started.
                string str = ResolveIPv4("www.update-server.example");
                if (str == null || str == "")
                {
                    UIMessageDialog.ShowMessageDialog(this, "请检查网络是否正常！", "网络异常", false, UIStyle.Red);
                }
                else if (UIMessageDialog.ShowAskDialog(this, $"是否更新到最新版本？", UIStyle.Red))
                {
                    // Passes the resolved address, a port number and this program's file name to
                    // the updater, then kills the current process.
                    var processStartInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "OnlineUpdate.exe",
                        Arguments = $"{str} 20100 MotorTest.exe"
                    };
                    System.Diagnostics.Process.Start(processStartInfo);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
            else
            {
                UIMessageTip.ShowError("未找到更新程序", 1000, true);
            }
        }

        /// <summary>
        /// 杀死进程
        /// </summary>
        ///<param name="exeName"></param>
        /// 进程名
        public System.Diagnostics.Process KillProcess(string exeName)
        {
            // Kills every process whose name matches exeName without its extension. The method
            // always returns null.
            System.Diagnostics.Process[] Processes = System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName));
            foreach (System.Diagnostics.Process p in Processes)
            {
                p.Kill();
            }
            return null;
        }
    }
}
