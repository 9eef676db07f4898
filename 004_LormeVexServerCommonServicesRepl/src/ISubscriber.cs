using System;
using LormeVexServer.Common.Services.Replication.Shared.Modules;

namespace LormeVexServer.Common.Services.Replication.Shared
{
	/// <summary>
	/// This is the receiving side of a subscription. Each request type has its own
	/// HandleReplicationRequest overload and a matching notification event. A ProtocolObject
	/// arrives through the same method name. The overload that runs is fixed at compile time from
	/// the argument's static type, so passing a base-typed reference will not reach a specific
	/// handler.
	/// </summary>
	public interface ISubscriber
	{
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		string Name { get; }
		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		string Instance { get; }
		/// <summary>
		/// Gets the ID.
		/// </summary>
		/// <value>The ID.</value>
		Guid ID { get; }
		/// <summary>
		/// Handles the replication request.
		/// </summary>
		/// <param name="request">The request.</param>
		void HandleReplicationRequest(FileRenameRequest request);
		/// <summary>
		/// Handles the replication request.
		/// </summary>
		/// <param name="request">The request.</param>
		void HandleReplicationRequest(FileReplicationRequest request);
		/// <summary>
		/// Handles the replication request.
		/// </summary>
		/// <param name="request">The request.</param>
		void HandleReplicationRequest(CacheReplicationRequest request);
		/// <summary>
		/// Handles the replication request.
		/// </summary>
		/// <param name="response">The response.</param>
		void HandleReplicationRequest(ProtocolObject response);
		/// <summary>
		/// Occurs when [protocol object replication notification].
		/// </summary>
		event ProtocolObjectReplicationEventHandler ProtocolObjectReplicationNotification;
		/// <summary>
		/// Occurs when [cache replication notification].
		/// </summary>
		event CacheReplicationEventHandler CacheReplicationNotification;
		/// <summary>
		/// Occurs when [file replication notification].
		/// </summary>
		event FileReplicationEventHandler FileReplicationNotification;
		/// <summary>
		/// Occurs when [file rename notification].
		/// </summary>
		event FileRenameEventHandler FileRenameNotification;
	}
}
