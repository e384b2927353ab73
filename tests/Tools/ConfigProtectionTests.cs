/*
 * Checks protected configuration on a throwaway config file. Sections are encrypted on disk, yet
 * still read back as plain values through the .NET configuration API, and can be decrypted in
 * place again. ConfigCopy builds the file. ProtectReadUnprotect takes the three Security
 * operations as delegates, so the same check serves the Security class here and the one in the
 * server tools' tests. The Encryptor test covers a second route: encrypting a section without
 * saving, saving it, and saving an already protected section.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using Symelor.Lodging.Encryption.Settings;
using Xunit;

namespace Tests.Tools
{
    // Protected configuration on a temporary copy of a config file (Mono: the stand-in DPAPI provider that
    // scripts/config-protection.sh registers)
    public class ConfigProtectionTests
    {
        // App.exe and App.exe.config in a new folder; returns the path of App.exe
        internal static string ConfigCopy()
        {
            // A new GUID-named folder for each call keeps tests from sharing a config file.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "App.exe");
            // An empty App.exe lets OpenExeConfiguration, given its path, find App.exe.config next
            // to it.
            File.WriteAllText(exe, "");
            File.WriteAllText(exe + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n" +
                "  <appSettings>\n    <add key=\"sqlUserPassword\" value=\"pw-s3cret\" />\n  </appSettings>\n" +
                "  <connectionStrings>\n    <add name=\"db\" connectionString=\"Data Source=127.0.0.1;Password=cs-s3cret\" />\n" +
                "  </connectionStrings>\n</configuration>\n");
            return exe;
        }

        // protect both sections, read the plain values back through the configuration API, unprotect
        internal static void ProtectReadUnprotect(Action<string, bool, bool> appSettings, Action<string, bool, bool> connectionStrings,
                                                  Func<string, bool, bool> isProtected)
        {
            string exe = ConfigCopy();
            // The flag pair is (true, false) to protect and (false, false) to unprotect; the
            // second flag stays false throughout.
            appSettings(exe, true, false);
            connectionStrings(exe, true, false);
            string text = File.ReadAllText(exe + ".config");
            // Two EncryptedData elements, one for each section, plus no secret text in the file,
            // show that both sections were rewritten.
            Assert.Equal(2, Regex.Matches(text, "<EncryptedData>").Count);
            Assert.DoesNotContain("s3cret", text);
            Assert.True(isProtected(exe, false));
            // The configuration API decrypts on read, so the plain values come back while the file
            // on disk stays encrypted.
            Configuration config = ConfigurationManager.OpenExeConfiguration(exe);
            Assert.Equal("pw-s3cret", config.AppSettings.Settings["sqlUserPassword"].Value);
            Assert.Equal("Data Source=127.0.0.1;Password=cs-s3cret", config.ConnectionStrings.ConnectionStrings["db"].ConnectionString);

            appSettings(exe, false, false);
            connectionStrings(exe, false, false);
            text = File.ReadAllText(exe + ".config");
            Assert.DoesNotContain("EncryptedData", text);
            Assert.Contains("value=\"pw-s3cret\"", text);
            Assert.Contains("Password=cs-s3cret", text);
            // isProtected has to report false once both sections are plain again.
            Assert.False(isProtected(exe, false));
        }

        [Fact]
        public void Security_ProtectsAndUnprotectsSections()
        {
            ProtectReadUnprotect(EVVETIA.GEN.Tools.Security.ToggleAppSettingsSectionProtection,
                EVVETIA.GEN.Tools.Security.ToggleConnectionStringProtection, EVVETIA.GEN.Tools.Security.IsConfigFileProtected);
        }

        [Fact]
        public void SettingsEncryptor_EncryptsAppSettingsOnce()
        {
            string path = ConfigCopy() + ".config";
            // EncryptAndGetSettingsSection returns the encrypted section XML without saving it, so
            // the file on disk still has no EncryptedData.
            string section = Encryptor.EncryptAndGetSettingsSection("appSettings", path);
            Assert.StartsWith("<appSettings configProtectionProvider=\"RenraRaAuthDPAPIProvider\">", section);
            Assert.Contains("<EncryptedData>", section);
            Assert.DoesNotContain("s3cret", section);
            Assert.DoesNotContain("EncryptedData", File.ReadAllText(path));

            // This call writes the encrypted section into the file itself.
            Encryptor.EncryptAndSaveSettingsSection("appSettings", path);
            string text = File.ReadAllText(path);
            Assert.Contains("<EncryptedData>", text);
            Assert.DoesNotContain("pw-s3cret", text);
            // GetConfigurationSectionValue decrypts on read, so the plain password comes back from
            // the encrypted file.
            Assert.Equal("pw-s3cret", Encryptor.GetConfigurationSectionValue("appSettings", path, "sqlUserPassword"));

            // already protected: saved as it is, not encrypted a second time
            Encryptor.EncryptAndSaveSettingsSection("appSettings", path);
            Assert.Single(Regex.Matches(File.ReadAllText(path), "<EncryptedData>"));
            Assert.Equal("pw-s3cret", Encryptor.GetConfigurationSectionValue("appSettings", path, "sqlUserPassword"));
        }
    }
}
