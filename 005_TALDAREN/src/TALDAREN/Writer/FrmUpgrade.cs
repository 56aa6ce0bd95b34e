/*
 * Flashes a USB HID device from a Windows Forms window: a program image, a font image and
 * wafer-bin data, while it shows connection state, device and file versions, a progress bar and a
 * log. A 500 ms timer polls the connection on the UI thread. On each new connection it reads
 * version info, which sets the hardware-version and boot-version fields; these fields choose which
 * program file and checksum layout are used. Each upgrade button starts a worker thread, guarded
 * by two busy flags. The program path writes the image in 2 KiB pages, verifies its checksum and
 * polls until the boot version reaches IMAGE_UPGRADE_VER. It then sends changed wafer-bin entries,
 * verifies them, writes a version block and leaves upgrade mode. Workers report back through
 * SetPosMsg and similar helpers, which marshal to the UI thread with Invoke.
 */
using TALDAREN.USBHid.Core;
using TALDAREN.Writer.UsbCommunicate;
using TALDAREN.Writer.WaferBinData;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System;
using System.Text;
using System.Timers;

namespace TALDAREN.Writer
{
    public class FrmUpgrade : Form
    {
        /// <summary>
        /// When the device reports this boot version, UpgradeProgramThread skips the program image
        /// and goes straight to wafer-bin data. After an image is written, UpgradeProgramFile polls
        /// until this value appears.
        /// </summary>
        private const UInt16 IMAGE_UPGRADE_VER = 0x0119;
        /// <summary>
        /// Bounds the device-query loop in UpgradeWaferBinData; that method's per-entry progress
        /// step also divides by the literal 50.
        /// </summary>
        private const byte MAX_IMAGE_COUNT = 50; //最大图片个数

        /// <summary>
        /// Created in SetDeviceConnetcTimer; stopped and disposed in Dispose.
        /// </summary>
        private System.Timers.Timer _devConnectTimer; //设备状态检查timer

        /// <summary>
        /// 0xFFFFFFFF marks "not read yet" and is restored on load and on disconnect.
        /// GetHardwareVersion sets it from device bytes 18–21, and the older reply layout sets it
        /// to 0. Values 0–1 select ProgDataFile with CRC32; values 2–3 select ProgDataFile2 with
        /// CRC16.
        /// </summary>
        private ulong _hardware_version = 0xFFFFFFFF;  //设备的硬件版本
        /// <summary>
        /// Set by ReadBootVersion and GetHardwareVersion. A failed or short read leaves the
        /// previous value, so polling loops keep comparing against the last known version.
        /// </summary>
        private UInt16 _bootVer;                       //BootLoader版本号
        /// <summary>
        /// Packed little-endian from the file's four version bytes. In multi-file mode the last
        /// valid file in map order wins. It stays 0 if no valid file was parsed, and
        /// UpgradeWaferBinData writes it to the device.
        /// </summary>
        private UInt32 _fileAppVer;                    //升级文件的代码版本

        /// <summary>
        /// Cleared after the first successful version read and set again on disconnect, so versions
        /// are re-read once per reconnection.
        /// </summary>
        private bool _firstLoad = true;                //第一次设备连接
        /// <summary>
        /// These flags are plain fields shared between the UI thread, which sets them and reads
        /// them in the click handlers and the timer, and the worker threads, which clear them when
        /// they finish.
        /// </summary>
        private bool _upgradingProgram = false;        //是否正在升级代码
        private bool _upgradingFont = false;           //是否正在升级字库

        /// <summary>
        /// Sent unchanged with a WriteCodeBuffer command after all program pages, in both the
        /// single-file and the multi-file paths.
        /// </summary>
        private static byte[] UpgradeCode = new byte[]
        {
            0x99, 0x66, 0xAA, 0x55, 0xEF, 0xBE, 0xAD, 0xDE,
            0x44, 0x33, 0x22, 0x11, 0x23, 0x01, 0xEF, 0xCD,
            0xF4, 0x86, 0x94, 0x52, 0x10, 0x96, 0xA2, 0x70,
            0xB0, 0xF8, 0xB1, 0xD8, 0x4E, 0x43, 0xAD, 0x95
        };

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox gpUpgrade;
        private System.Windows.Forms.Button btnProgUpgrade;
        private System.Windows.Forms.Button btnFontUpgrade;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label lbConnect;
        private System.Windows.Forms.ListBox lbLog;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbVersion;
        private System.Windows.Forms.Label lbHardwareVersion;
        private System.Windows.Forms.Label lbFileVersion;

        /// <summary>
        /// Builds the controls only; the connection timer starts in FrmUpgrade_Load.
        /// </summary>
        public FrmUpgrade()
        {
            InitializeComponent();
        }

        private void FrmUpgrade_Load(object sender, EventArgs e)
        {
            // The timer starts before the labels are reset, but because its events run on the UI
            // thread they cannot interleave with the rest of this handler.
            SetDeviceConnetcTimer();

            // Resets to "unknown", so UpdateFileVersionInfo matches no case and the file label
            // stays empty until a device has been read.
            _hardware_version = 0xFFFFFFFF;
            lbFileVersion.Text = "";
            // Multi-file mode has no font upgrade. The program button moves to an X equal to the
            // group box's X plus a third of its width.
            if (Global.IsMultiFileUpgrade)
            {
                btnFontUpgrade.Visible = false;
                btnProgUpgrade.Location = new Point((gpUpgrade.Location.X + (gpUpgrade.Width / 3)), btnProgUpgrade.Location.Y);
                UpdateFileVersionInfoFromMultiFile();
            }
            else
            {
                UpdateFileVersionInfo();
            }

            // Shows the disconnected state; the first timer tick corrects it within about 500 ms.
            SetDeviceStatus(false);
            UpdateWriterVersionInfo("", "");
        }

        private void btnFontUpgrade_Click(object sender, EventArgs e)
        {
            // Ignores clicks while a font or program upgrade is running.
            if (_upgradingProgram || _upgradingFont)
                return;
            // The flag is set on the UI thread before the worker exists, so a second click that
            // arrives before the thread runs is still rejected.
            _upgradingFont = true;
            SetPosMsg(0, WriterStrings.FontUpgrade);
            Thread t = new Thread(FontUpgrade);
            // Copies the UI thread's cultures so that WriterStrings lookups and formatting on the
            // worker thread match the window.
            t.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            t.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            t.Start();
        }

