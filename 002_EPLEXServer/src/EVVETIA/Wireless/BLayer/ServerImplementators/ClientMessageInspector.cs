/*
 * Adds a token, given once at construction, as the Authorization HTTP header on outgoing WCF
 * client requests. BeforeSendRequest fills the header on the message's existing HTTP property or
 * creates that property, and replies pass through unchanged.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace EVVETIA.Wireless.BLayer.ServerImplementators
{
    // This class used to add authorization header in the outgoing calls
    internal class ClientMessageInspector : IClientMessageInspector
    {
        private const string AUTHORIZATION_HEADER = "Authorization";
        /// <summary>
        /// Sent verbatim as the header value, with no scheme prefix added.
        /// </summary>
        private string m_jwt;

        public ClientMessageInspector(string jwt)
        {
            m_jwt = jwt;
        }

        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
        }

        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel)
        {
            HttpRequestMessageProperty httpRequestProperty;

            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out object httpRequestMessageObject) == true)
            {
                httpRequestProperty = httpRequestMessageObject as HttpRequestMessageProperty;

                // A non-empty Authorization value already on the request is kept.
                if (string.IsNullOrEmpty(httpRequestProperty.Headers[AUTHORIZATION_HEADER]) == true)
                {
                    httpRequestProperty.Headers[AUTHORIZATION_HEADER] = m_jwt;
                }
            }
            else
            {
                // Without this property the transport would send no custom headers.
                httpRequestProperty = new HttpRequestMessageProperty();
                httpRequestProperty.Headers.Add(AUTHORIZATION_HEADER, m_jwt);
                request.Properties.Add(HttpRequestMessageProperty.Name, httpRequestProperty);
            }

            // Null correlation state goes to AfterReceiveReply, which ignores it.
            return null;
        }
    }
}
