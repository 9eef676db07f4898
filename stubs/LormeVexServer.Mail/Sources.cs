// Stand-in for the Mail core (LormeVexServer.Mail.Core): recipient sources. A source lists recipient
// containers and their recipients (IRecipientSource); a recipient store also keeps containers of its
// own (IRecipientStore). The interfaces hold only what every source of its kind has, so sources of
// both generations (with and without import, container lookup by name and removal) fit them.
// RecipientSourceHandler loads the sources the configuration registers, once each:
//
//   <section name="lormeVexServerMail" type="LormeVexServer.Mail.Core.Configuration.LormeVexServerMailSection, LormeVexServer.Mail" />
//   <lormeVexServerMail><recipientSources><add type="Type, Assembly" /></recipientSources></lormeVexServerMail>

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using LormeVexServer.Common.Configuration;
using LormeVexServer.Mail.Core.Configuration;
using LormeVexServer.Mail.Core.Site;

namespace LormeVexServer.Mail.Core.Sources
{
    public interface IRecipientSource
    {
        Guid ID { get; }

        string Name { get; }

        /// <summary>
        /// One page (pages count from 1) of the containers of the site (null: of no site), in the
        /// order asked, and the number of all of them.
        /// </summary>
        RecipientContainerCollection GetRecipientContainers(ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order);

        /// <summary>
        /// The container, or null when the source has none of that ID.
        /// </summary>
        RecipientContainer GetRecipientContainer(Guid guid);

        Recipient GetRecipient(Guid guid);

        RecipientCollection GetRecipients(RecipientContainer container);

        void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed);

        void AddBouncedAddress(RecipientContainer container, string address);

        RecipientSourceSortingCapabilities SortingCapabilities { get; }
    }

    [Flags]
    public enum RecipientStoreCapabilities
    {
        None = 0,
        RecipientRemovable = 1
    }

    public interface IRecipientStore : IRecipientSource
    {
        RecipientStoreCapabilities Capabilities { get; }

        void ImportStream(RecipientContainer recipientContainer, Stream importStream);

        RecipientContainer AddRecipientContainer(RecipientContainer container);

        void RemoveRecipientContainer(Guid containerId);

        InvalidImportRecordCollection GetInvalidImportRecordCollection(RecipientContainer recipientContainer);
    }

    /// <summary>
    /// Gives the next recipient to import, or null at the end.
    /// </summary>
    public delegate Recipient RecipientImportDelegate();

    /// <summary>
    /// The records of an import that gave no recipient.
    /// </summary>
    public class InvalidImportRecordCollection : CollectionBase
    {
    }

    /// <summary>
    /// The recipient sources registered under &lt;recipientSources&gt;, each made once.
    /// </summary>
    public class RecipientSourceHandler
    {
        private static RecipientSourceHandler m_instance;

        private readonly List<IRecipientSource> m_sources = new List<IRecipientSource>();

        private RecipientSourceHandler()
        {
            foreach (TypeElement element in LormeVexServerMailSection.Instance.RecipientSources)
            {
                m_sources.Add((IRecipientSource)Activator.CreateInstance(element.Type));
            }
        }

        public static RecipientSourceHandler Instance
        {
            get
            {
                lock (typeof(RecipientSourceHandler))
                {
                    if (m_instance == null)
                        m_instance = new RecipientSourceHandler();
                    return m_instance;
                }
            }
        }

        public IRecipientSource[] Sources
        {
            get { return m_sources.ToArray(); }
        }

        /// <summary>
        /// The source of that ID, or null.
        /// </summary>
        public IRecipientSource GetSource(Guid id)
        {
            foreach (IRecipientSource source in m_sources)
            {
                if (source.ID == id)
                    return source;
            }
            return null;
        }
    }
}

namespace LormeVexServer.Mail.Core.Configuration
{
    public class LormeVexServerMailSection : ConfigurationSection
    {
        public const string SectionName = "lormeVexServerMail";

        public static LormeVexServerMailSection Instance
        {
            get
            {
                LormeVexServerMailSection section = ConfigurationManager.GetSection(SectionName) as LormeVexServerMailSection;
                return section ?? new LormeVexServerMailSection();
            }
        }

        [ConfigurationProperty("recipientSources")]
        public TypeElementCollection RecipientSources
        {
            get { return (TypeElementCollection)this["recipientSources"]; }
        }
    }
}

namespace LormeVexServer.Mail.Core.Util
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Mail.Core.Sources.Exceptions
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}
