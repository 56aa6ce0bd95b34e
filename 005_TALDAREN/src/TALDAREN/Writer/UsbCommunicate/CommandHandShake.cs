/*
 * Sends the handshake command as a two-byte packet holding only the command, and if the reply's
 * checksum matches, reads the writer's number from it.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandHandShake : AbstractUsbCommand
    {
        //Writer的编号。
        public string WriterNumber { get; private set; }
        public CommandHandShake()
        {
           
        }

        /// <summary>
        /// USB 协议数据类型。
        /// </summary>
        public override TALDARENCommandType CommandType
        {
            get
            {
                return TALDARENCommandType.CMD_HANDSHAKE;
            }
        }

        public bool ExecuteCommand()
        {
            _usbWriteData[0] = 0x02; //数据长度从第1字节到寄存器数据结束
            _usbWriteData[1] = (byte)CommandType;

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            // Only the checksum is checked, not the status bytes. Bytes 4 (low) and 5 (high) form
            // a 16-bit number shown in decimal, so 0x34 and 0x12 give "4660".
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1 && VerifyCheckSum())
            {
                WriterNumber = ((_usbReadData[5] << 8) + _usbReadData[4]).ToString();
                return true;
            }
            return false;
        }
    }
}
