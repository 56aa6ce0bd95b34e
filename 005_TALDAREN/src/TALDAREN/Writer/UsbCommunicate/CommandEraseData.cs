/*
 * Asks the device to erase image slots. The packet carries a starting image number and a size that
 * defaults to 1, and the call returns true only when a reply is read and passes Verify.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandEraseData : AbstractUsbCommand
    {
        public CommandEraseData()
            : base()
        {

        }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_ERASE_DATAS; }
        }

        public bool ExecuteCommand(byte imageNumber,byte imageSize = 1)
        {
            // Four bytes go out: length, command code, image number and image size.
            _usbWriteData[0] = 4;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = imageNumber;
            _usbWriteData[3] = imageSize;
            EncryptedWriteDatas();

            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            // Non-blocking mode is switched on before the reply is read, and this method does not
            // switch it back.
            NativeMethods.SetNonblockingHid(1);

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
