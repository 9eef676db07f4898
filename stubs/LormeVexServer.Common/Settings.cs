// Stand-in for the Common framework (LormeVexServer.Common): Settings, the framework's registry.
// On first use it reads <lormeVexServerCommon> and creates the configured security handlers (through
// their static GetSecurityHandlerInstance(), else a public constructor) and the Common modules, which
// it starts with OnApplicationStart. GetInstancesOfBaseType finds every concrete subclass of a type in
// the assemblies of the application folder (and its bin folder) and creates one of each.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LormeVexServer.Common.Configuration;
using LormeVexServer.Common.Modules;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Common
{
    public static class Settings
    {
        private static readonly object m_lock = new object();
        private static SecurityHandlerCollection m_security;
        private static ModuleContext m_moduleContext;

        public static SecurityHandlerCollection Security
        {
            get
            {
                lock (m_lock)
                {
                    if (m_security == null)
                    {
                        SecurityHandlerCollection security = new SecurityHandlerCollection();
                        foreach (TypeElement element in LormeVexServerCommonSection.Instance.SecurityHandlers)
                        {
                            security.Add((ISecurityHandler)CreateInstance(element.Type, "GetSecurityHandlerInstance"));
                        }
                        m_security = security;
                    }
                    return m_security;
                }
            }
        }

        /// <summary>
        /// The handler named by defaultSecurityHandler, else the first one configured.
        /// </summary>
        public static ISecurityHandler DefaultSecurity
        {
            get
            {
                string name = LormeVexServerCommonSection.Instance.DefaultSecurityHandler;
                if (!string.IsNullOrEmpty(name))
                    return Security[name];
                return Security.Count > 0 ? Security[0] : null;
            }
        }

        /// <summary>
        /// The Common modules, started on first use.
        /// </summary>
        public static IModuleContext ModuleContext
        {
            get
            {
                ModuleContext context;
                lock (m_lock)
                {
                    if (m_moduleContext != null)
                        return m_moduleContext;
                    context = m_moduleContext = new ModuleContext();
                    foreach (TypeElement element in LormeVexServerCommonSection.Instance.Modules)
                    {
                        context.Add((IModule)Activator.CreateInstance(element.Type));
                    }
                }
                foreach (IModule module in context.Modules)
                {
                    module.OnApplicationStart(context);
                }
                return context;
            }
        }

        public static object[] GetInstancesOfBaseType(Type baseType)
        {
            List<object> instances = new List<object>();
            foreach (Assembly assembly in ApplicationAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    bool isInstance;
                    try
                    {
                        isInstance = type != null && !type.IsAbstract && baseType.IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;
                    }
                    catch (TypeLoadException)
                    {
                        isInstance = false;
                    }
                    if (isInstance)
                        instances.Add(Activator.CreateInstance(type));
                }
            }
            return instances.ToArray();
        }

        private static IEnumerable<Assembly> ApplicationAssemblies()
        {
            Dictionary<string, Assembly> found = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic && !found.ContainsKey(assembly.GetName().Name))
                    found[assembly.GetName().Name] = assembly;
            }
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string folder in new string[] { baseDirectory, Path.Combine(baseDirectory, "bin") })
            {
                if (!Directory.Exists(folder))
                    continue;
                foreach (string file in Directory.GetFiles(folder, "LormeVexServer.*.dll"))
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (found.ContainsKey(name))
                        continue;
                    try
                    {
                        found[name] = Assembly.Load(AssemblyName.GetAssemblyName(file));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return found.Values;
        }

        /// <summary>
        /// Calls the type's static factory method when it has one, else its constructor.
        /// </summary>
        internal static object CreateInstance(Type type, string factoryMethod)
        {
            MethodInfo factory = type.GetMethod(factoryMethod, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            if (factory != null)
                return factory.Invoke(null, null);
            return Activator.CreateInstance(type, true);
        }
    }

    /// <summary>
    /// The configured security handlers, by unique name or by the user or group type they provide.
    /// </summary>
    public class SecurityHandlerCollection : IEnumerable
    {
        private readonly List<ISecurityHandler> m_handlers = new List<ISecurityHandler>();

        internal void Add(ISecurityHandler handler)
        {
            m_handlers.Add(handler);
        }

        public int Count
        {
            get { return m_handlers.Count; }
        }

        public ISecurityHandler this[int index]
        {
            get { return m_handlers[index]; }
        }

        public ISecurityHandler this[string uniqueName]
        {
            get
            {
                foreach (ISecurityHandler handler in m_handlers)
                {
                    if (handler.UniqueName == uniqueName)
                        return handler;
                }
                return null;
            }
        }

        /// <summary>
        /// The handler that provides the given user or group type (or a base of it).
        /// </summary>
        public ISecurityHandler this[Type providedType]
        {
            get
            {
                foreach (ISecurityHandler handler in m_handlers)
                {
                    if (handler.ProvidedUserType.IsAssignableFrom(providedType) || handler.ProvidedGroupType.IsAssignableFrom(providedType))
                        return handler;
                }
                return null;
            }
        }

        public string[] UniqueNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (ISecurityHandler handler in m_handlers)
                {
                    names.Add(handler.UniqueName);
                }
                return names.ToArray();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_handlers.GetEnumerator();
        }
    }
}
