// Stand-in for the Community framework (LormeVexServer.Community): what the RelatePlus templates (019)
// call of members and their pages, in the later form of the modules: MyPage (the user's contact
// container and blog), contacts through ContactHandler.Instance (all, online, newest; a relation and
// its removal), the news feed (stories of what a user did, published to feeds), online status (users
// seen in the last ten minutes, kept by OnlineStatusModule; logging off forgets the user), the
// Community roles (members of the groups "CommunityAdmins" and "CommunityModerators"), the OpenID
// element of <lormeVexServerCommunity>, the search handler's index requests and searches, and the entity
// provider that builds the Community's entities by type and ID (for the <entityProviders> of the
// Common framework). Tables and columns in Templates.sql.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Community.Contact;
using LormeVexServer.Data.Entity;
using LormeVexServer.Search;

namespace LormeVexServer.Community
{
    /// <summary>
    /// Builds the Community's entities by type and ID.
    /// </summary>
    public class CommunityEntityProvider : LormeVexServer.Common.Data.IEntityProvider
    {
        private static readonly CommunityEntityProvider m_instance = new CommunityEntityProvider();

        public static CommunityEntityProvider GetProviderInstance()
        {
            return m_instance;
        }

        public object GetEntityInstance(Type type, DbDataReader reader)
        {
            return GetEntityInstance(type, reader.GetInt32(0));
        }

        public object GetEntityInstance(Type type, int id)
        {
            return GetEntity(type.FullName, id);
        }

        /// <summary>
        /// The entity of the type (by full name) and ID, or null.
        /// </summary>
        internal static object GetEntity(string typeName, int id)
        {
            switch (typeName)
            {
                case "LormeVexServer.Community.MyPage.MyPage":
                    return MyPage.MyPageHandler.Instance.GetMyPageByID(id);
                case "LormeVexServer.Community.Club.Club":
                    return Club.ClubHandler.Instance.GetClub(id);
                case "LormeVexServer.Community.Blog.Blog":
                    return Blog.BlogHandler.Instance.GetBlog(id);
                case "LormeVexServer.Community.Blog.Entry":
                    return Blog.BlogHandler.Instance.GetEntry(id);
                case "LormeVexServer.Community.Blog.EntryComment":
                    return Blog.BlogHandler.Instance.GetEntryComment(id);
                case "LormeVexServer.Community.ImageGallery.ImageGallery":
                    return ImageGallery.ImageGalleryHandler.GetImageGallery(id);
                case "LormeVexServer.Community.ImageGallery.Image":
                    return ImageGallery.ImageGalleryHandler.GetImage(id);
                case "LormeVexServer.Community.VideoGallery.Video":
                    return VideoGallery.VideoGalleryHandler.Instance.GetVideo(id);
                case "LormeVexServer.Community.Forum.Topic":
                    return Forum.ForumHandler.Instance.GetTopic(id);
                default:
                    return null;
            }
        }
    }
}

namespace LormeVexServer.Community.MyPage
{
    public partial class MyPage : IEntity
    {
        public ContactContainer Contact
        {
            get { return new ContactContainer(User); }
        }

        /// <summary>
        /// The user's blog, made the first time it is asked for.
        /// </summary>
        public LormeVexServer.Community.Blog.Blog Blog
        {
            get { return LormeVexServer.Community.Blog.BlogHandler.Instance.GetOwnedBlog(this, ID, "MyBlog", LormeVexServer.Community.Blog.BlogType.MyBlog, User); }
        }
    }

    public partial class MyPageHandler
    {
        private static readonly MyPageHandler m_instance = new MyPageHandler();

        private MyPageHandler()
        {
        }

        public static MyPageHandler Instance
        {
            get { return m_instance; }
        }

        public MyPage GetMyPage(IUser user, bool instance = true)
        {
            return user == null ? null : MyPageHandler.GetMyPage(user);
        }

