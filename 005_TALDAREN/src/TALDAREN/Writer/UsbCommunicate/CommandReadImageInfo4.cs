/*
 * Collects the series ID and CRC16 of each occupied image slot, asking for up to 15 slots per
 * request until all 50 are covered. Each reply holds 4-byte records. Records with series ID 0xFFFF
 * are skipped, and a repeated series ID is kept only once. The list is then sorted with
 * WaferKeyDataComparer and the method returns true. A reply with a bad checksum or the wrong
 * command echo aborts with false and leaves the list partly filled.
 */
using System;
using System.Collections.Generic;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer.WaferBinData;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandReadImageInfo4 : AbstractUsbCommand
    {
        private const byte MaxImageCount = 50;
        private List<WaferKeyDataBase> _waferKeyDataList = new List<WaferKeyDataBase>();

        public CommandReadImageInfo4()
            : base()
        {

        }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_READ_IMAGE_INFO4; }
        }

        public IList<WaferKeyDataBase> WaferKeyDataList
        {
            get { return _waferKeyDataList; }
        }

        public bool ExecuteCommand()
        {
            UInt16 seriesId = 0xFFFF;
            byte index = 0;
            byte readBlockSize = 15;//四个字节,cmd_len,index,start_block,blocks_size
            byte readBlockCount = 0;
            UInt16 crc16CCIT;

            seriesId = 0xFFFF;
            _waferKeyDataList.Clear();

            while (index < MaxImageCount)
            {
                _usbWriteData[0] = 0x04;
                _usbWriteData[1] = (byte)CommandType;
                _usbWriteData[2] = index;
                // The last request is cut down to the slots that remain. Starting at 0, the counts
                // are 15, 15, 15 and then 5, so four requests are sent in all.
                readBlockCount = 50 - index < readBlockSize ? (byte)(50 - index) : readBlockSize;
                _usbWriteData[3] = readBlockCount;
                EncryptedWriteDatas();

                NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
                if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
                {
                    if (!VerifyCheckSum() || _usbReadData[1] != ((byte)CommandType))
                    {
                        return false;
                    }
                    // Byte 0 of the reply counts itself and the command echo. The payload length
                    // is therefore that value minus 2, and the payload starts at byte 2.
                    int dataLen = _usbReadData[0] - 2;
                    int dataStart = 0;
                    while (dataStart < dataLen)
                    {
                        //Series ID and CRC have the same offset, no matter whether the series id exist or not.
                        if (dataStart + 4 > dataLen)
                        {
                            break;
                        }

                        // Both fields are read as 16-bit little-endian values.
                        seriesId = (UInt16)(_usbReadData[2 + dataStart]
                                + (_usbReadData[2 + dataStart + 1] << 8));
                        crc16CCIT = (UInt16)(_usbReadData[2 + dataStart + 2]
                                + (_usbReadData[2 + dataStart + 3] << 8));
                        dataStart += 4;
                        if (seriesId != 0xFFFF)
                        {
                            if (!_waferKeyDataList.Exists(it => it.SeriesId == seriesId))
                            {
                                WaferKeyDataBase waferKeyData = new WaferKeyDataBase { SeriesId = seriesId, CRC16 = crc16CCIT };
                                _waferKeyDataList.Add(waferKeyData);
                            }
                        }
                    }
                }
                // The index advances even when the read fails, so an unread block is skipped and
                // the method can still return true.
                index += readBlockCount;
            }
            _waferKeyDataList.Sort(new WaferKeyDataComparer());
            return true;
        }
    }
}
