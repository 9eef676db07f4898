using LormeVexServer.Common;
using LormeVexServer.Community;

namespace LormeVexServer.Community.ConnectionLink
{
	/// <summary>
	/// Validation methods for ConnectionLink Classes.
	/// </summary>
	public class ConnectionLinkValidator : EntityValidator
	{
		/// <summary>
		/// Constructor for ConnectionLink Validator
		/// </summary>
		public ConnectionLinkValidator()
		{
		}		
	}
}