        public MyPage GetMyPageByID(int id)
        {
            object userId = TemplatesData.Scalar("SELECT intUserID FROM tblLormeVexServerCommunityMyPage WHERE intID = @p0", id);
            IUser user = userId == null ? null : Settings.DefaultSecurity.GetUser((int)userId);
            return user == null ? null : MyPageHandler.GetMyPage(user);
        }
    }

    namespace Internal
    {
        // Named by the code's using directives only.
        internal static class NamespaceHolder
        {
        }
    }
}

namespace LormeVexServer.Community.Contact
{
    public partial class ContactRelationCollection : IEnumerable<ContactRelation>
    {
        public new IEnumerator<ContactRelation> GetEnumerator()
        {
            foreach (ContactRelation relation in List)
            {
                yield return relation;
            }
        }
    }

    public partial class ContactHandler
    {
        private static readonly ContactHandler m_instance = new ContactHandler();

        private ContactHandler()
        {
        }

        public static ContactHandler Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// One page (from 1) of the user's relations (of the type; any type when null) and the number
        /// of all; the relations' status is that of the contact user.
        /// </summary>
        public ContactRelationCollection GetContacts(IUser user, Perspective perspective, EntityStatus status, ContactType? contactType, int page, int pageSize, out int totalItems, params ContactRelationSortOrder[] sortOrder)
        {
            return Select(user, perspective, status, contactType, false, page, pageSize, out totalItems, sortOrder);
        }

        /// <summary>
        /// As GetContacts, of the contact users online.
        /// </summary>
        public ContactRelationCollection GetContactsOnline(IUser user, Perspective perspective, EntityStatus status, ContactType? contactType, int page, int pageSize, out int totalItems, params ContactRelationSortOrder[] sortOrder)
        {
            return Select(user, perspective, status, contactType, true, page, pageSize, out totalItems, sortOrder);
        }

        /// <summary>
        /// The relation from the container's user to the user, or null.
        /// </summary>
        public ContactRelation GetContactRelation(ContactContainer container, IUser user)
        {
            return TemplatesData.Query("SELECT intID, intContactType FROM tblLormeVexServerCommunityContactRelation WHERE intContainerUserID = @p0 AND intContactUserID = @p1 ORDER BY intID LIMIT 1",
                container.User.ID, user.ID).Select(r => new ContactRelation((int)r[0], container, user, (ContactType)(int)r[1])).FirstOrDefault();
        }

        public void RemoveContactRelation(ContactRelation relation, bool instance = true)
        {
            ContactHandler.RemoveContactRelation(relation);
        }

        private ContactRelationCollection Select(IUser user, Perspective perspective, EntityStatus status, ContactType? contactType, bool online, int page, int pageSize, out int totalItems, ContactRelationSortOrder[] sortOrder)
        {
            List<object[]> rows = TemplatesData.Query(
                "SELECT r.intID, r.intContainerUserID, r.intContactUserID, r.intContactType, r.datCreated FROM tblLormeVexServerCommunityContactRelation r " +
                "WHERE (@p1::int IS NULL OR r.intContactType = @p1) AND ((@p2 = 0 AND r.intContainerUserID = @p0) OR (@p2 = 1 AND r.intContactUserID = @p0)) " +
                "AND (NOT @p3 OR EXISTS (SELECT 1 FROM tblLormeVexServerCommunityOnlineUser o WHERE o.intUserID = r.intContactUserID AND o.datLastSeen > now() - interval '10 minutes'))",
                user.ID, contactType.HasValue ? (object)(int)contactType.Value : null, (int)perspective, online);
            List<ContactRelation> relations = new List<ContactRelation>();
            foreach (object[] row in rows)
            {
                IUser container = Settings.DefaultSecurity.GetUser((int)row[1]);
                IUser contact = Settings.DefaultSecurity.GetUser((int)row[2]);
                if (container == null || contact == null || (status != EntityStatus.None && contact.Status != status))
                    continue;
                relations.Add(new ContactRelation((int)row[0], new ContactContainer(container), contact, (ContactType)(int)row[3]) { Created = (DateTime)row[4] });
            }
            ContactRelationSortOrder sort = sortOrder != null && sortOrder.Length > 0 ? sortOrder[0] : null;
            IEnumerable<ContactRelation> ordered = relations;
            if (sort != null)
            {
                Func<ContactRelation, object> key = sort.Field == ContactRelationSortField.DateCreated ? (Func<ContactRelation, object>)(r => r.Created)
                    : sort.Field == ContactRelationSortField.AliasFriend ? (Func<ContactRelation, object>)(r => r.ContactUser.Alias.ToLowerInvariant())
                    : r => r.ContactUser.UserName.ToLowerInvariant();
                ordered = sort.Direction == SortingDirection.Descending ? relations.OrderByDescending(key, Comparer<object>.Default) : relations.OrderBy(key, Comparer<object>.Default);
            }
            totalItems = relations.Count;
            ContactRelationCollection result = new ContactRelationCollection();
            foreach (ContactRelation relation in ordered.Skip(Math.Max(0, (page - 1) * pageSize)).Take(pageSize))
            {
                result.Add(relation);
            }
            return result;
        }
    }

