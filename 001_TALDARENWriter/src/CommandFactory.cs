/*
 * Maps a command type to the CommandBase subclass that builds and parses it, and returns null when
 * nothing matches. Several types share one class: the four ROM writes, both erases, and five
 * online commands that go to CommonCommand keyed by their type. For online read, verify and
 * send-and-run, the class is picked from the tag rather than the type, and the tag's invalid-data
 * list is handed to the verify command.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    public class CommandFactory
    {
        /// <summary>
        /// mcuType defaults to TALDARENCore; the connection check, the boot handshake and
        /// CommonCommand are built without it.
        /// </summary>
        public static CommandBase CreatCommand(TALDARENCommandType cmdType, McuSeriesType mcuType = McuSeriesType.TALDARENCore, object tag = null)
        {
            switch (cmdType)
            {
                case TALDARENCommandType.CMD_CHECK_DEVICE_CONNECT:
                    return new CommandCheckDeviceConnect();
                case TALDARENCommandType.CMD_READ_WRITER_INFO:
                    return new CommandReadWriterInfo(mcuType,cmdType);
                case TALDARENCommandType.CMD_READ_IMAGE_INFO1:
                    return new CommandReadImageInfo1(mcuType, cmdType);
                case TALDARENCommandType.CMD_READ_IMAGE_INFO2:
                    return new CommandReadImageInfo2(mcuType, cmdType);
                case TALDARENCommandType.CMD_WRITE_IMAGE_INFO1:
                    return new CommandWriteImageInfo1(mcuType, cmdType);
                case TALDARENCommandType.CMD_WRITE_IMAGE_INFO2:
                    return new CommandWriteImageInfo2(mcuType, cmdType);
                case TALDARENCommandType.CMD_WRITE_ROM1:
                case TALDARENCommandType.CMD_WRITE_ROM2:
                case TALDARENCommandType.CMD_WRITE_ROM3:
                case TALDARENCommandType.CMD_WRITE_ROM4:
                    return new CommandWriteData(mcuType, cmdType);
                case TALDARENCommandType.CMD_WRITE_RCODE:
                    return new CommandWriteRcode(mcuType, cmdType);
                case TALDARENCommandType.CMD_VERIFY_ROM:
                    return new CommandVerifyData(mcuType,cmdType);
                case TALDARENCommandType.CMD_ERASE_DATA:
                case TALDARENCommandType.CMD_ERASE_EEPROM:
                    // Only the series is passed, so both erase types yield commands built the same
                    // way.
                    return new CommandEraseData(mcuType);
                case TALDARENCommandType.CMD_BOOT_SHAKE_HANDS:
                    return new CommandBootShakeHands();
                case TALDARENCommandType.CMD_ONLINE_WRITE_CONFIG:
                case TALDARENCommandType.CMD_ONLINE_SEND_ERASE_DATA:
                case TALDARENCommandType.CMD_ONLINE_SEND_END_OPERATION:
                case TALDARENCommandType.CMD_ONLINE_SEND_INFO:
                case TALDARENCommandType.CMD_ONLINE_SEND_OPERATION_COMMAND:
                    return new CommonCommand(cmdType);
                case TALDARENCommandType.CMD_ONLINE_WRITE_TYPE:
                    return new CommandWriteMcuTypeOnline(mcuType);
                case TALDARENCommandType.CMD_ONLINE_READ_DATA:
                case TALDARENCommandType.CMD_ONLINE_VERIFY_DATA:
                case TALDARENCommandType.CMD_ONLINE_SEND_AND_RUN:
                    // A missing tag, a tag that is not an OnlineCommandTagInfo, or a CommandType
                    // other than read or verify falls through to break and null; for example,
                    // CMD_ONLINE_SEND_AND_RUN with a ReadCommand tag yields CommandReadDataOnline.
                    if (tag != null)
                    {
                        OnlineCommandTagInfo info = tag as OnlineCommandTagInfo;
                        if (info != null)
                        {
                            if (OnlineCommandType.ReadCommand == info.CommandType)
                            {
                                return new CommandReadDataOnline(mcuType, cmdType);
                            }
                            if (OnlineCommandType.VerifyCommand == info.CommandType)
                            {
                                return new CommandVerifyDataOnline(mcuType, cmdType,info.Invalids);
                            }
                        }
                    }
                    break;
            }
            // Reached by any type without a case, and by the online branch above when it chose no
            // class.
            return null;
        }

    }
}
