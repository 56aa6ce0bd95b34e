/*
 * Reads device memory back over USB into the online copy of one area (ROM, config or EEPROM) in
 * chunks of at most MAX_INPUT_DATA_LEN bytes. The constructor picks the target list, Execute loops
 * sending offset and length requests through FrmConfiguration.UsbCommunicate, and each reply is
 * copied into the list at its offset. Progress is reported through DelegateSet as it goes.
 */
using System.Collections.Generic;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 读取数据
    /// 说明：endPoint:[in:0xAA, out:0xAA...], 0x1多余字节，[0]-MCU type;[1]-命令类型;[2:4]-首地址;[5]-Data Len;[Datas]-Data buffer;[CheckSum]-Data buffer 累加和
    /// </summary>
    class CommandReadDataOnline : CommandBase
    {
        private int _datasLen;
        private TALDARENCommandType _cmdType;
        private List<byte> _datas;

        public int DatasLen
        {
            get { return _datasLen; }
            set { _datasLen = value; }
        }
        public List<byte> Datas { get { return _datas; } }

        public CommandReadDataOnline(McuSeriesType mcuType, TALDARENCommandType cmdType)
            : base(mcuType)
        {
            _cmdType = cmdType;
            // Only the three VERIFY_DATA_* types select a list. Any other type leaves _datas null
            // and _datasLen 0, so Execute sends nothing and returns true.
            switch (_cmdType)
            {
                case TALDARENCommandType.VERIFY_DATA_ROM:
                    _datas = Global.WriterDataOnline[mcuType].RomDatas;
                    break;
                case TALDARENCommandType.VERIFY_DATA_CONFIG:
                    _datas = Global.WriterDataOnline[mcuType].CfgDataProcessor.GetConfigByteDatas();
                    break;
                case TALDARENCommandType.VERIFY_DATA_EEPROM:
                    _datas = Global.WriterDataOnline[mcuType].EeDatas;
                    break;
            }
            if (null != _datas)
            {
                _datasLen = _datas.Count;
            }
        }

        /// <summary>
        /// The progress bar is moved within progBarRange starting from progBarValue, and the value
        /// is never pushed past start plus range. Returns false on the first missing USB reply.
        /// </summary>
        public bool Execute(int progBarRange, ref int progBarValue, System.Text.StringBuilder log)
        {
            int splitRange = 1;
            int range = progBarRange + progBarValue;
            //等分分割进度条区域
            if (_datasLen >= MAX_INPUT_DATA_LEN)
            {
                int temp = _datasLen / MAX_INPUT_DATA_LEN;
                if (temp > 0 && temp < progBarRange)
                {
                    splitRange = progBarRange / temp;
                }
            }
            int offset = 0;
            int len = 0;
            while (_datasLen > offset)
            {
                if (_datasLen - offset >= MAX_INPUT_DATA_LEN)
                {
                    len = MAX_INPUT_DATA_LEN;
                }
                else
                {
                    len = _datasLen - offset;
                }
                byte[] output = GetOutputData(offset, len);
                byte[] input = FrmConfiguration.UsbCommunicate.Communicate(output);
                if (!ParseInputData(input, offset, len))
                {
                    DelegateSet.DelegateCollection.OnUpdateProgressBar(0);
                    return false;
                }
                offset += len;
                progBarValue += splitRange;
                progBarValue = progBarValue > range ? range : progBarValue;
                DelegateSet.DelegateCollection.OnUpdateProgressBar(progBarValue);
            }
            // The config bytes are stored through SetConfigDatas after all chunks have been read,
            // rather than being left only in the list.
            if (TALDARENCommandType.VERIFY_DATA_CONFIG == _cmdType)
            {
                Global.WriterDataOnline[McuType].SetConfigDatas(_datas, 0);
            }
            return true;
        }

        /// <summary>
        /// Byte 0 holds 0x06 and byte 1 the command type. Bytes 2 to 4 hold the offset as a
        /// little-endian 24-bit value, so offset 0x012345 becomes 45 23 01. Byte 5 holds the chunk
        /// length.
        /// </summary>
        public byte[] GetOutputData(int offset, int len)
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            output[0] = 0x06;
            output[1] = (byte)this._cmdType;
            output[2] = (byte)(offset & 0xFF);
            output[3] = (byte)((offset >> 8) & 0xFF);
            output[4] = (byte)((offset >> 16) & 0xFF);
            output[5] = (byte)len;
            this.UpdateOutputDatas(ref output);
            return output;
        }

        /// <summary>
        /// Copies the first len reply bytes to the same positions in the list, skipping any
        /// position at or past _datasLen. A null reply fails.
        /// </summary>
        public bool ParseInputData(byte[] input, int offset, int len)
        {
            if (null == input)
            {
                return false;
            }
            for (int index = 0; index < len; index++)
            {
                if (offset + index < _datasLen)
                {
                    _datas[offset + index] = input[index];
                }
            }
            return true;
        }

        /// <summary>
        /// Execute uses the offset-taking overloads. These base overrides return null and false.
        /// </summary>
        public override byte[] GetOutputData()
        {
            return null;
        }

        public override bool ParseInputData(TALDAREN.Socket.Core.CommunicateProtocol p, byte[] input, System.Text.StringBuilder log)
        {
            if (null != p)
            {
                byte[] datas = p.GetBodyDatas(input);
            }
            return false;
        }
    }
}
