using System;
using System.Runtime.Serialization;

namespace LormeVexServer.Trace.Models
{
    /// <summary>
    /// One page hit of a visitor, as pushed or polled.
    /// </summary>
    [DataContract]
    public class VisitorMessageData : DuplexMessage
    {
        [DataMember]
        public string VisitorId { get; set; }

        [DataMember]
        public string VisitorHostAddress { get; set; }

        [DataMember]
        public string CurrentNodeId { get; set; }

        [DataMember]
        public string Referrer { get; set; }

        [DataMember]
        public DateTime? LastActivity { get; set; }
    }
}
