/*
 * Writes a code page to the device under a command code chosen at construction. The first overload
 * sends only the page number. The second streams a buffer in chunks of up to 57 bytes, each with
 * its 16-bit buffer offset and chunk length, and stops with false at the first failed read or
 * rejected reply. Both overloads pass each packet through EncryptedWriteDatas and require Verify
 * to pass.
 */
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer.UsbCommunicate
{
    class commandWriteCodePage : AbstractUsbCommand
    {
        /// <summary>
        /// The command code is fixed per instance, so one instance uses the same code for every
        /// packet it sends.
        /// </summary>
        private TALDARENCommandType _cmdType;

        public commandWriteCodePage(TALDARENCommandType cmdType):
            base()
        {
            _cmdType = cmdType;
        }

        public override TALDARENCommandType CommandType
        {
            get { return _cmdType; }
        }

        public bool ExecuteCommand(byte page)
        {
            _usbWriteData[0] = 3;
            _usbWriteData[1] = (byte)CommandType;
            _usbWriteData[2] = page;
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

        public bool ExecuteCommand(byte[] buffer)
        {
            int buffer_idx = 0;

            while (buffer.Length > buffer_idx)
            {
                // Each chunk carries 57 bytes after a 5-byte header, hence length 62. A 130-byte
                // buffer goes out as 57, 57 and 16 bytes, the last with length byte 21. A
                // remainder of exactly 57 takes the else branch and gives the same length.
                if ((buffer.Length - buffer_idx) > 57)
                {
                    _usbWriteData[0] = (byte)62; /* Cmd length */
                    _usbWriteData[1] = (byte)CommandType; /* Cmd */
                    // The offset is the position within the buffer, not a device address, and only
                    // its low 16 bits are sent.
                    _usbWriteData[2] = (byte)((buffer_idx));
                    _usbWriteData[3] = (byte)((buffer_idx) >> 8);
                    _usbWriteData[4] = 57;
                    for (int i = 0; i < 57; i++)
                    {
                        _usbWriteData[5 + i] = buffer[buffer_idx + i];
                    }
                    buffer_idx += 57;
                }
                else
                {
                    _usbWriteData[0] = (byte)((byte)5 + (byte)buffer.Length - buffer_idx); /* Cmd length */
                    _usbWriteData[1] = (byte)CommandType; /* Cmd */
                    _usbWriteData[2] = (byte)((buffer_idx));
                    _usbWriteData[3] = (byte)((buffer_idx) >> 8);
                    _usbWriteData[4] = (byte)(buffer.Length - buffer_idx);
                    for (int i = 0; i < ((int)buffer.Length - buffer_idx); i++)
                    {
                        _usbWriteData[5 + i] = buffer[buffer_idx + i];
                    }
                    buffer_idx += buffer.Length - buffer_idx;
                }

                EncryptedWriteDatas();

                NativeMethods.WriteHid(_usbWriteData, MAX_OUTPUT_DATA_LEN);
                // A failed HID read ends the write and reports failure.
                if (NativeMethods.ReadHid(_usbReadData, MAX_INPUT_DATA_LEN) != -1)
                {
                    if (!Verify())
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
    }
}
