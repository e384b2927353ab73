/*
 * Sends messages from the wireless message library over TLS to one EPLEX Server that the whole
 * class shares, then checks the server's log and CSV output. Each test connects through the
 * fixture, sends framed JSON and polls the file for text unique to that test. A separate class
 * starts its own server to check the exit code on stop. Both classes share one collection, so no
 * two servers or tests run at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Xunit;

namespace Tests.Server
{
    // What HMS forwards reaches the EPLEX Server's router over TLS, built by 008 as HMS builds it
    [Collection("EPLEX Server")]
    public class EPLEXServerTests : IClassFixture<EPLEXServerRun>
    {
        /// <summary>
        /// The log and the output file are shared by every test in the class, so each test marks
        /// its messages with its own DeviceID, from 4711 to 4715, and waits for that one.
        /// </summary>
        readonly EPLEXServerRun run;
        public EPLEXServerTests(EPLEXServerRun run) { this.run = run; }

        // the router's log entry of one message: its wrapper type, then M_DHSP.ToString()
        static string RouterEntry(string type, string messageClass, int deviceID) =>
            "Gateway message " + type + ":\nMessage Type =" + messageClass + "\n(?:.*\n){3}Device ID =" + deviceID + "\n";

        [Fact]
        public void MultiSegmentMessage_ReachesTheRouterAsMUDHSP()
        {
            var msg = new M_uDHSP(eMultiSegmentMessageClass.Device_Status, eWirelessTechnology.EPlex);
            msg.GetMessage().DeviceID = 4711;
            // The connection closes right after the send; the message must still reach the router.
            using (var ssl = run.Connect())
                EPLEXServerRun.Send(ssl, msg.SerializeToJson());

            string log = EPLEXServerRun.WaitFor(run.LogFile, "Device ID =4711");
            // RouterEntry builds a regular expression: a "Gateway message M_uDHSP:" line, then
            // "Message Type =Device_Status", any three lines, then "Device ID =4711".
            Assert.Matches(RouterEntry("M_uDHSP", "Device_Status", 4711), log);
        }

        [Fact]
        public void LegacyMessage_ReachesTheRouterAsMXDHSP()
        {
            var msg = new M_XDHSP(eLegacyMessageClass.LockStatus);
            msg.GetMessage().DeviceID = 4712;
            using (var ssl = run.Connect())
                EPLEXServerRun.Send(ssl, msg.SerializeToJson());

            string log = EPLEXServerRun.WaitFor(run.LogFile, "Device ID =4712");
            Assert.Matches(RouterEntry("M_XDHSP", "LockStatus", 4712), log);
        }

        [Fact]
        public void LockAudit_EndsAsOneCsvLineWithTheConfiguredColumns()
        {
            var msg = new M_XDHSP(eLegacyMessageClass.LockAudit);
            // The 10 ms part of this time shows up in the CSV as ":010" after the seconds.
            var time = new DateTime(2024, 5, 6, 7, 8, 9, 10);
            ((XDHSP_LockAudit)msg.GetMessage()).AddToList(new XDHSP_LockAudit.LockEventInfo
            { m_LockID = 31, m_Event = AuditEvents5700.DEADBOLT_PROJECTED, m_EventTime = time, m_UserID = 815 });
            // multi-segment: a lock status that carries audits
            var status = new M_uDHSP(eMultiSegmentMessageClass.Lock_Status, eWirelessTechnology.EPlex);
            // The status message carries lock 32 and no user, so its expected CSV line ends in an
            // empty credential column.
            var lockStatus = (uDHSP_LockStatus)status.GetMessage();
            lockStatus.MessageTime = time;
            lockStatus.LockID = 32;
            lockStatus.LockEventCode = (uint)AuditEvents5700.DEADBOLT_REMOVED;
            lockStatus.LockEvent = new byte[] { 1, 2, 3 };
            // Both messages go over one connection, one after the other.
            using (var ssl = run.Connect())
            {
                EPLEXServerRun.Send(ssl, msg.SerializeToJson());
                EPLEXServerRun.Send(ssl, status.SerializeToJson());
            }

            // OutputModuleSettings.csv: TransactionType, TimeStamp, DeviceNumber, CredentialNumber used
            foreach (string expected in new[] { "4,2024-05-06 07:08:09:010,31,815", "5,2024-05-06 07:08:09:010,32," })
            {
                // The expected lines hold the columns named above; the audit line gives device 31
                // and credential 815.
                string csv = EPLEXServerRun.WaitFor(run.OutputFile, expected);
                // Exactly one line must equal the expected text. Trimming '\r' allows CRLF line
                // ends, and a duplicate line fails the test.
                Assert.Single(csv.Split('\n'), l => l.TrimEnd('\r') == expected);
            }
        }

        [Fact]
        public void BrokenJson_IsLogged_AndTheNextMessageGetsThrough()
        {
            var msg = new M_uDHSP(eMultiSegmentMessageClass.Device_Status, eWirelessTechnology.EPlex);
            msg.GetMessage().DeviceID = 4713;
            using (var ssl = run.Connect())
            {
                // The first frame is cut short, so the server fails to deserialize it; the second
                // frame on the same connection must still get through.
                EPLEXServerRun.Send(ssl, "{\"Message_ID\":21,\"DeviceID\":");
                EPLEXServerRun.Send(ssl, msg.SerializeToJson());
            }

            string log = EPLEXServerRun.WaitFor(run.LogFile, "Device ID =4713");
            Assert.Contains("Deserialize failed", log);
            Assert.Matches(RouterEntry("M_uDHSP", "Device_Status", 4713), log);
        }

        [Fact]
        public void ClientCertificateOfNoTrustedIssuer_IsRefused()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // Makes a self-signed certificate for CN=Untrusted, valid one day, and exports it as
            // c.pfx with an empty password.
            var openssl = new ProcessStartInfo("sh", "-c \"openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=Untrusted -keyout k.pem -out c.pem && " +
                "openssl pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1\"")
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(openssl))
                p.WaitForExit();
            var cert = new X509Certificate2(Path.Combine(dir, "c.pfx"), "");
            // A normal connection first waits until the service accepts TLS, so the refusal below
            // cannot be a start-up failure.
            run.Connect().Dispose();
            // The selection callback always offers the untrusted certificate.
            using (var tcp = new TcpClient("127.0.0.1", run.Port))
            using (var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true, (s, host, local, remote, issuers) => cert))
            {
                // Any handshake failure is swallowed; only the server's log entry decides the
                // test.
                try { ssl.AuthenticateAsClient("127.0.0.1", new X509CertificateCollection { cert }, SslProtocols.Tls12, false); }
                catch (Exception) { }
            }
            // If the entry never appears, WaitFor returns whatever text the log holds and this
            // assertion fails.
            Assert.Contains("Certificate Validation: CN=Untrusted", EPLEXServerRun.WaitFor(run.LogFile, "Certificate Validation: CN=Untrusted"));
        }

        [Fact]
        public void StalledHandshake_DoesNotKeepTheNextClientOut()
        {
            run.Connect().Dispose();
            // This raw TCP connection never starts TLS and stays open until the end of the using
            // block.
            using (var stalled = new TcpClient("127.0.0.1", run.Port))
            {
                // Connect runs on another task so the test can bound it: it must return within 20
                // s while the stalled connection is still open. Result rethrows if Connect failed.
                var next = Task.Run(() => run.Connect());
                Assert.True(next.Wait(20000));
                next.Result.Dispose();
            }
        }

        [Fact]
        public void MessageAfterMoreThanFiveSecondsOfSilence_StillReachesTheRouter()
        {
            var msg = new M_uDHSP(eMultiSegmentMessageClass.Device_Status, eWirelessTechnology.EPlex);
            using (var ssl = run.Connect())
            {
                msg.GetMessage().DeviceID = 4714;
                EPLEXServerRun.Send(ssl, msg.SerializeToJson());
                EPLEXServerRun.WaitFor(run.LogFile, "Device ID =4714");
                // The 6 s pause is longer than the five seconds of silence in the test's name.
                System.Threading.Thread.Sleep(6000);
                msg.GetMessage().DeviceID = 4715;
                EPLEXServerRun.Send(ssl, msg.SerializeToJson());
                Assert.Matches(RouterEntry("M_uDHSP", "Device_Status", 4715), EPLEXServerRun.WaitFor(run.LogFile, "Device ID =4715"));
            }
        }
    }

    [Collection("EPLEX Server")]
    public class EPLEXServerStopTests
    {
        [Fact]
        public void Stop_EndsTheServiceCleanly()
        {
            // Uses its own server instead of the class fixture, so stopping it does not affect the
            // shared server.
            using (var run = new EPLEXServerRun())
            {
                run.Connect().Dispose();
                // 0 is expected only from a shutdown through OnStop; a service that is killed
                // after 15 s returns a different code.
                Assert.Equal(0, run.Stop());
            }
        }
    }
}
