using System;
using System.Text;
using LormeVexServer.Common.Data;
using System.Data.Common;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Security.Proxy;
using System.Data;
using LormeVexServer.Common.Framework.Exceptions;
using LormeVexServer.Common.Collections;

namespace LormeVexServer.Common.Security.Internal.Data
{
    /// <summary>
    /// Represents a <strong>SecurityEntityProvider</strong> class.
    /// </summary>
    public class SecurityEntityProvider : IEntityProvider
    {
        private static SecurityEntityProvider m_instance;

        /// <summary>
        /// Initializes a new instance of the 'SecurityEntityProvider' class.
        /// </summary>
        private SecurityEntityProvider()
        { 
        }

        /// <summary>
        /// Gets an instance of a <strong>IEntityProvider</strong> that supports security entities.
        /// </summary>
        /// <returns>An instance of an <strong>IEntityProvider</strong>.</returns>
        public static IEntityProvider GetProviderInstance()
        {
            // The instance is created on the first call and reused afterwards; nothing here guards
            // against two threads both seeing null at once.
            if (m_instance == null)
                m_instance = new SecurityEntityProvider();

            return m_instance;
        }
        
        #region IEntityProvider Members

        /// <summary>
        /// Gets a new instance of the entity type.
        /// </summary>
        /// <param name="type">The specific type to create.</param>
        /// <param name="reader">A DbDataReader instance.</param>
        /// <returns>An <strong>object</strong> instance.</returns>
        public object GetEntityInstance(Type type, DbDataReader reader)
        {
            // Matching is by exact type, so only the listed classes and interfaces are built; a
            // subclass that is not listed falls through to the exception.
            if (type == typeof(PendingUser))
                return ConstructPendingUser(reader);


            // Both the interface and the concrete class are accepted, so callers can ask for
            // either and still receive a User built from the row.
            if (type == typeof(User) || type == typeof(IUser))
                return ConstructUser(reader);

            if (type == typeof(Group) || type == typeof(IGroup))
                return ConstructGroup(reader);

            throw new NotSupportedException(
                string.Format("The type '{0}' is not supported by this provider.",
                    type.ToString()));
        }

        /// <summary>
        /// Gets a new instance of the entity type.
        /// </summary>
        /// <param name="type">The specific type to create.</param>
        /// <param name="id">The corresponding primary key value for the instance.</param>
        /// <returns>An <strong>object</strong>.</returns>
        public object GetEntityInstance(Type type, int id)
        {
            // PendingUser has no case here, so looking one up by id throws even though it can be
            // built from a reader.
            if (type == typeof(User) || type == typeof(IUser))
                return SecurityHandler.GetSecurityHandlerInstance().GetUser(id);

            if (type == typeof(Group) || type == typeof(IGroup))
				return SecurityHandler.GetSecurityHandlerInstance().GetGroup(id);
				
            // A null type throws a NullReferenceException from ToString before this message is
            // built.
            throw new NotSupportedException(
                string.Format("The type '{0}' is not supported by this provider.",
                    type.ToString()));
        }

        /// <summary>
        /// Constructs a <strong>Group</strong> instance from a database reader.
        /// </summary>
        /// <param name="reader">The database reader instance.</param>
        /// <returns>Returns a <strong>Group</strong> instance.</returns>
        public static Group ConstructGroup(DbDataReader reader)
        {
            // The reader must already be positioned on a row whose first column is the integer id
            // and whose second is the name; GetInt32 and GetString do not convert from other
            // column types, and a null name column throws.
            int id = reader.GetInt32(0);
            string name = reader.GetString(1);

            return new Group(id, name);
        }

        /// <summary>
        /// Constructs a <strong>User</strong> instance from a database reader.
        /// </summary>
        /// <param name="reader">The database reader instance.</param>
        /// <returns>Returns a <strong>User</strong> instance.</returns>
        public static User ConstructUser(DbDataReader reader)
        {
            return new User(reader);
        }

        /// <summary>
        /// Constructs a <strong>PendingUser</strong> instance from a database reader.
        /// </summary>
        /// <param name="reader">The database reader instance.</param>
        /// <returns>Returns a <strong>PendingUser</strong> instance.</returns>
        private PendingUser ConstructPendingUser(DbDataReader reader)
        {
            // The PendingUser constructor reads the columns itself, so the column order is set by
            // that class rather than here.
            return new PendingUser(reader);
        }
        #endregion
    }
}
