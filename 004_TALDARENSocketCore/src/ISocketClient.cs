using System;
using TALDAREN.Socket.Core.EventArgCollection;
using TALDAREN.Socket.Core.DelegateCollection;
namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// Socket客户端接口
    /// </summary>
    public interface ISocketClient : ISocket, IDisposable
    {
        /// <summary> 获取客户端的状态对象，在继承类（即Socket.Core.SocketClient类）中实现 </summary>
        SocketState GetState();

        /// <summary> （同步）向指定IP地址、端口号的服务器发起连接请求，在继承类（即Socket.Core.SocketClient类）中实现 </summary>
        bool SyncConnect();

        /// <summary> 关闭连接，在继承类（即Socket.Core.SocketClient类）中实现 </summary>
        void ShutDown();

        /// <summary> 设置连接状态，在继承类（即Socket.Core.SocketClient类）中实现 </summary>
        void SetConnection(bool isConnected,SocketState state);

        /// <summary> 初始化ClientID[引发的事件类型为[EventArgCollection.SocketConnectEventArgs事件 </summary>
        event InitClientIDHandler InitClientID;

        /// <summary> 更新连接状态[引发的事件类型为[ EventArgCollection.SocketConnectEventArgs事件 </summary>
        event UpdateConnectStatusHandler UpdateConnectStatus;

        /// <summary> 更新进度条事件[引发的事件类型为[EventArgCollection.UpdateProgressBarEventArgs事件 </summary>
        event UpdateProgressBarHandler UpdateProgressBar;

        /// <summary> 更新绑定状态[引发的事件类型为[EventArgCollection.UpdateBindStateEventArgs事件</summary>
        event UpdateBindStateHandler UpdateBindState;
    }
}
