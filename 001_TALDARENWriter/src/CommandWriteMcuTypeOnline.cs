/*
 * Builds the command that sends the MCU's identity, write option and pin assignment to the
 * programmer, and reads the result. The fields are taken from Global.WriterData and
 * Global.ConfigurationPara for the MCU type given at construction.
 */
using System;
using TALDAREN.Socket.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 写MCU类型OnlineDebug模式
    /// 说明：endPoint:[in:0xAA 0x55, out:0xAA...], [0]-数据长度(11byte);[1]-命令类型;[2:3]-MCU编号;[4:5]-封装类型;[6]-写选项-2;[7]-VCC;[8]-GND;[9]-DAT;[10]-CLK
    /// </summary>
    class CommandWriteMcuTypeOnline : CommandBase
    {
         public CommandWriteMcuTypeOnline(McuSeriesType mcuType)
            : base(mcuType)
        { }

        public override byte[] GetOutputData()
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            // Byte 0 is reserved for the length. After ten payload bytes outputLen is 11, which
            // then goes into byte 0.
            byte outputLen = 1;
            output[outputLen++] = 0x51;
            // Series and Type are each sent as two bytes, low byte first. For example, 0x0205
            // becomes 05 02.
            output[outputLen++] = (byte)(Global.WriterData[McuType].McuInfo.Series & 0xFF);
            output[outputLen++] = (byte)((Global.WriterData[McuType].McuInfo.Series >> 8) & 0xFF);
            output[outputLen++] = (byte)(Global.WriterData[McuType].McuInfo.Type & 0xFF);
            output[outputLen++] = (byte)((Global.WriterData[McuType].McuInfo.Type >> 8) & 0xFF);
            output[outputLen++] = Global.ConfigurationPara[McuType].WriteOption2;
            output[outputLen++] = Global.WriterData[McuType].McuInfo.PinVCC;
            output[outputLen++] = Global.WriterData[McuType].McuInfo.PinGND;
            output[outputLen++] = Global.WriterData[McuType].McuInfo.PinDAT;
            output[outputLen++] = Global.WriterData[McuType].McuInfo.PinCLK;
            output[0] = outputLen;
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
            // A reply with the wrong length or a bad checksum fails without writing to the log.
            if (null != datas && MAX_INPUT_DATA_LEN == datas.Length && this.VerifyCheckSum(ref datas))
            {
                // Success requires byte 1 to be 0x00 and byte 2 to be 0x02. A byte 2 of 0x11 is
                // logged as a disconnected MCU, and any other value is logged as a type error.
                if (0x00 == datas[1] && 0x02 == datas[2])
                {
                    return true;
                }
                else if (0x11 == datas[2])
                {
                    log.Append("MCU Disconnect!");
                }
                else
                {
                    log.Append("MCU Type Error!");
                }
                return false;

            }
            return false;
        }
    }
}
