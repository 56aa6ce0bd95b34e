using System.Text;
using Xunit;

namespace TALDAREN.Tests
{
    // belmeto's download checksums (FrmDownload shows them, SendCmd puts them in the option record):
    // Global.GetAllCRC over Global.mcu, checked against the CRC-16/CCITT-FALSE and CRC-32 check values.
    public class BelmetoTests
    {
        [Fact]
        public void DownloadChecksumsComeFromTheChipData()
        {
            belmeto.Global.mcu = new belmeto.Mcu();
            belmeto.Global.mcu.RomDatas.AddRange(Encoding.ASCII.GetBytes("123456789"));
            belmeto.Global.GetAllCRC();
            Assert.Equal(new object[] { (ushort)0x29B1, 0xCBF43926u, (ushort)0x1DD, (ushort)0xFFFF },
                new object[] { belmeto.Global.CodeCrc16, belmeto.Global.CRC32, belmeto.Global.checkSum, belmeto.Global.EECrc16 });
        }
    }
}
