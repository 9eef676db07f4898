/*
 * Declares what a caller can ask of the replication side: queue rename, file and cache requests,
 * send protocol objects, subscribe, end a subscription, and get an array of replication requests.
 */
using LormeVexServer.Common.Services.Replication.Shared.Modules;

namespace LormeVexServer.Common.Services.Replication.Shared
{
    public interface IRequestHandler
	{       
		/// <summary>
		/// Ping the server.
		/// </summary>
		void Ping();
		void EnqueueForReplication(FileRenameRequest request);
		void EnqueueForReplication(FileReplicationRequest request);
		void EnqueueForReplication(CacheReplicationRequest request);
		/// <summary>
		/// Both protocol-object calls return object, so callers must cast the reply to the type
		/// they expect.
		/// </summary>
		object RequestProtocolObject(ProtocolObject request);
		object RespondProtocolObject(ProtocolObject response);
		void Subscribe(ISubscriber subscriber);
		/// <summary>
		/// No subscriber is passed here, so the implementation decides which subscription ends.
		/// </summary>
		void EndSubscription();
		IReplicationRequest[] GetMissedReplicationRequests();
	}
}
