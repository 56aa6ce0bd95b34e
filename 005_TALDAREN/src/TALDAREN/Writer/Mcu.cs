/*
 * Holds one chip's parameters. GetMcuBaseInfo fills them from the first database table that yields
 * a row for the chip name, joined with the series table. The fields are reset before they are
 * read, so columns missing from the result keep their default values. GetPinNumber then remaps the
 * four programming pins onto a 40-pin numbering, or clears all four when the remapped set is
 * invalid.
 */
using System;
using TALDAREN.Writer;
namespace TALDAREN.Writer
{
    [Serializable]
    public class Mcu
    {
        //芯片名称
        public string Name;
        //芯片类型(PC中手动选择的芯片型号,数据库XX_UC/....)
        public int Type;
        //芯片系列
        public ushort Series;
        //芯片总引脚数
        public int PinNum;
        /// <summary>
        /// vcc引脚（以太模式下为：ther+/tx+）
        /// </summary>
        public byte PinVCC;
        /// <summary>
        /// Filled from the series table's NAME column.
        /// </summary>
        public string McuConfigSeries;
        /// <summary>
        /// gnd引脚（以太模式下为：ther-/tx-）
        /// </summary>
        public byte PinGND;
        /// <summary>
        /// dat引脚（以太模式下为：rx+）
        /// </summary>
        public byte PinDAT;
        /// <summary>
        /// clk引脚（以太模式下为：rx-）
        /// </summary>
        public byte PinCLK;
        /// <summary>
        /// rom大小
        /// </summary>
        public int OriginRomSize;
        /// <summary>
        /// Starts equal to OriginRomSize when loaded and can be changed afterwards without losing
        /// the database value.
        /// </summary>
        public int RomSize;
        /// <summary>
        /// Not read from the database here; a successful lookup resets it to 0.
        /// </summary>
        public int BootRomSize;
        /// <summary>
        /// image数量，默认为1
        /// </summary>
        public byte ImageSize { get; set; }
        /// <summary>
        /// rom起始地址
        /// </summary>
        public int RomStartAddr;
        /// <summary>
        /// Info大小
        /// </summary>
        public int InfoSize;
        /// <summary>
        /// eep大小
        /// </summary>
        public int EepromSize;
        public string McuArch;
        public string McuCrafts;
        /// <summary>
        /// A value above 8 makes HexFileDataProcessor treat EE as word-addressed and double its
        /// addresses.
        /// </summary>
        public byte EEBitNum;
        /// <summary>
        /// Parsed from hex text, as are MCU_TYPE and ROM_START_ADDR; all other numeric columns are
        /// parsed as decimal.
        /// </summary>
        public int EEStartAddr;

        public byte VDDType;
        public byte CRCType;

