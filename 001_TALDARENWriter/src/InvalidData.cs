/*
 * Records the differences between the expected data and the bytes read back from the MCU, keyed by
 * position. AddInvalidData chooses the key and the formatting: 16-bit words keyed by word index,
 * or single bytes keyed by byte index. Only the first difference recorded for a key is kept.
 */
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 无效数据对
    /// </summary>
    public class InvalidData
    {
        private McuSeriesType _mcuSeriesType;
        private DataType _invalidDataType;
        public DataType InvalidDataType
        {
            get { return _invalidDataType; }
            set { _invalidDataType = value; }
        }
        /// <summary>
        /// Keys are word indexes in 16-bit mode and byte indexes in 8-bit mode. Values hold both
        /// sides as hex strings.
        /// </summary>
        public Dictionary<int, InvalidDataBase> InvalidDataPairs = new Dictionary<int, InvalidDataBase>();

        public InvalidData(McuSeriesType mcuSeriesType, DataType dataType)
        {
            _mcuSeriesType = mcuSeriesType;
            _invalidDataType = dataType;
        }

        public void AddInvalidData(List<byte> datas, int index, byte[] mcuDatas, int mcuDataIndex)
        {
            // ROM, config and boot ROM are paired into 16-bit words only for the
            // M05_TALDAREN51F5420ES0 series. EEPROM is paired only when the MCU's EEBitNum is
            // above 8.
            if (DataType.Rom == _invalidDataType || DataType.Config == _invalidDataType || DataType.BootRom == _invalidDataType)//插件8051内核的ROM和Config都是16Bits区域
            {
                if (McuSeriesType.M05_TALDAREN51F5420ES0 == this._mcuSeriesType)
                {
                    this.SetInvalidDataBit16(datas, index, mcuDatas, mcuDataIndex);
                    return;
                }
                else
                {
                    this.SetInvalidDataBit8(datas, index, mcuDatas, mcuDataIndex);
                    return;
                }
            }
            else
            {
                if (Global.WriterData[this._mcuSeriesType].McuInfo.EEBitNum > 8)//EEPROM超过8bits
                {
                    this.SetInvalidDataBit16(datas, index, mcuDatas, mcuDataIndex);
                    return;
                }
                else
                {
                    this.SetInvalidDataBit8(datas, index, mcuDatas, mcuDataIndex);
                    return;
                }
            }
        }

        /// <summary>
        /// A byte index maps to word index/2, and both bytes of the word are shown low byte first.
        /// For example, at index 5 with datas[4]=0x34 and datas[5]=0x12, key 2 gets "1234".
        /// </summary>
        private void SetInvalidDataBit16(List<byte> datas, int index, byte[] mcuDatas, int mcuDataIndex)
        {
            int originData = 0;
            int mcuData = 0;
            int pairIndex = 0;
            InvalidDataBase invalidDataBase = new InvalidDataBase();

            pairIndex = index / 2;
            // An even index that is the last byte of the list matches neither branch, so both
            // values stay 0 and "0000" is recorded.
            if (index % 2 == 0  && (index + 1) < datas.Count)
            {
                originData = datas[index] + (datas[index + 1] << 8);
                mcuData = mcuDatas[mcuDataIndex] + (mcuDatas[mcuDataIndex + 1] << 8);
            }
            else if (index % 2 == 1)
            {
                originData = datas[index - 1] + (datas[index] << 8);
                mcuData = mcuDatas[mcuDataIndex - 1] + (mcuDatas[mcuDataIndex] << 8);
            }
            invalidDataBase.OriginData = string.Format("{0:X4}", originData);
            invalidDataBase.McuData = string.Format("{0:X4}", mcuData);
            // When both bytes of a word differ, the second call finds the key already present and
            // adds nothing, so each word is listed once.
            if (!this.InvalidDataPairs.ContainsKey(pairIndex))
            {
                this.InvalidDataPairs.Add(pairIndex, invalidDataBase);
            }
        }

        private void SetInvalidDataBit8(List<byte> datas, int index, byte[] mcuDatas, int mcuDataIndex)
        {
            InvalidDataBase invalidDataBase = new InvalidDataBase();

            // Each byte is shown as two hex digits, keyed by its own index.
            invalidDataBase.OriginData = string.Format("{0:X2}", datas[index]);
            invalidDataBase.McuData = string.Format("{0:X2}", mcuDatas[mcuDataIndex]);
            if (!this.InvalidDataPairs.ContainsKey(index))
            {
                this.InvalidDataPairs.Add(index, invalidDataBase);
            }
        }
    }

    /// <summary>
    /// 无效数据对基类
    /// </summary>
    public class InvalidDataBase
    {
        private string _originData;
        private string _mcuData;

        public string OriginData
        {
            get { return _originData; }
            set { _originData = value; }
        }

        public string McuData
        {
            get { return _mcuData; }
            set { _mcuData = value; }
        }

        public InvalidDataBase()
        { }
    }
}
