/*
 * Holds the programming settings for one MCU type: image number and annotation, write option
 * bytes, EEPROM check, counters, writer number and two rolling-code blocks with their enable
 * flags. The other files read ImageNumber and WriteOption2 from it through
 * Global.ConfigurationPara.
 */
namespace TALDAREN.Writer
{
    /// <summary>
    /// 配置类
    /// </summary>
    public class ConfigurationParameter
    {
        public string ImageAnnotation = "";
        public byte ImageNumber;
        public byte CheckSum;
        public byte WriteOption0;
        public byte WriteOption1;
        public byte WriteOption2;
        public byte WriteOption3;
        public ushort EECheck;
        public uint ProgramCount;
        public uint restProgramCount;
        public string WriterNumber;
        public byte Rcode1Enable;
        public byte Rcode2Enable;
        /// <summary>
        /// Both rolling-code blocks are created with the object, so a new instance never has them
        /// null.
        /// </summary>
        public RollingCodeDataBase Rcode1Datas = new RollingCodeDataBase();
        public RollingCodeDataBase Rcode2Datas = new RollingCodeDataBase();

        public ConfigurationParameter()
        { }
    }
}
