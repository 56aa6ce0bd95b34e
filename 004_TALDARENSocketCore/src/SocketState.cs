/*
 * Defines the client type values and the per-connection state the server keeps for each accepted
 * client: its receive buffer and socket, its assigned SourceID, its bound DestID, its type, and a
 * locked flag that receive callbacks check before reading.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace TALDAREN.Socket.Core
{
    using Socket = System.Net.Sockets.Socket;

    /// <summary>客户端类型枚举值：未知型、本地刻录型、远程刻录型</summary>
    public enum ClientType
    {
        UnkownClient = 0,
        LocalWriterClient,
        RemoteWriterClient
    }

    /// <summary>
    /// 连接状态类
    /// </summary>
    public class SocketState
    {
        #region Member Variables
        public String OutputMsg { get; set; }

        /// <summary>
        /// Each BeginReceive reads at most this many bytes into Buffer, so one read returns at most
        /// 10240 bytes.
        /// </summary>
        public const int BufferSize = 10240;

        /// <summary> 连接到此服务器的客户端的唯一id，逻辑ID </summary>
        public uint SourceID { get; set; }

        /// <summary> 目标客户端的id </summary>
        public uint DestID { get; set; }

        /// <summary> 当前连接到此服务器的客户端的类型[未知型、本地刻录型、远程刻录型] </summary>
        public ClientType CType;

        /// <summary> 用于针对每一个客户端（连接到服务器端）监控是否继续开启数据接收线程 </summary>
        bool _isRecvThreadAlive;

        /// <summary>
        /// Reused for every read on this connection, so its contents must be copied or buffered
        /// before the next BeginReceive.
        /// </summary>
        public byte[] Buffer = new byte[SocketState.BufferSize];
        public StringBuilder BufferStr = new StringBuilder();
        public Socket WorkSocket;
        #endregion // Member Variables

        #region Properties
        /// <summary>
        /// 线程开关转换接口
        /// </summary>
        public bool IsRecvThreadAlive
        {
            get
            {
                // Locks the state object itself, because the flag is written by disconnect
                // handling and read by receive callbacks on other threads.
                lock (this)
                {
                    return _isRecvThreadAlive;
                }
            }
            set
            {
                lock (this)
                {
                    _isRecvThreadAlive = value;
                }
            }
        }
        #endregion // Properties
    }
}
