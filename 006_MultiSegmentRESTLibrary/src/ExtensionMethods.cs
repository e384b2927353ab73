using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using System.Configuration;

namespace Multi_SegmentRESTLibrary
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns true only when the bearer token verifies and carries a role claim that matches
        /// role exactly, with case taken into account.
        /// </summary>
        public static bool IsAuthorized(this WebOperationContext context, string role, out string message)
        {
            // Check for an token in the authorization header
            WebHeaderCollection headers = context.IncomingRequest.Headers;
            // The standard "Bearer " scheme prefix is not part of the token; a bare token is taken as it is.
            string authorization = headers.Get("Authorization");
            if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                authorization = authorization.Substring("Bearer ".Length).Trim();

            // Validate the token
            JwtSecurityToken token = authorization.Validate(out message);

            // Return an invalid token response if the token validation fails
            if (token == null)
            {
                // The message (e.g. a parser's exception message) may hold line breaks and quotes, which a
                // quoted header value cannot carry: they become spaces and single quotes.
                context.OutgoingResponse.Headers.Add("WWW-Authenticate", string.Format(@"Bearer error=""invalid token"", error_description=""{0}""", message.Replace('\r', ' ').Replace('\n', ' ').Replace('"', '\'')));
                context.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                context.OutgoingResponse.SuppressEntityBody = true;
                return false;
            }

            // Check that the token contains the specified role
            if (token.Claims.FirstOrDefault(c => IsRoleClaimType(c.Type) && string.Equals(c.Value, role, StringComparison.Ordinal)) != null)
                return true;

            // We didn't find the role so we need to create an error that tells the client what is missing
            context.OutgoingResponse.Headers.Add("WWW-Authenticate", string.Format(@"Bearer error=""invalid token"", error_description=""{0} role required""",role));
            context.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
            context.OutgoingResponse.SuppressEntityBody = true;
            return false;
        }

        /// <summary>
        /// Accepts the long role claim URI as well as the short "role" and "roles" names, because
        /// tokens may use either naming convention.
        /// </summary>
        private static bool IsRoleClaimType(string claimType)
        {
            return claimType == ClaimTypes.Role || claimType == "role" || claimType == "roles";
        }

        /// <summary>
        /// Returns the parsed token only after a signature check succeeds; on every failure it
        /// returns null and sets message to a reason suitable for the client.
        /// </summary>
        public static JwtSecurityToken Validate(this string token, out string message)
        {
            message = string.Empty;
            if (string.IsNullOrWhiteSpace(token))
            {
                message = "No token provided";
                return null;
            }

            // Get Security token service configuration section
            STSConfigurationSection configurationSection = (STSConfigurationSection)ConfigurationManager.GetSection("stsconfiguration");
            // Both lists are deferred queries over the configuration section and are enumerated
            // again for each certificate tried.
            IEnumerable<string> validIssuers = configurationSection.ValidIssuers.Cast<ClaimElement>().Select(ce => ce.StringOrUri);
            IEnumerable<string> validAudiences = configurationSection.ValidAudiences.Cast<ClaimElement>().Select(ce => ce.StringOrUri);

            // read the jwt to check read certificate authority
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            JwtSecurityToken jwt;
            try
            {
                jwt = tokenHandler.ReadJwtToken(token);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return null;
            }

            // The token is read without verification here, so this claim is used only to choose
            // candidate certificates, never as proof of identity.
            Claim certificateAuthority = jwt.Claims.FirstOrDefault(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/x500distinguishedname");

            if (certificateAuthority == null)
            {
                message = "No issuing certificate authority was provided";
                return null;
            }

            // Get certificates from local machine written by the certificate authority
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // The issuer name comes from the token itself before any signature check; it only
            // narrows which local certificates are tried, and passing true keeps only certificates
            // that pass chain validation.
            X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, certificateAuthority.Value, true);
            store.Close();

            // Check if there are any certificates that where written by the corresponding X509 Certificate Authority
            if (certificates.Count < 1)
            {
                message = "No certificates available for specified trusted root authority";
                return null;
            }

            // Go through each certificate 
            foreach (X509Certificate2 certificate in certificates)
            {
                try
                {
                    TokenValidationParameters parameters = new TokenValidationParameters()
                    {
                        ValidIssuers = validIssuers,
                        ValidAudiences = validAudiences,
                        IssuerSigningKey = new ECDsaSecurityKey(ManagedECDsa.GetECDsaPublicKey(certificate))
                    };

                    // Validate the token. This throws a SecurityTokenValidationException if verification fails,
                    // otherwise we check the IsAuthenticated property of the Identity associated with the claims principal
                    ClaimsPrincipal principal = tokenHandler.ValidateToken(token, parameters, out SecurityToken validatedToken);
                    // A principal is returned only when the token passes signature, issuer,
                    // audience and lifetime checks against this certificate's public key, so
                    // reaching this line means one certificate verified it.
                    if (principal.Identity.IsAuthenticated)
                        return jwt;
                }
                catch (SecurityTokenValidationException)
                {
                    // There may be other certificates that are valid but we won't know that the token
                    // is invalid until we try them all. If ALL certificates fail then we return the token is invalid
                }
            }

            // Reached when every candidate certificate failed with a validation exception or did
            // not produce an authenticated identity.
            message = "No certificates were found that could validate the signature";
            return null;
        }
    }
}
