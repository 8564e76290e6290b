using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to the application server. valueA is the server's address
    /// (host:port) and valueB the service's name, so the endpoint is net.tcp://valueA/valueB.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
