/*
 * Builds font-upgrade request frames for one command type and checks the device's reply. The
 * command type is fixed at construction, GetOutputData gives one frame per page or finishes a
 * prepared buffer, and ParseInputData judges each reply.
 */
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;
using System.Linq;
using System.Text;

namespace TALDAREN.Writer.Command
{
    class CommandUpgradeFont : CommandBase
    {
        TALDARENCommandType _cmdType;

        public CommandUpgradeFont(TALDARENCommandType cmdType)
        {
            _cmdType = cmdType;
        }

        public byte[] GetOutputData(byte page)
        {
            // The new buffer is all zero, so only the first six bytes are set here before
            // UpdateOutputDatas finishes it.
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            output[0] = 0x06;//固定长度值
            output[1] = (byte)_cmdType;
            output[2] = (byte)0x00;//固定值
            output[3] = (byte)0x00;//固定值
            output[4] = (byte)0x00;//固定值
            output[5] = (byte)page;//页
            UpdateOutputDatas(ref output);
            return output;
        }

        /// <summary>
        /// 获取输出数据
        /// </summary>
        /// <param name="output">输出数据</param>
        /// <returns></returns>
        public byte[] GetOutputData(byte[] output)
        {
            UpdateOutputDatas(ref output);
            return output;
        }

        public override byte[] GetOutputData()
        {
            // Returns null; frames come only from the two overloads above.
            return null;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, System.Text.StringBuilder log)
        {
            byte[] dataTemp = null;
            if (p != null)
            {
                dataTemp = p.GetBodyDatas(input);
            }
            else
            {
                dataTemp = input;
            }

            // Success needs byte 2 of the body (or of the raw input when no protocol is given) to
            // be 0x02; a null body fails and logs the message.
            if ((dataTemp != null) && (dataTemp[2] == 0x02))
            {
                return true;
            }
            else
            {
                log.Append("字库升级失败！");
                return false;
            }
        }
    }
}
