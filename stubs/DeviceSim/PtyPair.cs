// Stand-in devices: a serial line as a socat pseudo-terminal pair (program side, device side).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DeviceSim
{
    /// <summary>
    /// socat pty 对；Dispose 结束 socat 并删除链接
    /// </summary>
    public class PtyPair : IDisposable
    {
        private readonly Process socat;

        public readonly string ProgramPath;
        public readonly string DevicePath;

        public PtyPair(string programPath, string devicePath)
        {
            ProgramPath = programPath;
            DevicePath = devicePath;
            Delete();
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={programPath} pty,raw,echo=0,link={devicePath}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(programPath) && File.Exists(devicePath)); i++)
            {
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (!socat.HasExited)
            {
                socat.Kill();
            }
            socat.WaitForExit();
            Delete();
        }

        private void Delete()
        {
            File.Delete(ProgramPath);
            File.Delete(DevicePath);
        }
    }
}
