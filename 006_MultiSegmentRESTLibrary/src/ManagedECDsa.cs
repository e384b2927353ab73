using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;

namespace Multi_SegmentRESTLibrary
{
    /// <summary>
    /// The ECDsa public key of a certificate, for ExtensionMethods.Validate. Where the platform has ECDsa (Windows)
    /// its own key is used; Mono has none (GetECDsaPublicKey throws NotImplementedException), so there the key is
    /// read from the certificate and signatures are verified with BouncyCastle.
    /// </summary>
    internal sealed class ManagedECDsa : ECDsa
    {
        private readonly ECPublicKeyParameters publicKey;

        private ManagedECDsa(ECPublicKeyParameters publicKey)
        {
            this.publicKey = publicKey;
            KeySizeValue = publicKey.Parameters.Curve.FieldSize;
            LegalKeySizesValue = new[] { new KeySizes(KeySizeValue, KeySizeValue, 0) };
        }

        /// <summary>Like certificate.GetECDsaPublicKey(): null when the certificate's key is not an EC key.</summary>
        public static ECDsa GetECDsaPublicKey(X509Certificate2 certificate)
        {
            try
            {
                return certificate.GetECDsaPublicKey();
            }
            catch (NotImplementedException)
            {
                ECPublicKeyParameters key = new X509CertificateParser().ReadCertificate(certificate.RawData).GetPublicKey() as ECPublicKeyParameters;
                return key == null ? null : new ManagedECDsa(key);
            }
        }

        /// <summary>signature is r||s, each as long as the key (the JWS form that ECDsa.VerifyHash takes).</summary>
        public override bool VerifyHash(byte[] hash, byte[] signature)
        {
            int half = (KeySize + 7) / 8;
            if (signature == null || signature.Length != 2 * half)
                return false;
            ECDsaSigner signer = new ECDsaSigner();
            signer.Init(false, publicKey);
            return signer.VerifySignature(hash, new BigInteger(1, signature, 0, half), new BigInteger(1, signature, half, half));
        }

        /// <summary>The public point, as the token library reads it to name the key.</summary>
        public override ECParameters ExportParameters(bool includePrivateParameters)
        {
            if (includePrivateParameters)
                throw new CryptographicException("A certificate's public key has no private part.");
            return new ECParameters
            {
                Curve = ECCurve.CreateFromValue(publicKey.PublicKeyParamSet.Id),
                Q = new ECPoint { X = publicKey.Q.AffineXCoord.GetEncoded(), Y = publicKey.Q.AffineYCoord.GetEncoded() }
            };
        }

        public override byte[] SignHash(byte[] hash)
        {
            throw new CryptographicException("A certificate's public key cannot sign.");
        }
    }
}
