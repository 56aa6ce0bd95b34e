using System;

namespace TALDAREN.Socket.Core.EventArgCollection
{
    /// <summary> 套接字事件参数 </summary>
    public class SocketEventArgs : EventArgs
    {
        public uint ClientID { get; set; }
        public string ClientName { get; set; }
        public bool IsConnect { get; set; }
        public string Msg { get; set; }
    }

    /// <summary> 异常事件参数 </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exp { get; set; }
    }
}
