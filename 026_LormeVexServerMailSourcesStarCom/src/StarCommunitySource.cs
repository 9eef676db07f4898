using System;
using System.Data.Common;
using System.Security.Principal;
using LormeVexServer.Mail.Core;
using LormeVexServer.Mail.Core.Security;
using LormeVexServer.Mail.Core.Sources;
using StarSuite.Core;
using StarSuite.Core.Data;
using StarSuite.Core.Modules;
using StarSuite.Core.Modules.Security;
using StarCommunity.Core;
using StarCommunity.Core.Modules.Attributes;
using StarCommunity.Core.Modules.Queries;
using StarCommunity.Core.Modules.Security;
using IUser = StarCommunity.Core.Modules.Security.IUser;

namespace LormeVexServer.Mail.Sources.StarCommunity
{
	/// <summary>
	/// Recipient source for StarCommunity users
	/// </summary>
	public class StarCommunitySource : IRecipientSource
	{
		Guid m_id;
		string m_subscriptionUserAttributeName;

		/// <summary>
		/// Creates a new instance of the StarCommunitySource class
		/// </summary>
		public StarCommunitySource()
		{
			// The ID is constant, so containers created with m_id keep matching ID across
			// instances.
			m_id = new Guid("{07A3CA4C-EA15-444F-9569-C8B9916E31A2}");
			// Settings must load first because the attribute check below uses the configured
			// attribute name.
			LoadSettings();

			// When no attribute name is configured, no attributes are created, but the site events
			// are still hooked.
			if (!String.IsNullOrEmpty(m_subscriptionUserAttributeName))
			{
				bool epsUserGuidFound = false;
				bool subscriptionUserAttributeFound = false;
				// Each attribute is added only when it is absent, so constructing the source again
				// creates no duplicates.
				foreach(IAttribute userAttribute in AttributeHandler.GetAttributes(typeof(IUser)))
				{
					if (userAttribute.Name == m_subscriptionUserAttributeName)
						subscriptionUserAttributeFound = true;
					if (userAttribute.Name == "LormeVexServerMailUserGuid")
						epsUserGuidFound = true;
				}
				if (!epsUserGuidFound)
					AttributeHandler.AddAttribute(new global::StarCommunity.Core.Modules.Attributes.Attribute("LormeVexServerMailUserGuid", typeof(IUser), typeof(string), true));
				if (!subscriptionUserAttributeFound)
					AttributeHandler.AddAttribute(new global::StarCommunity.Core.Modules.Attributes.Attribute(m_subscriptionUserAttributeName, typeof(IUser), typeof(bool), false));
			}

			// These handlers keep the per-site subscriber lists in step as sites are added or
			// removed.
			SiteHandler.SiteAdded += SiteHandler_SiteAdded;
			SiteHandler.SiteRemoved += SiteHandler_SiteRemoved;
		}

		/// <summary>
		/// Returns the ID of the source
		/// </summary>
		public Guid ID
		{
			get { return m_id; }
		}

		/// <summary>
		/// Does the source support import?
		/// </summary>
		public bool SupportsImport
		{
			get { return false; }
		}

		/// <summary>
		/// Returns the name of the source
		/// </summary>
		public string Name
		{
			get { return "LormeVexServer Community"; }
		}

		/// <summary>
		/// Imports recipients
		/// </summary>
		/// <param name="name">Container name</param>
		/// <param name="importDelegate">Import delegate</param>
		/// <param name="site">Target site</param>
		/// <returns>Recipient container</returns>
		public RecipientContainer ImportRecipients(string name, RecipientImportDelegate importDelegate, ISite site)
		{
			return null;
		}

