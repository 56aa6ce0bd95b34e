/*
 * Requests the device's version information and returns true when a reply arrives and passes the
 * checksum test. The caller then reads the raw reply through USBReadDatas.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandReadVersionInfo : AbstractUsbCommand
    {
        public CommandReadVersionInfo()
            : base()
        {

        }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_READ_VERSION_INFO; }
        }

        public bool ExecuteCommand()
        {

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

        /// <summary>
        /// Returns the reply buffer itself rather than a copy. Its contents mean something only
        /// after a successful ExecuteCommand.
        /// </summary>
        public byte[] USBReadDatas
        {
            get { return _usbReadData; }
        }

    }
}
