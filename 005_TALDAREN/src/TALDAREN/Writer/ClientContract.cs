/*
 * Connects a writer window to a socket server and runs read and write jobs on a remote device
 * through that connection. The constructor builds the socket client from the window's server
 * address and routes the client's events back into the window, so status, log, bind-state and
 * progress changes reach the UI through the handlers below. Read and write requests first check
 * the connection and client ID on the caller's thread. They then run a fixed sequence of commands
 * on a pool thread. Each command is built by CommandFactory for the current McuType, framed by a
 * shared CommunicateProtocol and sent synchronously, with a short pause after it.
 */
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;
using System.Threading;

namespace TALDAREN.Writer
{
    public class ClientContract
    {
        private ISocketClient _client = null;
        private FrmClient _window = null;

        /// <summary>
        /// Passed to CommandFactory in every ExecuteCommand call, so it is read when each step
        /// runs, not when the job is queued.
        /// </summary>
        private McuSeriesType _mcuType;
        public McuSeriesType McuType { get { return _mcuType; } set { _mcuType = value; } }

        public ClientContract(FrmClient win, ClientType ctype)
        {
            _window = win;

            // IPAddress.Parse throws a FormatException when the window's ServerIP is not a valid
            // address, so no client is created.
            var remoteEP = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(_window.ServerIP),
                                                            _window.ServerPort);

            _client = new SocketClient(remoteEP, ctype);
            _client.ExceptionEventRaised += OnExceptionRaised;
            _client.SocketEventRaised += OnSocketEventRaised;
            _client.InitClientID += OnInitClientID;
            _client.UpdateConnectStatus += OnUpdateConnctStatus;
            _client.WriteLog += OnWriteLog;
            _client.UpdateBindState += UpdateBindState;
            // Progress updates go straight to the window without a null check, unlike most
            // handlers below.
            _client.UpdateProgressBar += _window.UpdateProgressBar;
        }

        /// <summary>
        /// Connects on a new thread so the caller is not blocked, then reports the result to the
        /// window from that thread.
        /// </summary>
        public void SyncConnectToServer()
        {
            Thread thread = new Thread(() =>
            {
                bool isConnected = _client.SyncConnect();
                _window.UpdateConnctStatus(isConnected);
            });

            // Copies the caller's culture so that text produced on the worker thread uses the same
            // culture as the caller.
            thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;

            thread.Start();
        }

        public void ShutDown()
        {
            _client.ShutDown();
        }

        public void SyncSendData(byte[] datas)
        {
            // Sends the bytes exactly as given, with no CommunicateProtocol framing.
            _client.SyncBufferSend(_client.GetState(), datas);
        }

        /// <summary>
        /// Returns true only when the socket was connected and the bind frame was handed to
        /// SyncBufferSend; the result of that send is not checked.
        /// </summary>
        public bool BindRemoteClient(uint remoteID)
        {
            CommunicateProtocol p = new CommunicateProtocol();
            SocketState s = _client.GetState();

            if (!s.WorkSocket.Connected)
            {
                _window.OnMessageReceive(WriterStrings.OutputError0);
                return false;
            }

            // Bind frame: our SourceID as sender, remoteID as target, command byte 0 and no body.
            p.InitDataStream(s.SourceID, remoteID, SendDataType.SendBindClient, 0x0, null);
            _client.SyncBufferSend(s, p.Stream);
            return true;
        }

        public bool UnbindRemoteClient()
        {
            CommunicateProtocol p = new CommunicateProtocol();
            SocketState s = _client.GetState();

            if (!s.WorkSocket.Connected)
            {
                _window.OnMessageReceive(WriterStrings.OutputError0);
                return false;
            }

            // Unlike binding, the target here is the DestID already held in the socket state.
            p.InitDataStream(s.SourceID, s.DestID, SendDataType.SendUnBindClient, 0x0, null);
            _client.SyncBufferSend(s, p.Stream);

            return true;
        }

        /// <summary>
        /// Runs the read sequence in the background after two checks: an unconnected socket stops
        /// with OutputError0, and a SourceID of 0 stops with OutputError1.
        /// </summary>
        public void SyncExecuteRead()
        {
            _window.UpdateProgressBar(0);
            SocketState s = _client.GetState();
            if (!s.WorkSocket.Connected)
            {
                _window.OnMessageReceive(WriterStrings.OutputError0);
                return;
            }
            if (s.SourceID == 0)
            {
                _window.OnMessageReceive(WriterStrings.OutputError1);
                return;
            }

            //新开一个线程执行读取操作
            ThreadPool.QueueUserWorkItem( a=>
                {
                    _window.OnMessageReceive(WriterStrings.OutputReadMethodInfo);
                    // Blocks this pool thread until every read step has been sent;
                    // SetRunningState(true) runs only after that.
                    ExecuteRead();
                    _window.SetRunningState(true);
                });
        }

        /// <summary>
        /// Same checks and threading as SyncExecuteRead, but runs the write sequence.
        /// </summary>
        public void SyncExecuteWrite()
        {
            _window.UpdateProgressBar(0);
            SocketState s = _client.GetState();
            if (!s.WorkSocket.Connected)
            {
                _window.OnMessageReceive(WriterStrings.OutputError0);
                return;
            }
            if (s.SourceID == 0)
            {
                _window.OnMessageReceive(WriterStrings.OutputError1);
                return;
            }

            //新开一个线程执行写入操作
            ThreadPool.QueueUserWorkItem(a =>
            {
                _window.OnMessageReceive(WriterStrings.OutputWriteMethodInfo);
                ExecuteWrite();
                _window.SetRunningState(true);
            });
        }

