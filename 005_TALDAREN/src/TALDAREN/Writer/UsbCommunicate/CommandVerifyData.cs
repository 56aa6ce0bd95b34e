/*
 * Sends the device a summary of an image to check and returns true when the reply passes Verify.
 * The summary holds the slot number; the sizes of the ROM, configuration, EE, boot ROM and info
 * sections; their CRC32 values; the wafer-bin CRC16; and the image size. Fields are packed one
 * after another with a running index, so their order fixes the layout the device reads.
 */
using System;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer.WaferBinData;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandVerifyData : AbstractUsbCommand
    {
        public CommandVerifyData()
            : base()
        {

        }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_VERIFY_DATAS; }
        }

        public bool ExecuteCommand(byte imageNumber,byte imageSize,WriterDataProcessor writerData,UInt16 waferBinCRC)
        {
            // The index starts at 1 because byte 0, the packet length, is known only after every
            // field is packed.
            byte index = 1;
            UInt32 crc;
            int len;

            _usbWriteData[index++] = (byte)CommandType;
            _usbWriteData[index++] = imageNumber;

            len = writerData.RomDatas.Count;
            // The ROM length takes 3 bytes, the configuration size 2 and the EE count 2. Every
            // multi-byte value is little-endian.
            _usbWriteData[index++] = (byte) (len & 0xFF);
            _usbWriteData[index++] = (byte)((len & 0xFF00) >> 8);
            _usbWriteData[index++] = (byte)((len & 0xFF0000) >> 16);

            len = writerData.CfgDataProcessor.CfgByteSize;
            _usbWriteData[index++] = (byte)(len & 0xFF);
            _usbWriteData[index++] = (byte)(len >> 8);

            len = writerData.EeDatas.Count;
            _usbWriteData[index++] = (byte)(len & 0xFF);
            _usbWriteData[index++] = (byte)(len >> 8);

            // The code, configuration and data CRC32 values fill bytes 10-13, 14-17 and 18-21 in
            // that order.
            crc = writerData.GetCodeCRC32();
            _usbWriteData[index++] = (byte)(crc & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 8) & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 16) & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 24) & 0xFF);

            crc = writerData.GetConfigCRC32();
            _usbWriteData[index++] = (byte)(crc & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 8) & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 16) & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 24) & 0xFF);

            crc = writerData.GetDataCRC32();
            _usbWriteData[index++] = (byte)(crc & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 8) & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 16) & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 24) & 0xFF);

            len = writerData.BootRomDatas.Count;
            _usbWriteData[index++] = (byte)(len & 0xFF);
            _usbWriteData[index++] = (byte)((len & 0xFF00) >> 8);

            // Bits 16-23 of the EE count go here, separate from its low 16 bits packed at bytes
            // 8-9.
            len = writerData.EeDatas.Count;
            _usbWriteData[index++] = (byte)(len >> 16);

            // The wafer-bin CRC16 fills bytes 25-26. The image size goes in byte 27, the info
            // length in bytes 28-30 and the info CRC in bytes 31-34.
            _usbWriteData[index++] = (byte)waferBinCRC;
            _usbWriteData[index++] = (byte)(waferBinCRC >> 8);

            _usbWriteData[index++] = imageSize;

            len = writerData.InfoDatas.Count;
            _usbWriteData[index++] = (byte)len;
            _usbWriteData[index++] = (byte)(len >> 8);
            _usbWriteData[index++] = (byte)(len >> 16);

            crc = writerData.GetInfoDataCRC32();
            _usbWriteData[index++] = (byte)(crc & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 8) & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 16) & 0xFF);
            _usbWriteData[index++] = (byte)((crc >> 24) & 0xFF);

            // Packing ends with index 35 (3 header bytes plus 32 field bytes), so the length byte
            // is 35.
            _usbWriteData[0] = index;
            EncryptedWriteDatas();

            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
            {
                if (!Verify())
                {
                    return false;
                }
                return true;
            }
            return false;
        }

    }
}
