/*
 * Appends timestamped lines to a log file under Log\<yyyy-MM-dd> in the current directory.
 * Instance creates the single Logger, the lock and a GUID-based file name on first use. WriteLog
 * rebuilds the folder path on every call, so a new date gets its own folder. WriteException
 * formats an exception's details and passes them to WriteLog at Error level. A failing write is
 * shown through Global.ShowError rather than thrown.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace TALDAREN.Writer
{
    public class Logger
    {
        /// <summary>
        /// The constructor is private, so WriteLog is reachable only through Instance, which sets
        /// this lock first.
        /// </summary>
        private static object logLock;
        private static Logger _instance;

        private Logger() { }

        public static Logger Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Logger();
                    logLock = new object();
                    // One GUID-based name is used for the whole run. Named logs get it as a
                    // suffix.
                    logFileName = Guid.NewGuid().ToString() + ".log";
                }
                return _instance;
            }
        }

        private static string logFileName;

        public void WriteLog(string logContent, LogType logType = LogType.Information, string fileName = null)
        {
            try
            {
                string logFolder = Environment.CurrentDirectory;
                if (!Directory.Exists(logFolder + "\\Log"))
                {
                    Directory.CreateDirectory(logFolder + "\\Log");
                }

                // The folder comes from the local date at the moment of each call. Writes after
                // midnight land in a new folder under the same file name.
                string dateFolder = DateTime.Now.ToString("yyyy-MM-dd");
                if (!Directory.Exists(logFolder + "\\Log\\" + dateFolder))
                {
                    Directory.CreateDirectory(logFolder + "\\Log\\" + dateFolder);
                }

                // Each call writes one line, such as "14:03:09: Error: text".
                string[] content = new string[]{
                    DateTime.Now.ToString("HH:mm:ss") + ": " + logType.ToString()+": " + logContent 
                };

                // A name such as "comm" becomes "comm_<guid>.log". Without a name, the shared GUID
                // file is used.
                if (!string.IsNullOrEmpty(fileName))
                {
                    fileName = fileName + "_" + logFileName;
                }
                else
                {
                    fileName = logFileName;
                }

                // The lock serialises appends between threads of this process.
                lock (logLock)
                {
                    File.AppendAllLines(logFolder + "\\Log\\" + dateFolder + "\\" + fileName, content);
                }
            }
            catch (Exception ex)
            {
                // Any exception from folder creation or the append is caught here and shown
                // instead.
                Global.ShowError("WriterLog: " + ex.Message);
            }
        }

        /// <summary>
        /// A null exception writes nothing. The entry goes to the default log file.
        /// </summary>
        public void WriteException(Exception exception, string specialText = null)
        {
            if(exception != null)
            {
                Type exceptType = exception.GetType();
                string exceptionMessage = string.Empty;

                if(!string.IsNullOrEmpty(specialText))
                {
                    exceptionMessage += specialText + Environment.NewLine;
                }
                exceptionMessage += "Exception: " + exceptType.Name + Environment.NewLine;
                exceptionMessage += "               Message: " + exception.Message + Environment.NewLine;
                exceptionMessage += "               Source: " + exception.Source + Environment.NewLine;
                exceptionMessage += "               StackTrace: " + exception.StackTrace + Environment.NewLine;

                this.WriteLog(exceptionMessage, LogType.Error);
            }
        }

        /// <summary>
        /// This overload also records ErrorCode and SocketErrorCode. It is chosen when the
        /// argument's static type is SocketException.
        /// </summary>
        public void WriteException(SocketException exception, string specialText = null)
        {
            if (exception != null)
            {
                Type exceptType = exception.GetType();
                string exceptionMessage = string.Empty;

                if(!string.IsNullOrEmpty(specialText))
                {
                    exceptionMessage += specialText + Environment.NewLine;
                }
                exceptionMessage += "Exception: " + exceptType.Name + Environment.NewLine;
                exceptionMessage += "               Message: " + exception.Message + Environment.NewLine;
                exceptionMessage += "               Source: " + exception.Source + Environment.NewLine;
                exceptionMessage += "               StackTrace: " + exception.StackTrace + Environment.NewLine;
                exceptionMessage += "               ErrorCode: " + exception.ErrorCode + Environment.NewLine;
                exceptionMessage += "               SocketErrorCode: " + exception.SocketErrorCode + Environment.NewLine;

                this.WriteLog(exceptionMessage, LogType.Error);
            }
        }
    }

}
