/*
 * Tells the device to leave upgrade mode with a four-byte packet and returns true only when a
 * reply is read and passes Verify.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandWriteExitUpgradeMode : AbstractUsbCommand
    {
        public CommandWriteExitUpgradeMode()
            : base()
        {
            ;
        }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_EXIT_UPGRADE; }
        }

        public bool ExecuteCommand()
        {
            _usbWriteData[0] = 4;
            _usbWriteData[1] = (byte)CommandType;
            // These two fixed bytes are part of every exit request and go out unchanged on each
            // call.
            _usbWriteData[2] = 0x5A;
            _usbWriteData[3] = 0xA5;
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
