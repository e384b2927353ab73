/*
 * Runs ConfigProtectionTests' shared protect, read and unprotect check against the Security
 * toggles from the server tools namespace.
 */
using EVVETIA.GEN.Server.Tools;
using Tests.Tools;
using Xunit;

namespace Tests.ServerTools
{
    public class SecurityTests
    {
        [Fact]
        public void Security_ProtectsAndUnprotectsSections()
        {
            ConfigProtectionTests.ProtectReadUnprotect(Security.ToggleAppSettingsSectionProtection,
                Security.ToggleConnectionStringProtection, Security.IsConfigFileProtected);
        }
    }
}
