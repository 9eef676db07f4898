using System;
using System.Globalization;
using System.Data.Common;
using System.Security;

namespace LormeVexServer.Common.Security.Internal
{
	/// <summary>
	/// Represents an user
	/// </summary>
	[Serializable]
	public class User : LormeVexServer.Common.Security.User
	{

		/// <summary>
		/// Constructor, used when only ID is known
		/// </summary>
		/// <param name="id"></param>
		protected internal User(int id) : base(id, Settings.Security[typeof(User)]){}

		/// <summary>
		/// Constructor, used when actual ID isn't known
		/// </summary>
		/// <param name="id"></param>
		protected internal User(int id, string userName, byte[] passWord, 
			PasswordProvider passwordProvider, 
			string givenName, string surName, string email, DateTime birthDate,
			CultureInfo culture, bool removed, DateTime removeDate, string alias, DateTime createDate) : 
			base(id, userName, passWord, passwordProvider, givenName, surName, email, birthDate, culture, removed, removeDate, alias, createDate, Settings.Security[typeof(User)]){}

		/// <summary>
		/// Constructor
		/// </summary>
		protected internal User() : this(-1){}

		/// <summary>
		/// Constructor, used when actual ID isn't known
		/// </summary>
		/// <param name="reader">The Db datareader to fill from</param>
		protected internal User(DbDataReader reader) : this(reader, false)
		{
		}

		/// <summary>
		/// Constructor, used when actual ID isn't known
		/// </summary>
		/// <param name="reader">The Db datareader to fill from</param>
		/// <param name="isPendingUserType">True if it should be handled as a pending user, false otherwise</param>
		protected internal User(DbDataReader reader, bool isPendingUserType) : base(reader, Settings.Security[typeof(User)], isPendingUserType)
		{
		}
	}
}
