using System;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;

namespace LormeVexServer.Common.Services.Replication.Shared.Transfer
{
	/// <summary>
	/// Progress blocks the caller until it returns. OneWayProgress is a Remoting one-way call, so
	/// it returns at once and any exception is not passed back. Transfered reports completion.
	/// </summary>
	public interface ITransferConfirmation
	{
		/// <summary>
		/// Progresses the specified percent.
		/// </summary>
		/// <param name="percent">The percent.</param>
		void Progress(int percent);
		/// <summary>
		/// One ways the progress.
		/// </summary>
		/// <param name="percent">The percent.</param>
		[OneWay]
		void OneWayProgress(int percent);
		/// <summary>
		/// Transfereds this instance.
		/// </summary>
		void Transfered();
	}
}