		/// <summary>
		/// Returns a collection of recipient containers
		/// </summary>
		/// <returns>A collection of recipient containers</returns>
		public RecipientContainerCollection GetRecipientContainers(ISite site)
		{
			RecipientContainerCollection allRecipientContainers = GetAllRecipientContainers();
			RecipientContainerCollection recipientContainers = new RecipientContainerCollection();

			foreach (RecipientContainer recipientContainer in allRecipientContainers)
			{
				// A container bound to a site is returned only for a site with the same ID. The
				// global container, whose Site is null, is returned only when site is null.
				if (recipientContainer.Site != null && site != null && recipientContainer.Site.ID == site.ID)
					recipientContainers.Add(recipientContainer);

				if (recipientContainer.Site == null && site == null)
					recipientContainers.Add(recipientContainer);
			}

			return recipientContainers;
		}

		/// <summary>
		/// Returns a collection of recipient containers
		/// </summary>
		/// <returns>A collection of recipient containers</returns>
		public RecipientContainerCollection GetRecipientContainers()
		{
			return GetRecipientContainers(null);
		}

		/// <summary>
		/// Returns a recipient by a unqiue ID
		/// </summary>
		/// <param name="guid">Recipient ID</param>
		/// <returns>A reipient</returns>
		public Recipient GetRecipient(Guid guid)
		{
			// Every container's site is searched in turn for the GUID. The first matching user
			// wins, and the result is null when no container holds it.
			RecipientContainerCollection allRecipientContainers = GetAllRecipientContainers();
			foreach (RecipientContainer recipientContainer in allRecipientContainers)
			{
				UserQuery query = new UserQuery();
				StringCriterion criterion = new StringCriterion();
				criterion.Value = guid.ToString();
				query["LormeVexServerMailUserGuid", recipientContainer.Site] = criterion;
				UserCollection users = StarCommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query);
				if (users.Count > 0)
				{
					IUser user = (IUser) users[0];
					return GetRecipient(user, recipientContainer);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a collection of recipients 
		/// </summary>
		/// <param name="container">Container</param>
		/// <returns>A collection of recipients</returns>
		public RecipientCollection GetRecipients(RecipientContainer container)
		{
			// If the caller already has a transaction open, this joins it. Commit and rollback
			// happen only when this method began the transaction.
			bool startedTransaction = DatabaseHandler.InTransaction;
			if (!startedTransaction)
				DatabaseHandler.BeginTransaction();
			try
			{
				// This runs before the query and inside the same transaction, so the query below
				// sees whatever it writes. A null site ID is passed for the global list.
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerMailUpdateLormeVexServerCommunityUserGuids", (container.Site != null ? (object) container.Site.ID : null), m_subscriptionUserAttributeName);

				UserQuery query = new UserQuery();
				BooleanCriterion criterion = new BooleanCriterion();
				criterion.Value = true;
				query[m_subscriptionUserAttributeName, container.Site] = criterion;
				UserCollection users = StarCommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query);
				RecipientCollection recipients = new RecipientCollection();
				foreach (StarSuite.Core.Modules.Security.IUser securityUser in users)
				{
					IUser user = (IUser) securityUser;
					Recipient recipient = GetRecipient(user, container);
					// Users with no LormeVexServerMailUserGuid value come back as null and are left out
					// of the list.
					if (recipient != null)
						recipients.Add(recipient);
				}

				if (!startedTransaction)
					DatabaseHandler.Commit();

				return recipients;
			}
			catch (Exception e)
			{
				if (!startedTransaction)
					DatabaseHandler.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Sets the subscription status of a recipient
		/// </summary>
		/// <param name="recipient">Recipient to update</param>
		/// <param name="isUnsubscribed">Whether the recipient is unsubscribed</param>
		public void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed)
		{
			// Unsubscribe the recipient
			RecipientContainer container = GetRecipientContainer(recipient.ContainerId);
			UserQuery query = new UserQuery();
			StringCriterion criterion = new StringCriterion();
			criterion.Value = recipient.ID.ToString();
			// The user is looked up by GUID on the container's site. If no user matches, nothing
			// is changed.
			query["LormeVexServerMailUserGuid", container.Site] = criterion;
			UserCollection users = StarCommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query);
			if (users.Count > 0)
			{
				IUser user = (IUser) users[0];
				// The stored value is the inverse of isUnsubscribed: true means subscribed.
				if (isUnsubscribed)
					user.SetAttributeValue(m_subscriptionUserAttributeName, container.Site, false);
				else
					user.SetAttributeValue(m_subscriptionUserAttributeName, container.Site, true);
				StarCommunitySystem.CurrentContext.DefaultSecurity.UpdateUser(user);
			}
		}

		/// <summary>
		/// Returns a container by ID
		/// </summary>
		/// <param name="guid">Container id</param>
		/// <returns>A recipient container</returns>
		public RecipientContainer GetRecipientContainer(Guid guid)
		{
			RecipientContainerCollection containers = GetAllRecipientContainers();
			foreach (RecipientContainer container in containers)
			{
				if (guid == container.ID)
					return container;
			}
			return null;
		}

		/// <summary>
		/// Returns a container by name
		/// </summary>
		/// <param name="name">Container name</param>
		/// <returns>A recipient container</returns>
		public RecipientContainer GetRecipientContainer(string name)
		{
			RecipientContainerCollection containers = GetAllRecipientContainers();
			foreach (RecipientContainer container in containers)
			{
				if (name == container.Name)
					return container;
			}
			return null;
		}

		/// <summary>
		/// Removes a container
		/// </summary>
		/// <param name="containerId">Container ID</param>
		public void RemoveRecipientContainer(Guid containerId)
		{
		}

		/// <summary>
		/// Gets all recipient containers 
		/// </summary>
		/// <returns>A recipient container collection</returns>
		private RecipientContainerCollection GetAllRecipientContainers()
		{
			using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerMailGetLormeVexServerCommunitySites"))
			{
				RecipientContainerCollection containers = new RecipientContainerCollection();
				while (reader.Read())
				{
					int siteId;
					int countAll;
					string containerName;
					// A null first column marks the global list. The second column always holds
					// the container GUID.
					if (reader.IsDBNull(0)) // this is the "global" subscription list
					{
						// For the global list, -1 is stored as the container source reference in
						// place of a site ID.
						siteId = -1;
						countAll = GetRecipientCountBySite(null);
						containerName = "All users";
					}
					else
					{
						siteId = reader.GetInt32(0);
						Site site = SiteHandler.GetSite(siteId);

						// The subscription attribute is read from a new user on this site to check
						// that the attribute exists there.
						IAttribute isubscriptionUserAttribute = 
							site == null ? null : 
								((IUser) global::StarCommunity.Core.StarCommunitySystem.CurrentContext.DefaultSecurity.NewUser).
									GetAttribute(m_subscriptionUserAttributeName, site);
						
						if (site == null || isubscriptionUserAttribute == null)
						{
							continue;
						}
						
						countAll = GetRecipientCountBySite(site);
						containerName = "All users on " + site.Name;
					}

					// The created date is the time of this read, not a stored value.
					containers.Add(new RecipientContainer(reader.GetGuid(1),  
						// Name
						containerName,
						// count
						 countAll, 
						 // source ID
						m_id, 
						// created date
						DateTime.Now, 
						// container source reference
						siteId));
				}
				return containers;
			}
		}

		/// <summary>
		/// Converts a starcommunity user object to an episerver user object
		/// </summary>
		/// <param name="user">StarCommunity user object</param>
		/// <param name="container">Container</param>
		/// <returns>A recipient</returns>
		private Recipient GetRecipient(IUser user, RecipientContainer container)
		{
			LormeVexServer.Mail.Core.AttributeCollection attributeCollection = new LormeVexServer.Mail.Core.AttributeCollection();
			attributeCollection.Add(new LormeVexServer.Mail.Core.Attribute("First name", user.GivenName));
			attributeCollection.Add(new LormeVexServer.Mail.Core.Attribute("Last name", user.SurName));

			// The stored attribute is true for a subscribed member, so the recipient's
			// unsubscribed flag is its negation. A missing value reads as false and so counts as
			// unsubscribed.
			bool isUnsubscribed = !user.GetAttributeValue<bool>(m_subscriptionUserAttributeName, container.Site);

			string epsUserGuid = user.GetAttributeValue<string>("LormeVexServerMailUserGuid", container.Site);
			if (epsUserGuid != null)
			{
				// The Guid constructor throws FormatException if the stored string is not in GUID
				// form.
				Recipient recipient = new Recipient(new Guid(epsUserGuid), user.EMail, isUnsubscribed, container.ID,
					attributeCollection);
				return recipient;
			}

			return null;
		}

		/// <summary>
		/// Returns the sum of recipients for a site
		/// </summary>
		/// <param name="site">Target site</param>
		/// <returns>The number of recipients</returns>
		private int GetRecipientCountBySite(Site site)
		{
			UserQuery query = new UserQuery();
			BooleanCriterion criterion = new BooleanCriterion();
			criterion.Value = true;
			query[m_subscriptionUserAttributeName, site] = criterion;
			int totalCount = 0;
			// Only the total count is wanted, so at most one user is fetched (page 1, size 1).
			StarCommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult(query, 1, 1, ref totalCount);
			return totalCount;
		}

		/// <summary>
		/// Loads the settings
		/// </summary>
		public void LoadSettings()
		{
			SettingsData settingsData = new SettingsData();
			string settingsFile = System.Web.Hosting.HostingEnvironment.MapPath(UriSupport.ResolveUrlFromUIBySettings("Mail/CommunitySource.config"));
			settingsData.ReadXml(settingsFile);
			// Only the first row is read. With no rows the attribute name stays null.
			if (settingsData.CommunitySource.Rows.Count > 0)
			{
				SettingsData.CommunitySourceRow row = (SettingsData.CommunitySourceRow) (settingsData.CommunitySource.Rows[0]);
				m_subscriptionUserAttributeName = row.SubscriptionUserAttributeName;
			}
		}


		private void SiteHandler_SiteAdded(SiteEventArgs args)
		{
			bool startedTransaction = DatabaseHandler.InTransaction;
			if (!startedTransaction)
				DatabaseHandler.BeginTransaction();
			try
			{
				// The site ID and attribute name are passed so the list for the new site is tied
				// to the same attribute.
				DatabaseHandler.ExecuteNonQuery("spLormeVexServerMailAddLormeVexServerCommunitySiteSource", args.Site.ID, m_subscriptionUserAttributeName);

				if (!startedTransaction)
					DatabaseHandler.Commit();
			}
			catch (Exception e)
			{
				if (!startedTransaction)
					DatabaseHandler.Rollback();
				throw;
			}
		}

		private void SiteHandler_SiteRemoved(SiteEventArgs args)
		{
			bool startedTransaction = DatabaseHandler.InTransaction;
			if (!startedTransaction)
				DatabaseHandler.BeginTransaction();
			try
			{
				// The same transaction rule as in GetRecipients applies: only a transaction begun
				// here is committed or rolled back.
				DatabaseHandler.ExecuteNonQuery("spLormeVexServerMailRemoveLormeVexServerCommunitySiteSource", args.Site.ID, m_subscriptionUserAttributeName);

				if (!startedTransaction)
					DatabaseHandler.Commit();
			}
			catch (Exception e)
			{
				if (!startedTransaction)
					DatabaseHandler.Rollback();
				throw;
			}
		}

		public RecipientContainerCollection GetRecipientContainers(ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order)
		{
			totalItems = 1;
			return GetRecipientContainers(site);
		}


		#region IRecipientSource Members


		public void AddBouncedAddress(RecipientContainer container, string address)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public RecipientSourceSortingCapabilities SortingCapabilities
		{
			get
			{
				return RecipientSourceSortingCapabilities.None;
			}
		}

		#endregion
	}
}