    public partial class ContactRelation
    {
        public DateTime Created { get; internal set; }
    }
}

namespace LormeVexServer.Community.NewsFeed
{
    public enum NewsFeedType
    {
        Buddy,
        Personal
    }

    public enum NewsFeedActionCapability
    {
        NounVerb,
        NounVerbObject
    }

    public class NewsFeedAction
    {
        public NewsFeedAction(string name, NewsFeedActionCapability capability)
        {
            Name = name;
            Capability = capability;
        }

        public string Name { get; private set; }
        public NewsFeedActionCapability Capability { get; private set; }
    }

    /// <summary>
    /// What an actor did (the action) with entities, to a target.
    /// </summary>
    public class NewsFeedStory
    {
        public NewsFeedStory(NewsFeedAction action, IAuthor actor, EntityCollection entities, object target)
        {
            Action = action;
            Actor = actor;
            Entities = entities;
            Target = target;
        }

        public int ID { get; internal set; }
        public NewsFeedAction Action { get; private set; }
        public IAuthor Actor { get; private set; }
        public EntityCollection Entities { get; private set; }
        public object Target { get; private set; }
    }

    /// <summary>
    /// The feed of one type that a user's stories are published to.
    /// </summary>
    public class NewsFeed
    {
        internal NewsFeed(IUser user, NewsFeedType type)
        {
            User = user;
            Type = type;
        }

        public IUser User { get; private set; }
        public NewsFeedType Type { get; private set; }
    }

    public class NewsFeedHandler
    {
        private static readonly NewsFeedHandler m_instance = new NewsFeedHandler();

        public static NewsFeedHandler Instance
        {
            get { return m_instance; }
        }

        public NewsFeed GetNewsFeedByUser(IUser user, NewsFeedType type)
        {
            return new NewsFeed(user, type);
        }

        public NewsFeedStory AddStory(NewsFeedStory story)
        {
            UserAuthor actor = story.Actor as UserAuthor;
            story.ID = Convert.ToInt32(TemplatesData.Scalar(
                "INSERT INTO tblLormeVexServerCommunityNewsFeedStory (strAction, intActorUserID, strTargetType, intTargetID) VALUES (@p0, @p1, @p2, @p3) RETURNING intID",
                story.Action.Name, actor != null && actor.User != null ? actor.User.ID : 0,
                story.Target == null ? null : story.Target.GetType().FullName, story.Target == null ? 0 : EntityId(story.Target)));
            return story;
        }

