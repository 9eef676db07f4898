using System.Collections.ObjectModel;
using System.Linq;
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.Models
{
    /// <summary>
    /// The tree from its root page, with today's transfers and the busiest ones (highways). Both
    /// collections keep their instance for the life of the tree, so the site tree control's
    /// subscriptions to them stay valid.
    /// </summary>
    public class SiteTreeViewModel : ViewModelBase
    {
        private readonly ObservableCollection<Transfer> siteHighways = new ObservableCollection<Transfer>();

        public SiteTreeViewModel(NodeViewModel rootNode)
        {
            RootNode = rootNode;
            SiteTransfers = new ObservableCollection<Transfer>();
        }

        public NodeViewModel RootNode { get; private set; }

        public ObservableCollection<Transfer> SiteTransfers { get; private set; }

        /// <summary>
        /// Setting replaces the contents, not the collection.
        /// </summary>
        public ObservableCollection<Transfer> SiteHighways
        {
            get { return siteHighways; }
            set
            {
                siteHighways.Clear();
                foreach (Transfer transfer in value)
                {
                    siteHighways.Add(transfer);
                }
                RaisePropertyChanged("SiteHighways");
            }
        }

        /// <summary>
        /// A transfer between a known pair of pages takes the new count; others are added.
        /// </summary>
        public void AddSiteTransfers(ObservableCollection<Transfer> transfers)
        {
            foreach (Transfer transfer in transfers)
            {
                Transfer existing = SiteTransfers.FirstOrDefault(t => t.From.Equals(transfer.From) && t.To.Equals(transfer.To));
                if (existing != null)
                {
                    existing.Transfers = transfer.Transfers;
                }
                else
                {
                    SiteTransfers.Add(transfer);
                }
            }
        }
    }
}
