/*
 * Unit tests for the socket layer. One test starts a SocketServer thread on a free loopback port,
 * connects a local and a remote client, and checks id assignment and binding. The other feeds a
 * byte buffer to UnpackingDataStream in two chunks and checks that a Collector receives three
 * whole, correctly parsed frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TALDAREN.Socket.Core;
using Xunit;

namespace TALDAREN.Tests
{
    public class SocketCoreTests
    {
        static IPEndPoint FreeLoopbackEndPoint()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var ep = (IPEndPoint)l.LocalEndpoint;
            l.Stop();
            return ep;
        }

        /// <summary>
        /// Returns only after a non-zero id arrives through InitClientID within 5 seconds. Zero
        /// notifications are ignored.
        /// </summary>
        static SocketClient Connect(IPEndPoint ep, ClientType type, out uint id)
        {
            var client = new SocketClient(ep, type);
            var got = new ManualResetEvent(false);
            uint clientId = 0;
            client.InitClientID += i => { if (i != 0) { clientId = i; got.Set(); } };
            Assert.True(client.SyncConnect());
            Assert.True(got.WaitOne(5000));
            id = clientId;
            return client;
        }

        /// <summary>
        /// Sends a BindRemoteClient frame and waits up to 5 seconds for UpdateBindState. With no
        /// answer, bound stays null and the result is false. The handler is removed afterward so
        /// repeated calls do not stack handlers.
        /// </summary>
        static bool Bind(SocketClient local, uint localId, uint destId)
        {
            bool? bound = null;
            var answered = new ManualResetEvent(false);
            TALDAREN.Socket.Core.DelegateCollection.UpdateBindStateHandler h = b => { bound = b; answered.Set(); };
            local.UpdateBindState += h;
            var p = new CommunicateProtocol();
            p.InitDataStream(localId, destId, SendDataType.BindRemoteClient, 0, null);
            local.SyncBufferSend(local.GetState(), p.Stream);
            answered.WaitOne(5000);
            local.UpdateBindState -= h;
            return bound == true;
        }

        [Fact]
        public void ServerGivesIdsAndLocalClientBindsToRemote()
        {
            var ep = FreeLoopbackEndPoint();
            var server = new SocketServer(ep);
            new Thread(server.AsyncConnect) { IsBackground = true }.Start();
            Thread.Sleep(300);
            var local = Connect(ep, ClientType.LocalWriterClient, out uint localId);
            var remote = Connect(ep, ClientType.RemoteWriterClient, out uint remoteId);
            // Ids are handed out in connect order starting at 1001.
            Assert.Equal(1001u, localId);
            Assert.Equal(1002u, remoteId);

            Assert.False(Bind(local, localId, 4711));   // unknown id: refused
            bool bound = false;
            // Retries the bind up to 20 times, 100 ms apart, so only a refusal on every attempt
            // fails the test.
            for (int i = 0; i < 20 && !bound; i++) { bound = Bind(local, localId, remoteId); if (!bound) Thread.Sleep(100); }
            Assert.True(bound);
            // A successful bind also records the remote id as the local state's DestID.
            Assert.Equal(remoteId, local.GetState().DestID);
            local.ShutDown();
            remote.ShutDown();
        }

        /// <summary>
        /// A SocketBase that ignores connection and receive callbacks. It parses each frame handed
        /// to ProcessProtocolPackage and keeps it in order, so tests can call UnpackingDataStream
        /// directly.
        /// </summary>
        class Collector : SocketBase
        {
            public readonly List<CommunicateProtocol> Frames = new List<CommunicateProtocol>();
            public override void SetConnection(bool p, SocketState state) { }
            public override void AsyncReceiveCallBack(IAsyncResult ar) { }
            public override void ProcessProtocolPackage(byte[] receivBuff, SocketState state)
            {
                var p = new CommunicateProtocol();
                Assert.True(p.Parse(receivBuff));
                Frames.Add(p);
            }
        }

        [Fact]
        public void JoinedAndSplitFramesAreReassembled()
        {
            // Payload byte i is i + cmd, so frame 3's last byte is 199 + 3 = 202.
            byte[] Frame(byte cmd, int len)
            {
                var p = new CommunicateProtocol();
                p.InitDataStream(1001, 1002, SendDataType.WriterData, cmd, Enumerable.Range(0, len).Select(i => (byte)(i + cmd)).ToArray());
                return p.Stream;
            }
            byte[] stream = Frame(1, 64).Concat(Frame(2, 3)).Concat(Frame(3, 200)).ToArray();
            var c = new Collector();
            var buf = ByteBuffer.Allocate(16);
            var proto = new CommunicateProtocol();

            buf.WriteBytes(stream, 0, 100);          // first frame and a part of the second
            buf.MarkWriterIndex();
            // The expected length is the buffered frame's length field plus 17. Only the complete
            // first frame is delivered; the partial second frame stays in the buffer.
            c.UnpackingDataStream((int)proto.ParseDatasLen(buf.Buf) + 17, null, buf);
            Assert.Single(c.Frames);

            buf.WriteBytes(stream, 100, stream.Length - 100);
            buf.MarkWriterIndex();
            // With the remaining bytes appended, the kept partial frame 2 and the whole frame 3
            // are completed and delivered.
            c.UnpackingDataStream((int)proto.ParseDatasLen(buf.Buf) + 17, null, buf);
            Assert.Equal(new byte[] { 1, 2, 3 }, c.Frames.Select(f => f.CmdType).ToArray());
            Assert.Equal(200u, c.Frames[2].DatasLen);
            Assert.Equal((byte)(199 + 3), c.Frames[2].Datas[199]);
            Assert.Equal(1002u, c.Frames[1].DestID);
        }
    }
}
