using Sunny.UI;
using System.Drawing;
using System.Windows.Forms;

namespace MotorTest
{
    partial class FrmMain
    {
        /// <summary>
        /// 创建窗体控件：固定位置和大小，深色背景白色文字
        /// </summary>
        private void InitializeComponent()
        {
            Color back = Color.FromArgb(15, 43, 65), bar = Color.FromArgb(3, 74, 106);
            // 放置控件：父容器、文字、位置、大小
            T Put<T>(Control parent, T c, string text, int x, int y, int w, int h) where T : Control
            {
                c.Text = text;
                c.SetBounds(x, y, w, h);
                parent.Controls.Add(c);
                return c;
            }
            UILabel Lbl(Control parent, string text, int x, int y, int w, bool right = true)
            {
                return Put(parent, new UILabel { TextAlign = right ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft }, text, x, y, w, 26);
            }
            UITextBox Txt(Control parent, int x, int y, int w)
            {
                return Put(parent, new UITextBox { FillColor = back, ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle }, "", x, y, w, 26);
            }
            UIComboBox Cmb(Control parent, int x, int y)
            {
                return Put(parent, new UIComboBox { BackColor = back, ForeColor = Color.White }, "", x, y, 200, 26);
            }
            UIButton Btn(Control parent, string text, int x, int y, int w = 100)
            {
                return Put(parent, new UIButton(), text, x, y, w, 38);
            }
            TabPage Page(string text)
            {
                var page = new TabPage(text) { BackColor = back, ForeColor = Color.White };
                uiTabControlMenu1.TabPages.Add(page);
                return page;
            }

            components = new System.ComponentModel.Container();
            SuspendLayout();
            Font = new Font("微软雅黑", 10.5F);
            BackColor = back;
            ForeColor = Color.White;
            ClientSize = new Size(1280, 800);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "电机测试工具";
            Load += FrmMain_Load;

            // 顶部状态栏
            uiPanel5 = new UIPanel { Dock = DockStyle.Fill };
            uiPanel1 = new UIPanel { Dock = DockStyle.Top, Height = 48, BackColor = bar };
            Controls.Add(uiPanel5);
            Controls.Add(uiPanel1);
            pictureBox1 = Put(uiPanel1, new PictureBox(), "", 8, 4, 40, 40);
            LightStateMt = Put(uiPanel1, new UILight(), "", 60, 13, 22, 22);
            uiLabel1 = Lbl(uiPanel1, "电机", 86, 11, 60, false);
            LightStateRs = Put(uiPanel1, new UILight(), "", 150, 13, 22, 22);
            uiLabel2 = Lbl(uiPanel1, "光栅", 176, 11, 60, false);
            lblUpdate = Put(uiPanel1, new UILinkLabel { LinkColor = Color.White, TextAlign = ContentAlignment.MiddleLeft }, "检查更新", 1180, 11, 90, 26);
            lblUpdate.Click += lblUpdate_Click;

            uiTabControlMenu1 = Put(uiPanel5, new UITabControlMenu { Dock = DockStyle.Fill }, "", 0, 0, 1280, 752);
            tabPage1 = Page("电机控制");
            tabPage2 = Page("电机串口设置");
            tabPage3 = Page("光栅串口设置");
            tabPage4 = Page("自动测试设置");
            uiTabControlMenu1.SelectedIndexChanged += uiTabControlMenu1_SelectedIndexChanged;

            // 电机控制：读数
            uiGroupBox1 = Put(tabPage1, new UIGroupBox(), "电机状态", 10, 5, 420, 262);
            var g = uiGroupBox1;
            uiLabel10 = Lbl(g, "电机位置:", 10, 28, 85);
            lblMtLocation = Lbl(g, "--", 95, 28, 110, false);
            uiLabel3 = Lbl(g, "光栅位置:", 10, 60, 85);
            lblRsLocation = Lbl(g, "--", 95, 60, 110, false);
            uiLabel32 = Lbl(g, "目标位置:", 10, 92, 85);
            lblDest = Lbl(g, "--", 95, 92, 110, false);
            uiLabel34 = Lbl(g, "速度:", 10, 124, 85);
            lblSpeed = Lbl(g, "--", 95, 124, 110, false);
            uiLabel26 = Lbl(g, "电流:", 10, 156, 85);
            lblMtCurrent = Lbl(g, "--", 95, 156, 110, false);
            uiLabel25 = Lbl(g, "温度:", 10, 188, 85);
            lblMtTemperature = Lbl(g, "--", 95, 188, 110, false);
            uiLabel41 = Lbl(g, "编码器:", 10, 220, 85);
            lblBianMa = Lbl(g, "", 95, 220, 315, false);
            uiLabel30 = Lbl(g, "状态:", 210, 28, 75);
            lblMtState = Lbl(g, "--", 285, 28, 125, false);
            uiLabel31 = Lbl(g, "报警:", 210, 60, 75);
            lblMtAlarm = Lbl(g, "--", 285, 60, 125, false);
            uiLabel40 = Lbl(g, "版本:", 210, 92, 75);
            lblVer = Lbl(g, "--", 285, 92, 125, false);
            uiLabel39 = Lbl(g, "系数:", 210, 124, 75);
            lblXiShu = Lbl(g, "--", 285, 124, 125, false);
            uiLabel29 = Lbl(g, "电机ID:", 210, 156, 75);
            lblMotorId = Lbl(g, "--", 285, 156, 60, false);
            lblChangeMotorId = Put(g, new UILinkLabel { LinkColor = Color.Yellow, TextAlign = ContentAlignment.MiddleLeft }, "修改", 350, 156, 60, 26);
            lblChangeMotorId.Click += lblChangeMotorId_Click;

            // 电机控制：按钮
            var t = tabPage1;
            btnConnectMt = Btn(t, "连接电机", 10, 275);
            btnConnectMt.Click += btnConnectMt_Click;
            btnConnectRs = Btn(t, "连接光栅", 115, 275);
            btnConnectRs.Click += btnConnectRs_Click;
            btnEnable = Btn(t, "使能", 220, 275);
            btnEnable.Style = UIStyle.Green;
            btnEnable.Click += btnEnable_Click;
            btnScram = Btn(t, "急停", 325, 275);
            btnScram.Style = UIStyle.Red;
            btnScram.Click += btnScram_Click;
            btnPut = Btn(t, "伸出", 10, 319);
            btnPut.Click += btnPut_Click;
            btnShrink = Btn(t, "缩回", 115, 319);
            btnShrink.Click += btnShrink_Click;
            btnPutFull = Btn(t, "完全伸出", 220, 319);
            btnPutFull.Click += btnPutFull_Click;
            btnShrinkZero = Btn(t, "回零点", 325, 319);
            btnShrinkZero.Click += btnShrinkZero_Click;
            btnClearFault = Btn(t, "清除故障", 10, 363);
            btnClearFault.Click += btnClearFault_Click;
            btnSetZeroPoint = Btn(t, "设置零点", 115, 363);
            btnSetZeroPoint.Click += btnSetZeroPoint_Click;
            btnSetMtZeroPoint = Btn(t, "电机零点", 220, 363);
            btnSetMtZeroPoint.Click += btnSetMtZeroPoint_Click;
            btnAutoTest = Btn(t, "自动测试", 325, 363);
            btnAutoTest.Click += btnAutoTest_Click;
            butSave = Btn(t, "保存参数", 10, 407);
            butSave.Click += butSave_Click;
            butFac = Btn(t, "恢复出厂", 115, 407);
            butFac.Style = UIStyle.Red;
            butFac.Click += butFac_Click;
            butZero = Btn(t, "零点", 220, 407);
            butZero.Visible = false;
            butZero.Click += butZero_Click;
            uiLabel17 = Lbl(t, "原始位置", 220, 413, 100);
            swRawLocation = Put(t, new UISwitch(), "", 325, 412, 75, 28);
            swRawLocation.Click += swRawLocation_Click;
            swRawLocation.ValueChanged += swRawLocation_ValueChanged;

            // 电机控制：运行到位置、PID、最低速度、系数
            uiLabel33 = Lbl(t, "目标位置:", 10, 463, 85);
            txtNewPos = Txt(t, 95, 463, 100);
            btnRunTo = Btn(t, "运行到", 205, 457);
            btnRunTo.Click += btnRunTo_Click;
            uiLabel35 = Lbl(t, "P:", 5, 507, 30);
            txtP = Txt(t, 35, 507, 65);
            uiLabel36 = Lbl(t, "I:", 100, 507, 30);
            txtI = Txt(t, 130, 507, 65);
            uiLabel37 = Lbl(t, "D:", 195, 507, 30);
            txtD = Txt(t, 225, 507, 65);
            butSetPID = Btn(t, "设置PID", 310, 501, 115);
            butSetPID.Click += butSetPID_Click;
            uiLabel38 = Lbl(t, "最低速度:", 10, 551, 85);
            txtMinSpeed = Txt(t, 95, 551, 100);
            butSetMinSpeed = Btn(t, "设置速度", 205, 545);
            butSetMinSpeed.Click += butSetMinSpeed_Click;
            foreach (var txt in new[] { txtP, txtI, txtD, txtMinSpeed })
            {
                txt.MouseClick += txtP_MouseClick;
                txt.KeyDown += txtP_KeyDown;
            }
            uiLabel28 = Lbl(t, "新系数:", 10, 595, 85);
            txtNewXiShu = Txt(t, 95, 595, 100);
            butSetXiShu = Btn(t, "设置系数", 205, 589);
            butSetXiShu.Click += butSetXiShu_Click;

            // 电机控制：曲线和日志
            formsPlot1 = Put(t, new ScottPlot.FormsPlot { BackColor = back }, "", 440, 5, 820, 430);
            uiLabel22 = Lbl(t, "运行日志", 440, 442, 200, false);
            lbLog = Put(t, new UIListBox { BackColor = back, ForeColor = Color.White }, "", 440, 470, 820, 230);

            // 电机串口设置
            t = tabPage2;
            uiLabel4 = Lbl(t, "端口号:", 40, 30, 140);
            cbPortNameMt = Cmb(t, 190, 30);
            uiLabel12 = Lbl(t, "波特率:", 40, 75, 140);
            txtBaudRateMt = Txt(t, 190, 75, 200);
            uiLabel13 = Lbl(t, "校验位:", 40, 120, 140);
            cbParityMt = Cmb(t, 190, 120);
            uiLabel14 = Lbl(t, "数据位:", 40, 165, 140);
            txtDataBitsMt = Txt(t, 190, 165, 200);
            uiLabel15 = Lbl(t, "停止位:", 40, 210, 140);
            cbStopBitsMt = Cmb(t, 190, 210);
            uiLabel11 = Lbl(t, "点动距离(mm):", 40, 255, 140);
            txtAdjustAmp = Txt(t, 190, 255, 200);
            uiLabel16 = Lbl(t, "最大行程(mm):", 40, 300, 140);
            txtMaxDistance = Txt(t, 190, 300, 200);
            BtnSaveMt = Btn(t, "保存", 190, 350, 120);
            BtnSaveMt.Click += BtnSaveMt_Click;

            // 光栅串口设置
            t = tabPage3;
            uiLabel8 = Lbl(t, "端口号:", 40, 30, 140);
            cbPortNameRs = Cmb(t, 190, 30);
            uiLabel5 = Lbl(t, "波特率:", 40, 75, 140);
            txtBaudRateRs = Txt(t, 190, 75, 200);
            uiLabel6 = Lbl(t, "校验位:", 40, 120, 140);
            cbParityRs = Cmb(t, 190, 120);
            uiLabel7 = Lbl(t, "数据位:", 40, 165, 140);
            txtDataBitsRs = Txt(t, 190, 165, 200);
            uiLabel9 = Lbl(t, "停止位:", 40, 210, 140);
            cbStopBitsRs = Cmb(t, 190, 210);
            BtnSaveRs = Btn(t, "保存", 190, 260, 120);
            BtnSaveRs.Click += BtnSaveRs_Click;

            // 自动测试设置
            t = tabPage4;
            uiLabel18 = Lbl(t, "最小调节量(mm):", 40, 30, 140);
            txtMinMove = Txt(t, 190, 30, 200);
            txtMinMove.TextChanged += txtMinMove_TextChanged;
            uiLabel23 = Lbl(t, "最大调节量(mm):", 40, 75, 140);
            txtMaxMove = Txt(t, 190, 75, 200);
            uiLabel19 = Lbl(t, "间隔时间(s):", 40, 120, 140);
            txtIntervalTime = Txt(t, 190, 120, 200);
            uiLabel20 = Lbl(t, "测试次数:", 40, 165, 140);
            txtTestCount = Txt(t, 190, 165, 200);
            uiLabel21 = Lbl(t, "容差(mm):", 40, 210, 140);
            txtTolerance = Txt(t, 190, 210, 200);
            uiLabel24 = Lbl(t, "重试次数:", 40, 255, 140);
            txtRetryCount = Txt(t, 190, 255, 200);
            uiLabel27 = Lbl(t, "固定步长:", 40, 300, 140);
            swTestType = Put(t, new UISwitch(), "", 190, 299, 75, 28);
            swTestType.ValueChanged += swTestType_ValueChanged;
            chkRepeat = Put(t, new UICheckBox(), "重复精度测试", 190, 340, 200, 28);
            BtnSaveAuto = Btn(t, "保存", 190, 385, 120);
            BtnSaveAuto.Click += BtnSaveAuto_Click;

            timer1 = new System.Windows.Forms.Timer(components) { Interval = 300, Enabled = true };
            timer1.Tick += timer1_Tick;
            ResumeLayout(false);
        }
    }
}
