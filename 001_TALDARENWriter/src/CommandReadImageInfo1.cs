/*
 * Asks the writer for the first block of stored image settings and turns the reply into log lines.
 * The request carries the image number from the chip series' configuration. The reply is unmasked
 * by the checksum check and then decoded field by field: two strings, three bytes of flag bits and
 * three 16-bit checksums.
 */
using System.Text;
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    public class CommandReadImageInfo1 : CommandBase
    {
        private TALDARENCommandType _cmdType;

        public CommandReadImageInfo1(McuSeriesType mcuType, TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
        }

        public override byte[] GetOutputData()
        {
            byte[] outputDatas = new byte[MAX_OUTPUT_DATA_LEN];
            // A length of 3 covers bytes 0 to 2: length, command and image number.
            outputDatas[0] = 0x03;
            outputDatas[1] = (byte)_cmdType;
            outputDatas[2] = Global.ConfigurationPara[McuType].ImageNumber;
            UpdateOutputDatas(ref outputDatas);
            return outputDatas;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log) //用于解析指令返回的数据
        {
            byte[] arrayBytes = null;
            // With a protocol, the body is cut out of the framed input; without one, the input
            // must already be the 64-byte frame.
            if (p!=null)
            {
                arrayBytes = p.GetBodyDatas(input);
            }
            else
            {
                arrayBytes = input;
            }
            // The checks short-circuit, so the array is unmasked only once its length is right,
            // and PrintLogInfo runs only on a matching checksum.
            if (arrayBytes != null && MAX_INPUT_DATA_LEN == arrayBytes.Length && VerifyCheckSum(ref arrayBytes))
            {
                this.PrintLogInfo(arrayBytes, log);
                return true;
            }
            return false;
        }

        public override void PrintLogInfo(byte[] datas, StringBuilder log)
        {
            // The chip name is bytes 3 to 22 read as UTF-8 and the comment is bytes 23 to 42 read
            // as gb2312, each cut at the first zero.
            log.AppendFormat("芯片名={0}\n", this.GetAsciiString(3, 23, datas, "UTF-8"));
            log.AppendFormat("镜像注释={0}\n", this.GetAsciiString(23, 43, datas, "gb2312"));

            byte tempData = datas[43];
            // Byte 43 holds seven flags in bits 6 down to 0, one per line below; a set bit prints
            // State.Enabled.
            log.AppendFormat("校验EEPROM={0}\n", ((tempData & 0x40) >> 6) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("写EEPROM={0}\n", ((tempData & 0x20) >> 5) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("擦除EEPROM={0}\n", ((tempData & 0x10) >> 4) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("校验ROM={0}\n", ((tempData & 0x08) >> 3) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("写ROM={0}\n", ((tempData & 0x04) >> 2) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("擦除指定页={0}\n", ((tempData & 0x02) >> 1) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("擦除芯片={0}\n", ((tempData & 0x01) >> 0) == 1 ? State.Enabled : State.Disabled);

            tempData = datas[44];
            // Byte 44 uses only bits 4 down to 0.
            log.AppendFormat("擦除选项字节={0}\n", ((tempData & 0x10) >> 4) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("校验选项字节={0}\n", ((tempData & 0x08) >> 3) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("写选项字节={0}\n", ((tempData & 0x04) >> 2) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("烧写滚码2={0}\n", ((tempData & 0x02) >> 1) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("烧写滚码1={0}\n", ((tempData & 0x01) >> 0) == 1 ? State.Enabled : State.Disabled);

            tempData = datas[45];
            // Byte 45 mixes two 2-bit indexes with four flags. Example: 0x9A gives POWER[1] from
            // bits 5-4 and END_OPERATION[2] from bits 7-6, and it enables key burning and
            // insertion-pin detection from bits 3 and 1.
            log.AppendFormat("电源输出={0}\n",Global.POWER[(tempData & 0x30) >> 4]);
            log.AppendFormat("按键烧录={0}\n", ((tempData & 0x08) >> 3) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("机台接口={0}\n", ((tempData & 0x04) >> 2) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("自动检测芯片插入(使用插入检测脚)={0}\n", ((tempData & 0x02) >> 1) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("自动检测芯片插入(使用烧写)={0}\n", ((tempData & 0x01) >> 0) == 1 ? State.Enabled : State.Disabled);
            log.AppendFormat("尾部操作={0}\n", Global.END_OPERATION[(tempData & 0xC0) >> 6]);


            tempData = datas[46];
            // Checksums are little-endian 16-bit values at 47, 49 and 51, as CommandWriteImageInfo2 packs them.
            uint tempUint = (uint)((datas[48] << 8) + datas[47]);
            log.AppendFormat("程序校验值={0}\n", tempUint);

            tempUint = (uint)((datas[50] << 8) + datas[49]);
            log.AppendFormat("配置校验值={0}\n", tempUint);

            tempUint = (uint)((datas[52] << 8) + datas[51]);
            log.AppendFormat("数据校验值={0}\n", tempUint);
        }
    }
}
