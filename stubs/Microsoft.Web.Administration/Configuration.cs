// Stand-in for the IIS 7 configuration API (Microsoft.Web.Administration): reading a configuration
// section of the applicationHost.config-style document, for a <location path> or the whole server.
// An attribute is taken from the most specific place that sets it: the location itself, its parent
// locations ("Site/app", then "Site"), the server level, then the section's built-in default.

using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Configuration
    {
        private XElement _root;

        internal Configuration(XElement root)
        {
            _root = root;
        }

        /// <summary>
        /// The path of every <location> element, in file order.
        /// </summary>
        public string[] GetLocationPaths()
        {
            List<string> paths = new List<string>();
            foreach (XElement location in _root.Elements("location"))
            {
                string path = (string)location.Attribute("path");
                if (path != null && !paths.Contains(path))
                {
                    paths.Add(path);
                }
            }
            return paths.ToArray();
        }

        /// <summary>
        /// The section named by sectionPath ("system.webServer/security/authentication/...") as it
        /// applies to locationPath ("" or null for the server level).
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            List<XElement> sources = new List<XElement>();

            string location = (locationPath ?? string.Empty).Trim('/');
            while (location.Length > 0)
            {
                AddSections(sources, sectionPath, location);
                int slash = location.LastIndexOf('/');
                location = slash < 0 ? string.Empty : location.Substring(0, slash);
            }
            AddSections(sources, sectionPath, string.Empty);
            AddSection(sources, _root, sectionPath);

            return new ConfigurationSection(sectionPath, sources);
        }

        private void AddSections(List<XElement> sources, string sectionPath, string locationPath)
        {
            foreach (XElement location in _root.Elements("location"))
            {
                string path = ((string)location.Attribute("path") ?? string.Empty).Trim('/');
                if (path == ".")
                {
                    path = string.Empty;
                }
                if (string.Equals(path, locationPath, StringComparison.OrdinalIgnoreCase))
                {
                    AddSection(sources, location, sectionPath);
                }
            }
        }

        private static void AddSection(List<XElement> sources, XElement container, string sectionPath)
        {
            XElement element = container;
            foreach (string name in sectionPath.Split('/'))
            {
                element = element.Element(name);
                if (element == null)
                {
                    return;
                }
            }
            sources.Add(element);
        }
    }

    public sealed class ConfigurationSection
    {
        private ConfigurationAttributeCollection _attributes;

        internal ConfigurationSection(string sectionPath, List<XElement> sources)
        {
            _attributes = new ConfigurationAttributeCollection(sectionPath, sources);
        }

        public ConfigurationAttributeCollection Attributes
        {
            get { return _attributes; }
        }
    }

    public sealed class ConfigurationAttributeCollection
    {
        /// <summary>
        /// The built-in defaults of the sections the callers read; their types give the types of
        /// the values read from the file.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, object>> Defaults = CreateDefaults();

        private string _sectionPath;
        private List<XElement> _sources;

        internal ConfigurationAttributeCollection(string sectionPath, List<XElement> sources)
        {
            _sectionPath = sectionPath;
            _sources = sources;
        }

        private static Dictionary<string, Dictionary<string, object>> CreateDefaults()
        {
            Dictionary<string, Dictionary<string, object>> defaults = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

            Dictionary<string, object> anonymousAuthentication = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            anonymousAuthentication["enabled"] = true;
            anonymousAuthentication["userName"] = "IUSR";
            defaults["system.webServer/security/authentication/anonymousAuthentication"] = anonymousAuthentication;

            return defaults;
        }

        /// <summary>
        /// The attribute as it applies; its Value is null when nothing sets it and it has no
        /// default.
        /// </summary>
        public ConfigurationAttribute this[string attributeName]
        {
            get
            {
                object defaultValue = null;
                Dictionary<string, object> sectionDefaults;
                if (Defaults.TryGetValue(_sectionPath, out sectionDefaults))
                {
                    sectionDefaults.TryGetValue(attributeName, out defaultValue);
                }

                foreach (XElement source in _sources)
                {
                    XAttribute attribute = source.Attribute(attributeName);
                    if (attribute != null)
                    {
                        return new ConfigurationAttribute(Convert(attribute.Value, defaultValue));
                    }
                }
                return new ConfigurationAttribute(defaultValue);
            }
        }

        private static object Convert(string text, object defaultValue)
        {
            if (defaultValue is bool)
            {
                return bool.Parse(text);
            }
            return text;
        }
    }

    public sealed class ConfigurationAttribute
    {
        private object _value;

        internal ConfigurationAttribute(object value)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
