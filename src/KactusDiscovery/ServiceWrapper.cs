using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server: a sessionful net.tcp binding without
    /// security, addressed by host, port and the contract's name without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        public ServiceWrapper(string server, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            // Data packets may be large.
            binding.MaxReceivedMessageSize = int.MaxValue;
            string servicio = typeof(T).Name.Substring(1);
            EndpointAddress address = new EndpointAddress(String.Format("net.tcp://{0}:{1}/{2}", server, port, servicio));
            channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
