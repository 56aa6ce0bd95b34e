/*
 * Holds the ROM, boot ROM and EEPROM byte images for one MCU, together with a config processor,
 * and derives checksums and CRCs from them. The default-fill methods size each image from McuInfo
 * and take the fill value from the config series, so McuInfo must be set before they run. The
 * Set*Datas copy methods only overwrite bytes within the current length, so an image needs a
 * default fill first. UpdateCrcAndChecksum chains CRC16 across the ROM, config and EEPROM bytes,
 * while the CRC32 getters compute each region on its own.
 */
using System;
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Writer data model.
    /// </summary>
    public class WriterDataProcessor
    {
        #region Field

        /// <summary>
        /// Fixed at construction; for TYPE_HC88 the ROM and boot ROM images get two bytes per word
        /// instead of one.
        /// </summary>
        private McuSeriesType _mcuType;

        private ConfigDataProcessor _cfgDataProcessor;

        private List<byte> _romDatas = new List<byte>();

        private List<byte> _eeDatas = new List<byte>();

        private List<byte> _bootRomDatas = new List<byte>();

        /// <summary>
        /// Starts at 0x00FF and is replaced by the series DefaultValue on every default fill; for
        /// two-byte words the low byte is stored first, then the high byte.
        /// </summary>
        private int _defauleValue = 0x00FF;

        /// <summary>
        /// Set only by SetDefaultEeDatas from McuInfo.EEBitNum, and it decides whether each EEPROM
        /// word takes one byte or two.
        /// </summary>
        private int _eeDataBitNum;

        private Mcu _mcuInfo;

        public bool InitRomState;

        public bool InitBootromState;

        public bool InitEepromState;

        public bool InitOnlineState;

        #endregion

        #region Constructor

        public WriterDataProcessor(McuSeriesType mcuType)
        {
            this._mcuType = mcuType;

            // The config processor is built for the same series type as this model.
            this._cfgDataProcessor = new ConfigDataProcessor(mcuType);
            // A blank Mcu is only a placeholder; callers replace it through McuInfo before filling
            // images or setting config, since those read its sizes and McuConfigSeries.
            this._mcuInfo = new Mcu();
        }

        #endregion

        #region Properties

        public ConfigDataProcessor CfgDataProcessor
        {
            get { return this._cfgDataProcessor; }
        }

        public Mcu McuInfo
        {
            get { return this._mcuInfo; }
            set { this._mcuInfo = value; }
        }

        public List<byte> RomDatas
        {
            get { return this._romDatas; }
        }

        public List<byte> EeDatas
        {
            get { return this._eeDatas; }
        }

        public List<byte> BootRomDatas
        {
            get { return this._bootRomDatas; }
        }

        public int DefautValue
        {
            get { return this._defauleValue; }
        }

        public int EEDataBitNum
        {
            get { return this._eeDataBitNum; }
        }

        public UInt16 CodeCRC16
        {
            get;
            private set;
        }

        public UInt16 ConfigCRC16
        {
            get;
            private set;
        }

        public UInt16 DataCRC16
        {
            get;
            private set;
        }

        public UInt16 ConfigChecksum
        {
            get;
            private set;
        }

        public UInt16 VerifyCodeCRC16
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        public void SetConfigDatas(string mcuName)
        {
            // Each overload loads values first and then rebuilds the current config table, so the
            // table always reflects the values just loaded.
            this._cfgDataProcessor.SetDefaultConfigDatas(this._mcuInfo.McuConfigSeries);
            this._cfgDataProcessor.InitialCurrentConfigDataTable(this._mcuInfo.McuConfigSeries);
        }

        public void SetConfigDatas(List<byte> datas, int offset = 0)
        {
            this._cfgDataProcessor.SetConfigDatas(datas, offset, this._mcuInfo.McuConfigSeries);
            this._cfgDataProcessor.InitialCurrentConfigDataTable(this._mcuInfo.McuConfigSeries);
        }

        public void SetConfigDatas(List<int> datas)
        {
            this._cfgDataProcessor.SetConfigDatas(datas);
            this._cfgDataProcessor.InitialCurrentConfigDataTable(this._mcuInfo.McuConfigSeries);
        }

        public void SetRomDatas(List<byte> datas)
        {
            // Copies only the overlap, so the list never changes length: 100 input bytes onto a
            // 64-byte image change bytes 0–63 and drop the rest, while a shorter input leaves the
            // tail unchanged.
            for (int i = 0; i < datas.Count && i < this._romDatas.Count; i++)
            {
                this._romDatas[i] = datas[i];
            }
        }

        public void SetBootRomDatas(List<byte> datas)
        {
            // Same overlap-only copy as the ROM image.
            for (int i = 0; i < datas.Count && i < this._bootRomDatas.Count; i++)
            {
                this._bootRomDatas[i] = datas[i];
            }
        }

        public void SetEEDatas(List<byte> datas)
        {
            // Same overlap-only copy; if the EEPROM image was cleared, nothing is written.
            for (int i = 0; i < datas.Count && i < this._eeDatas.Count; i++)
            {
                this._eeDatas[i] = datas[i];
            }
        }

        public void ClearEeDatas()
        {
            // While the list is empty, DataCRC16 equals ConfigCRC16 and GetDataCRC32 returns 0.
            this._eeDatas.Clear();
        }

        public void UpdateCrcAndChecksum()
        {
            List<byte> configDatas = this._cfgDataProcessor.GetConfigByteDatas();

            // The UInt16 sum wraps modulo 65536; for example, 300 bytes of 0xFF total 76500, which
            // is stored as 10964.
            UInt16 sum = 0;
            foreach (byte dataByte in this._romDatas)
            {
                sum += dataByte;
            }
            foreach (byte dataByte in configDatas)
            {
                sum += dataByte;
            }
            this.ConfigChecksum = sum;

            // Each CRC seeds the next one, so ConfigCRC16 covers ROM plus config and DataCRC16
            // covers all three regions; an empty region passes the previous value through
            // unchanged.
            this.CodeCRC16 = Global.GetCRC16L_1021(0xFFFF, this._romDatas);
            this.ConfigCRC16 = configDatas.Count > 0 ? Global.GetCRC16L_1021(this.CodeCRC16, configDatas) : this.CodeCRC16;
            this.DataCRC16 = this._eeDatas.Count > 0 ? Global.GetCRC16L_1021(this.ConfigCRC16, this._eeDatas) : this.ConfigCRC16;

            // CRCType 0x02 uses a separate routine over the ROM alone, and any other value reuses
            // CodeCRC16.
            switch (this._mcuInfo.CRCType)
            {
                case 0x02:
                    this.VerifyCodeCRC16 = Global.GetCRC16L_1021_FFFF_0000_Type2(this._romDatas);
                    break;
                default:
                    this.VerifyCodeCRC16 = this.CodeCRC16;
                    break;
            }
        }

        public UInt32 GetCodeCRC32()
        {
            // Covers only the ROM image and, unlike the CRC16 values, is not chained with the
            // other regions.
            List<byte> allDatas = new List<byte>();
            allDatas.AddRange(this._romDatas);
            return Global.GetCRC32(allDatas.ToArray());
        }

        public UInt32 GetConfigCRC32()
        {
            List<byte> dataBytes = this._cfgDataProcessor.GetConfigByteDatas();

            // An empty config yields 0 instead of a CRC computed over no bytes.
            UInt32 crc32 = 0;
            if (dataBytes.Count > 0)
            {
                crc32 = Global.GetCRC32(dataBytes.ToArray());
            }

            return crc32;
        }

        public UInt32 GetDataCRC32()
        {
            // An empty EEPROM image yields 0, as with the config.
            UInt32 crc32 = 0x0000;
            if (this._eeDatas.Count > 0)
            {
                crc32 = Global.GetCRC32(this._eeDatas.ToArray());
            }
            return crc32;
        }

        public void SetDefaultRomDatas()
        {
            ConfigDataBaseInfo info = XMLDataProcessor.GetInstance().GetConfigParamInfo(this._mcuInfo.McuConfigSeries);
            // If the series has no config info, the method does nothing, and the previous image
            // and fill value stay as they were.
            if (null != info)
            {
                this._defauleValue = info.DefaultValue;
                this._romDatas.Clear();
                // RomSize counts words: with a default of 0x3FFF, RomSize 4 on TYPE_HC88 gives FF
                // 3F repeated four times (8 bytes), and other types get four bytes of FF.
                for (int index = 0; index < this._mcuInfo.RomSize; index++)
                {
                    this._romDatas.Add((byte)(this._defauleValue));
                    if (this._mcuType == McuSeriesType.TYPE_HC88)
                    {
                        this._romDatas.Add((byte)(this._defauleValue >> 8));
                    }
                }
            }
        }

        public void SetDefaultEeDatas()
        {
            ConfigDataBaseInfo info = XMLDataProcessor.GetInstance().GetConfigParamInfo(this._mcuInfo.McuConfigSeries);
            if (null != info)
            {
                this._defauleValue = info.DefaultValue;
                // A width from 9 to 16 bits stores two bytes per word; any other width stores one.
                // For example, EepromSize 256 at 16 bits gives 512 bytes.
                this._eeDataBitNum = McuInfo.EEBitNum;
                this._eeDatas.Clear();
                for (int index = 0; index < this._mcuInfo.EepromSize; index++)
                {
                    this._eeDatas.Add((byte)(this._defauleValue));
                    if (this._eeDataBitNum > 8 && this._eeDataBitNum <= 16)
                    {
                        this._eeDatas.Add((byte)(this._defauleValue >> 8));
                    }
                }
            }
        }

        public void SetDefaultBootRomDatas()
        {
            ConfigDataBaseInfo info = XMLDataProcessor.GetInstance().GetConfigParamInfo(this._mcuInfo.McuConfigSeries);
            if (null != info)
            {
                this._defauleValue = info.DefaultValue;
                this._bootRomDatas.Clear();
                // Sized in words, the same way as the ROM image.
                for (int index = 0; index < this._mcuInfo.BootRomSize; index++)
                {
                    this._bootRomDatas.Add((byte)(this._defauleValue));
                    if (this._mcuType == McuSeriesType.TYPE_HC88)
                    {
                        this._bootRomDatas.Add((byte)(this._defauleValue >> 8));
                    }
                }
            }
        }

        public void SetDatasAll0(DataType type)
        {
            // Any type other than Rom or BootRom zeroes the EEPROM image; lengths are kept in
            // every case.
            if (DataType.Rom == type)
            {
                for (int i = 0; i < this._romDatas.Count; i++)
                {
                    this._romDatas[i] = 0;
                }
            }
            else if (DataType.BootRom == type)
            {
                for (int i = 0; i < this._bootRomDatas.Count; i++)
                {
                    this._bootRomDatas[i] = 0;
                }
            }
            else
            {
                for (int i = 0; i < this._eeDatas.Count; i++)
                {
                    this._eeDatas[i] = 0;
                }
            }
        }

        private void FormartDataForCRC32(List<byte> allDatas, List<byte> datas)
        {
            // Appends the bytes, then pads with 0xFF until the appended block's own length is a
            // multiple of 4. For example, 5 bytes get 3 pad bytes and 8 bytes get none, whatever
            // length allDatas already had.
            allDatas.AddRange(datas);

            // 4 byte alignment.
            int number = 4 - datas.Count % 4;
            if (number > 0 && number < 4)
            {
                for (int i = 0; i < number; i++)
                {
                    allDatas.Add(0xFF);
                }
            }
        }

        #endregion
    }
}
