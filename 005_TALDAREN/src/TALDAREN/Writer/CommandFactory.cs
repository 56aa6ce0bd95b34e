/*
 * Maps each command type to the command object that builds its packet. Some classes serve several
 * types: the data-writing types share CommandWriteData, and the erase types share
 * CommandEraseData. CommonCommand covers simple control steps and receives the type itself. The
 * ReadDataCommand types also need an OnlineCommandTagInfo in tag to choose between an online read
 * and an online verify command. Any unlisted type, or such a read type without a usable tag, gives
 * null, so callers get no command object in those cases.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 自定义命令工厂类
    /// </summary>
    public class CommandFactory
    {
        /// <summary>
        /// mcuType defaults to TALDARENCore and is ignored by the cases whose constructors do not
        /// take it; tag is read only by the ReadDataCommand cases.
        /// </summary>
        public static CommandBase CreatCommand(TALDARENCommandType cmdType, McuSeriesType mcuType = McuSeriesType.TALDARENCore, object tag = null)
        {
            switch (cmdType)
            {
                case TALDARENCommandType.BootRequest8051:
                    return new CommandBootShakeHands();

                case TALDARENCommandType.CheckConnect:
                    return new CommandCheckDeviceConnect();

                case TALDARENCommandType.ImageInfoRead1:
                    return new CommandReadImageInfo1(mcuType, cmdType);

                case TALDARENCommandType.ImageInfoRead2:
                    return new CommandReadImageInfo2(mcuType, cmdType);

                case TALDARENCommandType.ImageInfoSet1:
                    return new CommandWriteImageInfo1(mcuType, cmdType);

                case TALDARENCommandType.ImageInfoSet2:
                    return new CommandWriteImageInfo2(mcuType, cmdType);

                case TALDARENCommandType.ReadWriterInfo:
                    return new CommandReadWriterInfo(mcuType, cmdType);

                case TALDARENCommandType.WriteData:
                case TALDARENCommandType.DataRW1:
                case TALDARENCommandType.DataRW2:
                case TALDARENCommandType.DataRW0:
                    // The command type is passed on, so one class can serve all four data types.
                    return new CommandWriteData(mcuType, cmdType);

                case TALDARENCommandType.RcodeSet:
                    return new CommandWriteRcode(mcuType, cmdType);

                case TALDARENCommandType.CheckData:
                    return new CommandVerifyData(mcuType, cmdType);

                case TALDARENCommandType.EraseChip:
                case TALDARENCommandType.EraseData:
                    return new CommandEraseData(mcuType);

                case TALDARENCommandType.CheckOnlineProgramConnect:
                case TALDARENCommandType.BootEnd:
                case TALDARENCommandType.EndCommand:
                case TALDARENCommandType.StartCommand:
                case TALDARENCommandType.ResetUsbDevice:
                    // These control steps share one class and differ only by the command type they
                    // carry.
                    return new CommonCommand(cmdType);

                case TALDARENCommandType.OnlineCurrentMcuSetting:
                    return new CommandWriteMcuTypeOnline(mcuType);

                case TALDARENCommandType.ReadDataCommand1:
                case TALDARENCommandType.ReadDataCommand2:
                case TALDARENCommandType.ReadDataCommand3:
                case TALDARENCommandType.ReadDataCommand4:
                    // A null tag, a tag of another type, or a CommandType that is neither read nor
                    // verify falls through to the null below.
                    if (null != tag)
                    {
                        OnlineCommandTagInfo info = tag as OnlineCommandTagInfo;
                        if (null != info)
                        {
                            if (OnlineCommandType.ReadCommand == info.CommandType)
                            {
                                return new CommandReadDataOnline(mcuType, cmdType);
                            }
                            else if (OnlineCommandType.VerifyCommand == info.CommandType)
                            {
                                // The verify command also gets the invalid-data set created for
                                // ROM in the tag's constructor.
                                return new CommandVerifyDataOnline(mcuType, cmdType, info.Invalids);
                            }
                        }
                    }
                    return null;

                case TALDARENCommandType.ReadEncryptMcuInfoCommand:
                    return new CommandReadEncryptMcuInfoOnline(mcuType);
                   
                default:
                    return null;
            }
        }
    }
}
