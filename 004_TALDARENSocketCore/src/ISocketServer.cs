using System;

namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// Socket服务器接口
    /// </summary>
    public interface ISocketServer : ISocket, IDisposable
    {
        /// <summary> （异步）开启一个异步连接 </summary>
        void AsyncConnect();
    }
}
