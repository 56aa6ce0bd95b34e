/*
 * Asks the writer for the first block of settings stored for one image and turns the reply into
 * localized "name=value" lines. ExecuteCommand sends a three-byte packet holding the command and
 * the image number. After a successful read and checksum, PrintLogInfo decodes the reply at fixed
 * offsets matching the layout CommandWriteImageInfo2 writes: chip name, annotation, option bit
 * fields in 43 to 45, and 16-bit check values in 47 to 52. Log returns everything appended since
 * the object was created, because sbLog is never cleared.
 */
using TALDAREN.USBHid.Core;
using System;
using System.Text;

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandReadImageInfo1 : AbstractUsbCommand
    {
        private StringBuilder sbLog = new StringBuilder(512);

        /// <summary>
        /// USB 协议命令类型。
        /// </summary>
        public override TALDARENCommandType CommandType
        {
            get
            {
                return TALDARENCommandType.CMD_READ_IMAGE_INFO1;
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
            // VerifyCheckSum also decrypts the reply in place, and PrintLogInfo relies on that. A
            // read returning -1 or a checksum mismatch appends nothing.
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
            // The chip name occupies bytes 3 to 21 and the annotation bytes 23 to 41, each cut at
            // its first zero byte. The annotation is decoded as GB2312 because that is how it is
            // encoded on write.
            sbLog.AppendFormat("{1}={0}\n", GetAsciiString(3, 22, _usbReadData, "UTF-8"), WriterStrings.ChipName); //芯片名称。
            sbLog.AppendFormat("{1}={0}\n", GetAsciiString(23, 42, _usbReadData, "gb2312"), WriterStrings.MirrorNotes);
            Byte bt = _usbReadData[43];
            // Byte 43 holds seven flags, from bit 6 down to bit 0. For example, 0x41 enables only
            // CheckEEPROM and EraseChip.
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x40) >> 6) == 1) ? State.Enable : State.Disable, WriterStrings.CheckEEPROM);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x20) >> 5) == 1) ? State.Enable : State.Disable, WriterStrings.WriterEEPROM);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x10) >> 4) == 1) ? State.Enable : State.Disable, WriterStrings.EraseEEPROM);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x08) >> 3) == 1) ? State.Enable : State.Disable, WriterStrings.CheckROM);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x04) >> 2) == 1) ? State.Enable : State.Disable, WriterStrings.WriterROM);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x02) >> 1) == 1) ? State.Enable : State.Disable, WriterStrings.EraseSpecifiedImage);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x01) == 1) ? State.Enable : State.Disable), WriterStrings.EraseChip);

            bt = _usbReadData[44];
            // Byte 44 uses bits 4 down to 0. For example, 0x03 enables BurnRollCode2 and
            // BurnRollCode1.
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x10) >> 4) == 1) ? State.Enable : State.Disable, WriterStrings.EraseOptionBytes);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x08) >> 3) == 1) ? State.Enable : State.Disable, WriterStrings.CheckOptionBytes);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x04) >> 2) == 1) ? State.Enable : State.Disable, WriterStrings.WriteOptionBytes);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x02) >> 1) == 1) ? State.Enable : State.Disable, WriterStrings.BurnRollCode2);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x01) == 1) ? State.Enable : State.Disable), WriterStrings.BurnRollCode1);

            bt = _usbReadData[45];
            // Byte 45 mixes two 2-bit indexes with four flags. Bits 5-4 pick a Global.POWER entry
            // and bits 7-6 a Global.END_OPERATION entry, each from 0 to 3. For example, 0x9A gives
            // power index 1 and end-operation index 2, and enables KeyBurn and
            // AutomaticDetectionChip0.
            sbLog.AppendFormat("{1}={0}\n", (ResourceService.GetString(Global.POWER[(bt & 0x30) >> 4])), WriterStrings.OutputPower);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x08) >> 3) == 1) ? State.Enable : State.Disable, WriterStrings.KeyBurn);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x04) >> 2) == 1) ? State.Enable : State.Disable, WriterStrings.MachineInterface);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x02) >> 1) == 1) ? State.Enable : State.Disable, WriterStrings.AutomaticDetectionChip0);
            sbLog.AppendFormat("{1}={0}\n", (((bt & 0x01) == 1) ? State.Enable : State.Disable), WriterStrings.AutomaticDetectionChip1);
            sbLog.AppendFormat("{1}={0}\n", (ResourceService.GetString(Global.END_OPERATION[(bt & 0xC0) >> 6])), WriterStrings.EndOperation);

            bt = _usbReadData[46];
            // Each check value is little-endian: byte 48 = 0x12 and byte 47 = 0x34 give 4660.
            // These are the CodeCRC16, ConfigCRC16 and DataCRC16 values that
            // CommandWriteImageInfo2 stores at 47 to 52.
            UInt16 check_val = (UInt16)((_usbReadData[48] << 8) + _usbReadData[47]);
            sbLog.AppendFormat("{1}={0}\n", check_val, WriterStrings.CheckProgramValue);
            check_val = (ushort)((_usbReadData[50] << 8) + _usbReadData[49]);
            sbLog.AppendFormat("{1}={0}\n", check_val, WriterStrings.CheckConfiValue);
            check_val = (UInt16)((_usbReadData[52] << 8) + _usbReadData[51]);
            sbLog.AppendFormat("{1}={0}\n", check_val, WriterStrings.CheckDataValue);
        }
    }
}
