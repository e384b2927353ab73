using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EVVETIA.GEN.Server.Tools;

namespace Tests.ServerTools
{
    /// <summary>The SQL Server stand-in (stubs/SqlServer) as README starts it, on a free port, with a data folder of its own.</summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        public const string User = "sa", Password = "Pa55-word!";
        public readonly string DataDir, Server;
        readonly Process process;

        public SqlServerStandIn()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Server = "127.0.0.1," + port;
            string exe = Path.Combine(Path.GetDirectoryName(typeof(SqlServerStandIn).Assembly.Location), "SqlServerStandIn.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"{exe} --port {port} --data {DataDir} --password {Password}")
            { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();   // "SQL Server stand-in on port ..." once it listens
        }

        /// <summary>A database file's path in the stand-in's data folder, where AttachDatabase looks for it.</summary>
        public string File(string name) => Path.Combine(DataDir, "Data", name);

        public CSqlDbServices Services(string db, string password = Password) => new CSqlDbServices(Server, db, User, password);

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(DataDir, true);
        }
    }
}
