/*
 * Builds the data-verify request, which gives the device the sizes and CRC32 values of the ROM,
 * config and EEPROM data held in Global.WriterData for one MCU type, together with the image
 * number. All multi-byte fields are little-endian. A reply is accepted when Verify returns 0.
 */
using System;
using TALDAREN.USBHid.Core;
using TALDAREN.Socket.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 数据校验
    /// 说明：endPoint:[in:0xAA, out:0xAA...], 0x1多余字节，[0]-数据长度;[1]-命令类型;[2]-Image;[3:5]-ROM Size;[6:7]-Config Size;[8:9]-EE Size; [10:13]-CRC32Rom; [14:17]- ConfigCRC32Rom; [18:21]- EEDatasCRC32AddBegin; 
    /// </summary>
    public class CommandVerifyData : CommandBase
    {
        private TALDARENCommandType _cmdType;

        public CommandVerifyData(McuSeriesType mcuType, TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
        }

        public override byte[] GetOutputData()
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            // outputLen starts at 1 because byte 0 is filled in last with the final length. After
            // the 21 payload bytes it is 22.
            byte outputLen = 1;
            output[outputLen++] = (byte)_cmdType;
            output[outputLen++] = Global.ConfigurationPara[this.McuType].ImageNumber;
            int romSize = Global.WriterData[McuType].RomDatas.Count;
            output[outputLen++] = (byte)(romSize & 0xFF);
            output[outputLen++] = (byte)((romSize & 0xFF00) >> 8);
            // The ROM size is sent as 24 bits. For example, 0x012345 is sent as 45 23 01.
            output[outputLen++] = (byte)((romSize & 0xFF0000) >> 16);
            // For the M05_TALDAREN51F5420ES0 series the config length is doubled, because its
            // config is counted in 16-bit words. For example, a Length of 16 is sent as 32, or 20
            // 00.
            if (McuSeriesType.M05_TALDAREN51F5420ES0 == McuType)
            {
                romSize = Global.WriterData[McuType].CfgDataProcessor.Length * 2;
            }
            else
            {
                romSize = Global.WriterData[McuType].CfgDataProcessor.Length;
            }
            output[outputLen++] = (byte)(romSize & 0xFF);
            // Config and EEPROM sizes get two bytes each, so only their low 16 bits are sent.
            output[outputLen++] = (byte)(romSize >> 8);
            romSize = Global.WriterData[McuType].EeDatas.Count;
            output[outputLen++] = (byte)(romSize & 0xFF);
            output[outputLen++] = (byte)(romSize >> 8);

            // The three CRC32 values come from the same WriterData entry as the sizes, so sizes
            // and checksums describe the same data.
            UInt32 crc32Rom = Global.WriterData[McuType].GetCodeCRC32();
            output[outputLen++] = (byte)(crc32Rom & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 8) & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 16) & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 24) & 0xFF);
            crc32Rom = Global.WriterData[McuType].GetConfigCRC32();
            output[outputLen++] = (byte)(crc32Rom & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 8) & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 16) & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 24) & 0xFF);
            crc32Rom = Global.WriterData[McuType].GetDataCRC32();
            output[outputLen++] = (byte)(crc32Rom & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 8) & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 16) & 0xFF);
            output[outputLen++] = (byte)((crc32Rom >> 24) & 0xFF);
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
            if (0 == Verify(datas))
            {
                return true;
            }
            return false;
        }
    }
}
