using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace belmeto
{
    /// <summary>
    /// 全局数据与公共方法（belmeto）
    /// </summary>
    public static class Global
    {
        public const int MAX_OUTPUT_DATA_LEN = 64;
        // 烧录器命令字：设备固件定义的值不在代码中，此处为本工程自定且互不相同（CMD_END_WORK + 1 亦不占用）
        public const byte CMD_READ_VERSION = 0x02, CMD_DOWNLOAD_OPTION1 = 0x20, CMD_DOWNLOAD_DATA = 0x21, CMD_DOWNLOAD_CONFIG = 0x22,
            CMD_DOWNLOAD_EEDATA = 0x23, CMD_DOWNLOAD_VERIFY = 0x24, CMD_READ_DATA = 0x30, CMD_READ_CONFIG = 0x31, CMD_READ_EEDATA = 0x32,
            CMD_END_WORK = 0x40, CMD_SEND_MCUTYPE = 0x51;

        public static Mcu mcu = new Mcu();
        public static Random ro = new Random();
        public static ushort VID = TALDAREN.Writer.Global.VID, PID = TALDAREN.Writer.Global.PID;
        public static List<string> McuDbTableNames = new List<string>(), McuNameList = new List<string>();
        public static ushort CodeCrc16, ConfigCrc16, EECrc16, checkSum;
        public static uint CRC32, WriterCount;
        public static byte OfflineOption0, OfflineOption1, OnlinePowerSel, TarWriterType;
        public static bool IsWriterOkSound, IsWriterFailSound;
        public static string WriterAppVersion, WriterBootVersion, WriterHardwareVersion, WriterId, ConfigVer;
        // 玩具烧录器（旧硬件）固件文件，版本信息在 0x808
        public static string WriterLitePath = @".\data\upgrade\lite.dat";
        public static DockState ms_FrmConfigDisp = DockState.DockRight;

        public static void ShowMessage(string msg) { MessageBox.Show(msg, "belmeto", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        public static void ShowError(string msg) { MessageBox.Show(msg, "belmeto", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        public static T Clone<T>(T obj) { return TALDAREN.Writer.Global.Clone(obj); }
        public static char AsciiToChar(byte b) { return (char)b; }
        // 与 TALDAREN.Writer 相同的 DES 加密文件格式
        public static byte[] DESDecrypt(string fileName) { return TALDAREN.Writer.Global.DESDecrypt(fileName); }

        /// <summary>
        /// 下载前计算当前芯片数据的校验：ROM、配置、EE 各自的 CRC16，ROM+配置的校验和，全部数据（下载顺序）的 CRC32
        /// </summary>
        public static void GetAllCRC()
        {
            List<byte> cfg = mcu.CfgDataProcessor.GetConfigByteDatas();
            CodeCrc16 = GetCRC16L_1021_FFFF_0000(mcu.RomDatas);
            ConfigCrc16 = GetCRC16L_1021_FFFF_0000(cfg);
            EECrc16 = GetCRC16L_1021_FFFF_0000(mcu.EeDatas);
            checkSum = (ushort)mcu.GetCheckSum();
            CRC32 = GetCRC32(uint.MaxValue, mcu.RomDatas.Concat(cfg).Concat(mcu.EeDatas));
        }

        public static uint GetCRC32(byte[] datas) { return TALDAREN.Writer.Global.GetCRC32(datas); }
        public static uint GetCRC32(uint init, IEnumerable<byte> datas) { return TALDAREN.Writer.Global.GetCRC32(init, datas); }

        /// <summary>
        /// CRC-16（多项式 0x1021，初值 0xFFFF，结果不异或）
        /// </summary>
        public static ushort GetCRC16L_1021_FFFF_0000(List<byte> datas) { return TALDAREN.Writer.Global.GetCRC16L_1021(0xFFFF, datas); }
    }
}
