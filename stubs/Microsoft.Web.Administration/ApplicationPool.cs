// Stand-in for the IIS 7 configuration API (Microsoft.Web.Administration): application pools, their
// process model (identity, idle timeout) and running state, and the enums they use. A pool is a
// view on its <add> element under <applicationPools>; what the pool does not set itself comes from
// <applicationPoolDefaults>.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public sealed class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        private ServerManager _serverManager;
        private XElement _poolsElement;

        internal ApplicationPoolCollection(ServerManager serverManager, XElement poolsElement)
        {
            _serverManager = serverManager;
            _poolsElement = poolsElement;
        }

        /// <summary>
        /// The pool of that name, or null.
        /// </summary>
        public ApplicationPool this[string name]
        {
            get
            {
                XElement element = ServerManager.FindByName(_poolsElement.Elements("add"), name);
                return element == null ? null : new ApplicationPool(_serverManager, element);
            }
        }

        /// <summary>
        /// A new pool that is not in the collection yet; it is set up and then given to Add.
        /// </summary>
        public ApplicationPool CreateElement()
        {
            return new ApplicationPool(_serverManager, new XElement("add"));
        }

        public ApplicationPool Add(ApplicationPool element)
        {
            if (this[element.Name] != null)
            {
                throw new InvalidOperationException(string.Format("Cannot add duplicate collection entry: an application pool named '{0}' already exists.", element.Name));
            }
            ServerManager.AddAfterLast(_poolsElement, element.Element);
            return element;
        }

        public void Remove(ApplicationPool element)
        {
            element.Element.Remove();
        }

        public IEnumerator<ApplicationPool> GetEnumerator()
        {
            List<ApplicationPool> pools = new List<ApplicationPool>();
            foreach (XElement element in _poolsElement.Elements("add"))
            {
                pools.Add(new ApplicationPool(_serverManager, element));
            }
            return pools.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ApplicationPool
    {
        const string DefaultRuntimeVersion = "v4.0";

        private ServerManager _serverManager;
        private XElement _element;

        internal ApplicationPool(ServerManager serverManager, XElement element)
        {
            _serverManager = serverManager;
            _element = element;
        }

        internal XElement Element
        {
            get { return _element; }
        }

        public string Name
        {
            get { return (string)_element.Attribute("name"); }
            set { _element.SetAttributeValue("name", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get
            {
                string text = GetInheritedAttribute("managedPipelineMode");
                if (text == null)
                {
                    return ManagedPipelineMode.Integrated;
                }
                return (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), text, true);
            }
            set
            {
                _element.SetAttributeValue("managedPipelineMode", value.ToString());
            }
        }

        public string ManagedRuntimeVersion
        {
            get
            {
                string text = GetInheritedAttribute("managedRuntimeVersion");
                return text ?? DefaultRuntimeVersion;
            }
            set
            {
                _element.SetAttributeValue("managedRuntimeVersion", value);
            }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(_element, _serverManager.ApplicationPoolDefaultsElement); }
        }

        /// <summary>
        /// The running state. A pool that was never stopped runs, as a pool that starts
        /// automatically does.
        /// </summary>
        public ObjectState State
        {
            get
            {
                string text = (string)_element.Attribute("state");
                if (text == null)
                {
                    return ObjectState.Started;
                }
                ObjectState state;
                if (!Enum.TryParse(text, true, out state))
                {
                    return ObjectState.Unknown;
                }
                return state;
            }
        }

        /// <summary>
        /// Starts the pool at once; this does not wait for CommitChanges.
        /// </summary>
        public ObjectState Start()
        {
            _serverManager.WritePoolState(_element, ObjectState.Started);
            return ObjectState.Started;
        }

        /// <summary>
        /// Stops the pool at once; this does not wait for CommitChanges.
        /// </summary>
        public ObjectState Stop()
        {
            _serverManager.WritePoolState(_element, ObjectState.Stopped);
            return ObjectState.Stopped;
        }

        private string GetInheritedAttribute(string name)
        {
            if (_element.Attribute(name) != null)
            {
                return (string)_element.Attribute(name);
            }
            XElement defaults = _serverManager.ApplicationPoolDefaultsElement;
            if (defaults != null && defaults.Attribute(name) != null)
            {
                return (string)defaults.Attribute(name);
            }
            return null;
        }
    }

    /// <summary>
    /// The <processModel> child of a pool (or of the pool defaults). An attribute the pool does not
    /// set is read from the pool defaults, then from the built-in default.
    /// </summary>
    public sealed class ApplicationPoolProcessModel
    {
        private static readonly TimeSpan DefaultIdleTimeout = TimeSpan.FromMinutes(20);

        private XElement _owner;
        private XElement _defaultsOwner;

        internal ApplicationPoolProcessModel(XElement owner, XElement defaultsOwner)
        {
            _owner = owner;
            _defaultsOwner = defaultsOwner;
        }

        public ProcessModelIdentityType IdentityType
        {
            get
            {
                string text = GetAttribute("identityType");
                if (text == null)
                {
                    return ProcessModelIdentityType.ApplicationPoolIdentity;
                }
                return (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), text, true);
            }
        }

        public string UserName
        {
            get { return GetAttribute("userName") ?? string.Empty; }
        }

        public TimeSpan IdleTimeout
        {
            get
            {
                string text = GetAttribute("idleTimeout");
                if (text == null)
                {
                    return DefaultIdleTimeout;
                }
                return TimeSpan.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                XElement processModel = ServerManager.GetOrAddElement(_owner, "processModel");
                processModel.SetAttributeValue("idleTimeout", value.ToString());
            }
        }

        private string GetAttribute(string name)
        {
            string text = GetAttribute(_owner, name);
            if (text == null && _defaultsOwner != null)
            {
                text = GetAttribute(_defaultsOwner, name);
            }
            return text;
        }

        private static string GetAttribute(XElement owner, string name)
        {
            XElement processModel = owner.Element("processModel");
            if (processModel == null)
            {
                return null;
            }
            return (string)processModel.Attribute(name);
        }
    }
}
