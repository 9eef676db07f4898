// Stand-in for the framework services the Mail core and its recipient sources call: the service
// locator, which gives the Common framework's database handler (DatabaseHandlerService, on the database
// the <lormeVexServerCommon> section names, so the sources and the Community framework share one
// transaction), and localization: texts come from the language files of the application (lang/*.xml,
// as the Common framework reads them).

using System;
using LormeVexServer.Common.Globalization;

namespace LormeVexServer.Data.Entity
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Data.Dynamic
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Configuration
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.ServiceLocation
{
    /// <summary>
    /// Gives the framework's services: the database handler for IDatabaseHandler, else a new instance
    /// of the type asked for.
    /// </summary>
    public class ServiceLocator
    {
        private static readonly ServiceLocator m_current = new ServiceLocator();

        public static ServiceLocator Current
        {
            get { return m_current; }
        }

        public T GetInstance<T>()
        {
            if (typeof(T) == typeof(LormeVexServer.Data.IDatabaseHandler))
                return (T)(object)new LormeVexServer.Data.DatabaseHandlerService();
            return Activator.CreateInstance<T>();
        }
    }
}

namespace LormeVexServer.Framework.Localization
{
    public class LocalizationService
    {
        private static readonly LocalizationService m_current = new LocalizationService();

        public static LocalizationService Current
        {
            get { return m_current; }
        }

        /// <summary>
        /// The text of the key in the language of the request (else English); the key itself when no
        /// language file has it.
        /// </summary>
        public string GetString(string key)
        {
            return GlobalizationHandler.GetTranslation(key);
        }
    }
}
