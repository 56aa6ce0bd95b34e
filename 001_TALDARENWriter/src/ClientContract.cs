/*
 * Connects the FrmClient window to a socket client and runs writer command sequences over it. The
 * constructor builds the server endpoint from the window's ServerIP and ServerPort and subscribes
 * to every client event, and each handler forwards its event to the window. The public operations
 * read the shared SocketState and check that it is connected, and some also check that a source ID
 * has been assigned. They then frame data with CommunicateProtocol and send it with
 * SyncBufferSend. Read and write run on the thread pool as fixed chains of commands, each built
 * for McuType, so McuType must be set before either is started.
 */
using System.Threading;
using System.Net;
using TALDAREN.Socket.Core;
using TALDAREN.USBHid.Core;
using DelegateCollection = TALDAREN.Socket.Core.DelegateCollection;

namespace TALDAREN.Writer
{
    public class ClientContract
    {
        private ISocketClient _client;
        private FrmClient _window;
        /// <summary>
        /// Set through McuType and passed to CommandFactory for every command that ExecuteCommand
        /// creates, so it decides which device's parameters and data go into the frames.
        /// </summary>
        private McuSeriesType _mcuType;
        public McuSeriesType McuType
        {
            get { return _mcuType; }
            set { _mcuType = value; }
        }

        /// <summary>
        /// ServerIP is parsed with IPAddress.Parse, so the window must hold a valid address string
        /// when this constructor runs, or it throws before any event is subscribed.
        /// </summary>
        public ClientContract(FrmClient win, ClientType ctype)
        {
            this._window = win;
            IPEndPoint realEndPoint = new IPEndPoint(IPAddress.Parse(_window.ServerIP), _window.ServerPort);
            this._client = new SocketClient(realEndPoint, ctype);
            this._client.ExceptionEventRaised += OnExceptionRaised;
            this._client.SocketEventRaised += OnSocketEventRaised;
            this._client.InitClientID += new DelegateCollection.InitClientIDHandler(OnInitClientID);
            this._client.UpdateConnectStatus += new DelegateCollection.UpdateConnectStatusHandler(OnUpdateConnctStatus);
            this._client.WriteLog += new DelegateCollection.WriteLogHandler(OnWriteLog);
            this._client.UpdateBindState += new DelegateCollection.UpdateBindStateHandler(UpdateBindState);
            this._client.UpdateProgressBar += new DelegateCollection.UpdateProgressBarHandler(UpdateProgressBar);
        }

        public void UpdateProgressBar(int value)
        {
            _window.OnUpdateProgressBar(value);
        }

        /// <summary>
        /// The blocking SyncConnect call runs on a new thread, so this method returns at once and
        /// the result reaches the window later through UpdateConnctStatus.
        /// </summary>
        public void SyncConnectToServer()
        {
            Thread thread = new Thread(delegate()
            {
                bool result = _client.SyncConnect();
                _window.UpdateConnctStatus(result);
            });
            thread.Start();
        }

        public void ShutDown()
        {
            this._client.ShutDown();
        }

        /// <summary>
        /// Sends the bytes exactly as given, with no protocol framing and no connection check,
        /// unlike the bind and execute methods.
        /// </summary>
        public void SyncSendData(byte[] datas)
        {
            SocketState socketState = _client.GetState();
            this._client.SyncBufferSend(socketState, datas);
        }

        /// <summary>
        /// Returns false only when the socket is not connected. True means only that the frame was
        /// passed to SyncBufferSend, not that the remote side accepted the bind.
        /// </summary>
        public bool BindRemoteClient(uint remoteID)
        {
            CommunicateProtocol cProtocol = new CommunicateProtocol();
            SocketState socketState = _client.GetState();
            if (!socketState.WorkSocket.Connected)
            {
                _window.OnMessageReceive("请检查是否已连接服务器！");
                return false;
            }

            // The source is this client's assigned ID and the destination is the requested remote
            // ID. The command byte is 0 and there is no body.
            cProtocol.InitDataStream(socketState.SourceID, remoteID, SendDataType.BindRemoteClient, 0, null);
            this._client.SyncBufferSend(socketState, cProtocol.Stream);
            return true;
        }

