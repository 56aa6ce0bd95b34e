/*
 * Loads a chip's description from a database and builds its ROM, EEPROM and boot ROM byte images,
 * which can then be filled, resized, overwritten and checksummed. GetMcuDataInfo searches each
 * table named in Global.McuDbTableNames through the SQLiteHelper singleton and copies the first
 * matching row into the fields. It then maps the programming pins, picks the architecture, loads
 * config info from XMLDataProcessor, and calls InitData to size and fill the buffers with the
 * HexMcu word. SQLiteHelper connects through the native NativeMethod entry points when first
 * created. It keeps the last successful query's column names and values, which GetMcuDataInfo
 * reads right after each query.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Windows.Forms;

namespace belmeto
{
    /// <summary>
    /// Clone depends on this attribute, because BinaryFormatter throws at run time if any field's
    /// type, including ConfigDataProcessor and RollingCodeDataBase, is not serializable.
    /// </summary>
    [Serializable]
    public class Mcu
    {
        /// <summary>
        /// Holds the config words and the current config table; InitData, GetCheckSum and
        /// GetDataCRC16 all read from it.
        /// </summary>
        private ConfigDataProcessor _cfgDataProcessor;

        /// <summary>
        /// The buffer lists are created once in the constructor and afterwards only cleared,
        /// appended or indexed, so references handed out by the properties stay attached to this
        /// object.
        /// </summary>
        private List<byte> _romDatas;
        private List<byte> _eeDatas;
        private List<byte> _bootRomDatas;
        private List<byte> _proPin;

        /// <summary>
        /// These getters return the live lists, so a caller's edits change this chip's buffers
        /// directly.
        /// </summary>
        public List<byte> RomDatas { get { return _romDatas; } }
        public List<byte> EeDatas { get { return _eeDatas; } }
        public List<byte> BootRomDatas { get { return _bootRomDatas; } }
        public ConfigDataProcessor CfgDataProcessor { get { return _cfgDataProcessor; } }
        public List<byte> ProPin { get { return _proPin; } }

        /// <summary>
        /// 芯片类型
        /// </summary>
        public McuSeriesType McuType { get; private set; }
        /// <summary>
        /// 芯片名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 芯片硬件编号
        /// </summary>
        public int HexMcu { get; private set; }
        /// <summary>
        /// 芯片类型
        /// </summary>
        public int Type { get; private set; }
        /// <summary>
        /// 芯片系列
        /// </summary>
        public int Series { get; private set; }

        /// <summary>
        /// InitEeDatas stores one byte per EEPROM cell unless this is 9 to 16, in which case it
        /// stores two.
        /// </summary>
        public byte EEBitSize;
        /// <summary>
        /// OriginRomSize is the database ROM size in words; RomSize starts equal to it, is reduced
        /// by InitData when the config table has a boot area, and is changed by SetRomDatas(int).
        /// </summary>
        public int OriginRomSize;
        public int RomSize;
        public int EepromSize;
        public int BootRomSize;
        public int EEStartAddr;
        public byte PinNum;
        public byte PinVCC;
        public byte PinGND;
        public byte PinDAT;
        public byte PinCLK;
        public string McuConfigSeries;
        public string McuArch;
        public string McuCrafts;
        /// <summary>
        /// ResetMcuInfo does not reset VDDType, CRCType, EEBitSize, HexMcu or the string fields, so
        /// a database row without those columns leaves this default or the previous chip's value.
        /// </summary>
        public byte VDDType = 0x1F;
        public byte CRCType;

        public RollingCodeDataBase RcodeDatas = new RollingCodeDataBase();

        /// <summary>
        /// A new instance is TALDARENCore with empty buffers and zero sizes until GetMcuDataInfo
        /// succeeds.
        /// </summary>
        public Mcu()
        {
            _romDatas = new List<byte>();
            _eeDatas = new List<byte>();
            _bootRomDatas = new List<byte>();
            _proPin = new List<byte>();
            McuType = McuSeriesType.TALDARENCore;
            _cfgDataProcessor = new ConfigDataProcessor();
        }

        /// <summary>
        /// clone object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Serializing and immediately deserializing gives a deep copy, so the clone's buffers
            // and config processor are separate objects from this one's; the caller must cast the
            // returned object.
            BinaryFormatter Formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            Formatter.Serialize(stream, this);
            stream.Position = 0;
            return Formatter.Deserialize(stream);
        }

        /// <summary>
        /// Get Mcu data information
        /// </summary>
        /// <param name="mcuName">mcu name</param>
        /// <returns></returns>
        public bool GetMcuDataInfo(string mcuName)
        {
            // With no tables to search, the method returns false and leaves every field as it was.
            if (Global.McuDbTableNames.Count == 0)
                return false;

            bool mcuFound = false;
            foreach (string mcuTableName in Global.McuDbTableNames)
            {
                System.Text.StringBuilder queryBuidler = new System.Text.StringBuilder();
                // The chip name is put into the SQL text as a quoted literal with embedded single
                // quotes doubled, and a null name becomes an empty string.
                queryBuidler.AppendFormat("SELECT m.*, s.* FROM {0} AS m INNER JOIN TABLE_SERIES AS s WHERE m.MCU_SERIES = s.ID AND m.MCU_NAME = '{1}'", mcuTableName, (mcuName ?? "").Replace("'", "''"));
                // SQLiteExe returns true only for a result with at least one row and column, so
                // tables are tried in list order and the break below stops at the first match.
                if (SQLiteHelper.Instance.SQLiteExe(queryBuidler.ToString()))
                {
                    // Resetting before reading the row means a column missing from the row leaves
                    // these reset values rather than the previous chip's.
                    ResetMcuInfo();
                    this.Name = mcuName;
                    // QueryResult is keyed by column index and each list holds one value per row,
                    // so [i][0] reads column i of the first matching row only.
                    for (int i = 0; i < SQLiteHelper.Instance.ColumnNames.Count; i++)
                    {
                        switch (SQLiteHelper.Instance.ColumnNames[i])
                        {
                            // MCU_TYPE and EE_START_ADDR are parsed as hexadecimal text, so "1A"
                            // gives 26; the other numeric columns are parsed as decimal, and text
                            // that fails to parse throws.
                            case "MCU_TYPE": this.Type = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0], 16); break;
                            case "MCU_SERIES": this.Series = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "MCU_PINNUM": this.PinNum = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "MCU_PINVCC": this.PinVCC = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "MCU_PINGND": this.PinGND = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "MCU_PINDAT": this.PinDAT = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "MCU_PINCLK": this.PinCLK = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "MCU_ROM_SIZE": this.OriginRomSize = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]); this.RomSize = this.OriginRomSize; break;
                            case "MCU_EEPROM_SIZE": this.EepromSize = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "NAME": this.McuConfigSeries = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "ARCH": this.McuArch = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "CRAFTS": this.McuCrafts = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "EEBITNUM": this.EEBitSize = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "VDDTYPE": this.VDDType = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "CRCTYPE": this.CRCType = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]); break;
                            case "EE_START_ADDR": this.EEStartAddr = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0], 16); break;
                            default: break;
                        }
                    }

                    // Both calls must follow the loop: GetPinNumber reads all four pin fields and
                    // PinNum, and SetMcuType reads McuArch.
                    GetPinNumber();
                    SetMcuType(this.McuArch);
                    mcuFound = true;
                    break;
                }
            }

            if (mcuFound)
            {
                //装载配置数据
                ConfigDataBaseInfo configDataInfo = XMLDataProcessor.GetInstance().GetConfigParamInfo(mcuName);
                // Config info is looked up by chip name first; when found, McuConfigSeries is
                // overwritten with the chip name so later config calls use the same key.
                if (configDataInfo != null)
                {
                    McuConfigSeries = mcuName;
                }
                else
                {
                    // Otherwise the series name read from the NAME column is used as the config
                    // key.
                    configDataInfo = XMLDataProcessor.GetInstance().GetConfigParamInfo(McuConfigSeries);
                }
                // If neither lookup finds anything, HexMcu and CfgSize keep their earlier values,
                // since ResetMcuInfo does not clear them.
                if (configDataInfo != null)
                {
                    HexMcu = configDataInfo.DefaultValue;
                    CfgDataProcessor.CfgSize = configDataInfo.Size;
                }
                InitData();
            }

            return mcuFound;
        }

        private void InitData()
        {
            // Config data is built first because the boot-area sizes below come from the current
            // config table.
            InitConfigDatas();
            foreach (var tableRow in _cfgDataProcessor.CurrCfgDataTable)
            {
                // The first row marked as a valid boot area decides the split, for example
                // OriginRomSize 4096 with RomDifSize 512 gives RomSize 3584; with no such row
                // RomSize stays OriginRomSize and BootRomSize stays 0 from the reset.
                if (tableRow.ValidBootArea)
                {
                    RomSize = this.OriginRomSize - tableRow.RomDifSize;
                    BootRomSize = tableRow.BootRomSize;
                    break;
                }
            }
            // The buffers are rebuilt only after both sizes are final, because each Init method
            // sizes its list from them.
            InitRomDatas();
            InitBootRomDatas();
            InitEeDatas();
        }

        public void InitRomDatas()
        {
            _romDatas.Clear();
            // RomSize counts words, and TALDARENCore stores each word as two bytes, low byte first.
            // RomSize 1024 with HexMcu 0x3FFF gives 2048 bytes of FF 3F.
            for (int i = 0; i < RomSize; i++)
            {
                _romDatas.Add((byte)(HexMcu & 0xFF));
                if (McuType == McuSeriesType.TALDARENCore)
                {
                    _romDatas.Add((byte)(HexMcu >> 8));
                }
            }
        }

        /// <summary>
        /// Uses the same word layout as InitRomDatas, with BootRomSize words.
        /// </summary>
        public void InitBootRomDatas()
        {
            _bootRomDatas.Clear();
            for (int i = 0; i < BootRomSize; i++)
            {
                _bootRomDatas.Add((byte)(HexMcu & 0xFF));
                if (McuType == McuSeriesType.TALDARENCore)
                {
                    _bootRomDatas.Add((byte)(HexMcu >> 8));
                }
            }
        }

        /// <summary>
        /// EEPROM cell width follows EEBitSize rather than McuType, so 128 cells with EEBitSize 16
        /// and HexMcu 0x3FFF give 256 bytes of FF 3F, while EEBitSize 8 gives 128 bytes of FF.
        /// </summary>
        public void InitEeDatas()
        {
            _eeDatas.Clear();
            for (int i = 0; i < EepromSize; i++)
            {
                _eeDatas.Add((byte)(HexMcu & 0xFF));
                if (EEBitSize > 8 && EEBitSize <= 16)
                {
                    _eeDatas.Add((byte)(HexMcu >> 8));
                }
            }
        }

        /// <summary>
        /// 以配置数据库中的默认值来初始化当前配置数据
        /// </summary>
        public void InitConfigDatas()
        {
            // Default config values are seeded from HexMcu before the current table is built from
            // them.
            _cfgDataProcessor.SetDefaultConfigDatas(McuConfigSeries, HexMcu);
            _cfgDataProcessor.InitialCurrentConfigDataTable(McuConfigSeries);
        }

        /// <summary>
        /// Rebuilds each buffer with the HexMcu word pattern at its current size, and raises the
        /// load event after each one so listeners reload that area.
        /// </summary>
        public void FillWithFF()
        {
            InitRomDatas();
            DelegateCollection.OnLoadHexByteProvider(DataType.Rom);
            InitEeDatas();
            DelegateCollection.OnLoadHexByteProvider(DataType.Eeprom);
            InitBootRomDatas();
            DelegateCollection.OnLoadHexByteProvider(DataType.BootRom);
        }

        /// <summary>
        /// Zeroing keeps every buffer's length and raises the same three load events in the same
        /// order.
        /// </summary>
        public void FillWithZero()
        {
            SetDataZero();
            DelegateCollection.OnLoadHexByteProvider(DataType.Rom);
            SetEEDataZero();
            DelegateCollection.OnLoadHexByteProvider(DataType.Eeprom);
            SetBootRomDataZero();
            DelegateCollection.OnLoadHexByteProvider(DataType.BootRom);
        }
        /// <summary>
        /// Random fill keeps buffer lengths and raises the load events in the same order as the
        /// other fills.
        /// </summary>
        public void FillWithRandom()
        {
            SetRandomRomDatas();
            DelegateCollection.OnLoadHexByteProvider(DataType.Rom);
            SetEEDataRandom();
            DelegateCollection.OnLoadHexByteProvider(DataType.Eeprom);
            SetBootRomDataRandom();
            DelegateCollection.OnLoadHexByteProvider(DataType.BootRom);
        }

        private void SetRandomRomDatas()
        {
            int tempUint16;
            // For TALDARENCore the index advances by two per word, matching the paired layout from
            // InitRomDatas.
            for (int i = 0; i < RomDatas.Count;)
            {
                // Masking with HexMcu means only bits set in HexMcu can be set in a random word.
                tempUint16 = Global.ro.Next(HexMcu) & HexMcu;
                RomDatas[i++] = (byte)(tempUint16 & 0xFF);
                if (McuType != McuSeriesType.TALDARENCore)
                {
                    continue;
                }
                RomDatas[i++] = (byte)((tempUint16 >> 8) & 0xFF);
            }
        }

        private void SetEEDataRandom()
        {
            int tempUint16;
            for (int i = 0; i < EeDatas.Count;)
            {
                // The EEPROM loop decides between one and two bytes per value from McuType, not
                // from EEBitSize.
                tempUint16 = Global.ro.Next(HexMcu) & HexMcu;
                EeDatas[i++] = (byte)(tempUint16 & 0xFF);
                if (McuType != McuSeriesType.TALDARENCore)
                {
                    continue;
                }
                EeDatas[i++] = (byte)((tempUint16 >> 8) & 0xFF);
            }
        }

        private void SetBootRomDataRandom()
        {
            int tempUint16;
            for (int i = 0; i < BootRomDatas.Count;)
            {
                tempUint16 = Global.ro.Next(HexMcu) & HexMcu;
                BootRomDatas[i++] = (byte)(tempUint16 & 0xFF);
                if (McuType != McuSeriesType.TALDARENCore)
                {
                    continue;
                }
                BootRomDatas[i++] = (byte)((tempUint16 >> 8) & 0xFF);
            }
        }

        /// <summary>
        /// 设置Rom数据
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="offset">指的IspBuffer的位置，也就是偏移</param>
        /// <returns></returns>
        public int SetRomDatas(List<byte> datas, int offset = 0)
        {
            // Copies from datas[offset] onward into the existing buffer without resizing it,
            // stopping at whichever ends first, and returns the count; a 2048-byte buffer with
            // 1000 source bytes and offset 200 gets 800 bytes, and its remaining bytes keep their
            // old values.
            int writeSizeResult = 0;
            for (int i = 0; i < _romDatas.Count; i++)
            {
                if (i + offset >= datas.Count)
                    break;
                _romDatas[i] = datas[i + offset];
                writeSizeResult++;
            }

            return writeSizeResult;
        }

        /// <summary>
        /// 可设置ROM大小
        /// </summary>
        /// <param name="newSize"></param>
        public void SetRomDatas(int newSize)
        {
            // newSize is in words; growing appends HexMcu words at the end, and shrinking drops
            // words from the end.
            if (this.RomSize > newSize)
            {
                if (this.McuType == McuSeriesType.TALDARENCore)
                {
                    // newSize is in words, and TALDARENCore buffers hold two bytes per word, so the
                    // start and count are doubled. Shrinking 2048 words to 1024 removes 2048 bytes
                    // starting at byte 2048. This expects the buffer length to still match
                    // RomSize.
                    _romDatas.RemoveRange(newSize * 2,
                        (this.RomSize - newSize) * 2);
                }
                else
                {
                    // Other architectures hold one byte per word, so start and count are not
                    // doubled.
                    _romDatas.RemoveRange(newSize,
                        (this.RomSize - newSize));
                }
            }
            else if (this.RomSize < newSize)
            {
                for (int i = 0, newDataSize = newSize - this.RomSize; i < newDataSize; i++)
                {
                    _romDatas.Add((byte)(HexMcu & 0xFF));
                    if (this.McuType == McuSeriesType.TALDARENCore)
                    {
                        _romDatas.Add((byte)(HexMcu >> 8));
                    }
                }
            }
            // RomSize is updated last because both branches above compare against and subtract the
            // old size.
            this.RomSize = newSize;
        }

        /// <summary>
        /// 设置BootRom数据
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="offset">指的IspBuffer的位置，也就是偏移</param>
        /// <returns></returns>
        public int SetBootRomDatas(List<byte> datas, int offset = 0)
        {
            // Same copy rule as the ROM overload: no resize, and the return value is the number of
            // bytes written.
            int writeSizeResult = 0;
            for (int i = 0; i < _bootRomDatas.Count; i++)
            {
                if (i + offset >= datas.Count)
                    break;
                _bootRomDatas[i] = datas[i + offset];
                writeSizeResult++;
            }

            return writeSizeResult;
        }

        /// <summary>
        /// 可设置BootRom大小
        /// </summary>
        /// <param name="newSize"></param>
        public void SetBootRomDatas(int newSize)
        {
            // Same rules as SetRomDatas(int): sizes are in words, doubled for TALDARENCore, new
            // words take the HexMcu pattern, and BootRomSize changes only after the list does.
            if (this.BootRomSize > newSize)
            {
                if (this.McuType == McuSeriesType.TALDARENCore)
                {
                    _bootRomDatas.RemoveRange(newSize * 2,
                        (this.BootRomSize - newSize) * 2);
                }
                else
                {
                    _bootRomDatas.RemoveRange(newSize,
                        (this.BootRomSize - newSize));
                }
            }
            else if (this.BootRomSize < newSize)
            {
                for (int i = 0, newDataSize = newSize - this.BootRomSize; i < newDataSize; i++)
                {
                    _bootRomDatas.Add((byte)(HexMcu & 0xFF));
                    if (this.McuType == McuSeriesType.TALDARENCore)
                    {
                        _bootRomDatas.Add((byte)(HexMcu >> 8));
                    }
                }
            }
            this.BootRomSize = newSize;
        }

        /// <summary>
        /// 设置Eeprom数据
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="offset">指的IspBuffer的位置，也就是偏移</param>
        /// <returns></returns>
        public int SetEEDatas(List<byte> datas, int offset = 0)
        {
            // Copies into the existing EEPROM buffer up to whichever of the buffer or the source
            // ends first, and returns the count.
            int writeSizeResult = 0;
            for (int i = 0; i < _eeDatas.Count; i++)
            {
                if (i + offset >= datas.Count)
                    break;
                _eeDatas[i] = datas[i + offset];
                writeSizeResult++;
            }

            return writeSizeResult;
        }

        /// <summary>
        /// Array form of the ROM copy, with the same stopping rule and return value as the list
        /// overload.
        /// </summary>
        public int SetRomDatas(byte[] datas, int offset = 0)
        {
            int writeSizeResult = 0;
            for (int i = 0; i < _romDatas.Count; i++)
            {
                if (i + offset >= datas.Length)
                    break;
                _romDatas[i] = datas[i + offset];
                writeSizeResult++;
            }

            return writeSizeResult;
        }

        /// <summary>
        /// Array form of the EEPROM copy, with the same rules as the list overload.
        /// </summary>
        public int SetEEDatas(byte[] datas, int offset = 0)
        {
            int writeSizeResult = 0;
            for (int i = 0; i < _eeDatas.Count; i++)
            {
                if (i + offset >= datas.Length)
                    break;
                _eeDatas[i] = datas[i + offset];
                writeSizeResult++;
            }

            return writeSizeResult;
        }

        /// <summary>
        /// 设置ConfigData
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="offset">指的IspBuffer的位置，也就是偏移</param>
        /// <returns></returns>
        public void SetConfigDatas(List<byte> datas, int offset = 0)
        {
            // The current config table is rebuilt from the new data, but RomSize, BootRomSize and
            // the buffers are not recomputed here as InitData would do.
            _cfgDataProcessor.SetConfigDatas(datas, offset, McuConfigSeries);
            _cfgDataProcessor.InitialCurrentConfigDataTable(McuConfigSeries);
        }

        /// <summary>
        /// 获取检验和
        /// </summary>
        /// <returns></returns>
        public int GetCheckSum()
        {
            // Adds every ROM byte, then the low and high byte of each config value, and keeps the
            // low 16 bits; EEPROM and boot ROM are not included. For ROM bytes FF 3F and one
            // config value 0x3FFF the result is 0x13E + 0x13E = 0x27C.
            int i = 0;
            int checkSumResult = 0;
            for (i = 0; i < _romDatas.Count; i++)
            {
                checkSumResult += _romDatas[i];
            }
            for (i = 0; i < _cfgDataProcessor.ConfigDatas.Count; i++)
            {
                checkSumResult += (_cfgDataProcessor.ConfigDatas[i] & 0xFF) + (_cfgDataProcessor.ConfigDatas[i] >> 8);
            }
            checkSumResult &= 0xffff;
            return checkSumResult;
        }

        /// <summary>
        /// 获取CRC16
        /// </summary>
        /// <returns></returns>
        public UInt16 GetDataCRC16()
        {
            // The checksum input is the ROM bytes followed by the config bytes, and that order
            // affects the result.
            List<byte> dataSource = new List<byte>();
            dataSource.AddRange(_romDatas);
            dataSource.AddRange(_cfgDataProcessor.GetConfigByteDatas());
            return Global.GetCRC16L_1021_FFFF_0000(dataSource);
        }

        /// <summary>
        /// 获取引脚编号
        /// </summary>
        private void GetPinNumber()
        {
            //将引脚号表现为40引脚形式
            byte[] pins = new byte[4];
            // Pins in the upper half of the package are moved so that its last pin lands on 40,
            // for example PinNum 8 with PinVCC 8 gives 40 while PinGND 4 (not above 8 / 2) stays
            // 4.
            bool pinUnique = true;
            pins[0] = PinVCC > PinNum / 2 ? (byte)(40 - PinNum + PinVCC) : PinVCC;
            pins[1] = PinGND > PinNum / 2 ? (byte)(40 - PinNum + PinGND) : PinGND;
            pins[2] = PinDAT > PinNum / 2 ? (byte)(40 - PinNum + PinDAT) : PinDAT;
            pins[3] = PinCLK > PinNum / 2 ? (byte)(40 - PinNum + PinCLK) : PinCLK;

            // Any pin that is 0, above 40, or equal to another pin makes the whole set invalid;
            // the reset defaults of 1 for every pin are all duplicates, so a row without pin
            // columns gives zeros.
            for (int i = 0; i < 4; i++)
            {
                if (pins[i] == 0 || pins[i] > 40)
                {
                    pinUnique = false;
                }
                for (int j = i + 1; j < 4; j++)
                {
                    if (pins[i] == pins[j])
                    {
                        pinUnique = false;
                    }
                }
            }
            if (pinUnique == false)
            {
                for (int i = 0; i < 4; i++)
                {
                    pins[i] = 0;
                }
            }
            // ProPin always ends with four entries in the order VCC, GND, DAT, CLK.
            _proPin.Clear();
            _proPin.AddRange(pins);
        }

        /// <summary>
        /// The three zeroing helpers overwrite bytes in place and leave list lengths and size
        /// fields unchanged.
        /// </summary>
        private void SetDataZero()
        {
            for (int i = 0; i < RomDatas.Count; i++)
            {
                RomDatas[i] = 0;
            }
        }

        private void SetEEDataZero()
        {
            for (int i = 0; i < EeDatas.Count; i++)
            {
                EeDatas[i] = 0;
            }
        }

        private void SetBootRomDataZero()
        {
            for (int i = 0; i < BootRomDatas.Count; i++)
            {
                BootRomDatas[i] = 0;
            }
        }

        /// <summary>
        /// 重置芯片数据
        /// </summary>
        private void ResetMcuInfo()
        {
            // Pins are set to 1 rather than 0, which GetPinNumber treats as duplicates and clears
            // unless the row supplies real pin numbers.
            this.Type = 0;
            this.Series = 0;
            this.PinNum = 1;
            this.PinVCC = 1;
            this.PinGND = 1;
            this.PinDAT = 1;
            this.PinCLK = 1;
            this.RomSize = 0;
            this.OriginRomSize = 0;
            this.EepromSize = 0;
            this.BootRomSize = 0;
            this.EEStartAddr = 0;
            this.Name = "";
        }

        private void SetMcuType(string arch)
        {
            // The comparisons are exact and case-sensitive, so "arm" is not matched here.
            if (arch == "51")
            {
                this.McuType = McuSeriesType.MCU51;
            }
            else if (arch == "ARM")
            {
                this.McuType = McuSeriesType.ARM;
            }
            else
            {
                // Any other architecture string, null included, is treated as TALDARENCore.
                this.McuType = McuSeriesType.TALDARENCore;
            }
        }
    }

    /// <summary>
    /// Cdecl entry points into the native library. Strings are passed as ANSI pointers that the
    /// caller allocates. As SQLiteExe uses it, each QureyResult from sqlite_query carries a row
    /// count, a column count and a flat array of string pointers, and is handed back to
    /// sqlite_free.
    /// </summary>
    public class NativeMethod
    {
        [DllImport("SqlciperDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern QureyResult sqlite_query(IntPtr sql);
        [DllImport("SqlciperDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sqlite_free(QureyResult result);
        [DllImport("SqlciperDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite_connect(IntPtr dbPath, IntPtr dbPasscode);
        [DllImport("SqlciperDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sqlite_close();
    }

    public class SQLiteHelper
    {
        /// <summary>
        /// Instance creates this object on first access, and that first access is what opens the
        /// database connection in the constructor.
        /// </summary>
        public static SQLiteHelper _instance;
        /// <summary>
        /// Both collections are replaced only by a query that returns rows, so after an empty query
        /// they still hold the previous result.
        /// </summary>
        private List<string> _columnNames = new List<string>();
        private Dictionary<int, List<string>> _queryResult = new Dictionary<int, List<string>>();
        private bool _isDbConnected;
        /// <summary>
        /// The path and passcode buffers are allocated in the constructor and kept for the object's
        /// lifetime.
        /// </summary>
        private IntPtr _dbPasscodePtr;
        private IntPtr _dbPathPtr;

        public static SQLiteHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SQLiteHelper();
                }
                return _instance;
            }
        }

        public List<string> ColumnNames
        {
            get { return _columnNames; }
        }

        public Dictionary<int, List<string>> QueryResult
        {
            get { return _queryResult; }
        }

        public SQLiteHelper()
        {
            // A relative path is resolved against the process's current directory.
            this._dbPathPtr = Marshal.StringToHGlobalAnsi(@".\data\database.db");
            this._dbPasscodePtr = Marshal.StringToHGlobalAnsi("<DB_PASSCODE>");

            // Only a return value of 1 counts as connected; any other value shows a message, and
            // the constructor still completes.
            int connectResult = NativeMethod.sqlite_connect(_dbPathPtr, _dbPasscodePtr);
            _isDbConnected = connectResult == 1;
            if (!_isDbConnected)
            {
                Global.ShowMessage("database connected fail!");
            }
        }

        public bool SQLiteExe(string sql)
        {
            bool queryResult = false;
            // The SQL text is copied to unmanaged ANSI memory for the call and released right
            // after it returns.
            IntPtr sqlPtr = Marshal.StringToHGlobalAnsi(sql);
            QureyResult result = NativeMethod.sqlite_query(sqlPtr);
            Marshal.FreeHGlobal(sqlPtr);
            if (result.nRow > 0 && result.nColumn > 0)
            {
                // The pointer array holds a header row of column names followed by nRow data rows,
                // so 1 row of 3 columns gives 6 pointers: 0 to 2 are names and 3 to 5 are values.
                int totalNum = (result.nRow + 1) * result.nColumn;
                IntPtr[] ptrs = new IntPtr[totalNum];
                Marshal.Copy(result.pResult, ptrs, 0, totalNum);

                _queryResult.Clear();
                _columnNames.Clear();

                int j;
                // Each column index gets its own list, which is why callers index results by
                // column and then by row.
                for (j = 0; j < result.nColumn; j++)
                {
                    _queryResult.Add(j, new List<string>());
                    _columnNames.Add(Marshal.PtrToStringAnsi(ptrs[j]));
                }

                // Data pointers are read row by row, so value j goes to column (j - nColumn) %
                // nColumn.
                j = result.nColumn;
                while (j < totalNum)
                {
                    for (int i = 0; i < result.nColumn; i++)
                    {
                        _queryResult[i].Add(Marshal.PtrToStringAnsi(ptrs[j++]));
                    }
                }

                queryResult = true;
            }

            // The native result is freed on both paths, after all strings have been copied into
            // managed lists.
            NativeMethod.sqlite_free(result);
            return queryResult;
        }
    }
}
