/*
 * Parses a wafer data file made of a 1024-byte header listing series IDs, followed by fixed
 * 12288-byte records whose metadata starts 256 bytes in. A load method fills the raw bytes and
 * sets the file event, then builds a sorted key list and sets the key event. The getters wait on
 * the matching event, so they depend on that stage having run. Lookups go from series ID to header
 * position, and from header position to record offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;

namespace TALDAREN.Writer.WaferBinData
{
    public class WaferBinFileLoader
    {
        private const int HEADER_SIZE = 1024; // 晶圆数据文件中的文件头大小
        private const int EXTRA_DATA_SIZE = 256;
        public const int MAX_FILE_SIZE = 12 * 1024;

        private byte[] _datas;
        private long _length = 0;
        private string _fileName = "";
        AutoResetEventEx _loadfileDataEvent = new AutoResetEventEx(false);
        AutoResetEventEx _loadAllKeyDataEvent = new AutoResetEventEx(false);

        private List<WaferKeyDataBase> _waferKeyDataList = new List<WaferKeyDataBase>();

        public WaferBinFileLoader() { }

        public WaferBinFileLoader(string fileName)
        {
            _fileName = fileName;
        }

        public string FileName { get { return _fileName; } }
        public byte[] Datas
        {
            get
            {
                // This waits for a read or for LoadAllData to publish _datas; both read paths set
                // the event even when reading fails.
                _loadfileDataEvent.WaitOne();
                return _datas;
            }
        }

        public long Length
        {
            get
            {
                _loadfileDataEvent.WaitOne();
                return _length;
            }
        }

        public IList<WaferKeyDataBase> WaferKeyDatas
        {
            get
            {
                _loadAllKeyDataEvent.WaitOne();
                return _waferKeyDataList;
            }
        }

        public int WaferKeyDataSize
        {
            get
            {
                _loadAllKeyDataEvent.WaitOne();
                return _waferKeyDataList.Count;
            }
        }

        public void LoadAllFileData(string fileName, bool isEncrypted)
        {
            _fileName = fileName;

            if (isEncrypted)
                ReadEncryptedFile();
            else
                ReadFile();

            // This runs after the read so it sees the final _length, and the key event is set only
            // after the list is sorted.
            SetWaferDataList();
             
            _loadAllKeyDataEvent.Set();
        }

        public void LoadAllData(byte[] datas)
        {
            _length = datas.Length;
            _datas = datas;
            _loadfileDataEvent.Set();

            SetWaferDataList();
             
            _loadAllKeyDataEvent.Set();
        }

        public int LoadLoadDataBySeriesId(UInt16 seriesId, WaferBinDataBase waferData)
        {
            if (Datas == null)
                return -1;

            // The header position doubles as the record index for LoadDataByFileIndex; a null
            // Datas has already returned -1 above.
            int id = IsContainSeriesId(seriesId);

            return LoadDataByFileIndex(id, waferData);
        }

        public int LoadDataByFileIndex(int fileIndex, WaferBinDataBase waferData)
        {
            // -2 means the ID was not found, and -3 means the record would run past the data. For
            // example, index 2 starts at 1024+24576=25600, so it needs a Length of at least 37888.
            if (fileIndex == -1)
                return -2;
            int index = HEADER_SIZE + MAX_FILE_SIZE * fileIndex;
            if ((index + MAX_FILE_SIZE) > Length)
                return -3;
            SetWaferData(index, waferData);

            return 0;
        }

        public int IsContainSeriesId(UInt16 seriesId)
        {
            if (Datas == null)
                return -1;

            // Byte 0 is the ID count, and the IDs follow as little-endian pairs from byte 1, so
            // bytes 1-2 of 0x34 0x12 give ID 0x1234 at position 0. Scanning stops at the count or
            // at the end of the header.
            int id = 0;
            int num = Datas[0];

            for (int i = 1; i < Length; i += 2)
            { 
                if (i + 1 >= HEADER_SIZE)
                    break;
                if (id >= num)
                    break;
                if ((UInt16)(Datas[i + 1] << 8 | Datas[i]) == seriesId)
                    return id;
                id++;
            }

            return -1;
        }

        private bool ReadFile()
        {
            try
            {
                using (FileStream fs = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    _length = fs.Length;
                    _datas = new byte[fs.Length];
                    fs.Read(_datas, 0, _datas.Length);
                }
                return true;
            }
            catch
            {
                // A failed read leaves Length at 0 and Datas null, which the lookups later report
                // as -1.
                _length = 0;
                _datas = null;
                return false;
            }
            finally
            {
                // The event is set in finally, so waiters are released even when opening or
                // reading throws.
                _loadfileDataEvent.Set();
            }
        }

        private bool ReadEncryptedFile()
        {
            try
            {
                List<byte> datas = new List<byte>();
                WaferBinFileEncryptor.DecryptFile(_fileName, datas, "DECRYPTION_PASSWORD_PLACEHOLDER");
                _length = datas.Count;
                _datas = datas.ToArray();
                return true;
            }
            catch
            {
                _length = 0;
                _datas = null;
                return false;
            }
            finally
            {
                _loadfileDataEvent.Set();
            }
        }

        private void SetWaferData(int offset, WaferBinDataBase waferData)
        {
            UInt32 temp = 0;
            // The metadata sits 256 bytes into the record, and the copied wafer bytes start at
            // that same point, so they include the metadata.
            int index = offset + EXTRA_DATA_SIZE;
            waferData.DataLength = (UInt16)(Datas[index] + (Datas[1 + index] << 8));//正式数据长度
            waferData.CRC16 = (UInt16)(Datas[2 + index] + (Datas[3 + index] << 8));

            // SeriesID is bits 4-19 of bytes 5-7, so 0x30 0x12 0x04 form 0x041230 and give 0x4123.
            // The writer type is bits 4-11 of bytes 4-5, so 0x10 0x08 give 0x81.
            temp = (UInt32)((Datas[5 + index]) + (Datas[6 + index] << 8) + (Datas[7 + index] << 16));
            waferData.SeriesID = (UInt16)((temp & 0x0FFFF0) >> 4);

            //write type
            temp = (UInt16)(Datas[4 + index] + (Datas[5 + index] << 8));
            waferData.WriterTypeData = (byte)((temp & 0xFF0) >> 4);
            waferData.BSPVersion = (UInt32)Datas[8 + index] + ((UInt32)Datas[9 + index] << 8) + ((UInt32)Datas[10 + index] << 16) + ((UInt32)Datas[11 + index] << 24);
            waferData.DllVersion = (UInt32)Datas[12 + index] + ((UInt32)Datas[13 + index] << 8) + ((UInt32)Datas[14 + index] << 16) + ((UInt32)Datas[15 + index] << 24);

            waferData.WaferBinDatas.Clear();

            // 提取晶圆数据
            for (int j = 0; j < waferData.DataLength; j++)
            {
                waferData.WaferBinDatas.Add(Datas[index + j]);
            }
        }

        private void SetWaferDataList()
        {
            // Reads _datas and _length directly rather than through the waiting getters. After a
            // failed read _length is 0, so the loop never touches null data.
            int index = 0;
            byte fileIndex = 0;
            int offset = HEADER_SIZE;

            while (offset < _length)
            {
                // A trailing partial record is ignored, and new entries are appended to any
                // already in the list.
                if ((offset + MAX_FILE_SIZE) > _length)
                    break;
                index = offset + EXTRA_DATA_SIZE;
                var key = new WaferKeyDataBase()
                {
                    SeriesId = (UInt16)(((_datas[index + 5] + (_datas[index + 6] << 8) + (_datas[index + 7] << 16)) & 0x0FFFF0) >> 4),
                    CRC16 = (UInt16)(_datas[index + 2] + (_datas[index + 3] << 8)),
                    FileIndex = fileIndex
                };
                _waferKeyDataList.Add(key);

                offset += MAX_FILE_SIZE;
                // FileIndex keeps each record's file position before the list is sorted by series
                // ID and then by CRC16.
                fileIndex++;
            }

            if (_waferKeyDataList.Count > 0)
                _waferKeyDataList.Sort(new WaferKeyDataComparer());
        }
    }
}