        /// <summary>
        /// Runs on a worker thread. It decrypts the font file, writes it page by page through
        /// WritePage, maps progress into 30–100 and clears _upgradingFont on every exit path.
        /// </summary>
        private void FontUpgrade()
        {
            // Larger than one page; it is resized to each page's exact length before sending.
            byte[] readBuffer = new byte[65536 + 1024];
            byte page = 0;
            int index = 0;
            int progress = 0;
            byte[] FontData = Global.DESDecrypt(Global.FontDataFile);

            SetPosMsg(30, ""); //the process to write the font is 30%~100%

            // Font data goes in 64 KiB pages numbered from 0; the last page holds the remainder.
            // Empty data (a file that can't be decrypted) is refused.
            if (FontData.Length == 0)
            {
                SetPosMsg(0, WriterStrings.OuputFontUpgradeFail);
                _upgradingFont = false;
                return;
            }
            while (FontData.Length > index)
            {
                // Example: 150000 bytes give pages of 65536, 65536 and 18928 bytes, numbered 0, 1
                // and 2.
                if ((FontData.Length - index) > 65536)
                {
                    Array.ConstrainedCopy(FontData, index, readBuffer, 0, 65536);
                    // Array.Resize makes a new array of the exact length, so WritePage receives
                    // only this page's bytes. Later pages are never larger than 65536 bytes, so
                    // later copies still fit.
                    Array.Resize(ref readBuffer, 65536);
                    index = index + 65536;
                }
                else
                {
                    Array.ConstrainedCopy(FontData, index, readBuffer, 0, FontData.Length - index);
                    Array.Resize(ref readBuffer, FontData.Length - index);
                    index = index + FontData.Length - index;
                }
                // Post-increment: the first page sent is 0. A failure shows a message box from
                // this worker thread and stops the upgrade.
                if (!WritePage(readBuffer, page++))
                {
                    MessageBox.Show(WriterStrings.UpgradeError, WriterStrings.UpgradeError, MessageBoxButtons.OK);
                    SetPosMsg(0, WriterStrings.OuputFontUpgradeFail);
                    _upgradingFont = false;
                    return;
                }
                // Integer percent of bytes sent. For 150000 bytes it gives 43, 87 and 100; any
                // value below 30 is raised to 30 to stay in this phase's range.
                progress = index * 100 / FontData.Length;
                progress = progress < 30 ? 30 : progress;
                SetPosMsg(progress, "");
            }

            SetPosMsg(100, WriterStrings.OuputFontUpgradeSuccess);
            _upgradingFont = false;
        }

        /// <summary>
        /// Opens the upgrade HID device again for every page. An open failure logs NotConnected and
        /// returns false; a command failure returns false without logging.
        /// </summary>
        private bool WritePage(byte[] buffer, byte page)
        {
            if (0 != NativeMethods.OpenHid(Global.UpgradeVID, Global.UpgradePID))
            {
                SetPosMsg(0, WriterStrings.NotConnected);
                return false;
            }
            // cmd enter write pagr address
            CommandUpgradeFont cmd = new CommandUpgradeFont();
            if (!cmd.ExecuteCommand(page)) return false;

            // cmd write buff
            if (!cmd.ExecuteCommand(buffer, page, 0x00)) return false;

            return true;
        }

        /// <summary>
        /// Same guard as the font button: only one upgrade of either kind runs at a time.
        /// </summary>
        private void btnProgUpgrade_Click(object sender, EventArgs e)
        {
            // Ignores repeat clicks while a program or font upgrade is running.
            if (_upgradingProgram || _upgradingFont)
                return;
            _upgradingProgram = true;
            SetPosMsg(0, WriterStrings.ProgramUpgrade);
            Thread t = new Thread(UpgradeProgramThread);
            t.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            t.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            t.Start();
        }

        /// <summary>
        /// Runs on a worker thread. If the device already reports IMAGE_UPGRADE_VER, only wafer-bin
        /// data is sent, mapped to 50–100. Otherwise the program image takes 0–50 and must succeed
        /// before wafer-bin data is sent.
        /// </summary>
        private void UpgradeProgramThread()
        {
            bool result = false;
            ReadBootVersion();

            if (_bootVer == IMAGE_UPGRADE_VER)
            {
                result = UpgradeWaferBinData(50, 100);
            }
            else if (UpgradeProgramFile(0, 50) && UpgradeWaferBinData(50, 100))
            {
                result = true;
            }

            if (result)
                SetPosMsg(100, WriterStrings.ProgramUpgradeSucceeded);
            else
                SetPosMsg(0, WriterStrings.ProgramUpgradeError);
            // Cleared only after the final message. While it is true the timer does not reset
            // version state, even if the device drops off during re-enumeration.
            _upgradingProgram = false;
        }

        /// <summary>
        /// Tries the write-and-poll cycle at most twice. It succeeds once the device reports
        /// IMAGE_UPGRADE_VER, and a write failure on either attempt returns false at once.
        /// </summary>
        private bool UpgradeProgramFile(double minProgress, double maxProgress)
        {
            for (int i = 0; i < 2; i++)
            {
                // On the second attempt min equals max, so that attempt's progress stays pinned at
                // maxProgress, for example at 50.
                if (i > 0)
                    minProgress = maxProgress;

                SetPosMsg(minProgress, "");
                if (Global.IsMultiFileUpgrade)
                {
                    if (!ProgramUpgradeFromMultiFile(minProgress, maxProgress))
                        return false;
                }
                else
                {
                    if (!ProgramUpgradeFromSingleFile(minProgress, maxProgress))
                        return false;
                }

                // Polls up to 50 times at 100 ms intervals, about 5 seconds, for the device to
                // report the expected boot version.
                for (byte j = 0; j < 50; j++)
                {
                    ReadBootVersion();
                    if (_bootVer == IMAGE_UPGRADE_VER)
                        break;

                    Thread.Sleep(100);
                }

                if (_bootVer == IMAGE_UPGRADE_VER)
                    break;
            }

            // If both attempts wrote without error but the version never appeared, the result is
            // false.
            return _bootVer == IMAGE_UPGRADE_VER;
        }

