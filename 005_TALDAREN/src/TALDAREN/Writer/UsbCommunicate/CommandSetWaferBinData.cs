/*
 * Sends wafer-bin data to the device in chunks of at most MAX_SEND_DATA_LEN bytes, each tagged
 * with its 16-bit start offset. Each reply that is read must pass Verify. An empty list sends
 * nothing and returns true.
 */
using System.Collections.Generic;
using System.Linq;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer.WaferBinData;

namespace TALDAREN.Writer.UsbCommunicate
{
    class CommandSetWaferBinData : AbstractUsbCommand
    {
        public CommandSetWaferBinData()
            : base()
        {

        }
        public override TALDARENCommandType CommandType
        {
            get { return TALDARENCommandType.CMD_SET_WAFER_BIN_DATA; }
        }

        public bool ExecuteCommand(IList<byte> originDatas)
        {
            int i = 0,j = 0;
            int copylen = 0;
            int originDataLen = originDatas.Count;
            while (i < originDataLen)
            {
                copylen = MAX_SEND_DATA_LEN;
                if ((originDataLen - i) < MAX_SEND_DATA_LEN)
                {
                    copylen = originDataLen - i;
                }
                // Four header bytes come before the data: length (data plus 4), command code,
                // offset low byte and offset high byte.
                _usbWriteData[0] = (byte)(copylen + 4);
                _usbWriteData[1] = (byte)CommandType;
                _usbWriteData[2] = (byte)i;
                _usbWriteData[3] = (byte)(i >> 8);
                for ( j = 0; j < copylen; j++)
                {
                    // The post-increment moves i forward by copylen, so the next chunk starts
                    // where this one ended. Offsets above 65535 lose their high bits in bytes 2-3.
                    _usbWriteData[4 + j] = originDatas[i++];
                }
                EncryptedWriteDatas();

                NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
                if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
                {
                    //when read datas from usb, must ensure verify process done.
                    if (!Verify())
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
