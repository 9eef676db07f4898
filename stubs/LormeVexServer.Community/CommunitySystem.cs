// Stand-in for the Community framework (LormeVexServer.Community): the Community system and its
// modules. CommunitySystem.CurrentContext is made on first use: it creates the modules listed under
// <modules> of <lormeVexServerCommunity> and starts each (OnApplicationStart) after the modules it
// depends on (ModuleDependencyAttribute) that are listed too. The host starts the system by reading
// CurrentContext when the application starts. NamedModule: the base of the modules that only have
// their names.

using System;
using System.Collections.Generic;
using LormeVexServer.Common;
using LormeVexServer.Common.Configuration;
using LormeVexServer.Common.Security;
using LormeVexServer.Community.Configuration;
using LormeVexServer.Community.Modules;

namespace LormeVexServer.Community
{
    /// <summary>
    /// A Community module (declared here, not in LormeVexServer.Community.Modules, so that it does not
    /// clash with the Common modules' IModule where both namespaces are imported).
    /// </summary>
    public interface IModule
    {
        string AdministrationControl { get; }

        string Name { get; }

        string UniqueName { get; }

        void OnApplicationStart(CommunityContext context);
    }

    /// <summary>
    /// A module that has only its names: no administration control, nothing to do when started.
    /// </summary>
    public abstract class NamedModule : IModule
    {
        private readonly string m_name;
        private readonly string m_uniqueName;

        protected NamedModule(string name, string uniqueName)
        {
            m_name = name;
            m_uniqueName = uniqueName;
        }

        public string AdministrationControl
        {
            get { return null; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string UniqueName
        {
            get { return m_uniqueName; }
        }

        public void OnApplicationStart(CommunityContext context)
        {
        }
    }

    public class CommunityContext
    {
        private readonly List<IModule> m_modules = new List<IModule>();

        public ISecurityHandler DefaultSecurity
        {
            get { return Settings.DefaultSecurity; }
        }

        public IModule[] Modules
        {
            get { return m_modules.ToArray(); }
        }

        internal void Start(List<IModule> modules)
        {
            while (modules.Count > 0)
            {
                IModule next = modules[0];
                foreach (IModule module in modules)
                {
                    if (!DependsOnPending(module, modules))
                    {
                        next = module;
                        break;
                    }
                }
                modules.Remove(next);
                m_modules.Add(next);
                next.OnApplicationStart(this);
            }
        }

        private static bool DependsOnPending(IModule module, List<IModule> pending)
        {
            foreach (ModuleDependencyAttribute dependency in module.GetType().GetCustomAttributes(typeof(ModuleDependencyAttribute), true))
            {
                foreach (Type type in dependency.Modules)
                {
                    foreach (IModule other in pending)
                    {
                        if (other != module && type.IsInstanceOfType(other))
                            return true;
                    }
                }
            }
            return false;
        }
    }

    public static class CommunitySystem
    {
        private static CommunityContext m_context;

        public static CommunityContext CurrentContext
        {
            get
            {
                CommunityContext context;
                List<IModule> modules = new List<IModule>();
                lock (typeof(CommunitySystem))
                {
                    if (m_context != null)
                        return m_context;
                    context = m_context = new CommunityContext();
                    foreach (TypeElement element in LormeVexServerCommunitySection.Instance.Modules)
                    {
                        modules.Add((IModule)Activator.CreateInstance(element.Type));
                    }
                }
                context.Start(modules);
                return context;
            }
        }
    }
}

namespace LormeVexServer.Community.Modules
{
    /// <summary>
    /// The modules a module needs started before it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        private readonly Type[] m_modules;

        public ModuleDependencyAttribute(params Type[] modules)
        {
            m_modules = modules;
        }

        public Type[] Modules
        {
            get { return m_modules; }
        }
    }
}

namespace LormeVexServer.Community.Licensing
{
    /// <summary>
    /// The licence check. No licence is installed here, so a check refuses: IsLicensed is false and
    /// Validate throws a LicenseException. Code that the framework runs as trusted (between
    /// BeginTrustedMode and EndTrustedMode on the same thread) is not checked.
    /// </summary>
    public static class LicenseProvider
    {
        [ThreadStatic]
        private static int t_trustedDepth;

        public static void BeginTrustedMode()
        {
            t_trustedDepth++;
        }

        public static void EndTrustedMode()
        {
            if (t_trustedDepth > 0)
                t_trustedDepth--;
        }

        public static bool IsLicensed(Type type)
        {
            return t_trustedDepth > 0;
        }

        public static void Validate(Type type)
        {
            if (!IsLicensed(type))
                throw new System.ComponentModel.LicenseException(type, null, "No valid license was found for '" + type.FullName + "'.");
        }
    }
}
