/*
 * Runs a TCP relay server that accepts clients one at a time, gives each a numeric ID counted up
 * from 1000 and sends that ID back, then reads framed packets from each client and acts on them.
 * Packets can register a client as a local or remote writer, bind a local client to a free remote
 * one, unbind it, or act as heartbeats; anything else is forwarded unchanged to the client named
 * by the packet's destination ID. The client list, per-client reassembly buffers, binding map and
 * remote-client lists are shared across callback threads under _cilentsLock, and the ID counter is
 * guarded by _idLock. A disconnect first tells the bound partner, then SetConnection(false)
 * removes the client's records and closes its socket.
 */
#region using

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

#endregion

namespace TALDAREN.Socket.Core
{
    using Socket = System.Net.Sockets.Socket;

    /// <summary>
    /// 青花瓷（TALDAREN_Terminal）服务器通讯类
    /// </summary>
    public class SocketServer : SocketBase, ISocketServer
    {
        #region Member Variables

        /// <summary>
        /// 服务器的地址以及端口信息
        /// </summary>
        IPEndPoint _localEndPoint;

        /// <summary>
        /// 同时连接到服务器的客户端的最大数目限制
        /// </summary>
        int _maxClients = 100;

        /// <summary>
        /// 接口发送超时时间（毫秒）
        /// </summary>
        int _sendTimeOutMS = 60 * 1000;

        /// <summary>
        /// 接受响应时间（毫秒）
        /// </summary>
        int _recvTimeOutMS = 3 * 60 * 1000;

        /// <summary>
        /// Paces the accept loop in AsyncConnect: the loop resets it, starts one BeginAccept and
        /// waits, and the accept callback sets it in its finally block, so only one accept is
        /// pending at a time. It is static, so every SocketServer instance shares it.
        /// </summary>
        public static ManualResetEvent ConnectDone = new ManualResetEvent(false);

        /// <summary> 基础id号，若刻录服务端有id请求，首先使用此基础id k </summary>
        private const uint IDBase = 1000; // （此id值不会重复）

        /// <summary> 所连接的客户端的id当前最大值 </summary>
        uint _id = IDBase;

        /// <summary>
        /// Held only while the ID counter is read and advanced, so two accepts finishing at once
        /// cannot get the same SourceID.
        /// </summary>
        readonly object _idLock = new object(); // 对所连接的客户端id当前值的访问保护锁

        /// <summary> 当前所有连接到此服务器的客户端列表 </summary>
        public List<SocketState> _clients = new List<SocketState>();

        /// <summary>
        /// Guards _clients, _dicRecvBuff, _dicBindedID, _localIDList, _remoteIDList and
        /// _remoteIDStatList; it is also exposed through CilentsLock.
        /// </summary>
        readonly object _cilentsLock = new object(); // 对连接到此服务器的客户端列表的访问保护锁

        /// <summary> key = 本地刻录客户端id值; value: 与之绑定的终端id值</summary>
        Dictionary<uint, uint> _dicBindedID = new Dictionary<uint, uint>();

        /// <summary> 本地刻录客户端id列表 </summary>
        List<uint> _localIDList = new List<uint>();

        /// <summary> 远程刻录客户端id列表 </summary>
        List<uint> _remoteIDList = new List<uint>();
        /// <summary>
        /// Runs in parallel with _remoteIDList: the entry at index i is the BindStatus byte for the
        /// remote ID at index i, so both lists are always added to and removed from together.
        /// </summary>
        List<byte> _remoteIDStatList = new List<byte>();

        /// <summary>
        /// Holds one reassembly buffer per connected client, keyed by SourceID; entries are created
        /// in UpdateClientsState when a client connects and removed when it disconnects.
        /// </summary>
        Dictionary<uint, ByteBuffer> _dicRecvBuff = new Dictionary<uint, ByteBuffer>();

        #endregion // Member Variables

        #region Properties

        /// <summary> 对所连接的客户端id当前值的访问保护锁 </summary>
        public object IDLock
        {
            get
            {
                return _idLock;
            }
        }

