/*
 * Builds the first image-information packet and logs the programmed sizes once the device accepts
 * it. The packet carries the MCU series and type, the ROM, config and EEPROM sizes, the
 * program-count limit, four pin assignments and the USB protocol version. Fields are written one
 * after another through a running offset, so the order of the writes is the wire layout. Unused
 * bytes up to index 57 are filled with 0xFF, and a CRC32 follows at 58–61.
 */
using System;
using System.Linq;
using System.Text;
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    public class CommandWriteImageInfo1 : CommandBase
    {
        public CommandWriteImageInfo1(McuSeriesType mcuType, TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
        }

        private TALDARENCommandType _cmdType;

        public override byte[] GetOutputData()
        {
            byte[] outData = new byte[MAX_OUTPUT_DATA_LEN];
            // Writing starts at 1 because byte 0 holds the total length, which is only known at
            // the end.
            byte outOffset = 1; //偏移地址
            int value = 0; //寄存器数值

            outData[outOffset++] = (byte)_cmdType;               //CMD
            outData[outOffset++] = Global.ConfigurationPara[McuType].ImageNumber;                 //Image No.
            // Series and type are 16-bit values, each sent low byte first.
            outData[outOffset++] = (byte)((Global.WriterData[McuType].McuInfo.Series) & 0x00FF);   //Series Part1
            outData[outOffset++] = (byte)((Global.WriterData[McuType].McuInfo.Series) >> 8);   //Series Part2
            outData[outOffset++] = (byte)((Global.WriterData[McuType].McuInfo.Type) & 0x00FF);   //Type Part1
            outData[outOffset++] = (byte)((Global.WriterData[McuType].McuInfo.Type) >> 8);       //Type Part2

            // The ROM size goes out in three little-endian bytes. For example, 0x012345 is sent as
            // 45 23 01.
            value = Global.WriterData[McuType].RomDatas.Count; //ROM Size
            outData[outOffset++] = (byte)(value & 0x000000FF);
            outData[outOffset++] = (byte)((value & 0x0000FF00) >> 8);
            outData[outOffset++] = (byte)((value & 0x00FF0000) >> 16);

            switch (McuType)
            {
                case McuSeriesType.EPS:
                    // For EPS parts the sent size is twice the config length. A Length of 8 is
                    // sent as 16.
                    value = Global.WriterData[McuType].CfgDataProcessor.Length * 2; //CFON Size, (the 2bytes --> 1unit)
                    break;
                default:
                    value = Global.WriterData[McuType].CfgDataProcessor.Length;     //CFON Size
                    break;
            }

            // Only the low 16 bits of the config and EEPROM sizes are sent.
            outData[outOffset++] = (byte)(value & 0x00FF);
            outData[outOffset++] = (byte)(value >> 8);
            value = Global.WriterData[McuType].EeDatas.Count;       //EEPROM Size
            outData[outOffset++] = (byte)(value & 0x00FF);
            outData[outOffset++] = (byte)(value >> 8);

            // The program-count limit takes four bytes, least significant first.
            outData[outOffset++] = (byte)(Global.ConfigurationPara[McuType].ProgramCount & 0x000000FF);
            outData[outOffset++] = (byte)((Global.ConfigurationPara[McuType].ProgramCount & 0x0000FF00) >> 8);
            outData[outOffset++] = (byte)((Global.ConfigurationPara[McuType].ProgramCount & 0x00FF0000) >> 16);
            outData[outOffset++] = (byte)((Global.ConfigurationPara[McuType].ProgramCount & 0xFF000000) >> 24);

            outData[outOffset++] = Global.WriterData[McuType].McuInfo.PinVCC;
            outData[outOffset++] = Global.WriterData[McuType].McuInfo.PinGND;
            outData[outOffset++] = Global.WriterData[McuType].McuInfo.PinDAT;
            outData[outOffset++] = Global.WriterData[McuType].McuInfo.PinCLK;
            // After this byte outOffset is 23, so the padding loop fills bytes 23–57.
            outData[outOffset++] = Global.UsbProcotolVersion; //USB协议版本

            //Other Bytes Fill 0xFF
            while (outOffset < 58)
            {
                outData[outOffset++] = 0xff;
            }

            //跳过前两个字节
            uint crc32 = Global.GetCRC32(outData.Skip(2).Take(56).ToArray());
            // The CRC covers bytes 2–57, which leaves out the length and command bytes. It is
            // stored little-endian at 58–61.
            outData[outOffset++] = (byte)(crc32 & 0x000000ff);
            outData[outOffset++] = (byte)(crc32 >> 8 & 0x000000ff);
            outData[outOffset++] = (byte)(crc32 >> 16 & 0x000000ff);
            outData[outOffset++] = (byte)(crc32 >> 24 & 0x000000ff);

            // outOffset is 62 here, so the length byte reads 0x3E.
            outData[0] = outOffset; //第0位表示，本次USB后续输出字节个数，包含本字节
            UpdateOutputDatas(ref outData);

            return outData;
        }

        public override bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log)
        {
            byte[] dataPacket = null;
            if(p != null)
            {
                dataPacket = p.GetBodyDatas(input);
            }
            else
            {
                dataPacket = input;
            }
            if (Verify(dataPacket) == 0)
            {
                // The log shows McuInfo's RomSize and EepromSize, not the list counts that were
                // encoded in the packet.
                log.AppendFormat("\nROM大小={0}\n", Global.WriterData[McuType].McuInfo.RomSize);
                log.AppendFormat("Config大小={0}\n", Global.WriterData[McuType].CfgDataProcessor.Length);
                log.AppendFormat("EEPROM大小={0}\n", Global.WriterData[McuType].McuInfo.EepromSize);
                log.AppendFormat("次数限制={0}\n", Global.ConfigurationPara[McuType].ProgramCount);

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
