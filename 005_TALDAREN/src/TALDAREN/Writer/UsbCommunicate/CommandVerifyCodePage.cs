/*
 * Asks the device to check a code page. The request carries four fixed bytes, a length and a
 * CRC32, and the call returns true when the reply passes Verify.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandVerifyCodePage : AbstractUsbCommand
    {
        public CommandVerifyCodePage()
            : base()
        {

        }
        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_VERIFY_CODE_PAGE; }
        }

        public bool ExecuteCommand(int length,uint crc)
        {
            // Fourteen bytes are used: length, command, four fixed bytes, length field and CRC
            // field.
            _usbWriteData[0] = 14;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = 0x00;
            _usbWriteData[3] = 0x80;
            _usbWriteData[4] = 0x00;
            _usbWriteData[5] = 0x08;
            // The length and the CRC each go out as 32 bits, little-endian, in bytes 6-9 and
            // 10-13. A CRC of 0x12345678 is sent as 0x78, 0x56, 0x34, 0x12.
            _usbWriteData[6] = (byte)length;
            _usbWriteData[7] = (byte)(length>>8);
            _usbWriteData[8] = (byte)(length>>16);
            _usbWriteData[9] = (byte)(length>>24);
            _usbWriteData[10] = (byte)crc;
            _usbWriteData[11] = (byte)(crc>>8);
            _usbWriteData[12] = (byte)(crc>>16);
            _usbWriteData[13] = (byte)(crc>>24);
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
