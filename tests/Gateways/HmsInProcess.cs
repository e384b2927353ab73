using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using GatewayStandIn;
using lorraNo;
using Xunit;

namespace Tests.Gateways
{
    [CollectionDefinition("HMS in-process")]
    public class HmsInProcessCollection : ICollectionFixture<HmsInProcess> { }

    /// <summary>
    /// HMS started in this process as HMSServiceStart starts it (ComManager.Initialize), on ports of its own, with
    /// the server connection enabled; a TLS listener plays the EPLEX Server's side and collects the JSON messages
    /// HMS sends, split on \N. The USB gateway stand-in waits as HMS's USB device, which CUSBInterface (a Form: run
    /// under Xvfb) opens when Initialize creates it.
    /// </summary>
    public class HmsInProcess : IDisposable
    {
        public const int TlsPort = 38002, LegacyPort = 37702, ServerPort = 36000, UsbPort = 37703;
        public static readonly byte[] UsbMac = { 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, 0x0C };
        public readonly Gateway Usb = new Gateway(GatewayKind.Usb, UsbMac) { Log = TextWriter.Null };
        public readonly X509Certificate2 Certificate;
        readonly BlockingCollection<string> toServer = new BlockingCollection<string>();
        readonly TcpListener server;

        public HmsInProcess()
        {
            string bin = Path.GetDirectoryName(typeof(HMS).Assembly.Location);
            Certificate = new X509Certificate2(Path.Combine(bin, "certs", "127.0.0.1.pfx"), string.Empty);
            // HMS checks a gateway's client certificate against the trust store (under Mono: certmgr -add -c Trust)
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(Certificate.RawData));
            }
            server = new TcpListener(IPAddress.Loopback, ServerPort);
            server.Start();
            new Thread(AcceptServerConnections) { IsBackground = true }.Start();

            HMS._multiSegmentGatewayPort = TlsPort;
            HMS._legacyGatewayPort = LegacyPort;
            HMS._externalServiceCommunicationPort = ServerPort;
            HMS.m_bServerConnectionEnabled = true;
            // HMS looks for the USB device only while it creates CUSBInterface; HMS processes of other tests must not see it
            Usb.Listen("127.0.0.1", UsbPort, new MessageFactory(GatewayKind.Usb, UsbMac).Registration());
            Environment.SetEnvironmentVariable("USB_GATEWAY_STANDIN", "127.0.0.1:" + UsbPort);
            Assert.True(HMS.eComManagerObj.Initialize());
            Environment.SetEnvironmentVariable("USB_GATEWAY_STANDIN", null);
        }

        void AcceptServerConnections()
        {
            while (true)
            {
                TcpClient client = server.AcceptTcpClient();
                new Thread(() => ReadServerConnection(client)) { IsBackground = true }.Start();
            }
        }

        void ReadServerConnection(TcpClient client)
        {
            try
            {
                SslStream ssl = new SslStream(client.GetStream());
                ssl.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12, false);
                StringBuilder text = new StringBuilder();
                byte[] buffer = new byte[8192];
                int n, end;
                while ((n = ssl.Read(buffer, 0, buffer.Length)) > 0)
                {
                    text.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    while ((end = text.ToString().IndexOf(@"\N")) >= 0)
                    {
                        toServer.Add(text.ToString(0, end));
                        text.Remove(0, end + 2);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>The first JSON message on the server side holding every part, within 15 s (null if none).</summary>
        public string ToServer(params string[] parts)
        {
            string json;
            DateTime until = DateTime.Now.AddSeconds(15);
            while (toServer.TryTake(out json, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
                if (Array.TrueForAll(parts, json.Contains))
                    return json;
            return null;
        }

        public Gateway Connect(GatewayKind kind, byte[] mac, out bool registered, M_DHSPFactory first = null)
        {
            Gateway gateway = new Gateway(kind, mac) { ClientCertificate = Certificate, Log = TextWriter.Null };
            registered = gateway.Connect("127.0.0.1", kind == GatewayKind.Legacy ? LegacyPort : TlsPort,
                (first ?? (f => f.Registration()))(new MessageFactory(kind, mac)), 10000);
            return gateway;
        }

        public delegate EVVETIA.Wireless.BLayer.WirelessTools.M_DHSP M_DHSPFactory(MessageFactory factory);

        public void Dispose()
        {
            server.Stop();
        }
    }
}
