// Stand-in for the online updater that FrmMain's update link starts: it only reports what it was given.
using System;
using System.IO;

namespace OnlineUpdate
{
    internal static class Program
    {
        /// <summary>
        /// 参数：更新服务器地址 端口 程序名
        /// </summary>
        private static void Main(string[] args)
        {
            string text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} 更新服务器:{args[0]} 端口:{args[1]} 程序:{args[2]}";
            Console.WriteLine(text);
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "OnlineUpdate.log"), text + Environment.NewLine);
        }
    }
}
