/*
 * A generic control command whose frame is just length 2 and the command type as the code. A
 * second GetOutputData overload finishes a buffer the caller has already filled. Every reply is
 * accepted.
 */
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 通用控制命令:ISP MODE Low
    /// 说明：endPoint:[in:0xAA 0x55, out:0xAA...], [0]-数据长度(2byte)[1]-命令类型
    /// </summary>
    class CommonCommand : CommandBase
    {
        private TALDARENCommandType _cmdType;

        /// <summary>
        /// The parameterless form leaves _cmdType at the enum's default value, which then becomes
        /// the command code.
        /// </summary>
        public CommonCommand()
        { }

        public CommonCommand(TALDARENCommandType cmdType)
        {
            _cmdType = cmdType;
        }

        /// <summary>
        /// The caller sets the length and payload bytes. This overload only applies
        /// UpdateOutputDatas and returns the array that the call leaves.
        /// </summary>
        public byte[] GetOutputData(byte[] output)
        {
            UpdateOutputDatas(ref output);
            return output;
        }

        public override byte[] GetOutputData()
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            byte outputLen = 2;
            output[0] = outputLen;
            output[1] = (byte)_cmdType;
            UpdateOutputDatas(ref output);
            return output;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, System.Text.StringBuilder log)
        {
            return true;
        }
    }
}