        /// <summary>
        /// 下载WaferBinData
        /// </summary>
        private bool UpgradeWaferBinData(double minProgress, double maxProgress)
        {
            // Sends wafer-bin data to page 2. It pushes only the entries whose CRC on the device
            // differs from the local one, checks the device's list, writes the full data stream
            // and a version block, then leaves upgrade mode.
            if (0 != NativeMethods.OpenHid(Global.UpgradeVID, Global.UpgradePID))
            {
                SetPosMsg(0, WriterStrings.NotConnected);
                return false;
            }

            SetPosMsg(minProgress, "");

            // Budget in percent of the range: 5 for page select, 70 for entries, 5 for verify, 10
            // for the stream and 5 for the version block. For a 50–100 range, step is 0.5.
            double step = (maxProgress - minProgress) / 100.0d;
            double position = minProgress;

            // cmd1 keeps this page for the stream write and the version write below.
            byte page = 2;

            //4.2 enter write waferBin data address
            var cmd1 = new CommandUpgradeFont();
            if (!cmd1.ExecuteCommand(page))
                return false;

            position += step * 5;
            SetPosMsg(position, "");

            //4.3
            var cmdWriteWaferBinData = new CommandSetWaferBinData();
            var cmdWriteWaferBinDataInfo = new CommadWriteWaferBinDataInfo();
            // Each of the up to 50 device entries advances 70/50 percent; with step 0.5, info_step
            // is 0.7.
            double info_step = step * 70 / 50.0d;
            for (int i = 0; i < MAX_IMAGE_COUNT; i++)
            {
                CommandReadWaferBinInfo readWaferInfoCmd = new CommandReadWaferBinInfo();
                // Each iteration sends a fresh query and reads SeriesId and CRC from the reply. A
                // failed query aborts the whole upgrade.
                if (!readWaferInfoCmd.ExecuteCommand())
                    return false;

                // A SeriesId of 0 ends the loop before MAX_IMAGE_COUNT iterations.
                if (readWaferInfoCmd.SeriesId == 0)
                    break;

                // Takes the first local key entry with the same SeriesId. Device entries with no
                // local match are skipped without sending anything.
                WaferKeyDataBase waferKeyData = Global.WaferDataProcessor.WaferKeyDatas.Where(it => it.SeriesId == readWaferInfoCmd.SeriesId).FirstOrDefault();

                // Data is re-sent only when a local entry exists and its CRC16 differs from the
                // device's CRC.
                if (waferKeyData != null && readWaferInfoCmd.CRC != waferKeyData.CRC16)
                {
                    WaferBinDataBase readData = new WaferBinDataBase();
                    if (Global.WaferDataProcessor.GetWaferBinDataByFileIndex(waferKeyData.FileIndex, readData) != 0)
                        return false;
                    if (!cmdWriteWaferBinData.ExecuteCommand(readData.WaferBinDatas))
                        return false;
                    // The size is cast to UInt16, so any size above 65535 is truncated to its low
                    // 16 bits.
                    if (!cmdWriteWaferBinDataInfo.ExecuteCommand(0xAA, 0, (UInt16)readData.WaferBinDataSize))
                        return false;
                }
                position += info_step;
                SetPosMsg(position < maxProgress ? position : maxProgress, "");
            }
            // Progress is set to min + 70% whatever the loop reached. For 50–100, the loop can
            // reach 87.5, yet position becomes 85.
            position = minProgress + step * 70;
            SetPosMsg(position, "");

            //4.4 验证 ImageInfo
            if (!VerifyImageInfo())
                return false;
            position += step * 5;
            SetPosMsg(position, "");

            //4.5
            byte[] waferBinDatas = Global.WaferDataProcessor.GetWaferBinDataStream(Global.GetCRC16L_1021_FFFF_0000_Type2);
            // The stream is built with the CRC16 routine passed in as a delegate. It is sent with
            // 256 as the third argument; the version block below uses 0.
            if (!cmd1.ExecuteCommand(waferBinDatas, page, 256))
            {
                return false;
            }
            position += step * 10;
            SetPosMsg(position, "");

            //4.6 写代码版本
            byte[] appVer = new byte[20];
            // Little-endian: a _fileAppVer of 0x01020304 becomes 04 03 02 01 in bytes 0–3.
            appVer[0] = (byte)_fileAppVer;
            appVer[1] = (byte)(_fileAppVer >> 8);
            appVer[2] = (byte)(_fileAppVer >> 16);
            appVer[3] = (byte)(_fileAppVer >> 24);

            // Bytes 4–15 are filled with 0xFF and bytes 16–19 hold fixed marker bytes, for 20
            // bytes in all.
            for (int i = 4; i < 16; i++)
                appVer[i] = 0xFF;
            appVer[16] = 0x99;
            appVer[17] = 0x66;
            appVer[18] = 0xAA;
            appVer[19] = 0x55;

            if (true != cmd1.ExecuteCommand(appVer, page, 0))
                return false;
            position += step * 5;
            SetPosMsg(position, "");

            //4.7 退出升级模式
            var commandWriteExitUpgradeMode = new CommandWriteExitUpgradeMode();
            // The result is not checked, so the method returns true once the version block has
            // been written.
            commandWriteExitUpgradeMode.ExecuteCommand();

            SetPosMsg(maxProgress, "");
            return true;
        }

        /// <summary>
        /// Writes every file in UpgradeCodeFileMap through ProgramUpgrade, each in its own slice of
        /// 90% of the range. It then sends UpgradeCode and leaves upgrade mode.
        /// </summary>
        private bool ProgramUpgradeFromMultiFile(double minProgress, double maxProgress)
        {
            double step = (maxProgress - minProgress) / 100.0d;
            double position = minProgress;
            // Example: range 0–50 with 3 files gives a step of 0.5 and a slice of 15 per file, so
            // the slices are 0–15, 15–30 and 30–45.
            double info_step = step * 90 / (double)(Global.UpgradeCodeFileMap.Keys.Count);

            // Files are written in the dictionary's enumeration order, and the first failure stops
            // the remaining files.
            foreach (var item in Global.UpgradeCodeFileMap)
            {
                if (!ProgramUpgrade(item.Value, position, position + info_step))
                    return false;
                position += info_step;
                SetPosMsg(position < maxProgress ? position : maxProgress, "");
            }

            commandWriteCodePage cmd;
            cmd = new commandWriteCodePage(TALDARENCommandType.WriteCodeBuffer);
            // Sent only after every image has been written and verified; a failure here returns
            // false before the exit command.
            if (!cmd.ExecuteCommand(UpgradeCode)) return false;
            position += step * 5;
            SetPosMsg(position < maxProgress ? position : maxProgress, "");

            CommandWriteExitUpgradeMode commandWriteExitUpgradeMode = new CommandWriteExitUpgradeMode();
            // The exit result is ignored, as in the other paths.
            commandWriteExitUpgradeMode.ExecuteCommand();
            SetPosMsg(maxProgress, "");

            return true;
        }

