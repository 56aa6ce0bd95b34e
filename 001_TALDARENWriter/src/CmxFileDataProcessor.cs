/*
 * Parses a fixed-layout image file. The leading header bytes spell the chip name, rolling-code
 * settings start at byte 32, configuration data at byte 160, ROM bytes at byte 256, and EEPROM
 * bytes follow the ROM. ReadDatas drives the steps in order: load the file once, check the name
 * through DelegateSet and size the sections from Global.WriterData[_mcuType].McuInfo, then read
 * rolling code, configuration, ROM and EEPROM. The provider getters later copy the parsed ROM and
 * EEPROM into the shared per-series buffers. This format has no boot ROM section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TALDAREN.Writer
{
    public class CmxFileDataProcessor : IFileDataProcessor
    {
        #region Private Field

        private string _fileName;
        private string _mcuName;
        private McuSeriesType _mcuType;
        private List<byte> _allDatas = new List<byte>();
        private List<byte> _romDatas = new List<byte>();
        private List<byte> _eepromDatas = new List<byte>();
        private RollingCodeDataBase _rollingCodeData = new RollingCodeDataBase();
        /// <summary>
        /// UpdateMcuInfo zeroes both lengths before any section is read, so the initial 4095 never
        /// reaches ReadRomDatas.
        /// </summary>
        private int _romLen = 4095, _eedatasLen;
        private bool _isSupportCurMcu = true;
        #endregion

        #region offset
        /// <summary>
        /// The header occupies bytes 0..159. ROM starts at 256 however many configuration bytes are
        /// taken from offset 160.
        /// </summary>
        private readonly int HeadInfoLength = 160;
        private readonly int ConfigDataOffset = 160;
        private readonly int RomDataOffset = 256;
        #endregion


        public CmxFileDataProcessor(string fileName, McuSeriesType mcuType)
        {
            _fileName = fileName;
            _mcuType = mcuType;
        }

        #region IFileDataProcessor 成员

        public Forms.DynamicByteProvider RomByteProvider
        {
            get 
            {
                // Copies min(buffer count, parsed ROM count) bytes over the front of the shared
                // ROM buffer; the rest of the buffer keeps its values.
                for (int i = 0; i < Global.WriterData[_mcuType].RomDatas.Count && i < _romDatas.Count; i++)
                {
                    Global.WriterData[_mcuType].RomDatas[i] = _romDatas[i];
                }
                return new Forms.DynamicByteProvider(Global.WriterData[_mcuType].RomDatas); 
            }
        }

        public Forms.DynamicByteProvider BootRomByteProvider
        {
            get
            {
                // Callers receive null for the boot ROM with this file type.
                return null;
            }
        }

        public Forms.DynamicByteProvider EepromByteProvider
        {
            get 
            {
                for (int i = 0; i < Global.WriterData[_mcuType].EeDatas.Count && i < _eepromDatas.Count; i++)
                {
                    Global.WriterData[_mcuType].EeDatas[i] = _eepromDatas[i];
                }
                // A series whose EEPROM buffer is empty gets null instead of an empty provider.
                if (Global.WriterData[_mcuType].EeDatas.Count > 0)
                {
                    return new Forms.DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
                }
                return null;
            }
        }

        public bool IsSupportCurMcu
        {
            get
            {
                return _isSupportCurMcu;
            }
        }

        public string McuName
        {
            get
            {
                return _mcuName;
            }
        }

        public void ReadDatas()
        {
            // Once any bytes are loaded, later calls return at once and keep the earlier parse, so
            // rereading takes a new instance.
            if (_allDatas.Count > 0)
                return;
            else
                ReadFileData();

            // A refused chip name or a file shorter than 256 bytes stops the parse here, and
            // IsSupportCurMcu then reports false.
            if (!UpdateMcuInfo())
                return;
            ReadRollingCodeData();
            ReadConfigDatas(ConfigDataOffset);

            int readLen = 0;
            readLen = ReadRomDatas(RomDataOffset);
            // EEPROM starts where the ROM bytes actually read ended. A 4096-byte ROM puts it at
            // 256 + 4096 = 4352. If the file ends inside the ROM, this read starts at the end and
            // yields nothing.
            readLen = ReadEepromDatas(RomDataOffset + readLen);
        }

        public void SaveFile()
        {
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Read Rom Datas  
        /// </summary>
        /// <param name="offset">Offset value</param>
        /// <returns>The length of the data read.</returns>
        private int ReadRomDatas(int offset)
        {
            int len = 0;
            int index = 0;
            _romDatas.Clear();
            // Stops at _romLen bytes or at end of file, whichever comes first, and returns the
            // count actually copied.
            for (int i = 0; i < _romLen; i++)
            {
                index = i + offset;
                if (index >= _allDatas.Count)
                {
                    break;
                }
                _romDatas.Add(_allDatas[index]);
                len++;
            }
            return len;
        }

        /// <summary>
        /// Read Configuration Datas  
        /// </summary>
        /// <param name="offset">Offset value</param>
        private void ReadConfigDatas(int offset)
        {
            // Passes the whole file list with offset 160 rather than a slice; the shared series
            // data takes its bytes from there.
            Global.WriterData[_mcuType].SetConfigDatas(_allDatas, offset);
        }

        /// <summary>
        /// Read Eeprom Datas  
        /// </summary>
        /// <param name="offset">Offset value</param>
        /// <returns>The length of the data read.</returns>
        private int ReadEepromDatas(int offset)
        {
            int len = 0;
            int index = 0;
            _eepromDatas.Clear();

            // Header byte 128 decides whether an EEPROM section is read. For any other value
            // _eepromDatas stays empty and 0 is returned.
            if (0xA2 == _allDatas[128])  // Eeprom
            {
                for (int i = 0; i < _eedatasLen; i++)
                {
                    index = i + offset;
                    if (index >= _allDatas.Count)
                    {
                        break;
                    }
                    _eepromDatas.Add(_allDatas[index]);
                    len++;
                }
            }
            return len;
        }

        /// <summary>
        /// Read RollingCode Datas  
        /// </summary>
        private void ReadRollingCodeData()
        {
            // Header byte 32 equal to 0x01 turns rolling code on. Otherwise every setting is
            // reset, so nothing from an earlier parse remains.
            if (0x01 == _allDatas[32])  // Enable rollingcode
            {
                _rollingCodeData.Enable = true;
                // Byte 33 gives the number of address and data entries and byte 35 the step; byte
                // 34 is not read.
                _rollingCodeData.Length = (int)_allDatas[33];
                _rollingCodeData.Step = (byte)_allDatas[35];

                int i = 0;
                _rollingCodeData.Address.Clear();
                for (i = 0; i < _rollingCodeData.Length; i++)
                {
                    // Addresses are 16-bit little-endian pairs starting at byte 36. For example,
                    // 0x34 at byte 36 and 0x12 at byte 37 give address 0x1234 for entry 0.
                    _rollingCodeData.Address.Add(((int)_allDatas[36 + i * 2 + 1] << 8) + (int)_allDatas[36 + i * 2]);
                }

                _rollingCodeData.Datas.Clear();
                for (i = 0; i < _rollingCodeData.Length; i++)
                {
                    // Each stored value is a byte read from the file, starting at offset 44.
                    _rollingCodeData.Datas.Add(_allDatas[44 + i]);
                }
            }
            else
            {
                _rollingCodeData.Enable = false;
                _rollingCodeData.Length = 0;
                _rollingCodeData.Step = 0;
                _rollingCodeData.Address.Clear();
                _rollingCodeData.Datas.Clear();
            }
        }

        /// <summary>
        /// Read all data of file
        /// </summary>
        private void ReadFileData()
        {
            BinaryReader br = null;
            try
            {
                // An open failure (missing or locked file) is passed on to the caller with its own
                // cause, as the bin and hex readers pass theirs.
                br = new BinaryReader(File.Open(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
            catch (System.Exception)
            {
                throw;
            }

            try
            {
                while (true)
                {
                    // Bytes are appended until ReadByte throws EndOfStreamException at end of
                    // file.
                    this._allDatas.Add(br.ReadByte());
                }
            }
            catch (EndOfStreamException)
            {
            }
            br.Close();
        }

        private bool UpdateMcuInfo()
        {
            // Zeroing both lengths first means a refused file leaves no ROM or EEPROM length from
            // an earlier check.
            _romLen = 0;
            _eedatasLen = 0;
            // A file shorter than the header holds no chip's image, and is refused as one.
            if (_allDatas.Count < RomDataOffset)
            {
                _isSupportCurMcu = false;
                return _isSupportCurMcu;
            }

            StringBuilder sb = new StringBuilder();
            // The name runs up to a 0x21 byte or through index 15, so it is at most 16 characters.
            // Each byte is decoded on its own.
            for (int i = 0; i < HeadInfoLength; i++)
            {
                if (0x21 == _allDatas[i] || i > 15)
                {
                    break;
                }
                sb.Append(this.AsciiToChar(_allDatas[i]));
            }
            _mcuName = sb.ToString();

            
            // The callback's boolean answer decides whether this chip is accepted. Section sizes
            // are read from McuInfo only after it returns true.
            if (DelegateSet.DelegateCollection.OnMcuNameChanged(_mcuName))
            {
                // FCCN sizes are doubled, so a RomSize of 2048 gives 4096 bytes. This matches the
                // two bytes per word that ConfigDataProcessor uses for this series.
                if (McuSeriesType.FCCN == _mcuType)
                {
                    _romLen = Global.WriterData[_mcuType].McuInfo.RomSize * 2;
                    _eedatasLen = Global.WriterData[_mcuType].McuInfo.EepromSize * 2;
                }
                else
                {
                    _romLen = Global.WriterData[_mcuType].McuInfo.RomSize;
                    _eedatasLen = Global.WriterData[_mcuType].McuInfo.EepromSize;
                }

                _isSupportCurMcu = true;
            }
            else
            {
                _isSupportCurMcu = false;
            }
            return _isSupportCurMcu;
        }

        /// <summary>
        /// Convert the decimal ASCII code into the corresponding text
        /// </summary>
        /// <param name="ascCode">ASCII code</param>
        /// <returns>Plain text corresponding to the ASCII code </returns>
        private  string AsciiToChar(byte ascCode)
        {
            // ASCIIEncoding maps only 0..127, so a byte above 0x7F decodes to '?'.
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            byte[] byteArray = new byte[] { ascCode };
            return asciiEncoding.GetString(byteArray); 
        }
        #endregion
    }
}
