/*
 * Asks the writer for the second block of data stored for one image, using the same three-byte
 * request as CommandReadImageInfo1, and appends the decoded counters and sizes to sbLog as
 * "name=value" lines. The reply is read only after VerifyCheckSum has decrypted it in place. Bytes
 * 3 to 6 and 25 to 28 are 32-bit little-endian counts. Bytes 7 to 24 hold six 24-bit little-endian
 * values reported as BIN1 to BIN6.
 */
using TALDAREN.USBHid.Core;
using System;
using System.Text;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandReadImageInfo2 : AbstractUsbCommand
    {
        private StringBuilder sbLog = new StringBuilder(512);

        /// <summary>
        /// USB 协议命令类型。
        /// </summary>
        public override TALDARENCommandType CommandType
        {
            get
            {
                return TALDARENCommandType.CMD_READ_IMAGE_INFO2;
            }
        }

        public override String Log
        {
            get
            {
                return sbLog.ToString();
            }
        }

        //获取影像的状态.
        public bool ExecuteCommand(byte imageNumber)
        {
            _usbWriteData[0] = 0x03; //数据长度从第1字节到寄存器数据结束
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = imageNumber;

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1 && VerifyCheckSum())
            {
                PrintLogInfo();
                return true;
            }
            return false;
        }

        //打印设置信息。
        void PrintLogInfo()
        {
            //已烧录次数。
            uint rom_ok_number = (uint)((_usbReadData[6] << 24) + (_usbReadData[5] << 16) + (_usbReadData[4] << 8) + (_usbReadData[3]));
            sbLog.AppendFormat("{1}={0}\n", rom_ok_number, WriterStrings.OKNumber);

            // This is a 24-bit value: bytes 7 = 0x00, 8 = 0x10 and 9 = 0x00 give 4096. The labels
            // BIN1 to BIN6 are fixed text, not localized strings.
            uint boot_rom_size = (uint)((_usbReadData[9] << 16) + (_usbReadData[8] << 8) + (_usbReadData[7]));
            sbLog.AppendFormat("BIN1={0}\n", boot_rom_size);

            uint eeprom_size = (uint)((_usbReadData[12] << 16) + (_usbReadData[11] << 8) + (_usbReadData[10]));
            sbLog.AppendFormat("BIN2={0}\n", eeprom_size);

            uint cfg_size = (uint)((_usbReadData[15] << 16) + (_usbReadData[14] << 8) + (_usbReadData[13]));
            sbLog.AppendFormat("BIN3={0}\n", cfg_size);

            uint info_size = (uint)((_usbReadData[18] << 16) + (_usbReadData[17] << 8) + (_usbReadData[16]));
            sbLog.AppendFormat("BIN4={0}\n", info_size);

            uint start_addr = (uint)((_usbReadData[21] << 16) + (_usbReadData[20] << 8) + (_usbReadData[19]));
            sbLog.AppendFormat("BIN5={0}\n", start_addr);

            uint image_size = (uint)((_usbReadData[24] << 16) + (_usbReadData[23] << 8) + (_usbReadData[22]));
            sbLog.AppendFormat("BIN6={0}\n", image_size);

            // When the top byte is 0x80 or more, the int sum goes negative. In the default
            // unchecked context the cast to uint keeps the bit pattern, so byte 28 = 0x80 with the
            // rest zero yields 2147483648.
            uint limit_times = (uint)((_usbReadData[28] << 24) + (_usbReadData[27] << 16) + (_usbReadData[26] << 8) + (_usbReadData[25]));
            sbLog.AppendFormat("{1}={0}\n", limit_times, WriterStrings.LimitTimes); //限制烧录次数。
        }
    }
}
