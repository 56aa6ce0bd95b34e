/*
 * Drives the writer over USB. The constructor builds one Usb from Global.VID/PID and hands it to a
 * SendCmd, so both classes talk through the same handle. DownloadEncrypt checks the connection,
 * then runs the encrypted-file download and verify through SendCmd. On any failing E_ERROR_TYPE it
 * tells the device to stop in fail mode and logs a red line. GetWriterBsicInfo reads the version,
 * hardware revision and ID into Global, then compares the firmware version with the one stored in
 * the hardware file. Each request here is a report whose byte 0 is its length and byte 1 its
 * command code.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace dalvevio
{
    /// <summary>
    /// 烧写主流程
    /// </summary>
    public class Run
    {
        /// <summary>
        /// Shared with sendCmd. Destroy releases it, and each flow calls usb.StartUsb before
        /// sending.
        /// </summary>
        private Usb usb;                                                        //USB类
        private SendCmd sendCmd;                                                //命令协议类

        /// <summary>
        /// 版本信息文本改变后触发,为了alt+d按键有效
        /// </summary>
        public event Action ConfigDataChanged;

        /// <summary>
        /// 烧写类构造函数
        /// </summary>
        public Run()
        {
            usb = new Usb(Global.VID, Global.PID);
            // Passing the same Usb means SendCmd's transfers and this class's stop and version
            // commands share one device handle.
            sendCmd = new SendCmd(usb);
        }

        /// <summary>
        /// 检测是否有通讯设备接入
        /// </summary>
        /// <returns>bool,是否有通讯设备接入</returns>
        public bool CheckDeviceConnect()
        {
            return usb.CheckDeviceConnect();
        }

        




        /// <summary>
        /// 下载加密内容
        /// </summary>
        public void DownloadEncrypt()
        {
            // When no writer is present this logs "not found" and returns before StartUsb is ever
            // called.
            if (!CheckDeviceConnectState()) return;

            E_ERROR_TYPE errType = StartDownloadEncrypt();
            // Does nothing on NO_ERROR; otherwise it sends the fail-mode stop and logs the error.
            ProcessErrorMessage(errType);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Destroy()
        {
            usb.Destroy();
        }

        #region 错误信息处理函数及读取设备信息函数
        /// <summary>
        /// 提取文件中保存的版本信息
        /// </summary>
        /// <returns></returns>
        private string GetFileAppVer()
        {
            // Stays empty when the writer type is not listed or the file is too short. Because
            // GetVerFromCode always returns text starting with " V", an empty value never equals a
            // read version, so the mismatch message is shown.
            string appVer = "";
            byte[] fileContent;
            int ver_begin_addr;

            // Depends on Global.WriterHardwareVer, so it must run after SendReadVersionCmd has
            // filled that field.
            fileContent = Global.GetHardwareFileCode(Global.WriterHardwareVer, 1);


            if (Global.TarWriterType == WriterType.BELMETOV8)
            {
                // For this type, hardware revision 2 and up keeps the version at 0xD8, while
                // revision 0 or 1 keeps it at 0x4008.
                ver_begin_addr = (Global.WriterHardwareVer > 1) ? 0xD8 : 0x4008;
            }
            else  if (Global.TarWriterType == WriterType.BELMETOV8_PRO)
            {
                ver_begin_addr = 0xD8;
            }
            else if (Global.TarWriterType == WriterType.TALDAREN_ICE8_PRO)
            {
                ver_begin_addr = 0xD8;
            }
            else if (Global.TarWriterType == WriterType.BELMETO_LITE)
            {
                ver_begin_addr = (Global.WriterHardwareVer > 1) ? 0xD8 : 0x808;
            }
            else
            {
                return appVer;
            }

            // GetVerFromCode reads addr through addr+3. For addr 0xD8 (216) the file must hold
            // more than 220 bytes.
            if (fileContent.Count() > ver_begin_addr + 4)
            {
                return GetVerFromCode(fileContent, ver_begin_addr);
            }
            
            return appVer;
        }

        /// <summary>
        /// 获取烧写器版本号信息
        /// </summary>
        public void GetWriterBsicInfo()
        {
            string feileAppVer;

            string msg = WriterStrings.WriterBsicInfoMsg1;
            string msg1 = WriterStrings.WriterBsicInfoMsg2;
            string msg2 = WriterStrings.WriterBsicInfoMsg3;

            usb.StartUsb();
            // The version read fills Global.WriterAppVersion, WriterHardwareVer and WriterId; the
            // lines below all use them.
            if (SendReadVersionCmd())
            {
                feileAppVer = GetFileAppVer();

                FrmOutput.Instance.LogAppend(WriterStrings.WriterConnected, System.Drawing.Color.Black);
                FrmOutput.Instance.LogAppend(WriterStrings.WriterVersion + Global.WriterAppVersion, System.Drawing.Color.Black);
                FrmOutput.Instance.LogAppend(WriterStrings.WriterID + Global.WriterId, System.Drawing.Color.Black);

                // Cleared first so that a match from an earlier check does not survive a later
                // mismatch.
                Global.WriterFirmMatch = false;
                if (feileAppVer != Global.WriterAppVersion)
                {
                    // The message lists the device's version first and the file's version second.
                    Global.ShowMessage(msg+"\r\n"+msg1
                        + Global.WriterAppVersion + "\r\n" + msg2 + feileAppVer);
                }
                else
                {
                    Global.WriterFirmMatch = true;
                }
            }
            else
            {
                FrmOutput.Instance.LogAppend(WriterStrings.ErrorReadingVersionNumber, System.Drawing.Color.Red);
                // A failed version read still ends with a fail-mode stop, so the device is not
                // left mid-session.
                SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_FAIL_MODE);
            }
        }

        /// <summary>
        /// 下载加密文件
        /// </summary>
        /// <returns>E_ERROR_TYPE,返回错误类型</returns>
        private E_ERROR_TYPE StartDownloadEncrypt()
        {
            E_ERROR_TYPE err = E_ERROR_TYPE.NO_ERROR;
            usb.StartUsb();

            FrmOutput.Instance.LogAppend(WriterStrings.Downloading, System.Drawing.Color.Black);

            //发送加密文件
            err = sendCmd.SendEncryptFile();
            // Early returns skip the stop command here; ProcessErrorMessage sends the fail-mode
            // stop instead.
            if (err != E_ERROR_TYPE.NO_ERROR) return err;

            //发送校验命令
            err = sendCmd.SendVerifyEncrypt();
            if (err != E_ERROR_TYPE.NO_ERROR) return err;
            else FrmOutput.Instance.LogAppend(WriterStrings.DownloadOK, System.Drawing.Color.Black); Application.DoEvents();

            //中断USB
            SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_OK_MODE);
            // Releases the handle after the OK stop; the next flow reopens it through StartUsb.
            Destroy();
            return E_ERROR_TYPE.NO_ERROR;
        }

        /// <summary>
        /// 错误信息处理
        /// </summary>
        /// <param name="errType">错误类型</param>
        private void ProcessErrorMessage(E_ERROR_TYPE errType)
        {
            // Success sends nothing more, because StartDownloadEncrypt already sent the OK stop.
            if (errType == E_ERROR_TYPE.NO_ERROR || sendCmd == null) return;

            // The fail stop goes out for every error type, including those that log nothing below.
            SendStopDeviceCmd(E_STOP_DEVICE_MODE.ALL_FAIL_MODE);

            switch (errType)
            {
                case E_ERROR_TYPE.ERROR_DISCONNECT:
                    // The empty argument fills the placeholder in the localized "not found" text.
                    FrmOutput.Instance.LogAppend(string.Format(WriterStrings.WriterForMCUNotFound, ""), System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_MCU_TYPE:
                    FrmOutput.Instance.LogAppend(WriterStrings.MCUTypeError, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_BLANK:
                    FrmOutput.Instance.LogAppend(WriterStrings.EraseFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_SEND_DATA:
                    FrmOutput.Instance.LogAppend(WriterStrings.ProgramFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_SEND_EEDATA:
                    FrmOutput.Instance.LogAppend(WriterStrings.WriteEedataFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_READ_EEDATA:
                    FrmOutput.Instance.LogAppend(WriterStrings.ReadEedataFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_SEND_CONFIG:
                    FrmOutput.Instance.LogAppend(WriterStrings.ConfigFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_NO_MCU:
                    FrmOutput.Instance.LogAppend(WriterStrings.MCUConnectFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_VERIFY:
                    FrmOutput.Instance.LogAppend(WriterStrings.VerifyFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_READ_DATA:
                    FrmOutput.Instance.LogAppend(WriterStrings.ReadFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_DOWNLOAD_VERIFY:
                    FrmOutput.Instance.LogAppend(WriterStrings.DownloadVerifyFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_DOWNLOAD_INFO:
                    FrmOutput.Instance.LogAppend(WriterStrings.DownloadInfoFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_DOWNLOAD_ROM:
                    FrmOutput.Instance.LogAppend(WriterStrings.DownloadROMFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_DOWNLOAD_CONFIG:
                    FrmOutput.Instance.LogAppend(WriterStrings.DownloadCONFIGFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_DOWNLOAD_EE:
                    FrmOutput.Instance.LogAppend(WriterStrings.DownloadEEDATAFail, System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_WORNG_WRITERID:
                    FrmOutput.Instance.LogAppend("错误的烧写器ID号", System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_DUPLICATE_DOWNLOAD:
                    FrmOutput.Instance.LogAppend("重复下载同一文件", System.Drawing.Color.Red);
                    break;
                case E_ERROR_TYPE.ERROR_DOWNLOAD_ENCRYPT:
                    FrmOutput.Instance.LogAppend("下载加密文件错误", System.Drawing.Color.Red);
                    break;
                // These two send the stop but write no log line.
                case E_ERROR_TYPE.ERROR_READ_CONFIG:
                case E_ERROR_TYPE.ERROR_PROTOCOL:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 发送中断命令
        /// </summary>
        /// <param name="type"></param>
        private void SendStopDeviceCmd(E_STOP_DEVICE_MODE type)
        {
            // The buffer starts zeroed, so bytes past the declared length go out as zero.
            Byte[] spData = new Byte[Global.MAX_OUTPUT_DATA_LEN];

            // The length 3 counts the length byte, the command and the mode byte.
            spData[0] = 3;
            spData[1] = Global.CMD_END_WORK;

            if (type == E_STOP_DEVICE_MODE.ALL_FAIL_MODE)
            {
                // The mode byte repeats the command code for fail and uses code + 1 for success.
                spData[2] = Global.CMD_END_WORK;
            }
            else
            {
                spData[2] = (byte)(Global.CMD_END_WORK + 1);
            }

            usb.UsbSetProtocol(ref spData);
            usb.WriteReport(spData);

            // The reply is read but not examined.
            usb.ReadReport();
        }

       

        /// <summary>
        /// 从代码中提取版本号
        /// </summary>
        /// <param name="code">代码</param>
        /// <param name="startaddr">起始地址</param>
        /// <returns>string,版本号</returns>
        private string GetVerFromCode(byte[] code, int startaddr)
        {
            // The value is little-endian: the low byte is at startaddr. It packs day = ver % 31,
            // month = ver / 31 % 12 and year = ver / 31 / 12. For ver = 1000: 1000 / 31 = 32
            // remainder 8, so year = 2, month index = 8, day = 8, giving "020908".
            int ver = code[startaddr + 1] * 256 + code[startaddr];
            uint iDay = (uint)ver % 31;
            uint iMon = (uint)ver / 31;
            uint iYear = iMon / 12;
            iMon = iMon % 12;

            // A zero day rolls back to day 31 of the previous month. For ver = 62, day 0 with
            // month index 2 becomes day 31 with month index 1, giving "000231".
            if (iDay == 0)
            {
                if (iMon == 0)
                {
                    iDay = 31;
                    iMon = 11;
                    iYear--;
                }
                else
                {
                    iDay = 31;
                    iMon--;
                }
            }

            // Each part is two digits; the month is stored zero-based, hence the + 1.
            string ret = iYear.ToString("D2");
            ret += (iMon + 1).ToString("D2");
            ret += iDay.ToString("D2");

            // Byte startaddr+3 is the major number and startaddr+2 the two-digit minor. With 1 and
            // 2 the result is " V1.02-020908", including the leading space.
            return string.Format(" V{0}.{1}-{2}", code[startaddr + 3].ToString(), code[startaddr + 2].ToString("D2"), ret);
        }

        /// <summary>
        /// 发送读版本号命令
        /// </summary>
        /// <returns>bool,读取是否成功：成功：true，失败：false</returns>
        private bool SendReadVersionCmd()
        {
            bool bRet = false;
            Byte[] spData = new Byte[Global.MAX_OUTPUT_DATA_LEN];
            Byte[] accData;

            spData[0] = 2;
            spData[1] = Global.CMD_READ_VERSION;

            usb.UsbSetProtocol(ref spData);
            usb.WriteReport(spData);
            Byte[] data = usb.ReadReport();
            accData = data;

            // accData is passed by ref, so the parsing below reads whatever array UsbCheckProtocol
            // leaves in it.
            if (data != null && usb.UsbCheckProtocol(ref accData))
            {
                // Only a reply whose byte 1 echoes CMD_READ_VERSION is parsed; anything else
                // returns false.
                if (accData[1] == Global.CMD_READ_VERSION)
                {
                    // Reply layout: app version at 22, boot version at 18, hardware revision as a
                    // little-endian int at 26–29, writer ID as a little-endian int at 2–5.
                    Global.WriterAppVersion = GetVerFromCode(accData, 22);
                    Global.WriterHardwareVer = (accData[29] << 24) + (accData[28] << 16) + (accData[27] << 8) + (accData[26]);
                    Global.WriterBootVersion = GetVerFromCode(accData, 18);

                    // The ID is padded to eight digits. For example, bytes 2–5 = 0x39, 0x30, 0, 0
                    // give 12345, which becomes "00012345".
                    Global.WriterId = ((accData[5] << 24) + (accData[4] << 16) + (accData[3] << 8) + (accData[2])).ToString("D8");
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// 检查烧写器是否与电脑连接
        /// </summary>
        /// <returns>true：已经连接， false：没有连接</returns>
        private bool CheckDeviceConnectState()
        {
            bool blRet = true;

            // This only checks presence; it does not open the device.
            if (!usb.CheckDeviceConnect())
            {
                FrmOutput.Instance.LogAppend(string.Format(WriterStrings.WriterForMCUNotFound, ""), System.Drawing.Color.Red);
                blRet = false;
            }

            return blRet;
        }
        #endregion

    }
}
