/*
 * WCF maps each operation of this interface to an HTTP endpoint. The POST operations take their
 * argument straight from the JSON request body and have no URI parameters. Most return void, so
 * the caller receives only an HTTP status. GatewayConfiguration returns data, and Test is the only
 * GET, taking its argument from the path.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Multi_Segment_Gateway_Commmands;
using Multi_Segment_Gateway_Commmands.Legacy;

namespace Multi_SegmentRESTLibrary
{
    /// <summary>
    /// REST contract of the gateway command service (webHttpBinding). Every command is a JSON POST to
    /// {base address}/{operation name}; the caller's JWT goes in the Authorization header.
    /// </summary>
    [ServiceContract]
    public interface IMultiSegmentCommand
    {
        /// <summary>
        /// Bare body style means the request body is the Command JSON itself, not an object
        /// wrapping it under the parameter name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddCommandToQueue", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        void AddCommandToQueue(Command cmd);

        /// <summary>
        /// The byte[] result is written as JSON with the data contract serializer, which renders a
        /// byte array as an array of numbers.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GatewayConfiguration", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        byte[] GatewayConfiguration(Command gatewayConfig);

        /// <summary>
        /// The legacy operations each take their own typed body rather than a generic Command. The
        /// URI template equals the method name, so the route follows it.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LegacyLockProgramming", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        void LegacyLockProgramming(LegacyLockInformation cmd);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LegacyZigBeeNetworkControl", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        void LegacyZigBeeNetworkControl(LegacyZigBeeNetworkControl cmd);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LegacyZigbeeMiscControl", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        void LegacyZigbeeMiscControl(LegacyZigbeeMiscControl cmd);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LegacyLockControl", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        void LegacyLockControl(LegacyLockControl cmd);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LegacyStatusRequest", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        void LegacyStatusRequest(LegacyStatusRequest cmd);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LegacyFirmwareUpgrade", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        void LegacyFirmwareUpgrade(LegacyFirmwareUpgrade cmd);

        /// <summary>
        /// The path segment fills value. For example, GET Test/abc passes "abc", and the returned
        /// string comes back as a JSON string literal.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Test/{value}", ResponseFormat = WebMessageFormat.Json)]
        string Test(string value);
    }
}
