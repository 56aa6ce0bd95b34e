/*
 * A plain bag of fields for an image's parameters: annotation, number, checksum, four write-option
 * bytes, an EEPROM check, program counts, writer number, and two rolling-code settings, each with
 * its own enable byte.
 */
using System;

namespace TALDAREN.Writer
{
    public class ConfigurationParameter
    {
        public String ImageAnnotation;

        public Byte ImageNumber;

        public Byte CheckSum;

        public Byte WriteOption0;

        public Byte WriteOption1;

        public Byte WriteOption2;

        public Byte WriteOption3;

        public ushort EECheck;

        public uint ProgramCount;

        public uint restProgramCount;

        public String WriterNumber;

        //滚码1使能
        public Byte Rcode1Enable;
        //滚码1
        public RollingCodeDataBase Rcode1Datas = new RollingCodeDataBase();
        //滚码2使能
        public Byte Rcode2Enable;
        //滚码2
        public RollingCodeDataBase Rcode2Datas = new RollingCodeDataBase();
    }
}
