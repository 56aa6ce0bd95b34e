/*
 * Sends the write-wafer-bin-data command over USB HID. Byte 0 holds the count of filled bytes (6),
 * followed by the command code, image start, image size and the 16-bit wafer data size, low byte
 * first. Success needs a read that does not return -1 and a passing Verify.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommadWriteWaferBinDataInfo : AbstractUsbCommand
    {
        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.WriteWaferBinData; }
        }

        public bool ExecuteCommand(byte imageStart, byte imageSize, ushort waferDataSize)
        {
            _usbWriteData[0] = 6;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = imageStart;
            _usbWriteData[3] = imageSize;
            _usbWriteData[4] = (byte)waferDataSize;
            _usbWriteData[5] = (byte)(waferDataSize >> 8);

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, (uint)AbstractUsbCommand.MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, (uint)AbstractUsbCommand.MAX_INPUT_DATA_LEN) != -1 && Verify())
                return true;
            return false;
        }
    }
}
