/*
 * Builds and sends the rolling-code write command. ExecuteCommand writes the command type and
 * image number, then UpdateRCodeOutput appends one block for each of the two rolling-code
 * descriptors, advancing a shared byte offset. The rest up to index 57 is padded with 0xFF, a
 * CRC32 is appended, and byte 0 takes the final length. The buffer is then encrypted and sent. The
 * method returns false if the read returns -1 or Verify fails.
 */
using System.Linq;
using System.Collections.Generic;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandWriteRcode : AbstractUsbCommand
    {
        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.TALDAREN_COMMAND_WRITE_ROLLCODE_1; }
        }

        public bool ExecuteCommand(byte imageNumber, RollingCodeDataBase rc1Data, RollingCodeDataBase rc2Data, bool isSendData = true)
        {
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = imageNumber;

            byte offset = 3;
            UpdateRCodeOutput(ref offset, rc1Data, isSendData);
            UpdateRCodeOutput(ref offset, rc2Data, isSendData);

            // With two 18-byte blocks filling indices 3 to 38, padding covers 39 to 57, the CRC
            // lands at 58 to 61, and the length byte becomes 62.
            for (; offset < 58; offset++)
            {
                _usbWriteData[offset] = 0xFF;
            }

            // The CRC covers the 56 bytes from the image number through the padding and is stored
            // low byte first.
            uint nCrcVal = Global.GetCRC32(_usbWriteData.Skip(2).Take(56).ToArray()); //2, 56
            _usbWriteData[offset++] = (byte)(nCrcVal & 0xFF);
            _usbWriteData[offset++] = (byte)(nCrcVal >> 8 & 0xFF);
            _usbWriteData[offset++] = (byte)(nCrcVal >> 16 & 0xFF);
            _usbWriteData[offset++] = (byte)(nCrcVal >> 24 & 0xFF);
            _usbWriteData[0] = offset;

            EncryptedWriteDatas();

            //发送USB数据
            NativeMethods.WriteHid(_usbWriteData, (uint)MAX_OUTPUT_DATA_LEN);
            //接收USB数据
            if (NativeMethods.ReadHid(_usbReadData, (uint)MAX_INPUT_DATA_LEN) == -1)
                return false;
            //校验数据交换结果
            if (!Verify())
                return false;

            return true;
        }

        private void UpdateRCodeOutput(ref byte offset, RollingCodeDataBase rcodeData, bool isSendData)
        {
            int index = 0;
            // Takes at most four addresses, each packed low byte first into three bytes; the
            // offset then moves a fixed 12 whatever the count.
            for (index = 0; index < rcodeData.Address.Count && index < 4; index++)
            {
                _usbWriteData[offset + index * 3] = (byte)(rcodeData.Address[index] & 0xFF);
                _usbWriteData[offset + index * 3 + 1] = (byte)((rcodeData.Address[index] & 0xFF00) >> 8);
                _usbWriteData[offset + index * 3 + 2] = (byte)(rcodeData.Address[index] >> 16 & 0xFF);
            }
            offset += 12;

            // Only the first data entry is sent, up to four bytes; with isSendData false or no
            // entries, the four bytes are zeroed.
            if (isSendData && rcodeData.Datas.Count > 0)
            {
                List<byte> data = rcodeData.Datas[0];
                for (index = 0; index < data.Count && index < 4; index++)
                {
                    _usbWriteData[offset + index] = data[index];
                }
            }
            else
            {
                for (index = 0; index < 4; index++)
                {
                    _usbWriteData[offset + index] = 0;
                }
            }
            offset += 4;

            //设置个数及使能
            _usbWriteData[offset++] = rcodeData.Step;

            if (rcodeData.Enable)
            {
                // When the block is enabled, the length byte is shifted by Position in steps of
                // four, so Length 3 at Position 2 gives 11; a disabled block sends 0.
                if (0 == rcodeData.Position)
                {
                    _usbWriteData[offset++] = (byte)rcodeData.Length;
                }
                else if (1 == rcodeData.Position)
                {
                    _usbWriteData[offset++] = (byte)(rcodeData.Length + 4);
                }
                else if (2 == rcodeData.Position)
                {
                    _usbWriteData[offset++] = (byte)(rcodeData.Length + 8);
                }
            }
            else
            {
                _usbWriteData[offset++] = 0;
            }
        }
    }
}
