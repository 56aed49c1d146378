using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// The addresses and binding of the services the suite's programs host for each other on this machine:
    /// net.tcp on localhost, one port a service and user, Windows-authenticated, signed and encrypted; each host admits
    /// its own user only (SameUserAuthorization).
    /// </summary>
    public static class WcfUriBuilder
    {
        private const int FirstPort = 50000;
        private const int Ports = 10000;

        public static Uri GenerateUri(string serviceName)
        {
            uint hash = 2166136261;
            foreach (char c in Environment.UserName + "/" + serviceName)
            {
                hash = (hash ^ c) * 16777619;
            }
            return new Uri(string.Format("net.tcp://localhost:{0}/{1}", FirstPort + hash % Ports, serviceName));
        }

        public static Binding CreateBinding()
        {
            return new NetTcpBinding(SecurityMode.Transport) { OpenTimeout = TimeSpan.FromSeconds(5), SendTimeout = TimeSpan.FromSeconds(30) };
        }
    }
}
