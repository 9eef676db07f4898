namespace LormeVexServer.Community.Moblog 
{
	/// <summary>
	/// Contains all destination filter types
	/// </summary>
	internal enum DestinationFilterType : int
	{
		/// <summary>
		/// Message type: Multimedia messages
		/// </summary>
		Mms = 0
	}
}
