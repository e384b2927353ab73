using System.Text;
using EVVETIA.GEN.Tools;
using StreamZipCompress;
using Valvivio.Cryptography.DataIntegrity;
using Xunit;

namespace Tests.Tools
{
    public class LibraryTests
    {
        [Fact]
        public void StreamCompress_RoundTripsWithAndWithoutPassword()
        {
            byte[] data = Encoding.ASCII.GetBytes(new string('x', 70000) + "end");
            foreach (string password in new[] { "", "secret" })
            {
                var zip = new StreamCompress();
                zip.SetPassword(password);
                var packed = zip.Deflate(data);
                Assert.True(packed.Length < data.Length);

                byte[] back = null;
                var unzip = new StreamCompress();
                unzip.SetPassword(password);
                unzip.Inflate(Copy(packed), ref back, System.TimeSpan.FromSeconds(10));
                Assert.Equal(data, back);
            }
        }

        static System.IO.MemoryStream Copy(System.IO.MemoryStream ms) => new System.IO.MemoryStream(ms.ToArray());

        [Fact]
        public void TripleDes_DecryptsWhatItEncrypted()
        {
            var enc = NewCrypto();
            enc.IncomingData = "room 101, 2026-12-18";
            Assert.True(enc.Encrypt());
            Assert.NotEqual(enc.IncomingData, Encoding.ASCII.GetString(enc.OutgoingDataArray));

            var dec = NewCrypto();
            dec.IncomingData = enc.OutgoingDataString;
            dec.TestInputToDecrypt = enc.OutgoingDataArray;
            Assert.True(dec.Decrypt());
            Assert.Equal("room 101, 2026-12-18", dec.OutgoingDataString);
        }

        static SYMELOR_NETCryptoServices NewCrypto() => new SYMELOR_NETCryptoServices
        {
            EncryptMode = eEncryptMode.TRIPLEDES,
            DESKey1 = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 },
            DESKey2 = new byte[] { 9, 10, 11, 12, 13, 14, 15, 16 },
            DESKey3 = new byte[] { 17, 18, 19, 20, 21, 22, 23, 24 },
        };

        [Fact]
        public void LogMessages_ReachesItsFileLog()
        {
            string file = System.IO.Path.GetTempFileName();
            var log = new LogMessages("EVVETIATests");
            log.EnableFileLoggingWithPath(file, false);
            log.LogWarning("warned by the tests");
            Assert.Contains("WARNING: warned by the tests", System.IO.File.ReadAllText(file));
        }

        [Fact]
        public void TimeZone_DaylightPeriodOfTheYear()
        {
            // Mono's rules end a second before the transition, Windows' at it
            var ny = new CSymelorTimeZoneInfo(System.TimeZoneInfo.FindSystemTimeZoneById("America/New_York"), 2024);
            Assert.Equal(new System.DateTime(2024, 3, 10, 2, 0, 0), ny.TransitionStartDateTime);
            Assert.InRange(ny.TransitionEndtDateTime, new System.DateTime(2024, 11, 3, 1, 59, 59), new System.DateTime(2024, 11, 3, 2, 0, 0));
            Assert.Equal(System.TimeSpan.FromHours(1), ny.DaylightDelta);
            var sydney = new CSymelorTimeZoneInfo(System.TimeZoneInfo.FindSystemTimeZoneById("Australia/Sydney"), 2024);
            Assert.Equal(new System.DateTime(2024, 10, 6, 2, 0, 0), sydney.TransitionStartDateTime);
            Assert.InRange(sydney.TransitionEndtDateTime, new System.DateTime(2025, 4, 6, 2, 59, 59), new System.DateTime(2025, 4, 6, 3, 0, 0));
        }

        [Fact]
        public void SaltedHash_DependsOnSaltAndPassword()
        {
            string salt = Hashing.GenerateSalt(16);
            Assert.Equal(Hashing.HashPassword("pin1234", salt), Hashing.HashPassword("pin1234", salt));
            Assert.NotEqual(Hashing.HashPassword("pin1234", salt), Hashing.HashPassword("pin1235", salt));
            Assert.NotEqual(Hashing.HashPassword("pin1234", salt), Hashing.HashPassword("pin1234", Hashing.GenerateSalt(16)));
        }
    }
}
