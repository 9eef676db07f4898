// Stand-in for the Common framework (LormeVexServer.Common): the base of stored entities, the
// validation helpers, the framework exception, logging, sites, the common event delegate, the sort
// direction and the user control base. Entities of other modules declare what they support with the
// marker interfaces at the end (attributes, categories, comments, ...); the stand-in gives them no
// behaviour.

using System;
using System.Collections;
using System.Data.Common;
using System.Diagnostics;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Data;

namespace LormeVexServer.Common
{
    public interface IFrameworkEntity : ICacheable
    {
        int ID { get; }

        /// <summary>
        /// Loads what a lazily built entity (only its ID known) has not loaded yet.
        /// </summary>
        void LoadEntityData();
    }

    [Serializable]
    public abstract class FrameworkEntityBase : IFrameworkEntity
    {
        private int m_id;

        protected FrameworkEntityBase(int id)
        {
            m_id = id;
        }

        public virtual int ID
        {
            get { return m_id; }
        }

        public virtual string[] CacheKey
        {
            get { return null; }
        }

        public virtual void LoadEntityData()
        {
        }

        protected internal virtual void SetID(int id)
        {
            m_id = id;
        }

        internal void SetEntityID(int id)
        {
            SetID(id);
        }
    }

    /// <summary>
    /// Names the entity type a class or interface is provided as (for EntityProviderHandler).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public class EntityTypeOverrideAttribute : Attribute
    {
        private readonly Type m_entityType;

        public EntityTypeOverrideAttribute(Type entityType)
        {
            m_entityType = entityType;
        }

        public Type EntityType
        {
            get { return m_entityType; }
        }
    }

    public class EntityValidator
    {
        public EntityValidator()
        {
        }

        public static void ValidateIsNotNull(object entity, string argumentName)
        {
            if (entity == null)
                throw new ArgumentNullException(argumentName);
        }

        public static bool IsValidId(int id)
        {
            return id > 0;
        }

        public static void ValidateIsNotReadOnly(Cache.ICloneable entity)
        {
            if (entity.ReadOnly)
                throw new InvalidOperationException("The object is read-only. Change a clone of it instead.");
        }
    }

    public enum LogEntryType
    {
        Information,
        Warning,
        Error
    }

    public static class LogHandler
    {
        public static void WriteLogEntry(string message, LogEntryType type)
        {
            Trace.WriteLine(type + ": " + message, "LormeVexServer");
        }
    }

    public delegate void LormeVexServerCommonEventHandler(string sender, LormeVexServerCommonEventArgs e);

    public partial class LormeVexServerCommonEventArgs : EventArgs
    {
        private readonly object m_object;

        public LormeVexServerCommonEventArgs(object obj)
        {
            m_object = obj;
        }

        public object Object
        {
            get { return m_object; }
        }
    }

    public interface ISite
    {
        int ID { get; }

        string Name { get; }
    }

    [Serializable]
    public class Site : ISite
    {
        private readonly int m_id;
        private readonly string m_name;

        public Site(int id, string name)
        {
            m_id = id;
            m_name = name;
        }

        protected internal Site(DbDataReader reader) : this(reader.GetInt32(0), reader.GetString(1))
        {
        }

        public int ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }
    }

    /// <summary>
    /// The sites of the installation (table tblLormeVexServerCommonSite).
    /// </summary>
    public static class SiteHandler
    {
        public static ISite GetSite(int id)
        {
            if (id < 1)
                return null;
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommonGetSite", id))
            {
                return reader.Read() ? new Site(reader) : null;
            }
        }

        public static Site[] GetSiteList()
        {
            ArrayList sites = new ArrayList();
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommonGetSites"))
            {
                while (reader.Read())
                {
                    sites.Add(new Site(reader));
                }
            }
            return (Site[])sites.ToArray(typeof(Site));
        }
    }

    /// <summary>
    /// Base of the framework's user controls (admin pages and plug-ins).
    /// </summary>
    public class UserControlBase : System.Web.UI.UserControl
    {
    }
}

namespace LormeVexServer.Common.Exceptions
{
    [Serializable]
    public class FrameworkException : Exception
    {
        public FrameworkException(string message) : base(message)
        {
        }

        public FrameworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace LormeVexServer.Common.Sorting
{
    public enum SortingDirection
    {
        // Forward and Reverse are the older names of the two directions (the Mail sample source
        // uses them). Declared in this order, a direction prints by its newer name on Mono.
        Forward = 0,
        Ascending = 0,
        Descending = 1,
        Reverse = 1
    }
}

namespace LormeVexServer.Common.Attributes
{
    public interface IAttributeExtendableEntity
    {
    }
}

namespace LormeVexServer.Common.Tags
{
    public interface ITaggableEntity
    {
    }
}

namespace LormeVexServer.Common.Categories
{
    public interface ICategorizableEntity
    {
    }
}

namespace LormeVexServer.Common.Rating
{
    public interface IRatableEntity
    {
    }
}

namespace LormeVexServer.Common.Reporting
{
    public interface IReportableEntity
    {
    }
}

namespace LormeVexServer.Common.Logging
{
    public interface ILoggableEntity
    {
    }
}

namespace LormeVexServer.Common.Visits
{
    public interface IVisitableEntity
    {
    }
}

namespace LormeVexServer.Common.Comments
{
    public interface ICommentableEntity
    {
    }
}

namespace LormeVexServer.Common.Collections
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Common.Framework.Exceptions
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Common.Security.Proxy
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}
