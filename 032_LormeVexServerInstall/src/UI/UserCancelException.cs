using System;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI
{
	/// <summary>
	/// Exception thrown when the user canceled the operation.
	/// </summary>
	public class UserCancelException : ApplicationException
	{
		/// <summary>
		/// Uses the resource message for a user cancel.
		/// </summary>
		public UserCancelException() : base(Resources.UserCancelled)
		{
		}

		public UserCancelException(string message): base(message)
		{
		}
	}
}
