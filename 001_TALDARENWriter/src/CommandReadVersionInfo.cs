/*
 * Builds the request for the programmer's version information and checks the reply. The request is
 * length 2 with command code 0x02.
 */
using System.Text;
using TALDAREN.Socket.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 读取上位机版本信息
    /// 说明：endPoint:[in:0xAA, out:0xAA...], 0x1多余字节，[0]-数据长度(15byte)[1]-命令类型[2:3]-硬件版本号[4:5]-软件版本号[6:14]-MCU TALDAREN51F5420ES0
    /// </summary>
    public class CommandReadVersionInfo : CommandBase
    {
        private string _versionInfo = string.Empty;

        public string VersionInfo
        {
            get { return _versionInfo; }
        }

        public override byte[] GetOutputData()
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            byte outputLen = 2;
            output[0] = outputLen;
            output[1] = 0x02;
            UpdateOutputDatas(ref output);
            return output;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, System.Text.StringBuilder log)
        {
            byte[] datas = null;
            if (null != p)
            {
                datas = p.GetBodyDatas(input);
            }
            else
            {
                datas = input;
            }
            // A reply is accepted only when it has exactly MAX_INPUT_DATA_LEN bytes and passes
            // VerifyCheckSum. Nothing from it is parsed into VersionInfo here.
            if (null != datas && MAX_INPUT_DATA_LEN == datas.Length && VerifyCheckSum(ref datas))
            {
                return true;
            }
            return false;
        }
    }
}
