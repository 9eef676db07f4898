using System;
using System.Text;
using LormeVexServer.Data;
using LormeVexServer.Mail.Core.Util;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Mail.Core.Sources.Exceptions;
using LormeVexServer.Configuration;
using LormeVexServer.Mail.Core;
using LormeVexServer.Mail.Core.Sources;

using LormeVexServer.Data.Entity;
using System.Linq;
using System.Data.Common;

namespace LormeVexServer.Mail.Sources.SampleSource
{
	/// <summary>
	/// Sample based on Entity data access technique.
	/// </summary>
	public class SampleSource : IRecipientSource
	{
		private const string ASC_DIRECTION = "ASC";
		private const string DESC_DIRECTION = "DESC";

		#region IRecipientSource Members

		/// <summary>
		/// Gets the unique id for the source.
		/// </summary>
		/// <value>The ID.</value>
		Guid m_id;
		public SampleSource()
		{
			// The ID is fixed so that the source keeps the same identity across instances and
			// restarts.
			m_id = new Guid("{F05111FB-D850-4EC8-ACB0-5E1A66DC81C8}"); 
		}

		public Guid ID
		{
			get
			{
				return m_id;
			}
		}

		/// <summary>
		/// Gets the name for this source.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return "Sample Source"; }
		}

		/// <summary>
		/// Gets all the recipient containers (mailing lists).
		/// </summary>
		/// <param name="page">The page for pageable search.</param>
		/// <param name="pageSize">Size of the page.</param>
		/// <param name="totalItems">Gets the total documents.</param>
		/// <returns>A list with recipient containers (mailing lists).</returns>
		public RecipientContainerCollection GetRecipientContainers(LormeVexServer.Mail.Core.Site.ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order)
		{
			RecipientContainerCollection rcc = new RecipientContainerCollection();
			int recipientContainersCount = 0;
			// Check if site has been specified
			if (site == null)
			{
				IDatabaseHandler db = LormeVexServer.ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
				db.Execute(delegate
				{
					using (var reader = db.GetReader("spLormeVexServerMailSampleRecipientSourceGetMailingLists", page, pageSize, GetSortString(order))) {
						while (reader.Read()) {
							// Column 4 of each mailing-list row holds the total number of lists,
							// not a per-row value, so the last row read sets totalItems. With no
							// rows it stays 0.
							recipientContainersCount = reader.GetInt32(4);
							rcc.Add(ConstructRecipientContainer(reader));
						}
					}
				});
			}
			totalItems = recipientContainersCount;
			return rcc;
		}

		/// <summary>
		/// Gets the recipient container (mailing list).
		/// </summary>
		/// <param name="guid">The recipient container unique id.</param>
		/// <returns>The recipient container (mailing list).</returns>
		public RecipientContainer GetRecipientContainer(Guid guid)
		{
			RecipientContainer container = null;

			IDatabaseHandler db = LormeVexServer.ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
			db.Execute(delegate
			{
				using (var reader = db.GetReader("spLormeVexServerMailSampleRecipientSourceGetMailingListByID", guid)) {
					// Only the first row is used. With no match the method returns null.
					if (reader.Read()) {
						container = ConstructRecipientContainer(reader);
					}
				}
				
			});
			return container;
		}

		/// <summary>
		/// Gets a specific recipient.
		/// </summary>
		/// <param name="guid">The recipient id.</param>
		/// <returns></returns>
		public Recipient GetRecipient(Guid guid)
		{
			Recipient recipient = null;

			IDatabaseHandler db = LormeVexServer.ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
			db.Execute(delegate
			{
				using (var reader = db.GetReader("spLormeVexServerMailSampleRecipientSourceGetRecipientBySubscriptionID", guid)) {
					if (reader.Read()) {
						recipient = ConstructRecipient(reader);
					}
				}
			});

			return recipient;
		}

		/// <summary>
		/// Gets all the recipients (subscribers) for this mailing list.
		/// </summary>
		/// <param name="container">The parent mailing list.</param>
		/// <returns></returns>
		public RecipientCollection GetRecipients(RecipientContainer container)
		{
			RecipientCollection rc = new RecipientCollection();

			IDatabaseHandler db = LormeVexServer.ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
			db.Execute(delegate
			{
				// The container must not be null, since its ID is read here.
				using (var reader = db.GetReader("spLormeVexServerMailSampleRecipientSourceGetRecipientsByMailingList", container.ID)) {
					while (reader.Read()) {
						rc.Add(ConstructRecipient(reader));
					}				
				}
			});
			return rc;
		}

