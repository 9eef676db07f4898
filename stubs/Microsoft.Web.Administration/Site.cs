// Stand-in for the IIS 7 configuration API (Microsoft.Web.Administration): sites, their
// applications, virtual directories and bindings, each a view on its element of the
// applicationHost.config-style document the ServerManager holds in memory.

using System;
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XElement sitesElement)
            : base(sitesElement, null, "site")
        {
        }

        internal override Site Wrap(XElement element)
        {
            return new Site(element);
        }

        /// <summary>
        /// The site of that name, or null.
        /// </summary>
        public Site this[string name]
        {
            get { return Find("name", name); }
        }

        /// <summary>
        /// Adds a site with the next free id, a root application "/" whose root virtual directory
        /// points at physicalPath, and one http binding on the port for all addresses and hosts.
        /// </summary>
        public Site Add(string name, string physicalPath, int port)
        {
            int id = 0;
            foreach (XElement site in Owner.Elements("site"))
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
            AddUnique(element, "name", string.Format("a site named '{0}' already exists.", name));
            return new Site(element);
        }
    }

    public sealed class Site : ConfigurationElement
    {
        internal Site(XElement element)
            : base(element)
        {
        }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(Element); }
        }
    }

    public sealed class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement siteElement)
            : base(siteElement, null, "application")
        {
        }

        internal override Application Wrap(XElement element)
        {
            return new Application(element);
        }

        internal static XElement CreateApplicationElement(string path, string physicalPath)
        {
            return new XElement("application",
                new XAttribute("path", path),
                VirtualDirectoryCollection.CreateVirtualDirectoryElement("/", physicalPath));
        }

        /// <summary>
        /// The application with that virtual path ("/", "/shop"), or null. By position (this[int]),
        /// the root application is the first one of a site made by SiteCollection.Add.
        /// </summary>
        public Application this[string path]
        {
            get { return Find("path", path); }
        }

        /// <summary>
        /// Adds an application whose root virtual directory points at physicalPath. It has no pool
        /// of its own until ApplicationPoolName is set.
        /// </summary>
        public Application Add(string path, string physicalPath)
        {
            XElement element = CreateApplicationElement(path, physicalPath);
            AddUnique(element, "path", string.Format("the site '{0}' already has an application '{1}'.", (string)Owner.Attribute("name"), path));
            return new Application(element);
        }
    }

    public sealed class Application : ConfigurationElement
    {
        internal Application(XElement element)
            : base(element)
        {
        }

        public string Path
        {
            get { return (string)Element.Attribute("path"); }
        }

        /// <summary>
        /// The application's own pool; without one, the pool of the site's applicationDefaults,
        /// then that of the server's applicationDefaults.
        /// </summary>
        public string ApplicationPoolName
        {
            get
            {
                if (Element.Attribute("applicationPool") != null)
                {
                    return (string)Element.Attribute("applicationPool");
                }
                XElement site = Element.Parent;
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
                Element.SetAttributeValue("applicationPool", value);
            }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Element); }
        }
    }

    public sealed class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement applicationElement)
            : base(applicationElement, null, "virtualDirectory")
        {
        }

        internal override VirtualDirectory Wrap(XElement element)
        {
            return new VirtualDirectory(element);
        }

        internal static XElement CreateVirtualDirectoryElement(string path, string physicalPath)
        {
            return new XElement("virtualDirectory",
                new XAttribute("path", path),
                new XAttribute("physicalPath", physicalPath ?? string.Empty));
        }

        /// <summary>
        /// Adds a virtual directory; its path is relative to the application ("/images").
        /// </summary>
        public VirtualDirectory Add(string path, string physicalPath)
        {
            XElement element = CreateVirtualDirectoryElement(path, physicalPath);
            AddUnique(element, "path", string.Format("the application '{0}' already has a virtual directory '{1}'.", (string)Owner.Attribute("path"), path));
            return new VirtualDirectory(element);
        }
    }

    public sealed class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element)
            : base(element)
        {
        }

        public string Path
        {
            get { return (string)Element.Attribute("path"); }
        }

        public string PhysicalPath
        {
            get { return (string)Element.Attribute("physicalPath"); }
            set { Element.SetAttributeValue("physicalPath", value ?? string.Empty); }
        }
    }

    public sealed class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        internal BindingCollection(XElement siteElement)
            : base(siteElement, "bindings", "binding")
        {
        }

        internal override Binding Wrap(XElement element)
        {
            return new Binding(element);
        }

        internal static XElement CreateBindingElement(string bindingInformation, string bindingProtocol)
        {
            return new XElement("binding",
                new XAttribute("protocol", bindingProtocol),
                new XAttribute("bindingInformation", bindingInformation));
        }

        public void Clear()
        {
            XElement bindings = Owner.Element("bindings");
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
            XElement bindings = ServerManager.GetOrAddElement(Owner, "bindings");
            XElement element = CreateBindingElement(bindingInformation, bindingProtocol);
            bindings.Add(element);
            return new Binding(element);
        }
    }

    public sealed class Binding : ConfigurationElement
    {
        internal Binding(XElement element)
            : base(element)
        {
        }

        public string Protocol
        {
            get { return (string)Element.Attribute("protocol"); }
        }

        public string BindingInformation
        {
            get { return (string)Element.Attribute("bindingInformation"); }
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
