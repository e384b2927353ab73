/*
 * Tests that start HMS for real and check what it exposes, and a test that runs the installer's
 * post-install step against a copy of the config file. The start test runs lorraNo.exe under
 * mono-service as a separate process. It waits for the start message in a file-backed event log,
 * then probes the gateway ports with Listens and the REST base address with RestAnswers, and
 * finally stops the process with SIGTERM. The install test passes parameters to ProjectInstaller
 * by reflection and reads the rewritten XML config back. Listens is also used by RestCommandTests
 * to wait for the REST port.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using Xunit;

namespace Tests.Hms
{
    // HMS listens on fixed ports: tests that start HMS share this collection so that they never run at once
    [Collection("HMS process")]
    public class HmsServiceTests
    {
        /// <summary>
        /// mono-service calls OnStart on the service class, so running it under mono starts HMS the
        /// same way a service start does.
        /// </summary>
        private const string MonoService = "/usr/lib/mono/4.5/mono-service.exe";
        /// <summary>
        /// The folder of the assembly that holds lorraNo.HMS. The start test runs lorraNo.exe from
        /// here, and the install test copies its config file from here.
        /// </summary>
        private static readonly string BinDir = Path.GetDirectoryName(typeof(lorraNo.HMS).Assembly.Location);

        /// <summary>
        /// Returns true when a loopback TCP connect succeeds; a refused connect throws
        /// SocketException and gives false. The connection is closed again at once by the using
        /// block.
        /// </summary>
        internal static bool Listens(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static bool RestAnswers(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // A host that accepts but never answers times out after 5 s; that WebException carries
            // no Response, so the method returns false.
            request.Timeout = 5000;
            try
            {
                // A success status code also counts as an answer.
                using (request.GetResponse()) { return true; }
            }
            catch (WebException ex)
            {
                // any HTTP answer (404, 405, ...) means the WCF host listens at the base address
                return ex.Response != null;
            }
        }

        // HMS started as its service start does (mono-service calls OnStart) listens on both gateway ports and
        // serves the REST base address; SIGTERM stops it through OnStop.
        [Fact]
        public void ServiceStartListensOnGatewayPortsAndRestAddress()
        {
            // Each run gets its own temp folder, so the lock file and event log of one run never
            // mix with another run's.
            string tmp = Path.Combine(Path.GetTempPath(), "hms-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tmp);
            // The -l option puts the lock file in the temp folder, -d makes BinDir the working
            // folder, and the last argument is the service assembly.
            ProcessStartInfo psi = new ProcessStartInfo("mono",
                string.Format("{0} -l:{1}/hms.lock -d:{2} {2}/lorraNo.exe", MonoService, tmp, BinDir));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // The local event log store writes entries as files under tmp/evlog, which the polling
            // loop below reads to see the start message.
            psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + tmp + "/evlog";
            using (Process hms = Process.Start(psi))
            {
                // The empty handlers plus the asynchronous reads keep draining the redirected
                // pipes, so the child never blocks on a full pipe buffer.
                hms.OutputDataReceived += (s, e) => { };
                hms.ErrorDataReceived += (s, e) => { };
                hms.BeginOutputReadLine();
                hms.BeginErrorReadLine();
                try
                {
                    string log = string.Empty;
                    // Polls at most 60 × 500 ms, about 30 s. It stops early once the message
                    // appears or the process has exited; an early exit leaves the message missing,
                    // so the next assertion fails.
                    for (int i = 0; i < 60 && !log.Contains("renrara HMS has started") && !hms.HasExited; i++)
                    {
                        Thread.Sleep(500);
                        // Joins every .log file found at any depth, because which file holds the
                        // entry is not fixed.
                        if (Directory.Exists(tmp + "/evlog"))
                            log = string.Join("\n", Directory.GetFiles(tmp + "/evlog", "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
                    }
                    Assert.Contains("renrara HMS has started", log);
                    Assert.True(Listens(28002), "no TLS gateway listener");
                    Assert.True(Listens(27702), "no legacy gateway listener");
                    Assert.True(RestAnswers("http://127.0.0.1:28080/MultiSegmentRESTLibrary/"), "no REST host at the base address");

                    // This only waits for the kill tool itself to exit; the wait for HMS to exit
                    // comes next.
                    Process.Start("kill", "-TERM " + hms.Id).WaitForExit();
                    Assert.True(hms.WaitForExit(20000), "HMS did not stop on SIGTERM");
                }
                finally
                {
                    // Kills HMS if an assertion failed before it stopped, so it does not keep
                    // holding the fixed ports for later tests.
                    if (!hms.HasExited)
                        hms.Kill();
                }
            }
        }

        // The installer writes its parameters (ports, server address, REST base address, issuer, audiences) into
        // the service's configuration file when the install ends.
        [Fact]
        public void InstallWritesParametersIntoConfig()
        {
            string tmp = Path.Combine(Path.GetTempPath(), "hms-install-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tmp);
            // The installer gets this path as assemblypath, and the test reads exe + ".config"
            // afterwards, so the changes land in the temp copy and never in BinDir.
            string exe = Path.Combine(tmp, "lorraNo.exe");
            File.Copy(Path.Combine(BinDir, "lorraNo.exe.config"), exe + ".config");

            lorraNo.ProjectInstaller installer = new lorraNo.ProjectInstaller();
            // the parameters as InstallUtil hands them on (Mono's InstallContext parses a command line differently)
            installer.Context = new InstallContext();
            // Each entry is split at its first '=': the key is the text before it and the value is
            // everything after it. For example, "HMSPORT=9000" gives key HMSPORT and value 9000.
            foreach (string parameter in new[]
            {
                "SERVICETYPE=1", "MULTISEGMENTGATEWAYPORT=29002", "EXTERNALSERVICEIP=127.0.0.2",
                "EXTERNALSERVICECOMMUNICATIONPORT=6100", "LEGACYGATEWAYPORT=29702",
                "HMSIPADDRESS=127.0.0.3", "HMSPORT=9000", "assemblypath=" + exe
            })
                installer.Context.Parameters[parameter.Split('=')[0]] = parameter.Substring(parameter.IndexOf('=') + 1);
            // OnAfterInstall is non-public, so it is invoked by reflection with an empty
            // saved-state Hashtable. No other install step runs.
            typeof(lorraNo.ProjectInstaller).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(installer, new object[] { new Hashtable() });

            XmlDocument doc = new XmlDocument();
            doc.Load(exe + ".config");
            // Reads the value attribute of the appSettings entry with the given key; a missing key
            // makes SelectSingleNode return null and throws NullReferenceException.
            Func<string, string> setting = key => doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']/@value").Value;
            Assert.Equal("1", setting("ServiceType"));
            Assert.Equal("29002", setting("MultiSegmentGatewayPort"));
            Assert.Equal("29702", setting("LegacyGatewayPort"));
            Assert.Equal("127.0.0.2", setting("ExternalServiceIP"));
            Assert.Equal("6100", setting("ExternalServiceCommunicationPort"));
            Assert.Equal("http://127.0.0.3:9000/MultiSegmentRESTLibrary/",
                doc.SelectSingleNode("//services/service/host/baseAddresses/add/@baseAddress").Value);
            Assert.Equal(new[] { "CN=127.0.0.2" },
                doc.SelectNodes("/configuration/stsconfiguration/validissuers/add/@stringoruri").Cast<XmlNode>().Select(n => n.Value));
            // The audiences are the base address without its trailing slash and the same address
            // plus /mex, exactly these two and in this order.
            Assert.Equal(new[] { "http://127.0.0.3:9000/MultiSegmentRESTLibrary", "http://127.0.0.3:9000/MultiSegmentRESTLibrary/mex" },
                doc.SelectNodes("/configuration/stsconfiguration/validaudiences/add/@stringoruri").Cast<XmlNode>().Select(n => n.Value));
        }
    }
}
