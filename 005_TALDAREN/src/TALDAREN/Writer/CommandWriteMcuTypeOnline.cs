/*
 * Sends the MCU series, type, pin assignments and protocol settings to the device as one masked
 * 64-byte packet and reads back its status. It appends a message to the log when the reply is a
 * recognised failure.
 */
using System.Text;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    sealed class CommandWriteMcuTypeOnline : AbstractUsbCommand
    {
        /// <summary>
        /// Text is appended on each failing call and never cleared, so messages from repeated calls
        /// run together.
        /// </summary>
        private StringBuilder sbLog = new StringBuilder();

        public CommandWriteMcuTypeOnline() : base() { }
        public override string Log
        {
            get
            {
                return sbLog.ToString();
            }
        }

        public override TALDARENCommandType CommandType { get { return TALDARENCommandType.CMD_CLIENTWRITEMCUTYPEONLINE; } }

        public bool ExecuteCommand(byte imageNumber, byte writeOption2, WriterDataProcessor writerData)
        {
            this._usbWriteData[0] = 0x0B;
            this._usbWriteData[1] = (byte)this.CommandType;

            //  Series
            this._usbWriteData[2] = (byte)(writerData.McuInfo.Series & 0x00FF);
            // Series and Type are written low byte first, so a Series of 0x1234 becomes 0x34
            // followed by 0x12.
            this._usbWriteData[3] = (byte)((writerData.McuInfo.Series & 0xFF00) >> 8);

            // Type
            this._usbWriteData[4] = (byte)(writerData.McuInfo.Type & 0x00FF);
            this._usbWriteData[5] = (byte)((writerData.McuInfo.Type & 0xFF00) >> 8);

            // Write Option 2
            this._usbWriteData[6] = writeOption2;

            // VCC Pin
            this._usbWriteData[7] = writerData.McuInfo.PinVCC;

            // GND Pin
            this._usbWriteData[8] = writerData.McuInfo.PinGND;

            // DAT Pin
            this._usbWriteData[9] = writerData.McuInfo.PinDAT;

            // CLK Pin
            this._usbWriteData[10] = writerData.McuInfo.PinCLK;

            // USB 协议版本
            this._usbWriteData[11] = Global.UsbProcotolVersion;

            this._usbWriteData[12] = writerData.CfgDataProcessor.ProgProtocol;

            this.EncryptedWriteDatas();
            NativeMethods.WriteHid(_usbWriteData, (uint)MAX_OUTPUT_DATA_LEN);

            // VerifyCheckSum runs only when the read succeeds, and it leaves the reply unmasked,
            // so the status bytes below are compared as plaintext. A failed read or checksum
            // returns false with no log entry.
            if (NativeMethods.ReadHid(_usbReadData, (uint)MAX_INPUT_DATA_LEN) != -1 && VerifyCheckSum())
            {
                if (_usbReadData[1] == 0 && _usbReadData[2] == 0x02)
                {
                    return true;
                }
                else if (_usbReadData[2] == 0x11)
                {
                    // A byte 2 of 0x11 is reported as a disconnect whatever byte 1 holds. Any
                    // other status is treated as a type mismatch.
                    this.sbLog.Append("MCU Disconnect!");
                }
                else
                {
                    this.sbLog.Append("MCU Type Error!");
                }
            }

            return false;
        }


    }
}
