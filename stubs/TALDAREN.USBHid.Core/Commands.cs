// Stand-in for the maker's USB-HID library (not in the first commit): the command helpers the remote
// writer side of TALDAREN.Socket.Core.SocketClient uses to relay ready-made 64-byte packets to the
// writer and check the answers, with the packet rule of the Writer's CommandBase.
using System.Collections.Generic;
using System.Text;

namespace TALDAREN.USBHid.Core
{
    /// <summary>One relayed packet; the answer counts as done when decoded byte 1 is 0 and byte 2 is 0x02.</summary>
    public class CommandBase
    {
        public static readonly byte MAX_INPUT_DATA_LEN = 64;

        public virtual bool ParseInputData(object p, byte[] input, StringBuilder log)
        {
            return Verify(input) == 0;
        }

        public virtual void PrintLogInfo(byte[] datas, StringBuilder log)
        {
        }

        public int Verify(byte[] input)
        {
            if (input == null || input.Length != MAX_INPUT_DATA_LEN) return -1;
            return ((input[1] ^ input[63]) == 0 && (input[2] ^ input[63]) == 0x02) ? 0 : -1;
        }

        /// <summary>Decodes bytes 1..[0]-1 in place (XOR with byte 63) and checks their plain sum against byte 62.</summary>
        public bool VerifyCheckSum(ref byte[] datas)
        {
            int sum = datas[0];
            for (int i = 1; i < datas[0]; i++)
            {
                datas[i] = (byte)(datas[i] ^ datas[63]);
                sum += datas[i];
            }
            return (sum & 0xFF) == datas[62];
        }

        protected static string GetString(int sInd, int eInd, byte[] datas, string encode)
        {
            List<byte> bytes = new List<byte>();
            for (int i = sInd; i < eInd && datas[i] != 0; i++) bytes.Add(datas[i]);
            return Encoding.GetEncoding(encode).GetString(bytes.ToArray());
        }

        protected static uint GetUInt(byte[] d, int i, int n)
        {
            uint v = 0;
            for (int k = n - 1; k >= 0; k--) v = (v << 8) | d[i + k];
            return v;
        }
    }

    /// <summary>Bulk data: the payload is a run of 64-byte packets sent one by one.</summary>
    public class CommandWriteVerifyData : CommandBase
    {
        private byte[] _datas;

        public void SetDatasLen(uint len, byte[] datas) { _datas = datas; }

        public byte[] GetOutputData(ref uint step)
        {
            byte[] output = new byte[64];
            System.Array.Copy(_datas, step, output, 0, System.Math.Min(64, _datas.Length - (int)step));
            step += 64;
            return output;
        }
    }

    /// <summary>Image info reads: a checksum-valid answer is kept decoded in Datas.</summary>
    public class CommandReadImageInfo1 : CommandBase
    {
        public byte[] Datas;
        protected readonly TALDARENCommandType _cmdType;

        public CommandReadImageInfo1(TALDARENCommandType cmdType) { _cmdType = cmdType; }

        public override bool ParseInputData(object p, byte[] input, StringBuilder log)
        {
            if (input == null || input.Length != MAX_INPUT_DATA_LEN || !VerifyCheckSum(ref input)) return false;
            Datas = input;
            return true;
        }

        public override void PrintLogInfo(byte[] datas, StringBuilder log)
        {
            log.AppendFormat("芯片名={0}\n", GetString(3, 23, datas, "UTF-8"));
            log.AppendFormat("镜像注释={0}\n", GetString(23, 43, datas, "gb2312"));
            log.AppendFormat("程序校验值={0}\n", GetUInt(datas, 47, 2));
            log.AppendFormat("配置校验值={0}\n", GetUInt(datas, 49, 2));
            log.AppendFormat("数据校验值={0}\n", GetUInt(datas, 51, 2));
        }
    }

    public class CommandReadImageInfo2 : CommandReadImageInfo1
    {
        public CommandReadImageInfo2(TALDARENCommandType cmdType) : base(cmdType) { }

        public override void PrintLogInfo(byte[] datas, StringBuilder log)
        {
            log.AppendFormat("OK数={0}\n", GetUInt(datas, 3, 4));
            for (int i = 0; i < 6; i++) log.AppendFormat("BIN{0}={1}\n", i + 1, GetUInt(datas, 7 + i * 3, 3));
            log.AppendFormat("次数限制={0}\n", GetUInt(datas, 25, 4));
        }
    }

    public static class CommandFactory
    {
        /// <summary>null for the start/finish markers (252-255), which make no USB traffic.</summary>
        public static CommandBase CreatCommand(TALDARENCommandType cmdType)
        {
            switch (cmdType)
            {
                case TALDARENCommandType.ReadImageInfo1: return new CommandReadImageInfo1(cmdType);
                case TALDARENCommandType.ReadImageInfo2: return new CommandReadImageInfo2(cmdType);
                case TALDARENCommandType.CMD_WRITE_ROM1:
                case TALDARENCommandType.CMD_WRITE_ROM2:
                case TALDARENCommandType.CMD_WRITE_ROM3:
                case TALDARENCommandType.CMD_WRITE_ROM4: return new CommandWriteVerifyData();
            }
            return (byte)cmdType >= 252 ? null : new CommandBase();
        }
    }
}