        /// <summary>
        /// Chooses the image and checksum layout from _hardware_version, writes it into the first
        /// 90% of the range, then sends UpgradeCode and leaves upgrade mode.
        /// </summary>
        private bool ProgramUpgradeFromSingleFile(double minProgress, double maxProgress)
        {
            double step = (maxProgress - minProgress) / 100.0d;
            double position = minProgress;

            // 0–1 use ProgDataFile with the CRC32 header at 0x4000; 2–3 use ProgDataFile2 with the
            // CRC16 header at 208.
            switch (_hardware_version)
            {
                case 0:
                case 1:
                    if (!ProgramUpgrade1(Global.ProgDataFile, position, position + step * 90))
                        return false;
                    break;
                case 2:
                case 3:
                    if (!ProgramUpgrade(Global.ProgDataFile2, position, position + step * 90))
                        return false;
                    break;
                // For any other value, including the unread 0xFFFFFFFF, no image is written, but
                // UpgradeCode and the exit command are still sent.
                default:
                    break;
            }
            position += step * 90;
            SetPosMsg(position < maxProgress ? position : maxProgress, "");

            commandWriteCodePage cmd;
            cmd = new commandWriteCodePage(TALDARENCommandType.WriteCodeBuffer);
            if (!cmd.ExecuteCommand(UpgradeCode)) return false;
            position += step * 5;
            SetPosMsg(position < maxProgress ? position : maxProgress, "");

            CommandWriteExitUpgradeMode commandWriteExitUpgradeMode = new CommandWriteExitUpgradeMode();
            commandWriteExitUpgradeMode.ExecuteCommand();
            SetPosMsg(maxProgress, "");

            return true;
        }

        /// <summary>
        /// Program image path with a CRC16 header. It pads the decrypted file, embeds the checksum
        /// and length, locks, writes 2 KiB pages from page 16, locks with 0xA5 and asks the device
        /// to confirm the checksum.
        /// </summary>
        private bool ProgramUpgrade(string fileName, double minProgress, double maxProgress)
        {
            if (0 != NativeMethods.OpenHid(Global.UpgradeVID, Global.UpgradePID))
            {
                SetPosMsg(0, WriterStrings.NotConnected);
                return false;
            }

            // A List is used so that padding bytes can be appended.
            List<byte> buff = new List<byte>(Global.DESDecrypt(fileName));

            //计算crc
            int addPage = 4 - buff.Count % 4;
            // Pads to a multiple of 4 with 0xFF. A count of 1001 gives 1001 % 4 = 1, so 3 bytes
            // are added and the count becomes 1004; a count already divisible by 4 gives addPage 4
            // and is not padded.
            if ((addPage > 0) && (addPage < 4))
            {
                for (int i = 0; i < addPage; i++)
                    buff.Add(0xFF);
            }
            // The header needs bytes 208–215, so shorter files are refused.
            if (buff.Count < 216)
                return false;
            // The header bytes are zeroed before the CRC is computed, so the stored values are not
            // part of their own checksum.
            for (int i = 0; i < 8; i++)
                buff[208 + i] = 0;

            // The CRC and the length cover the padded buffer, which is exactly what gets written.
            UInt32 ckValue = Global.GetCRC16L_1021_FFFF_0000_Type2(buff);
            UInt32 ckLen = (UInt32)(buff.Count);

            // Little-endian: CRC in bytes 208–211, padded length in bytes 212–215.
            buff[208] = (byte)ckValue;
            buff[209] = (byte)(ckValue >> 8);
            buff[210] = (byte)(ckValue >> 16);
            buff[211] = (byte)(ckValue >> 24);
            buff[212] = (byte)ckLen;
            buff[213] = (byte)(ckLen >> 8);
            buff[214] = (byte)(ckLen >> 16);
            buff[215] = (byte)(ckLen >> 24);

            // Starts at 3 KiB and is resized to each chunk's exact length, at most 2048 bytes.
            byte[] readBuffer = new byte[3 * 1024];
            // Pages count up from 16 in a byte, so numbering wraps after page 255.
            byte page = 16;
            int index = 0;

            double position = minProgress;
            double step = (maxProgress - minProgress) / 100.0d;

            CommandWriteCodeLock cmdLock = new CommandWriteCodeLock();
            // The lock command with 90 must succeed before any page is written; it accounts for
            // the first 20% of the range.
            if (!cmdLock.ExecuteCommand(90))
                return false;

            position += 20 * step;
            SetPosMsg(position < maxProgress ? position : maxProgress, "");

            // Pages share 60% of the range. A 5000-byte file gives 5000 / 2048 + 1 = 3 chunks of
            // 2048, 2048 and 904 bytes.
            double info_step = 60 * step / (buff.Count / 2048 + 1);

            while (buff.Count > index)
            {
                if ((buff.Count - index) > (2 * 1024))
                {
                    // ToArray copies the whole list on every chunk; the copy then takes 2048 bytes
                    // from index.
                    Array.ConstrainedCopy(buff.ToArray(), index, readBuffer, 0, 2 * 1024);
                    Array.Resize(ref readBuffer, 2 * 1024);
                    index = index + 2 * 1024;
                }
                else
                {
                    Array.ConstrainedCopy(buff.ToArray(), index, readBuffer, 0, buff.Count - index);
                    Array.Resize(ref readBuffer, buff.Count - index);
                    index = index + buff.Count - index;
                }

                // A page failure shows a message box from the worker thread and ends this file's
                // upgrade.
                if (!WriteCodePage(readBuffer, page++))
                {
                    MessageBox.Show(WriterStrings.UpgradeError, WriterStrings.UpgradeError, MessageBoxButtons.OK);
                    return false;
                }

                position += info_step;
                SetPosMsg(position < maxProgress ? position : maxProgress, "");
            }

            //Verify code
            if (!cmdLock.ExecuteCommand(0xA5))
                return false;

            // After the 0xA5 lock command, the device is asked to confirm the CRC16 and length of
            // the padded buffer.
            if (!VerifyCode2(buff))
            {
                MessageBox.Show(WriterStrings.VerificationError, WriterStrings.VerificationError, MessageBoxButtons.OK);
                return false;
            }

            SetPosMsg(maxProgress, "");
            return true;
        }

