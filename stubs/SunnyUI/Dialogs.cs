// Stand-in for SunnyUI's message tips and modal dialogs on plain Windows Forms
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sunny.UI
{
    public enum UIMessageBoxButtons
    {
        OKCancel
    }

    /// <summary>
    /// 自动关闭的提示，可在任意线程调用；文字同时写到标准输出
    /// </summary>
    public static class UIMessageTip
    {
        public static void ShowOk(string text, int delay = 1000)
        {
            Show(text, delay, UIStyle.Green);
        }

        public static void ShowError(string text, int delay = 1000, bool floating = true)
        {
            Show(text, delay, UIStyle.Red);
        }

        private static void Show(string text, int delay, UIStyle style)
        {
            Console.WriteLine(text);
            Form owner = null;
            foreach (Form f in Application.OpenForms)
            {
                if (!f.IsDisposed && f.IsHandleCreated) { owner = f; break; }
            }
            if (owner == null) return;
            owner.BeginInvoke(new Action(() =>
            {
                var timer = new Timer { Interval = delay > 0 ? delay : 1000 };
                var tip = new Form
                {
                    FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, TopMost = true,
                    StartPosition = FormStartPosition.Manual, BackColor = UIForm.StyleColor(style), Size = new Size(320, 50), Font = new Font("微软雅黑", 10.5F)
                };
                tip.Location = new Point(owner.Left + (owner.Width - tip.Width) / 2, owner.Top + (owner.Height - tip.Height) / 2);
                tip.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleCenter });
                timer.Tick += (s, e) => { timer.Dispose(); tip.Close(); };
                tip.Show();
                timer.Start();
            }));
        }
    }

    /// <summary>
    /// 模态对话框：文字、可选的输入框、确定/取消
    /// </summary>
    internal class UIDialogForm : Form
    {
        internal readonly TextBox Input;

        internal UIDialogForm(string text, string title, bool showCancel, UIStyle style, string input)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.FromArgb(15, 43, 65);
            ForeColor = Color.White;
            Font = new Font("微软雅黑", 10.5F);
            ClientSize = new Size(380, 160);
            Controls.Add(new Label { Text = text, Location = new Point(15, 15), Size = new Size(350, 50) });
            if (input != null)
            {
                Input = new TextBox { Text = input, Location = new Point(15, 70), Size = new Size(350, 26), ForeColor = Color.Black };
                Controls.Add(Input);
            }
            var ok = new UIButton { Text = "确定", Style = style, DialogResult = DialogResult.OK, Location = new Point(showCancel ? 150 : 265, 112), Size = new Size(100, 34) };
            Controls.Add(ok);
            AcceptButton = ok;
            if (showCancel)
            {
                var cancel = new UIButton { Text = "取消", Style = UIStyle.Gray, DialogResult = DialogResult.Cancel, Location = new Point(265, 112), Size = new Size(100, 34) };
                Controls.Add(cancel);
                CancelButton = cancel;
            }
        }

        /// <summary>
        /// 模态显示，确定返回 true
        /// </summary>
        internal static bool Ask(IWin32Window owner, string text, string title, bool showCancel, UIStyle style)
        {
            using (var dialog = new UIDialogForm(text, title, showCancel, style, null))
            {
                return dialog.ShowDialog(owner) == DialogResult.OK;
            }
        }
    }

    public static class UIMessageBox
    {
        public static bool Show(string text, string title, UIStyle style, UIMessageBoxButtons buttons)
        {
            return UIDialogForm.Ask(null, text, title, true, style);
        }
    }

    public static class UIMessageDialog
    {
        public static bool ShowAskDialog(IWin32Window owner, string text, UIStyle style)
        {
            return UIDialogForm.Ask(owner, text, "询问", true, style);
        }

        public static bool ShowMessageDialog(IWin32Window owner, string text, string title, bool showCancel, UIStyle style)
        {
            return UIDialogForm.Ask(owner, text, title, showCancel, style);
        }
    }

    public static class UIInputDialog
    {
        /// <summary>
        /// 输入整数，确定且输入有效时返回 true 并写回 value
        /// </summary>
        public static bool InputIntegerDialog(IWin32Window owner, ref int value, bool checkEmpty, string desc)
        {
            using (var dialog = new UIDialogForm(desc, "输入", true, UIStyle.Blue, value.ToString()))
            {
                var input = dialog.Input;
                input.TextChanged += (s, e) => ((Button)dialog.AcceptButton).Enabled = !checkEmpty || input.Text.Trim() != "";
                if (dialog.ShowDialog(owner) != DialogResult.OK || !int.TryParse(input.Text.Trim(), out int v))
                {
                    return false;
                }
                value = v;
                return true;
            }
        }
    }
}
