/*
 * Starts the WinForms application. It installs exception logging, trims an oversized dump file,
 * applies the configured UI language and loads product details from an encoded XML file into
 * Global. It then shows the main form only when no other instance holds the named mutex. If the
 * system-info load fails, Main shows an error and ends before any form is created. Window entries
 * from the XML pass through GetWindowType, so only known windows marked for display reach
 * Global.ShowWinTypeList.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using TALDAREN.Writer;
using System.Reflection;
using System.Runtime.InteropServices;
using EncryptionTool;
using System.Globalization;
using System.IO;
using System.Xml;
using TALDAREN.Writer.Properties;
using System.Text;

namespace WriterPro
{
    /// <summary>
    /// 程序启动对象
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Built from Application.StartupPath, so the dump sits next to the executable whatever the
        /// working directory is.
        /// </summary>
        static string _exceptionFilePath = Application.StartupPath + "\\exception.dump";
        /// <summary>
        /// 应用程序互读对象
        /// 这是一个必要的途径，好让所有的代码访问单一实例
        /// </summary>
        private static Mutex _mutex;
        /// <summary>
        /// Assigned just before Application.Run, giving other code a reference to the running main
        /// form.
        /// </summary>
        public static FrmMain ApplictionForm;
        /// <summary>
        /// the main entry
        /// </summary>
        [STAThread]
        static void Main()
        {
            //注册异常处理
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // ThreadException covers exceptions raised on the UI message loop, while
            // UnhandledException covers the rest, including ones thrown from Main itself.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            CheckExceptionFile();
            //设置程序界面
            if (!Settings.Default.UseSystemLanguage)
            {
                // An invalid SelectedLanguage name throws here, outside the try block below, so it
                // reaches the unhandled-exception handler.
                CultureInfo culture = new CultureInfo(Settings.Default.SelectedLanguage);
                Thread.CurrentThread.CurrentUICulture = culture;
                // 后台线程（如升级页的设备状态定时器）上取的文字也用所选语言
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                // CreateSpecificCulture maps a neutral name to a specific culture, which
                // CurrentCulture needs for number and date formatting.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Settings.Default.SelectedLanguage);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // Any failure in reading, decoding or parsing the file, or a missing window
                // attribute, stops startup here.
                ReadSystemInfoFile();
            }
            catch (Exception)
            {
                Global.ShowError("软件内部错误！");
                return;
            }
            
            bool firstInstance;
            string mixedUpApplicationGuid = ((GuidAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(GuidAttribute))).Value;
            // The mutex is named after the assembly's GUID attribute. With initiallyOwned true,
            // only the process that creates it owns it and gets firstInstance true.
            _mutex = new Mutex(true, mixedUpApplicationGuid, out firstInstance);
            //只允许运行一个程序
            if (firstInstance)
            {
                ApplictionForm = new FrmMain();
                ApplictionForm.Icon = WriterPro.Properties.Resources.logo;
                Application.Run(ApplictionForm);
            }
            else
            {
                Global.ShowMessage("程序已经运行，不能再次打开！");
            }            
            // Reached after Application.Run returns on closing the main form. Only the owning
            // instance releases the mutex, because ReleaseMutex on a mutex the thread does not own
            // throws.
            if (firstInstance)
            {
                _mutex.ReleaseMutex();
            }
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception err = e.Exception;
            Logger.Instance.WriteException(err, null);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so err can be null here.
            Exception err = e.ExceptionObject as Exception;
            Logger.Instance.WriteException(err, null);
        }

        /// <summary>
        /// 检测异常处理文件的大小，超过20K则删除
        /// </summary>
        static void CheckExceptionFile()
        {
            if (File.Exists(_exceptionFilePath))
            {
                FileInfo fi = new FileInfo(_exceptionFilePath);
                if (fi != null)
                {
                    if (fi.Exists)
                    {
                        // The size is in KB, rounded up: 20480 bytes gives 20 and the file is
                        // kept, while 20481 bytes gives 21 and it is deleted.
                        int flen = (int)Math.Ceiling(((double)fi.Length) / 1024.0);
                        if (flen > 20)
                        {
                            File.Delete(_exceptionFilePath);
                        }
                    }
                }
            }
        }

        static void WriteExceptionMsg(Exception ex)
        {
            // FileMode.Append creates the file if it is absent and adds each report after earlier
            // ones, and CheckExceptionFile bounds the total size at startup.
            FileStream fs = new FileStream(_exceptionFilePath, FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("*********************************************************************************************\n");
            sb.AppendFormat("{0}: 捕获到未处理异常：{1}\r\n异常信息：{2}\r\n异常堆栈：{3}\n", 
                DateTime.Now.ToString(), ex.GetType(), ex.Message, ex.StackTrace);
            sb.AppendFormat("*********************************************************************************************\n");
            sw.Write(sb.ToString());
            sw.Flush();
            sw.Close();
            fs.Close();
        }      

        static void ReadSystemInfoFile()
        {
            XmlDocument xdoc = new XmlDocument();
            // The path is relative, so it resolves against the current working directory rather
            // than StartupPath.
            xdoc.LoadXml(EncryptTool.Decrypt(".\\data\\system.info"));
            XmlNode nameNode = xdoc.SelectSingleNode("/systeminfo/softwarename");
            // A missing node leaves the existing Global value unchanged.
            if (nameNode != null)
            {
                Global.SoftwareName = nameNode.InnerText;
            }
            XmlNode versionNode = xdoc.SelectSingleNode("/systeminfo/version");
            if (versionNode != null)
            {
                Global.SoftwareVersion = versionNode.InnerText;
            }

            XmlNodeList dbNamelist = xdoc.SelectNodes("/systeminfo/databases/database");
            if (dbNamelist != null)
            {
                foreach (XmlNode node in dbNamelist)
                {
                    // Database names are appended in document order.
                    Global.McuDbTableNames.Add(node.InnerText);
                }
            }

            XmlNodeList winNodeList = xdoc.SelectNodes("/systeminfo/windows/window");
            if (winNodeList != null)
            {
                foreach (XmlNode node in winNodeList)
                {
                    // Every window element must carry both name and isshow attributes, and a
                    // missing one throws, which Main turns into its error message.
                    WindowType type = GetWindowType(node.Attributes["name"].Value);

                    // Only the exact string "1" marks a window as shown.
                    if (node.Attributes["isshow"].Value == "1" && type != WindowType.UnknownWindow)
                    {
                        Global.ShowWinTypeList.Add(type);
                    }
                }
            }
        }      

        static WindowType GetWindowType(string winName)
        {
            // Matching is exact and case-sensitive, and any other name yields UnknownWindow, which
            // the caller skips.
            switch (winName)
            {
                case "TALDARENWindow":
                    return WindowType.TALDARENCoreWindow;
                case "MCU51Window":
                    return WindowType.Mcu51Window;
                case "ARMWindow":
                    return WindowType.ARMCoreWindow;
                case "RemoteControlWindow":
                    return WindowType.RemoteControlWindow;
                case "UpgradeWindow":
                    return WindowType.UpgradeWindow;
                default://非法的窗体类型，不需要加载
                    return WindowType.UnknownWindow;
            }
        }
    }
}
