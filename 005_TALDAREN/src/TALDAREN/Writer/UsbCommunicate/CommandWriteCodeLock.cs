/*
 * Sends a one-byte code-lock value to the device and returns true only when a reply is read and
 * passes Verify. A failed read returns false.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandWriteCodeLock : AbstractUsbCommand
    {
        public CommandWriteCodeLock()
            : base()
        {

        }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_CODE_LOCK_STATUS; }
        }

        public bool ExecuteCommand(byte code)
        {
            // Three bytes go out: length, command code and the lock value passed by the caller.
            _usbWriteData[0] = 3;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = code;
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
