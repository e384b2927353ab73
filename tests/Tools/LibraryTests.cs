/*
 * Round-trip and smoke tests for shared library pieces: compression, triple DES, salted hashing,
 * keys read from a named config file, file logging, raw file writes and deletes, spoken feedback
 * and time-zone daylight periods. Each test builds its own objects and temporary files. The tests
 * that change process-wide state, the error beep and the console error writer, restore it in
 * finally blocks.
 */
using System.Linq;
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
            // 70,003 bytes of mostly repeated x compress well, so the packed form must be shorter.
            // The trailing "end" shows the tail survives the round trip.
            byte[] data = Encoding.ASCII.GetBytes(new string('x', 70000) + "end");
            // The same round trip runs with an empty password and with a real one.
            foreach (string password in new[] { "", "secret" })
            {
                var zip = new StreamCompress();
                zip.SetPassword(password);
                var packed = zip.Deflate(data);
                Assert.True(packed.Length < data.Length);

                byte[] back = null;
                var unzip = new StreamCompress();
                unzip.SetPassword(password);
                // Inflate gets a fresh stream over the packed bytes, and back is filled through
                // ref.
                unzip.Inflate(Copy(packed), ref back, System.TimeSpan.FromSeconds(10));
                Assert.Equal(data, back);
            }
        }

        /// <summary>
        /// ToArray copies the whole buffer regardless of Position, so the new stream reads from its
        /// start.
        /// </summary>
        static System.IO.MemoryStream Copy(System.IO.MemoryStream ms) => new System.IO.MemoryStream(ms.ToArray());

        [Fact]
        public void TripleDes_DecryptsWhatItEncrypted()
        {
            var enc = NewCrypto();
            enc.IncomingData = "room 101, 2026-12-18";
            Assert.True(enc.Encrypt());
            // Encrypt has to report success and produce bytes that differ from the plain text.
            Assert.NotEqual(enc.IncomingData, Encoding.ASCII.GetString(enc.OutgoingDataArray));

            var dec = NewCrypto();
            // The decryptor gets OutgoingDataString, the string form of the cipher output, as its
            // input.
            dec.IncomingData = enc.OutgoingDataString;
            Assert.True(dec.Decrypt());
            Assert.Equal("room 101, 2026-12-18", dec.OutgoingDataString);
        }

        [Fact]
        public void ConfigFile_KeyIsReadFromTheNamedFile()
        {
            string name = "LibraryTests.config";
            // The file is written to the application's base directory, where
            // GetKeyValueFromConfigFile then finds it by name alone.
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, name), "<configuration><appSettings><add key=\"PurgeFrequency\" value=\"6\" /></appSettings></configuration>");
            Assert.Equal("6", new EVVETIATools().GetKeyValueFromConfigFile(name, "PurgeFrequency"));
        }

        /// <summary>
        /// Encryptor and decryptor both come from here, so they share the mode and the three 8-byte
        /// keys that Decrypt needs in order to invert Encrypt.
        /// </summary>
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
            // File entries put a "WARNING: " prefix before the message text.
            Assert.Contains("WARNING: warned by the tests", System.IO.File.ReadAllText(file));
        }

        [Fact]
        public void LogError_WithTheBeep_ReachesTheFileLog()
        {
            string file = System.IO.Path.GetTempFileName();
            var log = new LogMessages("EVVETIATests");
            log.EnableFileLoggingWithPath(file, false);
            // The beep is switched off again in finally, so a throwing LogError cannot leave it on
            // for later tests.
            log.SetActivateBeepOnError(true);
            try { log.LogError("failed with a beep"); }
            finally { log.SetActivateBeepOnError(false); }
            Assert.Contains("failed with a beep", System.IO.File.ReadAllText(file));
        }

        [Fact]
        public void FileWrite_WritesIntoAnExistingFileOnly()
        {
            string file = System.IO.Path.GetTempFileName();
            var fw = new FileWrite(file);
            // The uint is written most significant byte first, so 0x01020304 lands as bytes 1, 2,
            // 3, 4.
            Assert.True(fw.WriteUInt(0x01020304));
            Assert.True(fw.WriteByteBuffer(new byte[] { 0xAA, 0xBB }));
            // 4 bytes from the uint plus 2 from the buffer give 6.
            Assert.Equal(6u, fw.GetSize());
            // The file is closed before it is read back, so the written bytes are on disk.
            fw.CloseFile();
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xAA, 0xBB }, System.IO.File.ReadAllBytes(file));

            string missing = file + ".missing";
            // A path with no file makes the write fail, and FileWrite does not create the file.
            Assert.False(new FileWrite(missing).WriteByte(1));
            Assert.False(System.IO.File.Exists(missing));
        }

        [Fact]
        public void FileDelete_RemovesTheFile()
        {
            string file = System.IO.Path.GetTempFileName();
            // Constructing FileDelete alone removes the file.
            new FileDelete(file);
            Assert.False(System.IO.File.Exists(file));
        }

        [Fact]
        public void AudioFeedback_SpeaksWhatPlayGets_NothingWhenSilent()
        {
            var said = new System.IO.StringWriter();
            var stderr = System.Console.Error;
            // Output arrives asynchronously, as the polling loop below shows. A synchronized
            // writer keeps those background writes from racing the test's reads.
            System.Console.SetError(System.IO.TextWriter.Synchronized(said));
            var audio = new CAudioFeedback();
            try
            {
                audio.Play("room 101 open");
                audio.Play("room 102 open");
                var sw = System.Diagnostics.Stopwatch.StartNew();
                // Polls every 50 ms for up to 10 seconds until the second phrase has been spoken.
                while (!said.ToString().Contains("room 102 open") && sw.Elapsed.TotalSeconds < 10)
                    System.Threading.Thread.Sleep(50);
                Assert.Contains("room 101 open", said.ToString());
                Assert.Contains("room 102 open", said.ToString());

                audio.SetSilent(true);
                audio.Play("room 103 open");
                // With silence on there is nothing to wait for, so a fixed half-second pause gives
                // any stray output time to appear.
                System.Threading.Thread.Sleep(500);
                Assert.DoesNotContain("room 103 open", said.ToString());
            }
            finally
            {
                audio.SetSilent(false);
                audio.Dispose();
                // The original error writer is put back even when an assertion fails.
                System.Console.SetError(stderr);
            }
        }

        [Fact]
        public void TimeZone_DaylightPeriodOfTheYear()
        {
            // Mono's rules end a second before the transition, Windows' at it
            var ny = new CSymelorTimeZoneInfo(System.TimeZoneInfo.FindSystemTimeZoneById("America/New_York"), 2024);
            // TransitionStartDateTime is the local clock time at which daylight time begins.
            Assert.Equal(new System.DateTime(2024, 3, 10, 2, 0, 0), ny.TransitionStartDateTime);
            Assert.InRange(ny.TransitionEndtDateTime, new System.DateTime(2024, 11, 3, 1, 59, 59), new System.DateTime(2024, 11, 3, 2, 0, 0));
            Assert.Equal(System.TimeSpan.FromHours(1), ny.DaylightDelta);
            var sydney = new CSymelorTimeZoneInfo(System.TimeZoneInfo.FindSystemTimeZoneById("Australia/Sydney"), 2024);
            Assert.Equal(new System.DateTime(2024, 10, 6, 2, 0, 0), sydney.TransitionStartDateTime);
            // For Sydney the end falls in the following year, because the southern daylight period
            // spans the turn of the year.
            Assert.InRange(sydney.TransitionEndtDateTime, new System.DateTime(2025, 4, 6, 2, 59, 59), new System.DateTime(2025, 4, 6, 3, 0, 0));
            // a zone set through the property, in its daylight period now, also by the class's reckoning (UtcNow + base
            // offset); one of the two always is
            var zone = new[] { ny, sydney }.Select(z => z.TimeZoneInfo).First(z => z.IsDaylightSavingTime(System.DateTime.UtcNow) &&
                z.IsDaylightSavingTime(System.DateTime.UtcNow + z.BaseUtcOffset));
            // Only TimeZoneInfo is set here, through the object initializer; no year is given.
            var set = new CSymelorTimeZoneInfo { TimeZoneInfo = zone };
            // Expected local time is UtcNow plus the base offset plus one hour of daylight time.
            // For New York in summer that is UTC minus 5 h plus 1 h.
            System.DateTime expected = System.DateTime.UtcNow + zone.BaseUtcOffset + System.TimeSpan.FromHours(1);
            // Five seconds either way absorbs the time that passes between the two UtcNow reads.
            Assert.InRange(set.GetCurrentTimezoneDateTime(), expected.AddSeconds(-5), expected.AddSeconds(5));
        }

        [Fact]
        public void SaltedHash_DependsOnSaltAndPassword()
        {
            string salt = Hashing.GenerateSalt(16);
            // The same salt and password always give the same hash.
            Assert.Equal(Hashing.HashPassword("pin1234", salt), Hashing.HashPassword("pin1234", salt));
            Assert.NotEqual(Hashing.HashPassword("pin1234", salt), Hashing.HashPassword("pin1235", salt));
            // A change of either the password or the salt changes the hash.
            Assert.NotEqual(Hashing.HashPassword("pin1234", salt), Hashing.HashPassword("pin1234", Hashing.GenerateSalt(16)));
        }
    }
}