        /// <summary>
        /// Sends the write steps in this fixed order. The step results are not checked, so every
        /// step is attempted and the method always returns true.
        /// </summary>
        private bool ExecuteWrite()
        {
            // One protocol object is reused; InitDataStream rebuilds its Stream before each frame.
            CommunicateProtocol p = new CommunicateProtocol();

            ExecuteCommand(p, TALDARENCommandType.ResetUsbDevice, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.CheckConnect, SendDataType.DefaultSendCommand);//默认命令
            ExecuteCommand(p, TALDARENCommandType.ImageInfoSet1, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.ImageInfoSet2, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.WriteData, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.DataRW0, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.DataRW2, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.DataRW1, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.RcodeSet, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.EndCommand, SendDataType.SendCustomRequest);//自定义请求命令

            return true;
        }

        /// <summary>
        /// Read sequence: start, connection check, two image-info reads, then BootEnd, all through
        /// ExecuteCommand.
        /// </summary>
        private bool ExecuteRead()
        {
            CommunicateProtocol p = new CommunicateProtocol();

            ExecuteCommand(p, TALDARENCommandType.StartCommand, SendDataType.SendCustomRequest);
            ExecuteCommand(p, TALDARENCommandType.CheckConnect, SendDataType.DefaultSendCommand);//默认命令
            ExecuteCommand(p, TALDARENCommandType.ImageInfoRead1, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.ImageInfoRead2, SendDataType.SendCustomRequest);//自定义请求命令
            ExecuteCommand(p, TALDARENCommandType.BootEnd, SendDataType.SendCustomRequest);//自定义请求命令

            return true;
        }

        /// <summary>
        /// Builds the command and sends it in one frame or, for data-writing commands, in several
        /// chunks. A send that returns 0 resets the progress bar and returns false at once, so the
        /// remaining chunks are skipped.
        /// </summary>
        private bool ExecuteCommand(CommunicateProtocol protocol, TALDARENCommandType cmdType, SendDataType dataType)
        {
            CommandBase cmd = CommandFactory.CreatCommand(cmdType, _mcuType);

            SocketState s = _client.GetState();

            // WriteData and the three DataRW types all map to CommandWriteData in the factory, so
            // each of them takes this chunked path.
            if (cmd is CommandWriteData)
            {
                CommandWriteData c = cmd as CommandWriteData;
                byte sendIndex = 0;
                //迭代将所有数据分包发送
                for (int len = 0; (c.DatasLen - len) > 0; )
                {
                    int tarLen = c.DatasLen - len > SocketBase.MAX_TCP_SEND_DATA_LEN ?
                                                     SocketBase.MAX_TCP_SEND_DATA_LEN : c.DatasLen - len;
                    // sendIndex is passed by ref, starting at 0, so the command can keep its own
                    // position across chunks.
                    byte[] outputDatas = c.GetTCPOutputData(tarLen, ref sendIndex);

                    len += tarLen;

                    // The command type's byte value is the frame's command byte; every chunk goes
                    // from SourceID to DestID.
                    protocol.InitDataStream(s.SourceID, s.DestID, dataType, (byte)cmdType, outputDatas);

                    if (_client.SyncBufferSend(s, protocol.Stream) == 0)
                    {
                        _window.UpdateProgressBar(0);
                        return false;
                    }
                }

                Thread.Sleep(500);//增加短暂延时，确保客户端全部写入完毕
            }
            else
            {
                // Commands that are not CommandWriteData send their whole GetOutputData packet in
                // one frame.
                byte[] outputDatas = cmd.GetOutputData();
                protocol.InitDataStream(s.SourceID, s.DestID, dataType, (byte)cmdType, outputDatas);

                if (_client.SyncBufferSend(s, protocol.Stream) == 0)
                {
                    _window.UpdateProgressBar(0);
                    return false;
                }

                Thread.Sleep(100);//增加短暂延时，确保客户端全部写入完毕
            }

            return true;
        }

        #region Private Methods

        private void OnExceptionRaised(object sender, TALDAREN.Socket.Core.EventArgCollection.ExceptionEventArgs e)
        {
            if (_window != null)
            {
                _window.OnMessageReceive(e.Exp.Message);
            }
        }

        private void OnSocketEventRaised(object sender, TALDAREN.Socket.Core.EventArgCollection.SocketEventArgs e)
        {
            if (_window != null)
            {
                _window.OnMessageReceive(e.Msg);
            }
        }

        private void OnInitClientID(uint srcID)
        {
            if (_window != null)
            {
                _window.InitClientID(srcID);
            }
        }

        /// <summary>
        /// On disconnect the progress bar is reset before the window's connection status is
        /// updated; this handler does not check _window for null.
        /// </summary>
        private void OnUpdateConnctStatus(bool isConnected)
        {
            if (!isConnected)
            {
                _window.UpdateProgressBar(0);
            }
            _window.UpdateConnctStatus(isConnected);
        }

        private void OnWriteLog(string log)
        {
            if (_window != null)
            {
                _window.OnMessageReceive(log);
            }
        }

        private void UpdateBindState(bool isBind)
        {
            _window.SetBtnBindState(isBind);
        }
        #endregion
    }
}
