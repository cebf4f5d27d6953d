/*
 * An endpoint behavior that registers itself as a client message inspector. Before each outgoing
 * message it takes the headers ApiContextSender sets on a blank ApiRequest and copies them into
 * the message's HTTP request property; replies are left untouched.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Wcf
{
    /// <summary>
    /// WCF 通道的终结点行为：每个发出的消息带上与 API 方式相同的上下文头（LU、ssid、TransactionId、Language）
    /// </summary>
    public class CPContentBehaver : IEndpointBehavior, IClientMessageInspector
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.ClientMessageInspectors.Add(this);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            var headers = new ApiContextSender().BeforeSendRequest(new ApiRequest()).Headers;
            // An existing HTTP property is reused so headers already set on it survive; a header
            // of the same name is overwritten.
            if (!request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out object value) || !(value is HttpRequestMessageProperty property))
            {
                property = new HttpRequestMessageProperty();
                request.Properties[HttpRequestMessageProperty.Name] = property;
            }
            foreach (var header in headers)
            {
                // Values are sent as their ToString text.
                property.Headers[header.Key] = header.Value?.ToString();
            }
            // No correlation state is needed, since AfterReceiveReply does nothing.
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState) { }
    }
}
