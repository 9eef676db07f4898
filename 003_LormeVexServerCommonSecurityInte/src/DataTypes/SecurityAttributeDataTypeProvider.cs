using System;
using System.Collections.Generic;
using LormeVexServer.Common.Attributes.DataTypes;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Common.Security.Internal.DataTypes
{
    /// <summary>
    /// Provides a set of different attribute data types for the item/security logic.
    /// </summary>
    public class SecurityAttributeDataTypeProvider : IAttributeDataTypeProvider
    {
        private static readonly SecurityAttributeDataTypeProvider m_instance;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <strong>SecurityAttributeDataTypeProvider</strong> class.
        /// </summary>
        private SecurityAttributeDataTypeProvider()
        { 
        }

        /// <summary>
        /// Initializes the <strong>SecurityAttributeDataTypeProvider</strong> type.
        /// </summary>
        static SecurityAttributeDataTypeProvider()
        {
            // The static constructor creates the single instance before any static member is first
            // used, so GetProviderInstance never returns null.
            m_instance = new SecurityAttributeDataTypeProvider();
        }
        #endregion

        #region IAttributeDataTypeProvider Members

        /// <summary>
        /// Gets an instance of all the supported types for this provider.
        /// </summary>
        public Type[] SupportedTypes
        {
            get
            {
                // A new array is built on each call, so a caller that changes the returned array
                // cannot alter what later callers see.
                return new Type[] {
                    typeof(IUser),
                    typeof(IGroup)
                };
            }
        }

        /// <summary>
        /// Gets a new instance of an <strong>IAttributeDataType</strong> object depending on the <strong>GenericType</strong>.
        /// </summary>
        /// <param name="complexType">The type to get an instanciate of.</param>
        /// <param name="dbValues">The <strong>List<object></strong> containing all the different values.</param>
        /// <returns>An <strong>IAttributeDataType</strong> instance.</returns>
        public IAttributeDataType GetDataTypeInstance(Type complexType, List<object> dbValues)
        {
            // Types are compared for exact equality, so a concrete class or any other subtype of
            // IUser or IGroup is refused rather than mapped.
            if (complexType == typeof(IUser))
                return new UserAttributeDataType(dbValues);

            if (complexType == typeof(IGroup))
                return new GroupAttributeDataType(dbValues);

            // A null complexType fails both comparisons and then throws a NullReferenceException
            // from ToString rather than this NotSupportedException.
            throw new NotSupportedException(
                string.Format("The type '{0}' is not supported by this provider.",
                    complexType.ToString()));
        }

        #endregion

        /// <summary>
        /// Gets an instance of a <strong>IAttributeDataTypeProvider</strong> that supports groups and users.
        /// </summary>
        /// <returns>An instance of an <strong>IAttributeDataTypeProvider</strong>.</returns>
        public static IAttributeDataTypeProvider GetProviderInstance()
        {
            // Every caller shares this one instance, which has no fields of its own.
            return m_instance;
        }
    }
}
