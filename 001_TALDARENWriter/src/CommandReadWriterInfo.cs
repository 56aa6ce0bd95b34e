/*
 * Reads the writer's identity: sends a two-byte request and, on a valid reply, stores the writer
 * number for the chip series in the shared configuration.
 */
using System;
using System.Linq;
using System.Text;
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    public class CommandReadWriterInfo : CommandBase
    {
        private TALDARENCommandType _cmdType;

        public CommandReadWriterInfo(McuSeriesType mcuType,TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
        }

        public override byte[] GetOutputData()
        {
            byte[] outputDatas = new byte[MAX_OUTPUT_DATA_LEN];
            outputDatas[0] = 0x02;
            outputDatas[1] = (byte)_cmdType;
            UpdateOutputDatas(ref outputDatas);
            return outputDatas;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input,StringBuilder log)
        {
            byte[] arrayBytes = null;
            if (p != null)
            {
                arrayBytes = p.GetBodyDatas(input);
            }
            else
            {
                arrayBytes = input;
            }
            if (arrayBytes != null && MAX_INPUT_DATA_LEN == arrayBytes.Length && VerifyCheckSum(ref arrayBytes))
            {
                // The writer number is a little-endian 16-bit value at bytes 4 and 5, kept as a
                // decimal string; for example, 0x39, 0x30 gives "12345".
                Global.ConfigurationPara[McuType].WriterNumber = Convert.ToString((arrayBytes[5] << 8) + arrayBytes[4]);
                return true;
            }
            // Only failure writes to the log; success leaves the log unchanged.
            log.Append("读取烧写器信息失败！");
            return false;
        }
    }
}
