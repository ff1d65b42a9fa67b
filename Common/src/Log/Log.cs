/*
 * Asynchronous file logging. Each LogFilePlus starts its own background thread, which drains that
 * instance's queue into a UTF-8 file under LogPath. It wakes once a second, or sooner when
 * ForceSave signals. The file is named by the current date and the log name. LogContext only
 * enqueues, so callers never wait for disk I/O, and text is written exactly as given. LogHelper
 * keeps two loggers, Error and SystemLog, and adds a millisecond timestamp and CRLF to each entry.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Common.Log
{
    public class LogFilePlus
    {
        /// <summary>
        /// 日志存储目录
        /// </summary>
        public static readonly string LogPath = $"{AppContext.BaseDirectory}\\LogFile\\{Application.ProductName}_log\\";
        private string _logName = "";
        /// <summary>
        /// 日志文件名称
        /// </summary>
        public string FileName { get; private set; } = null;
        /// <summary>
        /// 新日志队列
        /// </summary>
        private ConcurrentQueue<string> _textQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Auto-reset, so each Set wakes the writer for a single early flush.
        /// </summary>
        private AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// 实例化类LogFilePlus需要传入日志名称
        /// </summary>
        /// <param name="logName">日志名称，用于拼接日志文件名</param>
        public LogFilePlus(string logName = "")
        {
            //开启日志存储线程
            _logName = logName;
            // Set here only so FileName has a value before the first write; every flush recomputes
            // it.
            FileName = GetFileName(DateTime.Now);
            Thread _threadWrite = new Thread(_Thread_Write);
            // As a background thread, this endless loop does not keep the process alive on exit.
            _threadWrite.IsBackground = true;
            _threadWrite.Start();
        }
        /// <summary>
        /// 往队列里添加日志记录
        /// </summary>
        /// <param name="context"></param>
        public void LogContext(string context)
        {
            _textQueue.Enqueue(context);
        }
        /// <summary>
        /// 获取日志文件存储拼接
        /// </summary>
        /// <param name="date">日志日期</param>
        /// <returns></returns>
        public string GetFileName(DateTime date)
        {
            // For example, a log name of Error gives LogPath plus yyyy-MM-dd_Error.log for the
            // given day.
            return Path.Combine( LogPath,date.ToString("yyyy-MM-dd") + "_" + _logName + ".log");
        }
        /// <summary>
        /// 将队列的日志写入本地文件
        /// </summary>
        private void _Thread_Write()
        {
            while (true)
            {
                // Returns after one second or as soon as ForceSave signals, whichever comes first,
                // and the queue is flushed either way.
                _autoResetEvent.WaitOne(1000);//1秒 或者 直接清空
                QueueToLogFile();
            }
        }

        public void ForceSave()
        {
            _autoResetEvent.Set();
        }

        private void QueueToLogFile()
        {
            // Any exception in a flush is discarded so the writer thread keeps running; entries
            // still queued are tried again on the next pass.
            try
            {
                // An empty queue leaves the directory and the file untouched on idle passes.
                if (!_textQueue.TryPeek(out _))
                {
                    return;
                }
                if (!Directory.Exists(LogPath))
                {
                    Directory.CreateDirectory(LogPath);
                }
                // Recomputed at each flush so that writing moves to a new file when the date
                // changes.
                FileName = GetFileName(DateTime.Now);
                using (var _fileStream = new StreamWriter(FileName, true, Encoding.UTF8))
                {
                    // Drains until empty, including entries added during the write, with a single
                    // open of the file.
                    while (true)
                    {
                        if (!_textQueue.TryDequeue(out string _result))
                        {
                            break;
                        }
                        _fileStream.Write(_result);
                    }
                    _fileStream.Close();
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// 程序log日志静态类
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// These static loggers start their writer threads the first time LogHelper is used.
        /// </summary>
        static LogFilePlus _logFilePlus = new LogFilePlus("Error");
        static LogFilePlus _logFilePlusMsg = new LogFilePlus("SystemLog");
        /// <summary>
        /// error日志
        /// </summary>
        /// <param name="logText"></param>
        public static void logErr(string logText)
        {
            // The CRLF is added here because LogContext writes text exactly as given.
            _logFilePlus.LogContext(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + logText + "\r\n");
        }

        public static void LogMsg(string logText)
        {
            _logFilePlusMsg.LogContext(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + logText + "\r\n");
        }
    }
}
