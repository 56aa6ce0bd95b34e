/*
 * Reads device memory in chunks, one request per call. The caller holds the offset, passes it by
 * reference and calls ExecuteCommand again until the offset reaches DataLen. Each request carries
 * the command type given at construction, the chunk start, the chunk length, the total length and
 * a diff size. The first chunk-length bytes of each reply are appended to Datas in order.
 */
using System.Collections.Generic;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandReadDataOnline : AbstractUsbCommand
    {
        /// <summary>
        /// The list grows across calls and is never cleared here, so one instance serves a single
        /// full read.
        /// </summary>
        private List<byte> _datas;
        private TALDARENCommandType _cmdType;
        private int _diffSize;
        private int _dataLen;

        public CommandReadDataOnline(TALDARENCommandType cmdType,int dataLen,int diffSize):
            base()
        {
            _datas = new List<byte>();
            _cmdType = cmdType;
            _dataLen = dataLen;
            _diffSize = diffSize;
        }

        public override TALDARENCommandType CommandType
        {
            get { return _cmdType; }
        }

        public List<byte> Datas
        {
            get { return _datas; }
        }

        public int DataLen
        {
            get { return _dataLen; }
        }

        public bool ExecuteCommand(ref int offset)
        {
            int maxReadLen = MAX_INPUT_DATA_LEN;

            // The last chunk is shortened. With a dataLen of 100 and an offset of 90, maxReadLen
            // becomes 10 whenever MAX_INPUT_DATA_LEN exceeds 10.
            if ((_dataLen - offset) < MAX_INPUT_DATA_LEN)
            {
                maxReadLen = _dataLen - offset;
            }

            _usbWriteData[0] = 11;
            _usbWriteData[1] = (byte)CommandType;
            // The offset goes out as 24 bits, little-endian, so 0x012345 is sent as 0x45, 0x23,
            // 0x01.
            _usbWriteData[2] = (byte)(offset & 0xff);
            _usbWriteData[3] = (byte)((offset >> 8) & 0xff);
            _usbWriteData[4] = (byte)((offset >> 16) & 0xff);
            _usbWriteData[5] = (byte)maxReadLen;
            _usbWriteData[6] = (byte)(_dataLen & 0xff);
            _usbWriteData[7] = (byte)((_dataLen >> 8) & 0xff);
            _usbWriteData[8] = (byte)((_dataLen >> 16) & 0xff);
            _usbWriteData[9] = (byte)_diffSize;
            _usbWriteData[10] = (byte)(_diffSize>>8);
            EncryptedWriteDatas();

            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
            {
                for (int i = 0; i < maxReadLen; i++)
                {
                    _datas.Add(_usbReadData[i]);
                }
                // The offset advances only after a successful read. On failure it stays where it
                // was, so the same chunk can be requested again.
                offset = offset + maxReadLen;
                return true;
            }
            return false;
        }
    }
}
