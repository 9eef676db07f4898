/*
 * A WCF host factory that creates one instance of T when the factory is built and serves that same
 * instance from every host it creates. Each host exposes IUniversalDuplexContract over a polling
 * duplex HTTP binding at the base address.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace LormeVexServer.Modules.ZensaRex.Services
{
    public abstract class AbstractDuplexServiceFactory<T> : ServiceHostFactoryBase where T : IUniversalDuplexContract, new()
    {
        private T serviceInstance;

        public override ServiceHostBase CreateServiceHost(string constructorString, System.Uri[] baseAddresses)
        {
            // Handing ServiceHost an instance requires a singleton service, which
            // InstanceContextMode.Single on AbstractDuplexService provides.
            var serviceHost = new ServiceHost(serviceInstance, baseAddresses);
            var pollingDuplexHttpBinding = new PollingDuplexHttpBinding();
            serviceHost.AddServiceEndpoint(typeof(IUniversalDuplexContract), pollingDuplexHttpBinding, "");

            return serviceHost;
        }

        protected AbstractDuplexServiceFactory()
        {
            serviceInstance = new T();
        }
    }
}