        /// <summary> 对连接到此服务器的客户端列表的访问保护锁 </summary>
        public object CilentsLock
        {
            get
            {
                return _cilentsLock;
            }
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="point">服务器地址以及端口信息</param>
        public SocketServer(IPEndPoint point)
        {
            _localEndPoint = point;
            // Sets the listen backlog passed to Listen in AsyncConnect; it does not cap how many
            // clients end up in _clients.
            _maxClients = 100; // 设置默认连接上限
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// 青花瓷（TALDAREN_Terminal）服务器发起异步Socket连接请求
        /// </summary>
        public void AsyncConnect()
        {
            // Creates the listening socket; each accepted client gets its own socket from
            // EndAccept in the callback.
            Socket iSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); // 根据指定地址簇、套接字类型和协议来创建 Socket类的新实例

            try
            {
                iSocket.Bind(_localEndPoint); // 将 Socket与本地终结点相关联
                // The backlog is _maxClients, which is 100.
                iSocket.Listen(_maxClients); // 设置最大连接上限，将 Socket置于侦听状态

                // 设置心跳包信息
                SetHeartBeat(iSocket);

                // Start an asynchronous socket to listen for connections.
                while( true )
                {
                    // 清除信号标记
                    ConnectDone.Reset();

                    // The loop never exits normally, so this method blocks its calling thread
                    // until a socket or other exception ends it through one of the catch blocks.
                    OnWriteLog(SocketStrings.WaitingClient);

                    // 开启异步Socket监听客户端的连接请求
                    iSocket.BeginAccept(new AsyncCallback(AsynAcceptConnectCallBack), iSocket);

                    // 线程阻塞直到获取信号被设置
                    ConnectDone.WaitOne();
                }
            }
            catch (SocketException sEx)
            {
                // 激发套接字事件通知
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs { Msg = sEx.Message });

                // 写入异常日志（文件记录）
                Logger.Instance.WriteException(sEx);
            }
            catch (Exception ex)
            {
                // 激发异常事件通知
                OnExceptionRaised(this, new EventArgCollection.ExceptionEventArgs { Exp = ex });

                // 写入异常日志（文件记录）
                Logger.Instance.WriteException(ex);
            }
        }

        /// <summary>
        /// 接受客户端的异步Socket连接
        /// </summary>
        /// <param name="ar">表示异步操作的状态，承载用户定义的信息以供异步方法(即客户端套接字) </param>
        void AsynAcceptConnectCallBack(IAsyncResult ar)
        {
            // 初始化状态
            SocketState iState = new SocketState();

            try
            {
                // The listener was passed as the BeginAccept state object, which is why AsyncState
                // can be cast back to it here.
                Socket workSocket = (ar.AsyncState as Socket).EndAccept(ar); // 获取异步监听客户端连接时的异步状态，并转换为服务器端的socket （用于与客户端的数据通讯）

                // These timeouts apply only to synchronous Send and Receive calls such as
                // SyncBufferSend, not to the BeginReceive and BeginSend calls below.
                workSocket.SendTimeout = _sendTimeOutMS; // 获取或设置同步发送 Socket的超时值 = 60 * 1000（毫秒）
                workSocket.ReceiveTimeout = _recvTimeOutMS; // 获取或设置同步接收 Socket的超时值；3 * 60 * 1000（毫秒）

                iState.WorkSocket = workSocket;

                //设置心跳包信息
                SetHeartBeat(iState.WorkSocket);

                // Must be true before the first BeginReceive, because AsyncReceiveCallBack returns
                // at once without reading when this flag is false.
                iState.IsRecvThreadAlive = true; // 单个客户端接收线程状态维护：继续执行接收线程
                // Zero means not bound; FindDestClientSocketState treats 0 as no destination.
                iState.DestID = 0; // 设置目标客户端id

                // The first client gets 1001 because of the pre-increment. When the counter
                // reaches uint.MaxValue it goes back to IDBase, so the next client is again 1001.
                lock (_idLock)
                {
                    // 防止id号增长到 uint.MaxValue 后溢出
                    if (_id == uint.MaxValue)
                    {
                        _id = IDBase;
                    }
                    // 设置逻辑ID（从基数IDBase开始）
                    iState.SourceID = ++_id;
                }

                // Registers the client and creates its reassembly buffer before receiving starts,
                // so the first receive callback can find the buffer in _dicRecvBuff.
                SetConnection(true, iState); // 刷新连接终端列表

                // 开启异步接收
                workSocket.BeginReceive(iState.Buffer, 0, SocketState.BufferSize, 0, new AsyncCallback(AsyncReceiveCallBack), iState);

                // 发送接收到的连接请求前缀标识，并附带服务器分配给客户端的id值（类似将自己的给的身份证复印件返回）
                CommunicateProtocol cProtocol = new CommunicateProtocol();

                // Builds the packet that hands the newly assigned SourceID back to the client.
                byte[] vData = cProtocol.GenerateClientSourceIDCommand(iState.SourceID);

                // The send completes in AsyncSendIDCallBack, which only ends it and reports
                // errors.
                workSocket.BeginSend(vData, 0, vData.Length, SocketFlags.None, new AsyncCallback(AsyncSendIDCallBack), iState);
            }
            catch (SocketException sEx)
            {
                // 激发套接字事件通知
                OnSocketEventRaised(null, new EventArgCollection.SocketEventArgs { Msg = sEx.Message });

                // 连接失败：刷新连接终端列表
                if (iState.WorkSocket != null)
                {
                    // Only when a socket was actually accepted; an exception thrown by EndAccept
                    // leaves WorkSocket null and nothing to remove.
                    SetConnection(false, iState);
                }

                // 写入异常日志（文件记录）
                Logger.Instance.WriteException(sEx);
            }
            catch (Exception ex)
            {
                // 激发异常事件通知
                OnExceptionRaised(null, new EventArgCollection.ExceptionEventArgs { Exp = ex });

                // 写入异常日志（文件记录）
                Logger.Instance.WriteException(ex);
            }
            finally
            {
                // 激发接收连接请求信号
                ConnectDone.Set();
            }
        }

