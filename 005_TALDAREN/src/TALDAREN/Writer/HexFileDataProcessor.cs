/*
 * Reads Intel HEX text into a sorted map from absolute address to record bytes, then copies those
 * bytes into the global ROM, BootROM, EEPROM or Info buffer of the selected MCU. It can also write
 * bytes back out as HEX records. ReadDatas must run before any provider getter. Each getter resets
 * the address info of its own region and sets IsAddressOutOfRange, so that flag reflects only the
 * getter called last. SaveFile splits a byte list into data records of up to 16 bytes, with an
 * extended linear address record at each 64K boundary; with no bytes supplied it first packs the
 * global buffers through GetAllData. GetAddressInfo returns copies of the recorded addresses,
 * halved for Mcu0953.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TALDAREN.Forms;
namespace TALDAREN.Writer
{
    /// <summary>
    /// HEX文件数据处理器
    /// </summary>
    public class HexFileDataProcessor:IFileDataProcessor
    {
        #region 变量
        /// <summary>
        /// Path that ReadDatas reads from and SaveFile overwrites.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// 起始位置，高位地址未加入
        /// </summary>
        private int _startAdress;
        /// <summary>
        /// Bytes that SaveFile() writes; when this is empty at save time it is filled from
        /// GetAllData.
        /// </summary>
        private List<byte> _datas = new List<byte>();
        /// <summary>
        /// 按地址排序的数据
        /// </summary>
        private SortedDictionary<int,List<byte>> _allDatas=new SortedDictionary<int, List<byte>>();
        //地址信息
        private Dictionary<DataType, AddressInfoOfHexFile> _addrInfos = new Dictionary<DataType, AddressInfoOfHexFile>();
        //每行数据长度
        private readonly int DefaultDataLenPerLine = 16;
        //是否包含EE
        private bool _isIncludeEE;
        //MCU型号
        private McuSeriesType _mcuType;
        #endregion

        #region 构造函数
        /// <summary>
        /// Registers all four regions so GetAddressInfo finds them even before any getter has run.
        /// </summary>
        public HexFileDataProcessor(string fileName)
        {
            this._fileName = fileName;
            _addrInfos.Add(DataType.Rom, new AddressInfoOfHexFile());
            _addrInfos.Add(DataType.Eeprom, new AddressInfoOfHexFile());
            _addrInfos.Add(DataType.BootRom, new AddressInfoOfHexFile());
            _addrInfos.Add(DataType.Info, new AddressInfoOfHexFile());
        }
        /// <summary>
        /// Constructor for reading. mcuType selects the Global.WriterData entry that the getters
        /// fill, and isIncludeEE makes the ROM getter skip the EE window and the EEPROM getter use
        /// that window.
        /// </summary>
        public HexFileDataProcessor(string fileName,McuSeriesType mcuType, bool isIncludeEE=false)
            : this(fileName)
        {
            _mcuType = mcuType;
            _isIncludeEE = isIncludeEE;
        }
        /// <summary>
        /// Constructor for writing. The given bytes are copied; a null list leaves _datas empty, so
        /// SaveFile() builds the image from the global buffers instead.
        /// </summary>
        public HexFileDataProcessor(string fileName, List<byte> datas, int startAdress=0)
            : this(fileName)
        {
            _startAdress = startAdress;
            if (datas != null)
            {
                _datas.AddRange(datas);
            }
        }
        #endregion

        #region 属性
        public bool IsIncludeEE
        {
            get { return _isIncludeEE; }
        }
        /// <summary>
        /// Set by every provider getter: true when at least one byte lay past the end of that
        /// getter's region.
        /// </summary>
        public bool IsAddressOutOfRange
        {
            get;
            private set;
        }
        /// <summary>
        /// 获取ROM数据加载进内存后的数据指针
        /// </summary>
        public DynamicByteProvider RomByteProvider
        {
            get
            {
                // eetempAdress and endAdress form a half-open EE window. Both stay 0 when EE is
                // excluded, so the window is empty and no byte matches it.
                int startAdress = 0;
                int eetempAdress = 0, endAdress = 0, rotempAddress = 0, romEndAddress = 0, remainAddress = -1;
                bool isRemainExist=false;

                _addrInfos[DataType.Rom] = new AddressInfoOfHexFile();
                if (_isIncludeEE
                    && Global.WriterData[_mcuType].McuInfo.EEStartAddr > 0
                    && Global.WriterData[_mcuType].McuInfo.EepromSize > 0)
                {
                    // When the EE width is above 8 bits, EE is addressed in words and the HEX file
                    // holds two bytes per word, so the window is doubled. For example, EEStartAddr
                    // 0x1000 with EepromSize 0x100 gives bytes 0x2000 to 0x21FF.
                    if (Global.WriterData[_mcuType].McuInfo.EEBitNum > 8)//Flash型
                    {
                        eetempAdress = Global.WriterData[_mcuType].McuInfo.EEStartAddr * 2;
                        endAdress = eetempAdress + Global.WriterData[_mcuType].McuInfo.EepromSize * 2;
                    }
                    else//EEPROM型
                    {
                        eetempAdress = Global.WriterData[_mcuType].McuInfo.EEStartAddr;                       
                        endAdress = eetempAdress + Global.WriterData[_mcuType].McuInfo.EepromSize;
                    }
                }
                // Mcu0953 ROM is word-addressed in the same way. For example, RomStartAddr 0 with
                // RomSize 0x800 covers file bytes 0 to 0xFFF.
                if (_mcuType == McuSeriesType.Mcu0953)
                {
                    rotempAddress = Global.WriterData[_mcuType].McuInfo.RomStartAddr * 2;
                    romEndAddress = rotempAddress + Global.WriterData[_mcuType].McuInfo.RomSize * 2;
                }
                else
                {
                    rotempAddress = Global.WriterData[_mcuType].McuInfo.RomStartAddr;
                    romEndAddress = rotempAddress + Global.WriterData[_mcuType].McuInfo.RomSize;
                }

                // Bytes below the ROM start that are outside the EE window are ignored. On the
                // first EE-window byte the rest of that record is skipped and the scan moves on to
                // the next record.
                foreach (KeyValuePair<int, List<byte>> keyValue in _allDatas)
                {
                    for (int i = 0; i < keyValue.Value.Count; i++)
                    {
                        startAdress = keyValue.Key + i;
                        if (startAdress >= eetempAdress && startAdress < endAdress)//EE数据
                        {
                            // Once any EE byte has been seen, the out-of-range flag further down
                            // stays false even if bytes exist past the ROM end.
                            isRemainExist = true;
                            break;
                        }
                        else if (startAdress >= rotempAddress)
                        {
                            if (startAdress < romEndAddress)//ROM数据范围
                            {
                                if (_addrInfos[DataType.Rom].StartDataAddr == -1)
                                {
                                    _addrInfos[DataType.Rom].StartDataAddr = startAdress;
                                }
                                // The index is the offset from the ROM start, so RomDatas must
                                // hold at least romEndAddress - rotempAddress entries or the
                                // indexer throws.
                                Global.WriterData[_mcuType].RomDatas[startAdress - rotempAddress] = keyValue.Value[i];
                                _addrInfos[DataType.Rom].EndDataAddr = startAdress;
                            }
                            else//Remain数据范围
                            {
                                // Keeps the lowest address past the ROM end; -1 means none has
                                // been found yet.
                                remainAddress = remainAddress == -1 || startAdress < remainAddress ? startAdress : remainAddress;                                
                            }
                        }
                    }
                }
                //Remain数据
                IsAddressOutOfRange = false;
                // Out of range only when no EE byte was found and at least one byte lay past the
                // ROM end.
                if (!isRemainExist && remainAddress != -1)
                {
                    _addrInfos[DataType.Rom].AbandonAddr = remainAddress;
                    IsAddressOutOfRange = true; 
                }

                // Wraps the shared global buffer that was just filled.
                return new DynamicByteProvider(Global.WriterData[_mcuType].RomDatas);
            }
        }
        /// <summary>
        /// 获取BootRom数据加载进内存后的数据指针
        /// </summary>
        public DynamicByteProvider BootRomByteProvider
        {
            get
            {
                int startAdress = 0;
                int remainAddr = -1;
                // BootROM addresses are taken from 0 without any offset, so the region is [0,
                // BootRomDatas.Count) and every file byte outside it counts as out of range.
                _addrInfos[DataType.BootRom] = new AddressInfoOfHexFile();
                foreach (KeyValuePair<int, List<byte>> keyValue in _allDatas)
                {
                    for (int i = 0; i < keyValue.Value.Count; i++)
                    {
                        startAdress = keyValue.Key + i;
                        if (startAdress < Global.WriterData[_mcuType].BootRomDatas.Count)
                        {
                            if (_addrInfos[DataType.BootRom].StartDataAddr == -1)
                            {
                                _addrInfos[DataType.BootRom].StartDataAddr = startAdress;
                            }
                            Global.WriterData[_mcuType].BootRomDatas[startAdress] = keyValue.Value[i];
                            _addrInfos[DataType.BootRom].EndDataAddr = startAdress;
                        }
                        else//Remain数据范围
                        {
                            remainAddr = remainAddr == -1 || startAdress < remainAddr ? startAdress : remainAddr;
                        }
                    }
                }
                IsAddressOutOfRange = false;
                if (remainAddr != -1)
                {
                    _addrInfos[DataType.BootRom].AbandonAddr = remainAddr;
                    IsAddressOutOfRange = true;
                }
                return new DynamicByteProvider(Global.WriterData[_mcuType].BootRomDatas);
            }
        }
        /// <summary>
        /// 获取EEPROM数据加载进内存后的数据指针
        /// </summary>
        public DynamicByteProvider EepromByteProvider
        {
            get
            {
                int startAdress = 0, remainAddr = -1;
                _addrInfos[DataType.Eeprom] = new AddressInfoOfHexFile();
                // With EE included, file bytes are placed relative to the EE window (doubled for
                // EE wider than 8 bits), and bytes below the window are ignored. Without EE,
                // addresses map directly from 0 to EeDatas.Count.
                if(_isIncludeEE)
                {
                    int tempAdress = 0, endAdress = 0;
                    if(Global.WriterData[_mcuType].McuInfo.EEBitNum>8)//Flash型
                    {
                        tempAdress = Global.WriterData[_mcuType].McuInfo.EEStartAddr * 2;
                        endAdress = tempAdress + Global.WriterData[_mcuType].McuInfo.EepromSize * 2;
                    }
                    else//EEPROM型
                    {
                        tempAdress = Global.WriterData[_mcuType].McuInfo.EEStartAddr; 
                        endAdress = tempAdress + Global.WriterData[_mcuType].McuInfo.EepromSize;
                    }

                    foreach (KeyValuePair<int, List<byte>> keyValue in _allDatas)
                    {
                        for (int i = 0; i < keyValue.Value.Count; i++)
                        {
                            startAdress = keyValue.Key + i;
                            if (startAdress >= tempAdress)
                            {
                                if (startAdress < endAdress)
                                {
                                    if (_addrInfos[DataType.Eeprom].StartDataAddr == -1)
                                    {
                                        _addrInfos[DataType.Eeprom].StartDataAddr = startAdress;
                                    }
                                    // EeDatas must hold at least endAdress - tempAdress entries
                                    // for this offset to stay in range.
                                    Global.WriterData[_mcuType].EeDatas[startAdress - tempAdress] = keyValue.Value[i];
                                    _addrInfos[DataType.Eeprom].EndDataAddr = startAdress;
                                }
                                else
                                {
                                    remainAddr = remainAddr == -1 || startAdress < remainAddr ? startAdress : remainAddr;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<int, List<byte>> keyValue in _allDatas)
                    {
                        for (int i = 0; i < keyValue.Value.Count; i++)
                        {
                            startAdress = keyValue.Key + i;
                            if (startAdress < Global.WriterData[_mcuType].EeDatas.Count)
                            {
                                if (_addrInfos[DataType.Eeprom].StartDataAddr == -1)
                                {
                                    _addrInfos[DataType.Eeprom].StartDataAddr = startAdress;
                                }
                                Global.WriterData[_mcuType].EeDatas[startAdress] = keyValue.Value[i];
                                _addrInfos[DataType.Eeprom].EndDataAddr = startAdress;
                            }
                            else//Remain数据范围
                            {
                                remainAddr = remainAddr == -1 || startAdress < remainAddr ? startAdress : remainAddr;
                            }
                        }
                    }
                }
                IsAddressOutOfRange = false;
                if (remainAddr != -1)
                {
                    _addrInfos[DataType.Eeprom].AbandonAddr = remainAddr;
                    IsAddressOutOfRange = true;
                }
                return new DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
            }
        }
        /// <summary>
        /// 获取info数据加载进内存后的数据指针
        /// </summary>
        public DynamicByteProvider InfoByteProvider
        {
            get
            {
                int startAdress = 0,remainAddr=-1;
                // Info follows the BootROM rule: direct addresses from 0, and anything at or past
                // InfoDatas.Count counts as out of range.
                _addrInfos[DataType.Info] = new AddressInfoOfHexFile();
                foreach (KeyValuePair<int,List<byte>> keyValue in _allDatas)
                {
                    for (int i = 0; i < keyValue.Value.Count; i++)
                    {
                        startAdress = keyValue.Key + i;
                        if (startAdress < Global.WriterData[_mcuType].InfoDatas.Count)
                        {
                            if (_addrInfos[DataType.Info].StartDataAddr == -1)
                            {
                                _addrInfos[DataType.Info].StartDataAddr = startAdress;
                            }
                            Global.WriterData[_mcuType].InfoDatas[startAdress] = keyValue.Value[i];
                            _addrInfos[DataType.Info].EndDataAddr = startAdress;
                        }
                        else//Remain数据范围
                        {
                            remainAddr = remainAddr == -1 || startAdress < remainAddr ? startAdress : remainAddr;
                        }
                    }
                }
                IsAddressOutOfRange = false;
                if (remainAddr != -1)
                {
                    _addrInfos[DataType.Info].AbandonAddr = remainAddr;
                    IsAddressOutOfRange = true;
                }
                return new DynamicByteProvider(Global.WriterData[_mcuType].InfoDatas);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by callers affect the next SaveFile().
        /// </summary>
        public List<byte> Datas
        {
            get
            {
                return _datas;
            }
        }
        #endregion
        
        #region 方法
        /// <summary>
        /// 读取文件数据
        /// </summary>
        public void ReadDatas()
        {
            // Each line is parsed as ':' plus byte count (2 hex digits), offset (4), record type
            // (2), data and checksum. The checksum is not verified. A blank or short line makes
            // Substring throw, which ends the read; bytes stored before that point stay in
            // _allDatas.
            using (StreamReader sr = new StreamReader(_fileName, Encoding.Default))
            {
                byte recordType = 0;
                int dataLen = 0;
                int currentAddress = 0;
                string strLine;
                string recordData = "";
                int baseAddress = 0;
                bool isExceedOneMB=false;
                _allDatas.Clear();
                while (sr.Peek() > 0)
                {
                    strLine = sr.ReadLine();
                    try
                    {
                        dataLen = Convert.ToInt32(strLine.Substring(1, 2), 16);
                        recordType = Convert.ToByte(strLine.Substring(7, 2), 16);
                        // Type 1 ends reading; lines after it are never parsed.
                        if (1 == recordType)//End of File record
                        {
                            break;
                        }
                        else if (2 == recordType || 4 == recordType)//Extended Segment Address record or Extended Linear Address record
                        {
                            // The payload is read big-endian. For example, type 4 with data "0001"
                            // gives 0x0001 << 16 = 0x10000, and type 2 with "1000" gives 0x1000 <<
                            // 4 = 0x10000.
                            recordData = strLine.Substring(9, dataLen * 2);
                            // Reset here so that each extended address record replaces the
                            // previous base instead of adding to it.
                            baseAddress = 0;
                            for (int i = 0; i < dataLen; i++)
                            {
                                baseAddress += Convert.ToByte(recordData.Substring(i * 2, 2), 16) << (dataLen - 1 - i) * 8;
                            }
                            if (2 == recordType)
                            {
                                baseAddress <<= 4;  //段地址左移4位得到基地址
                            }
                            else if (4 == recordType)
                            {
                                baseAddress <<= 16;//线性地址左移16位得到高16位地址
                            }
                        }
                        else//data record 
                        {
                            currentAddress = Convert.ToInt32(strLine.Substring(3, 4), 16) + baseAddress;
                            // Only type 0 records with data are stored; other record types reach
                            // this branch but are dropped.
                            if (dataLen > 0 && recordType == 0)
                            {
                                recordData = strLine.Substring(9, dataLen * 2);
                                List<byte> datas = new List<byte>();
                                for (int i = 0; i < dataLen; i++)
                                {
                                    datas.Add(Convert.ToByte(recordData.Substring(i * 2, 2), 16));
                                }
                                // When two records resolve to the same absolute address, the later
                                // one replaces the whole byte list of the earlier one and the
                                // warning is queued.
                                if (_allDatas.ContainsKey(currentAddress))
                                {
                                    _allDatas[currentAddress] = datas;
                                    isExceedOneMB = true;
                                }
                                else
                                {
                                    _allDatas.Add(currentAddress, datas);
                                }
                            }
                        }
                    }
                    catch (System.Exception exception)
                    {
                        throw exception;
                    }

                }
                sr.Close();
                if (isExceedOneMB)
                {
                    // The warning is shown once, after the whole file has been read.
                    Global.ShowMessage(WriterStrings.HexOutputInfo);
                }
            }
        }
        /// <summary>
        /// 添加校验字节并保存文件
        /// </summary>
        public void SaveFile()
        {
            // The image is built only while _datas is empty. After the first save, later calls
            // write the same bytes even if the global buffers have changed.
            if (_datas.Count == 0)
            {
                _datas.AddRange(GetAllData());
            }
            SaveFile(_datas);
        }
        public void SaveFile(List<byte> datas)
        {
            // j indexes datas. lowBaseAddress is the 16-bit offset within the current 64K segment,
            // and hiBaseAddress is the segment's full upper address.
            int j = 0, dataCount = datas.Count, dataLen = 0;
            StringBuilder stringBuilder = new StringBuilder();
            //分配高字节, 可以处理4GB
            int hiBaseAddress = 0;
            int lowBaseAddress=_startAdress;
            string hexData;
            while (j < dataCount)
            {
                dataLen = dataCount - j >= DefaultDataLenPerLine ? DefaultDataLenPerLine : dataCount - j;
                // A record would cross the segment end. For example, with offset 0xFFF8 and 16
                // bytes left, dataLen becomes 8 and an 8-byte record is written at 0xFFF8. Then
                // ":020000040001F9" follows, and the remaining 8 bytes go at 0x0000 on the next
                // pass.
                if (lowBaseAddress + dataLen - 1 > 0xFFFF) //high 64K space
                {
                    hiBaseAddress += 0x10000;
                    dataLen = 0xFFFF - lowBaseAddress + 1;
                    // dataLen is 0 when the previous record ended exactly at the segment end (for
                    // example 0xFFF0 + 16 = 0x10000). In that case only the extended address
                    // record is written.
                    if (dataLen > 0)
                    {
                        //此处两个if主要是为了将dataLen=0xFFFF - lowBaseAddress + 1;的长度硬凑进去，
                        //避免>64K行出现。
                        hexData = string.Format("{0:X2}{1:X4}00", dataLen, lowBaseAddress);
                        //get the HEX file data
                        for (int i = 0; i < dataLen; i++)
                        {
                            hexData += string.Format("{0:X2}", datas[j++]);
                        }
                        stringBuilder.AppendFormat(":{0}{1:X2}\r\n", hexData, GetChecksum(hexData));

                        lowBaseAddress += dataLen;
                    }
                    // Shifting back by 16 gives the segment number that the type 4 record carries
                    // as four hex digits.
                    hexData = string.Format("02000004{0:X4}", hiBaseAddress >> 16);
                    stringBuilder.AppendFormat(":{0}{1:X2}\r\n", hexData, GetChecksum(hexData));
                    
                    lowBaseAddress = 0;
                }
                else
                {
                    hexData = string.Format("{0:X2}{1:X4}00", dataLen, lowBaseAddress);
                    //get the HEX file data
                    for (int i = 0; i < dataLen; i++)
                    {
                        hexData += string.Format("{0:X2}", datas[j++]);
                    }
                    stringBuilder.AppendFormat(":{0}{1:X2}\r\n", hexData, GetChecksum(hexData));

                    lowBaseAddress += dataLen;
                }
                
            }
            
            // End-of-file record, with no line break after it.
            stringBuilder.Append(":00000001FF");

            //write the data to HEX file
            try
            {
                // append is false, so any existing file is replaced.
                using (StreamWriter sw = new StreamWriter(_fileName, false))
                {
                    sw.Write(stringBuilder.ToString());
                    sw.Close();
                }
            }
            catch (System.Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored info. The result is null only for a
        /// type the constructor did not register.
        /// </summary>
        public AddressInfoOfHexFile GetAddressInfo(DataType dataType)
        {
            if (!_addrInfos.ContainsKey(dataType))
            {
                return null;
            }
            AddressInfoOfHexFile addrInfo = new AddressInfoOfHexFile();
            // For Mcu0953, byte addresses are halved into word addresses (for example 0x1FF
            // becomes 0xFF). -1 is kept for the start and abandon addresses.
            if (_mcuType == McuSeriesType.Mcu0953)
            {
                addrInfo.StartDataAddr = _addrInfos[dataType].StartDataAddr != -1 ? _addrInfos[dataType].StartDataAddr / 2 : -1;
                addrInfo.EndDataAddr = _addrInfos[dataType].EndDataAddr / 2;
                addrInfo.AbandonAddr = _addrInfos[dataType].AbandonAddr != -1 ? _addrInfos[dataType].AbandonAddr / 2 : -1;
            }
            else
            {
                addrInfo.StartDataAddr = _addrInfos[dataType].StartDataAddr;
                addrInfo.EndDataAddr = _addrInfos[dataType].EndDataAddr;
                addrInfo.AbandonAddr = _addrInfos[dataType].AbandonAddr != -1 ? _addrInfos[dataType].AbandonAddr : -1;
            }
            return addrInfo;
        }
        /// <summary>
        /// 每行添加校验
        /// </summary>
        /// <param name="strDatas"></param>
        /// <returns></returns>
        private byte GetChecksum(string strDatas)
        {
            // The result is the two's complement of the byte sum. For "0200000400 01" the sum is
            // 7, giving 256 - 7 = 0xF9. A sum divisible by 256 gives 256, which the byte cast
            // turns into 0.
            int sum = 0;
            if (strDatas.StartsWith(":"))
            {
                strDatas = strDatas.Substring(1);
            }
            for (int i = 0; i < strDatas.Length / 2; i++)
            {
                sum += Convert.ToByte(strDatas.Substring(i * 2, 2), 16);
            }
            return (byte)(256 - sum % 256);
        }
        #endregion

        #region======================ISPRD.bin文件分布排列方式==============================
        //******即低位地址算数就累加不需要取反
        //*******************************************************
        //ROM长度：16bit      ---> 低位在前
        //cfg长度：16bit      ---> 低位在前
        //EE长度：16bit       ---> 低位在前
        //ROM数据：nbit + 0xFF（若不是偶数）
        //BootROM的数据：n bit+0xff(若不是偶数)
        //CFG数据：cfg*16bit
        //EE的数据：EE*16bit
        //=======================================================
        private List<byte> GetAllData()
        {
            // The layout is three lengths, then ROM, BootROM, config, EE and optionally Info. Each
            // length is the four bytes that BitConverter returns for an int, in machine byte
            // order.
            List<byte> datas = new List<byte>();
            // Config bytes come from the config processor rather than from the HEX file.
            List<byte> cfgBytes = Global.WriterData[_mcuType].CfgDataProcessor.GetConfigByteDatas();//HEX文件里个的config擦出，需要从界面上获取config数据
            //ROM长度：16bit      ---> 低位在前

            byte[] romLen = BitConverter.GetBytes(Global.WriterData[_mcuType].RomDatas.Count
                + Global.WriterData[_mcuType].BootRomDatas.Count);
            //cfg长度：16bit      ---> 低位在前
            byte[] cfgLen = BitConverter.GetBytes(cfgBytes.Count);
            //EE长度：16bit       ---> 低位在前
            byte[] eepromLen = BitConverter.GetBytes(Global.WriterData[_mcuType].EeDatas.Count);

            datas.AddRange(romLen);
            datas.AddRange(cfgLen);
            datas.AddRange(eepromLen);
            //ROM数据：nbit + 0xFF（若不是偶数）
            datas.AddRange(Global.WriterData[_mcuType].RomDatas);
            //BootROM的数据：n bit+0xff(若不是偶数)
            if (Global.WriterData[_mcuType].BootRomDatas.Count > 0)
            {
                datas.AddRange(Global.WriterData[_mcuType].BootRomDatas);
            }
            //CFG数据：cfg*16bit
            datas.AddRange(cfgBytes);
            //EE的数据：EE*16bit
            if (Global.WriterData[_mcuType].McuInfo.EepromSize > 0)
            {
                // The EE length is always written, but the EE bytes are added only when the MCU
                // has EEPROM.
                datas.AddRange(Global.WriterData[_mcuType].EeDatas);
            }
            //Info的数据：Info*16bit
            if (Global.WriterData[_mcuType].InfoDatas.Count > 0)
            {
                // Info gets its own count prefix and is added only when the Info buffer is
                // non-empty.
                datas.AddRange(BitConverter.GetBytes(Global.WriterData[_mcuType].InfoDatas.Count));
                datas.AddRange(Global.WriterData[_mcuType].InfoDatas);
            }

            return datas;
        }
        #endregion
    }
}
