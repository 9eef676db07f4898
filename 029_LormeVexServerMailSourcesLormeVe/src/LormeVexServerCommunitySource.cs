/*
 * Supplies mail recipients from community users whose configured boolean subscription attribute is
 * true. The constructor reads that attribute's name from configuration and registers it, together
 * with a hidden per-user mail guid attribute, when either is missing. It also subscribes to site
 * add and remove events, whose handlers run stored procedures to keep the per-site source rows in
 * step. Containers come from the rows of a stored procedure: one row with a null site id gives the
 * all-users container, and each other row gives a container for an existing site. Recipients are
 * matched through the mail guid attribute, and each user query passes the same five-minute span to
 * QueryHandler.
 */
using System;
using System.Linq;
using System.Data.Common;
using LormeVexServer.Common.Attributes;
using LormeVexServer.Community;
using LormeVexServer.Data;
using LormeVexServer.Mail.Core;
using LormeVexServer.Mail.Core.Sources;
using LormeVexServer.Mail.Core.Site;
using LormeVexServer.Mail.Sources.LormeVexServerCommunity.Configuration;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;
using LormeVexServer.Data.Entity;

namespace LormeVexServer.Mail.Sources.LormeVexServerCommunity
{
    /// <summary>
    /// Recipient source from LormeVexServer Community
    /// </summary>
    public class LormeVexServerCommunitySource : IRecipientSource
    {
        /// <summary>
        /// Fixed source id; it is returned by ID and stamped as the source id on every container
        /// built in GetAllRecipientContainers.
        /// </summary>
        private Guid m_id;
        /// <summary>
        /// Set by LoadSettings. Every user query uses it as the criterion key, and it is passed to
        /// each stored procedure.
        /// </summary>
        private string m_subscriptionUserAttributeName;
        private readonly TimeSpan m_explicitCacheTime = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Initializes a new instance of the <see cref="LormeVexServerCommunitySource"/> class.
        /// </summary>
        public LormeVexServerCommunitySource()
        {
            m_id = new Guid("{07A3CA4C-EA15-444F-9569-C8B9916E31A2}");
            // Must run before the check below, which reads the attribute name that LoadSettings
            // fills in.
            LoadSettings();

            //If subscription attribute is a site source attribute the mail user guid must be added 
            if (!string.IsNullOrEmpty(m_subscriptionUserAttributeName))
            {
                bool hasMailUserGuid = false;
                bool hasSubscriptionAttribute = false;

                // One pass over the IUser attributes sets both flags, so each missing attribute is
                // added at most once per constructor call.
                foreach (var attribute in AttributeHandler.Instance.GetAttributes(typeof(IUser)))
                {
                    if (attribute.Name == m_subscriptionUserAttributeName)
                    {
                        hasSubscriptionAttribute = true;
                    }

                    if (attribute.Name == "LormeVexServerMailUserGuid")
                    {
                        hasMailUserGuid = true;
                    }
                }

                if (!hasMailUserGuid)
                {
                    // The mail guid is stored as a hidden string; GetRecipient turns it back into
                    // a Guid.
                    AttributeHandler.Instance.AddAttribute(new LormeVexServer.Common.Attributes.Attribute("LormeVexServerMailUserGuid", typeof(IUser), typeof(string)) { IsHidden = true });
                }

                if (!hasSubscriptionAttribute)
                {
                    // The subscription flag is registered as a visible bool; true means the user
                    // receives mail.
                    AttributeHandler.Instance.AddAttribute(new LormeVexServer.Common.Attributes.Attribute(m_subscriptionUserAttributeName, typeof(IUser), typeof(bool)) { IsHidden = false });
                }
            }

            // Every site added or removed later triggers the matching stored procedure for this
            // source.
            SiteHandler.Instance.SiteAdded += SiteHandler_SiteAdded;
            SiteHandler.Instance.SiteRemoved += SiteHandler_SiteRemoved;
        }

        #region IRecipientSource Members

