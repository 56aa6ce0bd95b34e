/*
 * Runs a TCP client that connects to a server endpoint, keeps the link alive with a periodic
 * heartbeat, and relays programmer commands between the server and a locally opened USB HID
 * device. SyncConnectToServer starts an asynchronous connect and blocks on ConnectDone until
 * AsyncConnectCallback has built the shared SocketState in _state and started the receive loop.
 * AsyncReceiveCallBack reassembles frames and hands whole packets to ProcessProtocolPackage, which
 * dispatches on the data type to the parse methods that update progress, state.OutputMsg and bind
 * state and reply through SyncBufferSend. Send, receive and heartbeat failures all route through
 * SetConnection(false).
 */
using TALDAREN.USBHid.Core;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Net;

namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// One instance holds one connection at a time; every connect attempt replaces _state with a
    /// new SocketState.
    /// </summary>
    public class SocketClient : SocketBase, ISocketClient
    {
        /// <summary>
        /// Copied into state.CType on each connect; ProcessProtocolPackage uses it to decide
        /// whether a DeviceConnectStatus packet opens the USB device (RemoteWriterClient) or only
        /// records a failure message (LocalWriterClient).
        /// </summary>
        private ClientType _clientType;
        /// <summary>
        /// Created in AsyncConnectCallback, reassigned from AsyncState in every receive callback,
        /// and read by the heartbeat thread, Dispose and GetState; it stays null until the first
        /// connect callback runs.
        /// </summary>
        private SocketState _state;
        /// <summary>
        /// 发送超时时间(ms)
        /// </summary>
        private int _sendTimeOutMS = 30000;
        /// <summary>
        /// 接收超时时间(ms)
        /// </summary>
        private int _recvTimeOutMS = 60000;

        /// <summary>
        /// 10 * 1024 = 10240 bytes, the same count passed to BeginReceive. It carries partial or
        /// coalesced frames across receive callbacks: it is cleared whenever a chunk starts with a
        /// header and appended to when a chunk has none.
        /// </summary>
        private ByteBuffer _recvBuffer = ByteBuffer.Allocate(10 * 1024);

        /// <summary>
        /// 服务器EndPoint，用于异步连接
        /// </summary>
        private IPEndPoint _serverEndPoint;
        /// <summary>
        /// Each UI event is raised only after a null check, so any of them may be left without
        /// subscribers.
        /// </summary>
        public event DelegateCollection.InitClientIDHandler InitClientID = null;
        public event DelegateCollection.UpdateConnectStatusHandler UpdateConnectStatus = null;
        public event DelegateCollection.UpdateProgressBarHandler UpdateProgressBar = null;
        public event DelegateCollection.UpdateBindStateHandler UpdateBindState = null;
        /// <summary>
        /// Reset before BeginConnect and set in the connect callback's finally block, so
        /// SyncConnectToServer wakes on success and on failure.
        /// </summary>
        public ManualResetEvent ConnectDone = new ManualResetEvent(false);
        public ManualResetEvent SendDone = new ManualResetEvent(false);
        public ManualResetEvent RecvDone = new ManualResetEvent(false);
        /// <summary>
        /// Progress accumulated across the packets of one operation; reset to 0 when a
        /// WriteImageInfo or WriteImageInfoEx command arrives and set to 100 by the completion
        /// markers.
        /// </summary>
        private int _progBarValue = 0;
        /// <summary>
        /// Polled once per heartbeat iteration; set true by ShutDown and by SetConnection(false),
        /// false by StartHeartBeatThread. Because the loop sleeps 40 s between checks, the thread
        /// can take up to that long to exit.
        /// </summary>
        private bool _isEndHeartBeat = false;
        /// <summary>
        /// Opened when a DeviceConnectStatus packet arrives for a remote writer client; null means
        /// no device, which makes ParseWriterDataStream report failure for device commands.
        /// </summary>
        private UsbHidCommunicate _usbHidCommunicate = null;
        /// <summary>
        /// Only stores the endpoint and client type; no socket exists until SyncConnectToServer
        /// runs.
        /// </summary>
        public SocketClient(IPEndPoint point, ClientType clientType)
        {
            _serverEndPoint = point;
            _clientType = clientType;
        }

        /// <summary>
        /// Returns the number of bytes sent, or 0 for an empty array, a closed socket or any
        /// exception. A SocketException tears the connection down and clears the bind state, while
        /// other exceptions are only logged and leave the connection state as it was.
        /// </summary>
        public override Int32 SyncBufferSend(SocketState state, byte[] bytes)
        {
            // Empty payloads return before the socket is touched, so they never trigger the
            // disconnect check.
            if (bytes.Length == 0)
            {
                return 0;
            }
            System.Net.Sockets.Socket socket = state.WorkSocket;
            int sendBytes = 0;
            try
            {
                // A socket that is no longer connected is handled as a disconnect: state is torn
                // down, listeners are told, and nothing is sent.
                if (!socket.Connected)
                {
                    SetConnection(false, state);
                    OnUpdateConnectStatus(false);
                    if (UpdateBindState != null)
                    {
                        UpdateBindState(false);
                    }
                    OnWriteLog("客户端与服务器已断开，请重新连接！");
                    return 0;
                }
                // Blocking send bounded by the 30 s SendTimeout set at connect; a timeout surfaces
                // as a SocketException and takes the disconnect path below.
                sendBytes = socket.Send(bytes, bytes.Length, SocketFlags.None);
            }
            catch (SocketException sx)
            {
                OnWriteLog(sx.Message);
                SetConnection(false, state);
                OnUpdateConnectStatus(false);
                if (UpdateBindState != null)
                {
                    UpdateBindState(false);
                }
                Logger.Instance.WriteException(sx);
            }
            catch (Exception ex)
            {
                // sendBytes is still 0 when Send threw, so the caller sees a zero-byte result.
                OnWriteLog(ex.Message);
                Logger.Instance.WriteException(ex);
            }
            return sendBytes;
        }

        /// <summary>
        /// Passes the server-assigned ID to listeners; ShutDown and SetConnection(false) pass 0 to
        /// clear it.
        /// </summary>
        public void OnInitClientID(uint id)
        {
            if (InitClientID != null)
            {
                InitClientID(id);
            }
        }

        #region 连接服务器
        /// <summary>
        /// 连接到服务器端
        /// </summary>
        /// <returns></returns>
        public bool SyncConnectToServer()
        {
            // A new IPv4 TCP socket is created on every call; the socket held in the previous
            // _state is not reused.
            System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Reset before BeginConnect so a Set left over from an earlier attempt cannot release
            // WaitOne before this attempt finishes.
            ConnectDone.Reset();
            socket.BeginConnect(_serverEndPoint, new AsyncCallback(AsyncConnectCallback), socket);

            // No timeout is given, so the caller blocks for as long as the connect attempt takes,
            // until the callback's finally block sets the event.
            ConnectDone.WaitOne();//等待连接完毕

            // Connected is true only when EndConnect succeeded in the callback.
            bool isConnected = socket != null && socket.Connected;

            if (!isConnected)
            {
                OnWriteLog("连接服务器失败！");
                return isConnected;
            }

            //连接完毕，启动心跳线程
            StartHeartBeatThread();
            return isConnected;
        }

        /// <summary>
        /// 异步连接回调
        /// </summary>
        /// <param name="ar"></param>
        public void AsyncConnectCallback(IAsyncResult ar)
        {
            // A new SocketState is created even when the connect fails; WorkSocket is assigned
            // only after EndConnect returns.
            _state = new SocketState();
            try
            {
                System.Net.Sockets.Socket currsocket = (System.Net.Sockets.Socket)ar.AsyncState;
                // EndConnect throws on a failed connect, which skips all setup below and goes to
                // the catch blocks.
                currsocket.EndConnect(ar);

                _state.WorkSocket = currsocket;
                currsocket.SendTimeout = _sendTimeOutMS;
                currsocket.ReceiveTimeout = _recvTimeOutMS;

                OnWriteLog("连接成功");
                // Must be true before BeginReceive, because AsyncReceiveCallBack returns at once
                // when it is false.
                _state.IsRecvThreadAlive = true;

                _state.CType = _clientType;
                // Both IDs start at 0; SourceID is later set by a ClientSourceID packet and DestID
                // by a successful BindRemoteClient.
                _state.DestID = 0;
                _state.SourceID = 0;
                //更新主窗体连接状态
                SetConnection(true, _state);

                //接收服务器传来的数据
                currsocket.BeginReceive(_state.Buffer, 0, 10240, SocketFlags.None, new AsyncCallback(AsyncReceiveCallBack), _state);
            }
            catch (SocketException sx)
            {
                // When EndConnect failed, WorkSocket is not yet assigned, so SetConnection only
                // reports the disconnected status.
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs { Msg = sx.Message });
                SetConnection(false, _state);
                Logger.Instance.WriteException(sx);
            }
            catch (Exception ex)
            {
                OnExceptionRaised(null, new EventArgCollection.ExceptionEventArgs { Exp = ex });
                Logger.Instance.WriteException(ex);
            }
            finally
            {
                // The finally block guarantees that the thread waiting in SyncConnectToServer is
                // released on every outcome.
                this.ConnectDone.Set();
            }
        }
        #endregion

        /// <summary>
        /// Returns the current connection state, or null before the first connect callback.
        /// </summary>
        public SocketState GetState()
        {
            return _state;
        }

        /// <summary>
        /// 发起同步连接
        /// </summary>
        /// <returns></returns>
        public Boolean SyncConnect()
        {
            return SyncConnectToServer();
        }

        /// <summary>
        /// Dispose closes the socket first; the heartbeat flag is raised and the client ID cleared
        /// to 0 afterwards.
        /// </summary>
        public void ShutDown()
        {
            OnWriteLog("正在断开连接...");
            Dispose();
            _isEndHeartBeat = true;
            OnInitClientID(0);
        }

        /// <summary>
        /// 关闭socket连接
        /// </summary>
        public void Dispose()
        {
            // Shuts down and closes only a socket that is still connected; the disconnect message
            // is logged in either case.
            try
            {
                if (_state.WorkSocket.Connected)
                {
                    //关闭socket，并禁止其进行读写操作
                    _state.WorkSocket.Shutdown(SocketShutdown.Both);
                    // Cleared between Shutdown and Close so that a receive callback running after
                    // this point returns at its first check instead of handling the closed socket
                    // as a failure.
                    _state.IsRecvThreadAlive = false;//停用接收线程

                    _state.WorkSocket.Close();
                }
                OnWriteLog("已断开连接");
            }
            catch (SocketException sx)
            {
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs { Msg = sx.Message });
                Logger.Instance.WriteException(sx);
            }
            catch (Exception ex)
            {
                OnExceptionRaised(this, new EventArgCollection.ExceptionEventArgs { Exp = ex });
                Logger.Instance.WriteException(ex);
            }
        }

        /// <summary>
        /// Always raises the status update. When disconnecting with a socket present, it stops the
        /// receive loop and heartbeat, clears the client ID, and shuts down and closes the socket
        /// if it is still connected; connecting only notifies listeners.
        /// </summary>
        public override void SetConnection(Boolean isConnected, SocketState state)
        {
            OnUpdateConnectStatus(isConnected);
            if (!isConnected)
            {
                // A null WorkSocket, as after a failed connect, leaves nothing to stop or close.
                if (state.WorkSocket != null)
                {
                    state.IsRecvThreadAlive = false;
                    _isEndHeartBeat = true;//结束心跳线程

                    OnInitClientID(0);

                    // Errors from Shutdown or Close are reported but not rethrown, because this
                    // method is itself called from catch blocks.
                    try
                    {
                        if (state.WorkSocket.Connected)
                        {
                            state.WorkSocket.Shutdown(SocketShutdown.Both);
                            state.WorkSocket.Close();
                        }
                    }
                    catch (SocketException sx)
                    {
                        OnSocketEventRaised(null, new EventArgCollection.SocketEventArgs { Msg = sx.Message });
                        Logger.Instance.WriteException(sx);
                    }
                    catch (Exception ex)
                    {
                        OnExceptionRaised(null, new EventArgCollection.ExceptionEventArgs { Exp = ex });
                        Logger.Instance.WriteException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Handles one completed receive, routes the bytes according to the frame header, and
        /// re-arms BeginReceive, so exactly one receive is outstanding while the connection is
        /// alive.
        /// </summary>
        public override void AsyncReceiveCallBack(IAsyncResult ar)
        {
            // The same SocketState object passed to BeginReceive is taken back into _state.
            _state = (SocketState)ar.AsyncState;
            // Once the loop has been stopped, the method returns without EndReceive and without a
            // new BeginReceive, which ends the receive chain.
            if (!_state.IsRecvThreadAlive) return;
            try
            {
                System.Net.Sockets.Socket currSocket = _state.WorkSocket;
                // EndReceive returns 0 when the peer has closed the connection, which leads to the
                // disconnect branch.
                int readable = currSocket.EndReceive(ar);
                if (readable > 0)
                {
                    // A fresh protocol object is used only to detect the header and parse the
                    // length of this chunk.
                    CommunicateProtocol protocol = new CommunicateProtocol();
                    //是否为封包发来的头部
                    if (protocol.CheckHeaderPrefix(_state.Buffer))
                    {
                        // The expected frame size is the parsed data length plus 17. For a parsed
                        // length of 100, 117 bytes are expected, and the three branches compare
                        // readable against that.
                        int countsTotal = (int)protocol.ParseDatasLen(_state.Buffer) + 17;
                        if (countsTotal == readable)
                        {
                            // Copied to a new array because _state.Buffer is overwritten by the
                            // next BeginReceive.
                            byte[] receivBuff = new byte[readable];
                            Array.Copy(_state.Buffer, 0, receivBuff, 0, readable);
                            ProcessProtocolPackage(receivBuff, _state);
                        }
                        else if (readable < countsTotal)
                        {
                            // A partial frame replaces any earlier buffered bytes; later chunks
                            // without a header are appended in the else branch.
                            _recvBuffer.Clear();
                            _recvBuffer.WriteBytes(_state.Buffer, 0, readable);
                            _recvBuffer.MarkWriterIndex();
                        }
                        else if (readable > countsTotal)
                        {
                            //合包的情况，分包处理
                            _recvBuffer.Clear();
                            // More than one frame arrived in this chunk: the whole chunk is
                            // buffered, and UnpackingDataStream splits it starting from the first
                            // frame's size.
                            _recvBuffer.WriteBytes(_state.Buffer, 0, readable);
                            _recvBuffer.MarkWriterIndex();
                            UnpackingDataStream(countsTotal, _state, _recvBuffer);
                        }
                    }
                    else
                    {//没有包头 追加到curr Buffer 判断是否超出RecvBuffer大小
                        // A chunk without a header continues the buffered frame and is appended
                        // after the marked writer index.
                        _recvBuffer.WriteBytes(_state.Buffer, 0, readable);
                        _recvBuffer.MarkWriterIndex();
                        // Once Buf is longer than 17 bytes, the frame size is parsed from the
                        // start of the buffered data and passed to UnpackingDataStream.
                        if (_recvBuffer.Buf.Length > 17)
                        {
                            int countsTotal = (int)protocol.ParseDatasLen(_recvBuffer.Buf) + 17;
                            UnpackingDataStream(countsTotal, _state, _recvBuffer);
                        }
                    }
                    // Re-armed only in the readable > 0 branch; a zero-byte read or any exception
                    // ends the loop.
                    currSocket.BeginReceive(_state.Buffer, 0, 10240, SocketFlags.None, new AsyncCallback(AsyncReceiveCallBack), _state);
                }
                else
                {//已断开连接
                    // Peer closed: progress is reset to 0 and the connection torn down.
                    OnWriteLog("连接异常，断开连接!");
                    OnUpdateProgressBar(0);
                    SetConnection(false, _state);
                }
            }
            catch (SocketException sx)
            {
                // Any receive error resets progress, tears down the connection and clears the bind
                // state.
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs { Msg = sx.Message });
                OnUpdateProgressBar(0);
                SetConnection(false, _state);
                if (UpdateBindState != null)
                    UpdateBindState(false);
                Logger.Instance.WriteException(sx);
            }
            catch (Exception ex)
            {
                OnExceptionRaised(this, new EventArgCollection.ExceptionEventArgs { Exp = ex });
                OnUpdateProgressBar(0);
                SetConnection(false, _state);
                if (UpdateBindState != null)
                    UpdateBindState(false);
                Logger.Instance.WriteException(ex);
            }
        }

        private void OnUpdateConnectStatus(bool isConnected)
        {
            if (UpdateConnectStatus != null)
            {
                UpdateConnectStatus(isConnected);
            }
        }

        /// <summary>
        /// 更新进度条
        /// </summary>
        /// <param name="value"></param>
        /// <param name="isLimited">是否需要限制最大值</param>
        private void OnUpdateProgressBar(int value, bool isLimited = false)
        {
            if (UpdateProgressBar != null)
            {
                if (isLimited && value > 90)
                {
                    value = 95;
                }
                UpdateProgressBar(value);
            }
        }
        #region 与服务器交互解析处理
        /// <summary>
        /// Acknowledges the server's ID assignment with a one-byte payload holding the client type,
        /// using the assigned ID as source and 0 as destination.
        /// </summary>
        private void ParseClientSourceID(CommunicateProtocol protocol, SocketState state)
        {
            byte[] datas = new byte[1];
            datas[0] = (byte)state.CType;
            protocol.InitDataStream(protocol.SourceID, 0, SendDataType.ClientSourceID, 0, datas);
            SyncBufferSend(state, protocol.Stream);
        }

        /// <summary>
        /// 解析设备连接状态
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="state"></param>
        private void ParseDeviceConnectStatus(CommunicateProtocol protocol, SocketState state)
        {
            // At least 5 data bytes are required because Datas[4] is echoed back; shorter packets
            // are dropped without a reply.
            if (protocol.Datas == null || protocol.Datas.Length < 5)
            {
                return;
            }
            UInt16 vid = 0, pid = 0;

            protocol.ParseVidPid(ref vid, ref pid);

            // Opens the device using the parsed VID and PID, replacing any earlier instance.
            _usbHidCommunicate = new UsbHidCommunicate(vid, pid);
            bool isConnect = _usbHidCommunicate.ConnectDevice();
            if (!isConnect)
            {
                // The failure text goes into state.OutputMsg for later failure reports, and
                // dropping the device reference makes ParseWriterDataStream fail device commands.
                state.OutputMsg = "烧写器未连接，请连接烧写器！";
                _usbHidCommunicate = null;
            }
            else
            {
                _progBarValue += 10;
                OnUpdateProgressBar(_progBarValue, true);
            }
            // Reply payload: byte 0 is 1 or 0 for connected, byte 1 echoes the request's Datas[4].
            // The source and destination IDs are swapped so the reply goes back to the sender,
            // with command 1.
            byte[] datas = new byte[2];
            datas[0] = (byte)(isConnect ? 1 : 0);
            datas[1] = protocol.Datas[4];
            protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.DeviceConnectStatus, 1, datas);
            SyncBufferSend(state, protocol.Stream);
        }

        /// <summary>
        /// 客户端接收服务器的数据
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="state"></param>
        private void ParseRemoteWriterDataStream(CommunicateProtocol protocol, SocketState state)
        {
            // Handles results the remote writer sent back for commands this client issued; a
            // packet without data is ignored.
            if (protocol.Datas == null)
            {
                return;
            }
            // For image-info reads, a single zero byte means failure. Any other payload is the
            // image information, which the matching command formats into the log, and progress
            // then rises by 40.
            if (protocol.CmdType == (byte)TALDARENCommandType.ReadImageInfo1 ||
                protocol.CmdType == (byte)TALDARENCommandType.ReadImageInfo2)
            {
                if (protocol.DatasLen == 1 && protocol.Datas[0] == 0)
                {
                    // Only the first failure message is kept; a message recorded earlier, such as
                    // a device-status failure, is not overwritten.
                    if (string.IsNullOrEmpty(state.OutputMsg))
                    {
                        state.OutputMsg = string.Format("执行失败，命令类型：{0}",
                            ((USBHid.Core.TALDARENCommandType)protocol.CmdType).ToString());
                    }
                    return;
                }
                //启动命令读取成功信息及镜像文件信息
                CommandBase command = null;

                if (protocol.CmdType == (byte)TALDARENCommandType.ReadImageInfo1)
                {
                    command = new CommandReadImageInfo1(TALDARENCommandType.ReadImageInfo1);
                }
                else
                {
                    command = new CommandReadImageInfo2(TALDARENCommandType.ReadImageInfo2);
                }
                StringBuilder sb = new StringBuilder();
                command.PrintLogInfo(protocol.Datas, sb);
                OnWriteLog(sb.ToString());

                _progBarValue += 40;
                OnUpdateProgressBar(_progBarValue, true);
                return;
            }
            else if (protocol.CmdType == (byte)TALDARENCommandType.WriteImageInfo ||
                protocol.CmdType == (byte)TALDARENCommandType.WriteImageInfoEx)
            {
                // WriteImageInfo and WriteImageInfoEx start a new operation, so progress and the
                // recorded failure message are reset.
                _progBarValue = 0;
                state.OutputMsg = string.Empty;
                return;
            }
            else if (protocol.CmdType == (byte)TALDARENCommandType.WriteWithLogicCodePos)
            {
                // Completion marker: success when no failure was recorded since the operation
                // started, in which case progress goes to 100 without the limit.
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    OnWriteLog("写入指定烧录位信息完毕");
                    _progBarValue = 100;
                    OnUpdateProgressBar(_progBarValue);
                }
                else
                {
                    OnWriteLog(state.OutputMsg);
                    OnWriteLog("写入指定烧录位信息失败");
                }
                return;
            }
            else if (protocol.CmdType == (byte)TALDARENCommandType.ReadWithLogicCodePos)
            {
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    OnWriteLog("读取指定烧录位信息完毕");
                    _progBarValue = 100;
                    OnUpdateProgressBar(_progBarValue);
                }
                else
                {
                    OnWriteLog(state.OutputMsg);
                    OnWriteLog("读取指定烧录位信息失败");
                }
                return;
            }
            // Any other command counts as successful when Datas[0] is 1 and adds 3 with the limit;
            // for example, ten such replies add 30. Otherwise the failure is recorded once.
            if (protocol.Datas.Length > 0 && protocol.Datas[0] == 1)
            {
                _progBarValue += 3;
                OnUpdateProgressBar(_progBarValue, true);
            }
            else
            {
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    state.OutputMsg = string.Format("执行失败，命令类型：{0}",
                        ((USBHid.Core.TALDARENCommandType)protocol.CmdType).ToString());
                }
            }
        }
        /// <summary>
        /// 本地烧写端烧写
        /// 写镜像、写序列码、强制写、读镜像信息1、2
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="state"></param>
        private bool ParseWriterDataStream(CommunicateProtocol protocol, SocketState state)
        {
            // Executes a command received from the server on the local USB device and sends the
            // result back as RemoteWriterData. Start and end markers do not touch the device and
            // leave isSucceeded true; device commands fail when no device is open.
            bool isSucceeded = true;
            // Default progress step for single-exchange device commands.
            int incValue = 10;
            StringBuilder sb = new StringBuilder();
            TALDARENCommandType cmdType = (TALDARENCommandType)protocol.CmdType;
            // The command object parses the device replies and decides whether the reply carries
            // its own data.
            CommandBase command = CommandFactory.CreatCommand(cmdType);
            if (cmdType == TALDARENCommandType.WriteImageInfo)
            {
                OnWriteLog("写入指定烧录位信息...");
                _progBarValue = 0;
                state.OutputMsg = string.Empty;
                OnUpdateProgressBar(_progBarValue, true);
            }
            else if (cmdType == TALDARENCommandType.WriteWithLogicCodePos)
            {
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    OnWriteLog("写入指定烧录位信息完毕");
                    _progBarValue = 100;
                    OnUpdateProgressBar(_progBarValue);
                }
                else
                {
                    OnWriteLog(state.OutputMsg);
                    OnWriteLog("写入指定烧录位信息失败");
                }
            }
            else if (cmdType == TALDARENCommandType.WriteImageInfoEx)
            {
                OnWriteLog("读取指定烧录位信息...");
                _progBarValue = 0;
                state.OutputMsg = string.Empty;
                OnUpdateProgressBar(_progBarValue, false);
            }
            else if (cmdType == TALDARENCommandType.ReadWithLogicCodePos)
            {
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    OnWriteLog("读取指定烧录位信息完毕");
                    _progBarValue = 100;
                    OnUpdateProgressBar(_progBarValue, false);
                }
                else
                {
                    OnWriteLog(state.OutputMsg);
                    OnWriteLog("读取指定烧录位信息失败");
                }
            }
            else if (_usbHidCommunicate != null)
            {
                // Device commands run only once a device has been opened through a
                // DeviceConnectStatus packet; otherwise the command fails at the final else.
                if (command is CommandWriteVerifyData)
                {
                    UInt32 totalCount = 0;
                    CommandWriteVerifyData cwvd = (CommandWriteVerifyData)command;
                    // The progress step is divided over large payloads. For example, DatasLen of
                    // three times MAX_TCP_SEND_DATA_LEN gives 10 / 3 = 3, and anything below the
                    // maximum gives 5.
                    if (protocol.DatasLen >= MAX_TCP_SEND_DATA_LEN)
                    {
                        incValue = 10 / (int)(protocol.DatasLen / MAX_TCP_SEND_DATA_LEN);
                    }
                    else
                    {
                        incValue = 5;
                    }
                    cwvd.SetDatasLen(protocol.DatasLen, protocol.Datas);
                    // The loop ends once totalCount, advanced by GetOutputData through its ref
                    // argument, reaches DatasLen. Each chunk is exchanged with the device, and the
                    // first reply that fails to parse stops the loop.
                    while (protocol.DatasLen > totalCount)
                    {
                        byte[] datasOut = cwvd.GetOutputData(ref totalCount);
                        byte[] datasIn = _usbHidCommunicate.Communicate(datasOut);
                        if (!command.ParseInputData(null, datasIn, sb))
                        {
                            isSucceeded = false;
                            break;
                        }
                    }
                    // Added once per packet, even when a chunk failed.
                    _progBarValue += incValue;
                    OnUpdateProgressBar(_progBarValue, true);
                }
                else
                {
                    // Other commands forward the packet data to the device unchanged in a single
                    // exchange, and progress rises only on success.
                    byte[] datasIn = _usbHidCommunicate.Communicate(protocol.Datas);
                    if (!command.ParseInputData(null, datasIn, sb))
                    {
                        isSucceeded = false;
                    }
                    else
                    {
                        _progBarValue += incValue;
                        OnUpdateProgressBar(_progBarValue, true);
                    }
                }
            }
            else
            {
                isSucceeded = false;
            }
            // On success, image-info commands return the command's own Datas and all others return
            // the byte 1; failure returns 0. The IDs are swapped in both cases so the reply
            // reaches the sender.
            byte[] resultDatas = new byte[1];
            if (isSucceeded)
            {
                if (command is CommandReadImageInfo1)
                {
                    CommandReadImageInfo1 c = (CommandReadImageInfo1)command;
                    //启动命令读取成功信息及镜像文件信息
                    protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.RemoteWriterData, protocol.CmdType, c.Datas);
                }
                else if (command is CommandReadImageInfo2)
                {
                    CommandReadImageInfo2 c = (CommandReadImageInfo2)command;
                    //启动命令读取成功信息及镜像文件信息
                    protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.RemoteWriterData, protocol.CmdType, c.Datas);
                }
                else
                {
                    resultDatas[0] = 1;
                    protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.RemoteWriterData, protocol.CmdType, resultDatas);
                }
            }
            else
            {
                resultDatas[0] = 0;
                protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.RemoteWriterData, protocol.CmdType, resultDatas);
                // Only the first failure message of the operation is kept.
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    state.OutputMsg = string.Format("执行失败，命令类型：{0}", cmdType.ToString());
                }
            }
            // The reply is sent before the device log text is written, so the remote side gets the
            // result first.
            SyncBufferSend(state, protocol.Stream);
            if (sb.Length > 0)
            {
                OnWriteLog(sb.ToString());
            }
            return isSucceeded;
        }

        /// <summary>
        /// 处理协议数据包
        /// </summary>
        /// <param name="receivBuff"></param>
        /// <param name="state"></param>
        public override void ProcessProtocolPackage(byte[] receivBuff, SocketState state)
        {
            // Packets that fail to parse are dropped silently; unknown data types fall through the
            // default case.
            CommunicateProtocol protocol = new CommunicateProtocol();

            if (!protocol.Parse(receivBuff))
            {
                return;
            }
            switch (protocol.DataType)
            {
                // The server's ID assignment is stored, shown to listeners and acknowledged with
                // this client's type.
                case SendDataType.ClientSourceID:
                    state.SourceID = (UInt32)protocol.SourceID;
                    OnInitClientID(protocol.SourceID);
                    ParseClientSourceID(protocol, state);
                    break;
                case SendDataType.WriterToServerHeartBeat://客户端与服务器端的心跳包
                    // A heartbeat with SourceID 0 while a destination is bound is treated as the
                    // bound peer being gone, so the binding is cleared locally.
                    if (state.DestID != 0 && protocol.SourceID == 0)
                    {
                        OnWriteLog("烧写异常: 远程绑定的客户端已断开!");
                        OnUpdateProgressBar(0);
                        state.DestID = 0;//客户端需要解绑绑定的ID
                        if (UpdateBindState != null)
                        {
                            UpdateBindState(false);
                        }
                    }
                    break;
                case SendDataType.DeviceConnectStatus:
                    // A remote writer opens its device and replies; a local writer only records a
                    // failure when the peer reports byte 0. Both add 2 to progress.
                    if (state.CType == ClientType.RemoteWriterClient)
                    {
                        ParseDeviceConnectStatus(protocol, state);
                    }
                    else if (state.CType == ClientType.LocalWriterClient)
                    {
                        if (protocol.Datas != null && protocol.Datas.Length > 0 && protocol.Datas[0] == 0)
                        {
                            state.OutputMsg = "远程客户端烧写器未连接！";
                        }
                    }
                    _progBarValue += 2;
                    OnUpdateProgressBar(_progBarValue, true);
                    break;
                case SendDataType.WriterData:
                    ParseWriterDataStream(protocol, state);
                    break;
                case SendDataType.RemoteWriterData:
                    ParseRemoteWriterDataStream(protocol, state);
                    break;
                case SendDataType.DestClientDisconnect:
                    OnWriteLog("烧写异常: 远程绑定的客户端已断开!");
                    OnUpdateProgressBar(0);
                    state.DestID = 0;//客户端需要解绑绑定的ID
                    if (UpdateBindState != null)
                    {
                        UpdateBindState(false);
                    }
                    break;
                case SendDataType.BindRemoteClient:
                    // A reply with no data is ignored. Byte 1 binds to the sender's ID; any other
                    // value reports the binding as refused.
                    if (protocol.Datas != null && protocol.Datas.Length > 0)
                    {
                        if (protocol.Datas[0] == 1)
                        {
                            state.DestID = (UInt32)protocol.SourceID;
                            OnWriteLog("远程烧写端ID绑定成功!");
                            if (UpdateBindState != null)
                                UpdateBindState(true);
                        }
                        else
                        {
                            OnWriteLog("该ID已被绑定或断开，请重新选择!");
                            if (UpdateBindState != null)
                                UpdateBindState(false);
                        }
                    }
                    break;
                case SendDataType.UnbindRemoteClient:
                    // Unbinding is applied without checking the payload.
                    state.DestID = 0;
                    OnWriteLog("远程烧写端ID解绑成功!");
                    if (UpdateBindState != null)
                    {
                        UpdateBindState(false);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 心跳包线程
        /// <summary>
        /// Clears the stop flag first and uses a background thread, so the heartbeat does not keep
        /// the process alive.
        /// </summary>
        private void StartHeartBeatThread()
        {
            _isEndHeartBeat = false;
            Thread heartBeatThread = new Thread(new ThreadStart(SendHeartBeatDatas));
            heartBeatThread.IsBackground = true;
            heartBeatThread.Start();
        }

        /// <summary>
        /// 每隔40秒发送一次包给服务器端，维持心跳
        /// </summary>
        private void SendHeartBeatDatas()
        {
            // _state is already set here because the thread is only started after a successful
            // connect.
            if (!_state.WorkSocket.Connected)
            {
                return;
            }
            Thread.Sleep(10 * 1000);

            try
            {
                CommunicateProtocol protocol;
                byte[] datas;
                while (true)
                {
                    if (_isEndHeartBeat)
                    {
                        break;
                    }
                    protocol = new CommunicateProtocol();
                    datas = new byte[1];
                    datas[0] = 0;

                    protocol.InitDataStream(_state.SourceID, _state.DestID, SendDataType.WriterToServerHeartBeat, 0, datas);
                    // The lock serializes heartbeat sends with any other code that locks on this
                    // instance.
                    lock (this)
                    {
                        // SyncBufferSend handles its own exceptions; a dead connection ends this
                        // loop through the _isEndHeartBeat flag that SetConnection sets, which is
                        // seen after the next 40 s sleep.
                        SyncBufferSend(_state, protocol.Stream);
                    }
                    Thread.Sleep(40 * 1000);
                }
            }
            catch (SocketException sx)
            {
                OnWriteLog(sx.Message);
                SetConnection(false, _state);
                if (UpdateBindState != null)
                {
                    UpdateBindState(false);
                }
                Logger.Instance.WriteException(sx);
            }
            catch (Exception ex)
            {
                OnExceptionRaised(null, new EventArgCollection.ExceptionEventArgs { Exp = ex });
                Logger.Instance.WriteException(ex);
            }
        }
        #endregion
    }
}
