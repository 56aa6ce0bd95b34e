/*
 * Builds and checks the chip-erase command for one MCU type. A request holds length 3, command
 * code 0x41 and an image number, and a reply counts as success when Verify returns 0.
 */
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;
using System.Windows.Forms;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 芯片擦除
    /// 说明：endPoint:[in:0xAA, out:0xAA...], 0x1多余字节，[0]-MCU type;[1]-命令类型;[2]-Image;[CheckSum]-累加和
    /// </summary>
    public class CommandEraseData : CommandBase
    {
        private TALDARENCommandType _cmdType;

        public CommandEraseData(McuSeriesType mcuType)
            : base(mcuType)
        { }

        public override byte[] GetOutputData()
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            byte outputLen = 3;
            output[0] = outputLen;
            output[1] = 0x41;
            // The image number comes from the stored configuration for this MCU type, so it must
            // have an entry in Global.ConfigurationPara.
            output[2] = Global.ConfigurationPara[this.McuType].ImageNumber;
            UpdateOutputDatas(ref output);
            return output;
        }

        /// <summary>
        /// The caller's image number is post-incremented, so repeated calls erase successive
        /// images. For example, passing 2 puts 2 in the frame and leaves the caller's variable at
        /// 3.
        /// </summary>
        public byte[] GetOutputData(ref byte imageNumber)
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            byte outputLen = 3;
            output[0] = outputLen;
            output[1] = 0x41;
            output[2] = imageNumber++;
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
            if (0 == Verify(datas))
            {
                return true;
            }
            return false;
        }
    }
}
