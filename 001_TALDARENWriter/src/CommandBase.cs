/*
 * Builds and checks the 64-byte command frames exchanged with the writer device. A subclass fills
 * a request and passes it to UpdateOutputDatas, which sums the plain bytes and then masks them
 * with a random key. A reply goes through VerifyCheckSum, which unmasks it in place before the
 * subclass reads its fields. Byte 0 of a frame counts the leading bytes covered by the sum and the
 * mask, byte 62 holds the sum and byte 63 holds the key.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using TALDAREN.Socket.Core;

namespace TALDAREN.Writer
{
    public abstract class CommandBase
    {
        public delegate void UpdateLogDelegate(string msg);
        public static readonly byte MAX_OUTPUT_DATA_LEN = 64;
        public static readonly byte MAX_INPUT_DATA_LEN = 64;
        public static readonly byte MAX_SEND_DATA_LEN = 56;
        public static readonly ushort MAX_TCP_SEND_DATA_LEN = 2048;

        public ushort VID;
        public ushort PID;
        public McuSeriesType McuType;

        public CommandBase()
        {
        }

        public CommandBase(McuSeriesType type)
        {
            McuType = type;
        }

        public abstract byte[] GetOutputData();

        public abstract bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log);

        public virtual void PrintLogInfo(byte[] datas, StringBuilder log)
        {

        }

        /// <summary>
        /// Sums bytes 0 to outputDatas[0]-1 before masking, then XORs bytes 1 onward with the key,
        /// so byte 0 stays readable. Example: {0x03, 0x10, 0x01} gives a sum of 0x14 at index 62.
        /// </summary>
        public void UpdateOutputDatas(ref byte[] outputDatas)
        {
            byte RecodeBytevalue;
            int sum = outputDatas[0];
            RecodeBytevalue = GenerateEncryptedNumber();
            for (int i = 1; i < outputDatas[0]; i++)
            {
                sum += outputDatas[i];
                outputDatas[i] = (byte) (outputDatas[i] ^ RecodeBytevalue);
            }
            outputDatas[62] = (byte) (sum & 0xff);
            outputDatas[63] = RecodeBytevalue;
        }


        /// <summary>
        /// Unmasks bytes 1 to datas[0]-1 in the caller's array, so on success the caller holds
        /// plain data; bytes at and past datas[0] are left as received.
        /// </summary>
        public bool VerifyCheckSum(ref byte[] datas)
        {
            int sum = datas[0];

            for (int i = 1; i < datas[0]; i++)
            {
                datas[i] = (byte) (datas[i] ^ datas[63]);
                sum += datas[i];
            }

            sum = sum & 0xFF;
            if (sum != datas[62])
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        //在线指令使用这个校验
        public int Verify(byte[] input)
        {
            if (input == null || input.Length != MAX_INPUT_DATA_LEN)
            {
                return -1;
            }
            // Unmasks only bytes 1 and 2 with the key at index 63 and returns 0 when they decode
            // to 0x00 and 0x02; the input array is not changed.
            if ((input[1] ^ input[63]) == 0 && (input[2] ^ input[63]) == 0x02)
            {
                return 0;
            }
            return -1;
        }

        #region 工具类方法

        /// <summary>
        /// 将字节数组中从下标sInd开始到eInd处结束的一串数据中为0x00之前的字符取出并用指定转换编码转为字符串
        /// </summary>
        /// <param name="sInd"></param>
        /// <param name="eInd"></param>
        /// <param name="datas"></param>
        /// <param name="encode"></param>
        /// <returns></returns>
        public string GetAsciiString(int sInd, int eInd, byte[] datas, string encode)
        {
            List<byte> bytes = new List<byte>();

            // eInd is exclusive, and the first 0x00 ends the text early.
            for (int i = sInd; i < eInd; i++)
            {
                if (datas[i] == 0x00)
                {
                    break;
                }
                bytes.Add(datas[i]);
            }

            return Encoding.GetEncoding(encode).GetString(bytes.ToArray());
        }

        private byte GenerateEncryptedNumber()
        {
            // Only the first of the random bytes is used as the key.
            byte[] array = new byte[5];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(array);
            return array[0];
        }

        #endregion
    }
}