        public bool UnbindRemoteClient()
        {
            CommunicateProtocol cProtocol = new CommunicateProtocol();
            SocketState socketState = _client.GetState();
            if (!socketState.WorkSocket.Connected)
            {
                _window.OnMessageReceive("请检查是否已连接服务器！");
                return false;
            }
            // The target is the DestID currently held in the socket state, so no remote ID is
            // needed here.
            cProtocol.InitDataStream(socketState.SourceID, socketState.DestID, SendDataType.UnbindRemoteClient, 0, null);
            this._client.SyncBufferSend(socketState, cProtocol.Stream);
            return true;
        }

        /// <summary>
        /// Resets the progress bar and runs the same two checks as SyncExecuteWrite, then queues
        /// ExecuteRead. A SourceID of 0 is treated as "no ID from the server yet", and nothing is
        /// queued.
        /// </summary>
        public void SyncExecuteRead()
        {
            _window.OnUpdateProgressBar(0);
            SocketState socketState = _client.GetState();
            if (!socketState.WorkSocket.Connected)
            {
                _window.OnMessageReceive("请检查是否已连接服务器！");
                return;
            }
            if (0 == socketState.SourceID)
            {
                _window.OnMessageReceive("ID获取失败，请重新登录服务器获取ID！");
                return;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(obj =>
            {
                _window.OnMessageReceive("读取指定烧录位信息...");
                this.ExecuteRead();
                // Called after ExecuteRead has returned, on the worker thread.
                _window.SetRunningState(true);
            }));
        }

        public void SyncExecuteWrite()
        {
            _window.OnUpdateProgressBar(0);
            SocketState socketState = _client.GetState();
            if (!socketState.WorkSocket.Connected)
            {
                _window.OnMessageReceive("请检查是否已连接服务器！");
                return;
            }
            if (0 == socketState.SourceID)
            {
                _window.OnMessageReceive("ID获取失败，请重新登录服务器获取ID！");
                return;
            }
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(obj =>
            {
                _window.OnMessageReceive("写入指定烧录位信息...");
                this.ExecuteWrite();
                _window.SetRunningState(true);
            }));
        }

        /// <summary>
        /// Sends the write commands in a fixed order: open, MCU type, erase, verify, ROM, config,
        /// EEPROM, lock, reset, finish. A single protocol object is reused, because ExecuteCommand
        /// re-initialises its stream before each send.
        /// </summary>
        private bool ExecuteWrite()
        {
            CommunicateProtocol cProtocol = new CommunicateProtocol();
            this.ExecuteCommand(cProtocol, TALDARENCommandType.OPEN_WRITE, SendDataType.WriterData);
            //写入McuType
            this.ExecuteCommand(cProtocol, TALDARENCommandType.WRITE_TYPE, SendDataType.DeviceConnectStatus);
            //擦除测试
            this.ExecuteCommand(cProtocol, TALDARENCommandType.ERASE_DATA, SendDataType.WriterData);
            //校验测试
            this.ExecuteCommand(cProtocol, TALDARENCommandType.VERIFY_DATA, SendDataType.WriterData);
            this.ExecuteCommand(cProtocol, TALDARENCommandType.WRITE_ROM, SendDataType.WriterData);
            this.ExecuteCommand(cProtocol, TALDARENCommandType.WRITE_CONFIG, SendDataType.WriterData);
            this.ExecuteCommand(cProtocol, TALDARENCommandType.WRITE_EEPROM, SendDataType.WriterData);
            this.ExecuteCommand(cProtocol, TALDARENCommandType.WRITE_LOCK, SendDataType.WriterData);
            //重启
            this.ExecuteCommand(cProtocol, TALDARENCommandType.WRITE_RESET, SendDataType.WriterData);
            this.ExecuteCommand(cProtocol, TALDARENCommandType.WRITE_FINISH, SendDataType.WriterData);
            return true;
        }

