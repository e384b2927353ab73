/*
 * Sends REST commands to an HMS that runs in a second application domain inside the test process,
 * and checks both the HTTP status and what HMS took in. The Hms fixture creates the domain once
 * for the class, starts HMS through HmsInDomain and waits for the REST port. Each test then posts
 * JSON to an operation with a token made by a repository script. Accepted commands must answer 200
 * and appear in HmsInDomain's record as a one-line description; refused ones must answer 401 and
 * add nothing to the record. The collection is shared with HmsServiceTests because both bind the
 * same fixed ports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using EVVETIA.Wireless.BLayer.WirelessTools;
using Multi_SegmentRESTLibrary;
using Xunit;

namespace Tests.Rest
{
    /// <summary>
    /// HMS (001) in an application domain of its own, with HMS's App.config (lorraNo.exe.config), started as its
    /// service start does (OnStart). It records every message MultiSegmentCommand hands to HMS, which HMS passes on
    /// to ComManager.ConsumerOfMessageFromServer.
    /// </summary>
    public class HmsInDomain : MarshalByRefObject
    {
        /// <summary>
        /// Written by the event handler on whatever thread raises the event, and read through
        /// HandedOn from the test domain; the lock guards both. Entries are never cleared, so each
        /// test uses its own gateway MAC and searches for it.
        /// </summary>
        private readonly List<string> handedOn = new List<string>();
        private lorraNo.HMS hms;

        public void Start()
        {
            // The handler subscribes before HMS is built and started, so no message is missed.
            // Each message is turned into a string at once, so only strings cross back to the test
            // domain.
            MultiSegmentCommand.AddMessageToQueueEvent += msg => { lock (handedOn) handedOn.Add(Describe(msg)); };
            hms = new lorraNo.HMS();
            // OnStart is protected, so it is invoked by reflection. Invoking ServiceBase's method
            // on the HMS instance still dispatches to the HMS override, and the empty array stands
            // for a start without arguments.
            typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hms, new object[] { new string[0] });
        }

        public void Stop()
        {
            // OnStop is reached the same way as OnStart and runs in HMS's domain.
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hms, null);
        }

        public string[] HandedOn()
        {
            // Returns a copy, so the caller can search it without holding the lock while the
            // handler keeps adding.
            lock (handedOn)
                return handedOn.ToArray();
        }

        // "<wrapper> <message class> <gateway MAC> <gateway id> <detail event>"
        private static string Describe(M_DHSP msg)
        {
            // BitConverter.ToString writes the MAC bytes as dashed hex: {0,17,34,51,68,85} becomes
            // 00-11-22-33-44-55.
            DHSP m = msg.GetMessage();
            return string.Format("{0} {1} {2} {3} {4}", msg.GetType().Name, m.GetType().Name, BitConverter.ToString(m.GatewayUniqueID), m.GatewayID, m.DetailEventID);
        }
    }

    // HMS listens on fixed ports: tests that start HMS share this collection so that they never run at once
    [Collection("HMS process")]
    public class RestCommandTests : IClassFixture<RestCommandTests.Hms>
    {
        /// <summary>
        /// Uses the same port, 28080, that the fixture waits on before any test runs.
        /// </summary>
        private const string BaseAddress = "http://127.0.0.1:28080/MultiSegmentRESTLibrary/";
        private static readonly string BinDir = Path.GetDirectoryName(typeof(lorraNo.HMS).Assembly.Location);
        private readonly Hms hms;

        public RestCommandTests(Hms hms)
        {
            this.hms = hms;
        }

        /// <summary>
        /// xUnit creates this fixture once before the first test of the class and disposes it after
        /// the last one.
        /// </summary>
        public class Hms : IDisposable
        {
            private readonly AppDomain domain;
            public readonly HmsInDomain Host;

            public Hms()
            {
                // ApplicationBase makes the domain load HMS's assemblies from the build folder.
                // ConfigurationFile makes configuration reads inside the domain see HMS's
                // App.config instead of the test runner's.
                domain = AppDomain.CreateDomain("HMS", null, new AppDomainSetup { ApplicationBase = BinDir, ConfigurationFile = Path.Combine(BinDir, "lorraNo.exe.config") });
                // HmsInDomain derives from MarshalByRefObject, so Host is a proxy and every call
                // on it runs in the HMS domain.
                Host = (HmsInDomain)domain.CreateInstanceAndUnwrap(typeof(HmsInDomain).Assembly.FullName, typeof(HmsInDomain).FullName);
                Host.Start();
                // Waits at most 60 × 500 ms for the REST port. If it never opens the fixture still
                // returns, and the requests in the tests fail instead.
                for (int i = 0; i < 60 && !Tests.Hms.HmsServiceTests.Listens(28080); i++)
                    Thread.Sleep(500);
            }

            public void Dispose()
            {
                // Stops HMS before unloading the domain, so its listeners are closed through
                // OnStop first.
                Host.Stop();
                try { AppDomain.Unload(domain); } catch (CannotUnloadAppDomainException) { }
            }
        }

        // a token as the README makes one: scripts/make-jwt.sh ROLE [LIFETIME]
        private static string Token(string role, int lifetime = 3600)
        {
            // Walks up from BinDir to the folder that holds the solution file, because the script
            // path is relative to it. If no folder holds the file, GetDirectoryName ends at null
            // and Path.Combine throws.
            string root = BinDir;
            while (!File.Exists(Path.Combine(root, "EVVETIA.slnx")))
                root = Path.GetDirectoryName(root);
            ProcessStartInfo psi = new ProcessStartInfo("bash", string.Format("scripts/make-jwt.sh {0} {1}", role, lifetime));
            psi.WorkingDirectory = root;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Reads all of the output before waiting, so a full pipe cannot block the script.
                string token = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return token;
            }
        }

        private static HttpWebResponse Post(string operation, string json, string token)
        {
            // The caller disposes the response. Both success and HTTP error statuses come back as
            // a response; timeouts and connection failures still throw, because the catch filter
            // below needs a Response.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseAddress + operation);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 15000;
            // A null token sends no Authorization header at all, which is the no-token case. Any
            // other value is sent exactly as given, with or without a scheme prefix.
            if (token != null)
                request.Headers["Authorization"] = token;
            byte[] body = Encoding.UTF8.GetBytes(json);
            using (Stream s = request.GetRequestStream())
                s.Write(body, 0, body.Length);
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        [Fact]
        public void AuthorisedLockControlReachesHmsAsMultiSegmentLockControl()
        {
            // The MAC bytes and GatewayID 7 are what the expected description below spells out as
            // 00-11-22-33-44-55 and 7.
            string json = "{\"Message_ID\":61478,\"GatewayID\":7,\"GatewayUniqueID\":[0,17,34,51,68,85],\"LockControlType\":4}";
            using (HttpWebResponse response = Post("AddCommandToQueue", json, Token("Lock_Control")))
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Assert.Contains on a collection needs one entry equal to the whole string.
            Assert.Contains("M_uDHSP uDHSP_LockControl 00-11-22-33-44-55 7 RemoteUnlock", hms.Host.HandedOn());
            // the same token with the standard scheme prefix
            using (HttpWebResponse response = Post("AddCommandToQueue", json, "Bearer " + Token("Lock_Control")))
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public void AuthorisedLegacyStatusRequestReachesHmsAsLegacyStatusRequest()
        {
            string json = "{\"GatewayID\":9,\"GatewayUniqueID\":[0,17,34,51,68,102]}";
            using (HttpWebResponse response = Post("LegacyStatusRequest", json, Token("Status_Request")))
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("M_XDHSP XDHSP_StatusRequest 00-11-22-33-44-66 9 None", hms.Host.HandedOn());
        }

        // wrong role, expired (beyond the validator's 5 minutes of clock skew), no token, a token that is not a JWT:
        // 401 with WWW-Authenticate, and nothing reaches HMS
        [Theory]
        [InlineData("Lock_Request", 3600)]
        [InlineData("Lock_Control", -3600)]
        [InlineData(null, 0)]
        [InlineData(null, 0, "garbage")]
        public void RefusedCommandGets401AndReachesNothing(string role, int lifetime, string malformed = null)
        {
            // The last MAC byte, 119, prints as 77, which is the MAC the final assertion looks
            // for.
            string json = "{\"Message_ID\":61478,\"GatewayID\":8,\"GatewayUniqueID\":[0,17,34,51,68,119],\"LockControlType\":4}";
            // A null role sends the third InlineData value as the header: null for no header, or
            // "garbage". The other cases get a script token with the given role and lifetime,
            // where -3600 gives a token that expired an hour ago.
            using (HttpWebResponse response = Post("AddCommandToQueue", json, role == null ? malformed : Token(role, lifetime)))
            {
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.StartsWith("Bearer error=\"invalid token\"", response.Headers["WWW-Authenticate"]);
            }
            Assert.DoesNotContain(hms.Host.HandedOn(), m => m.Contains("00-11-22-33-44-77"));
        }
    }
}
