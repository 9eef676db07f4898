namespace LormeVexServer.Common.Services.Replication.Shared.Transfer
{
	/// <summary>
	/// totalSize is the full content length, from which the percentages reported to confirmation
	/// can be derived.
	/// </summary>
	public interface IContentTransferer
	{
		/// <summary>
		/// Transfers the content.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <param name="totalSize">Total size of the content.</param>
		/// <param name="confirmation">The confirmation.</param>
		void TransferContent(ITransferableContent content, int totalSize, ITransferConfirmation confirmation);
	}
}
