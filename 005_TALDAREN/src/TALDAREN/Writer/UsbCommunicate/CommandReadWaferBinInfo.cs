/*
 * Reads the wafer-bin series ID and CRC stored on the device with a two-byte request and keeps
 * them in SeriesId and CRC for the caller. The reply must pass the checksum and echo the command
 * code in byte 1 before either field is updated.
 */
using System;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandReadWaferBinInfo : AbstractUsbCommand
    {
        private UInt16 _seriesId;
        private UInt16 _crc;

        public CommandReadWaferBinInfo()
            : base()
        {

        }
        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_READ_WAFER_BIN_INFO; }
        }

        public UInt16 SeriesId
        {
            get { return _seriesId; }
        }

        public UInt16 CRC
        {
            get { return _crc; }
        }

        public bool ExecuteCommand()
        {
            // Only the series id is reset; on a failed HID read CRC keeps its previous value and
            // the method returns false.
            _seriesId = 0;
            _usbWriteData[0] = 2;
            _usbWriteData[1] = (byte)CommandType;
            EncryptedWriteDatas();

            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
            {
                if (!VerifyCheckSum() || _usbReadData[1] != ((byte)CommandType))
                {
                    return false;
                }

                // Bytes 2-3 hold the series ID and bytes 4-5 the CRC, each little-endian, so 0x34
                // followed by 0x12 gives 0x1234.
                _seriesId = (UInt16)(_usbReadData[2] | (_usbReadData[3] << 8));
                _crc = (UInt16)(_usbReadData[4] | (_usbReadData[5] << 8));
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
