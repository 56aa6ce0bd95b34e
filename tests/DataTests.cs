using System;
using System.IO;
using System.Reflection;
using TALDAREN.Writer;
using Xunit;

namespace TALDAREN.Tests
{
    // WriterPro's data (006_WriterPro/data.targets copies it here) read the way the program joins it:
    // Program.ReadSystemInfoFile, FrmMain's config.xml, then Mcu/SQLiteHelper on the SQLCipher database.
    public class DataTests
    {
        [Fact]
        public void ChipIsReadFromDatabaseAndConfigXml()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Assert.True(File.Exists(@"data/database.db"));
            if (Global.McuDbTableNames.Count == 0)
                Type.GetType("WriterPro.Program, WriterPro").GetMethod("ReadSystemInfoFile", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            if (XMLDataProcessor.GetInstance().GetConfigParamInfo("TCF8B") == null)
                XMLDataProcessor.GetInstance().ReadXml(FrmMain.CONFIG_FILE);

            Mcu mcu = new Mcu();
            mcu.GetMcuBaseInfo("TM3F103C8");            // second table of system.info
            Assert.Equal(new object[] { 65536, 0, "TARM3", "ARM", (byte)21, (byte)40, (byte)39, (byte)26, (byte)29 },
                new object[] { mcu.RomSize, mcu.EepromSize, mcu.McuConfigSeries, mcu.McuArch, mcu.VDDType, mcu.PinVCC, mcu.PinGND, mcu.PinDAT, mcu.PinCLK });
            mcu.GetMcuBaseInfo("T51F3431");
            Assert.Equal(new object[] { 3431, 16384, 1024, 0x4000, "T51F", "MCU51" },
                new object[] { mcu.Type, mcu.RomSize, mcu.EepromSize, mcu.EEStartAddr, mcu.McuConfigSeries, mcu.McuArch });

            // a chip no table has: the query gives no rows and the previous chip's data stays
            Assert.False(SQLiteHelper.Instance.SQLiteExe("SELECT * FROM TABLE_MCU WHERE MCU_NAME = 'T51F9999'"));
            mcu.GetMcuBaseInfo("T51F9999");
            Assert.Equal(16384, mcu.RomSize);

            // default config words of the chip's series; TCF8B inherits TCF8A less "3.7V", plus "1.8V"
            ConfigDataProcessor cfg = new ConfigDataProcessor(McuSeriesType.MCU51);
            cfg.SetDefaultConfigDatas(mcu.McuConfigSeries);
            cfg.InitialCurrentConfigDataTable(mcu.McuConfigSeries);
            Assert.Equal(new[] { 0xFF, 0xFF, 0xFF, 0xFF }, cfg.ConfigDatas);
            CurrentConfigData boot = cfg.CurrCfgDataTable.Find(c => c.CfgId == "BOOT");
            Assert.Equal(new object[] { "NO BOOT", 0 }, new object[] { boot.RadioAttrList[boot.SelRadioAttrIndex], boot.BootRomSize });
            Assert.Equal(new[] { "2.0V", "2.6V", "DISABLE", "1.8V" },
                XMLDataProcessor.GetInstance().GetConfigDataBaseList("TCF8B").Find(c => c.Id == "LVR").CfgAttrList.ConvertAll(a => a.Name));
        }
    }
}
