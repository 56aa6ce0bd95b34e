/*
 * Connects as a TCP client to a fixed server endpoint, keeps one SocketState for the live
 * connection, and runs an asynchronous receive loop that rebuilds frames and dispatches them by
 * data type. Writer command frames are forwarded to a USB HID device and answered over the same
 * socket. Replies to commands this client issued only update the log, OutputMsg and a running
 * progress value. Connection, binding and client-ID changes are reported through events, and a
 * background thread sends heartbeat frames while the connection lasts. SyncConnect or
 * SyncConnectToServer must run first, because the receive loop, the heartbeat thread and every
 * send rely on the state that the connect callback builds.
 */
using TALDAREN.USBHid.Core;
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TALDAREN.Socket.Core
{
    /// <summary>
    /// Client side of the socket protocol for one connection at a time. _state is replaced on every
    /// connect attempt and reassigned by each receive callback.
    /// </summary>
    public class SocketClient : SocketBase, ISocketClient, ISocket, IDisposable
    {
        /// <summary>
        /// Blocks SyncConnectToServer until AsyncConnectCallback finishes. The callback sets it in
        /// a finally block, so the wait ends on both success and failure.
        /// </summary>
        public ManualResetEvent ConnectDone = new ManualResetEvent(false);
        /// <summary>
        /// Copied into the state on connect and sent in the ClientSourceID reply. It decides
        /// whether a DeviceConnectStatus frame opens a local USB device or only records a remote
        /// failure.
        /// </summary>
        private ClientType _clientType;
        private SocketState _state;
        private IPEndPoint _serverEndPoint;
        /// <summary>
        /// Running progress shared by all handlers. Start commands reset it to 0, steps add 2, 3,
        /// 10 or 40, and finish commands set it to 100. The value itself is never clamped; only the
        /// displayed value is.
        /// </summary>
        private int _progBarValue;
        /// <summary>
        /// Stop flag for the heartbeat loop. SetConnection and ShutDown set it,
        /// StartHeartBeatThread clears it, and the loop reads it only at the top of each cycle.
        /// </summary>
        private bool _isEndHeartBeat;
        /// <summary>
        /// Opened when a DeviceConnectStatus request arrives and set back to null if the device
        /// fails to open. While it is null, ParseWriterDataStream fails every device command.
        /// </summary>
        private UsbHidCommunicate _usbHidCommunicate;
        public ManualResetEvent RecvDone = new ManualResetEvent(false);
        public ManualResetEvent SendDone = new ManualResetEvent(false);

        /// <summary>
        /// Applied to the socket in AsyncConnectCallback. Socket timeouts govern only synchronous
        /// calls, so this one limits the Send in SyncBufferSend and not the asynchronous receive
        /// loop.
        /// </summary>
        private int _sendTimeOutMS = 30000;

        private int _recvTimeOutMS = 60000;

        /// <summary>
        /// Holds the bytes of a frame that is split across several receives. It is cleared whenever
        /// a new frame header arrives and appended to otherwise.
        /// </summary>
        private ByteBuffer _recvBuffer = ByteBuffer.Allocate(10240);

        public event DelegateCollection.InitClientIDHandler InitClientID;

        public event DelegateCollection.UpdateConnectStatusHandler UpdateConnectStatus;

        public event DelegateCollection.UpdateProgressBarHandler UpdateProgressBar;

        public event DelegateCollection.UpdateBindStateHandler UpdateBindState;

        /// <summary>
        /// Only stores the endpoint and the client type; no socket exists until SyncConnectToServer
        /// runs.
        /// </summary>
        public SocketClient(IPEndPoint point, ClientType clientType)
        {
            _serverEndPoint = point;
            _clientType = clientType;
        }

        /// <summary>
        /// Sends synchronously on the state's socket and returns the byte count from Socket.Send,
        /// or 0 for an empty buffer, a closed connection or any exception. A SocketException, or a
        /// socket already found disconnected, tears the connection down and clears the bind state.
        /// Any other exception is only logged and leaves the connection up.
        /// </summary>
        public override int SyncBufferSend(SocketState state, byte[] bytes)
        {
            if (bytes.Length == 0)
            {
                return 0;
            }
            System.Net.Sockets.Socket workSocket = state.WorkSocket;
            int num = 0;
            try
            {
                if (!workSocket.Connected)
                {
                    SetConnection(false, state);
                    OnUpdateConnectStatus(false);
                    if (UpdateBindState != null)
                    {
                        UpdateBindState(false);
                    }
                    OnWriteLog(SocketStrings.ClientAndServer);
                    return 0;
                }
                num = workSocket.Send(bytes, bytes.Length, SocketFlags.None);
            }
            catch (SocketException ex)
            {
                OnWriteLog(ex.Message);
                SetConnection(false, state);
                OnUpdateConnectStatus(false);
                if (UpdateBindState != null)
                {
                    UpdateBindState(false);
                }
                Logger.Instance.WriteException(ex);
            }
            catch (Exception ex2)
            {
                OnWriteLog(ex2.Message);
                Logger.Instance.WriteException(ex2);
            }
            return num;
        }

        public void OnInitClientID(uint id)
        {
            if (InitClientID != null)
            {
                InitClientID(id);
            }
        }

        /// <summary>
        /// Blocks the caller until the connect callback has run. Success is judged by the socket's
        /// Connected flag, not by any value the callback returns.
        /// </summary>
        public bool SyncConnectToServer()
        {
            System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            ConnectDone.Reset();
            socket.BeginConnect(_serverEndPoint, AsyncConnectCallback, socket);
            // Waits with no timeout; only the callback's finally block releases it.
            ConnectDone.WaitOne();
            bool flag = socket != null && socket.Connected;
            if (!flag)
            {
                OnWriteLog(SocketStrings.ConnectionServerFailed);
                return flag;
            }
            // The heartbeat thread starts only after a successful connect, because it reads
            // _state.WorkSocket at once.
            StartHeartBeatThread();
            return flag;
        }

        /// <summary>
        /// Runs once the connect completes. A fresh SocketState is created before EndConnect, so a
        /// failed attempt still leaves a non-null _state with no socket. SetConnection then raises
        /// only the status event for that state.
        /// </summary>
        public void AsyncConnectCallback(IAsyncResult ar)
        {
            _state = new SocketState();
            try
            {
                System.Net.Sockets.Socket socket = (System.Net.Sockets.Socket)ar.AsyncState;
                socket.EndConnect(ar);
                _state.WorkSocket = socket;
                socket.SendTimeout = _sendTimeOutMS;
                socket.ReceiveTimeout = _recvTimeOutMS;
                OnWriteLog(SocketStrings.ConnectionSuccessful);
                // Must be true before BeginReceive, because AsyncReceiveCallBack returns without
                // reading while it is false.
                _state.IsRecvThreadAlive = true;
                _state.CType = _clientType;
                // Both IDs start at 0. The server assigns SourceID through a ClientSourceID frame,
                // and DestID is set only when a bind succeeds.
                _state.DestID = 0u;
                _state.SourceID = 0u;
                SetConnection(true, _state);
                // Starts the receive loop; each callback re-arms this same call with the whole
                // 10240-byte buffer.
                socket.BeginReceive(_state.Buffer, 0, 10240, SocketFlags.None, AsyncReceiveCallBack, _state);
            }
            catch (SocketException ex)
            {
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs
                {
                    Msg = ex.Message
                });
                SetConnection(false, _state);
                Logger.Instance.WriteException(ex);
            }
            catch (Exception ex2)
            {
                OnExceptionRaised(null, new EventArgCollection.ExceptionEventArgs
                {
                    Exp = ex2
                });
                Logger.Instance.WriteException(ex2);
            }
            finally
            {
                ConnectDone.Set();
            }
        }

        /// <summary>
        /// Returns null before the first connect attempt.
        /// </summary>
        public SocketState GetState()
        {
            return _state;
        }

        public bool SyncConnect()
        {
            return SyncConnectToServer();
        }

        /// <summary>
        /// Dispose closes the socket before the heartbeat stop flag is set. Subscribers are then
        /// told the client ID is 0.
        /// </summary>
        public void ShutDown()
        {
            OnWriteLog(SocketStrings.Disconnecting);
            Dispose();
            _isEndHeartBeat = true;
            OnInitClientID(0u);
        }

        public void Dispose()
        {
            try
            {
                // _state stays null until a connect attempt creates it.
                if (_state?.WorkSocket != null && _state.WorkSocket.Connected)
                {
                    _state.WorkSocket.Shutdown(SocketShutdown.Both);
                    // Clearing the flag before Close lets the pending receive callback, which
                    // completes when the socket closes, return at its first check instead of
                    // reporting an error.
                    _state.IsRecvThreadAlive = false;
                    _state.WorkSocket.Close();
                }
                OnWriteLog(SocketStrings.Disconnected0);
            }
            catch (SocketException ex)
            {
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs
                {
                    Msg = ex.Message
                });
                Logger.Instance.WriteException(ex);
            }
            catch (Exception ex2)
            {
                OnExceptionRaised(this, new EventArgCollection.ExceptionEventArgs
                {
                    Exp = ex2
                });
                Logger.Instance.WriteException(ex2);
            }
        }

        /// <summary>
        /// Always raises the connect status event, including for true. Teardown runs only for a
        /// disconnect on a state that has a socket, so a state left by a failed connect only
        /// triggers the event.
        /// </summary>
        public override void SetConnection(bool isConnected, SocketState state)
        {
            OnUpdateConnectStatus(isConnected);
            if (!isConnected && state.WorkSocket != null)
            {
                // Stops the receive loop and the heartbeat and reports client ID 0 before the
                // socket is closed.
                state.IsRecvThreadAlive = false;
                _isEndHeartBeat = true;
                OnInitClientID(0u);
                try
                {
                    // A socket that already reports disconnected is not shut down again, which
                    // matters because several error paths can call this for the same connection.
                    if (state.WorkSocket.Connected)
                    {
                        state.WorkSocket.Shutdown(SocketShutdown.Both);
                        state.WorkSocket.Close();
                    }
                }
                catch (SocketException ex)
                {
                    OnSocketEventRaised(null, new EventArgCollection.SocketEventArgs
                    {
                        Msg = ex.Message
                    });
                    Logger.Instance.WriteException(ex);
                }
                catch (Exception ex2)
                {
                    OnExceptionRaised(null, new EventArgCollection.ExceptionEventArgs
                    {
                        Exp = ex2
                    });
                    Logger.Instance.WriteException(ex2);
                }
            }
        }

        /// <summary>
        /// Handles one completed receive: it reassembles frames, dispatches complete ones, then
        /// re-arms itself. A read of 0 bytes means the peer closed the connection. That case, or
        /// any exception, ends the loop by tearing the connection down and resetting the progress
        /// display.
        /// </summary>
        public override void AsyncReceiveCallBack(IAsyncResult ar)
        {
            // Takes the state passed to BeginReceive, which is then the state used by the
            // heartbeat and by later sends.
            _state = (SocketState)ar.AsyncState;
            if (!_state.IsRecvThreadAlive)
            {
                return;
            }
            try
            {
                System.Net.Sockets.Socket workSocket = _state.WorkSocket;
                int num = workSocket.EndReceive(ar);
                if (num > 0)
                {
                    CommunicateProtocol communicateProtocol = new CommunicateProtocol();
                    if (communicateProtocol.CheckHeaderPrefix(_state.Buffer))
                    {
                        // The expected frame length is the declared data length plus a fixed 17
                        // bytes. For a declared length of 100 the frame is 117 bytes. Exactly 117
                        // bytes go straight to ProcessProtocolPackage. 60 bytes are buffered to
                        // wait for the rest. 200 bytes are buffered and passed to
                        // UnpackingDataStream with 117 as the frame length.
                        int num2 = (int)communicateProtocol.ParseDatasLen(_state.Buffer) + 17;
                        if (num == num2)
                        {
                            // Copies the data out of the receive buffer, because the next
                            // BeginReceive overwrites that buffer.
                            byte[] array = new byte[num];
                            Array.Copy(_state.Buffer, 0, array, 0, num);
                            ProcessProtocolPackage(array, _state);
                        }
                        else if (num < num2)
                        {
                            // A header starts a new frame, so any leftover partial data is dropped
                            // before these bytes are stored.
                            _recvBuffer.Clear();
                            _recvBuffer.WriteBytes(_state.Buffer, 0, num);
                            _recvBuffer.MarkWriterIndex();
                        }
                        else if (num > num2)
                        {
                            _recvBuffer.Clear();
                            _recvBuffer.WriteBytes(_state.Buffer, 0, num);
                            _recvBuffer.MarkWriterIndex();
                            UnpackingDataStream(num2, _state, _recvBuffer);
                        }
                    }
                    else
                    {
                        // Bytes without a header prefix are treated as the continuation of the
                        // buffered frame and appended to it.
                        _recvBuffer.WriteBytes(_state.Buffer, 0, num);
                        _recvBuffer.MarkWriterIndex();
                        // The frame length is parsed again from the start of the accumulated
                        // buffer once its Buf array is longer than 17 bytes.
                        if (_recvBuffer.Buf.Length > 17)
                        {
                            int num2 = (int)communicateProtocol.ParseDatasLen(_recvBuffer.Buf) + 17;
                            UnpackingDataStream(num2, _state, _recvBuffer);
                        }
                    }
                    // Re-armed only after the data has been handled, so frames are processed one
                    // at a time in arrival order.
                    workSocket.BeginReceive(_state.Buffer, 0, 10240, SocketFlags.None, AsyncReceiveCallBack, _state);
                }
                else
                {
                    // EndReceive returned 0, meaning the remote side closed the connection.
                    OnWriteLog(SocketStrings.AbnormalConnection);
                    OnUpdateProgressBar(0, false);
                    SetConnection(false, _state);
                }
            }
            catch (SocketException ex)
            {
                OnSocketEventRaised(this, new EventArgCollection.SocketEventArgs
                {
                    Msg = ex.Message
                });
                OnUpdateProgressBar(0, false);
                SetConnection(false, _state);
                if (UpdateBindState != null)
                {
                    UpdateBindState(false);
                }
                Logger.Instance.WriteException(ex);
            }
            catch (Exception ex)
            {
                OnExceptionRaised(this, new EventArgCollection.ExceptionEventArgs
                {
                    Exp = ex
                });
                OnUpdateProgressBar(0, false);
                SetConnection(false, _state);
                if (UpdateBindState != null)
                {
                    UpdateBindState(false);
                }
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
        /// Caps only the displayed value. With isLimited, anything above 90 shows as 95, so 92 and
        /// 140 both display 95. Only a call with isLimited false can show 100.
        /// </summary>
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

        /// <summary>
        /// Answers the server's ID assignment with one byte holding this client's type, sent from
        /// the assigned SourceID to destination 0.
        /// </summary>
        private void ParseClientSourceID(CommunicateProtocol protocol, SocketState state)
        {
            byte[] data = new byte[1]
            {
                (byte)state.CType
            };
            protocol.InitDataStream(protocol.SourceID, 0u, SendDataType.ClientSourceID, 0, data);
            SyncBufferSend(state, protocol.Stream);
        }

        /// <summary>
        /// Runs on a remote writer client. It reads vid and pid through ParseVidPid, tries to open
        /// that USB HID device, and replies with two bytes: 1 or 0 for the result, then the
        /// request's fifth data byte echoed back. Requests with fewer than 5 data bytes get no
        /// reply at all.
        /// </summary>
        private void ParseDeviceConnectStatus(CommunicateProtocol protocol, SocketState state)
        {
            if (protocol.Datas == null || protocol.Datas.Length < 5)
            {
                return;
            }
            ushort vid = 0;
            ushort pid = 0;
            protocol.ParseVidPid(ref vid, ref pid);
            _usbHidCommunicate = new UsbHidCommunicate(vid, pid);
            bool iSConnected = _usbHidCommunicate.ConnectDevice();
            if (!iSConnected)
            {
                // Kept in OutputMsg so that a later finish command logs this failure instead of
                // success.
                state.OutputMsg = SocketStrings.BurnersNotConnected;
                _usbHidCommunicate = null;
            }
            else
            {
                _progBarValue += 10;
                OnUpdateProgressBar(_progBarValue, true);
            }
            byte[] data = new byte[2]
            {
                (byte)(iSConnected ? 1 : 0),
                protocol.Datas[4]
            };
            // The request's destination and source IDs are passed in reverse order, which matches
            // the source-then-destination order the heartbeat uses.
            protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.DeviceConnectStatus, 1, data);
            SyncBufferSend(state, protocol.Stream);
        }

        /// <summary>
        /// Runs on the side that issued writer commands and handles the replies. It changes only
        /// the log, OutputMsg and the progress value, and sends nothing back. OutputMsg keeps the
        /// first failure: it is written only when empty, cleared by codes 255 and 253, and read by
        /// codes 254 and 252 to choose between the success and failure log lines.
        /// </summary>
        private void ParseRemoteWriterDataStream(CommunicateProtocol protocol, SocketState state)
        {
            if (protocol.Datas == null)
            {
                return;
            }
            if (protocol.CmdType == 17 || protocol.CmdType == 18)
            {
                // A one-byte reply of 0 is the failure form that ParseWriterDataStream sends. Any
                // other reply to code 17 or 18 is treated as image info data and printed.
                if (protocol.DatasLen == 1 && protocol.Datas[0] == 0)
                {
                    if (string.IsNullOrEmpty(state.OutputMsg))
                    {
                        state.OutputMsg = $"{((TALDARENCommandType)protocol.CmdType).ToString()}：{SocketStrings.ExecutionFailed}";
                    }
                }
                else
                {
                    CommandBase commandBase = null;
                    // Code 17 selects CommandReadImageInfo1 and code 18 selects
                    // CommandReadImageInfo2; the printed data comes straight from the reply.
                    commandBase = ((protocol.CmdType == 17) ? new CommandReadImageInfo1(TALDARENCommandType.ReadImageInfo1) : ((CommandBase)new CommandReadImageInfo2(TALDARENCommandType.ReadImageInfo2)));
                    StringBuilder stringBuilder = new StringBuilder();
                    commandBase.PrintLogInfo(protocol.Datas, stringBuilder);
                    OnWriteLog(stringBuilder.ToString());
                    _progBarValue += 40;
                    OnUpdateProgressBar(_progBarValue, true);
                }
            }
            else if (protocol.CmdType == 255 || protocol.CmdType == 253)
            {
                _progBarValue = 0;
                state.OutputMsg = string.Empty;
            }
            else if (protocol.CmdType == 254)
            {
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    OnWriteLog(SocketStrings.FinishedWriting);
                    _progBarValue = 100;
                    OnUpdateProgressBar(_progBarValue, false);
                }
                else
                {
                    OnWriteLog(state.OutputMsg);
                    OnWriteLog(SocketStrings.FailedWriteFail);
                }
            }
            else if (protocol.CmdType == 252)
            {
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    OnWriteLog(SocketStrings.SpecifiedBurning);
                    _progBarValue = 100;
                    OnUpdateProgressBar(_progBarValue, false);
                }
                else
                {
                    OnWriteLog(state.OutputMsg);
                    OnWriteLog(SocketStrings.SpecifiedBurningFail);
                }
            }
            else if (protocol.Datas[0] == 1)
            {
                _progBarValue += 3;
                OnUpdateProgressBar(_progBarValue, true);
            }
            else if (string.IsNullOrEmpty(state.OutputMsg))
            {
                state.OutputMsg = $"{((TALDARENCommandType)protocol.CmdType).ToString()}：{SocketStrings.ExecutionFailed}";
            }
        }

        /// <summary>
        /// Runs on the writer side that holds the USB device. The four control commands only log
        /// and reset or finish progress; every other command is sent to the device and its reply is
        /// parsed. Each call sends one reply frame that echoes the command code. For the two
        /// read-info commands the reply carries the image info data; otherwise it is one byte, 1
        /// for success or 0 for failure. Returns false when the device is missing or a device reply
        /// fails to parse.
        /// </summary>
        private bool ParseWriterDataStream(CommunicateProtocol protocol, SocketState state)
        {
            bool result = true;
            // Default progress step for a single device exchange; split writes replace it.
            int progBarPercent = 10;
            StringBuilder stringBuilder = new StringBuilder();
            TALDARENCommandType cmdType = (TALDARENCommandType)protocol.CmdType;
            CommandBase commandBase = CommandFactory.CreatCommand(cmdType);
            if (cmdType == TALDARENCommandType.WriteImage)
            {
                OnWriteLog(SocketStrings.WriteSpecifiedBurning);
                _progBarValue = 0;
                state.OutputMsg = string.Empty;
                OnUpdateProgressBar(_progBarValue, true);
            }
            else if (cmdType == TALDARENCommandType.WriteFinish)
            {
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    OnWriteLog(SocketStrings.FinishedWriting);
                    _progBarValue = 100;
                    OnUpdateProgressBar(_progBarValue, false);
                }
                else
                {
                    OnWriteLog(state.OutputMsg);
                    OnWriteLog(SocketStrings.FailedWriteFail);
                }
            }
            else if (cmdType == TALDARENCommandType.SetWriteFile)
            {
                OnWriteLog(SocketStrings.SpecifiedBurningInfo);
                _progBarValue = 0;
                state.OutputMsg = string.Empty;
                OnUpdateProgressBar(_progBarValue, false);
            }
            else if (cmdType == TALDARENCommandType.WriteSelected)
            {
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    OnWriteLog(SocketStrings.SpecifiedBurning);
                    _progBarValue = 100;
                    OnUpdateProgressBar(_progBarValue, false);
                }
                else
                {
                    OnWriteLog(state.OutputMsg);
                    OnWriteLog(SocketStrings.SpecifiedBurningFail);
                }
            }
            else if (_usbHidCommunicate != null)
            {
                if (commandBase is CommandWriteVerifyData)
                {
                    uint step = 0u;
                    CommandWriteVerifyData commandWriteVerifyData = (CommandWriteVerifyData)commandBase;
                    // Large writes get a smaller step so the total stays near 10 points. With
                    // integer division, a length four times the limit gives 10 / 4 = 2, and eleven
                    // times or more gives 0.
                    if (protocol.DatasLen >= MAX_TCP_SEND_DATA_LEN)
                    {
                        progBarPercent = 10 / ((int)protocol.DatasLen / MAX_TCP_SEND_DATA_LEN);
                    }
                    else
                    {
                        progBarPercent = 5;
                    }
                    // The command holds the whole payload, and GetOutputData advances step by
                    // reference. The loop therefore sends one chunk per device exchange until step
                    // reaches DatasLen, and the first chunk whose reply fails to parse stops it.
                    commandWriteVerifyData.SetDatasLen(protocol.DatasLen, protocol.Datas);
                    while (protocol.DatasLen > step)
                    {
                        byte[] outputData = commandWriteVerifyData.GetOutputData(ref step);
                        byte[] data = _usbHidCommunicate.Communicate(outputData);
                        if (!commandBase.ParseInputData(null, data, stringBuilder))
                        {
                            result = false;
                            break;
                        }
                    }
                    _progBarValue += progBarPercent;
                    OnUpdateProgressBar(_progBarValue, true);
                }
                else
                {
                    // Any other command sends its data unchanged in a single device exchange.
                    byte[] data = _usbHidCommunicate.Communicate(protocol.Datas);
                    if (!commandBase.ParseInputData(null, data, stringBuilder))
                    {
                        result = false;
                    }
                    else
                    {
                        _progBarValue += progBarPercent;
                        OnUpdateProgressBar(_progBarValue, true);
                    }
                }
            }
            else
            {
                result = false;
            }
            byte[] array = new byte[1];
            if (result)
            {
                if (commandBase is CommandReadImageInfo1)
                {
                    CommandReadImageInfo1 commandReadImageInfo = (CommandReadImageInfo1)commandBase;
                    protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.RemoteWriterData, protocol.CmdType, commandReadImageInfo.Datas);
                }
                else if (commandBase is CommandReadImageInfo2)
                {
                    CommandReadImageInfo2 commandReadImageInfo2 = (CommandReadImageInfo2)commandBase;
                    protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.RemoteWriterData, protocol.CmdType, commandReadImageInfo2.Datas);
                }
                else
                {
                    array[0] = 1;
                    protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.RemoteWriterData, protocol.CmdType, array);
                }
            }
            else
            {
                array[0] = 0;
                protocol.InitDataStream(protocol.DestID, protocol.SourceID, SendDataType.RemoteWriterData, protocol.CmdType, array);
                // Only the first failure message is kept, so the issuing side's finish log names
                // the earliest failing command.
                if (string.IsNullOrEmpty(state.OutputMsg))
                {
                    state.OutputMsg = $"{cmdType.ToString()}：{SocketStrings.ExecutionFailed}";
                }
            }
            // Sent on both the success and the failure path, before the parsed device text is
            // logged.
            SyncBufferSend(state, protocol.Stream);
            if (stringBuilder.Length > 0)
            {
                OnWriteLog(stringBuilder.ToString());
            }
            return result;
        }

        /// <summary>
        /// Parses one complete frame and dispatches it by data type. A frame that fails to parse,
        /// or whose type is not listed here, is dropped without a reply.
        /// </summary>
        public override void ProcessProtocolPackage(byte[] receivBuff, SocketState state)
        {
            CommunicateProtocol communicateProtocol = new CommunicateProtocol();
            if (communicateProtocol.Parse(receivBuff))
            {
                SendDataType dataType = communicateProtocol.DataType;
                if (dataType == SendDataType.ClientSourceID)
                {
                    // Stored so that later heartbeats are sent from the server-assigned ID.
                    state.SourceID = communicateProtocol.SourceID;
                    OnInitClientID(communicateProtocol.SourceID);
                    ParseClientSourceID(communicateProtocol, state);
                }
                else if (dataType == SendDataType.WriterToServerHeartBeat)
                {
                    // A heartbeat with SourceID 0 while bound is taken to mean the bound peer is
                    // gone, so the binding and progress are reset.
                    if (state.DestID != 0 && communicateProtocol.SourceID == 0)
                    {
                        OnWriteLog(SocketStrings.BurnWriteException);
                        OnUpdateProgressBar(0, false);
                        state.DestID = 0u;
                        if (UpdateBindState != null)
                        {
                            UpdateBindState(false);
                        }
                    }
                }
                else if (dataType == SendDataType.DeviceConnectStatus)
                {
                    // Only a remote writer client opens a device. A local writer client just
                    // records a 0 in the first data byte as a failure. Both cases add 2 progress
                    // points.
                    if (state.CType == ClientType.RemoteWriterClient)
                    {
                        ParseDeviceConnectStatus(communicateProtocol, state);
                    }
                    else if (state.CType == ClientType.LocalWriterClient && communicateProtocol.Datas != null && communicateProtocol.Datas.Length > 0 && communicateProtocol.Datas[0] == 0)
                    {
                        state.OutputMsg = SocketStrings.RemoteClientBurners;
                    }
                    _progBarValue += 2;
                    OnUpdateProgressBar(_progBarValue, true);
                }
                else if (dataType == SendDataType.WriterData)
                {
                    ParseWriterDataStream(communicateProtocol, state);
                }
                else if (dataType == SendDataType.RemoteWriterData)
                {
                    ParseRemoteWriterDataStream(communicateProtocol, state);
                }
                else if (dataType == SendDataType.DestClientDisconnect)
                {
                    OnWriteLog(SocketStrings.BurnWriteException);
                    OnUpdateProgressBar(0, false);
                    state.DestID = 0u;
                    if (UpdateBindState != null)
                    {
                        UpdateBindState(false);
                    }
                }
                else if (dataType == SendDataType.BindRemoteClient)
                {
                    if (communicateProtocol.Datas != null && communicateProtocol.Datas.Length > 0)
                    {
                        // The binding is kept only when the first data byte is 1. The sender's ID
                        // then becomes DestID, which later heartbeats are sent to.
                        if (communicateProtocol.Datas[0] == 1)
                        {
                            state.DestID = communicateProtocol.SourceID;
                            OnWriteLog(SocketStrings.BindingRemoteID);
                            if (UpdateBindState != null)
                            {
                                UpdateBindState(true);
                            }
                        }
                        else
                        {
                            OnWriteLog(SocketStrings.SelectBindingRemoteID);
                            if (UpdateBindState != null)
                            {
                                UpdateBindState(false);
                            }
                        }
                    }
                }
                else if (dataType == SendDataType.UnbindRemoteClient)
                {
                    state.DestID = 0u;
                    OnWriteLog(SocketStrings.RemoteBurningID);
                    if (UpdateBindState != null)
                    {
                        UpdateBindState(false);
                    }
                }
            }
        }

        /// <summary>
        /// A background thread, so it does not keep the process alive once the foreground threads
        /// end.
        /// </summary>
        private void StartHeartBeatThread()
        {
            _isEndHeartBeat = false;
            Thread thread = new Thread(SendHeartBeatDatas);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Sleeps 10 seconds before the first heartbeat and 40 seconds between heartbeats, each
        /// sent from SourceID to DestID with one zero data byte. The stop flag is read only after
        /// each sleep. A stop requested just after a send therefore takes effect up to 40 seconds
        /// later, and the thread then exits without sending again.
        /// </summary>
        private void SendHeartBeatDatas()
        {
            // Fixes this thread's culture to English, so culture-dependent text produced here,
            // such as exception messages logged from it, comes out in English.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en");
            // If the socket is already down when the thread starts, it ends without sending
            // anything.
            if (!_state.WorkSocket.Connected)
            {
                return;
            }
            Thread.Sleep(10000);
            try
            {
                while (true)
                {
                    if (_isEndHeartBeat)
                    {
                        break;
                    }
                    CommunicateProtocol communicateProtocol = new CommunicateProtocol();
                    byte[] data = new byte[1]
                    {
                        0
                    };
                    communicateProtocol.InitDataStream(_state.SourceID, _state.DestID, SendDataType.WriterToServerHeartBeat, 0, data);
                    lock (this)
                    {
                        SyncBufferSend(_state, communicateProtocol.Stream);
                    }
                    Thread.Sleep(40000);
                }
            }
            catch (SocketException ex)
            {
                OnWriteLog(ex.Message);
                SetConnection(false, _state);
                if (UpdateBindState != null)
                {
                    UpdateBindState(false);
                }
                Logger.Instance.WriteException(ex);
            }
            catch (Exception ex)
            {
                OnExceptionRaised(null, new EventArgCollection.ExceptionEventArgs
                {
                    Exp = ex
                });
                Logger.Instance.WriteException(ex);
            }
        }
    }
}
