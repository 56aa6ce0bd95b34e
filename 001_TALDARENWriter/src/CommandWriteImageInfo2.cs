using System;
using System.Linq;
using System.Text;
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Builds the second image-information packet at fixed byte positions. It holds the chip name,
    /// the annotation, four write-option bytes, the code, config, data and verify CRC16 values, the
    /// config checksum and the CRC type, and it is sealed with a CRC32 over bytes 2–57. When the
    /// device accepts it, the name and annotation are logged.
    /// </summary>
    public class CommandWriteImageInfo2 : CommandBase
    {
        public CommandWriteImageInfo2(McuSeriesType mcuType, TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
        }

        private TALDARENCommandType _cmdType;

        public override byte[] GetOutputData()
        {
            byte[] outData = new byte[MAX_OUTPUT_DATA_LEN];

            // 0x3E is 62, the bytes 0–61 this packet fills.
            outData[0] = 0x3E;  //Length
            outData[1] = (byte)_cmdType;  //CMD
            outData[2] = Global.ConfigurationPara[McuType].ImageNumber; //Image No ID
            int i = 0;

            string name = Global.WriterData[McuType].McuInfo.Name;
            // The name is written from index 3 in ASCII. The annotation field starts at 23, which
            // gives the name area 20 bytes, zero-filled where unused.
            byte[] tmpBytes = Encoding.ASCII.GetBytes(name);

            for (i = 0; i < tmpBytes.Length; i++)
            {
                outData[3 + i] = tmpBytes[i];
            }

            string comment = Global.ConfigurationPara[McuType].ImageAnnotation;
            // The annotation is GB2312-encoded and cut to 20 bytes (23–42). A cut can fall inside
            // a two-byte character.
            tmpBytes = Encoding.GetEncoding("gb2312").GetBytes(comment);
            for (i = 0; i < tmpBytes.Length && i < 20; i++)
            {
                outData[23 + i] = tmpBytes[i];
            }

            outData[43] = Global.ConfigurationPara[McuType].WriteOption0;
            outData[44] = Global.ConfigurationPara[McuType].WriteOption1;
            outData[45] = Global.ConfigurationPara[McuType].WriteOption2;
            outData[46] = Global.ConfigurationPara[McuType].WriteOption3;
            // The CRCs and checksum are recomputed first, so the packet reflects the current image
            // data.
            Global.WriterData[McuType].UpdateCrcAndChecksum();
            // Each 16-bit value is stored low byte first.
            outData[47] = (byte)(Global.WriterData[McuType].CodeCRC16 & 0x00FF);
            outData[48] = (byte)((Global.WriterData[McuType].CodeCRC16 & 0xFF00) >> 8);
            outData[49] = (byte)(Global.WriterData[McuType].ConfigCRC16 & 0x00FF);
            outData[50] = (byte)((Global.WriterData[McuType].ConfigCRC16) >> 8);
            outData[51] = (byte)(Global.WriterData[McuType].DataCRC16 & 0x00FF);
            outData[52] = (byte)((Global.WriterData[McuType].DataCRC16) >> 8);
            outData[53] = (byte)(Global.WriterData[McuType].ConfigChecksum & 0x00FF);
            outData[54] = (byte)((Global.WriterData[McuType].ConfigChecksum) >> 8);
            outData[55] = (byte)(Global.WriterData[McuType].VerifyCodeCRC16 & 0x00FF);
            outData[56] = (byte)((Global.WriterData[McuType].VerifyCodeCRC16) >> 8);
            outData[57] = Global.WriterData[McuType].McuInfo.CRCType;         //CRC Type
            // As in the first image-info packet, the CRC32 skips the length and command bytes and
            // is stored little-endian at 58–61.
            uint crc32 = Global.GetCRC32(outData.Skip(2).Take(56).ToArray());
            outData[58] = (byte)(crc32 & 0x000000ff);
            outData[59] = (byte)((crc32 >> 8) & 0x000000ff);
            outData[60] = (byte)((crc32 >> 16) & 0x000000ff);
            outData[61] = (byte)((crc32 >> 24) & 0x000000ff);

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
                log.AppendFormat("芯片型号={0}\n", Global.WriterData[McuType].McuInfo.Name);
                log.AppendFormat("镜像注释={0}\n", Global.ConfigurationPara[McuType].ImageAnnotation);
                return true;
            }
            else
            {
                log.Append("写入指定烧录位信息失败！");
                return false;
            }
        }
    }
}
