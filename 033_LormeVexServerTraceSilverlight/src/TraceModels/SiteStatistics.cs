using System.Runtime.Serialization;

namespace LormeVexServer.Trace.Models
{
    /// <summary>
    /// Clients and hits of the last hour.
    /// </summary>
    [DataContract]
    public class SiteStatistics
    {
        [DataMember]
        public int ClientsPerHour { get; set; }

        [DataMember]
        public int HitsPerHour { get; set; }
    }
}
