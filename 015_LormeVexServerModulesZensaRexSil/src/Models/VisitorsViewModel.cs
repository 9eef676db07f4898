using System.Collections.ObjectModel;
using System.ComponentModel;
using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.Silverlight.Models
{
    /// <summary>
    /// A visitor in the visitor list.
    /// </summary>
    public class VisitorViewModel : INotifyPropertyChanged
    {
        public VisitorViewModel(Visitor visitor)
        {
            Visitor = visitor;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Visitor Visitor { get; private set; }

        public string Name
        {
            get { return Visitor.Name; }
        }

        public Node CurrentNode
        {
            get { return Visitor.CurrentNode; }
        }

        /// <summary>
        /// Tells the list that the visitor's page or activity changed.
        /// </summary>
        public void Update()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("CurrentNode"));
            }
        }
    }

    /// <summary>
    /// The visitors online and those gone quiet (History), as the visitor list shows them.
    /// </summary>
    public class VisitorsViewModel
    {
        public VisitorsViewModel()
        {
            Online = new ObservableCollection<VisitorViewModel>();
            History = new ObservableCollection<VisitorViewModel>();
        }

        public ObservableCollection<VisitorViewModel> Online { get; private set; }

        public ObservableCollection<VisitorViewModel> History { get; private set; }
    }
}
