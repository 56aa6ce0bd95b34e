/*
 * Collects the positions where expected image bytes differ from bytes read back from a chip, for
 * one memory type, with both values stored as hex strings. AddInvalidData chooses the mode from
 * the data type and series. ROM, Config and BootRom use 16-bit words for the Pic series and single
 * bytes otherwise, EEPROM uses words when EEBitNum exceeds 8, and Info always uses bytes. Only the
 * first entry for each key is kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TALDAREN.Writer
{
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
        /// In 16-bit mode the key is the word index (byte index / 2); in byte mode it is the byte
        /// index.
        /// </summary>
        public Dictionary<int, InvalidDataBase> InvalidDataPairs = new Dictionary<int, InvalidDataBase>();

        public InvalidData(McuSeriesType mcuSeriesType, DataType dataType)
        {
            _mcuSeriesType = mcuSeriesType;
            _invalidDataType = dataType;
        }

        /// <summary>
        /// index points into datas and mcuDataIndex into mcuDatas, each at the differing byte;
        /// DataType values not listed here record nothing.
        /// </summary>
        public void AddInvalidData(ReadOnlyCollection<Byte> datas, int index, Byte[] mcuDatas, int mcuDataIndex)
        {
            if (_invalidDataType == DataType.Rom || _invalidDataType == DataType.Config || _invalidDataType == DataType.BootRom)
            {
                if (_mcuSeriesType == McuSeriesType.Pic)
                {
                    SetInvalidDataBit16(datas, index, mcuDatas, mcuDataIndex);
                }
                else
                {
                    SetInvalidDataBit8(datas, index, mcuDatas, mcuDataIndex);
                }
            }
            else if (_invalidDataType == DataType.Eeprom)
            {
                if (Global.WriterData[_mcuSeriesType].McuInfo.EEBitNum > 8)
                {
                    SetInvalidDataBit16(datas, index, mcuDatas, mcuDataIndex);
                }
                else
                {
                    SetInvalidDataBit8(datas, index, mcuDatas, mcuDataIndex);
                }
            }
            else if (_invalidDataType == DataType.Info)
            {
                SetInvalidDataBit8(datas, index, mcuDatas, mcuDataIndex);
            }
        }

        private void SetInvalidDataBit16(ReadOnlyCollection<Byte> datas, int index, Byte[] mcuDatas, int mcuDataIndex)
        {
            int originData = 0;
            int mcuData = 0;
            int displayIndex = 0;
            InvalidDataBase invalidData = new InvalidDataBase();
            // Example: index 7 gives key 3 and pairs bytes 6 and 7 as low and high, so 0xCD then
            // 0xAB gives "ABCD".
            displayIndex = index / 2;

            // For an even index with no following byte, neither branch runs, and both values are
            // recorded as "0000".
            if (index % 2 == 0 && index + 1 < datas.Count)
            {
                originData = datas[index] + (datas[index + 1] << 8);
                mcuData = mcuDatas[mcuDataIndex] + (mcuDatas[mcuDataIndex + 1] << 8);
            }
            else if (index % 2 == 1)
            {
                originData = datas[index - 1] + (datas[index] << 8);
                mcuData = mcuDatas[mcuDataIndex - 1] + (mcuDatas[mcuDataIndex] << 8);
            }

            invalidData.OriginData = originData.ToString("X4");
            invalidData.McuData = mcuData.ToString("X4");
            // When both bytes of a word differ, the second call finds the key already present and
            // the first entry stays.
            if (!InvalidDataPairs.ContainsKey(displayIndex))
            {
                InvalidDataPairs.Add(displayIndex, invalidData);
            }
        }

        private void SetInvalidDataBit8(ReadOnlyCollection<Byte> datas, int index, Byte[] mcuDatas, int mcuDataIndex)
        {
            InvalidDataBase invalidData = new InvalidDataBase();
            // Example: a byte 0x0A is stored as "0A".
            invalidData.OriginData = datas[index].ToString("X2");
            invalidData.McuData = mcuDatas[mcuDataIndex].ToString("X2");
            if (!InvalidDataPairs.ContainsKey(index))
            {
                InvalidDataPairs.Add(index, invalidData);
            }
        }
    }

    /// <summary>
    /// Holds one mismatch as an expected-value string and a chip-value string.
    /// </summary>
    public class InvalidDataBase
    {
        private String _originData;
        private String _mcuData;

        public String OriginData
        {
            get { return _originData; }
            set { _originData = value; }
        }

        public String McuData
        {
            get { return _mcuData; }
            set { _mcuData = value; }
        }
    }
}
