using System;
using System.Globalization;
using System.Data.Common;

using LormeVexServer.Common;

namespace LormeVexServer.Common.Security.Internal
{
	/// <summary>
	/// Utlity class that represents a user that hasn't been confirmed by the user.
	/// </summary>
	[EntityTypeOverride(typeof(IUser))]
	public class PendingUser : User
	{
		/// <summary>
		/// Unique activation code to activate the user
		/// </summary>
		private Guid m_activationGuid=Guid.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id"></param>
		/// <param name="activationGuid">GUID to use while activating</param>
		/// <param name="userName"></param>
		/// <param name="passWord"></param>
		/// <param name="passwordProvider"></param>
		/// <param name="givenName"></param>
		/// <param name="surName"></param>
		/// <param name="email"></param>
		/// <param name="birthDate"></param>
		/// <param name="culture"></param>
		/// <param name="alias"></param>
		protected internal PendingUser(int id, Guid activationGuid, string userName, byte[] passWord, 
			PasswordProvider passwordProvider, 
			string givenName, string surName, string email, DateTime birthDate,
			CultureInfo culture, string @alias) : 
				base(id, userName, passWord, passwordProvider, givenName, 
					surName, email, birthDate, culture, false, DateTime.MinValue, @alias, DateTime.MinValue)
		{
			// Removed is always false and the remove and create dates are DateTime.MinValue, since
			// a registration not yet confirmed has neither.
			m_activationGuid = activationGuid;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="reader">Datasource to read from</param>
		protected internal PendingUser(DbDataReader reader) : base(reader, true)
		{
			// Reads column index 1 as the activation code, so the pending-user query must put a
			// non-null GUID there; a null or non-GUID value makes GetGuid throw. The base
			// constructor reads the rest with isPendingUserType set to true.
			m_activationGuid = reader.GetGuid(1);
		}

		/// <summary>
		/// Sets the ID of the user
		/// </summary>
		/// <param name="userId">New ID</param>
		protected internal void SetID(int userId)
		{
			// Widens access to the base SetID so internal code can assign the database ID once it
			// is known.
			base.SetID (userId);
		}

		/// <summary>
		/// Activation code used to activate the user
		/// </summary>
		public Guid ActivationGuid
		{
			get {return m_activationGuid;}
			set {m_activationGuid = value;}
		}
	}
}
