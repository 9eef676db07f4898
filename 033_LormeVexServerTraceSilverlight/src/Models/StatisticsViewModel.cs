/*
 * Holds the per-hour client and hit counts for binding. Update copies both figures from a
 * SiteStatistics, and each setter raises its own change notification.
 */
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.Models
{
    /// <summary>
    /// Clients and hits of the last hour, counted up live between the server's figures.
    /// </summary>
    public class StatisticsViewModel : ViewModelBase
    {
        private int clientsPerHour;
        private int hitsPerHour;

        public int ClientsPerHour
        {
            get { return clientsPerHour; }
            set
            {
                clientsPerHour = value;
                RaisePropertyChanged("ClientsPerHour");
            }
        }

        public int HitsPerHour
        {
            get { return hitsPerHour; }
            set
            {
                hitsPerHour = value;
                RaisePropertyChanged("HitsPerHour");
            }
        }

        /// <summary>
        /// The two setters run in turn, so a bound view gets two separate notifications, one for
        /// ClientsPerHour and then one for HitsPerHour.
        /// </summary>
        public void Update(SiteStatistics statistics)
        {
            ClientsPerHour = statistics.ClientsPerHour;
            HitsPerHour = statistics.HitsPerHour;
        }
    }
}