        public void PublishStory(NewsFeed feed, NewsFeedStory story)
        {
            TemplatesData.Execute("INSERT INTO tblLormeVexServerCommunityNewsFeedEntry (intUserID, intFeedType, intStoryID) VALUES (@p0, @p1, @p2)",
                feed.User.ID, feed.Type, story.ID);
        }

        private static int EntityId(object entity)
        {
            System.Reflection.PropertyInfo id = entity.GetType().GetProperty("ID", typeof(int));
            return id == null ? 0 : (int)id.GetValue(entity, null);
        }
    }
}

namespace LormeVexServer.Community.OnlineStatus
{
    public class OnlineStatusHandler
    {
        private static readonly OnlineStatusHandler m_instance = new OnlineStatusHandler();

        public static OnlineStatusHandler Instance
        {
            get { return m_instance; }
        }

        public void SetOnline(IUser user)
        {
            TemplatesData.Execute("INSERT INTO tblLormeVexServerCommunityOnlineUser (intUserID, datLastSeen) VALUES (@p0, now()) ON CONFLICT (intUserID) DO UPDATE SET datLastSeen = now()", user.ID);
        }

        public bool IsOnline(IUser user)
        {
            return TemplatesData.Scalar("SELECT 1 FROM tblLormeVexServerCommunityOnlineUser WHERE intUserID = @p0 AND datLastSeen > now() - interval '10 minutes'", user.ID) != null;
        }

        /// <summary>
        /// The user is no longer online.
        /// </summary>
        public void LogOffUser(IUser user)
        {
            if (user != null)
                TemplatesData.Execute("DELETE FROM tblLormeVexServerCommunityOnlineUser WHERE intUserID = @p0", user.ID);
        }
    }

    /// <summary>
    /// Marks the user of each authenticated request as online.
    /// </summary>
    public class OnlineStatusModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.PostAuthenticateRequest += delegate
            {
                HttpContext http = HttpContext.Current;
                if (http.User != null && http.User.Identity.IsAuthenticated && http.Request.Path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                {
                    IUser user = Settings.DefaultSecurity.CurrentUser;
                    if (user != null)
                        OnlineStatusHandler.Instance.SetOnline(user);
                }
            };
        }

        public void Dispose()
        {
        }
    }
}

namespace LormeVexServer.Community.Security
{
    public static class UserExtensions
    {
        public const string AdminGroupName = "CommunityAdmins";
        public const string ModeratorGroupName = "CommunityModerators";

        public static bool IsCommunityAdmin(this IUser user)
        {
            return IsInGroup(user, AdminGroupName);
        }

        public static bool IsCommunityModerator(this IUser user)
        {
            return IsInGroup(user, ModeratorGroupName);
        }

