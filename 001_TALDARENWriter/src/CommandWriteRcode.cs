/*
 * Builds the rolling-code packet from the two rolling-code blocks in the configuration. Each block
 * is encoded by UpdateRCodeOutput, padded with 0xFF up to index 57 and sealed with a CRC32 over
 * bytes 2–57. The reply is accepted only when Verify returns 0.
 */
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;
using System.Text;
using System.Linq;

namespace TALDAREN.Writer
{
    public class CommandWriteRcode : CommandBase
    {
        public CommandWriteRcode(McuSeriesType mcuType, TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
        }

        private TALDARENCommandType _cmdType;
        public override byte[] GetOutputData()
        {
            byte[] outData = new byte[MAX_OUTPUT_DATA_LEN];;
            outData[1] = (byte)_cmdType;
            outData[2] = Global.ConfigurationPara[McuType].ImageNumber;

            // The first block starts right after the command and image-number bytes.
            byte offset = 3;
            // Each call moves the offset on by 18 bytes: 12 address, 4 data, step and length. The
            // blocks therefore take bytes 3–20 and 21–38, and padding starts at 39.
            UpdateRCodeOutput(ref outData, ref offset, Global.ConfigurationPara[McuType].Rcode1Datas);
            UpdateRCodeOutput(ref outData, ref offset, Global.ConfigurationPara[McuType].Rcode2Datas);

            while (offset < 58)
            {
                outData[offset++] = 0xff;
            }


            uint crc32 = Global.GetCRC32(outData.Skip(2).Take(56).ToArray());
            outData[offset++] = (byte)(crc32 & 0x000000ff);
            outData[offset++] = (byte)((crc32 >> 8) & 0x000000ff);
            outData[offset++] = (byte)((crc32 >> 16) & 0x000000ff);
            outData[offset++] = (byte)((crc32 >> 24) & 0x000000ff);

            // offset is 62 after the four CRC bytes, and that becomes the length byte.
            outData[0] = offset;

            UpdateOutputDatas(ref outData);

            return outData;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log)
        {
            byte[] dataPacket = null;
            if (p != null)
            {
                dataPacket = p.GetBodyDatas(input);
            }
            else
            {
                dataPacket = input;
            }

            if (Verify(dataPacket) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A block has a fixed 18-byte layout: four 3-byte address slots, four data bytes, a step
        /// byte and a length byte.
        /// </summary>
        private void UpdateRCodeOutput(ref byte[] output, ref byte offset, RollingCodeDataBase rcodeData)
        {
            int i = 0;
            for (i = 0; i < rcodeData.Address.Count; i++)
            {
                // Each address is stored as three little-endian bytes, with slot i at offset + 3i.
                output[(offset) + i * 3] = (byte)(rcodeData.Address[i] & 0xFF);
                output[(offset) + i * 3 + 1] = (byte)((rcodeData.Address[i] & 0xFF00) >> 8);
                output[(offset) + i * 3 + 2] = (byte)((rcodeData.Address[i] >> 16) & 0xFF);
            }

            // The offset moves past all four address slots no matter how many addresses were
            // written.
            offset += 3 * 4;

            for (i = 0; i < rcodeData.Datas.Count; i++)
            {
                output[offset + i] = rcodeData.Datas[i];
            }

            // Four data bytes are reserved whatever the count of Datas.
            offset += 4;
            output[offset++] = rcodeData.Step;

            // The length byte is 0 when the block is disabled. Otherwise it is Length, or Length +
            // 4 when Position is non-zero. For example, 4 data bytes at position 1 give 8.
            if (rcodeData.Enable)
            {
                if (rcodeData.Position == 0)
                {
                    output[offset++] = (byte)rcodeData.Length;
                }
                else
                {
                    output[offset++] = (byte)(rcodeData.Length + 4);
                }
            }
            else
            {
                output[offset++] = 0x00;
            }
        }
    }
}
