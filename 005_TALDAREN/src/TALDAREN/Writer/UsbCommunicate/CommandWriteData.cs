/*
 * Sends a byte sequence to the device over HID one chunk per call. The constructor fixes the
 * command type and the source bytes. Each ExecuteCommand call packs the next chunk behind a
 * six-byte header, encrypts, writes, reads the reply and verifies it. Because the caller's offset
 * is advanced by the chunk size, repeated calls walk through the data.
 */
using System.Collections.ObjectModel;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    /// <summary>
    /// 与USB互通的命令类
    /// </summary>
    sealed class CommandWriteData : AbstractUsbCommand
    {
        private TALDARENCommandType _cmdType;
        private ReadOnlyCollection<byte> _originDatas;
        private int _datasLen;

        public CommandWriteData(TALDARENCommandType cmdType, ReadOnlyCollection<byte> originDatas)
        {
            _cmdType = cmdType;
            _originDatas = originDatas;
            _datasLen = _originDatas.Count;
        }

        public override TALDARENCommandType CommandType
        {
            get { return _cmdType; }
        }

        public bool ExecuteCommand(ref int offset, byte imageNumber)
        {
            int num = MAX_SEND_DATA_LEN;
            // The chunk is capped at MAX_SEND_DATA_LEN, and the last chunk takes only what
            // remains. For example, 10 bytes left gives num 10, and an offset equal to the length
            // gives num 0, so only the header is sent.
            if ((_datasLen - offset) < MAX_SEND_DATA_LEN)
            {
                num = _datasLen - offset;
            }

            // The length byte counts the six header bytes plus the payload.
            _usbWriteData[0] = (byte)(num + 6);//command data length
            _usbWriteData[1] = (byte)(_cmdType);//command type
            _usbWriteData[2] = imageNumber;
            // The offset goes out low byte first in three bytes, so 0x012345 becomes 0x45, 0x23,
            // 0x01; bits above 24 are dropped.
            _usbWriteData[3] = (byte)(offset & 0xFF);//24位数据总偏移
            _usbWriteData[4] = (byte)((offset & 0xFF00) >> 8);
            _usbWriteData[5] = (byte)((offset & 0xFF0000) >> 16);

            //设置发送固件数据
            for (int i = 0; i < num; i++)
            {
                // Incrementing the caller's offset here is what makes the next call start at the
                // following chunk.
                _usbWriteData[6 + i] = _originDatas[offset++];
            }

            // Runs only after the whole buffer is filled, so it sees the final header and payload.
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
    }
}
