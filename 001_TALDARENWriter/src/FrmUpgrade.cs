/*
 * Upgrades firmware on a USB HID writer device from a Windows form: one path streams a font file
 * in 64K pages, the other streams a program image in 2K pages and then asks the device to check
 * it. Each button click claims a shared busy flag and runs its upgrade on a new thread. That
 * thread reports progress and log lines through SetPosMsg, which marshals them to the UI thread. A
 * 500 ms timer polls for the device, updates the connection label, and reads the writer's serial
 * and version info once per connection. All device traffic goes through one shared
 * UsbHidCommunicate instance.
 */
using System.Windows.Forms;

namespace TALDAREN.Writer
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using Command;
    using DelegateSet;
    using USBHid.Core;

    public class FrmUpgrade : Form
    {
        #region private

        /// <summary>
        /// Vendor and product IDs used both for the shared UsbHidCommunicate and for the static
        /// IsConnected poll, so both look for the same device.
        /// </summary>
        private static readonly UInt16 VID = 0x1209;
        private static readonly UInt16 PID = 0x0011;
        /// <summary>
        /// These relative paths resolve against the process working directory. program.bin is also
        /// read in the constructor, so a missing file throws while the form is being built.
        /// </summary>
        private readonly String _fontDdataFile = @".\data\upgrade\font.bin";
        private readonly String _progDdataFile = @".\data\upgrade\program.bin";
        /// <summary>
        /// Stays true until version info has been read for the current connection. It is set back
        /// to true on each disconnect, so a replug reads the info again.
        /// </summary>
        private bool _firstLoad = true;
        private System.Timers.Timer _devConnectTimer;
        private UsbHidCommunicate _upgradeWriter = new UsbHidCommunicate(VID, PID);
        /// <summary>
        /// Busy flag: 0 when idle, 1 while an upgrade thread runs. It is changed only through
        /// Interlocked, so it covers both upgrade kinds at once.
        /// </summary>
        private int _upgradeRunning;

        #endregion

        #region Main

        private IContainer components;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Button btnProgUpgrade;
        private Button btnFontUpgrade;
        private ProgressBar progressBar1;
        private GroupBox groupBox3;
        private Label lbConnect;
        private ListBox lbLog;
        private Label label1;
        private Label lbVersion;
        private Label lbHardwareVersion;
        private Label lbFileVersion;

        /// <summary>
        /// InitializeComponent must run first, because both the timer handler and
        /// UpdateFileVersionInfo write to labels it creates.
        /// </summary>
        public FrmUpgrade()
        {
            InitializeComponent();

            SetDeviceConnetcTimer();

            UpdateFileVersionInfo();
        }

        private void btnFontUpgrade_Click(object sender, EventArgs e)
        {
            // Atomically claims the busy flag, and a click that arrives while any upgrade runs is
            // ignored. The finally in the thread lambda releases the flag even when the upgrade
            // throws.
            if (Interlocked.CompareExchange(ref _upgradeRunning, 1, 0) != 0) return;
            SetPosMsg(0, "0/100", "字库升级......");

            var th = new Thread(() => { try { FontUpgrade(); } finally { Interlocked.Exchange(ref _upgradeRunning, 0); } });
            th.Start();
        }

        /// <summary>
        /// Splits the font file into 64K chunks and writes chunk n to page n via WritePage.
        /// Progress starts at 30 and then follows bytes sent, with a floor of 30. For example, a
        /// 160K file goes as 64K, 64K and 32K to pages 0, 1 and 2, reporting 40, 80 and 100.
        /// </summary>
        private void FontUpgrade()
        {
            // The extra 1K is never sent. The buffer is resized to the exact chunk length before
            // each WritePage, because WritePage sends buffer.Length bytes.
            var codeBuffer = new byte[64 * 1024 + 1024]; //最大64K 定义1024个补足字节
            byte pageIndex = 0;

            var codeData = ReadFile(_fontDdataFile);
            int codeLength = 0;
            int pos;
            // set pos 30%
            var pages = codeData.Length / (64 * 1024);
            SetPosMsg(30, "30/100", "");
            while (codeData.Length > codeLength)
            {
                if ((codeData.Length - codeLength) > (64 * 1024))
                {
                    Array.ConstrainedCopy(codeData, codeLength, codeBuffer, 0, 64 * 1024);
                    Array.Resize<byte>(ref codeBuffer, 64 * 1024);
                    codeLength += 64 * 1024;
                }
                else
                {
                    Array.ConstrainedCopy(codeData, codeLength, codeBuffer, 0, codeData.Length - codeLength);
                    Array.Resize(ref codeBuffer, codeData.Length - codeLength);
                    codeLength += codeData.Length - codeLength;
                }

                // A failed page stops the loop. No retry or rollback happens here, so pages
                // already written stay as written.
                if (!WritePage(codeBuffer, pageIndex++))
                {
                    MessageBox.Show("升级错误", "升级错误", MessageBoxButtons.OK);
                    SetPosMsg(0, "0/100", "字库升级失败!");
                    return;
                }

                // For example, 65536 * 100 / 163840 = 40. Integer division truncates, so 100 is
                // reached only when every byte is sent.
                pos = (codeLength * 100) / codeData.Length;
                if (pos < 30)
                {
                    pos = 30;
                }
                SetPosMsg(pos, pos + "/100", "");
            }
            SetPosMsg(100, "100/100", "字库升级成功!");
        }

        private void btnProgUpgrade_Click(object sender, EventArgs e)
        {
            if (Interlocked.CompareExchange(ref _upgradeRunning, 1, 0) != 0) return;
            SetPosMsg(0, "0/100", "程序升级......");
            progressBar1.Value = 0;

            var th = new Thread(() => { try { ProgramUpgrade(); } finally { Interlocked.Exchange(ref _upgradeRunning, 0); } });
            th.Start();
        }

        /// <summary>
        /// Patches the CRC and length into the image at offset 16K and locks code writing with
        /// 0x5A. It then streams 2K chunks to pages numbered from 16, unlocks with 0xA5, and
        /// finally has the device verify the length and CRC. Each step returns early on the first
        /// failed reply.
        /// </summary>
        private void ProgramUpgrade()
        {
            if (!_upgradeWriter.ConnectDevice())
            {
                SetPosMsg(0, "0/100", "烧写器设备未连接，请检查！");
                return;
            }

            #region 读取程序文件

            var codeData = ReadFile(_progDdataFile);

            #region 程序信息长度擦除
            // Zeroes the 8-byte slot before the CRC is taken, so the CRC is computed with that
            // slot empty. The file must be longer than 16K+8 bytes, or this indexing throws
            // IndexOutOfRangeException.
            for (int i = 0; i < 8; i++)
            {
                codeData[(16 * 1024) + i] = 0x00;
            }
            #endregion

            var checkSum = Global.GetCRC32(codeData);
            var codeLength = (UInt32)codeData.Length;
            // Rounds the reported length up to a multiple of 4 without padding the data. For
            // example, length 10 gives offset 2 and codeLength 12, while length 12 gives offset 4,
            // which the range check skips.
            var offset = 4 - (codeData.Length % 4);
            if (offset > 0 && offset < 4)
            {
                for (var i = 0; i < offset; i++)
                {
                    codeLength++;
                }
            }
            // The CRC and the length are stored little-endian, low byte first.
            codeData[16 * 1024 + 0] = (byte)(checkSum >> 0);
            codeData[16 * 1024 + 1] = (byte)(checkSum >> 8);
            codeData[16 * 1024 + 2] = (byte)(checkSum >> 16);
            codeData[16 * 1024 + 3] = (byte)(checkSum >> 24);
            codeData[16 * 1024 + 4] = (byte)(codeLength >> 0);
            codeData[16 * 1024 + 5] = (byte)(codeLength >> 8);
            codeData[16 * 1024 + 6] = (byte)(codeLength >> 16);
            codeData[16 * 1024 + 7] = (byte)(codeLength >> 24);
            #endregion

            #region 程序升级

            var codeBuffer = new byte[1024 * 3]; // 最大3k
            byte pageIndex = 16;
            int codeLength2 = 0;
            int pos;
            byte[] outputData = new byte[CommandBase.MAX_OUTPUT_DATA_LEN];
            byte[] inputData = null;

            var pages = codeData.Length / 2048;// 每次发2k
            codeLength2 = 0;

            SetPosMsg(10, "10/100", "");

            // The 0x5A frame is sent before any page and the 0xA5 frame only after all pages
            // succeed. If a page write fails, the method returns without sending 0xA5.
            var codeLockCommand = new CommandWriteCodeLock(TALDARENCommandType.TALDAREN_CMDTYPE_CODELOCK_WRITE);
            inputData = _upgradeWriter.Communicate(codeLockCommand.GetOutputData(0x5A));
            if (codeLockCommand.Verify(inputData) == -1)
            {
                SetPosMsg(0, "0/100", "程序升级错误!");
                return;
            }
            SetPosMsg(20, "20/100", "");

            // For example, a 5000-byte image goes as 2048, 2048 and 904 bytes to pages 16, 17 and
            // 18, with progress 40, 81 and 100.
            while (codeData.Length > codeLength2)
            {
                if ((codeData.Length - codeLength2) > (2 * 1024))
                {
                    Array.ConstrainedCopy(codeData, codeLength2, codeBuffer, 0, 2 * 1024);
                    Array.Resize<byte>(ref codeBuffer, 2 * 1024);
                    codeLength2 += 2 * 1024;
                }
                else
                {
                    Array.ConstrainedCopy(codeData, codeLength2, codeBuffer, 0, codeData.Length - codeLength2);
                    Array.Resize(ref codeBuffer, codeData.Length - codeLength2);
                    codeLength2 += codeData.Length - codeLength2;
                }

                if (!WriteCodePage(codeBuffer, pageIndex++))
                {
                    MessageBox.Show("升级错误", "升级错误", MessageBoxButtons.OK);
                    SetPosMsg(0, "0/100", "程序升级错误!");
                    return;
                }

                pos = (codeLength2 * 100) / codeData.Length;
                if (pos < 30)
                {
                    pos = 30;
                }
                SetPosMsg(pos, pos + "/100", "");
            }

            inputData = _upgradeWriter.Communicate(codeLockCommand.GetOutputData(0xA5));
            if (codeLockCommand.Verify(inputData) == -1)
            {
                SetPosMsg(0, "0/100", "程序升级错误!");
                return;
            }
            #endregion

            //校验代码
            if (!VerifyCode(codeData))
            {
                // Runs only after the 0xA5 frame was acknowledged. It checks the image as a whole,
                // not page by page.
                MessageBox.Show("校验错误", "校验错误", MessageBoxButtons.OK);
                SetPosMsg(0, "0/100", "程序校验错误!");
                return;
            }
            SetPosMsg(100, "100/100", "程序升级成功!");
        }

        /// <summary>
        /// Frames one page: it sends 0x0A with the page number, then 0x0A with 0, then the data in
        /// 57-byte 0x0B frames, then 0x0C with the page number. Every reply is checked, and the
        /// first failure returns false.
        /// </summary>
        private bool WriteCodePage(byte[] buffer, byte page)
        {
            if (!_upgradeWriter.ConnectDevice())
            {
                SetPosMsg(0, "0/100", "烧写器设备未连接，请检查！");
                return false;
            }

            int pos;
            byte[] outputData = new byte[CommandBase.MAX_OUTPUT_DATA_LEN];
            byte[] inputData = null;
            var commonCmd = new CommonCommand();

            // Byte 0 tracks the frame length. It is 3 for these short commands, 0x3E (62 = 5
            // header bytes + 57 data bytes) for full data frames, and 5 plus the remaining count
            // for the last frame.
            outputData[0] = 0x03;
            outputData[1] = 0x0A;
            outputData[2] = page;
            inputData = _upgradeWriter.Communicate(commonCmd.GetOutputData(outputData));
            if (commonCmd.Verify(inputData) == -1) return false;

            outputData[0] = 0x03;
            outputData[1] = 0x0A;
            outputData[2] = 0x00;
            inputData = _upgradeWriter.Communicate(commonCmd.GetOutputData(outputData));
            if (commonCmd.Verify(inputData) == -1) return false;

            pos = 0;
            // For example, a 2048-byte buffer gives 35 full frames (1995 bytes), then a final
            // frame of 53 bytes with byte 0 set to 58.
            while (buffer.Length > pos)
            {
                if ((buffer.Length - pos) > (59 - 2))
                {
                    outputData[0] = 0x3E;
                    outputData[1] = 0x0B;
                    // The offset inside the page goes little-endian in two bytes. This is enough
                    // because ProgramUpgrade never passes more than 2K.
                    outputData[2] = (byte)(pos);
                    outputData[3] = (byte)(pos >> 8);
                    outputData[4] = 57;

                    for (var i = 0; i < 57; i++)
                    {
                        outputData[5 + i] = buffer[pos + i];
                    }
                    pos += (59 - 2);
                }
                else
                {
                    outputData[0] = (byte)(5 + buffer.Length - pos);
                    outputData[1] = 0x0B;
                    outputData[2] = (byte)(pos);
                    outputData[3] = (byte)(pos >> 8);
                    outputData[4] = (byte)(buffer.Length - pos);

                    for (var i = 0; i < (buffer.Length - pos); i++)
                    {
                        outputData[5 + i] = buffer[pos + i];
                    }
                    pos += (buffer.Length - pos);
                }

                inputData = _upgradeWriter.Communicate(commonCmd.GetOutputData(outputData));
                if (commonCmd.Verify(inputData) == -1) return false;
            }

            outputData[0] = 0x03;
            outputData[1] = 0x0C;
            outputData[2] = page;
            inputData = _upgradeWriter.Communicate(commonCmd.GetOutputData(outputData));
            if (commonCmd.Verify(inputData) == -1) return false;

            return true;
        }

        /// <summary>
        /// Recomputes the CRC and the 4-aligned length the same way ProgramUpgrade does. It hashes
        /// the array as passed, which already holds the CRC and length written at offset 16K. Both
        /// values go to the device in a 14-byte 0x0D frame, and the method succeeds only if Verify
        /// accepts the reply.
        /// </summary>
        private bool VerifyCode(byte[] code)
        {
            var outputData = new byte[CommandBase.MAX_OUTPUT_DATA_LEN];

            var checkSum = Global.GetCRC32(code);
            var codeLength = code.Length;

            var offset = 4 - (code.Length % 4);
            if (offset > 0 && offset < 4)
            {
                for (var i = 0; i < offset; i++)
                {
                    codeLength++;
                }
            }

            outputData[0] = 0x0E;
            outputData[1] = 0x0D;
            outputData[2] = 0;
            outputData[3] = 0x80;
            outputData[4] = 0;
            outputData[5] = 8;
            // The length goes into bytes 6 to 9 and the CRC into bytes 10 to 13, both
            // little-endian.
            outputData[6] = (byte)(codeLength);
            outputData[7] = (byte)(codeLength >> 8);
            outputData[8] = (byte)(codeLength >> 16);
            outputData[9] = (byte)(codeLength >> 24);
            outputData[10] = (byte)(checkSum);
            outputData[11] = (byte)(checkSum >> 8);
            outputData[12] = (byte)(checkSum >> 16);
            outputData[13] = (byte)(checkSum >> 24);

            var commonCmd = new CommonCommand();
            var inputData = _upgradeWriter.Communicate(commonCmd.GetOutputData(outputData));
            if (commonCmd.Verify(inputData) == -1) return false;

            return true;
        }

        #endregion

        private void SetDeviceConnetcTimer()
        {
            // Polls every 500 ms for the whole life of the form. AutoReset keeps it firing until
            // it is disabled.
            _devConnectTimer = new System.Timers.Timer(500);
            _devConnectTimer.Elapsed += OnIsDeviceConnected;
            _devConnectTimer.AutoReset = true;
            _devConnectTimer.Enabled = true;
            // With SynchronizingObject set to the form, Elapsed is marshalled to the UI thread, so
            // the handler can touch controls and block the UI while it talks to the device.
            _devConnectTimer.SynchronizingObject = this;
        }

        private void OnIsDeviceConnected(object source, ElapsedEventArgs e)
        {
            // Disabled for the duration of the handler, so a slow version read cannot pile up
            // further ticks. It is re-enabled at the end on both branches.
            _devConnectTimer.Enabled = false;

            if (UsbHidCommunicate.IsConnected(VID, PID))
            {
                SetDeviceStatus(true);
                if (_firstLoad)
                {
                    ReadWriterVersionInfo();
                    _firstLoad = false;
                }
            }
            else
            {
                SetDeviceStatus(false);
                UpdateWriterVersionInfo("", "");
                _firstLoad = true;
            }
            _devConnectTimer.Enabled = true;
        }

        /// <summary>
        /// Re-invokes itself synchronously on the UI thread when called from elsewhere. Green with
        /// the DeviceConnect text means connected, red with DeviceDisconnect means not.
        /// </summary>
        private void SetDeviceStatus(bool isConnect)
        {
            if (this.InvokeRequired)
            {
                DelegateCollection.SetConnectStatusLable setDelegate = SetDeviceStatus;
                Invoke(setDelegate, new object[] { isConnect });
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
        /// Reads the whole file into memory. FileMode.Open throws when the file is missing, and
        /// callers here do not catch it.
        /// </summary>
        private byte[] ReadFile(string filePath)
        {
            byte[] buffer;
            var fs = new FileStream(filePath, FileMode.Open);
            var br = new BinaryReader(fs);
            buffer = new byte[fs.Length];
            br.Read(buffer, 0, (int)fs.Length);
            br.Close();
            fs.Close();

            return buffer;
        }

        /// <summary>
        /// Sends the font-write command with the page number, then streams the page as 56-byte
        /// frames, each carrying a 24-bit flash address. Each frame is sent twice: once with byte 3
        /// set to 0x01, then as a copy with byte 3 set to 0x02. Both replies must pass Verify.
        /// </summary>
        private bool WritePage(byte[] buffer, byte page)
        {
            if (!_upgradeWriter.ConnectDevice())
            {
                SetPosMsg(0, "0/100", "烧写器设备未连接，请检查！");
                return false;
            }
            int pageIndex, len;
            byte[] outputData = new byte[CommandBase.MAX_OUTPUT_DATA_LEN];
            byte[] tmpData = new byte[CommandBase.MAX_OUTPUT_DATA_LEN];
            byte[] inputData = null;
            var putFontCmd = new CommandUpgradeFont(TALDARENCommandType.TALDAREN_CMDTYPE_FONT_WRITE);

            inputData = _upgradeWriter.Communicate(putFontCmd.GetOutputData(page));
            if (putFontCmd.Verify(inputData) == -1) return false;

            pageIndex = 0;
            // The start address is page * 64K. For example, page 2 gives 0x020000, sent as the
            // bytes 00, 00 and 02.
            var pageAddresss = page * 64 * 1024;
            while (buffer.Length > pageIndex)
            {
                // For example, a 65536-byte page gives 1170 full frames (65520 bytes), then a
                // final 16-byte frame with byte 1 set to 22.
                if ((buffer.Length - pageIndex) > (64 - 8))
                {
                    outputData[1] = 0x3E;
                    outputData[2] = 0x0F;
                    outputData[3] = 0x01;
                    outputData[4] = (byte)(pageAddresss);
                    outputData[5] = (byte)(pageAddresss >> 8);
                    outputData[6] = (byte)(pageAddresss >> 16);

                    for (int i = 0; i < (64 - 8); i++)
                    {
                        outputData[7 + i] = buffer[pageIndex + i];
                    }
                    pageIndex += (64 - 8);
                    pageAddresss += (64 - 8);
                }
                else
                {
                    // Byte 1 follows the same rule as the full frame, where 0x3E is 62 = 6 + 56:
                    // here it is 6 plus the number of data bytes left.
                    outputData[1] = (byte)(6 + buffer.Length - pageIndex);
                    outputData[2] = 0x0F;
                    outputData[3] = 0x01;
                    outputData[4] = (byte)(pageAddresss);
                    outputData[5] = (byte)(pageAddresss >> 8);
                    outputData[6] = (byte)(pageAddresss >> 16);

                    for (int i = 0; i < (buffer.Length - pageIndex); i++)
                    {
                        outputData[7 + i] = buffer[pageIndex + i];
                    }
                    pageIndex += buffer.Length - pageIndex;
                    pageAddresss += buffer.Length - pageIndex;
                }

                // Copies the frame before the first send, so the second send repeats the same
                // address and data with only byte 3 changed.
                Array.Copy(outputData, tmpData, CommandBase.MAX_OUTPUT_DATA_LEN);

                inputData = _upgradeWriter.Communicate(putFontCmd.GetOutputData(outputData));
                if (putFontCmd.Verify(inputData) == -1) return false;

                tmpData[3] = 0x02;
                inputData = _upgradeWriter.Communicate(putFontCmd.GetOutputData(tmpData));
                if (putFontCmd.Verify(inputData) == -1) return false;
            }
            return true;
        }

        private delegate void SetPos(int pos, string text, string log);

        /// <summary>
        /// Safe to call from the upgrade threads: it blocks on Invoke until the UI thread has
        /// applied the update. Log lines are timestamped and added only when the text is non-empty.
        /// Every caller in this class passes positions from 0 to 100.
        /// </summary>
        private void SetPosMsg(int pos, string info, string log)
        {
            if (this.InvokeRequired)
            {
                SetPos setDelegate = SetPosMsg;
                this.Invoke(setDelegate, new object[] { pos, info, log });
            }
            else
            {
                progressBar1.Value = pos;
                label1.Text = info;
                if (!String.IsNullOrEmpty(log))
                {
                    lbLog.Items.Add(string.Format("{0}: {1}", DateTime.Now.ToString(), log));
                }
            }
        }

        /// <summary>
        /// Asks the device for version info and formats two lines from fixed byte offsets in the
        /// reply. The fields are the serial (bytes 2 to 13), the hardware version (18 to 21), the
        /// boot version (22 to 25), the ID (14 to 17) and the app version (26 to 29). If the reply
        /// is short, both lines are empty.
        /// </summary>
        private void ReadWriterVersionInfo()
        {
            if (!_upgradeWriter.ConnectDevice()) return;

            var cmd = new CommandReadVersionInfo();
            var inputData = cmd.GetOutputData();
            var outputData = _upgradeWriter.Communicate(inputData);
            if (cmd.ParseInputData(null, outputData, null))
            {
                var nStart = 0;
                var strSN = new StringBuilder();
                var strVersion = new StringBuilder();
                if (outputData[0] > 14)
                {
                    strVersion.Append("Serial: ");
                    nStart = 13;
                    // Prints bytes 13 down to 2 in hex, last byte first, giving 24 hex digits.
                    for (; nStart > 1; nStart--)
                    {
                        strVersion.AppendFormat("{0:X2}", outputData[nStart]);
                    }
                    strVersion.Append(", Hardware version: ");
                    // Builds the value little-endian. An all-0xFF field is shown as 0.
                    var hardwareVersion = (long)(uint)((outputData[21] << 24) + (outputData[20] << 16) + (outputData[19] << 8) + outputData[18]);
                    if (hardwareVersion == 0xffffffff)
                    {
                        hardwareVersion = 0;
                    }
                    strVersion.AppendFormat("{0:D}", hardwareVersion);
                    strVersion.Append(", Boot version: ");
                    if (Global.IsValidVersionInfo(22, 4, outputData))
                    {
                        // The day count is split into year, month and day. For example, with day
                        // count 3000, major 1 and minor 2 the line reads V1.02-080124: 3000/31 =
                        // 96, 96/12 = 8, 96%12 + 1 = 1, and 3000%31 = 24.
                        int bootDay = outputData[22] + (outputData[23] << 8);
                        strVersion.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}",
                            outputData[25], outputData[24],
                            bootDay / 31 / 12, (bootDay / 31 % 12 + 1), (bootDay % 31));
                    }
                    else
                    {
                        strVersion.Append("V0");
                    }

                    strSN.Append("ID: ");
                    var sn = (long)(uint)((outputData[17] << 24) + (outputData[16] << 16) + (outputData[15] << 8) + outputData[14]);
                    if (sn == 0xffffffff)
                    {
                        sn = 0;
                    }
                    // Shown zero-padded to 8 decimal digits, so 1234 becomes 00001234.
                    strSN.AppendFormat("{0:D8}", sn);
                    strSN.Append(", Version: ");
                    if (Global.IsValidVersionInfo(26, 4, outputData))
                    {
                        int appDay = outputData[26] + (outputData[27] << 8);
                        strSN.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}",
                            outputData[29], outputData[28],
                            appDay / 31 / 12, (appDay / 31 % 12 + 1), (appDay % 31));

                        var codeData = ReadFile(_progDdataFile);
                    }
                    else
                    {
                        strSN.Append("null");
                    }
                }

                UpdateWriterVersionInfo(strVersion.ToString(), strSN.ToString()); //硬件信息  软件信息
            }
        }

        /// <summary>
        /// When the caller is already on the UI thread, both labels are set directly. That includes
        /// the timer handler, because of SynchronizingObject. Other callers get an asynchronous
        /// BeginInvoke.
        /// </summary>
        private void UpdateWriterVersionInfo(string hardwareinfo, string info)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new System.Action(() =>
                {
                    this.lbVersion.Text = info;
                    Application.DoEvents();
                }));
            }
            else
            {
                this.lbHardwareVersion.Text = hardwareinfo;
                this.lbVersion.Text = info;
            }
        }

        /// <summary>
        /// Reads the app version from bytes 16K+8 to 16K+11 of program.bin, using the same
        /// day-count encoding as the device reply. The label is cleared if the file is too short or
        /// the check fails.
        /// </summary>
        private void UpdateFileVersionInfo()
        {
            var codeData = ReadFile(_progDdataFile);
            if ((codeData.Length > ((16 * 1024) + 12))
                && (Global.IsValidVersionInfo((16 * 1024) + 8, 4, codeData)))
            {
                var strVersion = new StringBuilder();
                int appDay = codeData[(16 * 1024) + 8] + (codeData[(16 * 1024) + 9] << 8);
                strVersion.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}",
                    codeData[(16 * 1024) + 11], codeData[(16 * 1024) + 10],
                    appDay / 31 / 12, (appDay / 31 % 12 + 1), (appDay % 31));
                lbFileVersion.Text = strVersion.ToString();
            }
            else
            {
                lbFileVersion.Text = "";
            }

        }

        #region 不改变

        /// <summary>
        /// Disposes designer components before the base form. The timer and USB handle are not in
        /// components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies layout and text from the form's resources and wires the two upgrade buttons to
        /// their click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmUpgrade));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbLog = new System.Windows.Forms.ListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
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
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.lbLog);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // lbLog
            // 
            resources.ApplyResources(this.lbLog, "lbLog");
            this.lbLog.FormattingEnabled = true;
            this.lbLog.Name = "lbLog";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.lbFileVersion);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.btnProgUpgrade);
            this.groupBox2.Controls.Add(this.btnFontUpgrade);
            this.groupBox2.Controls.Add(this.progressBar1);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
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
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.lbHardwareVersion);
            this.groupBox3.Controls.Add(this.lbVersion);
            this.groupBox3.Controls.Add(this.lbConnect);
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
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "FrmUpgrade";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
