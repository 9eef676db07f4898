/*
 * Stores mail recipient lists built from community user or club searches and serves them to the
 * mail module through IRecipientStore, with every read and write going through stored procedures
 * on the located IDatabaseHandler. A list is created by AddRecipientList or AddClubRecipientList,
 * which reject a name already ending an existing list name. A dynamic list keeps its query
 * binary-serialized, while a static list has its members written when it is saved. When a dynamic
 * list's recipients are requested, the query is deserialized and rerun, its users are written
 * under a fresh generation id, and the list is then read back from the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Community;
using LormeVexServer.Community.Club.Queries;
using LormeVexServer.Data;
using LormeVexServer.Data.Dynamic;
using LormeVexServer.Mail.Core;
using LormeVexServer.Mail.Core.Sources;
using LormeVexServer.Mail.Core.Site;
using LormeVexServer.ServiceLocation;

namespace LormeVexServer.Mail.Sources.DalviNex
{
    // A dynamic container for results from LormeVexServer community searches
    class DalviNexRecipientContainer : RecipientContainer
    {
        private SearchType m_searchType;
        private ListType m_listType;
        /// <summary>
        /// Serialized query bytes read from column 5 of the list row; null when that column is
        /// DBNull.
        /// </summary>
        private byte[] m_query;

        /// <summary>
        /// The base constructor receives a literal 0 after siteId. The recipient count is not
        /// stored; it comes from getNumOfRecipients, which is either a fixed value or a query rerun
        /// on each call.
        /// </summary>
        internal DalviNexRecipientContainer(Guid id, string name, Func<int> getNumOfRecipients, Guid sourceId, DateTime createDate, int siteId, SearchType searchType, ListType listType, byte[] query, string[] attributeNames)
            : base(id, name, getNumOfRecipients, sourceId, createDate, siteId, 0, attributeNames)
        {
            m_searchType = searchType;
            m_listType = listType;
            m_query = query;
        }

        internal SearchType SearchType
        {
            get
            {
                return m_searchType;
            }
        }

        internal ListType ListType
        {
            get
            {
                return m_listType;
            }
        }

        internal byte[] Query
        {
            get
            {
                return m_query;
            }
        }
    }

    /// <summary>
    /// Search:
    /// Founds by searching for persons in the Community module, save bounce addressess
    /// with list and use as source for recipients that needs references from online users.
    /// </summary>
    public class DalviNexSource : IRecipientStore
    {
        /// <summary>
        /// Source id stamped as sourceId onto every container this class builds.
        /// </summary>
        Guid m_id;

        /// <summary>
        /// Cache lifetime given to QueryHandler whenever a dynamic query is rerun, both for full
        /// recipient lists and for counts.
        /// </summary>
        private TimeSpan m_explicitCacheTimeList = TimeSpan.FromMinutes(5);
        private TimeSpan m_explicitCacheTimeCount = TimeSpan.FromHours(1);

        /// <summary>
        /// Constructor.
        /// </summary>
        public DalviNexSource()
        {
            // The id is a constant, so every instance reports the same source id, including the
            // throwaway instance created by IsNameValid.
            m_id = new Guid("{41CE7091-A10A-46F6-B6F0-049E52480DFD}");
        }

        #region IRecipientSource Members

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public Guid ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return "LormeVexServer Community Search"; }
        }

        /// <summary>
        /// Gets the recipient.
        /// </summary>
        /// <param name="guid">The recipient id.</param>
        /// <returns></returns>
        public Recipient GetRecipient(Guid guid)
        {
            // Stays null when the procedure returns no row; only the first row is read.
            Recipient recipient = null;

            // The reader is used inside Execute, and the result leaves through the captured local
            // because the lambda returns nothing.
            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            databaseHandler.Execute((() =>
            {
                using (var reader = databaseHandler.GetReader("spLormeVexServerMailDalviNexGetRecipient", guid))
                {
                    if (reader.Read())
                    {
                        recipient = ConstructRecipient(reader);
                    }
                }
            }));

            return recipient;
        }

        /// <summary>
        /// Gets the collection with recipients.
        /// </summary>
        /// <param name="container">The recipient container.</param>
        /// <returns></returns>
        public RecipientCollection GetRecipients(RecipientContainer container)
        {
            // Only containers built by this source work here: for any other type the cast gives
            // null, and GetRecipientsInternal then reads that null's ListType.
            DalviNexRecipientContainer searchContainer = container as DalviNexRecipientContainer;

            return this.GetRecipientsInternal(searchContainer);
        }

        public void UnsubscribeRecipient(Recipient recipient, bool isUnsubscribed)
        {
            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            // Updates one recipient row by its id inside a transaction; the same call sets or
            // clears the flag depending on isUnsubscribed.
            databaseHandler.ExecuteTransaction(() =>
                databaseHandler.ExecuteNonQuery("spLormeVexServerMailDalviNexSetRecipientUnsubscribed", recipient.ID, isUnsubscribed));
        }

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <param name="guid">The guid.</param>
        /// <returns></returns>
        public RecipientContainer GetRecipientContainer(Guid guid)
        {
            // Returns null when no list has this id; the procedure's columns must match the
            // positions ConstructRecipientContainer reads.
            RecipientContainer rc = null;

            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            databaseHandler.Execute((() =>
            {
                using (var reader = databaseHandler.GetReader("spLormeVexServerMailDalviNexGetRecipientList", guid))
                {
                    if (reader.Read())
                    {
                        rc = ConstructRecipientContainer(reader);
                    }
                }
            }));

            return rc;
        }

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <param name="name">The name of the container.</param>
        /// <returns></returns>
        public RecipientContainer GetRecipientContainer(string name)
        {
            // Same as the id overload but keyed by name; null when no row comes back.
            RecipientContainer rc = null;

            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            databaseHandler.Execute((() =>
            {
                using (var reader = databaseHandler.GetReader("spLormeVexServerMailDalviNexGetRecipientListByName", name))
                {
                    if (reader.Read())
                    {
                        rc = ConstructRecipientContainer(reader);
                    }
                }
            }));

            return rc;
        }

        /// <summary>
        /// Adds a bounced recipient to a specific container.
        /// </summary>
        /// <param name="container">The recipient container.</param>
        /// <param name="address">The address that bounced.</param>
        public void AddBouncedAddress(RecipientContainer container, string address)
        {
            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            // Records the address against the container's id in its own transaction, so container
            // must not be null.
            databaseHandler.ExecuteTransaction((() =>
                databaseHandler.ExecuteNonQuery("spLormeVexServerMailDalviNexAddBouncedAddress", container.ID, address)));
        }

        /// <summary>
        /// Gets the available lists.
        /// </summary>
        /// <param name="site">The site or null for all sites.</param>
        /// <param name="page">Requested page</param>
        /// <param name="pageSize">Number of recipient containers per page</param>
        /// <param name="order">Sort orders</param>
        /// <returns></returns>
        public RecipientContainerCollection GetRecipientContainers(ISite site, int page, int pageSize, out int totalItems, params RecipientContainerSortOrder[] order)
        {
            int recipientContainersCount = 0;

            // Built before the query runs and passed to the procedure as ORDER BY text.
            string sortOrder = GetSortOrder(order);

            RecipientContainerCollection rcc = new RecipientContainerCollection();

            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();
            
            databaseHandler.Execute((() =>
            {
                // A null site is sent as -1, the same value the save methods store for lists
                // without a site.
                using (var reader = databaseHandler.GetReader("spLormeVexServerMailDalviNexGetRecipientLists", (site != null ? site.ID : -1), page, pageSize, sortOrder))
                {
                    while (reader.Read())
                    {
                        // Column 7 repeats the total across all pages on each row, so the last
                        // row's value is kept; an empty page leaves the total at 0.
                        recipientContainersCount = reader.GetInt32(7);
                        rcc.Add(ConstructRecipientContainer(reader));
                    }
                }
            }));

            totalItems = recipientContainersCount;

            return rcc;
        }

        /// <summary>
        /// Gets the recipients in a search list.
        /// </summary>
        /// <param name="container">Search list</param>
        /// <returns>Collection of Recipients</returns>
        private RecipientCollection GetRecipientsInternal(DalviNexRecipientContainer container)
        {
            // Only dynamic lists are refreshed before reading; static lists are read exactly as
            // they were saved.
            if (container.ListType == ListType.Dynamic)
            {
                // Get Query object
                IQuery query = GetQuery(container.Query);

                // If query exists, continue
                if (query != null)
                {
                    // The out total is required by the call but not used afterwards.
                    int totalUsers;
                    UserCollection users = new UserCollection();

                    // Get users going through UserQuery
                  if (query is UserQuery)
                    {
                        // Page 1 with a page size of int.MaxValue fetches every matching user in
                        // one call.
                        users = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query, m_explicitCacheTimeList, 1, int.MaxValue, out totalUsers);
                    }
                    // Get users going through ClubQuery
                    else if (query is ClubQuery)
                    {
                        LormeVexServer.Community.Club.ClubCollection clubs = new LormeVexServer.Community.Club.ClubCollection();

                        clubs = QueryHandler.Instance.GetQueryResult<LormeVexServer.Community.Club.Club, LormeVexServer.Community.Club.ClubCollection>(query, m_explicitCacheTimeList, 1, int.MaxValue, out totalUsers);

                        // Club results are reduced to the distinct full members of all matched
                        // clubs.
                        users = GetClubsUsers(clubs);
                    }

                    // Runs even when the query is neither a user nor a club query; users is then
                    // the empty collection created above.
                    AddRecipients(users, container.ID);
                }
            }

            RecipientCollection rc = new RecipientCollection();

            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            databaseHandler.Execute((() =>
            {
                // Reads the list back from the database, so dynamic results include the rows just
                // written by AddRecipients.
                using (var reader = databaseHandler.GetReader("spLormeVexServerMailDalviNexGetRecipients", container.ID))
                {
                    while (reader.Read())
                    {
                        rc.Add(ConstructRecipient(reader));
                    }
                }            
            }));

            return rc;
        }

        /// <summary>
        /// Reads columns 0 to 8 by position, so every recipient procedure must return them in this
        /// order. Null name and alias columns become empty strings; address, user id and user name
        /// are read with no null check.
        /// </summary>
        private Recipient ConstructRecipient(DbDataReader reader)
        {
            Guid guid = reader.GetGuid(0);
            string address = reader.GetString(1);
            bool isUnsubscribed = reader.GetBoolean(2);
            Guid sourceId = reader.GetGuid(3);
            string firstName = reader.IsDBNull(4) ? "" : reader.GetString(4);
            string lastName = reader.IsDBNull(5) ? "" : reader.GetString(5);
            string alias = reader.IsDBNull(6) ? "" : reader.GetString(6);
            int userId = reader.GetInt32(7);
            string userName = reader.GetString(8);

            // These attribute names and their order match the attributeNames array that
            // ConstructRecipientContainer gives each container.
            AttributeCollection attributes = new AttributeCollection();
            attributes.Add(new Core.Attribute("Given name", firstName));
            attributes.Add(new Core.Attribute("Surname", lastName));
            attributes.Add(new Core.Attribute("Alias", alias));
            attributes.Add(new Core.Attribute("User ID", userId.ToString()));
            attributes.Add(new Core.Attribute("Username", userName));

            return new Recipient(guid, address, isUnsubscribed, sourceId, attributes);
        }

        /// <summary>
        /// Constructs a Community search recipient container.
        /// </summary>
        /// <param name="reader">DBReader with the recipient container data.</param>
        /// <returns></returns>
        private RecipientContainer ConstructRecipientContainer(DbDataReader reader)
        {
            Guid guid = reader.GetGuid(0);
            string name = reader.GetString(1);
            DateTime createDate = reader.GetDateTime(2);
            // Always -1: no site column is read from the row.
            int siteId = -1;
            SearchType searchType = (SearchType)reader.GetInt32(3);
            ListType listType = (ListType)reader.GetInt32(4);
            byte[] query = null;

            // Get query if available
            if (!reader.IsDBNull(5))
            {
                // Read the query
                int bufferSize = 512;
                byte[] buffer = new byte[bufferSize];

                // The initial capacity matches the chunk size; the stream still grows as chunks
                // are written.
                MemoryStream ms = new MemoryStream(bufferSize);

                long bytesRead;
                long offset = 0;

                // GetBytes copies up to 512 bytes starting at offset and returns how many it
                // copied, so the loop ends on a 0 return. For example, a 1300-byte value is read
                // as 512, 512 and 276, followed by 0.
                while ((bytesRead = reader.GetBytes(5, offset, buffer, 0, buffer.Length)) != 0)
                {
                    ms.Write(buffer, 0, (int)bytesRead);
                    offset += bytesRead;
                }

                query = ms.ToArray();
            }

            // Get number of recipients
            Func<int> recipCountMethod;

            // A static list's count is read once from column 6 and captured; a dynamic list reruns
            // its query every time the count function is called.
            if (listType == ListType.Static)
            {
                int recipCount = reader.GetInt32(6);
                recipCountMethod = () => recipCount;
            }
            else if (listType == ListType.Dynamic)
            {
                // Captures the query bytes, so each call deserializes the query and executes it
                // again.
                recipCountMethod = () => GetRecipientCountForDynamicList(query);
            }
            else
            {
                // Any list type read from column 4 other than Static or Dynamic stops construction
                // of the container.
                throw new InvalidOperationException(String.Format("Unknown list type: {0}", listType));
            }

            string[] attributeNames = new string[] { "Given name", "Surname", "Alias", "User ID", "Username" };
           
            // The visible name gets a search type prefix. For example, a user search saved as News
            // becomes "[User] - News", and IsNameValid depends on this "- name" ending.
            return new DalviNexRecipientContainer(guid, "[" + searchType.ToString() + "] - " + name, recipCountMethod,
                m_id, createDate, siteId, searchType, listType, query, attributeNames);
        }

        /// <summary>
        /// Returns 0 when the bytes do not give a query or the query is of neither type. For a user
        /// query only one item is fetched and the count comes from the out total. For a club query
        /// that total counts clubs, so the clubs are expanded to distinct full members and those
        /// are counted.
        /// </summary>
        private int GetRecipientCountForDynamicList(byte[] serializedQuery)
        {
            IQuery query = GetQuery(serializedQuery);
            int totalNumOfRecipients = 0;

            // If query exists, continue
            if (query != null)
            {
                UserCollection users;

                // Find count through UserQuery
                if (query is UserQuery)
                {
                    users = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query, m_explicitCacheTimeList, 1, 1, out totalNumOfRecipients);
                }
                // Find count through ClubQuery
                else if (query is ClubQuery)
                {
                    LormeVexServer.Community.Club.ClubCollection clubs = QueryHandler.Instance.GetQueryResult<LormeVexServer.Community.Club.Club, LormeVexServer.Community.Club.ClubCollection>(query, m_explicitCacheTimeList, 1, int.MaxValue, out totalNumOfRecipients);
                    users = GetClubsUsers(clubs);

                    totalNumOfRecipients = users.Count;
                }
            }

            return totalNumOfRecipients;
        }

        /// <summary>
        /// Copies the bytes into a stream, rewinds to the start and deserializes them. Any
        /// exception in deserializing or casting to IQuery becomes a null result.
        /// </summary>
        private IQuery GetQuery(byte[] serializedQuery)
        {
            MemoryStream ms = new MemoryStream();

            ms.Write(serializedQuery, 0, serializedQuery.Length);
            ms.Flush();
            ms.Seek(0, SeekOrigin.Begin);

            BinaryFormatter bf = new BinaryFormatter();
            try
            {
                return (IQuery)bf.Deserialize(ms);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Adds recipiens to a search list.
        /// </summary>
        /// <param name="users">UserCollection of users to add to list</param>
        /// <param name="listGuid">Guid of the list to add users to</param>
        private static void AddRecipients(UserCollection users, Guid listGuid)
        {
            // One new generation id tags every row written in this call, and the post-add
            // procedure receives the same id. Both steps run in one transaction, so a failure
            // rolls back the whole batch.
            Guid generation = Guid.NewGuid();

            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            databaseHandler.ExecuteTransaction(() =>
            {
                foreach (IUser user in users)
                {
                    databaseHandler.ExecuteNonQuery("spLormeVexServerMailDalviNexAddRecipient", listGuid, user.ID, generation);
                }
                
                databaseHandler.ExecuteNonQuery("spLormeVexServerMailDalviNexPostAddRecipients", listGuid, generation);
            });
        }

        /// <summary>
        /// Check if the specified name already exists in site.
        /// </summary>
        /// <returns>true if valid, false if not</returns>
        private static bool IsNameValid(string name)
        {
            // Loads every container of every site on one page and compares case-insensitively
            // against the "- name" ending that ConstructRecipientContainer adds, so names are
            // checked across all sites and search types. For example, an existing "[Club] - A -
            // News" makes "News" invalid.
            int totalItems;
            DalviNexSource rs = new DalviNexSource();
            RecipientContainerCollection rcc = rs.GetRecipientContainers(null, 1, int.MaxValue, out totalItems, new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Ascending));

            foreach (RecipientContainer rc in rcc)
            {
                if (rc.Name.EndsWith("- " + name, StringComparison.InvariantCultureIgnoreCase))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the list into database.
        /// </summary>
        /// <param name="name">Name of list to save</param>
        internal static void AddRecipientList(string name, Site site, ListType listType, UserQuery query)
        {
            // Static user lists store no query bytes. Their members are evaluated once, inside the
            // transaction that creates the list row, using the id returned by the insert
            // procedure.
            byte[] serializedQuery = null;
            SearchType searchType = SearchType.User;

            // Check list name validity
            if (!IsNameValid(name))
	            throw new ArgumentException(string.Format("There's already a list with the name '{0}'", name));

            // Set dynamic search settings
            if (listType == ListType.Dynamic)
            {
                MemoryStream st = new MemoryStream();

                BinaryFormatter bf = new BinaryFormatter();
                // Binary-serialized so GetQuery can restore the query when the list is read.
                bf.Serialize(st, query);
                st.Flush();

                serializedQuery = st.GetBuffer();
            }

            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            databaseHandler.ExecuteTransaction(() =>
            {
                // The procedure returns the new list's id; a null site is stored as -1.
                Guid id = (Guid)databaseHandler.GetScalar("spLormeVexServerMailDalviNexAddRecipientList", name, (site != null ? site.ID : -1), searchType, listType, serializedQuery);
                
                if (listType == ListType.Static)
                {
                    // Static user lists run the query through the default security context rather
                    // than QueryHandler.
                    UserCollection users = CommunitySystem.CurrentContext.DefaultSecurity.GetQueryResult((IUserQuery)query);
                    AddRecipients(users, id);
                }
            });
        }

        /// <summary>
        /// Saves the list into database.
        /// </summary>
        internal static void AddClubRecipientList(string name, Site site, ListType type, ClubQuery query)
        {
            // Mirrors AddRecipientList, but for club searches and with SearchType.Club stored.
            byte[] serializedQuery = null;
            SearchType searchType = SearchType.Club;

            // Check list name validity
            if (!IsNameValid(name))
                throw new ArgumentException(string.Format("There's already a list with the name '{0}'", name));

            // Set dynamic search settings
            if (type == ListType.Dynamic)
            {
                MemoryStream st = new MemoryStream();

                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(st, query);
                st.Flush();

                serializedQuery = st.GetBuffer();
            }

            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            databaseHandler.ExecuteTransaction(() =>
            {
                Guid id = (Guid)databaseHandler.GetScalar("spLormeVexServerMailDalviNexAddRecipientList", name, (site != null ? site.ID : -1), searchType, type, serializedQuery);

                if (type == ListType.Static)
                {
                    // Static club lists expand the matching clubs into distinct full members at
                    // save time and write them under the new list id.
                    LormeVexServer.Community.Club.ClubCollection clubs = QueryHandler.Instance.GetQueryResult<LormeVexServer.Community.Club.Club, LormeVexServer.Community.Club.ClubCollection>(query);

                    UserCollection users = GetClubsUsers(clubs);
                    AddRecipients(users, id);
                }
            });
        }

        /// <summary>
        /// Collects users with full membership in any of the clubs and adds each user once, using
        /// Contains on the result collection. Members are requested with the default
        /// MembershipApproval value, page 1 and a page size of int.MaxValue.
        /// </summary>
        private static UserCollection GetClubsUsers(LormeVexServer.Community.Club.ClubCollection clubs)
        {
            UserCollection retUsers = new UserCollection();

            int totalNumOfRecipients;

            foreach (LormeVexServer.Community.Club.Club club in clubs)
            {
                IEnumerable<IUser> users = LormeVexServer.Community.Club.ClubHandler.Instance.GetMembers(club, default(LormeVexServer.Community.Club.MembershipApproval), 1, int.MaxValue, out totalNumOfRecipients).Where(m => m.MembershipType.Equals(LormeVexServer.Community.Club.MembershipType.Full)).Select(m => m.User);

                foreach (IUser user in users)
                {
                    if (!retUsers.Contains(user))
                        retUsers.Add(user);
                }
            }

            return retUsers;
        }

        /// <summary>
        /// Builds ORDER BY text in which every named field is preceded by search type descending,
        /// so lists stay grouped by search type; Random maps to NEWID(). For example, Name
        /// ascending gives "...intSearchType DESC, ...strName ASC". Unknown fields add nothing, an
        /// empty array gives an empty string, and a direction other than the two adds no keyword.
        /// </summary>
        private string GetSortOrder(RecipientContainerSortOrder[] order)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < order.Length; i++)
            {
                RecipientContainerSortOrder sortOrder = order[i];
                bool isSortFieldValue = false;
                switch (sortOrder.Field)
                {
                    case RecipientContainerSortField.Name:
                        sb.Append("tblLormeVexServerMailDalviNexRecipientList.intSearchType DESC, tblLormeVexServerMailDalviNexRecipientList.strName");
                        break;
                    case RecipientContainerSortField.InactiveRecipientCount:
                        sb.Append("tblLormeVexServerMailDalviNexRecipientList.intSearchType DESC, tblLormeVexServerMailDalviNexRecipientList.intRecipients");
                        break;
                    case RecipientContainerSortField.StartTime:
                        sb.Append("tblLormeVexServerMailDalviNexRecipientList.intSearchType DESC, tblLormeVexServerMailDalviNexRecipientList.datTimeStamp");
                        break;
                    case RecipientContainerSortField.Random:
                        sb.Append("NEWID()");
                        break;
                    default:
                        isSortFieldValue = true;
                        break;
                }

                if (!isSortFieldValue)
                {
                    switch (sortOrder.Direction)
                    {
                        case SortingDirection.Ascending:
                            sb.Append(" ASC");
                            break;
                        case SortingDirection.Descending:
                            sb.Append(" DESC");
                            break;
                    }

                    // A comma is added only when more orders follow; a trailing comma left by an
                    // unknown field at the end is trimmed on return.
                    if (i < order.Length - 1)
                        sb.Append(",");
                }
            }

            return sb.ToString().TrimEnd(',');
        }

        #endregion

        /// <summary>
        /// Only RecipientRemovable is reported.
        /// </summary>
        public RecipientStoreCapabilities Capabilities
        {
            get { return RecipientStoreCapabilities.RecipientRemovable; }
        }

        /// <summary>
        /// Does nothing and reads nothing from the stream.
        /// </summary>
        public void ImportStream(RecipientContainer recipientContainer, Stream importStream)
        {
            //Not supported
        }

        /// <summary>
        /// Lists are created only through AddRecipientList or AddClubRecipientList; this always
        /// returns null.
        /// </summary>
        public RecipientContainer AddRecipientContainer(RecipientContainer container)
        {
            //The previous way of saving lists done by the "old search module" will not be replaced 
            return null;
        }

        /// <summary>
        /// Deletes the list by id inside a transaction.
        /// </summary>
        public void RemoveRecipientContainer(Guid containerId)
        {
            IDatabaseHandler databaseHandler = ServiceLocator.Current.GetInstance<IDatabaseHandler>();

            databaseHandler.ExecuteTransaction(() =>
                databaseHandler.ExecuteNonQuery("spLormeVexServerMailDalviNexRemoveRecipientList", containerId));
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public InvalidImportRecordCollection GetInvalidImportRecordCollection(RecipientContainer recipientContainer)
        {
            //Not supported
            return null;
        }

        public RecipientSourceSortingCapabilities SortingCapabilities
        {
            get { return RecipientSourceSortingCapabilities.AddedToRecipientStore | RecipientSourceSortingCapabilities.InactiveRecipientCount | RecipientSourceSortingCapabilities.RecipientCount | RecipientSourceSortingCapabilities.StartTime | RecipientSourceSortingCapabilities.Random; }
        }
    }
}