        private static bool IsInGroup(IUser user, string groupName)
        {
            if (user == null)
                return false;
            foreach (IGroup group in user.Groups)
            {
                if (string.Equals(group.Name, groupName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}

namespace LormeVexServer.Community.Configuration
{
    public partial class LormeVexServerCommunitySection
    {
        [ConfigurationProperty("openID")]
        public OpenIDElement OpenIDElement
        {
            get { return (OpenIDElement)this["openID"]; }
        }
    }

    /// <summary>
    /// &lt;openID identityUrlPattern="..." /&gt;: the address of a member's OpenID identity page, {0}
    /// standing for the user's ID.
    /// </summary>
    public class OpenIDElement : ConfigurationElement
    {
        [ConfigurationProperty("identityUrlPattern", DefaultValue = "/openid/{0}")]
        public string IdentityUrlPattern
        {
            get { return (string)this["identityUrlPattern"]; }
        }
    }
}

namespace LormeVexServer.Community.Calendar
{
    // Named by the code's using directives only (and an alias of it).
    public class Calendar
    {
    }
}

namespace LormeVexServer.Community.Search
{
    public delegate void UpdatingIndexEventHandler(IEntity entity, IndexRequestItem item);

    /// <summary>
    /// Sends entities to the search index (tblLormeVexServerCommunitySearchIndex) and searches it. Before
    /// an entity's request is carried out, UpdatingIndex lets handlers change it (its action, its
    /// categories). An entity's index ID is a GUID made from its type and ID.
    /// </summary>
    public static class SearchHandler
    {
        public static event UpdatingIndexEventHandler UpdatingIndex;

        public static void UpdateIndex(IEntity entity)
        {
            string typeName = entity.GetType().FullName;
            int id = (int)entity.GetType().GetProperty("ID", typeof(int)).GetValue(entity, null);
            IndexRequestItem item = new IndexRequestItem(GetIndexId(typeName, id).ToString(), typeName, IndexAction.Update);
            item.Categories.Add(entity.GetType().Name);
            if (UpdatingIndex != null)
                UpdatingIndex(entity, item);
            if (item.IndexAction == IndexAction.Remove)
            {
                TemplatesData.Execute("DELETE FROM tblLormeVexServerCommunitySearchIndex WHERE strIndexID = @p0", item.Id);
                return;
            }
            System.Reflection.PropertyInfo header = entity.GetType().GetProperty("Header", typeof(string));
            System.Reflection.PropertyInfo body = entity.GetType().GetProperty("Body", typeof(string));
            TemplatesData.Execute("INSERT INTO tblLormeVexServerCommunitySearchIndex (strIndexID, strItemType, strEntityType, intEntityID, strTitle, strText, strCategories) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) " +
                "ON CONFLICT (strIndexID) DO UPDATE SET strTitle = EXCLUDED.strTitle, strText = EXCLUDED.strText, strCategories = EXCLUDED.strCategories",
                item.Id, item.ItemType, typeName, id, header == null ? null : header.GetValue(entity, null), body == null ? null : body.GetValue(entity, null),
                string.Join(",", item.Categories.ToArray()));
        }

        /// <summary>
        /// The categories the entity is indexed with, or null when it is not in the index.
        /// </summary>
        public static string[] GetIndexCategories(IEntity entity)
        {
            int id = (int)entity.GetType().GetProperty("ID", typeof(int)).GetValue(entity, null);
            object categories = TemplatesData.Scalar("SELECT strCategories FROM tblLormeVexServerCommunitySearchIndex WHERE strIndexID = @p0", GetIndexId(entity.GetType().FullName, id).ToString());
            return categories == null ? null : ((string)categories).Split(',');
        }

        /// <summary>
        /// The hits of the item types whose title or text holds the text, by title.
        /// </summary>
        public static SearchResults Search(string text, params string[] itemTypes)
        {
            SearchResults results = new SearchResults();
            foreach (object[] row in TemplatesData.Query("SELECT strIndexID, strItemType, strTitle FROM tblLormeVexServerCommunitySearchIndex WHERE strItemType = ANY(@p0) AND (strTitle ILIKE @p1 OR strText ILIKE @p1) ORDER BY strTitle",
                itemTypes, "%" + (text ?? string.Empty).Replace("%", "") + "%"))
            {
                results.IndexResponseItems.Add(new IndexResponseItem((string)row[0], (string)row[1], (string)row[2]));
            }
            results.TotalHits = results.IndexResponseItems.Count;
            return results;
        }

        /// <summary>
        /// The entity of an index ID, or null.
        /// </summary>
        public static object GetEntity(Guid indexId)
        {
            object[] row = TemplatesData.Query("SELECT strEntityType, intEntityID FROM tblLormeVexServerCommunitySearchIndex WHERE strIndexID = @p0", indexId.ToString()).FirstOrDefault();
            return row == null ? null : CommunityEntityProvider.GetEntity((string)row[0], (int)row[1]);
        }

        public static Guid GetIndexId(string typeName, int id)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(typeName + ":" + id)));
            }
        }
    }
}

namespace LormeVexServer.Community.Search.Indexable
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}
