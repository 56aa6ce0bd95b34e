/*
 * Sends the first image-description packet, built from a WriterDataProcessor. It carries chip
 * series and type, the sizes of the ROM, configuration, EEPROM, boot and info data, the
 * programming count, pin assignments and several CRC16 values. Fields are packed little-endian
 * from byte 2 to byte 41, bytes 42 to 57 are padded with 0xFF, and a CRC32 of bytes 2 to 57 goes
 * in 58 to 61, for a packet length of 62. Success requires Verify to see status 0, 2.
 */
using TALDAREN.USBHid.Core;
using System;
using System.Linq;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandWriteImageInfo1 : AbstractUsbCommand
    {
        public CommandWriteImageInfo1()
        {
            
        }

        public override TALDARENCommandType CommandType
        {
            get
            {
                return TALDARENCommandType.CMD_WRITE_IMAGE_INFO1;
            }
        }
        public bool ExecuteCommand(Byte imageNumber, Byte imageStart, Byte imageSize, UInt32 programCount,
        WriterDataProcessor writerData)
        {
            // i is the write cursor and each field advances it. Inserting or removing a field
            // shifts every later offset.
            byte i = 1;
            int j = 0;
            _usbWriteData[i++] = (byte)CommandType;
            _usbWriteData[i++] = imageNumber;
            _usbWriteData[i++] = (Byte)(writerData.McuInfo.Series & 0x00FF);
            _usbWriteData[i++] = (Byte)((writerData.McuInfo.Series & 0xFF00) >> 8);
            _usbWriteData[i++] = (Byte)(writerData.McuInfo.Type & 0x00FF);
            _usbWriteData[i++] = (Byte)((writerData.McuInfo.Type & 0xFF00) >> 8);
            // Counts are split into their low bytes. The ROM count keeps 24 bits, so 0x012345 is
            // sent as 45 23 01 and any higher bits are dropped.
            j = writerData.RomDatas.Count;
            _usbWriteData[i++] = (byte)(j & 0xFF);
            _usbWriteData[i++] = (byte)((j & 0xFF00) >> 8);
            _usbWriteData[i++] = (byte)((j & 0xFF0000) >> 16);
            j = writerData.CfgDataProcessor.CfgByteSize;
            _usbWriteData[i++] = (byte)(j & 0xFF);
            _usbWriteData[i++] = (byte)(j >> 8);
            j = writerData.EeDatas.Count;
            _usbWriteData[i++] = (byte)(j & 0xFF);
            _usbWriteData[i++] = (byte)(j >> 8);
            _usbWriteData[i++] = (byte)(programCount & 0xFF);
            _usbWriteData[i++] = (byte)((programCount & 0xFF00) >> 8);
            _usbWriteData[i++] = (byte)((programCount & 0xFF0000) >> 16);
            _usbWriteData[i++] = (byte)(programCount >> 24);
            _usbWriteData[i++] = writerData.McuInfo.PinVCC;
            _usbWriteData[i++] = writerData.McuInfo.PinGND;
            _usbWriteData[i++] = writerData.McuInfo.PinDAT;
            _usbWriteData[i++] = writerData.McuInfo.PinCLK;
            _usbWriteData[i++] = Global.UsbProcotolVersion;
            // This must run before the CRCType and Verify*CRC16 fields below are read, so they
            // reflect the current data.
            writerData.UpdateCrcAndChecksum();
            _usbWriteData[i++] = writerData.McuInfo.CRCType;
            _usbWriteData[i++] = (byte)(writerData.VerifyCodeCRC16 & 0x00FF);
            _usbWriteData[i++] = (byte)((writerData.VerifyCodeCRC16 & 0xFF00) >> 8);
            _usbWriteData[i++] = (byte)(writerData.VerifyDataCRC16 & 0x00FF);
            _usbWriteData[i++] = (byte)((writerData.VerifyDataCRC16 & 0xFF00) >> 8);
            j = writerData.BootRomDatas.Count;
            _usbWriteData[i++] = (byte)(j & 0xFF);
            _usbWriteData[i++] = (byte)((j & 0xFF00) >> 8);
            // The difference between the original and current ROM sizes is sent as 16 bits. For
            // example, 8192 - 7680 = 512 is sent as 00 02.
            j = writerData.McuInfo.OriginRomSize - writerData.McuInfo.RomSize;
            _usbWriteData[i++] = (byte)(j & 0xFF);
            _usbWriteData[i++] = (byte)((j & 0xFF00) >> 8);
            _usbWriteData[i++] = (byte)(writerData.VerifyBootCRC16 & 0x00FF);
            _usbWriteData[i++] = (byte)((writerData.VerifyBootCRC16 & 0xFF00) >> 8);
            // This is the third byte of the EEPROM count, whose low two bytes went into bytes 12
            // and 13. It lands at byte 34.
            j = writerData.EeDatas.Count;
            _usbWriteData[i++] = (byte)(j >> 16);
            _usbWriteData[i++] = imageSize;
            _usbWriteData[i++] = writerData.CfgDataProcessor.ProgProtocol;
            j = writerData.InfoDatas.Count;
            _usbWriteData[i++] = (byte)j;
            _usbWriteData[i++] = (byte)(j >> 8);
            _usbWriteData[i++] = (byte)(j >> 16);
            _usbWriteData[i++] = (byte)(writerData.VerifyInfoCRC16);
            _usbWriteData[i++] = (byte)(writerData.VerifyInfoCRC16 >> 8);
            // Pads from byte 42 up to 57, so i is 58 when the CRC32 is written.
            while (i < MAX_SEND_DATA_LEN + 2)
                _usbWriteData[i++] = (byte)0xFF;

            // The CRC32 covers the plaintext bytes 2 to 57 and is computed before encryption, so
            // the receiver can only check it after decrypting.
            uint crc32 = Global.GetCRC32(_usbWriteData.Skip(2).Take(MAX_SEND_DATA_LEN).ToArray());
            _usbWriteData[i++] = (byte)(crc32 & 0xFF);
            _usbWriteData[i++] = (byte)((crc32 >> 8) & 0xFF);
            _usbWriteData[i++] = (byte)((crc32 >> 16) & 0xFF);
            _usbWriteData[i++] = (byte)((crc32 >> 24) & 0xFF);
            // Set last because the CRC excludes byte 0. It must still be set before
            // EncryptedWriteDatas, which uses it as the loop bound. Its value here is 62.
            _usbWriteData[0] = i;	//数据包长度

            //数据加密
            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1 && Verify())
            {
                return true;
            }
            return false;
        }
    }
}