		/// <summary>
		/// Unsubscribes the the recipient.
		/// </summary>
		/// <param name="recipient">The recipient.</param>
		/// <param name="isUnsubscribed">Whether the recipient is unsubscribed.</param>
		public void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed)
		{
			IDatabaseHandler db = LormeVexServer.ServiceLocation.ServiceLocator.Current.GetInstance<IDatabaseHandler>();
			db.ExecuteTransaction(delegate
			{
				// The procedure stores the subscribed state, which is the inverse of
				// isUnsubscribed. Passing false subscribes the recipient again.
				db.ExecuteNonQuery("spLormeVexServerMailSampleRecipientSourceUpdateSubscribed", recipient.ID, !isUnsubscribed);
			});
		}

		public void AddBouncedAddress(RecipientContainer container, String address)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Gets the sorting capabilities for this source.
		/// </summary>
		/// <value>The sorting capabilities.</value>
		public RecipientSourceSortingCapabilities SortingCapabilities
		{
			get
			{
				// Random is handled in GetFieldName but is not announced as a capability here.
				return RecipientSourceSortingCapabilities.Name | RecipientSourceSortingCapabilities.Count | RecipientSourceSortingCapabilities.Date;
			}
		}


		#endregion // IRecipientSource

		#region Private/Protected methods

		/// <summary>
		/// Gets the direction string.
		/// </summary>
		/// <param name="direction">The direction.</param>
		/// <returns>ASC orr DESC</returns>
		protected string GetDirectionString(SortingDirection direction)
		{
			if (direction == SortingDirection.Forward)
				return ASC_DIRECTION;
			
			if (direction == SortingDirection.Reverse)
				return DESC_DIRECTION;

			// Only Forward and Reverse map to SQL, and any other direction value stops the query
			// from being built.
			throw new NotSupportedException("Invalid SortDirection specified.");
		}

		/// <summary>
		/// Gets the SQL string that represents the sorting of the query.
		/// </summary>
		/// <param name="sortOrder">Theo sort order.</param>
		/// <returns>SQL sorting string</returns>
		protected string GetSortString(RecipientContainerSortOrder[] sortOrder)
		{
			// A null return hands the stored procedure no sort clause, so the procedure's own
			// default order applies.
			if (sortOrder == null || sortOrder.Length == 0)
				return null;

			StringBuilder sortString = new StringBuilder();

			// Each item becomes "field direction" followed by a comma unless it is the last entry.
			// For example, Name Forward then Date Reverse gives "...strName ASC, ...datCreateDate
			// DESC ".
			foreach (RecipientContainerSortOrder sortOrderItem in sortOrder)
				sortString.AppendFormat("{0}{1} ",
													string.Format("{0} {1}", GetFieldName(sortOrderItem.Field), GetDirectionString(sortOrderItem.Direction)),
													sortOrderItem != sortOrder[sortOrder.Length - 1] ? "," : string.Empty);

			return sortString.ToString();
		}

		/// <summary>
		/// Gets name of the field.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <returns>The name of the field in the actual sample</returns>
		protected string GetFieldName(RecipientContainerSortField field)
		{
			switch (field)
			{
				case RecipientContainerSortField.Date:
					return "tblLormeVexServerMailSampleRecipientSourceMailingLists.datCreateDate";

				case RecipientContainerSortField.Count:
					// Sorting by size uses a correlated subquery that counts the subscriptions
					// whose list id matches the current mailing list row.
					return "(SELECT COUNT(*) FROM tblLormeVexServerMailSampleRecipientSourceSubscriptions WHERE tblLormeVexServerMailSampleRecipientSourceSubscriptions.unqMailingListID=tblLormeVexServerMailSampleRecipientSourceMailingLists.unqID)";

				case RecipientContainerSortField.Random:
					return "NEWID()";

				// Any field value not listed above falls through to sorting by name.
				default:
				case RecipientContainerSortField.Name:
					return "tblLormeVexServerMailSampleRecipientSourceMailingLists.strName";
			}
		}


		Recipient ConstructRecipient(DbDataReader reader)
		{
			string givenname;
			// Missing names become empty strings so both attributes are always present on every
			// recipient.
			if (!reader.IsDBNull(1))
				givenname = reader.GetString(1);
			else
				givenname = "";

			string surname;
			if (!reader.IsDBNull(2))
				surname = reader.GetString(2);
			else
				surname = "";

			AttributeCollection ac = new AttributeCollection();
			ac.Add(new Core.Attribute("Givenname", givenname));
			ac.Add(new Core.Attribute("Surname", surname));						

			// NOTE: The order of attribute has to correct rel to reader.Get...() !!!
			return new Recipient(
				reader.GetGuid(5),					// ID
				reader.GetString(3),				// Address
				!reader.GetBoolean(4),				// Unsubscribed (the column holds the subscribed state)
				reader.GetGuid(6), ac);				// RecipientContainerID
		}

		RecipientContainer ConstructRecipientContainer(DbDataReader reader)
		{
			// NOTE: The order of attribute has to correct rel to reader.Get...() !!!
			Guid id = reader.GetGuid(0);
			String Name = reader.GetString(1);
			return new RecipientContainer(
				id,									// ID
				Name,								// Name
				reader.GetInt32(2),					// Count
				m_id,
				reader.GetDateTime(3),				// Create Date
				-1,
				0,
				new string[] { "Givenname", "Surname" }
				);
		}

		#endregion
	}
}
