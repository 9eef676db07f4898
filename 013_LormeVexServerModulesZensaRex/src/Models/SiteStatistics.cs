/*
 * A serializable pair of hourly counts, clients and hits, with a readable string form.
 */
using System.Runtime.Serialization;

namespace LormeVexServer.Modules.ZensaRex.Models
{
    [DataContract]
    public class SiteStatistics : AbstractModel
    {
        public SiteStatistics()
        {
        }

        public SiteStatistics(int clientsPerHour, int hitsPerHour)
        {
            ClientsPerHour = clientsPerHour;
            HitsPerHour = hitsPerHour;
        }

        [DataMember]
        public int ClientsPerHour { get; set; }

        [DataMember]
        public int HitsPerHour { get; set; }

        /// <summary>
        /// For 3 clients and 40 hits this gives "3 clients and 40 hits/h".
        /// </summary>
        public override string ToString()
        {
            return ClientsPerHour + " clients and " + HitsPerHour + " hits/h";
        }
    }
}
