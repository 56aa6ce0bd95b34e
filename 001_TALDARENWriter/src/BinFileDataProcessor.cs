/*
 * Loads a raw binary image byte for byte into a list, pushes it into the shared per-series
 * buffers, or writes the list back to disk. ReadDatas has to run before the provider getters. Each
 * getter copies as much of the list as fits over the front of one Global.WriterData buffer for
 * _mcuType, then wraps that buffer in a new DynamicByteProvider. The ROM, boot ROM and EEPROM
 * getters all take the same bytes, since the file has no sections. The second constructor supplies
 * the list directly for SaveFile.
 */
using System.Collections.Generic;
using System.IO;

namespace TALDAREN.Writer
{
    public class BinFileDataProcessor : IFileDataProcessor
    {
        private string _fileName;
        /// <summary>
        /// Holds the whole file with no header or section split. ReadDatas appends to whatever it
        /// already holds.
        /// </summary>
        private List<byte> _datas = new List<byte>();
        private McuSeriesType _mcuType;

        public BinFileDataProcessor(string fileName, McuSeriesType mcuType)
        {
            _fileName = fileName;
            _mcuType = mcuType;
        }

        /// <summary>
        /// _mcuType is left at the enum's default value here, so the getters would address that
        /// series' buffers.
        /// </summary>
        public BinFileDataProcessor(string fileName, List<byte> datas)
        {
            _fileName = fileName;
            _datas.Clear();
            _datas.AddRange(datas);
        }

        #region IFileDataProcessor 成员

        public Forms.DynamicByteProvider RomByteProvider
        {
            get 
            {
                // Copies min(buffer count, list count) bytes. For example, a 1000-byte file over a
                // 4096-byte buffer overwrites indices 0..999 and keeps the rest, and file bytes
                // past the buffer's end are dropped.
                for (int i = 0; i < Global.WriterData[_mcuType].RomDatas.Count && i < _datas.Count; i++)
                {
                    Global.WriterData[_mcuType].RomDatas[i] = _datas[i];
                }
                return new Forms.DynamicByteProvider(Global.WriterData[_mcuType].RomDatas); 
            }
        }

        public Forms.DynamicByteProvider BootRomByteProvider
        {
            get
            {
                for (int i = 0; i < Global.WriterData[_mcuType].BootRomDatas.Count && i < _datas.Count; i++)
                {
                    Global.WriterData[_mcuType].BootRomDatas[i] = _datas[i];
                }
                return new Forms.DynamicByteProvider(Global.WriterData[_mcuType].BootRomDatas);
            }
        }

        public Forms.DynamicByteProvider EepromByteProvider
        {
            get 
            {
                for (int i = 0; i < Global.WriterData[_mcuType].EeDatas.Count && i < _datas.Count; i++)
                {
                    Global.WriterData[_mcuType].EeDatas[i] = _datas[i];
                }
                return new Forms.DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
            }
        }


        public void ReadDatas()
        {
            // An open failure propagates from here before the try. Inside, the loop ends only when
            // ReadByte throws EndOfStreamException at end of file, and the finally closes the
            // reader.
            BinaryReader br = new BinaryReader(new FileStream(_fileName, FileMode.Open, FileAccess.Read));
            try
            {
                while (true)
                {
                    this._datas.Add(br.ReadByte());
                }
            }
            catch (EndOfStreamException)
            {
            }
            finally
            {
                br.Close();
            }
        }


        public void SaveFile()
        {
            // FileMode.Create replaces any existing file, so the output is exactly the bytes held
            // in _datas.
            BinaryWriter bw = new BinaryWriter(new FileStream(_fileName, FileMode.Create, FileAccess.Write));
            try
            {
                bw.Write(_datas.ToArray());
            }
            catch (EndOfStreamException)
            {
            }
            finally
            {
                bw.Close();
            }
        }
        #endregion
    }
}
