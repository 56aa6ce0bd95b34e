// Stand-in for the maker's USB-HID library (not in the first commit) and the writer hardware:
// the command codes of the writer. The parts name one device command in up to six ways; each line
// below is one command, its first name the opcode and the rest aliases of the same value.
// Values seen in the code are kept (0x02, 0x08, 0x0A-0x0F, 0x11/0x12, 0x41, 0x51, 252-255).
namespace TALDAREN.USBHid.Core
{
    public enum TALDARENCommandType : byte
    {
        CMD_CHECK_DEVICE_CONNECT = 0x01, CheckConnect = 0x01, CheckDeviceIsConnect = 0x01, WRITE_TYPE = 0x01,
        CMD_READ_VERSION_INFO = 0x02,
        CMD_READ_WRITER_INFO = 0x03, ReadWriterInfo = 0x03, CMD_HANDSHAKE = 0x03,
        CMD_BOOT_SHAKE_HANDS = 0x08, BootRequest8051 = 0x08, CMD_SHAKE_HANDS = 0x08,
        WriteCodeAddress = 0x0A,
        WriteCodeBuffer = 0x0B,
        WriteCodeGo = 0x0C,
        CMD_VERIFY_CODE_PAGE = 0x0D,
        CMD_CODE_LOCK_STATUS = 0x0E, TALDAREN_CMDTYPE_CODELOCK_WRITE = 0x0E,
        FONT_UPGRADE = 0x0F, CMD_UPGRADE_FONT = 0x0F, TALDAREN_CMDTYPE_FONT_WRITE = 0x0F,
        CMD_EXIT_UPGRADE = 0x10,
        // 读烧录位信息 (名称/注释/选项/校验和, 计数器); READ_ROM/READ_CONFIG are the remote read steps
        CMD_READ_IMAGE_INFO1 = 0x11, ReadImageInfo1 = 0x11, ImageInfoRead1 = 0x11, READIMAGEINFO1 = 0x11, READ_ROM = 0x11,
        CMD_READ_IMAGE_INFO2 = 0x12, ReadImageInfo2 = 0x12, ImageInfoRead2 = 0x12, READIMAGEINFO11 = 0x12, READ_CONFIG = 0x12,
        ReadImageInfo3 = 0x13,
        CMD_READ_IMAGE_INFO4 = 0x14,
        // 写烧录位信息; ERASE_DATA/VERIFY_DATA are the 001 remote write steps in the place of ImageInfoSet1/2
        CMD_WRITE_IMAGE_INFO1 = 0x21, ImageInfoSet1 = 0x21, WRITEIMAGEINFO = 0x21, ERASE_DATA = 0x21,
        CMD_WRITE_IMAGE_INFO2 = 0x22, ImageInfoSet2 = 0x22, DOWNLOAD_STOP = 0x22, VERIFY_DATA = 0x22,
        CMD_WRITE_RCODE = 0x23, RcodeSet = 0x23, TALDAREN_COMMAND_WRITE_ROLLCODE_1 = 0x23, WRITEROLLINGCODE = 0x23, WRITEROLLINGCODE1 = 0x23, WRITEROLLINGCODE2 = 0x23, WRITE_RESET = 0x23,
        CMD_WRITE_RC_DATA = 0x24,
        // 写数据: ROM, BOOT, EEPROM, 配置区
        CMD_WRITE_ROM1 = 0x31, WRITE_FLASH_1 = 0x31, WriteData = 0x31, WRITEROM = 0x31, WRITE_ROM = 0x31,
        CMD_WRITE_ROM2 = 0x32, WRITE_BOOT_1 = 0x32, DataRW1 = 0x32, WRITE_LOCK = 0x32,
        CMD_WRITE_ROM3 = 0x33, WRITE_EEPROM_1 = 0x33, DataRW2 = 0x33, WRITEEEPROM = 0x33, WRITE_EEPROM = 0x33,
        CMD_WRITE_ROM4 = 0x34, WRITE_CONFIG_1 = 0x34, DataRW0 = 0x34, WRITECONFIG = 0x34, WRITE_CONFIG = 0x34,
        CMD_VERIFY_ROM = 0x35, CheckData = 0x35, CMD_VERIFY_DATAS = 0x35,
        // 擦除: one slot / all slots (the packet is 0x41 either way)
        CMD_ERASE_DATA = 0x41, EraseChip = 0x41, EMPTYIMAGE = 0x41, CMD_ERASE_DATAS = 0x41,
        CMD_ERASE_EEPROM = 0x42, EraseData = 0x42, EMPTYALLIMAGE = 0x42,
        // 在线烧写
        CMD_ONLINE_WRITE_TYPE = 0x51, OnlineCurrentMcuSetting = 0x51, Prepare = 0x51, CMD_CLIENTWRITEMCUTYPEONLINE = 0x51, CMD_WRITE_MCU_INIT_ONLINE = 0x51,
        CMD_ONLINE_WRITE_CONFIG = 0x52, CheckOnlineProgramConnect = 0x52,
        CMD_ONLINE_READ_DATA = 0x61, ReadDataCommand1 = 0x61, VERIFY_DATA_ROM = 0x61, ReadOnline = 0x61, ReadRom = 0x61,
        CMD_ONLINE_VERIFY_DATA = 0x62, ReadDataCommand2 = 0x62, VERIFY_DATA_CONFIG = 0x62, ReadConfigOnline = 0x62, ReadConfig = 0x62,
        CMD_ONLINE_SEND_AND_RUN = 0x63, ReadDataCommand3 = 0x63, VERIFY_DATA_EEPROM = 0x63, ReadEeOnline = 0x63, ReadDataEE = 0x63,
        ReadDataCommand4 = 0x64, ReadBootRom = 0x64,
        ReadInfo = 0x65,
        ReadEncryptMcuInfoOnline = 0x66, ReadEncryptMcuInfoCommand = 0x66,
        // 晶圆Bin
        CMD_SET_WAFER_BIN_DATA = 0x71,
        CMD_READ_WAFER_BIN_INFO = 0x72,
        CMD_VERIFY_WAFER_BIN_DATA = 0x73,
        WriteWaferBinData = 0x74,
        // 252-255: online control commands, and the start/finish markers of a remote write or read
        CMD_ONLINE_SEND_ERASE_DATA = 252, BootEnd = 252, READ_FINISH = 252, WriteSelected = 252, ReadWithLogicCodePos = 252,
        CMD_ONLINE_SEND_INFO = 253, StartCommand = 253, READ_MCU_ID = 253, SetWriteFile = 253, WriteImageInfoEx = 253,
        CMD_ONLINE_SEND_END_OPERATION = 254, EndCommand = 254, WRITE_FINISH = 254, WriteFinish = 254, WriteWithLogicCodePos = 254, WrapUp = 254, QuitMcuMode = 254,
        CMD_ONLINE_SEND_OPERATION_COMMAND = 255, ResetUsbDevice = 255, OPEN_WRITE = 255, WriteImage = 255, WriteImageInfo = 255,
    }
}
