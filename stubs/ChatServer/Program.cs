// STAND-IN: the chat server that the client talks to can't be had, so this small server speaks
// the client's line protocol (shared/PROTOCOL.md, read off src/Client/CL.cs and its callers) on
// this machine, with all its state in memory. It is no copy of the real server.
//
//   dotnet run --project stubs/ChatServer -- --admin-password PASSWORD [--port 1986] [--auto-login]
using System.Net;
using System.Net.Sockets;

namespace ChatServer;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 1986;
        string adminPassword = null;
        bool autoLogin = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--admin-password": adminPassword = args[++i]; break;
                case "--auto-login": autoLogin = true; break;
                default:
                    Console.Error.WriteLine("unknown option " + args[i]);
                    return 2;
            }
        }
        if (string.IsNullOrEmpty(adminPassword))
        {
            Console.Error.WriteLine("usage: ChatServer --admin-password PASSWORD [--port N] [--auto-login]");
            return 2;
        }

        Server server = new Server(adminPassword, autoLogin, port);
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("chat server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Session session = new Session(server, client);
            server.Connected(session);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }
}
