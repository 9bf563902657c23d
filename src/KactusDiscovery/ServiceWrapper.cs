using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel to the application server. valueA is the server's host and
    /// valueB its port, as the desktop client hands them to Set_Appserver.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            // The service is published under the contract's name without its leading I.
            string name = typeof(T).Name.Substring(1);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + name));
            Channel = factory.CreateChannel();
        }
    }
}
