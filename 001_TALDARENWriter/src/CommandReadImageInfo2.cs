/*
 * Requests the second block of image data, built like the first, and logs the counters from the
 * checksummed reply. These are a 32-bit OK count, six 24-bit BIN counters and a 32-bit limit
 * count, each stored least significant byte first.
 */
using System.Text;
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    public class CommandReadImageInfo2: CommandBase
    {
        private TALDARENCommandType _cmdType;

        public CommandReadImageInfo2(McuSeriesType mcuType,TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
        }

        public override byte[] GetOutputData()
        {
            byte[] outputDatas = new byte[MAX_OUTPUT_DATA_LEN];
            // This is the same three-byte request as the first block; only the command byte passed
            // in by the factory tells the two apart.
            outputDatas[0] = 0x03;
            outputDatas[1] = (byte)_cmdType;
            outputDatas[2] = Global.ConfigurationPara[McuType].ImageNumber;
            UpdateOutputDatas(ref outputDatas);
            return outputDatas;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log)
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
            // The reply must be exactly 64 bytes and pass the checksum, which also unmasks it,
            // before any counter is read.
            if (arrayBytes != null && MAX_INPUT_DATA_LEN == arrayBytes.Length && VerifyCheckSum(ref arrayBytes))
            {
                this.PrintLogInfo(arrayBytes, log);
                return true;
            }
            return false;
        }

        public override void PrintLogInfo(byte[] datas, StringBuilder log)
        {
            // The OK count is bytes 3 to 6, lowest byte first.
            uint tempUint = (uint)((datas[6] << 24) + (datas[5] << 16) + (datas[4] << 8) + datas[3]);
            log.AppendFormat("OK数={0}\n",tempUint);

            // The BIN counters take three bytes each, from index 7 to 24. Example: bytes 7 to 9 of
            // 0x10, 0x27, 0x00 give 0x002710, which is logged as 10000.
            tempUint = (uint)((datas[9] << 16) + (datas[8] << 8) + datas[7]);
            log.AppendFormat("BIN1={0}\n", tempUint);

            tempUint = (uint)((datas[12] << 16) + (datas[11] << 8) + datas[10]);
            log.AppendFormat("BIN2={0}\n", tempUint);

            tempUint = (uint)((datas[15] << 16) + (datas[14] << 8) + datas[13]);
            log.AppendFormat("BIN3={0}\n", tempUint);

            tempUint = (uint)((datas[18] << 16) + (datas[17] << 8) + datas[16]);
            log.AppendFormat("BIN4={0}\n", tempUint);

            tempUint = (uint)((datas[21] << 16) + (datas[20] << 8) + datas[19]);
            log.AppendFormat("BIN5={0}\n", tempUint);

            tempUint = (uint)((datas[24] << 16) + (datas[23] << 8) + datas[22]);
            log.AppendFormat("BIN6={0}\n", tempUint);

            // Bytes 25 to 28 hold the limit count.
            tempUint =(uint)((datas[28] << 24) + (datas[27] << 16) + (datas[26] << 8) + datas[25]);
            log.AppendFormat("次数限制={0}\n", tempUint);
        }
    }
}
