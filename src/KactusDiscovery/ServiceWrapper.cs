using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes a session channel of contract T to the service serviceName under baseAddress, over
    /// net.tcp without security. Each wrapper has its own factory.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string baseAddress, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(new Uri(new Uri(baseAddress), serviceName)));
            Channel = factory.CreateChannel();
        }
    }
}
