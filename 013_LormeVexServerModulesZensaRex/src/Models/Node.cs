/*
 * A serializable tree node identified by an integer Id that points to its parent through ParentId.
 * Each setter calls RaisePropertyChanged with its own name every time, even when the value is
 * unchanged. Equality, hashing and the string form all use Id alone.
 */
using System.Runtime.Serialization;

namespace LormeVexServer.Modules.ZensaRex.Models
{
    [DataContract]
    public class Node : AbstractModel
    {
        private string _name;
        private int _id;
        private int _parentId;
        private bool _isHighlighted;

        public Node()
        {
        }

        /// <summary>
        /// Name and ParentId are written straight to the fields, so building a node this way calls
        /// RaisePropertyChanged for none of them.
        /// </summary>
        public Node(int id, int parentId, string name)
            : this()
        {
            _id = id;
            _name = name;
            _parentId = parentId;
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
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
        public int ParentId
        {
            get { return _parentId; }
            set
            {
                _parentId = value;
                RaisePropertyChanged("ParentId");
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
        /// Two nodes with the same Id are equal even if Name, ParentId or IsHighlighted differ.
        /// Adding a second node with Id 5 to a HashSet&lt;Node&gt; therefore keeps only the first
        /// one.
        /// </summary>
        public override bool Equals(object obj)
        {
            var node = obj as Node;
            if (node == null)
            {
                return false;
            }
            return Id == node.Id;
        }

        /// <summary>
        /// This matches Equals, so equal nodes land in the same bucket. Changing Id while a node
        /// sits in a set or dictionary key leaves it under its old hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
