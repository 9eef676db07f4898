namespace LormeVexServer.Common.Services.Replication.Shared.Transfer
{
	/// <summary>
	/// The content is read one portion at a time, with portionSize set by the caller.
	/// </summary>
	public interface ITransferableContent
	{
		/// <summary>
		/// Gets the next portion.
		/// </summary>
		/// <param name="portionSize">Size of the portion.</param>
		/// <returns></returns>
		byte[] GetNextPortion(int portionSize);
	}
}
