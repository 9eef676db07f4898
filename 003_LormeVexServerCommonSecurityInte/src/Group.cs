using System.Data.Common;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Common.Security.Internal
{
	/// <summary>
	/// Represents groups
	/// </summary>
	[System.Serializable]
	public class Group : LormeVexServer.Common.Security.Group
	{

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id"></param>
		/// <param name="name"></param>
		protected internal Group(int id, string name) : 
			base(id, name, Settings.Security[typeof(Group)])
		{
		}			

		/// <summary>
		/// Constructor
		/// </summary>
		protected internal Group() : base(-1, (string)null, (ISecurityHandler)null)
		{
		}
	
		/// <summary>
		/// Constructor, used when actual ID isn't known
		/// </summary>
		/// <param name="reader">Reader to retrieve data from</param>
		protected internal Group(DbDataReader reader) : base(reader, Settings.Security[typeof(Group)])
		{
		}
	}
}
