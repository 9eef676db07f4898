/*
 * Turns remote replication requests into local events. Each of the four HandleReplicationRequest
 * overloads wraps its request in the matching event args and raises the matching event, so code on
 * this server subscribes to the events and the remote side only calls the overloads. Name,
 * Instance and ID are fixed when the subscriber is built and shared by no other state.
 */
using System;

namespace LormeVexServer.Common.Services.Replication.Subscriber
{
    /// <summary>
    /// The subscriber this server registers with the replication service. The service calls it through
    /// Remoting with the requests of the other servers, and it raises the matching notification.
    /// </summary>
    public class ReplicationSubscriber : MarshalByRefObject, LormeVexServer.Common.Services.Replication.Shared.ISubscriber
    {
        private readonly string m_name;
        private readonly string m_instance;
        /// <summary>
        /// A new Guid for each instance, so two subscribers built with the same name and instance
        /// still have different IDs.
        /// </summary>
        private readonly Guid m_id = Guid.NewGuid();

        public ReplicationSubscriber(string name, string instance)
        {
            m_name = name;
            m_instance = instance;
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Instance
        {
            get { return m_instance; }
        }

        public Guid ID
        {
            get { return m_id; }
        }

        public void HandleReplicationRequest(LormeVexServer.Common.Services.Replication.Shared.FileRenameRequest request)
        {
            // When no handler is attached the request is simply dropped; the null check keeps an
            // event with no subscribers from throwing a NullReferenceException.
            if (FileRenameNotification != null)
                FileRenameNotification(new LormeVexServer.Common.Services.Replication.Shared.FileRenameEventArgs(request));
        }

        public void HandleReplicationRequest(LormeVexServer.Common.Services.Replication.Shared.FileReplicationRequest request)
        {
            if (FileReplicationNotification != null)
                FileReplicationNotification(new LormeVexServer.Common.Services.Replication.Shared.FileReplicationEventArgs(request));
        }

        public void HandleReplicationRequest(LormeVexServer.Common.Services.Replication.Shared.CacheReplicationRequest request)
        {
            if (CacheReplicationNotification != null)
                CacheReplicationNotification(new LormeVexServer.Common.Services.Replication.Shared.CacheReplicationEventArgs(request));
        }

        /// <summary>
        /// Though the parameter is named response, it takes the same path as the requests above:
        /// wrapped in ProtocolObjectEventArgs and raised through
        /// ProtocolObjectReplicationNotification.
        /// </summary>
        public void HandleReplicationRequest(LormeVexServer.Common.Services.Replication.Shared.Modules.ProtocolObject response)
        {
            if (ProtocolObjectReplicationNotification != null)
                ProtocolObjectReplicationNotification(new LormeVexServer.Common.Services.Replication.Shared.Modules.ProtocolObjectEventArgs(response));
        }

        /// <summary>
        /// The service holds the subscriber for as long as this server runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// One event per overload. Handlers run synchronously inside the remote call, so a slow or
        /// throwing handler delays or fails that call.
        /// </summary>
        public event LormeVexServer.Common.Services.Replication.Shared.Modules.ProtocolObjectReplicationEventHandler ProtocolObjectReplicationNotification;
        public event LormeVexServer.Common.Services.Replication.Shared.CacheReplicationEventHandler CacheReplicationNotification;
        public event LormeVexServer.Common.Services.Replication.Shared.FileReplicationEventHandler FileReplicationNotification;
        public event LormeVexServer.Common.Services.Replication.Shared.FileRenameEventHandler FileRenameNotification;
    }
}
