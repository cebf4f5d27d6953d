using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;
using Allevik.Framework.Core.StandardLib.WCFEx.ToApi.Client.Attributes;

namespace Allevik.FrameWorkCore.Example.Services
{
    /// <summary>
    /// The example's remote service contract: served at /WcfApi, called through RemoteProxy.
    /// </summary>
    [ServiceContract]
    public interface IExampleService
    {
        [OperationContract]
        OrderDto Total(OrderDto order, int quantity);

        /// <summary>
        /// Adds step to counter and returns the new value.
        /// </summary>
        [OperationContract]
        int Advance(ref int counter, int step);

        [OperationContract]
        Task<string> GreetAsync(string name);

        [OperationContract]
        Task NotifyAsync(string text);

        /// <summary>
        /// Throws a BusinessException (code "E_LIMIT") when amount is over 100.
        /// </summary>
        [OperationContract]
        void CheckLimit(int amount);

        /// <summary>
        /// The transaction id, language and session id the serving side took from the request.
        /// </summary>
        [OperationContract]
        string WhoAmI();

        /// <summary>
        /// A server-side counter per key; the client serves repeats from its cache for 60 s.
        /// </summary>
        [OperationContract]
        [WcfApiLocalCache(Policy = WcfApiLocalCachePolicy.ABSOLUTEEXPIRATION, TimeOut = 60)]
        int Stamp(string key);
    }

    [DataContract]
    public class OrderDto
    {
        [DataMember]
        public string OrderNo { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        /// <summary>
        /// Not a data member: not sent.
        /// </summary>
        public string Note { get; set; }
    }
}
