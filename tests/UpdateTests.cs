/*
 * Clicks the update link of a FormHost window in an empty temporary working directory. With no
 * OnlineUpdate.exe present, it only logs that no updater was found. With an empty one present but
 * a host name that cannot resolve, it opens a modal network error box, and answering that box
 * leaves the main window visible.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
        [Fact]
        public void UpdateLinkWithoutUpdaterOrNetwork()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string cwd = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            // The updater is found by its relative name, so an empty working directory hides any
            // copy next to the test binaries.
            Environment.CurrentDirectory = folder;
            try
            {
                using (var host = new FormHost())
                {
                    host.Click("lblUpdate");
                    Assert.True(FormHost.WaitFor(() => FormHost.Output.Contains("未找到更新程序")));

                    File.WriteAllText("OnlineUpdate.exe", "");
                    Assert.Null(host.Form.ResolveIPv4("www.update-server.example"));
                    host.Click("lblUpdate");
                    Form dialog = null;
                    Assert.True(FormHost.WaitFor(() => (dialog = host.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal))) != null));
                    Assert.Equal("网络异常", host.Ui(() => dialog.Text));
                    Assert.Contains("请检查网络是否正常！", host.Ui(() => dialog.Controls.Cast<Control>().Select(c => c.Text).ToArray()));
                    host.Answer(true);
                    Assert.True(host.Ui(() => host.Form.Visible));
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(folder, true);
            }
        }
    }
}
