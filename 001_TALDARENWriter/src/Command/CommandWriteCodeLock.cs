/*
 * Builds a code lock or unlock request frame and checks the device's reply. The command type is
 * fixed at construction, GetOutputData(code) makes the frame and ParseInputData judges the answer.
 */
using System.Linq;
using System.Text;
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.Command
{
    class CommandWriteCodeLock : CommandBase
    {
        TALDARENCommandType _cmdType;

        public CommandWriteCodeLock(TALDARENCommandType cmdType)
        {
            _cmdType = cmdType;
        }

        /// <summary>
        /// 获取输出数据
        /// </summary>
        /// <param name="code">加解锁命令</param>
        /// <returns>输出数据</returns>
        public byte[] GetOutputData(byte code)
        {
            // The new buffer is all zero except the three bytes set below, and UpdateOutputDatas
            // then finishes it.
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            output[0] = 0x03;//固定长度值
            output[1] = (byte)_cmdType;
            output[2] = code;
            UpdateOutputDatas(ref output);
            return output;
        }

        public override byte[] GetOutputData()
        {
            // Returns null; only the overload taking a code builds a frame.
            return null;
        }

        /// <summary>
        /// 解析输入数据
        /// </summary>
        /// <param name="p">通讯协议</param>
        /// <param name="input">输入数据</param>
        /// <param name="log">日志</param>
        /// <returns>是否成功</returns>
        public override bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log)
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

            // With a protocol the reply body is checked, and without one the raw input; success
            // needs its first byte to be 3.
            if ((dataTemp != null) && (dataTemp[0] == 3))
            {
                return true;
            }
            else
            {
                log.Append("解锁失败！");
                return false;
            }
        }
    }
}
