/*
 * Test fixture that runs the EPLEX Server from a private temp folder and gives the tests helpers
 * to talk to it. The constructor creates certificates if needed, copies the build output, picks a
 * free port, writes it as HMSListenPort into a copy of the App.config, and starts mono-service.
 * Tests then call Connect, which retries while the service starts, and Send framed messages.
 * WaitFor polls the log or output file for text. Stop sends SIGTERM and returns the exit code, and
 * Dispose stops the service and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Tests.Server
{
    /// <summary>
    /// The EPLEX Server as README starts it (mono-service in the foreground), in a folder of its own with
    /// 002's App.config pointed at a free port and a fresh output file; certificates from scripts/eplex-cert.sh.
    /// </summary>
    public sealed class EPLEXServerRun : IDisposable
    {
        public readonly string Dir;
        public readonly int Port;
        public readonly Process Service;
        /// <summary>
        /// The service runs with Dir as its working folder (-d), so these files belong to this run
        /// only.
        /// </summary>
        public string OutputFile => Path.Combine(Dir, "transactions.csv");
        public string LogFile => Path.Combine(Dir, "EPLEXServer.log");
        /// <summary>
        /// Static, so the repository root is looked up once, the first time the type is used.
        /// </summary>
        static readonly string Root = FindRoot();

        public EPLEXServerRun()
        {
            // Certificates are created only when the client .pfx is missing; later runs reuse
            // them.
            if (!File.Exists(Path.Combine(Root, "certs/eplex/hms-client.pfx")))
                Run("bash", Path.Combine(Root, "scripts/eplex-cert.sh"));

            Dir = Path.Combine(Path.GetTempPath(), "eplex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string bin = Path.GetDirectoryName(typeof(EPLEXServer.EPLEXService).Assembly.Location);
            // Only DLLs, the executable and .csv files are copied. The .csv files are settings,
            // such as the output column definitions.
            foreach (string f in Directory.GetFiles(bin))
                if (f.EndsWith(".dll") || f.EndsWith("EPLEXServer.exe") || f.EndsWith(".csv"))
                    File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));

            // Binding to port 0 lets the operating system choose a free port, which is read and
            // then released for the service to bind.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // Starts from the project's App.config in the source tree, and changes only the
            // HMSListenPort value.
            XDocument config = XDocument.Load(Path.Combine(Root, "002_EPLEXServer/App.config"));
            foreach (XElement add in config.Root.Element("appSettings").Elements("add"))
                if ((string)add.Attribute("key") == "HMSListenPort")
                    add.SetAttributeValue("value", Port);
            // Named after the executable, so the service started from Dir reads this copy.
            config.Save(Path.Combine(Dir, "EPLEXServer.exe.config"));

            Service = Process.Start(new ProcessStartInfo("mono-service",
                $"--debug -d:{Dir} -l:{Dir}/eplex.lock {Dir}/EPLEXServer.exe")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The empty handlers with asynchronous reads keep the redirected pipes drained, so the
            // service cannot block on a full pipe.
            Service.OutputDataReceived += (s, e) => { };
            Service.ErrorDataReceived += (s, e) => { };
            Service.BeginOutputReadLine();
            Service.BeginErrorReadLine();
        }

        /// <summary>A TLS connection as HMS opens it: TLS 1.2 with a client certificate.</summary>
        public SslStream Connect()
        {
            var clientCert = new X509Certificate2(Path.Combine(Root, "certs/eplex/hms-client.pfx"), "eplex");
            // The exception filter allows 60 failed attempts 250 ms apart, about 15 s; the 61st
            // failure is thrown to the caller.
            for (int i = 0; ; i++)
            {
                try
                {
                    var tcp = new TcpClient("127.0.0.1", Port);
                    // The callback accepts any server certificate, so these tests exercise only
                    // the server's side of client-certificate handling.
                    var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true);
                    ssl.AuthenticateAsClient("127.0.0.1", new X509CertificateCollection { clientCert }, SslProtocols.Tls12, false);
                    return ssl;
                }
                catch (Exception) when (i < 60)
                {
                    Thread.Sleep(250);   // the service is still starting
                }
            }
        }

        /// <summary>One message as HMS forwards it: the JSON followed by the two characters \N.</summary>
        public static void Send(SslStream ssl, string json)
        {
            // ASCII encoding turns any character outside ASCII into '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(json + @"\N");
            ssl.Write(bytes);
            ssl.Flush();
        }

        /// <summary>Waits until the file holds the text; returns the file's text.</summary>
        public static string WaitFor(string file, string text)
        {
            // Polls at most 80 × 250 ms, about 20 s. The sharing flags let the file open while the
            // service writes to it, and an IOException such as a missing file just counts as not
            // yet. On a timeout it returns the last text read, so the caller's assertion fails and
            // shows that text.
            string content = "";
            for (int i = 0; i < 80; i++)
            {
                try
                {
                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        content = new StreamReader(fs).ReadToEnd();
                }
                catch (IOException) { }
                if (content.Contains(text))
                    return content;
                Thread.Sleep(250);
            }
            return content;
        }

        /// <summary>SIGTERM, as a service stop: OnStop. Returns the exit code.</summary>
        public int Stop()
        {
            // A service that ignores SIGTERM for 15 s is killed. A second call, as Dispose makes
            // after an explicit Stop, skips the signal and returns the same exit code.
            if (!Service.HasExited)
            {
                Run("kill", "-TERM " + Service.Id);
                if (!Service.WaitForExit(15000))
                    Service.Kill();
            }
            // Waits without a timeout, so ExitCode is available even after Kill.
            Service.WaitForExit();
            return Service.ExitCode;
        }

        public void Dispose()
        {
            Stop();
            // An IOException during the delete is swallowed, so cleanup never fails a test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        static void Run(string file, string args)
        {
            // Waits for the command to finish but does not check its exit code.
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "EVVETIA.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }
}
