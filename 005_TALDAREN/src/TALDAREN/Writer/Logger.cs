/*
 * Appends timestamped text lines to a log file under Log\<yyyy-MM-dd> in the process's current
 * directory. The single Logger instance is created lazily. On that first access it also creates
 * the shared lock and a random GUID file name, so each run writes to its own file. WriteException
 * formats an exception's type, message, source and stack trace (plus socket error codes for the
 * SocketException overload) and passes the text to WriteLog as an Error entry.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;

namespace TALDAREN.Writer
{	
    public class Logger
    {
        /// <summary>
        /// Created together with the instance, so WriteLog works only on the object obtained
        /// through Instance.
        /// </summary>
        static object logLock;
        static Logger _instance = null;
        static string logFileName;

        Logger()
        {            
        }
        public static Logger Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Logger();
                    logLock = new object();
                    // One random name per process, reused for every later write in that run.
                    logFileName = System.Guid.NewGuid().ToString() + ".log";
                }
              
                return _instance;
            }
        }
        /// <summary>
        /// 记录日志信息
        /// </summary>
        /// <param name="logContent">日志内容</param>
        /// <param name="logType">日志类型</param>
        /// <param name="fileName">日志文件名</param>
        public void WriteLog(string logContent, LogType logType = LogType.Information, string fileName = null)
        {
            try
            {
                // Depends on the current working directory at call time, so a directory change
                // during the run moves where later logs go.
                string logFilePath = System.Environment.CurrentDirectory;
                if (!Directory.Exists(logFilePath + "\\Log"))
                {
                    Directory.CreateDirectory(logFilePath + "\\Log");
                }

                // The date folder is computed on every call. A run that crosses midnight continues
                // in a new folder under the same file name.
                string subDiretoryName = DateTime.Now.ToString("yyyy-MM-dd");
                if (!Directory.Exists(logFilePath + "\\Log\\" + subDiretoryName))
                {
                    Directory.CreateDirectory(logFilePath + "\\Log\\" + subDiretoryName);
                }

                // The format is "HH:mm:ss: Type: content". Line breaks inside the content become
                // separate lines in the file.
                string[] contents = new string[] { DateTime.Now.ToString("HH:mm:ss") + ": " + logType.ToString() + ": " + logContent };

                if (!string.IsNullOrEmpty(fileName))
                {
                    // A caller name such as "Comm" gives "Comm_<guid>.log", which keeps its
                    // entries apart from the default file.
                    fileName = fileName + "_" + logFileName;
                }
                else
                {
                    fileName = logFileName;
                }

                // Serializes appends from threads in this process so that lines don't interleave.
                lock (logLock)
                {
                    File.AppendAllLines(logFilePath + "\\Log\\" + subDiretoryName + "\\" + fileName, contents);
                }
            }
            catch (Exception exception)
            {
                // Logging failures are reported to the user instead of propagating to the caller.
                Global.ShowError("WriterLog: " + exception.Message);
            }

        }
        /// <summary>
        /// 记录异常信息
        /// </summary>
        /// <param name="exception">异常实例</param>
        /// <param name="specialText">文本信息</param>
        public void WriteException(Exception exception, string specialText = null)
        {
            // A null exception writes nothing.
            if (exception != null)
            {
                Type type = exception.GetType();
                string text = string.Empty;
                if (!string.IsNullOrEmpty(specialText))
                {
                    text = text + specialText + System.Environment.NewLine;
                }

                text = text + "Exception: " + type.Name + System.Environment.NewLine;
                text = text + "               Message: " + exception.Message + System.Environment.NewLine;
                text = text + "               Source: " + exception.Source + System.Environment.NewLine;
                text = text + "               StackTrace: " + exception.StackTrace + System.Environment.NewLine;

                this.WriteLog(text, LogType.Error);
            }
        }
        /// <summary>
        /// 记录异常信息
        /// </summary>
        /// <param name="exception">异常实例</param>
        /// <param name="specialText">文本信息</param>
        public void WriteException(SocketException exception, string specialText = null)
        {
            if (exception != null)
            {
                Type type = exception.GetType();
                string text = string.Empty;
                if (!string.IsNullOrEmpty(specialText))
                {
                    text = text + specialText + System.Environment.NewLine;
                }

                text = text + "Exception: " + type.Name + System.Environment.NewLine;
                text = text + "               Message: " + exception.Message + System.Environment.NewLine;
                text = text + "               Source: " + exception.Source + System.Environment.NewLine;
                text = text + "               StackTrace: " + exception.StackTrace + System.Environment.NewLine;
                text = text + "               ErrorCode: " + exception.ErrorCode + System.Environment.NewLine;
                text = text + "               SocketErrorCode: " + exception.SocketErrorCode + System.Environment.NewLine;
                this.WriteLog(text, LogType.Error);
            }
        }

    }    
}
