/*
 * Parses a fixed-layout image file into chip sections. ReadDatas reads the whole file into
 * _allDatas, takes the chip name from the first 32 bytes, and asks the UpdateMcuName subscriber
 * whether that chip is supported. If it is, ReadDatas takes the rolling-code settings from byte
 * 32, the configuration words from byte 160, the ROM from byte 256, and the EEPROM directly after
 * the ROM bytes actually read. The ROM and EEPROM getters copy those sections onto the start of
 * the shared buffers in Global.WriterData. BootRom and Info return null, and SaveFile writes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TALDAREN.Forms;

namespace TALDAREN.Writer
{
    public class CmxFileDataProcessor : IFileDataProcessor
    {
        private String _fileName;
        private String _mcuName;
        private McuSeriesType _mcuType;
        private int _eedatasLen;
        /// <summary>
        /// The subscriber gets the parsed chip name and returns whether it is supported; with no
        /// subscriber, _isSupportCurMcu keeps its current value, which starts as true.
        /// </summary>
        public event Func<String, bool> UpdateMcuName;
        private readonly int HeadInfoLength = 160;
        private readonly int ConfigDataOffset = 160;
        private readonly int RomDataOffset = 256;
        private List<Byte> _allDatas = new List<byte>();
        private List<byte> _romDatas = new List<byte>();
        private List<int> _configDatas = new List<int>();
        private List<byte> _eepromDatas = new List<byte>();
        private RollingCodeDataBase _rollingCodeData = new RollingCodeDataBase();
        private int _romLen = 4095;
        private bool _isSupportCurMcu = true;

        public CmxFileDataProcessor(String fileName, McuSeriesType mcuType)
        {
            _fileName = fileName;
            _mcuType = mcuType;
        }
        public DynamicByteProvider RomByteProvider  
        {
            get
            {
                // Copies min(buffer length, parsed ROM length) bytes and, unlike the EEPROM
                // getter, always returns a provider even if nothing was copied.
                for (int i = 0; i < Global.WriterData[_mcuType].RomDatas.Count && i < _romDatas.Count; i++)
                {
                    Global.WriterData[_mcuType].RomDatas[i] = _romDatas[i];
                }

                return new DynamicByteProvider(Global.WriterData[_mcuType].RomDatas);
            }
        }

        public DynamicByteProvider BootRomByteProvider
        {
            get
            {
                return null;
            }
        }

        public DynamicByteProvider EepromByteProvider
        {
            get
            {
                for (int i = 0; i < Global.WriterData[_mcuType].EeDatas.Count && i < _eepromDatas.Count; i++)
                {
                    Global.WriterData[_mcuType].EeDatas[i] = _eepromDatas[i];
                }

                // A series whose EEPROM buffer is empty gets null rather than an empty provider.
                if (Global.WriterData[_mcuType].EeDatas.Count > 0)
                {
                    return new DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
                }

                return null;
            }
        }

        public DynamicByteProvider InfoByteProvider => null;

        public List<int> ConfigDatas => _configDatas;

        public RollingCodeDataBase RollingCodeData => _rollingCodeData;

        public bool IsSupportCurMcu => _isSupportCurMcu;


        public string McuName
        {
            get
            {
                return _mcuName;
            }
        }

        public void ReadDatas()
        {
            // Once any bytes have been loaded, later calls do nothing, even if the first call
            // stopped at the chip check.
            if (_allDatas.Count > 0)
            {
                return;
            }
            ReadFileData();
            // On rejection every section list stays empty, so the getters copy nothing into the
            // shared buffers.
            if (!UpdateMcuInfo())
            {
                return ;
            }
            ReadRollingCodeData();
            ReadConfigDatas(ConfigDataOffset );
            int romRealLen = 0;
            // The EEPROM offset uses the count actually read. For example, a 4096-byte ROM length
            // places EEPROM at byte 4352, while a file that ends inside the ROM puts the offset at
            // the end of the data, so no EEPROM is read.
            romRealLen = ReadRomDatas(RomDataOffset );
            ReadEepromDatas(RomDataOffset + romRealLen);
        }

        public void SaveFile()
        {
        }

        /// <summary>
        /// Takes up to _romLen bytes starting at offset, stopping early at the end of the file;
        /// returns the count taken.
        /// </summary>
        private int ReadRomDatas(int offset)
        {
            int additionLen = 0;
            int pos = 0;
            _romDatas.Clear();
            for (int i = 0; i < _romLen; i++)
            {
                pos = i + offset;
                if (pos >= _allDatas.Count)
                {
                    break;
                }
                _romDatas.Add(_allDatas[pos]);
                additionLen++;
            }
            return additionLen;
        }

        /// <summary>
        /// Each configuration value is a little-endian byte pair. For example, bytes 0x34 at 160
        /// and 0x12 at 161 give 0x1234. The loop reads at most CfgSize pairs and stops before a
        /// pair that is cut off by the end of the file.
        /// </summary>
        private void ReadConfigDatas(int offset)
        {
            int pos = 0;
            int pos1 = 0;
            for (int i = 0; i < Global.WriterData[_mcuType].CfgDataProcessor.CfgSize; i++)
            {
                pos = i * 2 + offset;
                pos1 = i * 2 + 1 + offset;
                if (pos1 >= _allDatas.Count)
                {
                    break;
                }
                _configDatas.Add((_allDatas[pos1] << 8) + _allDatas[pos]);
            }
        }

        private int ReadEepromDatas(int offset)
        {
            int additionLen = 0;
            int pos = 0;
            _eepromDatas.Clear();

            // An EEPROM section is taken only when byte 128 is 0xA2; otherwise the list stays
            // empty and the getter copies nothing.
            if (0xa2 == _allDatas[128])
            {
                for (int i = 0; i < _eedatasLen; i++)
                {
                    pos = i + offset;
                    if (pos >= _allDatas.Count)
                    {
                        break;
                    }
                    _eepromDatas.Add(_allDatas[pos]);
                    additionLen++;
                }
            }
            return additionLen;
        }

        private void ReadRollingCodeData()
        {
            // When byte 32 is 0x01, byte 33 gives the number of addresses and byte 35 the step.
            // The addresses are little-endian pairs from byte 36; for example, a length of 2 reads
            // bytes 36–37 and 38–39. Datas then gets one list of values 0x2C, 0x2D and so on, one
            // per address.
            if (0x01 == _allDatas[32])
            {
                _rollingCodeData.Enable = true;
                _rollingCodeData.Length = _allDatas[33];
                _rollingCodeData.Step = _allDatas[35];
                _rollingCodeData.Address.Clear();
                for (int i = 0; i < _rollingCodeData.Length; i++)
                {
                    _rollingCodeData.Address.Add((_allDatas[36 + i * 2 + 1] << 8) + _allDatas[36 + i * 2]);
                }
                _rollingCodeData.Datas.Clear();
                List<byte> rollingCodePos = new List<byte>();
                for (int i = 0; i < _rollingCodeData.Length; i++)
                {
                    rollingCodePos.Add((byte)(0x2C + i));
                }
                _rollingCodeData.Datas.Add(rollingCodePos);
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
        /// An open failure (missing or locked file) is passed on to the caller with its own cause.
        /// </summary>
        private void ReadFileData()
        {
            // The whole file is read byte by byte until EndOfStreamException; FileShare.Read still
            // lets other readers open the file but not writers.
            BinaryReader binaryReader = null;
            try
            {
                binaryReader = new BinaryReader(File.Open(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
            catch(Exception)
            {
                throw;
            }
            try
            {
                while (true)
                {
                    _allDatas.Add(binaryReader.ReadByte());
                }
            }
            catch (EndOfStreamException)
            {
                //breach exception
            }
            binaryReader.Close();
        }

        private bool UpdateMcuInfo()
        {
            // Both lengths are reset so that a rejected or too-short file leads to no ROM or
            // EEPROM bytes being read.
            _romLen = 0;
            _eedatasLen = 0;
            // A file shorter than the header holds no chip's image, and is refused as one.
            if (_allDatas.Count < RomDataOffset)
            {
                _isSupportCurMcu = false;
                return _isSupportCurMcu;
            }
            StringBuilder curMcuName = new StringBuilder();

            // The name is the ASCII text of bytes 0–31, cut at the first 0x21 byte if there is
            // one.
            for (int i = 0; i < 32; i++)
            {
                if (_allDatas[i] == 0x21)
                {
                    break;
                }
                curMcuName.Append(AsciiToChar(_allDatas[i]));
            }
            _mcuName = curMcuName.ToString();

            //report this info to caller.
            if (UpdateMcuName != null)
            {
                _isSupportCurMcu = UpdateMcuName(_mcuName);
            }

            //update eeprom and rom data
            if (_isSupportCurMcu)
            {
                if (_mcuType == McuSeriesType.Pic)
                {
                    // For example, a RomSize of 1024 makes ReadRomDatas take 2048 bytes from the
                    // file.
                    _romLen = Global.WriterData[_mcuType].McuInfo.RomSize * 2; //pic cmx is 8位存放一个word，所以需要 * 2
                    _eedatasLen = Global.WriterData[_mcuType].McuInfo.EepromSize * 2;
                }
                else
                {
                    _romLen = Global.WriterData[_mcuType].McuInfo.RomSize;
                    _eedatasLen = Global.WriterData[_mcuType].McuInfo.EepromSize;
                }
            }

            return _isSupportCurMcu;
        }

        /// <summary>
        /// ASCIIEncoding turns any byte above 0x7F into '?', so such bytes show up in the name as
        /// that character.
        /// </summary>
        private String AsciiToChar(Byte ascCode)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            Byte[] byteArray = new Byte[] { ascCode };
            return asciiEncoding.GetString(byteArray);
        }
    }
}
