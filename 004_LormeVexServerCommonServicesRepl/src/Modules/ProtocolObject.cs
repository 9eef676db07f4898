using System;
using LormeVexServer.Common.Services.Replication.Shared.Transfer;

namespace LormeVexServer.Common.Services.Replication.Shared.Modules
{
	/// <summary>
	/// Handlers get only the event args and no sender argument.
	/// </summary>
	public delegate void ProtocolObjectReplicationEventHandler(ProtocolObjectEventArgs args);

	/// <summary>
	/// An object a module sends to the other subscribers through the replication service, as a
	/// request or as the response to one. A null SoleReceiver means every other subscriber.
	/// </summary>
	[Serializable]
	public class ProtocolObject
	{
		private ISubscriber m_subscriber;
		private ISubscriber m_soleReceiver;

		/// <summary>
		/// Gets or sets the subscriber that sent the object.
		/// </summary>
		public ISubscriber Subscriber
		{
			get { return m_subscriber; }
			set { m_subscriber = value; }
		}

		/// <summary>
		/// Gets or sets the only subscriber that should receive the object.
		/// </summary>
		public ISubscriber SoleReceiver
		{
			get { return m_soleReceiver; }
			set { m_soleReceiver = value; }
		}
	}

	/// <summary>
	/// Carries a received protocol object.
	/// </summary>
	public class ProtocolObjectEventArgs : EventArgs
	{
		private readonly ProtocolObject m_replicationRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProtocolObjectEventArgs"/> class.
		/// </summary>
		/// <param name="replicationRequest">The protocol object.</param>
		public ProtocolObjectEventArgs(ProtocolObject replicationRequest)
		{
			m_replicationRequest = replicationRequest;
		}

		/// <summary>
		/// Gets the protocol object.
		/// </summary>
		public ProtocolObject ReplicationRequest
		{
			get { return m_replicationRequest; }
		}
	}
}
