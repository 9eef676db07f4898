using LormeVexServer.Common.Services.Replication.Shared.Transfer;

namespace LormeVexServer.Common.Services.Replication.Shared.Modules
{
	/// <summary>
	/// Handlers get only the event args and no sender argument.
	/// </summary>
	public delegate void ProtocolObjectReplicationEventHandler(ProtocolObjectEventArgs args);
}
