// Stand-in for the IIS 7 configuration API (Microsoft.Web.Administration): application pools, their
// process model (identity, idle timeout) and running state, and the enums they use. A pool is a
// view on its <add> element under <applicationPools>; what the pool does not set itself comes from
// <applicationPoolDefaults>.

using System;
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

    public sealed class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        private ServerManager _serverManager;

        internal ApplicationPoolCollection(ServerManager serverManager, XElement poolsElement)
            : base(poolsElement, null, "add")
        {
            _serverManager = serverManager;
        }

        internal override ApplicationPool Wrap(XElement element)
        {
            return new ApplicationPool(_serverManager, element);
        }

        /// <summary>
        /// The pool of that name, or null.
        /// </summary>
        public ApplicationPool this[string name]
        {
            get { return Find("name", name); }
        }

        /// <summary>
        /// A new pool that is not in the collection yet; it is set up and then given to Add.
        /// </summary>
        public ApplicationPool CreateElement()
        {
            return Wrap(new XElement("add"));
        }

        public ApplicationPool Add(ApplicationPool element)
        {
            AddUnique(element.Element, "name", string.Format("an application pool named '{0}' already exists.", element.Name));
            return element;
        }
    }

    public sealed class ApplicationPool : ConfigurationElement
    {
        const string DefaultRuntimeVersion = "v4.0";

        private ServerManager _serverManager;

        internal ApplicationPool(ServerManager serverManager, XElement element)
            : base(element)
        {
            _serverManager = serverManager;
        }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
            set { Element.SetAttributeValue("name", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get
            {
                return ServerManager.ParseEnum(GetInheritedAttribute("managedPipelineMode"), ManagedPipelineMode.Integrated);
            }
            set
            {
                Element.SetAttributeValue("managedPipelineMode", value.ToString());
            }
        }

        public string ManagedRuntimeVersion
        {
            get
            {
                return GetInheritedAttribute("managedRuntimeVersion") ?? DefaultRuntimeVersion;
            }
            set
            {
                Element.SetAttributeValue("managedRuntimeVersion", value);
            }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(Element, _serverManager.ApplicationPoolDefaultsElement); }
        }

        /// <summary>
        /// The running state. A pool that was never stopped runs, as a pool that starts
        /// automatically does.
        /// </summary>
        public ObjectState State
        {
            get
            {
                string text = (string)Element.Attribute("state");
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
            _serverManager.WritePoolState(Element, ObjectState.Started);
            return ObjectState.Started;
        }

        /// <summary>
        /// Stops the pool at once; this does not wait for CommitChanges.
        /// </summary>
        public ObjectState Stop()
        {
            _serverManager.WritePoolState(Element, ObjectState.Stopped);
            return ObjectState.Stopped;
        }

        private string GetInheritedAttribute(string name)
        {
            return ServerManager.FirstAttribute(name, Element, _serverManager.ApplicationPoolDefaultsElement);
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
                return ServerManager.ParseEnum(GetAttribute("identityType"), ProcessModelIdentityType.ApplicationPoolIdentity);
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
            return ServerManager.FirstAttribute(name, _owner.Element("processModel"), _defaultsOwner == null ? null : _defaultsOwner.Element("processModel"));
        }
    }
}
