/*
 * Declares the server contract for certificate validation and dealer wireless licensing. Each
 * method takes the caller's session authentication info and returns some of its results through
 * ref parameters.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;


namespace EVVETIA.EPLEX.BLayer.ServerInterfaces
{
    /// <summary>
    /// This interface is to handle EVVETIA License. 
    /// </summary>
    public interface IEPLEXCertificateValidation
    {
        /// <summary>
        /// The int return comes with CertStatus, ErrorCode, PKeyData and PKeySize filled through
        /// ref; endCertSize travels with the endCert1 buffer.
        /// </summary>
        int ValidateCertificate(EVVETIA.EPLEX.BLayer.EPLEXTools.CSessionAuthenticationInfo sessionInfo, ref byte[] endCert1, UInt32 endCertSize, bool revocationCheckingOnly,
                            ref UInt32 CertStatus, ref UInt32 ErrorCode, ref byte[] PKeyData, ref UInt32 PKeySize);  
        
        bool ValidateWirelessLicense(EVVETIA.EPLEX.BLayer.EPLEXTools.CSessionAuthenticationInfo sessionInfo, string strDealerID, string strDealerLicense);
        /// <summary>
        /// The generated license comes back through the ref string strDealerLicense, which
        /// ValidateWirelessLicense then takes by value.
        /// </summary>
        bool GenerateWirelessLicense(EVVETIA.EPLEX.BLayer.EPLEXTools.CSessionAuthenticationInfo sessionInfo, string strDealerID, ref string strDealerLicense);
        bool GetWirelessLicense(EVVETIA.EPLEX.BLayer.EPLEXTools.CSessionAuthenticationInfo sessionInfo, ref string strWirelessLicense, ref bool bWirelessEnabled);
    }
}
