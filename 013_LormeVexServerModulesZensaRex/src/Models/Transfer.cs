/*
 * A serializable count of moves from one Node to another. Setters call RaisePropertyChanged only
 * on a real change, and From and To compare by object identity rather than Node.Equals.
 * IncrementTransfers adds one atomically and always notifies.
 */
using System.Runtime.Serialization;
using System.Threading;

namespace LormeVexServer.Modules.ZensaRex.Models
{
    [DataContract]
    public class Transfer : AbstractModel
    {
        private int _transfers;
        private Node _from;
        private Node _to;

        /// <summary>
        /// There is no parameterless constructor, and the fields are set directly, so construction
        /// raises no change notice.
        /// </summary>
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
                // Reference identity is used, so assigning a different Node object with the same
                // Id still counts as a change.
                if (!ReferenceEquals(_from, value))
                {
                    _from = value;
                    RaisePropertyChanged("From");
                }
            }
        }

        [DataMember]
        public Node To
        {
            get { return _to; }
            set
            {
                if (!ReferenceEquals(_to, value))
                {
                    _to = value;
                    RaisePropertyChanged("To");
                }
            }
        }

        [DataMember]
        public int Transfers
        {
            get { return _transfers; }
            set
            {
                if (_transfers != value)
                {
                    _transfers = value;
                    RaisePropertyChanged("Transfers");
                }
            }
        }

        /// <summary>
        /// Interlocked makes concurrent calls each add one, so two threads starting from 4 end at
        /// 6. The change notice follows as a separate step.
        /// </summary>
        public void IncrementTransfers()
        {
            Interlocked.Increment(ref _transfers);
            RaisePropertyChanged("Transfers");
        }

        public override string ToString()
        {
            // With nodes of Id 1 and 2 and 7 transfers this gives "Transfer 1->2:7", since
            // Node.ToString returns the Id.
            return "Transfer " + From + "->" + To + ":" + Transfers;
        }
    }
}
