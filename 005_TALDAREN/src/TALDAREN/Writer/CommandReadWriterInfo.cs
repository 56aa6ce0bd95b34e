/*
 * Requests the writer's information and stores the writer number from a valid reply. The request
 * is a two-byte payload (length 2 and the command byte) encoded by UpdateOutputDatas. A reply must
 * be 64 bytes and pass VerifyCheckSum. Its decoded bytes 4 and 5 then form the number saved in the
 * configuration entry for this MCU type.
 */
using System;
using System.Linq;
using System.Text;
using TALDAREN.USBHid.Core;
using TALDAREN.Socket.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 读取传输器信息命令
    /// </summary>
    public class CommandReadWriterInfo : CommandBase
    {
        private TALDARENCommandType _cmdType;

        public CommandReadWriterInfo(McuSeriesType mcuType, TALDARENCommandType cmdType)
            : base(mcuType)
        {
            this._cmdType = cmdType;
        }

        public override byte[] GetOutputData()
        {
            byte[] outputDatas = new byte[CommandBase.MAX_OUTPUT_DATA_LEN];

            outputDatas[0] = 0x02;//数据长度
            outputDatas[1] = (byte)this._cmdType;//命令字

            UpdateOutputDatas(ref outputDatas);

            return outputDatas;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log)
        {
            byte[] datas = null;

            if (null != p)
            {
                // With a protocol, only the body of the frame is checked; without one, the raw
                // input array is decoded in place.
                datas = p.GetBodyDatas(input);
            }
            else
            { 
                datas = input;
            }

            if (null != datas &&
                CommandBase.MAX_INPUT_DATA_LEN == datas.Length && true == VerifyCheckSum(ref datas))
            {
                // Byte 5 is the high byte and byte 4 the low byte: 0x12 and 0x34 give 0x1234,
                // stored as "4660". These are read after VerifyCheckSum has decoded them.
                Global.ConfigurationPara[this.McuType].WriterNumber = Convert.ToString(((datas[5] << 8) + datas[4]));
                
                //测试成功则返回
                return true;
            }

            // Any null, wrongly sized or badly checked reply appends a failure message to log, so
            // log must not be null.
            log.Append(WriterStrings.OutputBurnersFail);
            return false;
        }
    }
}
