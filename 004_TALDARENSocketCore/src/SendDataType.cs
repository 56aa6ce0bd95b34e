namespace TALDAREN.Socket.Core
{
   /// <summary> 发送方数据类型枚举值：
   /// UnkownDataType = 0：未知型，
   /// ClientSourceID = 1：客户端SourceID值，
   /// WriterToServerHeartBeat = 2：终端对服务端的心跳包，
   /// DeviceConnectStatus = 3：设备连接状态值，写入数据相关事件类型， 
   /// WriterData = 4：刻录机数据类型， 
   /// RemoteWriterData = 5：远程刻录机数据类型， 
   /// DestClientDisconnect = 6：目标客户端端断开数据类型， 
   /// BindRemoteClient = 7：绑定远程客户端数据类型， 
   /// UnbindRemoteClient = 8：解除远程客户端绑定数据类型 </summary> 

    public enum SendDataType
    {
        /// <summary>
        /// These numbers are written into and parsed from packets, so renumbering breaks every peer
        /// using them.
        /// </summary>
        UnkownDataType = 0,
        ClientSourceID = 1,
        WriterToServerHeartBeat = 2,
        DeviceConnectStatus = 3,
        WriterData = 4,
        RemoteWriterData = 5,
        DestClientDisconnect = 6,
        BindRemoteClient = 7,
        UnbindRemoteClient = 8
    }
}
