using System;
using System.Collections.Generic;
using LormeVexServer.Common.Attributes.DataTypes;
using LormeVexServer.Common.Queries;

namespace LormeVexServer.Common.Security.Internal.DataTypes
{
	/// <summary>
	/// Represents a 'UserAttributeDataType'.
	/// </summary>
	[Serializable()]
	public class UserAttributeDataType : ComplexAttributeDataTypeBase<IUser>
	{
		/// <summary>
		/// Initializes a new instance of the <strong>UserAttributeDataType</strong> class.
		/// </summary>
		/// <param name="dbValues">A <see cref="List<object>"/> containing all the different values.</param>
		public UserAttributeDataType(List<object> dbValues)
			: base(dbValues, typeof(UserAttributeValue), null)
		{ 
		}
	}
}
