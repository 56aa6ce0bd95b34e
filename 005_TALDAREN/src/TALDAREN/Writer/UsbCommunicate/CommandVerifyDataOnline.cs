/*
 * Compares device memory with an expected byte sequence, chunk by chunk. Each call requests the
 * chunk at the caller's offset, compares every returned byte with the original, and hands each
 * mismatch to InvalidData. The caller passes the offset by reference and repeats until it reaches
 * DataLen. A true result only means the chunk was read, so any differences must be read from
 * InvalidData.
 */
using TALDAREN.USBHid.Core;
using System.Collections.ObjectModel;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandVerifyDataOnline : AbstractUsbCommand
    {
        private int _dataLen;
        private TALDARENCommandType _cmdType;
        private ReadOnlyCollection<byte> _originDatas;
        private InvalidData _invalidData;

        public CommandVerifyDataOnline(McuSeriesType mcuSeriesType, TALDARENCommandType cmdType, DataType dataType, ReadOnlyCollection<byte> originDatas):
            base()
        {
            _cmdType = cmdType;
            _originDatas = originDatas;
            // The total length is fixed at construction from the original collection.
            _dataLen = originDatas.Count;
            _invalidData = new InvalidData(mcuSeriesType,dataType);
        }

        public override TALDARENCommandType CommandType
        {
            get { return _cmdType; }
        }

        public InvalidData InvalidData
        {
            get { return _invalidData; }
        }

        public int  DataLen
        {
            get { return _dataLen; }
        }

        public bool ExecuteCommand(ref int offset)
        {
            int maxReadLen = MAX_INPUT_DATA_LEN;

            // With 100 bytes and an offset of 90, the last request asks for 10 bytes whenever
            // MAX_INPUT_DATA_LEN exceeds 10.
            if ((_dataLen - offset) < MAX_INPUT_DATA_LEN)
            {
                maxReadLen = _dataLen - offset;
            }

            // Nine bytes go out: length, command, 24-bit offset, chunk length and 24-bit total
            // length, all little-endian.
            _usbWriteData[0] = 9;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = (byte)(offset & 0xff);
            _usbWriteData[3] = (byte)((offset >> 8) & 0xff);
            _usbWriteData[4] = (byte)((offset >> 16) & 0xff);
            _usbWriteData[5] = (byte)maxReadLen;
            _usbWriteData[6] = (byte)(_dataLen & 0xff);
            _usbWriteData[7] = (byte)((_dataLen >> 8) & 0xff);
            _usbWriteData[8] = (byte)((_dataLen >> 16) & 0xff);
            EncryptedWriteDatas();

            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
            {
                for (int i = 0; i < maxReadLen; i++)
                {
                    if ((offset + i) < _dataLen)
                    {
                        if (_originDatas[(offset + i)] != _usbReadData[i])
                        {
                            // Each mismatch is recorded with its position in the original and its
                            // position in the reply.
                            _invalidData.AddInvalidData(_originDatas, offset + i, _usbReadData, i);
                        }
                    }
                }
                offset = offset + maxReadLen;
                return true;
            }
            return false;
        }

    }
}
