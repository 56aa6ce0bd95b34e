using System;

namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// Socket通讯接口
    /// </summary>
    public interface ISocket
    {
        /// <summary> （同步）发送数据 </summary>
        int SyncBufferSend(SocketState state, byte[] bytes);

        /// <summary> （同步）接收数据 </summary>
        byte[] SyncBufferReceive(SocketState state);

        /// <summary> 继续异步接收数据 </summary>
        void ContinueAsyncReceive(SocketState state);

        /// <summary> 套接字事件 </summary>
        event EventHandler<EventArgCollection.SocketEventArgs> SocketEventRaised;

        /// <summary> 异常事件 </summary>
        event EventHandler<EventArgCollection.ExceptionEventArgs> ExceptionEventRaised;

        /// <summary> 写日志事件 </summary>
        event DelegateCollection.WriteLogHandler WriteLog;
    }
}
