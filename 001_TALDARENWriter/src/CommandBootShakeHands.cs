/*
 * Builds the boot handshake request and checks the device's reply. The request is only a length
 * byte and command code 0x08, completed by UpdateOutputDatas. A reply is accepted only when it has
 * exactly MAX_INPUT_DATA_LEN bytes and passes VerifyCheckSum.
 */
using TALDAREN.Socket.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Boot握手
    /// </summary>
    public class CommandBootShakeHands : CommandBase
    {

        public CommandBootShakeHands()
        { }

        public override byte[] GetOutputData()
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            byte outputLen = 2;
            output[0] = outputLen;
            output[1] = 0x08;
            UpdateOutputDatas(ref output);
            return output;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, System.Text.StringBuilder log)
        {
            byte[] datas = null;
            // With a protocol object, the reply is taken from the frame body. Without one, the
            // input is treated as the bare device reply.
            if (null != p)
            {
                datas = p.GetBodyDatas(input);
            }
            else
            {
                datas = input;
            }
            if (null != datas && MAX_INPUT_DATA_LEN == datas.Length && VerifyCheckSum(ref datas))
            {
                return true;
            }
            return false;
        }
    }
}
