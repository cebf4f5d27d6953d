using System.ServiceModel;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Wcf
{
    /// <summary>
    /// 远程Wcf Server服务commit Api地址
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class WcfServerInfo<T> : IRemoteServiceInfo<T>
    {
        /// <summary>
        /// The factory is kept, but Dispose closes only the channel, so the pooled factory stays
        /// open for reuse.
        /// </summary>
        private readonly ChannelFactory _ChannerFactory;
        public T Service { get; set; }
        internal readonly string _Url;

        public WcfServerInfo(ChannelFactory factory, string wcfUrl)
        {
            _ChannerFactory = factory;
            _Url = wcfUrl;
        }

        /// <summary>
        /// Service must have been set to a channel from the factory before disposal. Otherwise the
        /// cast fails.
        /// </summary>
        public void Dispose()
        {
            // A faulted channel cannot be closed (Close throws and hides the call's error); abort it.
            var channel = (IClientChannel)Service;
            if (channel.State == CommunicationState.Faulted) channel.Abort(); else channel.Close();
        }

        public void Close()
        {
            Dispose();
        }
    }
}
