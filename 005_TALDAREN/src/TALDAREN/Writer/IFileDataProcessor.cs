/*
 * Defines what a file data processor exposes: ReadDatas and SaveFile take no arguments and return
 * nothing, and four get-only DynamicByteProvider properties give access to the program, EEPROM,
 * BootRom and info bytes.
 */
using TALDAREN.USBHid.Core;
using TALDAREN.Forms;


namespace TALDAREN.Writer
{
    public interface IFileDataProcessor
    {
        #region Methods
        void ReadDatas();
        void SaveFile();
        #endregion

        #region Properties
        /// <summary>
        /// 获取程序文件数据
        /// </summary>
        TALDAREN.Forms.DynamicByteProvider RomByteProvider { get; }
        /// <summary>
        /// 获取EEPROM数据
        /// </summary>
        TALDAREN.Forms.DynamicByteProvider EepromByteProvider { get; }
        /// <summary>
        /// 获取BootRom字节数据
        /// </summary>
        TALDAREN.Forms.DynamicByteProvider BootRomByteProvider { get; }
        /// <summary>
        /// 获取元数据信息
        /// </summary>
        TALDAREN.Forms.DynamicByteProvider InfoByteProvider { get; }
        #endregion
    }
}
