/*
 * Fronts a WaferBinFileLoader. Loading runs on a background task, and the getters below go through
 * the loader, whose getters wait on events that the load sets. Callers start one load, then build
 * the key summary stream or pull single records by series ID or by file position.
 */
using System;
using System.Collections.Generic;
using TALDAREN.Writer;
using System.IO;
using System.Threading.Tasks;

namespace TALDAREN.Writer.WaferBinData
{
    public class WaferBinDataProcessor
    {
        /// <summary>
        /// This is a caller-supplied CRC routine, applied to count bytes starting at offset.
        /// </summary>
        public delegate UInt16 GetCRC16(byte[] datas, int offset, int count);
        // 允许加载的晶圆数据个数
        private const byte MAX_WAFER_DATA_COUNT = 50;

        private WaferBinFileLoader _fileLoader = new WaferBinFileLoader();

        public WaferBinDataProcessor()
        {
        }

        public byte[] FileDatas { get { return _fileLoader.Datas; } }

        public long FileDataLength { get { return _fileLoader.Length; } }

        public IList<WaferKeyDataBase> WaferKeyDatas { get { return _fileLoader.WaferKeyDatas; } }

        public int WaferKeyDataSize { get { return _fileLoader.WaferKeyDataSize; } }

        /// <summary>
        /// Prefers ./data/writer.fdat, loaded through the decrypting path, when that file exists;
        /// otherwise it reads ./data/writer.fdb as plain bytes.
        /// </summary>
        public void StartLoadFileThread()
        {
            Task.Factory.StartNew(() =>
           {
               string filename = "./data/writer.fdb";
               bool isEncrypted = false;
               if (File.Exists("./data/writer.fdat"))
               {
                   filename = "./data/writer.fdat";
                   isEncrypted = true;
               }
               _fileLoader.LoadAllFileData(filename, isEncrypted);
           });
        }

        public void StartLoadFileDataThread(byte[] datas)
        {
            Task.Factory.StartNew(() =>
            {
                _fileLoader.LoadAllData(datas);
            });
        }

        public byte[] GetWaferBinDataStream(GetCRC16 getCRC16)
        {
            // The stream is a 4-byte header followed by 4 bytes per key in the loader's sorted
            // order, each key written as SeriesId then CRC16, low byte first. For example, 3 keys
            // give a size of 16, stored as 0x10 0x00, and the CRC covers bytes 4 to 15.
            int size = (_fileLoader.WaferKeyDataSize * 4) + 4;
            byte[] datas = new byte[size];
            int index = 4;
            foreach (var key in WaferKeyDatas)
            {
                datas[index++] = (byte)key.SeriesId;
                datas[index++] = (byte)(key.SeriesId >> 8);
                datas[index++] = (byte)key.CRC16;
                datas[index++] = (byte)(key.CRC16 >> 8);
            }
            datas[0] = (byte)size;
            datas[1] = (byte)(size >> 8);
            var crc16 = getCRC16(datas, 4, _fileLoader.WaferKeyDataSize * 4);
            datas[2] = (byte)crc16;
            datas[3] = (byte)(crc16 >> 8);
            return datas;
        }

        public int GetWaferBinDataBySeriesId(UInt16 seriesId, byte curWriterType, WaferBinDataBase waferData)
        {
            int result = _fileLoader.LoadLoadDataBySeriesId(seriesId, waferData);
            if (result < 0)
            {
                return result;
            }

            // The low nibble of the record's writer type must share a bit with curWriterType, so
            // 0x81 matches low nibble 1 but not 2. When nothing matches, the bytes are cleared,
            // yet 0 is still returned.
            if ((curWriterType & (waferData.WriterTypeData & 0x0F)) == 0)
            {
                waferData.WaferBinDatas.Clear();
            }

            return 0;

        }
        public int GetWaferBinDataByFileIndex(byte fileIndex, WaferBinDataBase waferData)
        {
            int result = _fileLoader.LoadDataByFileIndex(fileIndex, waferData);
            if (result < 0)
            {
                return result;
            }

            return 0;

        }

        public int GetWaferBinDataSize(UInt16 seriesId)
        {
            // Returns the fixed record size 12288 when the header lists the ID, and 0 otherwise.
            int fileLen = 0;
            if (_fileLoader.IsContainSeriesId(seriesId) != -1)
                fileLen = WaferBinFileLoader.MAX_FILE_SIZE;
            return fileLen;
        }


        /// <summary>
        /// Maps four exact writer-type strings to codes; any other text, including a difference in
        /// case, gives 0.
        /// </summary>
        public byte GetWriterTypeData(string strWriterType)
        {
            if (strWriterType == "TALDAREN-WRITER V8")
                return 0x81;
            else if (strWriterType == "TALDAREN-WRITER_V8 PRO")
                return 0x82;
            else if (strWriterType == "TALDAREN-ICE8 PRO WRITER")
                return 0x88;
            else if (strWriterType == "TALDAREN-WRITER8-Lite")
                return 0x84;
            else
                return 0;
        }
    }
}
