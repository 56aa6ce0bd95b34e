using System;

namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// 网络通信协议: 17字节包头 + 数据。
    /// [0..2] 包头前缀 80 00 C4; [3..6] SourceID; [7..10] DestID; [11] DataType; [12] CmdType; [13..16] 数据长度 (均为小端)
    /// </summary>
    public class CommunicateProtocol
    {
        public const int HeaderLen = 17;
        private static readonly byte[] HeaderPrefix = { 0x80, 0x00, 0xC4 };

        public enum BindStatus { Waiting, IsBinded }

        public enum ExecuteStatus { Fail = 0, Success = 1 }

        public uint SourceID { get; set; }
        public uint DestID { get; set; }
        public SendDataType DataType { get; private set; }
        public byte CmdType { get; private set; }
        public uint DatasLen { get; private set; }
        public byte[] Datas { get; private set; }
        public byte[] Stream { get; private set; }

        public bool CheckHeaderPrefix(byte[] buf)
        {
            return buf != null && buf.Length >= HeaderLen && buf[0] == HeaderPrefix[0] && buf[1] == HeaderPrefix[1] && buf[2] == HeaderPrefix[2];
        }

        public uint ParseDatasLen(byte[] buf)
        {
            return GetDatasLen(buf, 0);
        }

        /// <summary>数据长度字段 (帧起始于offset); 不足一个包头时为0</summary>
        public static uint GetDatasLen(byte[] buf, int offset)
        {
            return offset + HeaderLen > buf.Length ? 0 : BitConverter.ToUInt32(buf, offset + 13);
        }

        public bool Parse(byte[] frame)
        {
            if (!CheckHeaderPrefix(frame)) return false;
            uint len = ParseDatasLen(frame);
            if (frame.Length < HeaderLen + len) return false;
            SourceID = BitConverter.ToUInt32(frame, 3);
            DestID = BitConverter.ToUInt32(frame, 7);
            DataType = (SendDataType)frame[11];
            CmdType = frame[12];
            DatasLen = len;
            Datas = null;
            if (len > 0)
            {
                Datas = new byte[len];
                Array.Copy(frame, HeaderLen, Datas, 0, len);
            }
            Stream = frame;
            return true;
        }

        public void InitDataStream(uint sourceID, uint destID, SendDataType dataType, byte cmdType, byte[] datas)
        {
            SourceID = sourceID;
            DestID = destID;
            DataType = dataType;
            CmdType = cmdType;
            Datas = datas;
            DatasLen = datas == null ? 0u : (uint)datas.Length;
            Stream = new byte[HeaderLen + DatasLen];
            Array.Copy(HeaderPrefix, Stream, 3);
            Array.Copy(BitConverter.GetBytes(sourceID), 0, Stream, 3, 4);
            Array.Copy(BitConverter.GetBytes(destID), 0, Stream, 7, 4);
            Stream[11] = (byte)dataType;
            Stream[12] = cmdType;
            Array.Copy(BitConverter.GetBytes(DatasLen), 0, Stream, 13, 4);
            if (datas != null) Array.Copy(datas, 0, Stream, HeaderLen, datas.Length);
        }

        /// <summary>Datas[0..3]: VID, PID (小端)</summary>
        public void ParseVidPid(ref ushort vid, ref ushort pid)
        {
            vid = BitConverter.ToUInt16(Datas, 0);
            pid = BitConverter.ToUInt16(Datas, 2);
        }

        /// <summary>服务器分配给客户端的id, 放在SourceID中</summary>
        public byte[] GenerateClientSourceIDCommand(uint id)
        {
            InitDataStream(id, 0, SendDataType.ClientSourceID, 0, null);
            return Stream;
        }

        /// <summary>一帧中的数据部分</summary>
        public byte[] GetBodyDatas(byte[] frame)
        {
            return Parse(frame) ? Datas : null;
        }
    }
}
