// Stand-in for the IIS 7 configuration API (Microsoft.Web.Administration): sites, their
// applications, virtual directories and bindings, each a view on its element of the
// applicationHost.config-style document the ServerManager holds in memory.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SiteCollection : IEnumerable<Site>
    {
        private XElement _sitesElement;

        internal SiteCollection(XElement sitesElement)
        {
            _sitesElement = sitesElement;
        }

        /// <summary>
        /// The site of that name, or null.
        /// </summary>
        public Site this[string name]
        {
            get
            {
                XElement element = ServerManager.FindByName(_sitesElement.Elements("site"), name);
                return element == null ? null : new Site(element);
            }
        }

        /// <summary>
        /// Adds a site with the next free id, a root application "/" whose root virtual directory
        /// points at physicalPath, and one http binding on the port for all addresses and hosts.
        /// </summary>
        public Site Add(string name, string physicalPath, int port)
        {
            if (this[name] != null)
            {
                throw new InvalidOperationException(string.Format("Cannot add duplicate collection entry: a site named '{0}' already exists.", name));
            }

            int id = 0;
            foreach (XElement site in _sitesElement.Elements("site"))
            {
                int siteId;
                if (int.TryParse((string)site.Attribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out siteId) && siteId > id)
                {
                    id = siteId;
                }
            }

            XElement element = new XElement("site",
                new XAttribute("name", name),
                new XAttribute("id", (id + 1).ToString(CultureInfo.InvariantCulture)),
                ApplicationCollection.CreateApplicationElement("/", physicalPath),
                new XElement("bindings",
                    BindingCollection.CreateBindingElement("*:" + port.ToString(CultureInfo.InvariantCulture) + ":", "http")));
            ServerManager.AddAfterLast(_sitesElement, element);
            return new Site(element);
        }

        public void Remove(Site element)
        {
            element.Element.Remove();
        }

        public IEnumerator<Site> GetEnumerator()
        {
            List<Site> sites = new List<Site>();
            foreach (XElement element in _sitesElement.Elements("site"))
            {
                sites.Add(new Site(element));
            }
            return sites.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Site
    {
        private XElement _element;

        internal Site(XElement element)
        {
            _element = element;
        }

        internal XElement Element
        {
            get { return _element; }
        }

        public string Name
        {
            get { return (string)_element.Attribute("name"); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(_element); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(_element); }
        }
    }

    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        private XElement _siteElement;

        internal ApplicationCollection(XElement siteElement)
        {
            _siteElement = siteElement;
        }

        internal static XElement CreateApplicationElement(string path, string physicalPath)
        {
            return new XElement("application",
                new XAttribute("path", path),
                VirtualDirectoryCollection.CreateVirtualDirectoryElement("/", physicalPath));
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (XElement element in _siteElement.Elements("application"))
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// The application at that position, in the order of the file; the root application is
        /// the first one of a site made by SiteCollection.Add.
        /// </summary>
        public Application this[int index]
        {
            get
            {
                int i = 0;
                foreach (XElement element in _siteElement.Elements("application"))
                {
                    if (i == index)
                    {
                        return new Application(element);
                    }
                    i++;
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// The application with that virtual path ("/", "/shop"), or null.
        /// </summary>
        public Application this[string path]
        {
            get
            {
                XElement element = ServerManager.FindByAttribute(_siteElement.Elements("application"), "path", path);
                return element == null ? null : new Application(element);
            }
        }

        /// <summary>
        /// Adds an application whose root virtual directory points at physicalPath. It has no pool
        /// of its own until ApplicationPoolName is set.
        /// </summary>
        public Application Add(string path, string physicalPath)
        {
            if (this[path] != null)
            {
                throw new InvalidOperationException(string.Format("Cannot add duplicate collection entry: the site '{0}' already has an application '{1}'.", (string)_siteElement.Attribute("name"), path));
            }
            XElement element = CreateApplicationElement(path, physicalPath);
            ServerManager.AddAfterLast(_siteElement, element);
            return new Application(element);
        }

        public void Remove(Application element)
        {
            element.Element.Remove();
        }

        public IEnumerator<Application> GetEnumerator()
        {
            List<Application> applications = new List<Application>();
            foreach (XElement element in _siteElement.Elements("application"))
            {
                applications.Add(new Application(element));
            }
            return applications.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Application
    {
        private XElement _element;

        internal Application(XElement element)
        {
            _element = element;
        }

        internal XElement Element
        {
            get { return _element; }
        }

        public string Path
        {
            get { return (string)_element.Attribute("path"); }
        }

        /// <summary>
        /// The application's own pool; without one, the pool of the site's applicationDefaults,
        /// then that of the server's applicationDefaults.
        /// </summary>
        public string ApplicationPoolName
        {
            get
            {
                if (_element.Attribute("applicationPool") != null)
                {
                    return (string)_element.Attribute("applicationPool");
                }
                XElement site = _element.Parent;
                while (site != null)
                {
                    XElement defaults = site.Element("applicationDefaults");
                    if (defaults != null && defaults.Attribute("applicationPool") != null)
                    {
                        return (string)defaults.Attribute("applicationPool");
                    }
                    site = site.Parent;
                }
                return string.Empty;
            }
            set
            {
                _element.SetAttributeValue("applicationPool", value);
            }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(_element); }
        }
    }

    public sealed class VirtualDirectoryCollection
    {
        private XElement _applicationElement;

        internal VirtualDirectoryCollection(XElement applicationElement)
        {
            _applicationElement = applicationElement;
        }

        internal static XElement CreateVirtualDirectoryElement(string path, string physicalPath)
        {
            return new XElement("virtualDirectory",
                new XAttribute("path", path),
                new XAttribute("physicalPath", physicalPath ?? string.Empty));
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (XElement element in _applicationElement.Elements("virtualDirectory"))
                {
                    count++;
                }
                return count;
            }
        }

        public VirtualDirectory this[int index]
        {
            get
            {
                int i = 0;
                foreach (XElement element in _applicationElement.Elements("virtualDirectory"))
                {
                    if (i == index)
                    {
                        return new VirtualDirectory(element);
                    }
                    i++;
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Adds a virtual directory; its path is relative to the application ("/images").
        /// </summary>
        public VirtualDirectory Add(string path, string physicalPath)
        {
            if (ServerManager.FindByAttribute(_applicationElement.Elements("virtualDirectory"), "path", path) != null)
            {
                throw new InvalidOperationException(string.Format("Cannot add duplicate collection entry: the application '{0}' already has a virtual directory '{1}'.", (string)_applicationElement.Attribute("path"), path));
            }
            XElement element = CreateVirtualDirectoryElement(path, physicalPath);
            ServerManager.AddAfterLast(_applicationElement, element);
            return new VirtualDirectory(element);
        }
    }

    public sealed class VirtualDirectory
    {
        private XElement _element;

        internal VirtualDirectory(XElement element)
        {
            _element = element;
        }

        public string Path
        {
            get { return (string)_element.Attribute("path"); }
        }

        public string PhysicalPath
        {
            get { return (string)_element.Attribute("physicalPath"); }
            set { _element.SetAttributeValue("physicalPath", value ?? string.Empty); }
        }
    }

    public sealed class BindingCollection : IEnumerable<Binding>
    {
        private XElement _siteElement;

        internal BindingCollection(XElement siteElement)
        {
            _siteElement = siteElement;
        }

        internal static XElement CreateBindingElement(string bindingInformation, string bindingProtocol)
        {
            return new XElement("binding",
                new XAttribute("protocol", bindingProtocol),
                new XAttribute("bindingInformation", bindingInformation));
        }

        public void Clear()
        {
            XElement bindings = _siteElement.Element("bindings");
            if (bindings != null)
            {
                bindings.RemoveNodes();
            }
        }

        /// <summary>
        /// Adds a binding; bindingInformation is "address:port:host", for example "*:80:" for every
        /// address and host on port 80.
        /// </summary>
        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            XElement bindings = ServerManager.GetOrAddElement(_siteElement, "bindings");
            XElement element = CreateBindingElement(bindingInformation, bindingProtocol);
            bindings.Add(element);
            return new Binding(element);
        }

        public IEnumerator<Binding> GetEnumerator()
        {
            List<Binding> list = new List<Binding>();
            XElement bindings = _siteElement.Element("bindings");
            if (bindings != null)
            {
                foreach (XElement element in bindings.Elements("binding"))
                {
                    list.Add(new Binding(element));
                }
            }
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Binding
    {
        private XElement _element;

        internal Binding(XElement element)
        {
            _element = element;
        }

        public string Protocol
        {
            get { return (string)_element.Attribute("protocol"); }
        }

        public string BindingInformation
        {
            get { return (string)_element.Attribute("bindingInformation"); }
        }

        /// <summary>
        /// The host name part of "address:port:host"; empty when the binding answers every host
        /// or is not in that form.
        /// </summary>
        public string Host
        {
            get
            {
                string address, port, host;
                if (!Split(out address, out port, out host))
                {
                    return string.Empty;
                }
                return host;
            }
        }

        /// <summary>
        /// The address and port of "address:port:host"; "*" or an empty address is any address.
        /// Null when the information is not in that form (bindings of other protocols).
        /// </summary>
        public IPEndPoint EndPoint
        {
            get
            {
                string addressText, portText, host;
                if (!Split(out addressText, out portText, out host))
                {
                    return null;
                }

                int port;
                if (!int.TryParse(portText, NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > IPEndPoint.MaxPort)
                {
                    return null;
                }

                IPAddress address;
                if (addressText.Length == 0 || addressText == "*")
                {
                    address = IPAddress.Any;
                }
                else if (!IPAddress.TryParse(addressText.Trim('[', ']'), out address))
                {
                    return null;
                }
                return new IPEndPoint(address, port);
            }
        }

        /// <summary>
        /// The host comes after the last colon and the port before it, so an IPv6 address in
        /// brackets keeps its own colons.
        /// </summary>
        private bool Split(out string address, out string port, out string host)
        {
            address = port = host = null;
            string information = BindingInformation ?? string.Empty;
            int last = information.LastIndexOf(':');
            if (last <= 0)
            {
                return false;
            }
            int middle = information.LastIndexOf(':', last - 1);
            if (middle < 0)
            {
                return false;
            }
            address = information.Substring(0, middle);
            port = information.Substring(middle + 1, last - middle - 1);
            host = information.Substring(last + 1);
            return true;
        }
    }
}
