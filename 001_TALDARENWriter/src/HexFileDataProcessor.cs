/*
 * Loads Intel HEX files into the ROM, boot ROM and EEPROM buffers held per chip series in
 * Global.WriterData, and writes a byte list back out as HEX. ReadDatas must run first: it parses
 * the file into records keyed by absolute address. Each provider getter then copies those records
 * into its buffer, and the ROM and EEPROM getters update the start, end and rejected addresses on
 * each get. GetAddressInfo reports those addresses, so it reflects whichever getters ran last. The
 * second constructor serves SaveFile only and registers no address info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using TALDAREN.Forms;

namespace TALDAREN.Writer
{
    public class HexFileDataProcessor : IFileDataProcessor
    {
        #region 字段

        private string _fileName;
        /// <summary>
        /// Address of the first byte written by SaveFile.
        /// </summary>
        private int _startAdress; //开始地址
        private readonly int DefaultDataLenPerLine = 16; //每行显示数据的长度
        private List<byte> _datas = new List<byte>();
        /// <summary>
        /// Data records keyed by absolute start address; the sorted order lets every getter walk
        /// memory upward.
        /// </summary>
        private SortedDictionary<int, List<byte>> _allDatas = new SortedDictionary<int, List<byte>>();
        /// <summary>
        /// When set, the file holds both ROM and an EEPROM window, and the getters split the two by
        /// address.
        /// </summary>
        private bool _isIncludeEE;
        private McuSeriesType _mcuType;

        /// <summary>
        /// Start, end and rejected addresses found by the ROM and EEPROM getters, given as file
        /// byte addresses.
        /// </summary>
        private Dictionary<DataType, AddressInfoOfHexFile> _addrInfos = new Dictionary<DataType, AddressInfoOfHexFile>();

        #endregion

        #region 构造函数

        public HexFileDataProcessor(string fileName,McuSeriesType mcuType, bool isIncludeEE=false)
        {
            _fileName = fileName;
            _mcuType = mcuType;
            _isIncludeEE = isIncludeEE;

            _addrInfos.Add(DataType.Rom, new AddressInfoOfHexFile());
            _addrInfos.Add(DataType.Eeprom, new AddressInfoOfHexFile());
        }

        /// <summary>
        /// Used for saving: _mcuType stays at its default and _addrInfos stays empty, so
        /// GetAddressInfo returns null for every type.
        /// </summary>
        public HexFileDataProcessor(string fileName, List<byte> datas, int startAdress = 0)
        {
            _fileName = fileName;
            _startAdress = startAdress;
            _datas.Clear();
            _datas.AddRange(datas);
        }

        #endregion

        #region 属性

        public DynamicByteProvider RomByteProvider
        {
            get
            {
                int addr = 0;
                int existByteNum = 0;
                int abandonEEStartAddr = 0,abandonEEEndAddr=0; //Hex文件被舍弃的EE的起始地址范围--存擦12代芯片时此项要用到

                // The EEPROM window is given in file byte addresses; cells wider than 8 bits take
                // two bytes, so start and size are doubled. Example: EEStartAddr 0x100, EepromSize
                // 64 and EEBitNum 14 give the window 0x200 to 0x27F. With no window, both ends
                // stay 0 and the range test below never matches.
                if (_isIncludeEE&&Global.WriterData[_mcuType].McuInfo.EepromSize>0)
                {
                    if (Global.WriterData[_mcuType].McuInfo.EEBitNum > 8)
                    {
                        abandonEEStartAddr = Global.WriterData[_mcuType].McuInfo.EEStartAddr * 2;
                        abandonEEEndAddr = abandonEEStartAddr+Global.WriterData[_mcuType].McuInfo.EepromSize * 2;
                    }
                    else
                    {
                        abandonEEStartAddr = Global.WriterData[_mcuType].McuInfo.EEStartAddr;
                        abandonEEEndAddr = abandonEEStartAddr + Global.WriterData[_mcuType].McuInfo.EepromSize;
                    }
                }

                bool isBreakAll = false;

                foreach (var item in _allDatas)
                {
                    // existByteNum counts records, so only the first record sets the start
                    // address, even if its bytes later fall in the EEPROM window.
                    if (existByteNum == 0)
                    {
                        _addrInfos[DataType.Rom].StartDataAddr = item.Key;
                    }
                    for (int j = 0; j < item.Value.Count; j++)
                    {
                        addr = item.Key + j;
                        if (addr>= abandonEEStartAddr && addr < abandonEEEndAddr) //EE数据区域
                        {
                            // Drops the rest of this record only; the scan resumes with the next
                            // record.
                            break;
                        }
                        if (addr < Global.WriterData[_mcuType].RomDatas.Count)
                        {
                            Global.WriterData[_mcuType].RomDatas[addr] = item.Value[j];
                            //此处存储的后面的会覆盖前面相同的
                            //数值，因此最后一个将是当前的结束地址
                            _addrInfos[DataType.Rom].EndDataAddr = addr;
                        }
                        else
                        {
                            // The first address past the ROM buffer is kept as the rejected
                            // address and ends the whole scan.
                            _addrInfos[DataType.Rom].AbandonAddr = addr;
                            isBreakAll = true;
                            break;
                        }
                    }
                    if (isBreakAll)
                    {
                        break;
                    }
                    existByteNum++;
                }

                // The buffer in Global keeps the copied bytes, and every get writes the file data
                // into it again before wrapping it.
                return new DynamicByteProvider(Global.WriterData[_mcuType].RomDatas);
            }
        }

        public DynamicByteProvider BootRomByteProvider
        {
            get
            {
                int addr = 0;
                int existByteNum = 0;

                // Boot ROM copies addresses straight into its buffer; bytes past its end are
                // dropped per record, and no address info is recorded.
                foreach (var item in _allDatas)
                {
                    for (int j = 0; j < item.Value.Count; j++)
                    {
                        addr = item.Key + j;
                        if (addr >= Global.WriterData[_mcuType].BootRomDatas.Count)
                        {
                            break;
                        }
                        Global.WriterData[_mcuType].BootRomDatas[addr] = item.Value[j];
                    }
                    existByteNum++;
                }

                return new DynamicByteProvider(Global.WriterData[_mcuType].BootRomDatas);
            }
        }

        public DynamicByteProvider EepromByteProvider
        {
            get
            {
                int addr = 0;
                int existByteNum = 0;

                // With EEPROM included, the window bytes are packed into EeDatas from index 0 in
                // address order. Without it, the file is treated as an EEPROM image whose
                // addresses are the indexes.
                if (_isIncludeEE)
                {
                    if (Global.WriterData[_mcuType].McuInfo.EepromSize > 0)
                    {
                        int orgAddr = 0;
                        int handleAddr = 0;
                        int eeEndAddr = 0;
                        bool isSkip = false, isBreak = false;

                        if (Global.WriterData[_mcuType].McuInfo.EEBitNum > 8)
                        {
                            handleAddr = Global.WriterData[_mcuType].McuInfo.EEStartAddr * 2;
                            eeEndAddr = handleAddr + Global.WriterData[_mcuType].McuInfo.EepromSize * 2;
                        }
                        else
                        {
                            handleAddr = Global.WriterData[_mcuType].McuInfo.EEStartAddr;
                            eeEndAddr = handleAddr + Global.WriterData[_mcuType].McuInfo.EepromSize;
                        }

                        foreach (var item in _allDatas)
                        {
                            int startInd = item.Key;
                            int endInd = item.Key + item.Value.Count;
                            // isSkip turns on at the first record that contains the window's first
                            // address and stays on. If no record covers that address, nothing is
                            // copied and the EEPROM address info is left as it was.
                            if (handleAddr >= startInd && handleAddr < endInd)
                            {
                                isSkip = true;
                            }
                            if (isSkip)
                            {
                                // Set again for each record, but always to the window start.
                                _addrInfos[DataType.Eeprom].StartDataAddr = handleAddr;
                                for (int k = 0; k < item.Value.Count; k++)
                                {
                                    addr = item.Key + k;
                                    if (addr >= handleAddr && addr < eeEndAddr) //EE数据区域
                                    {
                                        // Bytes beyond the length of EeDatas are passed over.
                                        // Example: with the window above and 14-bit cells, each
                                        // cell's two file bytes fill two entries, so 128 window
                                        // bytes land at indexes 0 to 127.
                                        if (orgAddr < Global.WriterData[_mcuType].EeDatas.Count)
                                        {
                                            Global.WriterData[_mcuType].EeDatas[orgAddr++] = item.Value[k];
                                            _addrInfos[DataType.Eeprom].EndDataAddr = addr;
                                        }
                                    }
                                    else if (addr >= eeEndAddr)
                                    {
                                        // The first byte past the window ends the whole scan
                                        // and is kept as the rejected address; bytes of the
                                        // first record below the window start are passed over.
                                        _addrInfos[DataType.Eeprom].AbandonAddr = addr;
                                        isBreak = true;
                                        break;
                                    }
                                }
                                if (isBreak)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in _allDatas)
                    {
                        for (int j = 0; j < item.Value.Count; j++)
                        {
                            addr = item.Key + j;
                            // Here a byte past the buffer ends only the current record.
                            if (addr >= Global.WriterData[_mcuType].EeDatas.Count)
                            {
                                break;
                            }
                            Global.WriterData[_mcuType].EeDatas[addr] = item.Value[j];
                        }
                        existByteNum++;
                    }
                }

                return new DynamicByteProvider(Global.WriterData[_mcuType].EeDatas);
            }
        }

        public List<byte> Datas
        {
            get { return _datas; }
        }

        #endregion

        #region 方法

        public void ReadDatas()
        {
            UInt32 extAddr = 0;
            UInt16 dataLen = 0;
            int orgAddr = 0;
            bool isAdd = false;
            string oneRow = "";
            byte type=0xff;
            string data = "";
            List<byte> bytes;

            using (StreamReader sr = new StreamReader(_fileName, Encoding.Default))
            {
                _allDatas.Clear();
                // Stops at the end of the stream or at the first type 01 record; lines after that
                // record are not read.
                while (sr.Peek()>0)
                {
                    oneRow = sr.ReadLine();
                    try
                    {
                        //第2,3个字符表示数据的长度，第4-7字符表示地址
                        dataLen = Convert.ToUInt16(oneRow.Substring(1, 2), 16);
                        // Record types other than 00, 01 and 04 pass through the address step
                        // below and are then ignored.
                        type = Convert.ToByte(oneRow.Substring(7, 2), 16);
                        if (0x01 == type)
                        {
                            break;
                        }
                        else if (0x04 == type)
                        {
                            extAddr = 0;
                            data = oneRow.Substring(9, dataLen * 2);
                            // The record's data bytes are combined most significant first.
                            for (int i = 0; i < dataLen;i++)
                            {
                                extAddr += ((UInt32)(Convert.ToByte(data.Substring(i * 2, 2), 16))) << ((dataLen - 1 - i) * 8);
                            }

                            // A type-04 record holds the upper 16 bits of the address (Intel HEX),
                            // so "0001" puts the following records at 0x10000 and up.
                            extAddr <<= 16;

                            continue;
                        }

                        orgAddr = Convert.ToInt32(oneRow.Substring(3, 4), 16);
                        // The extended base applies to every later data record until the next type
                        // 04 record.
                        orgAddr += (int)extAddr;

                        //第9-end-2位表示数据部分，剩下两位是校验和
                        if (dataLen > 0&&type==0x00)
                        {
                            data = oneRow.Substring(9, dataLen * 2);
                            bytes = new List<byte>();
                            for (int j = 0; j < dataLen; j++)
                            {
                                bytes.Add(Convert.ToByte(data.Substring(j * 2, 2), 16));
                            }
                            // A second record at the same start address replaces the first and
                            // triggers the warning below; records that only overlap are both kept.
                            if (_allDatas.ContainsKey(orgAddr))
                            {
                                _allDatas[orgAddr] = bytes;
                                isAdd = true;
                            }
                            else
                            {
                                _allDatas.Add(orgAddr, bytes);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any malformed line, such as one too short for its Substring calls, stops
                        // the read; _allDatas keeps the records parsed so far and _datas is not
                        // rebuilt.
                        throw ex;
                    }
                }
                sr.Close();
                // 按地址顺序的全部数据字节，配置编辑器载入配置字时读取 Datas
                _datas.Clear();
                // Records are joined with the gaps between them removed: 16 bytes at 0x0000 and 4
                // bytes at 0x0100 give 20 bytes.
                foreach (var item in _allDatas)
                {
                    _datas.AddRange(item.Value);
                }

                if (isAdd)
                {
                    Global.ShowMessage("Warning: Hex文件针对同一地址有多个数据！");
                }
            }
        }

        /// <summary>
        /// Writes _datas as 16-byte type 00 records starting at _startAdress, with a shorter last
        /// record, then the end-of-file record, overwriting the file. With no data, only the
        /// end-of-file record is written.
        /// </summary>
        public void SaveFile()
        {
            int count = 0;
            int j = 0;
            int startAddr = this._startAdress; //一行的实际起始地址
            int lineDataNum = 0; //相邻每行显示的数据个数
            int SunResult = 0x00;
            int lastRemain = _datas.Count;

            StringBuilder sb = new StringBuilder();
            while (count < _datas.Count)
            {
                if (lastRemain - count >= DefaultDataLenPerLine)
                {
                    lineDataNum = DefaultDataLenPerLine;
                }
                else
                {
                    lineDataNum = lastRemain - count;
                }
                //:
                sb.AppendFormat(":{0:X2}", lineDataNum);
                //开始地址
                sb.AppendFormat("{0:X4}", startAddr);
                //记录类型 00为数据记录 
                sb.Append("00");

                // 一行的数据
                j = 0;
                // The checksum is the two's complement of the sum of the length, both address
                // bytes and the data; type 00 adds nothing. Example: bytes 0x01, 0x02 at 0x0010
                // sum to 0x15, which gives 0xEB and the line :020010000102EB.
                SunResult = lineDataNum + (startAddr & 0x00FF) + (startAddr >> 8);
                while (j < lineDataNum)
                {
                    sb.AppendFormat("{0:X2}", _datas[count]);
                    SunResult += _datas[count];
                    j++;
                    count++;
                    if (count >= _datas.Count)
                    {
                        break;
                    }
                }

                SunResult = (0x100 - (SunResult & 0xff)) & 0xff;
                sb.AppendFormat("{0:X2}", SunResult);
                sb.Append("\r\n");

                startAddr += lineDataNum;
            }
            sb.Append(":00000001FF");

            try
            {
                using (StreamWriter sw = new StreamWriter(_fileName, false))
                {
                    sw.Write(sb.ToString());
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取Hex文件数据的地址信息
        /// </summary>
        /// <param name="dataType"></param>
        public AddressInfoOfHexFile GetAddressInfo(DataType dataType)
        {
            // Only the types registered by the first constructor, ROM and EEPROM, have entries.
            if (!_addrInfos.ContainsKey(dataType))
            {
                return null;
            }
            // A new object is returned, so callers can change it without touching the stored
            // addresses.
            AddressInfoOfHexFile hexInfo=new AddressInfoOfHexFile();

            //对于PIC12芯片,地址要除以2
            if (McuSeriesType.PIC == _mcuType)
            {
                // For PIC, each address is halved with integer division; for example, an end
                // address of 0x7FF becomes 0x3FF.
                hexInfo.StartDataAddr = _addrInfos[dataType].StartDataAddr/2;
                hexInfo.EndDataAddr = _addrInfos[dataType].EndDataAddr/2;
                hexInfo.AbandonAddr = _addrInfos[dataType].AbandonAddr/2;
            }
            else
            {
                hexInfo.StartDataAddr = _addrInfos[dataType].StartDataAddr;
                hexInfo.EndDataAddr = _addrInfos[dataType].EndDataAddr;
                hexInfo.AbandonAddr = _addrInfos[dataType].AbandonAddr;
            }

            return hexInfo;
        }

        #endregion
    }


}
