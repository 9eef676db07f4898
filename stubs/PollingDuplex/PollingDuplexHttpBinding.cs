// Stand-in for the Silverlight SDK's polling duplex binding, where the client polls the server over
// HTTP for the messages the server pushes. Mono's WCF has no such transport, so this one keeps the
// duplex session on a TCP connection instead (addresses are net.tcp://), with the same SOAP 1.1 text
// messages the real binding carries.

using System.ServiceModel.Channels;
using System.Text;

namespace System.ServiceModel
{
    public class PollingDuplexHttpBinding : CustomBinding
    {
        public PollingDuplexHttpBinding()
            : base(new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8), new TcpTransportBindingElement())
        {
        }
    }
}
