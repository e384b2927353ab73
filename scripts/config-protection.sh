#!/usr/bin/env bash
# Registers the stand-in DPAPI provider of protected configuration (stubs/ConfigProtection) for Mono, as root: builds
# it, puts it in Mono's GAC and names it in Mono's machine.config, whose configProtectedData section is where Mono
# looks providers up (ProtectedConfiguration.Providers of the running program): as DataProtectionConfigurationProvider
# (004's and 007's Security) in place of Mono's unimplemented DPAPI provider, and as RenraRaAuthDPAPIProvider (004's
# Settings.Encryptor). Running it again changes nothing. Windows keeps its own provider.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build -v q -nologo stubs/ConfigProtection/ConfigProtection.csproj >/dev/null
gacutil -i stubs/ConfigProtection/bin/Debug/net48/ConfigProtection.dll -f >/dev/null

CFG=/etc/mono/4.5/machine.config
TYPE="ConfigProtection.DpapiProtectedConfigurationProvider, ConfigProtection, Version=0.0.0.0, Culture=neutral, PublicKeyToken=c45b3ef0651dbe29"
sed -i "s/System\.Configuration\.DpapiProtectedConfigurationProvider, System\.Configuration, [^\"]*/$TYPE/" "$CFG"
grep -q 'name="RenraRaAuthDPAPIProvider"' "$CFG" ||
    sed -i "/<add name=\"DataProtectionConfigurationProvider\"/i\\\\t\\t\\t<add name=\"RenraRaAuthDPAPIProvider\" type=\"$TYPE\" useMachineProtection=\"true\" />" "$CFG"
# Mono's ProtectedData makes its machine key (/usr/share/.mono/keypairs) on first use, with no lock: make it here once,
# as Windows always has one, so that every later use, in parallel too, loads the same key
csharp -r:System.Security -e 'System.Security.Cryptography.ProtectedData.Protect(new byte[1], null, System.Security.Cryptography.DataProtectionScope.LocalMachine);' >/dev/null
echo "DPAPI configuration provider stand-in registered in $CFG"
