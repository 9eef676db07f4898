using System.Collections.Generic;
using System.Text;
using LormeVexServer.Install.Common;
using LormeVexServer.Install.MetaData;

namespace LormeVexServer.Install.MetaData
{
	/// <summary>
	/// Convinience collection of installation actions.
	/// </summary>
	public class ActionList : List<InstallationAction>
	{
		/// <summary>
		/// ctor
		/// </summary>
		public ActionList() 
		{		}

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="actions"></param>
		public ActionList(IEnumerable<InstallationAction> actions) : base(actions)
		{ }

		/// <summary>
		/// Override of ToString
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var action in this)
			{
				// Each action goes on its own new line prefixed by " * ", so the text starts with
				// a line break. An empty list gives an empty string.
				sb.AppendLine().Append(" * ").Append(action.ToString());
			}
			return sb.ToString();
		}
	}
}
