using System;
using System.Net.Sockets;
using System.ServiceModel;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// A client of a service that another of the suite's programs hosts (WcfUriBuilder).
    /// </summary>
    public class ChannelFactoryClient<T> : IDisposable
    {
        private readonly ChannelFactory<T> _factory;
        private readonly bool _openChannel;
        private T _channel;

        /// <param name="endpointName">the service's name</param>
        /// <param name="openChannel">open the channel in TryGetChannel, so that a missing host is found there</param>
        public ChannelFactoryClient(string endpointName, bool openChannel)
        {
            _factory = new ChannelFactory<T>(WcfUriBuilder.CreateBinding(), new EndpointAddress(WcfUriBuilder.GenerateUri(endpointName)));
            _openChannel = openChannel;
        }

        /// <summary>
        /// Gets a channel to the service; false when it can't be reached.
        /// </summary>
        public bool TryGetChannel(out T channel)
        {
            channel = default(T);
            try
            {
                _channel = _factory.CreateChannel();
                if (_openChannel)
                {
                    ((ICommunicationObject)_channel).Open();
                }
                channel = _channel;
                return true;
            }
            catch (CommunicationException)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (SocketException)
            {
                // Mono's net.tcp connects while creating the channel.
                return false;
            }
        }

        public void Dispose()
        {
            ICommunicationObject channel = _channel as ICommunicationObject;
            foreach (ICommunicationObject communication in new[] { channel, _factory })
            {
                if (communication == null)
                {
                    continue;
                }
                if (communication.State == CommunicationState.Opened)
                {
                    communication.Close();
                }
                else
                {
                    communication.Abort();
                }
            }
        }
    }
}