        /// <summary>
        /// Program image path with a CRC32 header at 0x4000. Unlike ProgramUpgrade, it writes the
        /// decrypted bytes unpadded and only rounds the length recorded in the header.
        /// </summary>
        private bool ProgramUpgrade1(string fileName, double minProgress, double maxProgress)
        {
            double position = minProgress;
            double step = (maxProgress - minProgress) / 100.0d;
            if (0 != NativeMethods.OpenHid(Global.UpgradeVID, Global.UpgradePID))
            {
                SetPosMsg(0, WriterStrings.NotConnected);
                return false;
            }

            byte[] buff = Global.DESDecrypt(fileName);

            //crc check
            if (buff.Length <= 0x4007)
                return false;
            // The file needs more than 0x4007 bytes so that header bytes 0x4000–0x4007 exist. They
            // are zeroed before the CRC32 is computed.
            for (int i = 0; i < 8; i++)
                buff[0x4000 + i] = 0;

            // The CRC covers the unpadded buffer, with the header bytes zeroed.
            UInt32 ckValue = Global.GetCRC32(buff);
            UInt32 ckLen = (UInt32)buff.Length;
            // The recorded length is rounded up to a multiple of 4 without changing the buffer:
            // 0x5001 bytes record 0x5004.
            int addPage = 4 - buff.Length % 4;
            if ((addPage > 0) && (addPage < 4))
            {
                for (int i = 0; i < addPage; i++)
                    ++ckLen;
            }

            // Little-endian: CRC32 in bytes 0x4000–0x4003, rounded length in bytes 0x4004–0x4007.
            buff[0x4000] = (byte)ckValue;
            buff[0x4001] = (byte)(ckValue >> 8);
            buff[0x4002] = (byte)(ckValue >> 16);
            buff[0x4003] = (byte)(ckValue >> 24);
            buff[0x4004] = (byte)ckLen;
            buff[0x4005] = (byte)(ckLen >> 8);
            buff[0x4006] = (byte)(ckLen >> 16);
            buff[0x4007] = (byte)(ckLen >> 24);

            CommandWriteCodeLock cmdLock = new CommandWriteCodeLock();
            if (!cmdLock.ExecuteCommand(90))
            {
                return false;
            }

            position += 20 * step;
            SetPosMsg(position < maxProgress ? position : maxProgress, "");

            byte[] readBuffer = new byte[3 * 1024];
            byte page = 16;
            int index = 0;

            // Same 60% page share as ProgramUpgrade, computed from the unpadded length.
            double progress_step = 60 * step / (buff.Length / 2048 + 1);
            while (buff.Length > index)
            {
                if ((buff.Length - index) > (2 * 1024))
                {
                    Array.ConstrainedCopy(buff, index, readBuffer, 0, 2 * 1024);
                    Array.Resize(ref readBuffer, 2 * 1024);
                    index = index + 2 * 1024;
                }
                else
                {
                    Array.ConstrainedCopy(buff, index, readBuffer, 0, buff.Length - index);
                    Array.Resize(ref readBuffer, buff.Length - index);
                    index = index + buff.Length - index;
                }
                if (!WriteCodePage(readBuffer, page++))
                {
                    MessageBox.Show(WriterStrings.UpgradeError, WriterStrings.UpgradeError, MessageBoxButtons.OK);
                    return false;
                }
                position += progress_step;
                SetPosMsg(position < maxProgress ? position : maxProgress, "");
            }

            if (!cmdLock.ExecuteCommand(0xA5))
            {
                return false;
            }

            // VerifyCode repeats the same CRC32 and rounded-length calculation, so it matches the
            // header values.
            if (!VerifyCode(buff))
            {
                MessageBox.Show(WriterStrings.VerificationError, WriterStrings.VerificationError, MessageBoxButtons.OK);
                SetPosMsg(0, WriterStrings.ProgramVerificationError);
                return false;
            }

            SetPosMsg(maxProgress, "");
            return true;
        }

