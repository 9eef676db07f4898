/*
 * A site page as the trace service sends it, with its id, parent id, name and highlight flag. Each
 * setter raises a change notification for its property even when the value is unchanged.
 */
using System.Runtime.Serialization;

namespace LormeVexServer.Trace.Models
{
    /// <summary>
    /// A page of the site. Equality and hashing use Id alone.
    /// </summary>
    [DataContract]
    public class Node : ModelBase
    {
        private string _id;
        private string _parentId;
        private string _name;
        private bool _isHighlighted;

        [DataMember]
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        [DataMember]
        public string ParentId
        {
            get { return _parentId; }
            set
            {
                _parentId = value;
                RaisePropertyChanged("ParentId");
            }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        [DataMember]
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                RaisePropertyChanged("IsHighlighted");
            }
        }

        /// <summary>
        /// Two nodes with the same Id are equal even if their names or parents differ.
        /// VisitorViewModel.Update relies on this to tell whether a visitor really changed page.
        /// </summary>
        public override bool Equals(object obj)
        {
            var node = obj as Node;
            if (node == null)
            {
                return false;
            }
            // Two nodes whose Ids are both null count as equal.
            return Id == node.Id;
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, which keeps hashing consistent with Equals, where null Ids
            // match.
            return Id == null ? 0 : Id.GetHashCode();
        }

        public override string ToString()
        {
            // Gives the Id alone, which is null when none has been set.
            return Id;
        }
    }
}
