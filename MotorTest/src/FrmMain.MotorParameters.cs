/*
 * Motor-parameter handlers for the main form. Each setting is sent to the motor as a single Modbus
 * RTU write-register frame (function 0x06) through MtMbRtu, addressed to MtMotorId. Text boxes
 * turn olive when clicked to mark a pending edit, and Escape restores the default dark fill. The
 * Set buttons send only the boxes whose fill differs from that default, then restore it. Failures
 * show a tip, and butSave asks the motor to store the values.
 */
using Common;
using HslCommunication;
using HslCommunication.ModBus;
using HslCommunication.Serial;
using HslCommunication.Core;
using ScottPlot;
using Sunny.UI;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Timers;
using System.Windows.Forms;

namespace MotorTest
{
    public partial class FrmMain : UIForm
    {
        void butZero_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Returns the first IPv4 address found for the host, or null when there is none or the
        /// lookup throws.
        /// </summary>
        public string ResolveIPv4(string hostname)
        {
            try
            {
                var ipv4Address = Dns.GetHostAddresses(hostname)
                    .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                return ipv4Address?.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"解析域名失败: {ex.Message}");
                return null;
            }
        }

        private void btnRunTo_Click(object sender, EventArgs e)
        {
            decimal dLocation = (decimal)txtNewPos.DoubleValue;
            // In raw mode the typed value is sent as is. Otherwise it is taken relative to the
            // saved zero point, so typing 10 with ZeroPoint.MtLocation 2.5 sends 12.5.
            if (swRawLocation.Active)
            {
                SetMtLocation(dLocation);
            }
            else
            {
                SetMtLocation(dLocation + ZeroPoint.MtLocation);
            }
            WriteLog("运行到指定位置");
        }


        /// <summary>
        /// The olive fill is the only record that this box holds an unsent edit; the Set handlers
        /// test for it.
        /// </summary>
        private void txtP_MouseClick(object sender, EventArgs e)
        {
            UITextBox txt = (UITextBox)sender;
            txt.FillColor = Color.Olive;
        }

