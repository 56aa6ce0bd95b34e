/*
 * Drives a font upgrade in two ways. The first overload sends a page number with the command code.
 * The second streams a buffer to address page * 64 KiB + offset in 56-byte chunks under command
 * byte 0x0f. Each chunk is written with subcommand 0x01, then resent with subcommand 0x02 to query
 * state. Any reply that is read must pass Verify.
 */
using System;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandUpgradeFont : AbstractUsbCommand
    {
        public CommandUpgradeFont()
            : base()
        {

        }

        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_UPGRADE_FONT; }
        }

        public bool ExecuteCommand(byte page)
        {
            // Bytes 2-4 go out as zero and the page goes in byte 5, which makes a six-byte packet.
            _usbWriteData[0] = 6;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = 0;
            _usbWriteData[3] = 0;
            _usbWriteData[4] = 0;
            _usbWriteData[5] = page;
            EncryptedWriteDatas();

            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
            {
                if (!Verify())
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public bool ExecuteCommand(byte[] buffer, byte page, int offset)
        {
            int buffer_idx = 0;
            // For page 2 and offset 0x100 the address is 0x20100, sent as 0x00, 0x01, 0x02 in
            // bytes 3-5. Bits above 23 are dropped.
            int addr = page * 64 * 1024 + offset;
            byte[] copy_send_data = new byte[MAX_OUTPUT_DATA_LEN];

            while (buffer.Length > buffer_idx)
            {
                // Each chunk carries 56 bytes after a 6-byte header, hence length 62. A 130-byte
                // buffer goes out as 56, 56 and 18 bytes, the last with length byte 24. A
                // remainder of exactly 56 takes the else branch and gives the same length.
                if ((buffer.Length - buffer_idx) > 56)
                {
                    _usbWriteData[0] = 62;
                    _usbWriteData[1] = 0x0f;
                    _usbWriteData[2] = 0x01;
                    _usbWriteData[3] = (byte)(addr);
                    _usbWriteData[4] = (byte)((addr) >> 8);
                    _usbWriteData[5] = (byte)((addr) >> 16);
                    for (int i = 0; i < 56; i++)
                    {
                        _usbWriteData[6 + i] = buffer[buffer_idx + i];
                    }
                    buffer_idx += 56;
                    addr += 56;
                }
                else
                {
                    _usbWriteData[0] = (byte)(6 + (buffer.Length - buffer_idx));
                    _usbWriteData[1] = 0x0f;
                    _usbWriteData[2] = 0x01;
                    _usbWriteData[3] = (byte)(addr);
                    _usbWriteData[4] = (byte)((addr) >> 8);
                    _usbWriteData[5] = (byte)((addr) >> 16);
                    for (int i = 0; i < (buffer.Length - buffer_idx); i++)
                    {
                        _usbWriteData[6 + i] = buffer[buffer_idx + i];
                    }
                    buffer_idx += buffer.Length - buffer_idx;
                    addr += buffer.Length - buffer_idx;
                }

                // The copy is taken before EncryptedWriteDatas runs, so the state query can be
                // rebuilt from the packet as it was filled.
                Array.Copy(_usbWriteData, copy_send_data, MAX_OUTPUT_DATA_LEN);
                EncryptedWriteDatas();
                NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
                if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1 && Verify() != true)
                {
                    return false;
                }

                /* read state */
                copy_send_data[2] = 0x02; //state
                Array.Copy(copy_send_data, 0, _usbWriteData, 0, MAX_OUTPUT_DATA_LEN);
                EncryptedWriteDatas();
                NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
                if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1 && Verify() != true)
                {
                    return false;
                }
            }

            return true;
        }
    }

}
