// Stand-in for Windows' DPAPI provider of protected configuration (DpapiProtectedConfigurationProvider, registered as
// "DataProtectionConfigurationProvider"), which Mono leaves unimplemented. 004's and 007's Security and 004's
// Settings.Encryptor protect appSettings and connectionStrings with it. It encrypts the section's XML with DPAPI
// (ProtectedData, LocalMachine scope, as useMachineProtection="true") and writes it as Windows does:
// <EncryptedData><CipherData><CipherValue>base64</CipherValue></CipherData></EncryptedData>.
// scripts/config-protection.sh puts it in Mono's GAC and names it in machine.config; Windows keeps its own provider.
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ConfigProtection
{
    public class DpapiProtectedConfigurationProvider : ProtectedConfigurationProvider
    {
        public override XmlNode Encrypt(XmlNode node)
        {
            byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(node.OuterXml), null, DataProtectionScope.LocalMachine);
            var doc = new XmlDocument();
            doc.LoadXml("<EncryptedData><CipherData><CipherValue>" + Convert.ToBase64String(cipher) +
                        "</CipherValue></CipherData></EncryptedData>");
            return doc.DocumentElement;
        }

        public override XmlNode Decrypt(XmlNode encryptedNode)
        {
            XmlNode value = encryptedNode.SelectSingleNode("//CipherValue");
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(value.InnerText), null, DataProtectionScope.LocalMachine);
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(Encoding.UTF8.GetString(plain));
            return doc.DocumentElement;
        }
    }
}
