/*
 * Tells the writer to start online programming for the chip described by a WriterDataProcessor,
 * and records why it refused. The 13-byte packet carries the series and type little-endian, the
 * caller's option byte, four pin numbers, the protocol version and the programming protocol. After
 * a checksum-valid reply, status 0, 2 means success; otherwise a short reason is appended to Log,
 * which keeps accumulating across calls.
 */
using TALDAREN.USBHid.Core;
using System;
using System.Text;
using System.Linq;

//使用在线下载步骤信息

//成功返回[1]=0; [2]=2

namespace TALDAREN.Writer.UsbCommunicate
{
    sealed class CommandWriteMcuInitOnline : AbstractUsbCommand
    {
        private StringBuilder sbLog = new StringBuilder();

        public CommandWriteMcuInitOnline()
        {
        
        }

        public override string Log
        {
            get
            {
                return sbLog.ToString();
            }
        }

        /// <summary>
        /// USB 协议命令类型。
        /// </summary>
        public override TALDARENCommandType CommandType
        {
            get
            {
                return TALDARENCommandType.CMD_WRITE_MCU_INIT_ONLINE;
            }
        }

        public bool ExecuteCommand(byte imageNumber, byte writeOption2, WriterDataProcessor writerData)
        {
            // Byte 0 = 13 covers the twelve fields in bytes 1 to 12.
            _usbWriteData[0] = 0x0d; //数据长度从第1字节到寄存器数据结束
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = (byte)(writerData.McuInfo.Series & 0xFF);
            _usbWriteData[3] = (byte)((writerData.McuInfo.Series & 0xFF00) >> 8);
            _usbWriteData[4] = (byte)(writerData.McuInfo.Type & 0xFF);
            _usbWriteData[5] = (byte)((writerData.McuInfo.Type & 0xFF00) >> 8);
            _usbWriteData[6] = writeOption2;
            _usbWriteData[7] = writerData.McuInfo.PinVCC;
            _usbWriteData[8] = writerData.McuInfo.PinGND;
            _usbWriteData[9] = writerData.McuInfo.PinDAT;
            _usbWriteData[10] = writerData.McuInfo.PinCLK;
            _usbWriteData[11] = Global.UsbProcotolVersion;
            _usbWriteData[12] = writerData.CfgDataProcessor.ProgProtocol;

            EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
            if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1 && VerifyCheckSum())
            {
                // VerifyCheckSum has already decrypted the reply in place, so these are plaintext
                // status bytes. On failure, byte 2 = 0x11 is recorded as a disconnect and any
                // other code as a type error. A failed read or a checksum mismatch records
                // nothing.
                if(_usbReadData[1] == 0 && _usbReadData[2] == 2)
                {
                    return true;
                }

                //反馈码2表示MCU类型不匹配，反馈码17表示没有连接MCU。
                if (_usbReadData[2] == 0x11)
                    sbLog.Append("MCU Disconnect!");
                else
                    sbLog.Append("MCU Type Error!");
                
            }
            return false;
        }
    }
}
