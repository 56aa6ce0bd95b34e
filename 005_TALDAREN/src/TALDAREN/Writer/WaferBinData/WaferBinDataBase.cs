/*
 * Holds one wafer record filled by WaferBinFileLoader.SetWaferData. DataLength is the decoded
 * header field, while WaferBinDataSize is the live list count, so it becomes 0 when a caller
 * clears the list.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Writer.WaferBinData
{
    /// <summary>
    /// 晶圆数据
    /// </summary>

    [Serializable]
    public class WaferBinDataBase
    {
        private List<byte> _waferBinDatas = new List<byte>();

        public WaferBinDataBase() { }

        public List<byte> WaferBinDatas { get { return _waferBinDatas; } }
        public int WaferBinDataSize { get { return _waferBinDatas.Count; } }
        public UInt16 DataLength { get; set; }
        public UInt16 CRC16 { get; set; }
        public UInt16 SeriesID { get; set; }
        public byte WriterTypeData { get; set; }
        public UInt32 BSPVersion { get; set; }
        public UInt32 DllVersion { get; set; }
    }
}
