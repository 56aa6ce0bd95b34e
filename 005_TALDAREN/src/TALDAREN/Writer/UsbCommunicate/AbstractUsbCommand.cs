/*
 * Builds and checks the 64-byte HID packets that every command subclass uses. A subclass puts the
 * packet length in byte 0 and the command in byte 1, then calls EncryptedWriteDatas, writes the
 * buffer, reads into _usbReadData, and finally calls VerifyCheckSum or Verify. Byte 62 carries an
 * 8-bit sum of the plaintext bytes from 0 up to the length, and byte 63 carries a random XOR key.
 * Both directions use this layout. In debug mode each packet is appended in plaintext hex to a log
 * file.
 */
using TALDAREN.USBHid.Core;
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

//本类处理数据加解密，校验。

//加解密，采用异或。第1字节到数据包长度之前的字节与随机数n异或后发送，n保存在第63字节。

//第62字节是发送方校验数据，从第0字节开始到数据包长度之前的原始数据和。

namespace TALDAREN.Writer.UsbCommunicate
{
    /// <summary>
    /// 向USB端发送命令的抽象类。
    /// </summary>
    abstract class AbstractUsbCommand
    {
        protected byte[] _usbReadData; //长度固定64个byte。
        protected byte[] _usbWriteData; //长度固定64个byte。

        public static readonly byte MAX_OUTPUT_DATA_LEN = 64;
        public static readonly byte MAX_INPUT_DATA_LEN = 64;
        /// <summary>
        /// Payload size for the commands that append a CRC32. Bytes 2 to 57 are covered, the CRC32
        /// sits in 58 to 61, and 62 and 63 are left for the checksum and key.
        /// </summary>
        public static readonly byte MAX_SEND_DATA_LEN = 56; //导入烧录器内的最大数据长度.

        public static readonly UInt16 MAX_TCP_SEND_DATA_LEN = 2048; //网络导入导出时, 一次传输最大值.

        public AbstractUsbCommand()
        {
            // Both buffers are allocated once per instance and reused by every call. Any byte a
            // command does not rewrite keeps its earlier value, which is zero on a fresh instance.
            _usbWriteData = new byte[MAX_OUTPUT_DATA_LEN];
            _usbReadData = new byte[MAX_INPUT_DATA_LEN];
        }

		/// <summary>
        /// 每条命令具体的日志信息。
        /// </summary>
		public virtual string Log
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// 返回USB命令类型。
        /// </summary>
        public abstract TALDARENCommandType CommandType { get; } 

        /// <summary>
        /// 加密写入的数据。
        /// </summary>
        protected void EncryptedWriteDatas()
        {
            Byte n = GenerateEncryptedNumber();
            Int32 result = _usbWriteData[0]; //初始化校验和。

            // Logging happens before the loop, so the log records the unencrypted packet.
            if (Global.IsDebug)
            {
                WriteLog(1, _usbWriteData); //写入日志。
            }

            // Byte 0 stays plain so the receiver can find the range. Bytes 62 and 63 are
            // overwritten right after, and every caller shown keeps the length at 62 or less.
            // Example: length 2, byte 1 = 0x10 and key 0x5A give a sum of 0x12, and the byte sent
            // is 0x4A.
            for (int i = 1; i < _usbWriteData[0]; i++)
            {
                result += _usbWriteData[i];
                _usbWriteData[i] = (byte)(_usbWriteData[i] ^ n);
            }

            // Only the low 8 bits of the sum are kept, so a sum of 0x1A3 stores 0xA3.
            _usbWriteData[62] = (byte)(result & 0xFF); //校验字节。
            _usbWriteData[63] = n; //与第63字节异或。
        }

        /// <summary>
        /// This is an instance field, so the lock only serialises log writes made through the same
        /// command object.
        /// </summary>
        private object _logLock = new object();
        private void WriteLog(byte wr, Byte[] datas)
        {
            lock (_logLock)
            {
                // The path is relative, so the file lands in the process's current directory. Each
                // call appends one line: "write:" or "read :", followed by every buffer byte as
                // two hex digits.
                using (FileStream fs = new FileStream("usb_hid_data.txt", FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    StringBuilder sbLog = new StringBuilder();
                    if (wr == 1)
                    {
                        sbLog.Append("write:");
                    }
                    else
                    {
                        sbLog.Append("read :");
                    }
                    for (int i = 0; i < datas.Length; i++)
                    {
                        sbLog.Append(string.Format(" {0:X2}", datas[i]));
                    }
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(sbLog.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// 验证USB返回校验和信息。烧录器返回的数据。
        /// </summary>
        protected bool VerifyCheckSum()
        {
            // Decrypts the response in place with the key from byte 63 while summing the
            // plaintext. It must therefore run only once per read, because a second call would XOR
            // the bytes back.
            Int32 result = _usbReadData[0]; //校验和。
            // The second bound stops a length byte above 64 from indexing past the buffer.
            for (int i = 1; i < _usbReadData[0] && i < MAX_INPUT_DATA_LEN; i++)
            {
                _usbReadData[i] = (byte)(_usbReadData[i] ^ _usbReadData[63]);
                result += _usbReadData[i];
            }

            if (Global.IsDebug)
            {
                WriteLog(2, _usbReadData); //写入日志。
            }

            result = result & 0xFF;
            if (result != _usbReadData[62])
                return false;

            return true;
        }

        /// <summary>
        /// 解密后，判断返回结果是否成功。
        /// </summary>
        protected bool Verify()
        {
            // Success means the plaintext status bytes 1 and 2 equal 0 and 2. The debug branch
            // decrypts and logs the buffer in place first. The other branch XORs each byte with
            // the key on the fly and leaves the buffer encrypted. The result depends only on the
            // two status bytes.
            if (Global.IsDebug)
            {
                VerifyCheckSum();
                if (_usbReadData[1] == 0 && _usbReadData[2] == 2)
                {
                    return true;
                }
            }
            else
            {
                if (((_usbReadData[1] ^ _usbReadData[63]) == 0)
                    && ((_usbReadData[2] ^ _usbReadData[63]) == 2))
                {
                    return true;
                }
            }

            return false;
        }

        //从sInd开始到eInd停止，取USB返回数据。
        protected string GetAsciiString(int sInd, int eInd, Byte[] datas, string encode)
        {
            List<byte> charSource = new List<byte>();
            // eInd is exclusive and copying stops at the first zero byte. For example, (3, 22)
            // reads at most bytes 3 to 21.
            for (int j = sInd; j < eInd; j++)
            {
                if (datas[j] == 0)
                    break;
                charSource.Add(datas[j]);
            }
            return Encoding.GetEncoding(encode).GetString(charSource.ToArray());
        }

        //获取一个加密数值。
        private Byte GenerateEncryptedNumber()
        {
            Byte[] buffer = new Byte[5];
            RNGCryptoServiceProvider kp = new RNGCryptoServiceProvider();
            kp.GetBytes(buffer);
            // Only the first of the five random bytes becomes the key, so the key can be any value
            // from 0 to 255.
            return buffer[0];
        }
    }
}
