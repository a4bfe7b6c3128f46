// Stand-in for the telnet shell library that WiFi.cs uses: a small telnet server on this machine's loopback
// that serves one client at a time, asks for a login, then hands each command line, split into words, to
// the registered commands.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WIFI
{
    public class IntegratedSocket
    {
        private readonly int _port;
        private TcpListener _listener;

        // The host is where the board listens; the stand-in's network is the loopback.
        public IntegratedSocket(string host, int port) => _port = port;

        internal TcpClient Accept()
        {
            if (_listener == null)
            {
                _listener = new TcpListener(IPAddress.Loopback, _port);
                _listener.Start();
            }
            return _listener.AcceptTcpClient();
        }
    }

    public class TelnetServer
    {
        internal Stream Stream;

        // The third flag asks for an unbuffered write; every write is unbuffered here.
        public void Print(string text, bool noNewLine, bool dontBuffer)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(noNewLine ? text : text + "\r\n");
            Stream.Write(bytes, 0, bytes.Length);
        }

        // A line without the telnet option bytes; null once the client has left.
        internal string ReadLine()
        {
            var line = new StringBuilder();
            int b;
            while ((b = Stream.ReadByte()) >= 0)
            {
                if (b == 255)
                {
                    b = Stream.ReadByte();
                    if (b == 250)
                        while (b >= 0 && b != 240) b = Stream.ReadByte();
                    else if (b >= 251)
                        Stream.ReadByte();
                }
                else if (b == '\n')
                    return line.ToString();
                else if (b != '\r' && b != 0)
                    line.Append((char)b);
            }
            return null;
        }
    }

    public class ShellCore
    {
        public delegate void ConnectionStateChange(ShellCore Shell, string RemoteAddress, DateTime Time);
        public delegate void CommandReceived(ShellCore Shell, string[] Arguments, ref bool SuccessFull);

        public event ConnectionStateChange OnDisconnected;
        public event CommandReceived OnCommandReceived;

        private readonly IntegratedSocket _socket;
        internal Auth Auth;

        public ShellCore(IntegratedSocket socket) => _socket = socket;

        public TelnetServer TelnetServer { get; } = new TelnetServer();

        public void Start() => new Thread(Serve) { IsBackground = true }.Start();

        private void Serve()
        {
            TcpClient client = _socket.Accept();
            string remote = client.Client.RemoteEndPoint.ToString();
            TelnetServer.Stream = client.GetStream();
            try
            {
                TelnetServer.Print("Username: ", true, false);
                string user = TelnetServer.ReadLine();
                TelnetServer.Print("Password: ", true, false);
                string password = TelnetServer.ReadLine();
                if (Auth.Authorize(this, user, password, remote))
                    RunCommands();
            }
            catch (IOException)
            {
            }
            client.Close();
            OnDisconnected?.Invoke(this, remote, DateTime.Now);
        }

        private void RunCommands()
        {
            string line;
            TelnetServer.Print("> ", true, false);
            while ((line = TelnetServer.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    bool done = false;
                    try
                    {
                        OnCommandReceived?.Invoke(this, words, ref done);
                        if (!done)
                            TelnetServer.Print("Unknown command: " + words[0], false, false);
                    }
                    catch (Exception e) when (e is not IOException)
                    {
                        TelnetServer.Print("Error: " + e.Message, false, false);
                    }
                }
                TelnetServer.Print("> ", true, false);
            }
        }
    }

    public class Auth
    {
        public delegate bool IsAuthorized(ShellCore Shell, string Username, string Password, string RemoteAddress);

        public event IsAuthorized OnAuthorize;

        public Auth(ShellCore shell) => shell.Auth = this;

        internal bool Authorize(ShellCore shell, string user, string password, string remote) =>
            user != null && password != null && OnAuthorize != null && OnAuthorize(shell, user, password, remote);
    }
}
