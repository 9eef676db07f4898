using System.ComponentModel;
using System.Runtime.Serialization;

namespace LormeVexServer.Modules.ZensaRex.Models
{
    /// <summary>
    /// Base of the models sent to the visualiser. It is a data contract, because WCF serializes a
    /// data contract only when every base class is one too.
    /// </summary>
    [DataContract]
    public abstract class AbstractModel : INotifyPropertyChanged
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
