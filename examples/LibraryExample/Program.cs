// Example: calls 004 (StreamCompress, SYMELOR_NETCryptoServices 3DES), 005 (salted hash) and 007 (monitoring manager)
// and prints what each call gave.
using System;
using System.IO;
using System.Text;
using EVVETIA.GEN.Server.Tools;
using EVVETIA.GEN.Tools;
using StreamZipCompress;
using Valvivio.Cryptography.DataIntegrity;
using static EVVETIA.GEN.Tools.EVVETIATools;

namespace LibraryExample
{
    public static class Program
    {
        public static void Main()
        {
            // Ten thousand 'x' characters plus " end" make 10,004 ASCII bytes, so the packed size
            // can be set against the original.
            byte[] data = Encoding.ASCII.GetBytes(new string('x', 10000) + " end");
            var zip = new StreamCompress();
            zip.SetPassword("secret");
            MemoryStream packed = zip.Deflate(data);
            byte[] back = null;
            // ToArray copies the whole buffer whatever packed's Position is, so Inflate reads the
            // packed data from its start and fills back through ref.
            zip.Inflate(new MemoryStream(packed.ToArray()), ref back, TimeSpan.FromSeconds(10));
            Console.WriteLine($"004 StreamCompress: {data.Length} bytes -> {packed.Length} packed -> {back.Length} back, same: {Encoding.ASCII.GetString(back) == Encoding.ASCII.GetString(data)}");

            var enc = NewCrypto();
            enc.IncomingData = "room 101, 2026-12-18";
            bool encrypted = enc.Encrypt();
            // A second object built with the same keys decrypts, so it shares only the keys and
            // the ciphertext with enc.
            var dec = NewCrypto();
            dec.IncomingData = enc.OutgoingDataString;
            dec.TestInputToDecrypt = enc.OutgoingDataArray;
            bool decrypted = dec.Decrypt();
            // BitConverter.ToString prints the ciphertext as hyphen-separated hex pairs, such as
            // 01-A2-FF.
            Console.WriteLine($"004 3DES: \"{enc.IncomingData}\" -> {encrypted} {BitConverter.ToString(enc.OutgoingDataArray)} -> {decrypted} \"{dec.OutgoingDataString}\"");

            string salt = Hashing.GenerateSalt(16);
            // One pin is hashed twice with the same salt, and a pin differing in its last digit
            // once.
            Console.WriteLine($"005 salt {salt}: hash of pin1234 {Hashing.HashPassword("pin1234", salt)}, again {Hashing.HashPassword("pin1234", salt)}, of pin1235 {Hashing.HashPassword("pin1235", salt)}");

            var mm = new CMonitoringManager();
            ulong ticket = 0;
            // Interpolation holes are evaluated left to right, so Login writes ticket through ref
            // before ticket and ValidateSessionTicket are read.
            Console.WriteLine($"007 Login: {mm.Login(101, "ws1", eClientType.WebClient, eWinAppType.none, "alice", "sess-1", ref ticket)}, ticket {ticket}, valid {mm.ValidateSessionTicket(ticket)}");
            Console.WriteLine($"007 ClientSignalHeartbeat: {mm.ClientSignalHeartbeat(101, eClientType.WebClient, eWinAppType.none, "sess-1", ticket)}");
            // ValidateSessionTicket runs after Logout here, so it shows the ticket's state after
            // logging out.
            Console.WriteLine($"007 Logout: {mm.Logout(101, eClientType.WebClient, eWinAppType.none, ticket)}, ticket valid {mm.ValidateSessionTicket(ticket)}");
        }

        static SYMELOR_NETCryptoServices NewCrypto() => new SYMELOR_NETCryptoServices
        {
            EncryptMode = eEncryptMode.TRIPLEDES,
            DESKey1 = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 },
            DESKey2 = new byte[] { 9, 10, 11, 12, 13, 14, 15, 16 },
            DESKey3 = new byte[] { 17, 18, 19, 20, 21, 22, 23, 24 },
        };
    }
}
