/*
 * Abstract base for socket endpoints that offers blocking send and receive helpers, restarts
 * asynchronous receives, splits buffered stream data into protocol packages and raises log and
 * socket events. Subclasses supply SetConnection and AsyncReceiveCallBack and override
 * ProcessProtocolPackage, which UnpackingDataStream calls once per complete package.
 * ContinueAsyncReceive starts BeginReceive into the state's buffer with AsyncReceiveCallBack as
 * the callback. Status messages go out through WriteLog, whose handlers are optional.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Socket.Core
{
    public abstract class SocketBase : ISocket
    {
        //传输限制
        public static readonly ushort MAX_TCP_SEND_DATA_LEN = 2048;

        public const uint InvalidClientId = 0;

        public const int MaxRetryNum = 5;

        public event EventHandler<EventArgCollection.SocketEventArgs> SocketEventRaised;

        public event EventHandler<EventArgCollection.ExceptionEventArgs> ExceptionEventRaised;

        public event DelegateCollection.WriteLogHandler WriteLog;

        /// <summary>
        /// Passes a fixed 12-byte option buffer to the socket's IOControl and requests no output
        /// buffer.
        /// </summary>
        public void SetHeartBeat(System.Net.Sockets.Socket socket)
        {
            byte[] lvalue = {0x01, 0, 0, 0, 0x20, 0x4e, 0, 0, 0x10, 0x27, 0, 0};
            socket.IOControl(-1744830460, lvalue, null);
        }
        
        /// <summary>
        /// The caller passes the length of the first package; each later length is read from the
        /// buffer and 17 is added. Example: with 50 bytes marked and a first length of 20, one
        /// package is read and handled, and the next length is read at offset 20. If that length is
        /// 40, only 30 bytes remain, so the loop stops. A length of zero or less also stops the
        /// loop.
        /// </summary>
        public void UnpackingDataStream(int realTotalLen, SocketState state,ByteBuffer byteBuffer)
        {
            var pointer = 0;
            int mLen = byteBuffer.GetMarkWriterIndex();
            while (pointer<mLen)
            {
                //足够分割
                if (realTotalLen <= 0 || (mLen-pointer)<realTotalLen )
                {
                    break;
                }
                byte[] protocolPackage = byteBuffer.ReadBytes(realTotalLen);//得到单个协议
                // The mark is set after every package, so a partial tail stays in the buffer for
                // the next call.
                byteBuffer.MarkReaderIndex();
                ProcessProtocolPackage(protocolPackage, state);//处理协议
                pointer = pointer + realTotalLen;
                realTotalLen = (int)CommunicateProtocol.GetDatasLen(byteBuffer.Buf, pointer) + 17;
            }
            // Drops the consumed bytes and keeps any incomplete package.
            byteBuffer.DiscardReadBytes();
        }

        public abstract void SetConnection(bool p,SocketState state);

        public virtual void ProcessProtocolPackage(byte[] receivBuff,SocketState state)
        {
            
        }

        public virtual int SyncBufferSend(SocketState state,byte[] bytes)
        {
            // An empty array returns 0 without checking the socket.
            if (bytes.Length == 0)
            {
                return 0;
            }
            var socket = state.WorkSocket;
            if (socket.Connected == false)
            {
                OnWriteLog($@"端口{(socket.LocalEndPoint as IPEndPoint).Port} <-> {(socket.RemoteEndPoint as IPEndPoint).Port}已断连，请重新连接！");
                return 0;
            }
            // Returns the count the socket reports as sent.
            return socket.Send(bytes, bytes.Length, SocketFlags.None);
        }

        public virtual byte[] SyncBufferReceive(SocketState state)
        {
            var socket = state.WorkSocket;
            var lvRecBuf = new byte[10240];

            if (socket.Connected == false)
            {
                OnWriteLog($@"端口{(socket.LocalEndPoint as IPEndPoint).Port} <-> {(socket.RemoteEndPoint as IPEndPoint).Port}已断连，请重新连接！");
                // Callers must handle null, which is distinct from the empty array returned when a
                // receive reads 0 bytes.
                return null;
            }
            var recLen = socket.Receive(lvRecBuf, 10240, SocketFlags.None);
            // Trims the 10240-byte scratch buffer to the bytes actually received.
            var resultBuf = new byte[recLen];
            Array.Copy(lvRecBuf, 0, resultBuf,0, recLen);
            return resultBuf;
        }

        public abstract void AsyncReceiveCallBack(IAsyncResult ar);


        /// <summary>
        ///     继续监听
        /// </summary>
        public virtual void ContinueAsyncReceive(SocketState state)
        {
            {
                // The flag stops a second BeginReceive from starting while one is still pending.
                if (!state.IsRecvThreadAlive)
                {
                    try
                    {
                        state.IsRecvThreadAlive = true;
                        state.WorkSocket.BeginReceive(state.Buffer, 0, 10240, SocketFlags.None,
                            AsyncReceiveCallBack, state);
                        OnWriteLog("继续监听");
                    }
                    catch (Exception ex)
                    {
                        //主动断连
                        SetConnection(false, state);
                        // The connection is marked closed before the exception is passed on to the
                        // caller.
                        throw ex;
                    }
                }
            }
        }

        //--for raise event
        public void OnSocketEventRaised(object sender, EventArgCollection.SocketEventArgs args)
        {
            SocketEventRaised?.Invoke(sender,args);
        }

        public void OnExceptionRaised(object sender, EventArgCollection.ExceptionEventArgs args)
        {
            ExceptionEventRaised?.Invoke(sender, args);
        }

        public void OnWriteLog(string msg)
        {
            WriteLog?.Invoke(msg);
        }
    }
}