        private void txtP_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                UITextBox txt = (UITextBox)sender;
                // This RGB value is the default fill that the Set handlers compare against, so it
                // must match theirs exactly.
                txt.FillColor = Color.FromArgb(15, 43, 65);
            }
        }

        private void butSetPID_Click(object sender, EventArgs e)
        {
            if (txtP.FillColor != Color.FromArgb(15, 43, 65))
            {
                decimal dP = (decimal)txtP.DoubleValue;
                SetMtPID(dP, "P");
                txtP.FillColor = Color.FromArgb(15, 43, 65);
                WriteLog("更改P值");
            }
            if (txtI.FillColor != Color.FromArgb(15, 43, 65))
            {
                decimal dI = (decimal)txtI.DoubleValue;
                SetMtPID(dI, "I");
                txtI.FillColor = Color.FromArgb(15, 43, 65);
                WriteLog("更改I值");
            }
            if (txtD.FillColor != Color.FromArgb(15, 43, 65))
            {
                decimal dD = (decimal)txtD.DoubleValue;
                SetMtPID(dD, "D");
                txtD.FillColor = Color.FromArgb(15, 43, 65);
                WriteLog("更改D值");
            }
        }

        private void SetMtPID(decimal newValue, string typeT)
        {
            // The value goes out in tenths, so 1.5 becomes 15, sent as bytes 0x00 and 0x0F. The
            // decimal-to-short cast truncates toward zero, so 1.25 becomes 12, and it throws
            // OverflowException beyond ±3276.7.
            short sNewValue = (short)(newValue * 10);
            byte[] byteArray = ConverHelper.NumberToBytesBigEndian(sNewValue);

            byte regAddress = 0;
            if (typeT == "P")
            {
                regAddress = 0x31;
            }
            else if (typeT == "I")
            {
                regAddress = 0x32;
            }
            else if (typeT == "D")
            {
                regAddress = 0x33;
            }
            // The frame is unit id, 0x06, register high byte 0x00, register low byte, then the
            // value's two bytes. ReadFromCoreServer sends it and returns the reply.
            OperateResult<byte[]> result = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 0x06, 0x00, regAddress, byteArray[0], byteArray[1] });

            if (result.IsSuccess)
            {

            }
            else
            {
                UIMessageTip.ShowError($"设置电机{typeT}值失败!");
            }
        }
        private void butSetMinSpeed_Click(object sender, EventArgs e)
        {
            // The value is sent only if the box is still olive, meaning it was clicked and not
            // cancelled with Escape.
            if (txtMinSpeed.FillColor != Color.FromArgb(15, 43, 65))
            {
                decimal dNewValue = (decimal)txtMinSpeed.DoubleValue;
                SetMtMinSpeed(dNewValue);
                txtMinSpeed.FillColor = Color.FromArgb(15, 43, 65);
                WriteLog("更改最低速度");
            }
        }

        private void SetMtMinSpeed(decimal newValue)
        {
            short sNewValue = (short)(newValue * 10);
            byte[] byteArray = ConverHelper.NumberToBytesBigEndian(sNewValue);

            byte regAddress = 0x34;
            OperateResult<byte[]> result = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 0x06, 0x00, regAddress, byteArray[0], byteArray[1] });

            if (result.IsSuccess)
            {

            }
            else
            {
                UIMessageTip.ShowError($"设置电机最低速度失败!");
            }
        }

        private void SetMtXiShu(decimal newValue)
        {
            // The coefficient is scaled by 1000, so 1.234 is sent as 1234. Values above 32.767
            // overflow the short cast and throw.
            short sNewValue = (short)(newValue * 1000);
            byte[] byteArray = ConverHelper.NumberToBytesBigEndian(sNewValue);

            byte regAddress = 0x35;
            OperateResult<byte[]> result = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 0x06, 0x00, regAddress, byteArray[0], byteArray[1] });

            if (result.IsSuccess)
            {

            }
            else
            {
                UIMessageTip.ShowError($"设置电机校准系数失败!");
            }
        }

        private void SaveMtParam()
        {
            // Writes 1 to register 0x0C. A success tip confirms the motor accepted the frame.
            OperateResult<byte[]> result = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 0x06, 0x00, 0x0c, 0x00, 0x01 });
            if (result.IsSuccess)
            {
                UIMessageTip.ShowOk($"保存电机参数成功!");
            }
            else
            {
                UIMessageTip.ShowError($"保存电机参数失败!");
            }
        }

        private void swRawLocation_Click(object sender, EventArgs e)
        {
            // The raw-location choice is saved to the config so it persists, and btnRunTo_Click
            // reads the switch when computing the target.
            ZeroPoint.ShowRawLocation = swRawLocation.Active;
            ZeroPoint.SaveConfig();
        }

        private void butSetXiShu_Click(object sender, EventArgs e)
        {
            // Unlike the P, I, D and speed buttons, this sends the coefficient on every click,
            // whether or not the box was edited.
            decimal dNewValue = (decimal)txtNewXiShu.DoubleValue;
            SetMtXiShu(dNewValue);
            WriteLog($"更改电机系数{dNewValue}");
        }

        private void butSave_Click(object sender, EventArgs e)
        {
            SaveMtParam();
            WriteLog($"保存电机参数");
        }

        private void butFac_Click(object sender, EventArgs e)
        {
            // Does nothing without a connection, so no dialog or log entry appears.
            if (!Ms_Connect_state)
                return;
            if (UIMessageDialog.ShowAskDialog(this, "原点改变无法恢复,请问？", UIStyle.Red))
            {
                // The confirmation warns that the origin cannot be recovered afterwards. This
                // writes 1 to register 0x36.
                OperateResult<byte[]> result = MtMbRtu.ReadFromCoreServer(new byte[] { (byte)MtMotorId, 0x06, 0x00, 0x36, 0x00, 0x01 }, false, true);
                if (result.IsSuccess)
                {
                    UIMessageTip.ShowOk("恢复出厂设置成功!");
                }
                else
                {
                    UIMessageTip.ShowError("恢复失败!");
                }
            }
            WriteLog($"恢复出厂设置");
        }

        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit dispose, not from a finalizer. The base
            // form then releases its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
