/*
 * Base for 64-byte USB HID command packets: a derived command fills _usbWriteData, calls
 * EncryptedWriteDatas to mask it and add the checksum and key, sends it, then reads a reply into
 * _usbReadData and checks it with VerifyCheckSum. In both directions byte 0 holds the length, byte
 * 62 the checksum and byte 63 the XOR key. Both buffers are allocated once per instance and reused
 * on every call.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using TALDAREN.USBHid.Core;
using System.Collections.Generic;

namespace TALDAREN.Writer
{
    abstract class AbstractUsbCommand
    {
        #region 常量定义
        /// <summary>
        /// USB OUTPUT REPORT数据长度(byte)，数据包最大为 64 byte
        /// 0              - 有效数据长度
        /// 1              - 命令
        /// 2 ...          - 数据
        /// 62             - Check Sum
        /// 63             - 随机密钥 (XOR Key)
        /// </summary>
        public static readonly byte MAX_OUTPUT_DATA_LEN = 64;
        /// <summary>
        /// USB INPUT data 包最大长度，同上
        /// </summary>
        public static readonly byte MAX_INPUT_DATA_LEN = 64;
        /// <summary>
        /// USB 发送数据 Buffer 总长度
        /// </summary>
        public static readonly byte MAX_SEND_DATA_LEN = 56;
        /// <summary>
        /// TCP 发送数据 Buffer 总长度 (2K)
        /// </summary>
        public static readonly ushort MAX_TCP_SEND_DATA_LEN = 2 * 1024;
        #endregion

        protected byte[] _usbReadData;
        protected byte[] _usbWriteData;

        public AbstractUsbCommand()
        {
            
            this._usbWriteData = new byte[MAX_OUTPUT_DATA_LEN];
            this._usbReadData = new byte[MAX_INPUT_DATA_LEN];
        }

        public virtual string Log {
            get {
                return "";
            }
        }

        public abstract TALDARENCommandType CommandType { get; }

        #region 数据加密类
        protected void EncryptedWriteDatas()
        {
            // 产生加密的 byte （最终会以 XOR 的方式加在每一个byte)
            byte randomNum = GenerateEncryptedNumber();
            // The checksum is the low byte of the length byte plus bytes 1 through length−1, each
            // added before it is XORed. For example, length 3 with bytes 0x10 and 0x20 gives 0x33.
            int sum = this._usbWriteData[0];

            // 0 - byte为数据长度 （最后两个byte为 Check Sum 与 Secure Key ）
            for (int i = 1; i < this._usbWriteData[0]; i++)
            {
                sum += this._usbWriteData[i];

                // 与 RandomNum 进行 XOR 运算
                // 简单加密
                _usbWriteData[i] = (byte) (_usbWriteData[i] ^ randomNum);
            }



            // B. 算 CheckSum
            _usbWriteData[MAX_OUTPUT_DATA_LEN - 2] = (byte)((sum) & 0xFF);


            // 最后一个 byte 为 Security Key;
            _usbWriteData[MAX_OUTPUT_DATA_LEN - 1] = randomNum;
        }

        /// <summary>
        /// Unmasks the reply in place with the key in byte 63 and sums the length byte plus bytes 1
        /// through length−1. The buffer therefore holds plaintext after either return value. The
        /// low byte of the sum must equal byte 62.
        /// </summary>
        protected bool VerifyCheckSum()
        {
            // 数据长度位
            int sum = this._usbReadData[0];

            // 解密
            for (int i = 1; i < this._usbReadData[0] && i < MAX_INPUT_DATA_LEN; i++)
            {
                this._usbReadData[i] = (byte)(this._usbReadData[i] ^ this._usbReadData[MAX_INPUT_DATA_LEN - 1]);
                sum += this._usbReadData[i];
            }

            sum = sum & 0xFF;

            if (sum != this._usbReadData[MAX_INPUT_DATA_LEN - 2])
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the key to bytes 1 and 2 itself, so it suits a buffer that VerifyCheckSum has
        /// not yet unmasked. It returns true only when those bytes decode to 0 and 0x02.
        /// </summary>
        protected bool Verify()
        {

            if ((this._usbReadData[1] ^ this._usbReadData[MAX_INPUT_DATA_LEN - 1]) == 0
                && 
                (this._usbReadData[2] ^ this._usbReadData[MAX_INPUT_DATA_LEN - 1]) == 0x02)
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Decodes bytes from sInd up to but excluding eInd with the named encoding and stops at
        /// the first zero byte, so a terminator inside the range shortens the string.
        /// </summary>
        protected string GetAsciiString(int sInd, int eInd, byte[] datas, string encode)
        {
            List<byte> rtData = new List<byte>();
            for (int i = sInd; i < eInd; i++)
            {
                if (datas[i] == 0)
                {
                    break;
                }

                rtData.Add(datas[i]);
            }
            return Encoding.GetEncoding(encode).GetString(rtData.ToArray());
        }

        #region private methods
        // 產生 0xFF 以下的亂數，最終以 XOR 的方式放入原數據中
        private byte GenerateEncryptedNumber()
        {
            // Only the first random byte is used, so the key can be any value from 0 to 255.
            byte[] randomBytes = new byte[5];
            (new RNGCryptoServiceProvider()).GetBytes(randomBytes);
            return (byte)(randomBytes[0]);
        }
        #endregion
    }
}
