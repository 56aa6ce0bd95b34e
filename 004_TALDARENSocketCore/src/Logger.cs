using System;
using System.IO;
using System.Net.Sockets;

namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// 日志: 写到工作目录下 Log\yyyy-MM-dd 中本次运行的文件 (文件名为首次使用时生成的GUID)。与 TALDAREN.Writer.Logger 同样的接口。
    /// </summary>
    public class Logger
    {
        private static readonly object logLock = new object();
        private static readonly string logFileName = Guid.NewGuid().ToString() + ".log";
        private static Logger _instance;

        private Logger() { }

        public static Logger Instance
        {
            get { return _instance ?? (_instance = new Logger()); }
        }

        public void WriteLog(string logContent, LogType logType = LogType.Information, string fileName = null)
        {
            try
            {
                string folder = Path.Combine(Environment.CurrentDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd"));
                Directory.CreateDirectory(folder);
                fileName = string.IsNullOrEmpty(fileName) ? logFileName : fileName + "_" + logFileName;
                lock (logLock)
                {
                    File.AppendAllLines(Path.Combine(folder, fileName), new[] { DateTime.Now.ToString("HH:mm:ss") + ": " + logType + ": " + logContent });
                }
            }
            catch (Exception ex)
            {
                // 写日志失败不影响调用方
                System.Diagnostics.Trace.WriteLine("SocketLog: " + ex.Message);
            }
        }

        public void WriteException(Exception exception, string specialText = null)
        {
            if (exception != null)
            {
                WriteLog(ExceptionText(exception, specialText), LogType.Error);
            }
        }

        /// <summary> 套接字异常另记 ErrorCode 与 SocketErrorCode </summary>
        public void WriteException(SocketException exception, string specialText = null)
        {
            if (exception != null)
            {
                WriteLog(ExceptionText(exception, specialText)
                    + "               ErrorCode: " + exception.ErrorCode + Environment.NewLine
                    + "               SocketErrorCode: " + exception.SocketErrorCode + Environment.NewLine, LogType.Error);
            }
        }

        private static string ExceptionText(Exception exception, string specialText)
        {
            return (string.IsNullOrEmpty(specialText) ? "" : specialText + Environment.NewLine)
                + "Exception: " + exception.GetType().Name + Environment.NewLine
                + "               Message: " + exception.Message + Environment.NewLine
                + "               Source: " + exception.Source + Environment.NewLine
                + "               StackTrace: " + exception.StackTrace + Environment.NewLine;
        }
    }
}
