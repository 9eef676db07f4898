using System;
using System.Collections.Generic;
using LormeVexServer.Common.Attributes.DataTypes;
using LormeVexServer.Common.Queries;

namespace LormeVexServer.Common.Security.Internal.DataTypes
{
    /// <summary>
    /// Represents a 'GroupAttributeDataType'.
    /// </summary>
    [Serializable()]
    public class GroupAttributeDataType : ComplexAttributeDataTypeBase<IGroup>
    {
        /// <summary>
        /// Initializes a new instance of the <strong>GroupAttributeDataType</strong> class.
        /// </summary>
        /// <param name="dbValues">A <see cref="List<object>"/> containing all the different values.</param>
        public GroupAttributeDataType(List<object> dbValues)
            : base(dbValues, typeof(GroupAttributeValue), null)
        { 
        }
    }
}