        /// <summary>
        /// The read order is: MCU ID, MCU type, ROM, config, then READ_FINISH to end the read.
        /// </summary>
        private bool ExecuteRead()
        {
            CommunicateProtocol cProtocol = new CommunicateProtocol();
            //读取MCU编号
            this.ExecuteCommand(cProtocol, TALDARENCommandType.READ_MCU_ID, SendDataType.WriterData);
            //写入McuType
            this.ExecuteCommand(cProtocol, TALDARENCommandType.WRITE_TYPE, SendDataType.DeviceConnectStatus);
            //读Rom
            this.ExecuteCommand(cProtocol, TALDARENCommandType.READ_ROM, SendDataType.WriterData);
            //读Config
            this.ExecuteCommand(cProtocol, TALDARENCommandType.READ_CONFIG, SendDataType.WriterData);
            //恢复MCU开始位
            this.ExecuteCommand(cProtocol, TALDARENCommandType.READ_FINISH, SendDataType.WriterData);
            return true;
        }

        /// <summary>
        /// Returns false as soon as any send reports 0 bytes, and resets the progress bar when that
        /// happens. Returns true once everything was handed to the socket.
        /// </summary>
        private bool ExecuteCommand(CommunicateProtocol protocol, TALDARENCommandType cmdType, SendDataType dataType)
        {
            CommandBase cmdBase = CommandFactory.CreatCommand(cmdType, _mcuType, null);
            SocketState socketState = _client.GetState();
            // Bulk-data commands are split into TCP-sized chunks. For example, with a limit of
            // 1024 and a DatasLen of 2500, three frames of 1024, 1024 and 452 bytes are sent. With
            // a DatasLen of 0, nothing is sent and only the pause runs.
            if (cmdBase is CommandWriteData)
            {
                CommandWriteData writeData = (CommandWriteData)cmdBase;
                int offset = 0;
                int len = 0;
                byte msgNumber = 0;
                while (writeData.DatasLen > offset)
                {
                    len = writeData.DatasLen - offset > SocketBase.MAX_TCP_SEND_DATA_LEN ? SocketBase.MAX_TCP_SEND_DATA_LEN : writeData.DatasLen - offset;
                    // msgNumber is passed by ref, so GetTCPOutputData can number successive chunks
                    // of the same command.
                    byte[] datas = writeData.GetTCPOutputData(len, ref msgNumber);
                    offset += len;
                    // The command type is sent as the command byte of the frame, so the cast needs
                    // each TALDARENCommandType value to fit in a byte.
                    protocol.InitDataStream(socketState.SourceID, socketState.DestID, dataType, (byte)cmdType, datas);
                    if (0 == this._client.SyncBufferSend(socketState, protocol.Stream))
                    {
                        _window.OnUpdateProgressBar(0);
                        return false;
                    }
                }
                // Pauses after a bulk command before the next command is sent. Single-frame
                // commands get a shorter pause.
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                byte[] datas = cmdBase.GetOutputData();
                protocol.InitDataStream(socketState.SourceID, socketState.DestID, dataType, (byte)cmdType, datas);
                if (0 == this._client.SyncBufferSend(socketState, protocol.Stream))
                {
                    _window.OnUpdateProgressBar(0);
                    return false;
                }
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }

        private void OnExceptionRaised(object sender, TALDAREN.Socket.Core.EventArgCollection.ExceptionEventArgs e)
        {
            if (null != _window)
            {
                this._window.OnMessageReceive(e.Exp.Message);
            }
        }

        private void OnSocketEventRaised(object sender, TALDAREN.Socket.Core.EventArgCollection.SocketEventArgs e)
        {
            if (null != _window)
            {
                this._window.OnMessageReceive(e.Msg);
            }
        }

        private void OnInitClientID(uint srcID)
        {
            if (null != _window)
            {
                this._window.InitClientID(srcID);
            }
        }

        /// <summary>
        /// On a disconnect the progress bar goes back to 0 before the window is told the new state.
        /// </summary>
        private void OnUpdateConnctStatus(bool isConnected)
        {
            if (!isConnected)
            {
                this.UpdateProgressBar(0);
            }
            this._window.UpdateConnctStatus(isConnected);
        }

        private void OnWriteLog(string log)
        {
            if (null != _window)
            {
                this._window.OnMessageReceive(log);
            }
        }

        private void UpdateBindState(bool isBind)
        {
            this._window.SetBtnBindState(isBind);
        }
    }
}
