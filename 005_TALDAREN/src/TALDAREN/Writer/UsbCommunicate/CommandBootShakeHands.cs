/*
 * Sends a two-byte handshake request (length byte, then command code) to the HID device after
 * passing it through EncryptedWriteDatas, and returns true only when a reply is read and passes
 * the checksum test.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandBootShakeHands : AbstractUsbCommand
    {
        public CommandBootShakeHands()
            : base()
        {

        }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_SHAKE_HANDS; }//8
        }

        public bool ExecuteCommand()
        {

            // Byte 0 counts the packet bytes in use, including itself, so 2 covers it and the
            // command code.
            _usbWriteData[0] = 2;
            _usbWriteData[1] = (byte)CommandType;
            EncryptedWriteDatas();

            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
            {
                if (!VerifyCheckSum())
                {
                    return false;
                }
                return true;
            }
            return false;
        }

    }
}
