// Stand-in for the Mail core (LormeVexServer.Mail.Core): what a recipient source gives the core.
// Recipient containers (mailing lists) with their recipient count (given, or counted when asked),
// source, creation date, site (an ID below 1: no site) and the names of their recipients'
// attributes; recipients with their address, unsubscribed state and container; the sort orders the
// core asks for. The sort fields and the sorting capabilities carry both generations of their names
// (Date = StartTime, Count = RecipientCount).

using System;
using System.Collections;
using LormeVexServer.Common.Sorting;

namespace LormeVexServer.Mail.Core
{
    [Serializable]
    public class Attribute
    {
        private readonly string m_name;
        private readonly string m_value;

        public Attribute(string name, string value)
        {
            m_name = name;
            m_value = value;
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Value
        {
            get { return m_value; }
        }
    }

    [Serializable]
    public class AttributeCollection : CollectionBase
    {
        public void Add(Attribute attribute)
        {
            List.Add(attribute);
        }

        public Attribute this[int index]
        {
            get { return (Attribute)List[index]; }
        }

        /// <summary>
        /// The attribute of that name, or null.
        /// </summary>
        public Attribute this[string name]
        {
            get
            {
                foreach (Attribute attribute in List)
                {
                    if (attribute.Name == name)
                        return attribute;
                }
                return null;
            }
        }
    }

    [Serializable]
    public class Recipient
    {
        private readonly Guid m_id;
        private readonly string m_address;
        private readonly bool m_isUnsubscribed;
        private readonly Guid m_containerId;
        private readonly AttributeCollection m_attributes;

        public Recipient(Guid id, string address, bool isUnsubscribed, Guid containerId, AttributeCollection attributes)
        {
            m_id = id;
            m_address = address;
            m_isUnsubscribed = isUnsubscribed;
            m_containerId = containerId;
            m_attributes = attributes;
        }

        public Guid ID
        {
            get { return m_id; }
        }

        public string Address
        {
            get { return m_address; }
        }

        public bool IsUnsubscribed
        {
            get { return m_isUnsubscribed; }
        }

        public Guid ContainerId
        {
            get { return m_containerId; }
        }

        public AttributeCollection Attributes
        {
            get { return m_attributes; }
        }
    }

    [Serializable]
    public class RecipientCollection : CollectionBase
    {
        public void Add(Recipient recipient)
        {
            List.Add(recipient);
        }

        public Recipient this[int index]
        {
            get { return (Recipient)List[index]; }
        }
    }

    public class RecipientContainer
    {
        private readonly Guid m_id;
        private readonly string m_name;
        private readonly Func<int> m_recipientCount;
        private readonly Guid m_sourceId;
        private readonly DateTime m_createDate;
        private readonly int m_siteId;
        private readonly int m_inactiveRecipientCount;
        private readonly string[] m_attributeNames;

        public RecipientContainer(Guid id, string name, Func<int> recipientCount, Guid sourceId, DateTime createDate, int siteId, int inactiveRecipientCount, string[] attributeNames)
        {
            m_id = id;
            m_name = name;
            m_recipientCount = recipientCount;
            m_sourceId = sourceId;
            m_createDate = createDate;
            m_siteId = siteId;
            m_inactiveRecipientCount = inactiveRecipientCount;
            m_attributeNames = attributeNames;
        }

        public RecipientContainer(Guid id, string name, int recipientCount, Guid sourceId, DateTime createDate, int siteId, int inactiveRecipientCount, string[] attributeNames)
            : this(id, name, () => recipientCount, sourceId, createDate, siteId, inactiveRecipientCount, attributeNames)
        {
        }

        public RecipientContainer(Guid id, string name, int recipientCount, Guid sourceId, DateTime createDate, int siteId)
            : this(id, name, recipientCount, sourceId, createDate, siteId, 0, new string[0])
        {
        }

        public Guid ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public int RecipientCount
        {
            get { return m_recipientCount(); }
        }

        public int InactiveRecipientCount
        {
            get { return m_inactiveRecipientCount; }
        }

        public Guid SourceId
        {
            get { return m_sourceId; }
        }

        public DateTime CreateDate
        {
            get { return m_createDate; }
        }

        public int SiteId
        {
            get { return m_siteId; }
        }

        /// <summary>
        /// The site of the container, or null for one of no site.
        /// </summary>
        public LormeVexServer.Mail.Core.Site.ISite Site
        {
            get { return m_siteId < 1 ? null : LormeVexServer.Mail.Core.Site.SiteHandler.Instance.GetSite(m_siteId); }
        }

        public string[] AttributeNames
        {
            get { return m_attributeNames; }
        }
    }

    public class RecipientContainerCollection : CollectionBase
    {
        public void Add(RecipientContainer container)
        {
            List.Add(container);
        }

        public RecipientContainer this[int index]
        {
            get { return (RecipientContainer)List[index]; }
        }
    }

    public enum RecipientContainerSortField
    {
        Name = 0,
        StartTime = 1,
        Date = StartTime,
        Count = 2,
        InactiveRecipientCount = 3,
        Random = 4
    }

    [Flags]
    public enum RecipientSourceSortingCapabilities
    {
        None = 0,
        Name = 1,
        RecipientCount = 2,
        Count = RecipientCount,
        StartTime = 4,
        Date = StartTime,
        InactiveRecipientCount = 8,
        Random = 16,
        AddedToRecipientStore = 32
    }

    public class RecipientContainerSortOrder : LormeVexServer.Common.SortOrder<RecipientContainerSortField>
    {
        public RecipientContainerSortOrder(RecipientContainerSortField field, SortingDirection direction) : base(field, direction)
        {
        }
    }

    /// <summary>
    /// The Mail module, as the framework's access rights name it.
    /// </summary>
    public class LormeVexServerMailModule
    {
        private static readonly LormeVexServerMailModule m_instance = new LormeVexServerMailModule();

        public static LormeVexServerMailModule Instance
        {
            get { return m_instance; }
        }

        public string UniqueName
        {
            get { return "LormeVexServerMail"; }
        }
    }
}
