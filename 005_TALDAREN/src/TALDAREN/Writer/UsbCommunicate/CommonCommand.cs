/*
 * Sends any command that takes no parameters, putting the command type given to the constructor in
 * byte 1 with a length of 9.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommonCommand : AbstractUsbCommand
    {
        //命令类型。
        private TALDARENCommandType _cmdType;

        public CommonCommand(TALDARENCommandType cmdType)
        {
            _cmdType = cmdType;
        }

        /// <summary>
        /// USB 协议命令类型。
        /// </summary>
        public override TALDARENCommandType CommandType
        {
            get
            {
                return _cmdType;
            }
        }

        /// <summary>
        /// Bytes 2 to 8 are not set here, so they are zero on first use and otherwise keep earlier
        /// contents. Success only means the read did not return -1; no checksum or status is
        /// checked.
        /// </summary>
        public bool ExecuteCommand()
        {
            _usbWriteData[0] = 0x09; //数据长度从第1字节到寄存器数据结束
            _usbWriteData[1] = (byte)_cmdType;

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
            {
                return true;
            }
            return false;
        }
    }
}
