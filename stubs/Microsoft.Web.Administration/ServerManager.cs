// Stand-in for the IIS 7 configuration API (Microsoft.Web.Administration): the ServerManager, which
// reads the server's sites and application pools from an applicationHost.config-style XML file,
// holds changes in memory and writes them back on CommitChanges, plus the server-wide application
// and application pool defaults.
//
// The file is named by appSettings["ApplicationHostConfigPath"] of the running program's config
// file (relative to the program's base directory); without the setting it is applicationHost.config
// in the base directory. A missing file gives a fresh server: the pool DefaultAppPool, no sites.

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        const string PathSetting = "ApplicationHostConfigPath";
        const string DefaultFileName = "applicationHost.config";

        private string _path;
        private XDocument _document;
        private XElement _applicationPoolsElement;
        private XElement _sitesElement;

        public ServerManager()
        {
            _path = GetConfigurationPath();
            if (File.Exists(_path))
            {
                _document = XDocument.Load(_path);
            }
            else
            {
                _document = CreateFreshDocument();
            }

            XElement root = _document.Root;
            XElement host = GetOrAddElement(root, "system.applicationHost");
            _applicationPoolsElement = GetOrAddElement(host, "applicationPools");
            GetOrAddElement(_applicationPoolsElement, "applicationPoolDefaults");
            _sitesElement = GetOrAddElement(host, "sites");
        }

        #region Properties

        public SiteCollection Sites
        {
            get { return new SiteCollection(_sitesElement); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(this, _applicationPoolsElement); }
        }

        public ApplicationDefaults ApplicationDefaults
        {
            get { return new ApplicationDefaults(_sitesElement); }
        }

        public ApplicationPoolDefaults ApplicationPoolDefaults
        {
            get { return new ApplicationPoolDefaults(ApplicationPoolDefaultsElement); }
        }

        internal XElement ApplicationPoolDefaultsElement
        {
            get { return _applicationPoolsElement.Element("applicationPoolDefaults"); }
        }

        #endregion

        #region Methods

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(_document.Root);
        }

        /// <summary>
        /// Writes the configuration held in memory to the file. The running state of a pool is not
        /// configuration: the state the file holds (written by Start/Stop of any manager) is kept.
        /// </summary>
        public void CommitChanges()
        {
            if (File.Exists(_path))
            {
                XDocument current = XDocument.Load(_path);
                XElement currentPools = FindPoolsElement(current);
                if (currentPools != null)
                {
                    foreach (XElement pool in _applicationPoolsElement.Elements("add"))
                    {
                        XElement stored = FindByName(currentPools.Elements("add"), (string)pool.Attribute("name"));
                        if (stored != null && stored.Attribute("state") != null)
                        {
                            pool.SetAttributeValue("state", (string)stored.Attribute("state"));
                        }
                    }
                }
            }

            string directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            _document.Save(_path);
        }

        /// <summary>
        /// Nothing is held open: the file is read in the constructor and written in CommitChanges.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// A pool's running state changes at once, as a started or stopped worker does: it is set
        /// on the pool in memory and on the same pool in the file, without the other pending
        /// changes of this manager. A pool that is not in the file yet changes in memory only.
        /// </summary>
        internal void WritePoolState(XElement pool, ObjectState state)
        {
            pool.SetAttributeValue("state", state.ToString());

            if (!File.Exists(_path))
            {
                return;
            }
            XDocument current = XDocument.Load(_path);
            XElement currentPools = FindPoolsElement(current);
            if (currentPools == null)
            {
                return;
            }
            XElement stored = FindByName(currentPools.Elements("add"), (string)pool.Attribute("name"));
            if (stored != null)
            {
                stored.SetAttributeValue("state", state.ToString());
                current.Save(_path);
            }
        }

        #endregion

        #region Helpers

        private static string GetConfigurationPath()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string setting = ConfigurationManager.AppSettings[PathSetting];
            if (string.IsNullOrEmpty(setting))
            {
                return Path.Combine(baseDirectory, DefaultFileName);
            }
            // An absolute setting is kept as it is by Path.Combine.
            return Path.Combine(baseDirectory, setting);
        }

        /// <summary>
        /// The configuration of a newly installed server: one pool, DefaultAppPool, which new
        /// applications use, and no sites.
        /// </summary>
        private static XDocument CreateFreshDocument()
        {
            return new XDocument(
                new XElement("configuration",
                    new XElement("system.applicationHost",
                        new XElement("applicationPools",
                            new XElement("add", new XAttribute("name", "DefaultAppPool")),
                            new XElement("applicationPoolDefaults",
                                new XAttribute("managedRuntimeVersion", "v4.0"),
                                new XElement("processModel", new XAttribute("identityType", "ApplicationPoolIdentity")))),
                        new XElement("sites",
                            new XElement("applicationDefaults", new XAttribute("applicationPool", "DefaultAppPool"))))));
        }

        private static XElement FindPoolsElement(XDocument document)
        {
            XElement host = document.Root.Element("system.applicationHost");
            if (host == null)
            {
                return null;
            }
            return host.Element("applicationPools");
        }

        internal static XElement GetOrAddElement(XElement parent, string name)
        {
            XElement element = parent.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                parent.Add(element);
            }
            return element;
        }

        /// <summary>
        /// Names of sites and pools, like paths of applications and virtual directories, are
        /// compared without regard to case.
        /// </summary>
        internal static XElement FindByAttribute(IEnumerable<XElement> elements, string attributeName, string value)
        {
            foreach (XElement element in elements)
            {
                if (string.Equals((string)element.Attribute(attributeName), value, StringComparison.OrdinalIgnoreCase))
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// The attribute from the first of the elements that sets it (a missing element sets
        /// nothing), or null.
        /// </summary>
        internal static string FirstAttribute(string name, params XElement[] elements)
        {
            foreach (XElement element in elements)
            {
                if (element != null && element.Attribute(name) != null)
                {
                    return (string)element.Attribute(name);
                }
            }
            return null;
        }

        /// <summary>
        /// An enum value as the file spells it (in any case); missing when the file does not set it.
        /// </summary>
        internal static T ParseEnum<T>(string text, T missing) where T : struct
        {
            return text == null ? missing : (T)Enum.Parse(typeof(T), text, true);
        }

        internal static XElement FindByName(IEnumerable<XElement> elements, string name)
        {
            return FindByAttribute(elements, "name", name);
        }

        /// <summary>
        /// Puts a new entry after the last one of its kind, so entries stay ahead of the defaults
        /// elements that share their parent.
        /// </summary>
        internal static void AddAfterLast(XElement parent, XElement element)
        {
            XElement last = null;
            foreach (XElement sibling in parent.Elements(element.Name))
            {
                last = sibling;
            }
            if (last != null)
            {
                last.AddAfterSelf(element);
            }
            else
            {
                parent.AddFirst(element);
            }
        }

        #endregion
    }

    /// <summary>
    /// The server-wide defaults of new applications (sites/applicationDefaults).
    /// </summary>
    public sealed class ApplicationDefaults
    {
        private XElement _sitesElement;

        internal ApplicationDefaults(XElement sitesElement)
        {
            _sitesElement = sitesElement;
        }

        public string ApplicationPoolName
        {
            get
            {
                return ServerManager.FirstAttribute("applicationPool", _sitesElement.Element("applicationDefaults")) ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// The server-wide defaults of application pools (applicationPools/applicationPoolDefaults).
    /// </summary>
    public sealed class ApplicationPoolDefaults
    {
        private XElement _element;

        internal ApplicationPoolDefaults(XElement element)
        {
            _element = element;
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(_element, null); }
        }
    }
}
