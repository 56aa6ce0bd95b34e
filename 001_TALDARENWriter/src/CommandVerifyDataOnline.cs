/*
 * Compares device memory with the online copy of one area (ROM, config or EEPROM). It reads the
 * area back over USB in chunks and records each differing byte in a shared InvalidData. The
 * chunking, request layout and progress stepping match the online read. Differences do not stop
 * the loop or cause failure; the caller inspects the InvalidData afterwards.
 */
using System.Collections.Generic;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    class CommandVerifyDataOnline : CommandBase
    {
        private int _datasLen;
        private TALDARENCommandType _cmdType;
        private List<byte> _datas;
        private InvalidData _invalidData;

        public int DatasLen
        {
            get { return _datasLen; }
            set { _datasLen = value; }
        }
        public List<byte> Datas { get { return _datas; } }

        public CommandVerifyDataOnline(McuSeriesType mcuType, TALDARENCommandType cmdType, InvalidData invalidData)
            : base(mcuType)
        {
            _cmdType = cmdType;
            // The InvalidData passed in is changed here: its type is set to match the area chosen,
            // which later decides whether bytes are paired into 16-bit words.
            _invalidData = invalidData;
            switch (_cmdType)
            {
                case TALDARENCommandType.VERIFY_DATA_ROM:
                    _datas = Global.WriterDataOnline[mcuType].RomDatas;
                    _invalidData.InvalidDataType = DataType.Rom;
                    break;
                case TALDARENCommandType.VERIFY_DATA_CONFIG:
                    _datas = Global.WriterDataOnline[mcuType].CfgDataProcessor.GetConfigByteDatas();
                    _invalidData.InvalidDataType = DataType.Config;
                    break;
                case TALDARENCommandType.VERIFY_DATA_EEPROM:
                    _datas = Global.WriterDataOnline[mcuType].EeDatas;
                    _invalidData.InvalidDataType = DataType.Eeprom;
                    break;
            }
            if (null != _datas)
            {
                _datasLen = _datas.Count;
            }
        }

        /// <summary>
        /// Returns false only when a USB reply is missing, and resets the progress bar in that
        /// case. Differences never make it fail.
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
            return true;
        }

        /// <summary>
        /// Byte 0 holds 0x06. Then come the command type, the offset as three little-endian bytes
        /// and the chunk length.
        /// </summary>
        public byte[] GetOutputData(int offset, int len)
        {
            byte[] output = new byte[MAX_OUTPUT_DATA_LEN];
            output[0] = 0x06;
            output[1] = (byte)_cmdType;
            output[2] = (byte)(offset & 0xFF);
            output[3] = (byte)((offset >> 8) & 0xFF);
            output[4] = (byte)((offset >> 16) & 0xFF);
            output[5] = (byte)len;
            UpdateOutputDatas(ref output);
            return output;
        }

        /// <summary>
        /// Each reply byte is compared with the expected byte at offset plus index, and positions
        /// past the end of the list are ignored. Every difference is passed to AddInvalidData,
        /// which keeps only the first entry per key.
        /// </summary>
        public bool ParseInputData(byte[] input, int offset, int len)
        {
            if (null == input)
            {
                return false;
            }
            for (int index = 0; index < len; index++)
            {
                if (offset + index < _datasLen && _datas[offset + index] != input[index])
                {
                    _invalidData.AddInvalidData(_datas, offset + index, input, index);
                }
            }
            return true;
        }

        public override byte[] GetOutputData()
        {
            return null;
        }

        /// <summary>
        /// Execute does not use this override. It accepts every input.
        /// </summary>
        public override bool ParseInputData(TALDAREN.Socket.Core.CommunicateProtocol p, byte[] input, System.Text.StringBuilder log)
        {
            return true;
        }
    }
}
