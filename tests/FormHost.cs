using Microsoft.Win32;
using MotorTest;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs FrmMain as Program does (Application.Run(new FrmMain()) on its own STA thread) and drives it; one window per test, closed by Dispose.
    /// </summary>
    public sealed class FormHost : IDisposable
    {
        private static readonly StringBuilder output = new StringBuilder();
        private readonly Thread thread;

        /// <summary>The running window.</summary>
        public FrmMain Form { get; private set; }

        static FormHost()
        {
            Console.SetOut(new Tee(Console.Out));
        }

        /// <summary>Starts the window and returns once it is shown (Load has run).</summary>
        public FormHost()
        {
            var shown = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                Form = new FrmMain();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!shown.Wait(30000)) throw new TimeoutException("FrmMain did not show");
        }

        /// <summary>Everything written to Console.Out so far in this run (UIMessageTip texts land here).</summary>
        public static string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Ui(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>Runs the function on the UI thread and returns its value.</summary>
        public T Ui<T>(Func<T> func)
        {
            return (T)Form.Invoke(func);
        }

        /// <summary>Reads a (private) field of FrmMain by name: a control or state.</summary>
        public T Get<T>(string field)
        {
            return (T)typeof(FrmMain).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(Form);
        }

        /// <summary>Queues a user click on the named control (OnClick: a switch toggles, then Click handlers) without waiting, so a modal dialog it opens does not block.</summary>
        public void Click(string control)
        {
            var c = Get<Control>(control);
            Form.BeginInvoke(new Action(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty })));
        }

        /// <summary>Waits for the next modal dialog, types input into its first text field if given, closes it with OK or Cancel, and waits until it is gone.</summary>
        public void Answer(bool ok, string input = null)
        {
            Form dialog = null;
            if (!WaitFor(() => (dialog = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && f.Modal))) != null))
                throw new TimeoutException("no dialog");
            Ui(() =>
            {
                if (input != null) All(dialog).OfType<TextBox>().First().Text = input;
                dialog.DialogResult = ok ? DialogResult.OK : DialogResult.Cancel;
            });
            WaitFor(() => Ui(() => !dialog.Visible));
        }

        /// <summary>Waits for the SaveFileDialog (Mono's file dialog form), types the full path as file name and presses its Save button.</summary>
        public void SaveAs(string path)
        {
            Form dialog = null;
            if (!WaitFor(() => (dialog = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && f.Modal && All(f).OfType<ComboBox>().Any()))) != null))
                throw new TimeoutException("no file dialog");
            Ui(() =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)dialog.AcceptButton).PerformClick();
            });
        }

        /// <summary>Polls the condition (on the calling thread) every 50 ms until it holds or the timeout passes; returns whether it held.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Closes the window and waits for its UI thread to end.</summary>
        public void Dispose()
        {
            if (Form.IsHandleCreated) Form.BeginInvoke(new Action(Form.Close));
            thread.Join(10000);
        }

        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private sealed class Tee : TextWriter
        {
            private readonly TextWriter inner;

            public Tee(TextWriter inner)
            {
                this.inner = inner;
            }

            public override Encoding Encoding => inner.Encoding;

            public override void Write(char value)
            {
                lock (output) output.Append(value);
                inner.Write(value);
            }

            public override void Write(string value)
            {
                lock (output) output.Append(value);
                inner.Write(value);
            }
        }
    }

    /// <summary>
    /// Base of the tests that save MotorTest's settings (HKCU\Software\MotorTest): each test puts them back as they were.
    /// </summary>
    public abstract class KeepsSettings : IDisposable
    {
        protected const string KeyPath = @"Software\MotorTest";
        private readonly Dictionary<string, object> values;

        protected KeepsSettings()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
                values = key?.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            if (values == null) return;
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                foreach (var v in values) key.SetValue(v.Key, v.Value);
        }
    }
}
