using System.Runtime.Serialization;

namespace LormeVexServer.Trace.Models
{
    /// <summary>
    /// What the server knows of a visitor beyond its hits: the host name of its address.
    /// </summary>
    [DataContract]
    public class VisitorInfo
    {
        [DataMember]
        public string VisitorId { get; set; }

        [DataMember]
        public string DomainName { get; set; }
    }
}
