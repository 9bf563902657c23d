using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel to the application server at the host and port that the
    /// desktop client hands to Set_Appserver.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            // The service is published under the contract's name without its leading I.
            string name = typeof(T).Name.Substring(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + name));
            Channel = factory.CreateChannel();
        }
    }
}
