/*
 * Loads Intel HEX text into an address-sorted map of data records, then copies that map into the
 * chip's ROM, boot ROM and EEPROM buffers in Global.mcu; it can also write a flat byte list out as
 * Intel HEX. Reading and writing use different constructors. The one taking a chip series type
 * sets up the ROM and EEPROM address trackers. The one taking a byte list and start address feeds
 * SaveFile. ReadDatas must run first, because each byte-provider getter copies from the map, and
 * the ROM and EEPROM getters also record the start, end and abandon addresses that GetAddressInfo
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using TALDAREN.Forms;
namespace belmeto
{
    /// <summary>
    /// Address bookkeeping for one memory kind; -1 in a field means that address was never reached.
    /// </summary>
    public class AddressInfoOfHexFile
    {
        public int StartDataAddr = -1;
        public int EndDataAddr = -1;
        public int AbandonAddr = -1;
    }

    public class HexFileDataProcessor : IFileDataProcessor
    {
        private string _fileName = null;
        private int _startAdress = 0;
        private McuSeriesType _mcuType;
        private readonly int DefaultDataLenPerLine = 16;

        /// <summary>
        /// Bytes written out by SaveFile; only the list constructor fills it.
        /// </summary>
        private List<byte> _datas = new List<byte>();
        //有些Hex文件的ROM数据与EE数据的逻辑地址是一样的，文件程序通过判断起始地址与单片机型号的类型的位数进行确认该数据是ROM数据还是EE数据。
        //排序字典，根据源数据的地址进行排序
        private SortedDictionary<int, List<byte>> _allDatas = new SortedDictionary<int, List<byte>>();
        /// <summary>
        /// Start, end and abandon addresses per memory kind, updated as a side effect of the ROM
        /// and EEPROM provider getters.
        /// </summary>
        private Dictionary<DataType, AddressInfoOfHexFile> _addrInfos = new Dictionary<DataType, AddressInfoOfHexFile>();
        public HexFileDataProcessor(string fileName, McuSeriesType mcuType)
        {
            this._fileName = fileName;
            this._mcuType = mcuType;
            // Only Rom and Eeprom entries exist, so GetAddressInfo returns null for any other
            // DataType.
            _addrInfos.Add(DataType.Rom, new AddressInfoOfHexFile());
            _addrInfos.Add(DataType.Eeprom, new AddressInfoOfHexFile());
        }
        /// <summary>
        /// _addrInfos stays empty and _mcuType keeps its default here, so this instance serves
        /// SaveFile and its GetAddressInfo returns null for every type.
        /// </summary>
        public HexFileDataProcessor(string fileName, List<byte> datas, int startAdress = 0)
        {
            this._fileName = fileName;
            this._startAdress = startAdress;
            this._datas.Clear();
            this._datas.AddRange(datas);
        }

        /// <summary>
        /// Each get overwrites Global.mcu.RomDatas with file bytes, using the file address directly
        /// as the ROM index, and refreshes the Rom address info; records are visited in ascending
        /// address order.
        /// </summary>
        public DynamicByteProvider RomByteProvider
        {
            get
            {
                int sAddr2ByteDatas = 0;
                int lineAddr = 0;
                int eeStartAddr = 0;
                int eeEndAddr = 0;
                bool isAbandon = false;
                //处理EEAddress与ROM数据重叠的情况
                if (Global.mcu.EEStartAddr > 0 && Global.mcu.EepromSize > 0)
                {
                    if (Global.mcu.EEBitSize > 8)
                    {
                        eeStartAddr = Global.mcu.EEStartAddr * 2;
                        eeEndAddr = eeStartAddr + Global.mcu.EepromSize * 2;
                    }
                    else
                    {
                        eeStartAddr = Global.mcu.EEStartAddr;
                        eeEndAddr = eeStartAddr + Global.mcu.EepromSize;
                    }
                }

                foreach (KeyValuePair<int, List<byte>> kvp in this._allDatas)
                {
                    // sAddr2ByteDatas counts visited records, so only the first, lowest record
                    // address becomes the ROM start.
                    if (sAddr2ByteDatas == 0)
                    {
                        this._addrInfos[DataType.Rom].StartDataAddr = kvp.Key;
                    }
                    for (int i = 0; i < kvp.Value.Count; i++)
                    {
                        lineAddr = kvp.Key + i;
                        // A byte inside the EEPROM window ends only the current record; later
                        // records are still examined.
                        if (lineAddr >= eeStartAddr && lineAddr < eeEndAddr)
                        {
                            break;
                        }
                        else if (lineAddr < Global.mcu.RomDatas.Count)
                        {
                            Global.mcu.RomDatas[lineAddr] = kvp.Value[i];
                            this._addrInfos[DataType.Rom].EndDataAddr = lineAddr;
                        }
                        else
                        {
                            // The first byte beyond the ROM size is recorded as the abandon
                            // address and stops the whole walk, including any remaining records.
                            this._addrInfos[DataType.Rom].AbandonAddr = lineAddr;
                            isAbandon = true;
                            break;
                        }
                    }
                    if (isAbandon)
                        break;

                    sAddr2ByteDatas++;
                }

                return new DynamicByteProvider(Global.mcu.RomDatas);
            }
        }
        /// <summary>
        /// Copies each record byte whose file address is below the boot ROM size into BootRomDatas
        /// at the same index; a byte beyond it skips only the rest of that record. No address info
        /// is kept for boot ROM.
        /// </summary>
        public DynamicByteProvider BootRomByteProvider
        {
            get
            {
                if (Global.mcu.BootRomDatas.Count > 0)
                {
                    int lineAddr = 0;
                    int sAddr2ByteDatas = 0;
                    foreach (KeyValuePair<int, List<byte>> kvp in this._allDatas)
                    {
                        for (int i = 0; i < kvp.Value.Count; i++)
                        {
                            lineAddr = kvp.Key + i;

                            if (lineAddr >= Global.mcu.BootRomDatas.Count)
                            {
                                break;
                            }
                            Global.mcu.BootRomDatas[lineAddr] = kvp.Value[i];
                        }
                        sAddr2ByteDatas++;
                    }

                    return new DynamicByteProvider(Global.mcu.BootRomDatas);
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Copies the EEPROM window, computed as in RomByteProvider, into EeDatas from index 0, so
        /// window start + n lands at EeDatas[n]. Copying starts only once a record spans the window
        /// start; if that start falls in a gap between records, nothing is copied. Bytes beyond
        /// EeDatas.Count are dropped, and the first byte past the window ends the walk as the
        /// abandon address. Example: window 0x100 up to 0x180 and a 0x20-byte record at 0xF0 put
        /// bytes 0x100 to 0x10F into EeDatas[0] to [15].
        /// </summary>
        public DynamicByteProvider EepromByteProvider
        {
            get
            {
                if (Global.mcu.EeDatas.Count > 0)
                {
                    int lineAddr = 0;
                    int sAddr2ByteDatas = 0;
                    int romStartAddr = 0;
                    int walkAddr = 0;
                    bool isReadInData = false;
                    bool exitWalk = false;

                    if (Global.mcu.EEBitSize > 8)
                    {
                        romStartAddr = Global.mcu.EEStartAddr * 2;
                        walkAddr = romStartAddr + Global.mcu.EepromSize * 2;
                    }
                    else
                    {
                        romStartAddr = Global.mcu.EEStartAddr;
                        walkAddr = romStartAddr + Global.mcu.EepromSize;
                    }

                    foreach (KeyValuePair<int, List<byte>> kvp in this._allDatas)
                    {
                        int sAddr = kvp.Key;
                        int eAddr = kvp.Key + kvp.Value.Count;
                        if (romStartAddr >= sAddr && romStartAddr < eAddr)
                        {
                            isReadInData = true;
                        }
                        if (isReadInData)
                        {
                            this._addrInfos[DataType.Eeprom].StartDataAddr = romStartAddr;
                            for (int i = 0; i < kvp.Value.Count; i++)
                            {
                                lineAddr = kvp.Key + i;
                                if (lineAddr >= romStartAddr && lineAddr < walkAddr)
                                {
                                    if (sAddr2ByteDatas < Global.mcu.EeDatas.Count)
                                    {
                                        Global.mcu.EeDatas[sAddr2ByteDatas++] = kvp.Value[i];
                                        this._addrInfos[DataType.Eeprom].EndDataAddr = lineAddr;
                                    }
                                }
                                else if (lineAddr >= walkAddr)
                                {
                                    this._addrInfos[DataType.Eeprom].AbandonAddr = lineAddr;
                                    exitWalk = true;
                                    break;
                                }
                            }
                            if (exitWalk)
                                break;
                        }
                    }
                    return new DynamicByteProvider(Global.mcu.EeDatas);
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Returns the internal list itself, so changes made through it change what SaveFile
        /// writes.
        /// </summary>
        public List<byte> Datas
        {
            get { return this._datas; }
        }

        /// <summary>
        /// Fills _allDatas from the HEX lines: type 01 ends reading, type 04 sets the upper 16
        /// address bits for the lines after it, and type 00 lines with data are stored under their
        /// full address. Other record types only have their address computed. A line too short for
        /// its fields throws and aborts the read.
        /// </summary>
        public bool ReadDatas()
        {
            using (StreamReader fileStream = new StreamReader(this._fileName, Encoding.Default))
            {
                //模式    00-Data Record;01-End of File Reeord;02-ESA record;03-SA record;04-42 record;05-52 record;
                //数据长度    X = 两个16进制表示的整数。
                //偏移（高位）  XX = 16-bit的高8位值，为偏移地址，实际数据。
                //偏移（低位）  XX = 16-bit的低8位值，为偏移地址，实际数据。
                //模式    XX = 为 00 时，实际上为数据记录的开始。
                //数据    XXXX-XXXX = 0字节或N字节的字符。
                //校验码    XX = Checksum.

                byte recordType = 0;
                int dataLen = 0;
                int address = 0;
                int upAddress = 0;

                string lineRead;
                string data;
                //警告标志，它是指示是否提示警告：同一个地址写入多次数据。
                bool isWarning = false;

                _allDatas.Clear();
                while (fileStream.Peek() > 0)
                {
                    lineRead = fileStream.ReadLine();  // 读取一行数据
                    try
                    {
                        // Field positions after the leading colon: length at characters 1-2,
                        // address at 3-6, type at 7-8, data from 9.
                        dataLen = Convert.ToInt32(lineRead.Substring(1, 2), 16);
                        recordType = Convert.ToByte(lineRead.Substring(7, 2), 16);

                        if (recordType == 0x01)  // 检查是否是最后一行记录。
                            break;
                        else if (recordType == 0x04)
                        {
                            //  ":020000040033CC" 这一行中 CC 是这一行的校验和，即 02H+00H+00H+04H+00H+33H = CCH （求和时忽略高位），取补码。
                            //  其中 “02” 表示数据区占 2 个字节。
                            //  “0033” 高位地址为 33H 零扩展为 33CCH~33CDH 的 ROM 空间。第一条记录的地址一般为 0000。
                            //  “04”  表示这是地址类型记录。“0033”表示高位地址，同“0033CC”两个字节共 4 个 16 进制数一起构成 器件 实际寻址的空间，即 从 33CCH~33CDH 这两个存储单元，从 P33CC 开始写入两个字节。
                            upAddress = 0;
                            data = lineRead.Substring(9, dataLen * 2);
                            for (int i = 0; i < dataLen; i++)
                            {
                                // Data bytes combine big-endian and then move into the upper half:
                                // for data 0033, upAddress becomes 0x33 and then 0x330000, so a
                                // following data line at offset 0x0010 lands at 0x330010.
                                upAddress += (Convert.ToByte(data.Substring(i * 2, 2), 16) << (((dataLen - 1) - i) * 8));
                            }
                            upAddress <<= 16;
                            continue;
                        }

                        address = Convert.ToInt32(lineRead.Substring(3, 4), 16) + upAddress;

                        if (dataLen > 0 && recordType == 0x00)
                        {
                            data = lineRead.Substring(9, dataLen * 2);
                            List<byte> bytes = new List<byte>();
                            for (int i = 0; i < dataLen; i++)
                            {
                                bytes.Add(Convert.ToByte(data.Substring(i * 2, 2), 16));
                            }

                            // A later record at the same start address replaces the earlier one
                            // and sets the warning; records that only overlap from different start
                            // addresses are both kept.
                            if (this._allDatas.ContainsKey(address))
                            {
                                this._allDatas[address] = bytes;
                                isWarning = true;
                            }
                            else
                            {
                                this._allDatas.Add(address, bytes);
                            }
                        }
                    }
                    catch (Exception ex)
                    { throw ex; }
                }
                fileStream.Close();

                if (isWarning)
                {
                    Global.ShowMessage("Warning: Hex文件针对同一地址有多个数据！");
                }
            }
            return true;
        }
        /// <summary>
        /// Writes _datas as type 00 records of up to 16 bytes from _startAdress, then an
        /// end-of-file record, overwriting the file; no extended address records are emitted. An
        /// empty list produces only the end record.
        /// </summary>
        public void SaveFile()
        {
            int index = 0;
            int dataCount = 0;
            int epAddress = this._startAdress;

            int epRecordType = 0;
            int lineLen = this._datas.Count;
            int useLineLen = 0;

            StringBuilder sb = new StringBuilder();
            const int recordType = 0;
            while (index < lineLen)
            {
                if ((lineLen - index) >= this.DefaultDataLenPerLine)
                {
                    useLineLen = this.DefaultDataLenPerLine;
                }
                else
                {
                    useLineLen = lineLen - index;
                }
                sb.AppendFormat(":{0:X2}", useLineLen);
                sb.AppendFormat("{0:X4}", epAddress);
                sb.Append(string.Format("{0:X2}", recordType));

                dataCount = 0;
                // The checksum is the two's complement of the low byte of the sum of length, both
                // address bytes, type (0 here) and data. Example: bytes 01 02 03 at 0x0100 sum to
                // 3 + 0x00 + 0x01 + 6 = 0x0A, giving 0x100 - 0x0A = 0xF6 and the line
                // :03010000010203F6.
                epRecordType = useLineLen + (epAddress & 0xff) + (epAddress >> 8);// 计算序列。
                while (dataCount < useLineLen)
                {
                    sb.AppendFormat("{0:X2}", this._datas[index]);
                    epRecordType += this._datas[index];
                    dataCount++;
                    index++;
                    if (index >= this._datas.Count)
                        break;
                }

                epRecordType = (0x100 - (epRecordType & 0xff)) & 0xff;   //补码
                sb.AppendFormat("{0:X2}", epRecordType);
                sb.Append("\r\n");
                epAddress += useLineLen;
            }
            sb.Append(":00000001FF");

            try
            {
                using (StreamWriter sw = new StreamWriter(this._fileName, false))
                {
                    sw.Write(sb.ToString());
                    sw.Close();
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored addresses. When the chip series
        /// value is 0, byte addresses are halved into word addresses, e.g. 0x1FF becomes 0xFF;
        /// integer division also turns an unset -1 into 0.
        /// </summary>
        public AddressInfoOfHexFile GetAddressInfo(DataType dataType)
        {
            if (!this._addrInfos.ContainsKey(dataType))
            {
                return null;
            }
            AddressInfoOfHexFile addrInfo = new AddressInfoOfHexFile();
            if ((int)this._mcuType == 0)//部分Hex文件的地址是字节距离的而有些实际是程序计数器的地址。需要判断然后转换。
            {
                addrInfo.StartDataAddr = this._addrInfos[dataType].StartDataAddr / 2;
                addrInfo.EndDataAddr = this._addrInfos[dataType].EndDataAddr / 2;
                addrInfo.AbandonAddr = this._addrInfos[dataType].AbandonAddr / 2;
            }
            else
            {
                addrInfo.StartDataAddr = this._addrInfos[dataType].StartDataAddr;
                addrInfo.EndDataAddr = this._addrInfos[dataType].EndDataAddr;
                addrInfo.AbandonAddr = this._addrInfos[dataType].AbandonAddr;
            }
            return addrInfo;
        }
    }
}
