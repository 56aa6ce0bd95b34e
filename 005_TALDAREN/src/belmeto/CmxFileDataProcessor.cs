/*
 * Loads a chip image file into the shared Global.mcu model and exposes its ROM and EEPROM as byte
 * providers for editing. ReadDatas runs everything in order: it reads the whole file into
 * _allDatas, uses the chip name in the header to select or switch Global.mcu, parses the
 * rolling-code block, then hands the configuration, ROM and EEPROM sections to Global.mcu by
 * offset. The provider properties copy the file's bytes over Global.mcu's lists, so they are
 * meaningful only after ReadDatas returns true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

using TALDAREN.Forms;
namespace belmeto
{
    public class CmxFileDataProcessor : IFileDataProcessor
    {
        private const int HeadInfoLength = 160;
        /// <summary>
        /// Configuration bytes follow the 160-byte header, and the ROM section starts at 256, so
        /// UpdateMcuInfo rejects any file shorter than 256 bytes.
        /// </summary>
        private const int ConfigDataOffset = 160;
        private const int RomDataOffset = 256;

        private string _fileName = null;
        private string _mcuName = null;
        private bool _isMcuNameChanged = false;
        /// <summary>
        /// Raw bytes of the whole file; every parser in this class reads from it at fixed offsets.
        /// </summary>
        private List<byte> _allDatas = new List<byte>();
        private List<byte> _romDatas = new List<byte>();
        private List<byte> _eepromDatas = new List<byte>();
        private RollingCodeDataBase _rollingCodeData = new RollingCodeDataBase();

        /// <summary>
        /// Raised at the end of ReadDatas, after all sections are loaded, and only when the file
        /// named a different chip that was accepted.
        /// </summary>
        public event Action McuNameChanged;
        public CmxFileDataProcessor(string fileName)
        {
            this._fileName = fileName;
        }

        public DynamicByteProvider RomByteProvider
        {
            get
            {
                //固定CMX中的数据区大小，重新设置OTP数据。
                for (int i = 0; i < Global.mcu.RomDatas.Count && i < this._romDatas.Count; i++)
                {
                    Global.mcu.RomDatas[i] = this._romDatas[i];
                }

                return new DynamicByteProvider(Global.mcu.RomDatas);
            }
        }

        public DynamicByteProvider BootRomByteProvider
        {
            get { return null; }
        }

        public DynamicByteProvider EepromByteProvider
        {
            get
            {
                // A chip without EEPROM has an empty list, and callers get null instead of a
                // provider.
                if (Global.mcu.EeDatas.Count > 0)
                {
                    for (int i = 0; i < Global.mcu.EeDatas.Count && i < this._eepromDatas.Count; i++)
                    {
                        Global.mcu.EeDatas[i] = this._eepromDatas[i];
                    }

                    return new DynamicByteProvider(Global.mcu.EeDatas);
                }
                else
                    return null;
            }
        }

        public string McuName
        {
            get { return _mcuName; }
        }

        public bool ReadDatas()
        {
            this.ReadFileData();

            // This must run before any section is loaded, because it may switch Global.mcu to
            // another chip whose sizes drive SetRomDatas and SetEEDatas.
            if (!this.UpdateMcuInfo())
            {
                MessageBox.Show("您目前使用的版本暂时不支持芯片类型" + this._mcuName + "，请重新选择文件，谢谢！");
                return false;
            }

            this.ReadRollingCodeData();

            Global.mcu.SetConfigDatas(this._allDatas, CmxFileDataProcessor.ConfigDataOffset);

            int len = 0;

            len = Global.mcu.SetRomDatas(this._allDatas, CmxFileDataProcessor.RomDataOffset);
            // EEPROM starts right after ROM, using the value SetRomDatas returns as the ROM
            // length; a return of 4096 would put EEPROM at 256 + 4096 = 4352.
            len = Global.mcu.SetEEDatas(this._allDatas, CmxFileDataProcessor.RomDataOffset + len);

            if (this._isMcuNameChanged && this.McuNameChanged != null)
                this.McuNameChanged();

            return true;
        }
        /// <summary>
        /// 固定不能将数据保存成CMX文件。
        /// </summary>
        public void SaveFile()
        { }

        private void ReadRollingCodeData()
        {
            // Byte 32 is the enable flag, byte 33 the entry count and byte 35 the step. Addresses
            // are 16-bit little-endian pairs from byte 36, and the data bytes start at 0x2C. For
            // Length 2 with bytes 36..39 = 0x34 0x12 0x78 0x56, the addresses become 0x1234 and
            // 0x5678.
            if (this._allDatas[32] == 1)
            {
                this._rollingCodeData.Enable = true;
                this._rollingCodeData.Length = this._allDatas[33];
                this._rollingCodeData.Step = this._allDatas[35];

                int i = 0;
                this._rollingCodeData.Address.Clear();
                for (i = 0; i < this._rollingCodeData.Length; i++)
                {
                    this._rollingCodeData.Address.Add(((this._allDatas[36 + (i * 2) + 1] << 8) + this._allDatas[36 + (i * 2)]));
                }

                this._rollingCodeData.Datas.Clear();
                for (i = 0; i < this._rollingCodeData.Length; i++)
                {
                    this._rollingCodeData.Datas.Add(this._allDatas[0x2C + i]);
                }
            }
            else
            {
                this._rollingCodeData.Enable = false;
                this._rollingCodeData.Length = 0;
                this._rollingCodeData.Step = 0;
                this._rollingCodeData.Address.Clear();
                this._rollingCodeData.Datas.Clear();
            }
        }
        private void ReadFileData()
        {
            BinaryReader br = null;
            try
            {
                br = new BinaryReader(File.Open(this._fileName, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
            catch (Exception)
            {
                br = new BinaryReader(File.Open(this._fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }

            try
            {
                // Reads one byte at a time until ReadByte throws EndOfStreamException, which ends
                // the loop normally.
                while (true)
                {
                    this._allDatas.Add(br.ReadByte());
                }
            }
            catch (EndOfStreamException)
            {
                //跳出循环
            }

            br.Close();
        }
        /// <summary>
        /// 刷新单片机类型信息。
        /// </summary>
        /// <returns></returns>
        private bool UpdateMcuInfo()
        {
            // 文件短于文件头，不是任何芯片的镜像
            if (this._allDatas.Count < CmxFileDataProcessor.RomDataOffset)
                return false;
            StringBuilder sb = new StringBuilder();
            // The name is the leading header bytes up to a 0x21 byte, capped at 16 characters
            // because the loop breaks once i passes 0x0f.
            for (int i = 0; i < CmxFileDataProcessor.ConfigDataOffset; i++)
            {
                if (this._allDatas[i] == 0x21 || i > 0x0f)
                {
                    break;
                }
                sb.Append(AsciiToChar(this._allDatas[i]));
            }
            this._mcuName = sb.ToString();
            this._isMcuNameChanged = false;
            // An unchanged name keeps the current Global.mcu. A new name must appear in
            // Global.McuNameList; Global.mcu is then reloaded for it and the flag is set for
            // ReadDatas.
            if (this._mcuName != Global.mcu.Name)
            {
                if (!Global.McuNameList.Contains(this._mcuName))
                    return false;

                this._isMcuNameChanged = true;
                Global.mcu.GetMcuDataInfo(this._mcuName);
                return true;
            }
            return true;
        }
        private string AsciiToChar(byte ascCode)
        {
            // ASCIIEncoding's default fallback turns bytes above 0x7F into '?'.
            ASCIIEncoding asciiencoding = new ASCIIEncoding();
            byte[] byteArray = new byte[] { ascCode };
            string strCharacter = asciiencoding.GetString(byteArray);
            return strCharacter;
        }
    }
}
