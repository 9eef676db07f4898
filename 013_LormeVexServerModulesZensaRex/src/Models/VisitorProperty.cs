/*
 * One named value attached to a visitor, tagged with a PropertyType that marks it as a link or a
 * plain string. Each setter compares first and calls RaisePropertyChanged only when the value
 * really changes.
 */
using System.Runtime.Serialization;

namespace LormeVexServer.Modules.ZensaRex.Models
{
    [DataContract]
    public class VisitorProperty : AbstractModel
    {
        private string _name;
        private string _value;
        private PropertyType _propertyType;

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // String inequality compares contents, so assigning an equal string from another
                // source raises nothing.
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        [DataMember]
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    RaisePropertyChanged("Value");
                }
            }
        }

        [DataMember]
        public PropertyType PropertyType
        {
            get { return _propertyType; }
            set
            {
                // A new instance starts as PropertyType.Link, the enum's zero value, with Name and
                // Value null.
                if (_propertyType != value)
                {
                    _propertyType = value;
                    RaisePropertyChanged("PropertyType");
                }
            }
        }
    }
}
