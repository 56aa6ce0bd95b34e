using System;
using System.IO;
using System.Reflection;
using TALDAREN.Writer;
using Xunit;

namespace TALDAREN.Tests
{
    // WriterPro's data (006_WriterPro/data.targets copies it here) read the way the program joins it:
    // Program.ReadSystemInfoFile, Mcu/SQLiteHelper on the SQLCipher database, FrmMain's config.xml.
    public class DataTests
    {
        [Fact]
        public void ChipIsReadFromDatabaseAndConfigXml()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Assert.True(File.Exists(@"data/database.db"));
            if (Global.McuDbTableNames.Count == 0)
                Type.GetType("WriterPro.Program, WriterPro").GetMethod("ReadSystemInfoFile", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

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

            // config.xml, read into its own XMLDataProcessor (FrmMain reads it into the shared one once):
            // the chip's series, and TCF8B inheriting TCF8A less "3.7V", plus "1.8V"
            XMLDataProcessor xml = (XMLDataProcessor)Activator.CreateInstance(typeof(XMLDataProcessor), true);
            xml.ReadXml(FrmMain.CONFIG_FILE);
            ConfigAttribute boot2K = xml.GetConfigDataBaseList(mcu.McuConfigSeries).Find(c => c.ValidBootArea).CfgAttrList[2];
            Assert.Equal(new[] { 4, 0xFF, 2048, 2048 }, new[] { xml.GetConfigParamInfo(mcu.McuConfigSeries).Size, xml.GetDefaultValue("T51F"), boot2K.RomDifSize, boot2K.BootRomSize });
            Assert.Equal(new[] { "2.0V", "2.6V", "DISABLE", "1.8V" }, xml.GetConfigDataBaseList("TCF8B").Find(c => c.Id == "LVR").CfgAttrList.ConvertAll(a => a.Name));
        }
    }
}
