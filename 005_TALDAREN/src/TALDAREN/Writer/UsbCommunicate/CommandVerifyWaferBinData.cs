/*
 * Sends a wafer-bin CRC16 for the device to check and returns true only when a reply is read and
 * passes Verify.
 */
using System;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer.WaferBinData;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandVerifyWaferBinData : AbstractUsbCommand
    {
        public CommandVerifyWaferBinData()
            : base()
        {

        }
        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_VERIFY_WAFER_BIN_DATA; }
        }

        public bool ExecuteCommand(UInt16 crc16)
        {
            // Four bytes go out: length, command code and the two CRC bytes.
            _usbWriteData[0] = 4;
            _usbWriteData[1] = (byte)CommandType;
            // The CRC is sent little-endian, so 0x1234 goes out as 0x34 then 0x12.
            _usbWriteData[2] = (byte)crc16;
            _usbWriteData[3] = (byte)(crc16 >> 8);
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
