using System;
using System.Net;
using TALDAREN.Socket.Core;

namespace TALDAREN.Socket.ServerHost
{
    /// <summary>
    /// 启动远程烧写中转服务器：SocketServerHost.exe [IP] [端口]，默认 127.0.0.1 8000
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1"), args.Length > 1 ? int.Parse(args[1]) : 8000);
            SocketServer server = new SocketServer(point);
            server.WriteLog += msg => Console.WriteLine(msg);
            server.SocketEventRaised += (s, e) => Console.WriteLine("{0} {1} {2}", e.ClientID, e.ClientName, e.Msg);
            server.ExceptionEventRaised += (s, e) => Console.WriteLine(e.Exp.Message);
            Console.WriteLine(point);
            // 监听循环一直阻塞，直到绑定或监听失败
            server.AsyncConnect();
        }
    }
}
