/*
 * A plain serializable record of a visitor's current state: id, host address, current node id,
 * referrer and an optional last activity time. It does not derive from AbstractModel, and its
 * setters raise no change notices.
 */
using System;
using System.Runtime.Serialization;

namespace LormeVexServer.Modules.ZensaRex.Models
{
    [DataContract]
    public class VisitorMessageData
    {
        private string _visitorId;
        private int _nodeId;
        private string _visitorHostAddress;
        private string _referrer;
        private DateTime? _lastActivity;

        public VisitorMessageData()
        {
        }

        /// <summary>
        /// LastActivity is not set here, so it stays null until assigned.
        /// </summary>
        public VisitorMessageData(string visitorId, int currentNodeId, string visitorHostAddress, string referrer)
        {
            _visitorId = visitorId;
            _visitorHostAddress = visitorHostAddress;
            _nodeId = currentNodeId;
            _referrer = referrer;
        }

        [DataMember]
        public string VisitorId
        {
            get { return _visitorId; }
            set { _visitorId = value; }
        }

        [DataMember]
        public string VisitorHostAddress
        {
            get { return _visitorHostAddress; }
            set { _visitorHostAddress = value; }
        }

        /// <summary>
        /// This is serialized as CurrentNodeId but stored in _nodeId, which the constructor fills
        /// from currentNodeId.
        /// </summary>
        [DataMember]
        public int CurrentNodeId
        {
            get { return _nodeId; }
            set { _nodeId = value; }
        }

        [DataMember]
        public string Referrer
        {
            get { return _referrer; }
            set { _referrer = value; }
        }

        /// <summary>
        /// Nullable, so a record can carry no activity time at all. The parameterless constructor
        /// leaves every field at its default.
        /// </summary>
        [DataMember]
        public DateTime? LastActivity
        {
            get { return _lastActivity; }
            set { _lastActivity = value; }
        }
    }
}
