/*
 * Requests the location of one image: byte 0 holds the filled-byte count (3) and byte 2 the image
 * number. When the read succeeds and VerifyCheckSum passes, reply bytes 2 and 3 become ImageStart
 * and ImageSize. On failure both keep their previous values.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandReadImageInfo3 : AbstractUsbCommand
    {
        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.ReadImageInfo3; }
        }

        public byte ImageStart { get; private set; }
        public byte ImageSize { get; private set; }

        public bool ExecuteCommand(byte imageNumber)
        {
            _usbWriteData[0] = 3;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = imageNumber;

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, (uint)AbstractUsbCommand.MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, (uint)AbstractUsbCommand.MAX_INPUT_DATA_LEN) != -1 && VerifyCheckSum())
            {
                ImageStart = _usbReadData[2];
                ImageSize = _usbReadData[3];

                return true;
            }
            return false;
        }
    }
}
