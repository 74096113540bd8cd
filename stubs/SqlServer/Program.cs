// Stand-in for SQL Server (SQL Server cannot run on this Linux/Mono machine): the program.
// Usage: SqlServerStandIn.exe [--port 1433] [--data hpldb.sqlite] [--schema path/HPLDB.sql]
// Listens for TDS on 127.0.0.1:port (one thread per connection) and answers the SQL Server
// Browser request for instance HPLSQLSRV on UDP 127.0.0.1:1434; data live in a SQLite file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        const string Instance = "HPLSQLSRV";

        static int Main(string[] args)
        {
            int port = 1433;
            string data = "hpldb.sqlite";
            string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/HPLDB.sql");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--schema") schema = args[i + 1];
                else { Console.Error.WriteLine("usage: SqlServerStandIn.exe [--port 1433] [--data hpldb.sqlite] [--schema HPLDB.sql]"); return 2; }
            }
            data = Path.GetFullPath(data);
            SqlEngine engine;
            TcpListener listener;
            try
            {
                engine = new SqlEngine(data, Path.GetFullPath(schema));
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SQL Server stand-in: " + e.Message);
                return 1;
            }
            new Thread(() => Browser(port)) { IsBackground = true }.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", instance " + Instance + ", data " + data);
            Console.Out.Flush();
            int spid = 51;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var conn = new TdsConnection(client, engine, spid++);
                new Thread(conn.Run) { IsBackground = true }.Start();
            }
        }

        // SQL Server Browser (SSRP): request 0x04 + instance name + 0x00 (also 0x02/0x03: all
        // instances); reply 0x05, u16 length, "ServerName;...;tcp;<port>;;".
        static void Browser(int port)
        {
            UdpClient udp;
            try { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434)); }
            catch (Exception e)
            {
                Console.Error.WriteLine("SQL Server stand-in: no Browser on UDP 1434 (" + e.Message + "); use Data Source=127.0.0.1," + port);
                return;
            }
            string text = "ServerName;" + Environment.MachineName + ";InstanceName;" + Instance + ";IsClustered;No;Version;12.0.2000.8;tcp;" + port + ";;";
            byte[] body = Encoding.ASCII.GetBytes(text);
            byte[] reply = new byte[3 + body.Length];
            reply[0] = 0x05; reply[1] = (byte)body.Length; reply[2] = (byte)(body.Length >> 8);
            Buffer.BlockCopy(body, 0, reply, 3, body.Length);
            while (true)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] req = udp.Receive(ref from);
                    if (req.Length == 0) continue;
                    string name = Encoding.ASCII.GetString(req, 1, req.Length - 1).TrimEnd('\0');
                    bool match = req[0] == 0x04 && name.Equals(Instance, StringComparison.OrdinalIgnoreCase);
                    if (match || req[0] == 0x02 || req[0] == 0x03) udp.Send(reply, reply.Length, from);
                }
                catch (SocketException) { } // e.g. ICMP port unreachable from an earlier reply
            }
        }
    }
}
