/*
 * Defines the shared base for writer commands and the extra data needed by online read and verify
 * commands. Outgoing 64-byte packets keep a length in byte 0. UpdateOutputDatas sums the plain
 * bytes below that length, XOR-encodes bytes 1 onward with a random one-byte key, and stores the
 * checksum in byte 62 and the key in byte 63. VerifyCheckSum reverses that on a reply in place,
 * and subclasses build packets through GetOutputData and read replies through ParseInputData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;
using System.Security.Cryptography;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 联机编程命令类型
    /// </summary>
    public enum OnlineCommandType
    {
        /// <summary>
        /// 读取型命令
        /// </summary>
        ReadCommand = 0,

        /// <summary>
        /// 校验型命令
        /// </summary>
        VerifyCommand = 1
    }

    /// <summary>
    /// 联机命令需要的附加参数
    /// </summary>
    public class OnlineCommandTagInfo
    {
        /// <summary>
        /// Chosen by CommandFactory to decide between the online read and online verify command
        /// classes.
        /// </summary>
        public OnlineCommandType CommandType { get; private set; }
        public InvalidData Invalids;

        public OnlineCommandTagInfo(OnlineCommandType commandType, McuSeriesType mcuSeriesType)
        {
            this.CommandType = commandType;
            // The invalid-data set is always built for ROM data of the given MCU series.
            this.Invalids = new InvalidData(mcuSeriesType, DataType.Rom);
        }
    }

    /// <summary>
    /// 自定义命令基类
    /// </summary>
    public abstract class CommandBase
    {
        public static readonly byte MAX_OUTPUT_DATA_LEN = 64;
        public static readonly byte MAX_INPUT_DATA_LEN = 64;
        /// <summary>
        /// The comments give 56 bytes as the DATA part of one packet and 2048 as one whole send.
        /// </summary>
        public static readonly byte MAX_SEND_DATA_LEN = 56;//程序一次发送DATA部分的字节数
        public static readonly ushort MAX_TCP_SEND_DATA_LEN = 2048;//程序一次发送的字节数

        public ushort VID;//VID
        public ushort PID;//PID
        public McuSeriesType McuType;

        public CommandBase()
        { }

        public CommandBase(McuSeriesType type)
        {
            this.McuType = type;
        }

        #region Output

        /// <summary>
        /// 通信发送数据包
        /// </summary>
        /// <returns></returns>
        public virtual byte[] GetOutputData(){ return null;}
        
        /// <summary>
        /// 格式化输出数据
        /// </summary>
        /// <param name="outputDatas"></param>
        public void UpdateOutputDatas(ref byte[] outputDatas)
        {
            // A fresh random key is drawn for every packet and sent in byte 63 so the receiver can
            // decode it.
            byte EnCode_Number = GenerateEncryptedNumber();
            int outCheckSum = outputDatas[0];
            // Byte 0 (the length) joins the sum but stays unencoded. For length 2 only byte 1 is
            // encoded: with a command byte of 0x10 the checksum is 2 + 0x10 = 0x12.
            for (int cnt = 1; cnt < outputDatas[0]; cnt++)
            {
                outCheckSum += outputDatas[cnt];
                // The checksum is added before the byte is encoded, so it covers the plain values.
                outputDatas[cnt] = (Byte)(outputDatas[cnt] ^ EnCode_Number);//数据部分数据加密处理
            }
            outputDatas[62] = (Byte)(outCheckSum & 0xFF);
            outputDatas[63] = EnCode_Number;
        }

        #endregion

        #region Input
        public abstract bool ParseInputData(CommunicateProtocol p, byte[] input, StringBuilder log);

        public virtual void PrintLogInfo(byte[] datas, StringBuilder log) { }
        #endregion

        #region Other

        /// <summary>
        /// 计算CheckSum数据是否正确
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public bool VerifyCheckSum(ref byte[] datas)
        {
            int CheckSum_test = datas[0];
            for (int cnt = 1; cnt < datas[0]; cnt++)
            {
                datas[cnt] = (byte)((Byte)datas[cnt] ^ datas[63]);
                CheckSum_test += datas[cnt];
            }
            CheckSum_test &= 0xFF;
            if (CheckSum_test != datas[62])
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 校验返回的数据是否合法
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public int Verify(byte[] input)
        {
            if (input == null || input.Length != MAX_INPUT_DATA_LEN)
            {
                return -1;
            }
            // Accepts a 64-byte reply only when its decoded byte 1 is 0x00 and decoded byte 2 is
            // 0x02; any other reply, including null, gives -1.
            if ((input[1] ^ input[63]) == 0x00 && (input[2] ^ input[63]) == 0x02)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// 解析获取ASCII码字符串
        /// </summary>
        /// <param name="sInd">起始下标</param>
        /// <param name="eInd">终止下标</param>
        /// <param name="datas">数据字节数组</param>
        /// <param name="encode">编码格式</param>
        /// <returns></returns>
        public string GetAsciiString(int sInd, int eInd, byte[] datas, string encode)
        {
            List<byte> ascStr = new List<byte>();

            // Reads from sInd up to but not including eInd, stopping early at the first zero byte.
            for (int i = sInd; i < eInd; i++)
            {
                if (datas[i] == 0) break; //字符串检测到结尾符则返回

                ascStr.Add(datas[i]);
            }

            // The encoding is looked up by its name in the encode parameter.
            return Encoding.GetEncoding(encode).GetString(ascStr.ToArray());
        }

        /// <summary>
        /// 随机生成1字节的编码生成数
        /// </summary>
        /// <returns></returns>
        private byte GenerateEncryptedNumber()
        {
            // Five random bytes are filled, but only the first is used as the key.
            byte[] rm = new byte[5];
            RNGCryptoServiceProvider rg = new RNGCryptoServiceProvider();
            rg.GetBytes(rm);
            return rm[0];
        }
        #endregion
    }
}
