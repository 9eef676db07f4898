/*
 * A counted move of visitors between two pages, as the trace service sends it or as
 * VisitorViewModel.Update makes it with a count of 1. The constructor sets the fields without
 * notifying. From and To notify on every set, while Transfers notifies only on a real change.
 */
using System.Runtime.Serialization;

namespace LormeVexServer.Trace.Models
{
    /// <summary>
    /// Moves of visitors from one page to another, counted.
    /// </summary>
    [DataContract]
    public class Transfer : ModelBase
    {
        private Node _from;
        private Node _to;
        private int _transfers;

        public Transfer(Node from, Node to, int transfers)
        {
            _from = from;
            _to = to;
            _transfers = transfers;
        }

        [DataMember]
        public Node From
        {
            get { return _from; }
            set
            {
                _from = value;
                RaisePropertyChanged("From");
            }
        }

        [DataMember]
        public Node To
        {
            get { return _to; }
            set
            {
                _to = value;
                RaisePropertyChanged("To");
            }
        }

        [DataMember]
        public int Transfers
        {
            get { return _transfers; }
            set
            {
                // Setting the same count again raises no notification, so bound views are not
                // refreshed for nothing.
                if (_transfers != value)
                {
                    _transfers = value;
                    RaisePropertyChanged("Transfers");
                }
            }
        }
    }
}
