/*
 * A serializable description of one visitor, keyed by visitor id and domain name, carrying a list
 * of named VisitorProperty entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LormeVexServer.Modules.ZensaRex.Models
{
    [DataContract]
    public class VisitorInfo : AbstractModel
    {
        private List<VisitorProperty> _properties;

        public VisitorInfo(string visitorId, string domainName)
        {
            VisitorId = visitorId;
            DomainName = domainName;
            // The list starts empty rather than null, so callers can add properties straight away.
            _properties = new List<VisitorProperty>();
        }

        [DataMember]
        public string VisitorId { get; set; }

        [DataMember]
        public string DomainName { get; set; }

        [DataMember]
        public List<VisitorProperty> Properties
        {
            get { return _properties; }
            set
            {
                // Only swapping in a different list object notifies; adding to or removing from
                // the current list raises nothing here.
                if (!ReferenceEquals(_properties, value))
                {
                    _properties = value;
                    RaisePropertyChanged("Properties");
                }
            }
        }
    }
}
