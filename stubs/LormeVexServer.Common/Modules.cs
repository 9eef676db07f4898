// Stand-in for the Common framework (LormeVexServer.Common): Common modules. A module is listed
// under <modules> of <lormeVexServerCommon>; Settings.ModuleContext creates and starts them. A module
// may describe its administration tree (IModuleTreeNode) and say, with ModuleDisplayAttribute,
// whether it shows in the admin menu and in the module access rights.

using System;
using System.Collections;
using System.Collections.Generic;

namespace LormeVexServer.Common.Modules
{
    public interface IModule
    {
        string Name { get; }

        string UniqueName { get; }

        IModuleTreeNode AdministrationNode { get; }

        void OnApplicationStart(IModuleContext context);
    }

    public interface IModuleContext
    {
        IModule[] Modules { get; }
    }

    internal class ModuleContext : IModuleContext
    {
        private readonly List<IModule> m_modules = new List<IModule>();

        internal void Add(IModule module)
        {
            m_modules.Add(module);
        }

        public IModule[] Modules
        {
            get { return m_modules.ToArray(); }
        }
    }

    public interface IModuleTreeNode
    {
        string UniqueName { get; }

        string Title { get; }

        string SmallIconUrl { get; }

        IList Children { get; }
    }

    public class ModuleTreeNode : IModuleTreeNode
    {
        private readonly string m_uniqueName;
        private readonly string m_title;
        private readonly string m_smallIconUrl;
        private readonly ArrayList m_children = new ArrayList();

        public ModuleTreeNode(string uniqueName, string title, string smallIconUrl)
        {
            m_uniqueName = uniqueName;
            m_title = title;
            m_smallIconUrl = smallIconUrl;
        }

        public string UniqueName
        {
            get { return m_uniqueName; }
        }

        public string Title
        {
            get { return m_title; }
        }

        public string SmallIconUrl
        {
            get { return m_smallIconUrl; }
        }

        public IList Children
        {
            get { return m_children; }
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ModuleDisplayAttribute : Attribute
    {
        private bool m_displayInMenu;
        private bool m_displayInAccessRights;

        public bool DisplayInMenu
        {
            get { return m_displayInMenu; }
            set { m_displayInMenu = value; }
        }

        public bool DisplayInAccessRights
        {
            get { return m_displayInAccessRights; }
            set { m_displayInAccessRights = value; }
        }
    }
}