        /// <summary>
        /// 如果对象转而进行了释放，则为对象重载而存在
        /// </summary>
        public void Dispose()
        {
            // Taking the list lock keeps connects and disconnects from changing _clients while it
            // is enumerated.
            lock (_cilentsLock) // 锁定_clients对象，保证线程同步。监控状态向服务器写入数据的锁
            {
                try
                {
                    // Any exception ends the loop, so the sockets after the failing one are not
                    // shut down.
                    foreach (SocketState iState in _clients)
                    {
                        iState.WorkSocket.Shutdown(SocketShutdown.Both); // 禁用iSocket上的接收和发送操作
                        iState.WorkSocket.Close(); // 关闭 iSocket
                    }
                }
                catch (SocketException sEx)
                {
                    // 激发套接字事件通知
                    OnSocketEventRaised(null, new EventArgCollection.SocketEventArgs { Msg = sEx.Message });

                    // 写入异常日志（文件记录）
                    Logger.Instance.WriteException(sEx);
                }
                catch (Exception ex)
                {
                    // 激发异常事件通知
                    OnExceptionRaised(null, new EventArgCollection.ExceptionEventArgs { Exp = ex });

                    // 写入异常日志（文件记录）
                    Logger.Instance.WriteException(ex);
                }
            }
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// 刷新当前所有连接终端列表
        /// </summary>
        public override void SetConnection(bool isConnected, SocketState state)
        {
            //向前台终端页面发出终端记录操作信号（包括建连和断连操作）
            string clientIP; // 客户端的ip (Mono: 断开后读RemoteEndPoint抛出异常)
            // Formats the peer as "address:port" for the event; on a SocketException the name is
            // left empty.
            try { clientIP = IPAddress.Parse(((IPEndPoint)state.WorkSocket.RemoteEndPoint).Address.ToString()) + ":" + ((IPEndPoint)state.WorkSocket.RemoteEndPoint).Port; }
            catch (SocketException) { clientIP = string.Empty; }
            //修改激发事件类型为统一激发事件类型
            EventArgCollection.SocketEventArgs tArgs = new EventArgCollection.SocketEventArgs
            {
                ClientID = state.SourceID,
                ClientName = clientIP,
                IsConnect = isConnected,
                Msg = isConnected ? SocketStrings.ConnectionSuccessful : SocketStrings.TerminalDisconnection
            };

            // The event is raised before the lists change, so handlers run while the client is
            // still registered for a disconnect or not yet registered for a connect.
            OnSocketEventRaised(this, tArgs);

            // 刷新连接列表
            UpdateClientsState(isConnected, state);

            // The disconnect path also stops further reads and closes the socket; on a connect,
            // nothing else happens here.
            if (!isConnected && state.WorkSocket != null)
            {
                // A receive callback that is still pending will see this flag and return without
                // calling EndReceive or starting another read.
                state.IsRecvThreadAlive = false; // 停止接收线程

                try
                {
                    // Shutdown is skipped for a socket that is already disconnected.
                    if (state.WorkSocket.Connected)
                    {
                        state.WorkSocket.Shutdown(SocketShutdown.Both);
                        state.WorkSocket.Close();
                    }
                }
                catch (SocketException sEx)
                {
                    // 激发套接字事件通知
                    OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs { Msg = sEx.Message });

                    // 写入异常日志（文件记录）
                    Logger.Instance.WriteException(sEx);
                }
                catch (Exception ex)
                {
                    // 激发异常事件通知
                    OnExceptionRaised(this, new EventArgCollection.ExceptionEventArgs { Exp = ex });

                    // 写入异常日志（文件记录）
                    Logger.Instance.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// 异步发送客户端id的回调函数
        /// </summary>
        /// <param name="ar"></param>
        public void AsyncSendIDCallBack(IAsyncResult ar)
        {
            SocketState iState = (SocketState)ar.AsyncState;

            try
            {
                // Completes the send of the ID packet; a failure is reported but does not
                // disconnect the client.
                iState.WorkSocket.EndSend(ar);
            }
            catch (SocketException sEx)
            {
                // 激发套接字事件通知
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs { Msg = sEx.Message });

                // 写入异常日志（文件记录）
                Logger.Instance.WriteException(sEx);
            }
            catch (Exception ex)
            {
                // 激发异常事件通知
                OnExceptionRaised(this, new EventArgCollection.ExceptionEventArgs { Exp = ex });

                // 写入异常日志（文件记录）
                Logger.Instance.WriteException(ex);
            }
        }

        /// <summary>
        /// 异步接收数据回调函数 ，转发解析所接受的连接终端的通信数据
        /// </summary>
        /// <param name="ar">异步操作的状态</param>
        public override void AsyncReceiveCallBack(IAsyncResult ar)
        {
            SocketState iState = (SocketState)ar.AsyncState;

            // Returns early once SetConnection(false) has cleared the flag, so a closed client
            // does not start a new read.
            if (!iState.IsRecvThreadAlive)
            {
                return;
            }

            try
            {

                Socket workSocket = iState.WorkSocket;

                // Zero bytes means the peer closed the connection, which the else branch below
                // treats as a disconnect.
                int bytesRead = workSocket.EndReceive(ar); // 返回收到的字节数

                if (bytesRead > 0)
                {
                    CommunicateProtocol cProtocol = new CommunicateProtocol();

                    ByteBuffer recvBuff;
                    lock (_cilentsLock)
                    {
                        // recvBuff is null if the client has no entry, for example after it has
                        // disconnected; in that case partial or merged data is not buffered.
                        _dicRecvBuff.TryGetValue(iState.SourceID, out recvBuff);
                    }

                    //如果收到的包头不存在则转去抓取数据包组合成完整的命令包:如果读到8000C4 则进行转发，否则进行缓存组合
                    if (cProtocol.CheckHeaderPrefix(iState.Buffer))
                    {
                        //若收到的数据长度小于一个完整协议包的长度，则不转发数据
                        int receivedDataLen = (int)cProtocol.ParseDatasLen(iState.Buffer) + 17;

                        // The expected size is the payload length parsed from the header plus 17
                        // fixed bytes. For example, a parsed length of 3 gives 20, so a 20-byte
                        // read is exactly one packet and is processed directly.
                        if (bytesRead == receivedDataLen)
                        {
                            // Copies just the bytes read, so ProcessProtocolPackage and any
                            // forwarding see the packet without the unused tail of the 10240-byte
                            // Buffer.
                            byte[] receivBuff = new byte[bytesRead];
                            Array.Copy(iState.Buffer, 0, receivBuff, 0, bytesRead);

                            ProcessProtocolPackage(receivBuff, iState);
                        }
                        else if (bytesRead < receivedDataLen)
                        {
                            if (recvBuff != null)
                            {
                                // A read that starts with a header but holds less than one packet
                                // starts a new accumulation. Any earlier unfinished data is
                                // dropped, and the reads that follow without a header append to
                                // this buffer in the else branch.
                                recvBuff.Clear();
                                recvBuff.WriteBytes(iState.Buffer,0,bytesRead);
                                recvBuff.MarkWriterIndex();
                            }
                        }
                        else if (bytesRead > receivedDataLen)
                        {
                            //，防止粘包
                            if (recvBuff != null)
                            {                                
                                // The read holds more than one packet, for example 20 bytes
                                // expected and 35 read. All 35 bytes are stored, and
                                // UnpackingDataStream is given the first packet's length to split
                                // them.
                                recvBuff.Clear();
                                recvBuff.WriteBytes(iState.Buffer, 0, bytesRead);
                                recvBuff.MarkWriterIndex();
                                UnpackingDataStream(receivedDataLen, iState,recvBuff);
                            }
                        }
                    }
                    else
                    {
                        if (recvBuff != null)
                        {
                            // Continuation data with no header is appended after whatever was
                            // buffered earlier.
                            recvBuff.WriteBytes(iState.Buffer, 0, bytesRead);
                            recvBuff.MarkWriterIndex();
                            // Splitting is attempted only after more than 17 bytes have built up,
                            // so the length field at the start of the buffer can be read.
                            if (recvBuff.GetMarkWriterIndex() > 17)
                            {
                                //若收到的数据长度小于一个完整协议包的长度，则不转发数据
                                int receivedDataLen = (int)cProtocol.ParseDatasLen(recvBuff.Buf) + 17;
                                // Here the packet length comes from the start of the accumulated
                                // buffer, not from the latest read.
                                UnpackingDataStream(receivedDataLen, iState, recvBuff);
                            }

                        }

                    }

                    // 不断地向socket发送异步读取请求，这样能保证缓冲区中一直存储着客户端的命令数据
                    workSocket.BeginReceive(iState.Buffer, 0, SocketState.BufferSize, 0, new AsyncCallback(AsyncReceiveCallBack), iState);
                }
                else // 断开连接
                {
                    // 通知远程客户端端断开连接
                    NotifyeDstClientDisconnected(iState);

                    // 断连后的处理操作
                    SetConnection(isConnected: false, state: iState);
                }
            }
            catch (SocketException sEx)
            {
                // 激发套接字事件通知
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs { Msg = sEx.Message });

                // 通知远程客户端端断开连接
                NotifyeDstClientDisconnected(iState);

                // 断连后的处理操作
                SetConnection(isConnected: false, state: iState);

                // 写入异常日志（文件记录）
                Logger.Instance.WriteException(sEx);
            }
            catch (Exception ex)
            {
                // For errors other than socket errors, the client is torn down only if its socket
                // still reports Connected; otherwise only the exception is reported.
                if (iState.WorkSocket.Connected)
                {
                    // 通知远程客户端端断开连接
                    NotifyeDstClientDisconnected(iState);

                    // 断连后的处理操作
                    SetConnection(isConnected: false, state: iState);
                }

                // 激发异常事件通知
                OnExceptionRaised(this, new EventArgCollection.ExceptionEventArgs { Exp = ex });

                // 写入异常日志（文件记录）
                Logger.Instance.WriteException(ex);
            }
         
        }
        #endregion //Protected Methods

        #region Private Methods

        /// <summary>
        /// 根据客户端id查找客户端的连接
        /// </summary>
        /// <param name="destId">目标客户端id</param>
        /// <returns>客户端套接字</returns>
        Socket FindDestClientSocket(uint destId)
        {
            // A linear search of _clients under the list lock; null means no connected client has
            // that SourceID.
            lock (_cilentsLock) // 锁定_clients对象，保证线程同步。监控状态向服务器写入数据的锁
            {
                foreach (SocketState iState in _clients)
                {
                    if (iState.SourceID == destId)
                    {
                        return iState.WorkSocket;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 根据客户端id查找客户端的连接
        /// </summary>
        /// <param name="destId">目标客户端id</param>
        /// <returns>客户端的连接状态</returns>
        SocketState FindDestClientSocketState(uint destId)
        {
            // ID 0 marks an unbound destination, so it returns null at once without taking the
            // lock or searching.
            if (destId == 0)
            {
                return null;
            }

            lock (_cilentsLock) // 锁定_clients对象，保证线程同步。监控状态向服务器写入数据的锁
            {
                foreach (SocketState iState in _clients)
                {
                    if (iState.SourceID == destId)
                    {
                        return iState;
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///  更新所有已连接的客户端列表
        /// </summary>
        /// <param name="isConnected">true：连上；false：断开</param>
        /// <param name="state">连接状态对象信息</param>
        void UpdateClientsState(bool isConnected, SocketState state)
        {
            lock (_cilentsLock) // 锁定_clients对象，保证线程同步。监控状态向服务器写入数据的锁
            {
                // 如果是连接信息，创建连接列表；否则从列表中删除该连接
                if (isConnected)
                {
                    // Dictionary.Add throws if this SourceID already has a buffer. IDs are unique
                    // until the counter goes back to IDBase. Each buffer is created with a 20480
                    // argument.
                    _clients.Add(state);
                    _dicRecvBuff.Add(state.SourceID, new ByteBuffer(20480));
                }
                else
                {
                    // The loop stops after the first Remove, because changing a List while a
                    // foreach is running over it makes the next step throw.
                    foreach (SocketState iState in _clients)
                    {
                        if (iState == state)
                        {
                            _clients.Remove(iState);
                            break; // 必须终止，否则会出现异常，因为_clients的结构已经修改了
                        }
                    }

                    // 更新_clients对象，表示客户端断开远程端的连接
                    _clients.Remove(state);
                    // Drops the reassembly buffer, so late data for this ID finds no buffer in
                    // AsyncReceiveCallBack.
                    _dicRecvBuff.Remove(state.SourceID);

                    // 如果断开的是本地客户端，查找该本地客户端与远程客户端关系字典中是否保存有对应的记录，
                    // 如果有，则找到对应的远程客户端，并恢复远程客户端可被绑定的状态
                    if (state.CType == ClientType.LocalWriterClient)
                    {
                        _localIDList.Remove(state.SourceID); // 更新本地客户端列表

                        // When a local client leaves, the remote it was bound to is set back to
                        // Waiting so another local client can bind it, and the binding entry is
                        // removed.
                        if (_dicBindedID.ContainsKey(state.SourceID)) // 根据本地端的SourceID (比如，1001)查找对应的远程端id值(比如，1003)
                        {
                            // 根据远程端的SourceID (比如，1003)，查找该远程端id值的状态信息（索引），并设置为可被绑定状态
                            int idxID = _remoteIDList.IndexOf(_dicBindedID[state.SourceID]);
                            if (idxID != -1)
                            {
                                _remoteIDStatList[idxID] = (byte)CommunicateProtocol.BindStatus.Waiting;
                            }

                            _dicBindedID.Remove(state.SourceID);
                        }
                    }
                    else if (state.CType == ClientType.RemoteWriterClient) // 远程客户端断开
                    {
                        // When a remote client leaves, its ID and status are removed at the same
                        // index so the two parallel lists stay aligned.
                        int idxID = _remoteIDList.IndexOf(state.SourceID); // 根据远程端的SourceID (比如，1005)，查找该远程端的状态

                        if (idxID != -1)
                        {
                            _remoteIDList.RemoveAt(idxID); // 更新远程客户端列表
                            _remoteIDStatList.RemoveAt(idxID); // 更新远程客户端列表
                        }
                    }
                }
            }    
            
        }

        /// <summary>
        /// 如果是本地客户端，添加 CType[客户端类型]及自身本地ID
        /// </summary>
        /// <param name="protocol">网络通信协议</param>
        /// <param name="state"> 连接到服务器的客户端连接状态</param>
        void AddWriterClient(CommunicateProtocol protocol, SocketState state)
        {
            // Registration is recognized only when the payload is exactly one byte. That byte
            // selects the client type, and any other value leaves the client type unchanged.
            if (protocol.DatasLen == 1)
            {
                // 判断是哪一类型的客户端（本地客户端还是远程客户端）
                switch (protocol.Datas[0])
                {
                    case (byte)ClientType.LocalWriterClient:
                        //数据表明为本地客户端的ID
                        lock (_cilentsLock)
                        {
                            // Records the SourceID carried in the packet, not state.SourceID, and
                            // stores the type on the state so the disconnect handling knows which
                            // lists to update.
                            _localIDList.Add(protocol.SourceID);
                        }
                        state.CType = ClientType.LocalWriterClient; // 如果是本地刻录客户端，创建本地刻录客户端（类型）状态
                        break;

                    case (byte)ClientType.RemoteWriterClient:
                        //数据表明为普通客户端的ID
                        lock (_cilentsLock)
                        {
                            _remoteIDList.Add(protocol.SourceID);
                            // A new remote client starts as Waiting, so a local client can bind it
                            // at once.
                            _remoteIDStatList.Add((byte)CommunicateProtocol.BindStatus.Waiting);
                        }
                        state.CType = ClientType.RemoteWriterClient; // 如果是远程刻录客户端，创建远程刻录客户端（类型）状态
                        break;
                }                
            }
        }

        /// <summary>
        /// 指定目标发送失败数据
        /// </summary>
        /// <param name="protocol">统一通信协议</param>
        /// <param name="state">发送端的连接状态</param>
        /// <param name="dataType">此次发送的数据类型</param>
        void SendFailData(CommunicateProtocol protocol, SocketState state, SendDataType dataType)
        {
            // Rewrites the parsed protocol's stream as a one-byte Fail reply with destination 0,
            // keeping the original source ID, command type and the given data type.
            byte[] vData = new byte[1];
            vData[0] = (byte)CommunicateProtocol.ExecuteStatus.Fail;
            protocol.InitDataStream(0,
                protocol.SourceID, dataType, protocol.CmdType, vData);

            // The reply is sent synchronously back to the sender's own socket.
            SyncBufferSend(state, protocol.Stream); // 发送失败的命令数据（发送的数据要与客户端接受的数据相匹配，否则会出现socket读写操作错误）
        }

        /// <summary>
        /// 指定目标发送完成数据
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="state"></param>
        /// <param name="dataType"></param>
        void SendSuccessData(CommunicateProtocol protocol, SocketState state, SendDataType dataType)
        {
            // Same as SendFailData except that the status byte is Success and the packet's DestID
            // is kept in the reply.
            byte[] vData = new byte[1];
            vData[0] = (byte)CommunicateProtocol.ExecuteStatus.Success;

            protocol.InitDataStream(protocol.DestID,
                protocol.SourceID, dataType, protocol.CmdType, vData);

            SyncBufferSend(state, protocol.Stream); // 发送成功的命令数据（发送的数据要与客户端接受的数据相匹配，否则会出现socket读写操作错误）
        }

        /// <summary>
        /// 通知目的客户端断开连接
        /// </summary>
        /// <param name="state">连接到服务器的客户端</param>
        void NotifyeDstClientDisconnected(SocketState state)
        {
            // Finds the partner of the departing client. For a local client the partner is its
            // dictionary value; for a remote client it is the local key mapped to it, and if
            // several keys match, the last one found wins.
            uint dstID = 0;

            lock (_cilentsLock)
            {
                if (state.CType == ClientType.LocalWriterClient)
                {
                    if (!_dicBindedID.ContainsKey(state.SourceID))
                    {
                        return;
                    }
                    dstID = _dicBindedID[state.SourceID];
                }
                else if (state.CType == ClientType.RemoteWriterClient)
                {
                    foreach (uint localID in _dicBindedID.Keys)
                    {
                        if (_dicBindedID[localID].Equals(state.SourceID))
                        {
                            dstID = localID;
                        }
                    }
                }
            }
            // A DestID of 0 means no partner was bound, so nothing is sent.
            if (dstID != 0)
            {
                //查找目标客户端，发送可绑定信号
                SocketState dstClientState = FindDestClientSocketState(dstID);

                if (dstClientState != null)
                {
                    CommunicateProtocol protocol = new CommunicateProtocol();
                    // The notice has destination 0, carries the partner's own ID as the source,
                    // and has no payload.
                    protocol.InitDataStream(0, 
                        dstID, 
                        SendDataType.DestClientDisconnect, 
                        0, 
                        null);

                    // 同步发送数据                    
                    SyncBufferSend(dstClientState, protocol.Stream);                
                }
            }
        }

        /// <summary>
        /// 绑定远程客户端
        /// </summary>
        /// <param name="protocol">网络通信协议</param>
        /// <param name="state">终端的连接状态</param>
        void BindClient(CommunicateProtocol protocol, SocketState state)
        {
            lock (_cilentsLock)
            {
                // The requested DestID must be a registered remote client, so an unknown ID or a
                // local client's ID gets a Fail reply.
                int idxID = _remoteIDList.IndexOf(protocol.DestID);

                if (idxID != -1)
                {
                    // Only one local client may hold a remote at a time. For example, if 1001 has
                    // bound 1003, a bind request from 1002 for 1003 is refused here.
                    if (_remoteIDStatList[idxID] == (byte)CommunicateProtocol.BindStatus.IsBinded)
                    {
                        SendFailData(protocol, state, SendDataType.BindRemoteClient);
                        return;
                    }
                    else
                    {
                        // A repeat bind request from the same local ID replaces its old target in
                        // the dictionary.
                        if (_dicBindedID.ContainsKey(protocol.SourceID))
                        {
                            _dicBindedID[protocol.SourceID] = protocol.DestID;
                        }
                        else
                        {
                            _dicBindedID.Add(protocol.SourceID, protocol.DestID); //加载到_dicBindedID
                        }
                        _remoteIDStatList[idxID] = (byte)CommunicateProtocol.BindStatus.IsBinded; // 修改远程客户端ID的状态值(for state_Circle)
                        // Setting the sender's DestID ties the connection state to the chosen
                        // remote as well as the dictionary entry.
                        state.DestID = protocol.DestID;
                        SendSuccessData(protocol, state, SendDataType.BindRemoteClient);
                    }
                }
                else
                {
                    SendFailData(protocol, state, SendDataType.BindRemoteClient);
                }  
            }

        }

        /// <summary>
        /// 解除客户端绑定
        /// </summary>
        /// <param name="protocol">网络通信协议</param>
        /// <param name="state">终端的连接状态</param>
        void UnbindClient(CommunicateProtocol protocol, SocketState state)
        {
            // Cleared before the lock is taken. The binding is removed using the IDs carried in
            // the packet, not the state's stored DestID.
            state.DestID = 0; // 解除对应关系，但不需要重置为服务器监控模式

            lock (_cilentsLock)
            {
                _dicBindedID.Remove(protocol.SourceID);

                int idxID = _remoteIDList.IndexOf(protocol.DestID);
                if (idxID != -1)
                {
                    _remoteIDStatList[idxID] = (byte)CommunicateProtocol.BindStatus.Waiting; // 修改远程客户端ID的状态值
                }

                // Clears the sender's unfinished reassembly data so later packets are not joined
                // to bytes from before the unbind.
                if (_dicRecvBuff.ContainsKey(protocol.SourceID))
                {
                    _dicRecvBuff[protocol.SourceID].Clear();
                }
            }

            // The success reply is sent after the lock is released.
            SendSuccessData(protocol, state, SendDataType.UnbindRemoteClient);
        }

        /// <summary>
        /// 处理协议包
        /// </summary>
        /// <param name="state">客户端状态信息</param>
        public override void ProcessProtocolPackage(byte[] receivBuff, SocketState state)
        {
            CommunicateProtocol protocol = new CommunicateProtocol();

            // A packet that fails to parse is dropped with no reply.
            if (protocol.Parse(receivBuff))
            {
                if (protocol.DataType == SendDataType.ClientSourceID)
                {
                    AddWriterClient(protocol, state);
                }
                else if (protocol.DataType == SendDataType.BindRemoteClient)
                {
                    BindClient(protocol, state);
                }
                else if (protocol.DataType == SendDataType.UnbindRemoteClient)
                {
                    UnbindClient(protocol, state);
                }
                else if (protocol.DataType == SendDataType.WriterToServerHeartBeat)
                {
                    // If the heartbeat's partner ID is no longer connected it is cleared, so the
                    // success reply carries DestID 0 and tells the sender that its partner is
                    // gone.
                    if (protocol.DestID != 0)
                    {
                        if (FindDestClientSocketState(protocol.DestID) == null)
                        {
                            protocol.DestID = 0;
                        }
                    }
                    SendSuccessData(protocol, state, SendDataType.WriterToServerHeartBeat);
                }
                else // 转发,向DstClient发送命令数据
                {
                    // 获取目标端的状态信息
                    SocketState dstClientState = FindDestClientSocketState(protocol.DestID);
                    // An unknown or zero DestID sends a Fail reply back to the sender with the
                    // original data type. Otherwise the raw bytes are forwarded unchanged to the
                    // destination.
                    if (dstClientState == null)
                    {
                        SendFailData(protocol, state, protocol.DataType);
                    }
                    else
                    {
                        // 转发至目标客户端
                        SyncBufferSend(dstClientState, receivBuff);
                    }
                }
            }
        }
        #endregion // Private Methods
    }
}
