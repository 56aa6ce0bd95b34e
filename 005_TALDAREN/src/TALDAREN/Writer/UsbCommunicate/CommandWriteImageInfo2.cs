/*
 * Sends the second image-description packet in a fixed 62-byte layout. It holds the chip name from
 * byte 3, a GB2312 annotation in 23 to 42, four option bytes in 43 to 46, and five 16-bit check
 * values in 47 to 56 taken after UpdateCrcAndChecksum. Byte 57 is padding and bytes 58 to 61 hold
 * a CRC32 of bytes 2 to 57. CommandReadImageInfo1 reads this same layout back.
 */
using TALDAREN.USBHid.Core;
using System;
using System.Text;
using System.Linq;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandWriteImageInfo2 : AbstractUsbCommand
    {
        public CommandWriteImageInfo2()
        {
          
        }

        /// <summary>
        /// USB 协议数据类型。
        /// </summary>
        public override TALDARENCommandType CommandType
        {
            get
            {
                return TALDARENCommandType.CMD_WRITE_IMAGE_INFO2;
            }
        }

        public bool ExecuteCommand(Byte imageNumber, WriterDataProcessor writerData, ConfigurationParameter cfgParams)
        {
            _usbWriteData[0] = 0x3E; //数据长度从第1字节到寄存器数据结束
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = imageNumber;

            int i = 0;
            string chipName = writerData.McuInfo.Name;
            // The ASCII name is copied with no length limit. Up to 20 bytes fit in 3 to 22; longer
            // names run into the annotation field, which the next loop overwrites. Bytes after a
            // short name are not cleared.
            byte[] cNames = System.Text.Encoding.ASCII.GetBytes(chipName);
            for (i = 0; i < cNames.Length; i++)
            {
                _usbWriteData[i + 3] = cNames[i];
            }

            // At most 20 bytes are kept, so a two-byte character that crosses byte 20 is cut in
            // half.
            var mirror = System.Text.Encoding.GetEncoding("gb2312").GetBytes(cfgParams.ImageAnnotation);
            for (i = 0; i < mirror.Length && i < 20; i++) //10字符
            {
                _usbWriteData[i + 23] = mirror[i];
            }

            _usbWriteData[43] = cfgParams.WriteOption0;
            _usbWriteData[44] = cfgParams.WriteOption1;
            _usbWriteData[45] = cfgParams.WriteOption2;
            _usbWriteData[46] = cfgParams.WriteOption3;

            // Refreshes the CRC and checksum properties before they are packed little-endian into
            // bytes 47 to 56.
            writerData.UpdateCrcAndChecksum();
            _usbWriteData[47] = (byte)(writerData.CodeCRC16 & 0xFF); //47 48是校验值
            _usbWriteData[48] = (byte)((writerData.CodeCRC16 & 0xFF00) >> 8);
            _usbWriteData[49] = (byte)(writerData.ConfigCRC16 & 0xFF); //49 50是配置项的值
            _usbWriteData[50] = (byte)((writerData.ConfigCRC16 & 0xFF00) >> 8);
            _usbWriteData[51] = (byte)(writerData.DataCRC16 & 0xFF); //51 52为数据的校验值
            _usbWriteData[52] = (byte)((writerData.DataCRC16 & 0xFF00) >> 8);
            _usbWriteData[53] = (byte)(writerData.ConfigChecksum & 0xFF); //53 54为配置的校验值
            _usbWriteData[54] = (byte)((writerData.ConfigChecksum & 0xFF00) >> 8);
            _usbWriteData[55] = (byte)(writerData.InfoCRC16 & 0xFF); //55 56为info区的校验值
            _usbWriteData[56] = (byte)((writerData.InfoCRC16 & 0xFF00) >> 8);

            _usbWriteData[57] = 0xFF;

            // Computed over the plaintext bytes 2 to 57 before encryption. The length in byte 0
            // was fixed at 62 above, so it covers everything up to the end of the CRC32.
            uint crc32 = Global.GetCRC32(_usbWriteData.Skip(2).Take(MAX_SEND_DATA_LEN).ToArray());
            _usbWriteData[58] = (byte)(crc32 & 0xFF);
            _usbWriteData[59] = (byte)((crc32 >> 8) & 0xFF);
            _usbWriteData[60] = (byte)((crc32 >> 16) & 0xFF);
            _usbWriteData[61] = (byte)((crc32 >> 24) & 0xFF);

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
