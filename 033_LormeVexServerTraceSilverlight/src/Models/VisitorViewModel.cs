using System;
using System.Collections.ObjectModel;
using LormeVexServer.Trace.Models;

namespace LormeVexServer.Trace.Silverlight.Models
{
    /// <summary>
    /// A visitor on the tree. Each move to another page is kept in VisitedNodes before CurrentNode
    /// notifies, so the site tree reads the move from the last entry.
    /// </summary>
    public class VisitorViewModel : ViewModelBase
    {
        private Node currentNode;
        private bool isVisible = true;
        private string domainName;

        public VisitorViewModel(Visitor visitor)
        {
            Visitor = visitor;
            VisitedNodes = new ObservableCollection<Transfer>();
            currentNode = visitor.CurrentNode;
        }

        public Visitor Visitor { get; private set; }

        public string Id
        {
            get { return Visitor.Id; }
        }

        public string Name
        {
            get { return Visitor.Name; }
        }

        public DateTime LastActivity
        {
            get { return Visitor.LastActivity; }
        }

        public Node CurrentNode
        {
            get { return currentNode; }
        }

        public ObservableCollection<Transfer> VisitedNodes { get; private set; }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        public string DomainName
        {
            get { return domainName; }
            set
            {
                domainName = value;
                RaisePropertyChanged("DomainName");
            }
        }

        /// <summary>
        /// Takes the visitor's current page; a move between two known pages is recorded.
        /// </summary>
        public void Update()
        {
            Node node = Visitor.CurrentNode;
            RaisePropertyChanged("LastActivity");
            if (node == null || node.Equals(currentNode))
            {
                return;
            }
            if (currentNode != null)
            {
                VisitedNodes.Add(new Transfer(currentNode, node, 1));
            }
            currentNode = node;
            RaisePropertyChanged("CurrentNode");
        }
    }
}
