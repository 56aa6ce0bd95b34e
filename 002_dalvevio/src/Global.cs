using System.Collections.Generic;

namespace dalvevio
{
    /// <summary>
    /// 全局数据与公共方法（dalvevio），命令字与 USB 标识同 belmeto
    /// </summary>
    public static class Global
    {
        public const int MAX_OUTPUT_DATA_LEN = belmeto.Global.MAX_OUTPUT_DATA_LEN;
        // 命令字为本工程自定（设备固件的值不在代码中）
        public const byte CMD_END_WORK = belmeto.Global.CMD_END_WORK, CMD_READ_VERSION = belmeto.Global.CMD_READ_VERSION,
            CMD_DOWNLOAD_ENCRYPT_FILE = 0x25, CMD_DOWNLOAD_ENCRYPT_VERIFY = 0x26, CMD_READ_MCUINFO = 0x33;

        public static ushort VID = belmeto.Global.VID, PID = belmeto.Global.PID;
        public static string WriterAppVersion, WriterBootVersion, WriterId;
        public static int WriterHardwareVer;
        public static bool WriterFirmMatch;
        public static WriterType TarWriterType = WriterType.BELMETOV8;
        // 要下载的加密配置文件内容
        public static List<byte> EcfgDatas = new List<byte>();

        public static void ShowMessage(string msg) { belmeto.Global.ShowMessage(msg); }
        public static uint GetCRC32(uint init, List<byte> datas) { return belmeto.Global.GetCRC32(init, datas); }

        /// <summary>
        /// 当前烧录器类型与硬件版本对应的固件（DES 解密后）：旧硬件(≤1)的 BELMETOV8 用 ProgDataFile（版本在 0x4008），
        /// 旧硬件的玩具烧录器用 belmeto 的 WriterLitePath（0x808），其余用 ProgDataFile2（0xD8）
        /// </summary>
        public static byte[] GetHardwareFileCode(int hardwareVer, int n)
        {
            string file = hardwareVer > 1 ? TALDAREN.Writer.Global.ProgDataFile2
                : TarWriterType == WriterType.BELMETOV8 ? TALDAREN.Writer.Global.ProgDataFile
                : TarWriterType == WriterType.BELMETO_LITE ? belmeto.Global.WriterLitePath : TALDAREN.Writer.Global.ProgDataFile2;
            return belmeto.Global.DESDecrypt(file);
        }
    }

    public enum E_ERROR_TYPE
    {
        NO_ERROR, ERROR_BLANK, ERROR_DISCONNECT, ERROR_DOWNLOAD_CONFIG, ERROR_DOWNLOAD_EE, ERROR_DOWNLOAD_ENCRYPT, ERROR_DOWNLOAD_INFO,
        ERROR_DOWNLOAD_ROM, ERROR_DOWNLOAD_VERIFY, ERROR_DUPLICATE_DOWNLOAD, ERROR_MCU_TYPE, ERROR_NO_MCU, ERROR_PROTOCOL, ERROR_READ_CONFIG,
        ERROR_READ_DATA, ERROR_READ_EEDATA, ERROR_SEND_CONFIG, ERROR_SEND_DATA, ERROR_SEND_EEDATA, ERROR_VERIFY, ERROR_WORNG_WRITERID
    }

    internal static class WriterStrings
    {
        public const string WriterBsicInfoMsg1 = "烧写器固件和软件固件版本不一致", WriterBsicInfoMsg2 = "烧写器固件版本：", WriterBsicInfoMsg3 = "软件固件版本：",
            WriterConnected = "烧录器已经连接！", WriterVersion = "烧录器版本：", WriterID = "烧录器ID：", ErrorReadingVersionNumber = "读取版本号错误！",
            Downloading = "Downloading...", DownloadOK = "Download OK!", WriterForMCUNotFound = "The Writer for {0} not found!",
            MCUTypeError = "MCU Type Error!", EraseFail = "Erase Fail!", ProgramFail = "Program Fail!", WriteEedataFail = "Write eedata Fail!",
            ReadEedataFail = "Read eedata Fail!", ConfigFail = "Config Fail!", MCUConnectFail = "MCU Connect Fail!", VerifyFail = "Verify Fail!",
            ReadFail = "Read Fail!", DownloadVerifyFail = "Download Verify Fail!", DownloadInfoFail = "Download Info Fail!",
            DownloadROMFail = "Download ROM Fail!", DownloadCONFIGFail = "Download CONFIG Fail!", DownloadEEDATAFail = "Download EEDATA Fail!";
    }
}
