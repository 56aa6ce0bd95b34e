/*
 * Holds one chip's parameters and fills them from the SQLite chip tables by name. GetMcuBaseInfo
 * searches each table in Global.McuDbTableNames and resets all fields on the first hit. It then
 * copies the columns it knows and remaps the four programming pins onto a 40-pin numbering with
 * GetPinNumber. A final XML configuration lookup can replace McuConfigSeries with the chip name.
 */
using System;
using System.Xml.Serialization;
using System.Text;

namespace TALDAREN.Writer
{
    [Serializable]
    public class Mcu
    {
        /// <summary>
        /// 芯片名字
        /// </summary>
        public string Name;
        /// <summary>
        /// 芯片类型
        /// </summary>
        public Int32 Type;
        /// <summary>
        /// 芯片系列
        /// </summary>
        public Int32 Series;
        /// <summary>
        /// 芯片引脚数量
        /// </summary>
        public Int32 PinNum;
        /// <summary>
        /// 芯片VCC引脚
        /// </summary>
        public byte PinVCC;
        /// <summary>
        /// 芯片GND引脚
        /// </summary>
        public byte PinGND;
        /// <summary>
        /// 芯片DAT引脚
        /// </summary>
        public byte PinDAT;
        /// <summary>
        /// 芯片CLK引脚
        /// </summary>
        public byte PinCLK;
        /// <summary>
        /// ROM数据大小
        /// </summary>
        public Int32 RomSize;
        /// <summary>
        /// Boot程序存储区大小
        /// </summary>
        public Int32 BootRomSize;
        /// <summary>
        /// EEPROM数据大小
        /// </summary>
        public Int32 EepromSize;
        /// <summary>
        /// 芯片配置选项系列
        /// </summary>
        public string McuConfigSeries;
        /// <summary>
        /// 芯片架构
        /// </summary>
        public string McuArch;
        /// <summary>
        /// 芯片工艺
        /// </summary>
        public string McuCrafts;
        /// <summary>
        /// EEPROM单元数据位数
        /// </summary>
        public byte EEBitNum;
        /// <summary>
        /// EEPROM数据起始地址
        /// </summary>
        public Int32 EEStartAddr;
        public byte VDDType;
        /// <summary>
        /// 校验类型
        /// </summary>
        public byte CRCType;

        public Mcu()
        {
            
        }

        /// <summary>
        /// 获取芯片引脚信息
        /// </summary>
        /// <param name="mcuName"></param>
        public bool GetMcuBaseInfo(string mcuName)
        {
            // With no tables, this returns false before the XML lookup below runs.
            if (Global.McuDbTableNames.Count == 0)
            {
                return false;
            }
            bool found = false;
            foreach (var val in Global.McuDbTableNames)
            {
                StringBuilder sb = new StringBuilder();
                // The name is placed in the SQL text with each single quote doubled, so it stays
                // inside the string literal; the table name is inserted as it is.
                sb.AppendFormat(
                    "SELECT m.*, s.* FROM {0} AS m INNER JOIN TABLE_SERIES AS s WHERE m.MCU_SERIES = s.ID AND m.MCU_NAME = '{1}'",
                    val, mcuName == null ? null : mcuName.Replace("'", "''"));
                // The first table for which SQLiteExe returns true supplies the data; later tables
                // are not queried.
                if (SQLiteHelper.Instance.SQLiteExe(sb.ToString()))
                {
                    this.ResetMcuInfo();
                    this.Name = mcuName;
                    // QueryResult is read per column, taking row 0. Columns without a case below,
                    // and BootRomSize, keep their reset values.
                    for (int i = 0; i < SQLiteHelper.Instance.ColumnNames.Count; i++)
                    {
                        switch (SQLiteHelper.Instance.ColumnNames[i])
                        {
                            case "MCU_TYPE":
                                // A value these conversions cannot handle throws out of the method
                                // and ends the search.
                                this.Type = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "MCU_SERIES":
                                this.Series = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "MCU_PINNUM":
                                this.PinNum = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "MCU_PINVCC":
                                this.PinVCC = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "MCU_PINGND":
                                this.PinGND = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "MCU_PINDAT":
                                this.PinDAT = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "MCU_PINCLK":
                                this.PinCLK = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "MCU_ROM_SIZE":
                                this.RomSize = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "MCU_EEPROM_SIZE":
                                this.EepromSize = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "NAME":
                                this.McuConfigSeries = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "ARCH":
                                this.McuArch = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "CRAFTS":
                                this.McuCrafts = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "EEBITNUM":
                                this.EEBitNum = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "EE_START_ADDR":
                                // EE_START_ADDR is stored as hexadecimal text, so "1F0" becomes
                                // 496.
                                this.EEStartAddr = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0], 16);
                                break;
                            case "VDDTYPE":
                                this.VDDType = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            case "CRCTYPE":
                                this.CRCType = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                                break;
                            default:
                                break;
                        }
                    }
                    this.GetPinNumber();
                    found = true;

                    break;
                }
            }

