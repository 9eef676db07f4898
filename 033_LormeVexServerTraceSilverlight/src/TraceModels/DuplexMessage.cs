using System.Runtime.Serialization;

namespace LormeVexServer.Trace.Models
{
    /// <summary>
    /// A message on the visitor service's duplex channel, in either direction.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ConnectMessage))]
    [KnownType(typeof(VisitorMessageData))]
    public class DuplexMessage
    {
    }

    /// <summary>
    /// Sent by a client to subscribe to the visitor pushes.
    /// </summary>
    [DataContract]
    public class ConnectMessage : DuplexMessage
    {
    }
}