        /// <summary>
        /// Gets the ID of the source.
        /// </summary>
        /// <value>The ID.</value>
        public Guid ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Import is not offered, which is consistent with ImportRecipients returning null.
        /// </summary>
        public bool SupportsImport
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return "LormeVexServer Community"; }
        }

        /// <summary>
        /// Import is not supported by this source.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="importDelegate">The import delegate.</param>
        /// <param name="site">The site.</param>
        /// <returns>Always null.</returns>
        public RecipientContainer ImportRecipients(string name, RecipientImportDelegate importDelegate, ISite site)
        {
            return null;
        }

        /// <summary>
        /// Gets the recipient containers.
        /// </summary>
        /// <returns></returns>
        public RecipientContainerCollection GetRecipientContainers(ISite site)
        {
            // Keeps a container when both it and the argument have a site with the same ID, or
            // when both are null. A container with a site never matches a null argument, and a
            // null-site container never matches a given site.
            RecipientContainerCollection containers = GetAllRecipientContainers();
            RecipientContainerCollection returnCollection = new RecipientContainerCollection();

            foreach (RecipientContainer container in containers)
            {
                if (container.Site != null && site != null && container.Site.ID == site.ID)
                {
                    returnCollection.Add(container);
                }

                if (container.Site == null && site == null)
                {
                    returnCollection.Add(container);
                }
            }

            return returnCollection;
        }

        /// <summary>
        /// Gets the recipient containers.
        /// </summary>
        /// <returns></returns>
        public RecipientContainerCollection GetRecipientContainers()
        {
            // With a null site, only containers whose Site is null are returned.
            return GetRecipientContainers(null);
        }

        /// <summary>
        /// Gets the recipient.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns></returns>
        public Recipient GetRecipient(Guid guid)
        {
            // The user query below does not depend on rc, so a matching user is always reported
            // with the first container in the list. If there are no containers, null is returned
            // without any query.
            RecipientContainerCollection rcc = GetAllRecipientContainers();

            foreach (RecipientContainer rc in rcc)
            {
                UserQuery userQuery = new UserQuery();
                StringCriterion sc = new StringCriterion { Value = guid.ToString() };
                userQuery["LormeVexServerMailUserGuid"] = sc;

                int totalItems;
                // Page 1 with page size 1 fetches at most one user for the guid.
                UserCollection users = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(
                    userQuery, m_explicitCacheTime, 1, 1, out totalItems);

                if (users.Count > 0)
                {
                    IUser user = users[0];
                    Recipient recipient = GetRecipient(user, rc);
                    return recipient;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the recipient collection from a recipient container.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <returns></returns>
        public RecipientCollection GetRecipients(RecipientContainer container)
        {
            var rc = new RecipientCollection();

            IDatabaseHandler databaseHandler = ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
            // The guid update runs first, inside the same transaction as the query. Any user whose
            // mail guid is still null makes GetRecipient return null and is skipped.
            databaseHandler.ExecuteTransaction(() =>
            {
                // Update LormeVexServer Community user guids 
                databaseHandler.ExecuteNonQuery("spLormeVexServerMailUpdateLormeVexServerCommunityUserGuids", m_subscriptionUserAttributeName);

                UserQuery query = new UserQuery();

                BooleanCriterion bc = new BooleanCriterion { Value = true };
                query[m_subscriptionUserAttributeName] = bc;

                int total;
                // A page size of int.MaxValue loads every subscribed user in a single page before
                // the site filter is applied.
                UserCollection users = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(
                    query, m_explicitCacheTime, 1, int.MaxValue, out total);

                foreach (IUser u in users)
                {
                    Recipient r = GetRecipient(u, container);
                    // A site's container holds the users of that site only.
                    if (r != null && IsSiteUser(u, container.Site))
                        rc.Add(r);
                }
            });

            return rc;
        }

        /// <summary>
        /// Unsubscribes the recipient.
        /// </summary>
        /// <param name="recipient">The recipient.</param>
        public void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed)
        {
            RecipientContainer container = GetRecipientContainer(recipient.ContainerId);

            UserQuery query = new UserQuery();
            StringCriterion sc = new StringCriterion { Value = recipient.ID.ToString() };
            query["LormeVexServerMailUserGuid"] = sc;

            int total;
            UserCollection users = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(
                query, m_explicitCacheTime, 1, 1, out total);

            if (users.Count > 0)
            {
                IUser user = users[0];

                // The stored attribute is the inverse of isUnsubscribed. Unsubscribing writes
                // false, and resubscribing writes true.
                if (isUnsubscribed)
                {
                    user.SetAttributeValue(m_subscriptionUserAttributeName, false);
                }
                else
                {
                    user.SetAttributeValue(m_subscriptionUserAttributeName, true);
                }

                // Persists the change. When no user has the guid, nothing is written and no error
                // is raised.
                CommunitySystem.CurrentContext.DefaultSecurity.UpdateUser(user);
            }
        }

        /// <summary>
        /// Gets the recipient container.
        /// </summary>
        /// <param name="guid">The ID.</param>
        /// <returns></returns>
        public RecipientContainer GetRecipientContainer(Guid guid)
        {
            // Each call rebuilds every container from the database, including their count queries,
            // then returns the first ID match, or null.
            RecipientContainerCollection containers = GetAllRecipientContainers();
            foreach (RecipientContainer container in containers)
            {
                if (guid == container.ID)
                {
                    return container;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the recipient container.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public RecipientContainer GetRecipientContainer(string name)
        {
            // String == compares ordinally and is case-sensitive, so "all users" does not match
            // "All users". The first container with that name wins.
            RecipientContainerCollection containers = GetAllRecipientContainers();
            foreach (RecipientContainer container in containers)
            {
                if (name == container.Name)
                {
                    return container;
                }
            }

            return null;
        }

        public void RemoveRecipientContainer(Guid containerId)
        {

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the recipient containers.
        /// </summary>
        /// <returns></returns>
        private RecipientContainerCollection GetAllRecipientContainers()
        {
            // Each reader row gives a site id in column 0, which may be null, and the container
            // guid in column 1.
            RecipientContainerCollection rcc = new RecipientContainerCollection();

            IDatabaseHandler databaseHandler = ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
            databaseHandler.Execute(() =>
            {
                using (DbDataReader reader = databaseHandler.GetReader("spLormeVexServerMailGetLormeVexServerCommunitySites"))
                {
                    while (reader.Read())
                    {
                        int siteId = 0;
                        int userCount;
                        string name;
                        if (reader.IsDBNull(0))
                        {
                            // A null site id produces the all-users container with site id -1. Its
                            // count covers every subscribed user.
                            siteId = -1;
                            userCount = GetRecipientCountBySite(null);
                            name = "All users";
                        }
                        else
                        {
                            siteId = reader.GetInt32(0);

                            // Assumes GetSite returns the concrete Core.Site.Site type, because
                            // the count and name below need it.
                            Core.Site.Site site = (Core.Site.Site)SiteHandler.Instance.GetSite(siteId);

                            // A missing site or subscription attribute gives no container for that
                            // row; the rows after it still do.
                            if (site == null || CommunitySystem.CurrentContext.DefaultSecurity.NewUser.GetAttribute(m_subscriptionUserAttributeName) == null)
                            {
                                continue;
                            }
                            else
                            {
                                userCount = GetRecipientCountBySite(site);
                                name = "All users on " + site.Name;
                            }
                        }

                        // The timestamp is DateTime.Now at build time, so it changes on every
                        // call.
                        rcc.Add(new RecipientContainer(reader.GetGuid(1), name, userCount, m_id, DateTime.Now, siteId));
                    }
                }
            });

            return rcc;
        }

        /// <summary>
        /// Gets the recipient.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        private Recipient GetRecipient(IUser user, RecipientContainer container)
        {
            // Only the given and surnames are carried as recipient attributes, under these display
            // keys.
            Core.AttributeCollection collection = new Core.AttributeCollection();
            collection.Add(new Core.Attribute("First name", user.GivenName));
            collection.Add(new Core.Attribute("Last name", user.SurName));

            // Unsubscribed is the negation of the user's subscription attribute value.
            bool isUnsubscribed = !user.GetAttributeValue<bool>(m_subscriptionUserAttributeName);

            // A user without a mail guid yields null. A guid string that cannot be parsed makes
            // new Guid throw a FormatException.
            string gg = user.GetAttributeValue<string>("LormeVexServerMailUserGuid");
            if (gg != null)
            {
                Recipient recipient = new Recipient(new Guid(gg), user.EMail, isUnsubscribed, container.ID, collection);
                return recipient;
            }

            return null;
        }

        /// <summary>
        /// Gets the recipient count by site.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <returns></returns>
        private int GetRecipientCountBySite(Core.Site.Site site)
        {
            // Counts users whose subscription attribute is true.
            var userQuery = new UserQuery();
            BooleanCriterion bc = new BooleanCriterion { Value = true };
            userQuery[m_subscriptionUserAttributeName] = bc;

            int totalItems = 0;
            // Without a site page size one keeps the query small, as only totalItems is needed; a
            // site counts the users of that site only.
            UserCollection users = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(userQuery, m_explicitCacheTime, 1, site == null ? 1 : int.MaxValue, out totalItems);
            return site == null ? totalItems : users.Cast<IUser>().Count(u => IsSiteUser(u, site));
        }

        /// <summary>
        /// Determines whether the user is one of the site's users; every user is when there is no site.
        /// </summary>
        private static bool IsSiteUser(IUser user, ISite site)
        {
            // A null site accepts every user. Otherwise the site's user list is fetched on each
            // call, which happens once per user in GetRecipients and GetRecipientCountBySite.
            return site == null || CommunitySystem.CurrentContext.DefaultSecurity.GetSiteUsers(site).Contains(user);
        }

        /// <summary>
        /// Loads the configuration settings.
        /// </summary>
        public void LoadSettings()
        {
            // Public, so calling it again changes the attribute name used by later queries, but it
            // does not register the new attribute.
            m_subscriptionUserAttributeName = CommunitySourceSection.Instance.CommunitySource.SubscriptionUserAttributeName;
        }

        /// <summary>
        /// Handles the SiteAdded event of the SiteHandler control.
        /// </summary>
        /// <param name="args">The <see cref="SiteEventArgs"/> instance containing the event data.</param>
        private void SiteHandler_SiteAdded(SiteEventArgs args)
        {
            IDatabaseHandler databaseHandler = ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
            databaseHandler.ExecuteTransaction(() =>
            {
                // Passes the new site's ID and the subscription attribute name so the source row
                // for that site exists before containers are next listed.
                databaseHandler.ExecuteNonQuery("spLormeVexServerMailAddLormeVexServerCommunitySiteSource", args.Site.ID, m_subscriptionUserAttributeName);
            });
        }

        /// <summary>
        /// Handles the SiteRemoved event of the SiteHandler control.
        /// </summary>
        /// <param name="args">The <see cref="SiteEventArgs"/> instance containing the event data.</param>
        private void SiteHandler_SiteRemoved(SiteEventArgs args)
        {
            IDatabaseHandler databaseHandler = ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
            databaseHandler.ExecuteTransaction(() =>
            {
                // Same parameters as the add procedure. Once the row is gone, the site no longer
                // yields a container.
                databaseHandler.ExecuteNonQuery("spLormeVexServerMailRemoveLormeVexServerCommunitySiteSource", args.Site.ID, m_subscriptionUserAttributeName);
            });
        }
        #endregion

        #region IRecipientSource Members


        /// <summary>
        /// The page, pageSize and order arguments are not used; the containers are the same as
        /// GetRecipientContainers(site) returns.
        /// </summary>
        public RecipientContainerCollection GetRecipientContainers(ISite site, int page, int pageSize,
            out int totalItems, params RecipientContainerSortOrder[] order)
        {
            totalItems = 1;
            return GetRecipientContainers(site);
        }

        public void AddBouncedAddress(RecipientContainer container, string address)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public RecipientSourceSortingCapabilities SortingCapabilities
        {
            get { return 0; }
        }

        #endregion
    }
}