            //获取芯片配置参数的原始名字
            ConfigDataBaseInfo configBase = XMLDataProcessor.GetInstance().GetConfigParamInfo(mcuName);
            // Runs whether or not a table matched. A configuration entry under the chip's own name
            // makes that name the configuration series, overriding the NAME column.
            if (configBase != null)
            {
                this.McuConfigSeries = mcuName;
            }
            // Returns false when no table had the chip, leaving the fields as they were.
            return found;
        }

        /// <summary>
        /// Keeps pins in the lower half of the package as they are and shifts pins in the upper
        /// half by 40 - PinNum, so the last pin of any package maps to 40. Example: an 8-pin chip
        /// with VCC 1, GND 8, DAT 7 and CLK 6 becomes 1, 40, 39, 38. If any result is 0, above 40
        /// or shared by two signals, all four pins are set to 0.
        /// </summary>
        private void GetPinNumber()
        {

            byte[] tPins = new byte[4];
            bool isSuccessCheckFirst = true;
            // PinNum / 2 uses integer division, so for a 7-pin count, pins up to 3 stay where they
            // are.
            tPins[0] = PinVCC > PinNum / 2 ? (byte) (40 - PinNum + PinVCC) : PinVCC;
            tPins[1] = PinGND > PinNum / 2 ? (byte) (40 - PinNum + PinGND) : PinGND;
            tPins[2] = PinDAT > PinNum / 2 ? (byte) (40 - PinNum + PinDAT) : PinDAT;
            tPins[3] = PinCLK > PinNum / 2 ? (byte) (40 - PinNum + PinCLK) : PinCLK;

            for (int i = 0; i < 4; i++)
            {
                if (tPins[i] == 0 || tPins[i] > 40)
                {
                    isSuccessCheckFirst = false;
                }
                // After a reset with no pin columns, PinNum 1 and every pin at 1 map to 40, the
                // duplicate test fails, and all pins end up 0.
                for (int j = i + 1; j < 4; j++)
                {
                    if (tPins[i] == tPins[j])
                    {
                        isSuccessCheckFirst = false;
                    }
                }
            }
            // The pins are changed only when all four pass the checks.
            if (isSuccessCheckFirst)
            {
                this.PinVCC = tPins[0];
                this.PinGND = tPins[1];
                this.PinDAT = tPins[2];
                this.PinCLK = tPins[3];
                return;
            }
            this.PinVCC = 0;
            this.PinGND = 0;
            this.PinDAT = 0;
            this.PinCLK = 0;
        }

        /// <summary>
        /// Gives each field the value a chip keeps when the query row lacks its column; the pins
        /// and PinNum start at 1 rather than 0.
        /// </summary>
        private void ResetMcuInfo()
        {
            this.Type = 0;
            this.Series = 0;
            this.PinNum = 1;
            this.PinVCC = 1;
            this.PinGND = 1;
            this.PinDAT = 1;
            this.PinCLK = 1;
            this.RomSize = 0;
            this.BootRomSize = 0;
            this.EepromSize = 0;
            this.Name = "";
            this.EEStartAddr = 0;
            this.McuConfigSeries = null;
            this.McuArch = null;
            this.McuCrafts = null;
            this.EEBitNum = 0;
            this.VDDType = 0;
            this.CRCType = 0;
        }
    }
}