        /// <summary>
        /// 验证程序的校验值
        /// </summary>
        private bool VerifyCode2(List<byte> code)
        {
            // Computes the same CRC16 over the same padded list that was written. It does not open
            // the HID device, so it relies on the open done in ProgramUpgrade.
            UInt32 ckValue = Global.GetCRC16L_1021_FFFF_0000_Type2(code);
            int ckLen = code.Count;

            CommandVerifyCodePage cmd = new CommandVerifyCodePage();
            // Sends the length and CRC; a failure returns false.
            if (!cmd.ExecuteCommand(ckLen, ckValue))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 按页写程序页
        /// </summary>
        private bool WriteCodePage(byte[] buffer, byte page)
        {
            // Writes one chunk in four commands: the address command with the page number, the
            // address command with 0, the buffer, then the go command with the page number again.
            if (0 != NativeMethods.OpenHid(Global.UpgradeVID, Global.UpgradePID))
            {
                SetPosMsg(0, WriterStrings.NotConnected);
                return false;
            }

            //writer address
            commandWriteCodePage cmdWriteAddress = new commandWriteCodePage(TALDARENCommandType.WriteCodeAddress);
            if (!cmdWriteAddress.ExecuteCommand(page)) return false;

            if (!cmdWriteAddress.ExecuteCommand((byte)0)) return false;

            //writer buffer
            var cmdWriteBuff = new commandWriteCodePage(TALDARENCommandType.WriteCodeBuffer);
            if (!cmdWriteBuff.ExecuteCommand(buffer)) return false;

            //writer go
            var cmdWriteGo = new commandWriteCodePage(TALDARENCommandType.WriteCodeGo);
            // The go command repeats the page number given to the first address command.
            if (!cmdWriteGo.ExecuteCommand(page)) return false;

            return true;
        }

        /// <summary>
        /// 验证程序的校验值
        /// </summary>
        private bool VerifyCode(byte[] code)
        {
            // CRC32 counterpart of VerifyCode2. It reopens the device and sends the CRC32 and the
            // length rounded up to a multiple of 4.
            if (0 != NativeMethods.OpenHid(Global.UpgradeVID, Global.UpgradePID))
            {
                SetPosMsg(0, WriterStrings.NotConnected);
                return false;
            }

            UInt32 ckValue = Global.GetCRC32(code);
            int ckLen = code.Length;

            // Same rounding as ProgramUpgrade1: a length of 0x5001 becomes 0x5004.
            int addPage = 4 - code.Length % 4;
            if ((addPage > 0) && (addPage < 4))
            {
                for (int i = 0; i < addPage; i++)
                    ++ckLen;
            }

            CommandVerifyCodePage cmdVerifyCodePage = new CommandVerifyCodePage();
            if (!cmdVerifyCodePage.ExecuteCommand(ckLen, ckValue))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 验证图片信息列表
        /// </summary>
        private bool VerifyImageInfo()
        {
            // Reads the device's list and compares CRC16 values with the local key data. Only
            // pairs with the same SeriesId are compared.
            var cmdReadImageInfo = new CommandReadImageInfo4();
            if (!cmdReadImageInfo.ExecuteCommand())
                return false;

            // imgMapPos moves only forward, so each device entry is searched for only after the
            // last local match. Device [A, B] against local [B, A]: A matches at index 1, and B is
            // then never found or checked.
            int imgInfoPos = 0, imgMapPos = 0;

            for (int i = imgInfoPos; i < cmdReadImageInfo.WaferKeyDataList.Count; i++)
            {
                for (int j = imgMapPos; j < Global.WaferDataProcessor.WaferKeyDatas.Count; j++)
                {
                    // The first local entry with the same SeriesId is compared; a different CRC16
                    // fails the whole check.
                    if (cmdReadImageInfo.WaferKeyDataList[i].SeriesId == Global.WaferDataProcessor.WaferKeyDatas[j].SeriesId)
                    {
                        if (cmdReadImageInfo.WaferKeyDataList[i].CRC16 != Global.WaferDataProcessor.WaferKeyDatas[j].CRC16)
                            return false;
                        else
                        {
                            imgMapPos = j + 1;
                            break;
                        }
                    }
                }
            }
            // It also returns true when the lists share no SeriesId.
            return true;
        }

        /// <summary>
        /// Polls every 500 ms, with repeated ticks; the handler itself pauses the timer while it
        /// runs.
        /// </summary>
        private void SetDeviceConnetcTimer()
        {
            _devConnectTimer = new System.Timers.Timer(500);
            _devConnectTimer.Elapsed += OnIsDeviceConnected;
            _devConnectTimer.AutoReset = true;
            _devConnectTimer.Enabled = true;
            // Elapsed is marshalled through this form, so the handler runs on the UI thread and
            // can touch controls directly.
            _devConnectTimer.SynchronizingObject = this;
        }

        private void OnIsDeviceConnected(Object source, ElapsedEventArgs e)
        {
            // Disabled while it works, so a slow version read cannot overlap the next tick.
            _devConnectTimer.Enabled = false;
            if (UsbHidCommunicate.IsConnected(Global.UpgradeVID, Global.UpgradePID))
            {
                // Versions are read only on the first connected tick after a (re)connection.
                SetDeviceStatus(true);
                if (_firstLoad)
                {
                    ReadWriterVersionInfo();
                    _firstLoad = false;
                }
            }
            else if (!_upgradingProgram)
            {
                // Reset only when no program upgrade is running, so device re-enumeration during
                // flashing does not clear the hardware version the program path still needs. A
                // running font upgrade does not prevent this reset.
                SetDeviceStatus(false);
                _hardware_version = 0xFFFFFFFF;

                UpdateWriterVersionInfo("", "");
                if (Global.IsMultiFileUpgrade)
                {
                    UpdateFileVersionInfoFromMultiFile();
                }
                else
                {
                    UpdateFileVersionInfo();
                }

                // The next connected tick reads versions again.
                _firstLoad = true;
            }
            // Re-enabled only while the form is alive, so ticks stop after disposal.
            if (!IsDisposed)
                _devConnectTimer.Enabled = true;
        }

        /// <summary>
        /// Safe to call from any thread: off the UI thread it re-enters itself through a
        /// synchronous Invoke.
        /// </summary>
        private void SetDeviceStatus(bool isConnect)
        {
            if (InvokeRequired)
            {
                Action<bool> action = SetDeviceStatus;
                Invoke(action, new object[] { isConnect });
            }
            else
            {
                if (isConnect)
                {
                    lbConnect.ForeColor = Color.Green;
                    lbConnect.Text = WriterStrings.DeviceConnect;
                }
                else
                {
                    lbConnect.ForeColor = Color.Red;
                    lbConnect.Text = WriterStrings.DeviceDisconnect;
                }
            }
        }

        /// <summary>
        /// Reads the version reply and fills the hardware and version labels. As side effects it
        /// sets _hardware_version and _bootVer, then refreshes the file version, which depends on
        /// the hardware version.
        /// </summary>
        private void ReadWriterVersionInfo()
        {
            if (0 != NativeMethods.OpenHid(Global.UpgradeVID, Global.UpgradePID))
            {
                return;
            }
            UsbCommunicate.CommandReadVersionInfo cmd = new UsbCommunicate.CommandReadVersionInfo();
            if (!cmd.ExecuteCommand())
            {
                return;
            }

            byte[] readDatas = cmd.USBReadDatas;

            int i = 0;
            StringBuilder sb = new StringBuilder(128);
            StringBuilder sb1 = new StringBuilder(128);

            // A first byte above 14 selects the longer layout with ID, hardware, boot and app
            // versions. Otherwise only a serial number is shown and the hardware version is set to
            // 0.
            if (readDatas[0] > 14)
            {
                sb1.Append(GetHardwareVersion(readDatas));

                sb.Append("ID: ");
                // Little-endian ID from bytes 14–17, printed as 8 decimal digits; 0xFFFFFFFF is
                // shown as 00000000.
                UInt32 id = (UInt32)((readDatas[17] << 24) + (readDatas[16] << 16) + (readDatas[15] << 8) + readDatas[14]);

                if (id == 0xFFFFFFFF)
                    id = 0;
                sb.AppendFormat("{0:D8}", id);

                sb.Append(", Version: ");
                if (Global.IsValidVersionInfo(26, 4, readDatas))
                {
                    UInt16 status = (UInt16)(readDatas[26] + (readDatas[27] << 8));
                    // Example: bytes 29 = 1 and 28 = 5 with a 16-bit status of 8000 give 8000 / 31
                    // / 12 = 21, 8000 / 31 % 12 + 1 = 7 and 8000 % 31 = 2, so the text is
                    // "V1.05-210702".
                    sb.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", readDatas[29], readDatas[28],
                        status / 31 / 12, (status / 31) % 12 + 1, status % 31);

                    var tempTextBytes = Global.DESDecrypt(Global.ProgDataFile);
                }
                else
                    sb.Append("null");
            }
            else
            {
                sb1.Append("Serial: ");
                // Bytes 13 down to 2 are printed as hex in reverse order, giving 24 hex digits.
                for (i = 13; i > 1; i--)
                {
                    sb1.AppendFormat("{0:X2}", readDatas[i]);
                }

                // The older layout is treated as hardware version 0, which selects ProgDataFile
                // and the CRC32 path.
                _hardware_version = 0x0000;
            }

            UpdateWriterVersionInfo(sb1.ToString(), sb.ToString());

            // Runs after _hardware_version is set, so the single-file label reflects the file this
            // device will use.
            if (Global.IsMultiFileUpgrade)
            {
                UpdateFileVersionInfoFromMultiFile();
            }
            else
            {
                UpdateFileVersionInfo();
            }
        }

        /// <summary>
        /// Refreshes _bootVer during an upgrade. If the open or the read fails, or the reply uses
        /// the short layout, _bootVer keeps its old value.
        /// </summary>
        private void ReadBootVersion()
        {
            if (0 != NativeMethods.OpenHid(Global.UpgradeVID, Global.UpgradePID))
            {
                return;
            }
            UsbCommunicate.CommandReadVersionInfo cmd = new UsbCommunicate.CommandReadVersionInfo();
            if (!cmd.ExecuteCommand())
            {
                return;
            }

            byte[] readDatas = cmd.USBReadDatas;

            if (readDatas[0] > 14)
            {
                ushort bootVer = 0;

                if (Global.IsValidVersionInfo(22, 4, readDatas))
                {
                    // The boot version is taken from bytes 24–25, little-endian.
                    bootVer = (ushort)(readDatas[24] | (readDatas[25] << 8));
                }
                else
                {
                    bootVer = 0;
                }

                // The label is rebuilt only when the value changes. GetHardwareVersion also
                // re-parses _bootVer and _hardware_version from the same bytes.
                if (_bootVer != bootVer)
                {
                    _bootVer = bootVer;

                    string tempStr = GetHardwareVersion(readDatas);
                    if (InvokeRequired)
                    {
                        Invoke(new Action<string>(version =>
                            {
                                lbHardwareVersion.Text = version;
                            }), new object[] { tempStr });
                    }
                    else
                    {
                        lbHardwareVersion.Text = tempStr;
                    }
                }
            }
        }

        /// <summary>
        /// Re-enters itself on the UI thread through Invoke, so it can be called from the timer or
        /// from workers.
        /// </summary>
        private void UpdateWriterVersionInfo(string hardwareinfo, string info)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, string>((hardware, version) =>
                {
                    UpdateWriterVersionInfo(hardware, version);
                }), new object[] { hardwareinfo, info });
            }
            else
            {
                lbHardwareVersion.Text = hardwareinfo;
                lbVersion.Text = info;
            }
        }

        /// <summary>
        /// Decrypts the program file that matches _hardware_version and shows its version. When
        /// valid version bytes are found it also updates _fileAppVer; otherwise the label is
        /// cleared and _fileAppVer keeps its previous value.
        /// </summary>
        private void UpdateFileVersionInfo()
        {
            string tempStr = "";

            switch (_hardware_version)
            {
                case 0:
                case 1:
                    {
                        byte[] fileDatas = Global.DESDecrypt(Global.ProgDataFile);
                        // The file must be longer than 0x400C bytes so that bytes 0x4008–0x400B
                        // exist.
                        if (fileDatas.Length > 0x4000 + 12)
                        {
                            if (Global.IsValidVersionInfo(0x4000 + 8, 4, fileDatas))
                            {
                                StringBuilder sb = new StringBuilder();
                                // Bytes 0x4008–0x4009 form the status value and bytes 0x400B and
                                // 0x400A the two version numbers, formatted as in
                                // ReadWriterVersionInfo.
                                UInt32 status = (UInt32)(fileDatas[0x4000 + 8] + (fileDatas[0x4000 + 9] << 8));
                                sb.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", fileDatas[0x4000 + 11], fileDatas[0x4000 + 10],
                                    status / 31 / 12, (status / 31) % 12 + 1, status % 31);
                                tempStr = sb.ToString();

                                // The same four bytes, packed little-endian, are later written to
                                // the device by UpgradeWaferBinData.
                                _fileAppVer = (uint)(fileDatas[0x4000 + 8] |
                                    (fileDatas[0x4000 + 9] << 8) |
                                    (fileDatas[0x4000 + 10] << 16) |
                                    (fileDatas[0x4000 + 11] << 24));
                            }
                        }
                    }
                    break;

                case 2:
                case 3:
                    {
                        byte[] fileDatas = Global.DESDecrypt(Global.ProgDataFile2);
                        // The version bytes are 0xD8–0xDB; these files must be longer than 0xDC
                        // bytes.
                        if (fileDatas.Length > 0xDC)
                        {
                            if (Global.IsValidVersionInfo(0xD8, 4, fileDatas))
                            {
                                StringBuilder sb = new StringBuilder();
                                UInt32 status = (UInt32)(fileDatas[0xD8] + (fileDatas[0xD9] << 8));
                                sb.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", fileDatas[0xDB], fileDatas[0xDA],
                                    status / 31 / 12, (status / 31) % 12 + 1, status % 31);
                                tempStr = sb.ToString();

                                _fileAppVer = (uint)(fileDatas[0xD8] |
                                    (fileDatas[0xD9] << 8) |
                                    (fileDatas[0xDA] << 16) |
                                    (fileDatas[0xDB] << 24));
                            }
                        }
                    }
                    break;
            }

            if (this.InvokeRequired)
            {
                // When called from a worker, the label is set through a synchronous Invoke, and
                // DoEvents runs inside that call.
                this.Invoke((MethodInvoker)delegate
                {
                    lbFileVersion.Text = tempStr;
                    Application.DoEvents();
                });
            }
            else
            {
                lbFileVersion.Text = tempStr;
            }
        }

        /// <summary>
        /// Lists one version line per valid file in map order. Files that are too short or fail the
        /// version check are skipped silently.
        /// </summary>
        private void UpdateFileVersionInfoFromMultiFile()
        {
            StringBuilder sbFileVersion = new StringBuilder();
            foreach (var item in Global.UpgradeCodeFileMap.Values)
            {
                byte[] fileDatas = Global.DESDecrypt(item);
                if (fileDatas.Length > 0xDC && Global.IsValidVersionInfo(0xD8, 4, fileDatas))
                {
                    UInt32 status = (UInt32)(fileDatas[0xD8] + (fileDatas[0xD9] << 8));
                    string fileversion = string.Format("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", fileDatas[0xDB], fileDatas[0xDA],status / 31 / 12, (status / 31) % 12 + 1, status % 31);
                    sbFileVersion.AppendLine(fileversion);

                    // Overwritten for every valid file, so the last valid file in map order sets
                    // the version later written to the device.
                    _fileAppVer = (uint)(fileDatas[0xD8] |
                        (fileDatas[0xD9] << 8) |
                        (fileDatas[0xDA] << 16) |
                        (fileDatas[0xDB] << 24));
                }
            }

            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    lbFileVersion.Text = sbFileVersion.ToString();
                    Application.DoEvents();
                });
            }
            else
            {
                lbFileVersion.Text = sbFileVersion.ToString();
            }
        }

        /// <summary>
        /// Builds the serial, hardware and boot-version text. It also stores _hardware_version and
        /// _bootVer, so calling it changes which file and path later upgrades use.
        /// </summary>
        private string GetHardwareVersion(byte[] readDatas)
        {
            StringBuilder sb = new StringBuilder(128);
            sb.Append("Serial: ");
            for (int i = 13; i > 1; i--)
            {
                sb.AppendFormat("{0:X2}", readDatas[i]);
            }

            sb.Append(", Hardware version: ");
            // Little-endian from bytes 18–21. 0xFFFFFFFF becomes 0, which selects the CRC32 path.
            var hardware_version = (ulong)(((uint)readDatas[21] << 24) + ((uint)readDatas[20] << 16) + ((uint)readDatas[19] << 8) + readDatas[18]);
            if (hardware_version == 0xFFFFFFFF)
                hardware_version = 0;
            sb.AppendFormat("{0:D}", hardware_version);
            _hardware_version = hardware_version;

            sb.Append(", Boot version: ");
            if (Global.IsValidVersionInfo(22, 4, readDatas))
            {
                UInt16 status = (UInt16)(readDatas[22] + (readDatas[23] << 8));
                sb.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", readDatas[25], readDatas[24],
                    status / 31 / 12, (status / 31) % 12 + 1, status % 31);
                // Example: bytes 24 = 0x05 and 25 = 0x02 give _bootVer 0x0205, displayed as
                // "V2.05". If the validity check fails, the stored value is 0.
                _bootVer = (UInt16)(readDatas[24] | (readDatas[25] << 8));
            }
            else
            {
                sb.Append("V0");
                _bootVer = 0x00;
            }

            return sb.ToString();
        }

        /// <summary>
        /// The single progress and log sink for all workers. It marshals to the UI thread with a
        /// synchronous Invoke, so the worker waits until the bar is updated.
        /// </summary>
        private void SetPosMsg(double pos, string log)
        {
            if (InvokeRequired)
            {
                Action<double, string> action = SetPosMsg;
                Invoke(action, new object[] { pos, log });
            }
            else
            {
                // Values above 100 fill the bar; the label shows the value truncated to an
                // integer, for example 52.5 as "52/100".
                progressBar1.Value = pos > 100 ? 100 : (int)pos;
                label1.Text = string.Format("{0}/100", (int)pos);

                // An empty message updates progress only; any other message is added to the log
                // with the current time.
                if (!string.IsNullOrEmpty(log))
                    lbLog.Items.Add(string.Format("{0}: {1}", DateTime.Now.ToString(), log));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Stops the polling timer so that no tick runs against disposed controls.
            if (disposing && _devConnectTimer != null)
            {
                _devConnectTimer.Stop();
                _devConnectTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and wires the Load and Click handlers. Sizes, positions and texts
        /// come from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmUpgrade));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbLog = new System.Windows.Forms.ListBox();
            this.gpUpgrade = new System.Windows.Forms.GroupBox();
            this.lbFileVersion = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnProgUpgrade = new System.Windows.Forms.Button();
            this.btnFontUpgrade = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lbHardwareVersion = new System.Windows.Forms.Label();
            this.lbVersion = new System.Windows.Forms.Label();
            this.lbConnect = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.gpUpgrade.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbLog);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // lbLog
            // 
            resources.ApplyResources(this.lbLog, "lbLog");
            this.lbLog.FormattingEnabled = true;
            this.lbLog.Name = "lbLog";
            // 
            // gpUpgrade
            // 
            this.gpUpgrade.Controls.Add(this.lbFileVersion);
            this.gpUpgrade.Controls.Add(this.label1);
            this.gpUpgrade.Controls.Add(this.btnProgUpgrade);
            this.gpUpgrade.Controls.Add(this.btnFontUpgrade);
            this.gpUpgrade.Controls.Add(this.progressBar1);
            resources.ApplyResources(this.gpUpgrade, "gpUpgrade");
            this.gpUpgrade.Name = "gpUpgrade";
            this.gpUpgrade.TabStop = false;
            // 
            // lbFileVersion
            // 
            resources.ApplyResources(this.lbFileVersion, "lbFileVersion");
            this.lbFileVersion.Name = "lbFileVersion";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnProgUpgrade
            // 
            resources.ApplyResources(this.btnProgUpgrade, "btnProgUpgrade");
            this.btnProgUpgrade.Name = "btnProgUpgrade";
            this.btnProgUpgrade.UseVisualStyleBackColor = true;
            this.btnProgUpgrade.Click += new System.EventHandler(this.btnProgUpgrade_Click);
            // 
            // btnFontUpgrade
            // 
            resources.ApplyResources(this.btnFontUpgrade, "btnFontUpgrade");
            this.btnFontUpgrade.Name = "btnFontUpgrade";
            this.btnFontUpgrade.UseVisualStyleBackColor = true;
            this.btnFontUpgrade.Click += new System.EventHandler(this.btnFontUpgrade_Click);
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lbHardwareVersion);
            this.groupBox3.Controls.Add(this.lbVersion);
            this.groupBox3.Controls.Add(this.lbConnect);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // lbHardwareVersion
            // 
            resources.ApplyResources(this.lbHardwareVersion, "lbHardwareVersion");
            this.lbHardwareVersion.Name = "lbHardwareVersion";
            // 
            // lbVersion
            // 
            resources.ApplyResources(this.lbVersion, "lbVersion");
            this.lbVersion.Name = "lbVersion";
            // 
            // lbConnect
            // 
            resources.ApplyResources(this.lbConnect, "lbConnect");
            this.lbConnect.Name = "lbConnect";
            // 
            // FrmUpgrade
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.gpUpgrade);
            this.Controls.Add(this.groupBox1);
            this.Name = "FrmUpgrade";
            this.Load += new System.EventHandler(this.FrmUpgrade_Load);
            this.groupBox1.ResumeLayout(false);
            this.gpUpgrade.ResumeLayout(false);
            this.gpUpgrade.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
