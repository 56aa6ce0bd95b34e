using System.Text;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer;
using CommandBase = TALDAREN.Writer.CommandBase;
using CommandFactory = TALDAREN.Writer.CommandFactory;
using CommandReadImageInfo1 = TALDAREN.Writer.CommandReadImageInfo1;
using Xunit;

namespace TALDAREN.Tests
{
    /// <summary>W8/W9/W10 through the Writer's own command classes, sent the way FrmConfiguration.ExecuteCommand sends them.</summary>
    public class SimulatedWriterTests
    {
        const McuSeriesType Mcu = McuSeriesType.ARM;

        static bool Execute(TALDARENCommandType cmdType, StringBuilder log)
        {
            var usb = new UsbHidCommunicate(Global.VID, Global.PID);
            CommandBase command = CommandFactory.CreatCommand(cmdType, Mcu, null);
            if (command is CommandWriteData data)
            {
                int index = 0;
                while (data.DatasLen > index)
                    if (!command.ParseInputData(null, usb.Communicate(data.GetOutputData(ref index)), log)) return false;
                return true;
            }
            return command.ParseInputData(null, usb.Communicate(command.GetOutputData()), log);
        }

        [Fact]
        public void WrittenSlotReadsBackItsImageInfoAndErasedSlotReadsEmpty()
        {
            var writerData = new WriterDataProcessor(Mcu);
            writerData.McuInfo.Name = "TLD51F003";
            writerData.McuInfo.Series = 0x0123;
            for (int i = 0; i < 300; i++) writerData.RomDatas.Add((byte)i);
            Global.WriterData[Mcu] = writerData;
            Global.ConfigurationPara[Mcu] = new ConfigurationParameter { ImageNumber = 7, ImageAnnotation = "遥控器", ProgramCount = 1000 };
            try
            {
                var log = new StringBuilder();
                // WriteImageData: erase, ROM, EEPROM, config, rolling codes, slot info, stop
                foreach (var c in new[] { TALDARENCommandType.EMPTYIMAGE, TALDARENCommandType.WRITEROM, TALDARENCommandType.WRITEEEPROM,
                    TALDARENCommandType.WRITECONFIG, TALDARENCommandType.WRITEROLLINGCODE, TALDARENCommandType.WRITEROLLINGCODE1,
                    TALDARENCommandType.WRITEROLLINGCODE2, TALDARENCommandType.WRITEIMAGEINFO, TALDARENCommandType.DOWNLOAD_STOP })
                    Assert.True(Execute(c, log), c.ToString());
                Assert.True(Execute(TALDARENCommandType.CMD_VERIFY_ROM, log));

                // ReadImageInfo
                Assert.True(Execute(TALDARENCommandType.READIMAGEINFO1, log));
                Assert.True(Execute(TALDARENCommandType.READIMAGEINFO11, log));
                string text = log.ToString();
                Assert.Contains("芯片名=TLD51F003", text);
                Assert.Contains("镜像注释=遥控器", text);
                Assert.Contains("次数限制=1000", text);

                // a changed ROM no longer verifies; after erasing, the slot reads as empty (bytes 3..5 FF)
                writerData.RomDatas[5] ^= 0xFF;
                Assert.False(Execute(TALDARENCommandType.CMD_VERIFY_ROM, log));
                Assert.True(Execute(TALDARENCommandType.EMPTYIMAGE, log));
                var read = new CommandReadImageInfo1(Mcu, TALDARENCommandType.READIMAGEINFO1);
                byte[] reply = new UsbHidCommunicate(Global.VID, Global.PID).Communicate(read.GetOutputData());
                Assert.True(read.VerifyCheckSum(ref reply));
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, new[] { reply[3], reply[4], reply[5] });

                // no writer: the command gets no answer and fails
                SimulatedWriter.Present = false;
                Assert.False(Execute(TALDARENCommandType.READIMAGEINFO1, log));
            }
            finally
            {
                SimulatedWriter.Present = true;
                Global.WriterData.Remove(Mcu);
                Global.ConfigurationPara.Remove(Mcu);
            }
        }
    }
}
