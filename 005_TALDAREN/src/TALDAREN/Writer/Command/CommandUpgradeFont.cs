/*
 * Sends font-upgrade commands to a USB HID device, either to select a flash page or to write a
 * font buffer into flash from that page onward. Each packet is built in the shared _usbWriteData,
 * passed through EncryptedWriteDatas, written with WriteHid, and answered by a reply read into
 * _usbReadData and checked with Verify. The buffer overload sends each chunk of at most 56 bytes
 * twice, first marked 0x01 and then 0x02.
 */
using System;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer.Common;
using Sys.Common;
using System.Windows.Forms;

namespace TALDAREN.Writer.Command
{
    internal sealed class CommandUpgradeFont : AbstractUsbCommand
    {
        public CommandUpgradeFont() { }
        public override TALDARENCommandType CommandType { get { return TALDARENCommandType.FONT_UPGRADE; } }
        /// <summary>
        /// 只更改Flash页
        /// </summary>
        public bool ExecuteCommand(byte page)
        {
            // Byte 0 is the packet length: six header bytes and no payload.
            _usbWriteData[0] = 0x06;//数据包长度
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = 0; _usbWriteData[3] = 0; _usbWriteData[4] = 0;
            _usbWriteData[5] = page;//Flash页数

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            int retInt = NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN);
            // If ReadHid returns -1, Verify is skipped and the call counts as success.
            return ((retInt == -1 || Verify()) ? true : false);
        }

        /// <summary>
        /// 发送字库
        /// </summary>
        public bool ExecuteCommand(byte[] buffer, byte page)
        {
            int offset = 0x00;
            // Each page spans 64 KiB, so page 2 starts at 131072 (0x020000), which is sent
            // little-endian as 0x00, 0x00, 0x02.
            uint FlashAddress = (uint)page * 64 * 1024;

            byte[] tempbuffer = new byte[MAX_OUTPUT_DATA_LEN];
            // An empty buffer skips the loop and returns true without sending anything.
            while (buffer.Length > offset)
            {
                // With 100 bytes, the first frame carries 56 bytes (length byte 0x3e = 62) and the
                // second carries 44 (length byte 50). Exactly 56 remaining bytes go to the else
                // branch, which also gives 62.
                if (buffer.Length - offset > 56) //剩余数据大于56
                {
                    //整帧发送
                    _usbWriteData[0] = 0x3e;
                    _usbWriteData[1] = (byte)TALDARENCommandType.FONT_UPGRADE;
                    _usbWriteData[2] = 0x01;//数据包标识码     0x01(第一包) 0x02(其他包)
                    _usbWriteData[3] = (byte)FlashAddress;
                    _usbWriteData[4] = (byte)(FlashAddress >> 8);
                    _usbWriteData[5] = (byte)(FlashAddress >> 16);
                    for (int i = 0; i < 56; i++)
                    {
                        _usbWriteData[6 + i] = buffer[offset + i];
                    }
                    offset += 56;
                    FlashAddress += 56;
                }
                else
                {
                    //传输最后一包数据
                    _usbWriteData[0] = (byte)((6 + (buffer.Length - offset)));
                    _usbWriteData[1] = (byte)TALDARENCommandType.FONT_UPGRADE;
                    _usbWriteData[2] = 0x01;//数据包标识码     0x01(第一包) 0x02(其他包)
                    _usbWriteData[3] = (byte)FlashAddress;
                    _usbWriteData[4] = (byte)(FlashAddress >> 8);
                    _usbWriteData[5] = (byte)(FlashAddress >> 16);
                    for (int i = 0; i < buffer.Length - offset; i++)
                    {
                        _usbWriteData[6 + i] = buffer[offset + i];
                    }
                    offset += buffer.Length - offset;
                    FlashAddress += (uint)buffer.Length - (uint)offset;
                }

                // tempbuffer keeps the frame as it was before EncryptedWriteDatas runs, so the
                // second send is rebuilt from it with only the marker changed.
                Array.Copy(_usbWriteData, tempbuffer, MAX_OUTPUT_DATA_LEN);
                EncryptedWriteDatas();
                NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);

                int retInt = NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN);
                if (retInt != -1 && !Verify())  //校验数据
                {
                    return false;
                }

                tempbuffer[2] = 0x02;//数据包标识码 0x02(其他包)
                Array.Copy(tempbuffer, 0, _usbWriteData, 0, MAX_OUTPUT_DATA_LEN);
                EncryptedWriteDatas();
                NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
                retInt = NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN);
                // Any chunk whose reply fails Verify aborts the transfer, leaving later chunks
                // unsent.
                if (retInt != -1 && !Verify())  //校验数据
                {
                    return false;
                }
                
            }

            return true;
        }

    }

}
