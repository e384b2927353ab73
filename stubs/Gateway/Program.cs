// Stand-in for a lock gateway: the console program around Gateway (see GatewayStandIn.cs).
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace GatewayStandIn
{
    public static class Program
    {
        const string Usage =
@"usage: mono GatewayStandIn.exe [options]
  --kind multi|legacy|usb multi-segment gateway over TLS (default), legacy gateway over TCP, or USB gateway:
                          waits on --host:--port for HMS to open it (HMS run with USB_GATEWAY_STANDIN=host:port)
  --mac 0A1B2C3D4E5F      the gateway's unique ID (6 bytes, hex)
  --host 127.0.0.1        HMS's address
  --port N                MultiSegmentGatewayPort (default 28002), LegacyGatewayPort (default 27702) or usb: 27703
  --cert file.pfx         client certificate for TLS (--password for its password)
  --send a,b,...          what to send after registering, in order: " + MessageFactory.Names + @"
  --seconds N             stay connected N seconds, printing and answering what HMS sends (default: until Enter)";

        public static int Main(string[] args)
        {
            var opt = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                opt[args[i].TrimStart('-')] = args[i + 1];
            if (args.Length % 2 != 0 || opt.ContainsKey("help"))
            {
                Console.WriteLine(Usage);
                return 2;
            }

            string kindName = Get(opt, "kind", "multi");
            var kind = kindName == "legacy" ? GatewayKind.Legacy : kindName == "usb" ? GatewayKind.Usb : GatewayKind.MultiSegment;
            byte[] mac = ParseMac(Get(opt, "mac", "0A1B2C3D4E5F"));
            string host = Get(opt, "host", "127.0.0.1");
            int port = int.Parse(Get(opt, "port", kind == GatewayKind.Legacy ? "27702" : kind == GatewayKind.Usb ? "27703" : "28002"));
            var factory = new MessageFactory(kind, mac);

            using (var gw = new Gateway(kind, mac))
            {
                if (opt.ContainsKey("cert"))
                    gw.ClientCertificate = new X509Certificate2(opt["cert"], Get(opt, "password", ""));
                Console.WriteLine("{0} gateway {1} {2} {3}:{4}", kind, BitConverter.ToString(mac),
                    kind == GatewayKind.Usb ? "waiting for HMS on" : "connecting to", host, port);
                bool registered;
                try
                {
                    registered = gw.Connect(host, port, factory.Registration(), kind == GatewayKind.Usb ? Timeout.Infinite : 10000);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("cannot connect: " + ex.Message);
                    return 1;
                }
                Console.WriteLine(registered ? "registered" : "registration refused");
                if (!registered)
                    return 1;

                foreach (string name in Get(opt, "send", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    Console.WriteLine(gw.Send(factory.Build(name.Trim())) ? "   acknowledged" : "   NOT acknowledged");

                if (opt.ContainsKey("seconds"))
                    Thread.Sleep(int.Parse(opt["seconds"]) * 1000);
                else
                {
                    Console.WriteLine("connected; press Enter to disconnect");
                    Console.ReadLine();
                }
            }
            return 0;
        }

        static string Get(Dictionary<string, string> opt, string key, string fallback) =>
            opt.TryGetValue(key, out string v) ? v : fallback;

        public static byte[] ParseMac(string hex)
        {
            hex = hex.Replace("-", "").Replace(":", "");
            var mac = new byte[hex.Length / 2];
            for (int i = 0; i < mac.Length; i++)
                mac[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return mac;
        }
    }
}
