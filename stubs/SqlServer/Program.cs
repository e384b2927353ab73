// Stand-in for SQL Server (which these machines lack): a TDS server for 007's SQL helpers. It takes one SQL login,
// keeps master's catalog in --data DIR (Data/master.mdf) and keeps each database as a SQLite file at the name that
// CREATE DATABASE gives. Usage: mono SqlServerStandIn.exe [--port 1433] [--data DIR] [--user sa] [--password PW]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Parses the options, sets up the catalog and accepts TCP clients. Each client gets a session
    /// with a new spid, which is registered in Sessions and served on its own background thread
    /// until it disconnects.
    /// </summary>
    public static class Program
    {
        public const string Name = "SQLSTANDIN";
        public static string User = "sa", Password = "";
        /// <summary>One request at a time: the stand-in is a plain server, not a concurrent engine.</summary>
        public static readonly object Lock = new object();
        public static readonly ConcurrentDictionary<short, Session> Sessions = new ConcurrentDictionary<short, Session>();
        static int nextSpid = 51;

        public static int Main(string[] args)
        {
            int port = 1433;
            string data = "sqldata";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--user": User = args[i + 1]; break;
                    case "--password": Password = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            Catalog.Init(Path.GetFullPath(data));
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on port " + port + ", data in " + Catalog.Dir);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new Session(client, (short)Interlocked.Increment(ref nextSpid));
                Sessions[session.Spid] = session;
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: PRELOGIN, LOGIN7, then SQL batches and RPC requests.</summary>
    public partial class Session
    {
        public readonly short Spid;
        public string Login = "", Host = "", Db = "master", LoginDb = "master";
        readonly TcpClient client;
        readonly NetworkStream stream;
        int packetSize = 4096;

        public Session(TcpClient client, short spid)
        {
            this.client = client;
            Spid = spid;
            stream = client.GetStream();
        }

        public void Close() => client.Close();

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] data;
                while ((data = Read(out type, out status)) != null)
                {
                    var w = new TdsWriter();
                    bool end = false;
                    lock (Program.Lock)
                    {
                        // Only the current database is reset, whereas SQL Server's connection
                        // reset also clears other session state, such as settings and temporary
                        // tables.
                        if ((status & 8) != 0) Db = LoginDb;   // reset connection: a pooled connection taken again
                        switch (type)
                        {
                            case 0x12: w.Raw(PreLogin()); break;
                            case 0x10: end = !Login7(new TdsReader(data), w); break;
                            case 0x01:
                                var r = new TdsReader(data);
                                r.SkipAllHeaders();
                                Write(Run(r.Rest(), null), w, 0xFD, true);
                                break;
                            case 0x03: Rpc(new TdsReader(data), w); break;
                            case 0x06: w.Done(TdsWriter.Attention); break;
                            default: w.Done(0); break;   // transaction manager requests: no transactions here
                        }
                    }
                    foreach (byte[] p in w.Packets(packetSize)) stream.Write(p, 0, p.Length);
                    // The client's requested packet size is taken as is, without the range check
                    // that SQL Server applies.
                    if (type == 0x10 && !end) packetSize = BitConverter.ToInt32(data, 8);
                    if (end) break;
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                Session me;
                Program.Sessions.TryRemove(Spid, out me);
                client.Close();
            }
        }

        /// <summary>One request message: its packets up to the one marked end of message.</summary>
        byte[] Read(out byte type, out byte status)
        {
            var ms = new MemoryStream();
            var head = new byte[8];
            type = status = 0;
            bool first = true;
            do
            {
                if (!ReadFully(head, 8)) return null;
                if (first) { type = head[0]; status = head[1]; first = false; }
                var body = new byte[(head[2] << 8 | head[3]) - 8];
                if (!ReadFully(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
            } while ((head[1] & 1) == 0);
            return ms.ToArray();
        }

        bool ReadFully(byte[] b, int n)
        {
            for (int got = 0, k; got < n; got += k)
                if ((k = stream.Read(b, got, n - got)) <= 0) return false;
            return true;
        }

        /// <summary>PRELOGIN answer: version 11.0, encryption not supported, no instance name check, no MARS.</summary>
        static byte[] PreLogin() => new byte[]
        {
            0, 0, 26, 0, 6,  1, 0, 32, 0, 1,  2, 0, 33, 0, 1,  3, 0, 34, 0, 0,  4, 0, 34, 0, 1,  0xFF,
            11, 0, 0x0B, 0xB8, 0, 0,  2,  0,  0
        };

        /// <summary>LOGIN7: the SQL login and its password (TDS obfuscation: nibbles swapped, XOR 0xA5) and the initial database.</summary>
        bool Login7(TdsReader r, TdsWriter w)
        {
            Func<int, string> field = off =>
            {
                r.Pos = off; int at = r.U16(), len = r.U16();
                r.Pos = at; return r.Chars(len);
            };
            Host = field(36);
            Login = field(40);
            r.Pos = 44; int pwAt = r.U16(), pwLen = r.U16();
            r.Pos = pwAt;
            byte[] pw = r.Bytes(pwLen * 2);
            for (int i = 0; i < pw.Length; i++) { int b = pw[i] ^ 0xA5; pw[i] = (byte)((b << 4 | b >> 4) & 0xFF); }
            string database = field(68);
            if (!Login.Equals(Program.User, StringComparison.OrdinalIgnoreCase) || Encoding.Unicode.GetString(pw) != Program.Password)
            {
                w.Message(new SqlError(18456, "Login failed for user '" + Login + "'.", 14));
                w.Done(TdsWriter.Error);
                return false;
            }
            if (database.Length > 0)
            {
                Catalog.Db db = Catalog.Find(database);
                if (db == null || (db.Status & Catalog.Offline) != 0)
                {
                    w.Message(new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11));
                    w.Message(new SqlError(18456, "Login failed for user '" + Login + "'.", 14));
                    w.Done(TdsWriter.Error);
                    return false;
                }
                LoginDb = Db = db.Name;
            }
            w.EnvChange(1, Db, "master");
            w.Collation();
            w.LoginAck();
            r.Pos = 8;
            w.EnvChange(4, r.I32().ToString(), packetSize.ToString());
            w.Done(0);
            return true;
        }
    }
}