        public Mcu()
        {
            ImageSize = 1;
        }
        /// <summary>
        /// Returns false when there are no tables or no table query succeeds; the fields are left
        /// untouched in that case. The name is placed in a SQL literal with single quotes doubled.
        /// A null name becomes an empty literal.
        /// </summary>
        public bool GetMcuBaseInfo(string mcuName)
        {
            if (0 == Global.McuDbTableNames.Count)
                return false;
            bool isFind = false;
            foreach (string tab in Global.McuDbTableNames)
            {
                System.Text.StringBuilder sSQL = new System.Text.StringBuilder();
                sSQL.AppendFormat("SELECT m.*, s.* FROM {0} AS m INNER JOIN TABLE_SERIES AS s WHERE m.MCU_SERIES = s.ID AND m.MCU_NAME = '{1}'"
                    , tab, mcuName == null ? null : mcuName.Replace("'", "''"));
                if (!SQLiteHelper.Instance.SQLiteExe(sSQL.ToString()))
                    continue;
                // Reset happens only after a table succeeds, so a failed lookup cannot wipe data
                // that was loaded earlier.
                ResetMcuInfo();
                Name = mcuName;
                // QueryResult is indexed by column first and only row 0 is read, so extra matching
                // rows are ignored. Columns not listed in the switch are skipped.
                for (int i = 0; i < SQLiteHelper.Instance.ColumnNames.Count; i++)
                {
                    switch (SQLiteHelper.Instance.ColumnNames[i])
                    {
                        case "MCU_TYPE":
                            Type = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0], 16);
                            break;
                        case "MCU_SERIES":
                            Series = Convert.ToUInt16(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "MCU_PINNUM":
                            PinNum = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "MCU_PINVCC":
                            PinVCC = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "MCU_PINGND":
                            PinGND = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "MCU_PINDAT":
                            PinDAT = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "MCU_PINCLK":
                            PinCLK = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "MCU_ROM_SIZE":
                            OriginRomSize = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]);
                            RomSize = OriginRomSize;
                            break;
                        case "MCU_EEPROM_SIZE":
                            EepromSize = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "NAME":
                            McuConfigSeries = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "ARCH":
                            McuArch = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "CRAFTS":
                            McuCrafts = Convert.ToString(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "EEBITNUM":
                            EEBitNum = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "VDDTYPE":
                            VDDType = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "CRCTYPE":
                            CRCType = Convert.ToByte(SQLiteHelper.Instance.QueryResult[i][0]);
                            break;
                        case "EE_START_ADDR":
                            EEStartAddr = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0],16);
                            break;
                        case "ROM_START_ADDR":
                            RomStartAddr = Convert.ToInt32(SQLiteHelper.Instance.QueryResult[i][0], 16);
                            break;
                    }
                }
                // Must run after all pin columns are read, because it rewrites the pin fields in
                // place.
                GetPinNumber();
                isFind = true;
                break;
            }
            return isFind;
        }
        /// <summary>
        /// 去除非法的引脚数，例如像某667型号，应该为8个VDD，8个GND，需要将引脚连接到PIN136,PIN137,PIN138,PIN139
        /// 上的global.prog.mcu_pintypes数据改正，因为以>18为tssop封装，txt里配置的引脚定义是以tssop封装为例的，
        /// 对于soic为16的则需要改为20,21,22,23.
        /// 本方法即时为了实现上面操作
        /// </summary>
        private void GetPinNumber()
        {
            // A pin in the upper half of a PinNum-pin package is renumbered to 40 - PinNum + pin.
            // For example, with 16 pins, pin 12 becomes 36 and pin 5 stays 5. A negative result
            // wraps in the byte cast to a value above 40 and fails the check.
            byte[] pins = new byte[4];
            bool isPassed = true;
            pins[0] = PinVCC > (PinNum / 2) ? (byte)(40 - PinNum + PinVCC) : PinVCC;
            pins[1] = PinGND > (PinNum / 2) ? (byte)(40 - PinNum + PinGND) : PinGND;
            pins[2] = PinDAT > (PinNum / 2) ? (byte)(40 - PinNum + PinDAT) : PinDAT;
            pins[3] = PinCLK > (PinNum / 2) ? (byte)(40 - PinNum + PinCLK) : PinCLK;
            for (int i = 0; i < 4; i++)
            {
                // Each pin must lie between 1 and 40 and be distinct from the other three;
                // otherwise all four are cleared to 0.
                if (pins[i] == 0 || pins[i] > 40)
                {
                    isPassed = false;
                }
                for (int j = i + 1; j < 4; j++)
                {
                    if (pins[i] == pins[j])
                    {
                        isPassed = false;
                    }
                }
            }
            if (isPassed)
            {
                PinVCC = pins[0];
                PinGND = pins[1];
                PinDAT = pins[2];
                PinCLK = pins[3];
            }
            else
            {
                PinVCC = 0;
                PinGND = 0;
                PinDAT = 0;
                PinCLK = 0;
            }
        }
        private void ResetMcuInfo()
        {
            Type = 0;
            Series = 0;
            // With no pin columns in the result, these 1s all map to 40 (PinNum/2 is 0), fail the
            // distinctness check and end up cleared to 0.
            PinNum = 1;
            PinVCC = 1;
            PinGND = 1;
            PinDAT = 1;
            PinCLK = 1;
            ImageSize = 1;
            OriginRomSize = 0;
            RomSize = 0;
            BootRomSize = 0;
            EepromSize = 0;
            InfoSize = 0;
            Name = "";
            EEStartAddr = 0;
            RomStartAddr = 0;
            McuConfigSeries = null;
            McuArch = null;
            McuCrafts = null;
            EEBitNum = 0;
            VDDType = 0;
            CRCType = 0;
        }
    }
}
