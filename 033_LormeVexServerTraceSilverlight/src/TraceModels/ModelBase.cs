using System.ComponentModel;
using System.Runtime.Serialization;

namespace LormeVexServer.Trace.Models
{
    /// <summary>
    /// Base of the Trace models: raises a change notification for a named property.
    /// </summary>
    [DataContract]
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
