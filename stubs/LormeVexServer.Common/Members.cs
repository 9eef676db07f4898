// Stand-in for the Common framework (LormeVexServer.Common): what the RelatePlus templates (019) call
// of users, queries and configuration beyond the rest of the stand-in. A user's status (Deleted once
// removed, else Published), writable clones, and the OpenIDs attached to the user (kept by user name,
// tblLormeVexServerCommonOpenID) and the sites (realms) the user approved (tblLormeVexServerCommonOpenIDRealm);
// SecurityHandler.Instance, the default security handler; the membership provider through which the
// site's login controls check a user name and password against it; the later criteria of queries
// (wildcards, lists of values, status, dates, tags, sort orders) and the user query's use of them; the
// syndication element of <lormeVexServerCommon> (the feed URI provider, by type name).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Security;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Security.OpenID;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Common.Tags;

namespace LormeVexServer.Common.Security
{
    public partial interface IUser
    {
        EntityStatus Status { get; }

        OpenIDCollection OpenIDs { get; }

        object CreateWritableClone();
    }

    public partial class User
    {
        [NonSerialized]
        private OpenIDCollection m_openIDs;

        public virtual EntityStatus Status
        {
            get { return Removed ? EntityStatus.Deleted : EntityStatus.Published; }
        }

        public virtual OpenIDCollection OpenIDs
        {
            get
            {
                if (m_openIDs == null)
                    m_openIDs = new OpenIDCollection(this);
                return m_openIDs;
            }
        }

        public virtual object CreateWritableClone()
        {
            User clone = (User)Clone();
            clone.m_openIDs = null;
            return clone;
        }
    }

    /// <summary>
    /// The rights asked for on an entity: to read, add to, change, remove or tag it.
    /// </summary>
    public class FrameworkEntityAccessRights
    {
        public bool Read { get; set; }
        public bool Add { get; set; }
        public bool Modify { get; set; }
        public bool Remove { get; set; }
        public bool Tag { get; set; }
    }

    public abstract partial class SecurityHandler
    {
        /// <summary>
        /// The default security handler.
        /// </summary>
        public static SecurityHandler Instance
        {
            get { return (SecurityHandler)Settings.DefaultSecurity; }
        }

        /// <summary>
        /// Records that the user approved the site (realm) for OpenID logins.
        /// </summary>
        public virtual OpenIDUserRealm AddOpenIDUserRealm(OpenIDUserRealm realm)
        {
            TemplatesData.Execute("INSERT INTO tblLormeVexServerCommonOpenIDRealm (strRealm, intUserID) VALUES (@p0, @p1) ON CONFLICT DO NOTHING",
                realm.Realm, realm.User.ID);
            return realm;
        }

        /// <summary>
        /// The user an OpenID is attached to, or null.
        /// </summary>
        public virtual IUser GetUserByOpenID(string claimedIdentifier)
        {
            object userName = TemplatesData.Scalar("SELECT strUserName FROM tblLormeVexServerCommonOpenID WHERE strClaimedIdentifier = @p0 ORDER BY intID LIMIT 1", claimedIdentifier);
            return userName == null ? null : GetUserByUserName((string)userName);
        }
    }
}

namespace LormeVexServer.Common.Security.OpenID
{
    [Serializable]
    public class OpenID
    {
        public OpenID(string claimedIdentifier, string friendlyIdentifier)
        {
            ClaimedIdentifier = claimedIdentifier;
            FriendlyIdentifier = friendlyIdentifier;
        }

        public string ClaimedIdentifier { get; private set; }
        public string FriendlyIdentifier { get; private set; }
    }

    /// <summary>
    /// A user's OpenIDs. An OpenID added is stored at once, under the user's name.
    /// </summary>
    public class OpenIDCollection : IEnumerable<OpenID>
    {
        private readonly IUser m_user;

        public OpenIDCollection(IUser user)
        {
            m_user = user;
        }

        public void Add(OpenID openID)
        {
            TemplatesData.Execute("INSERT INTO tblLormeVexServerCommonOpenID (strUserName, strClaimedIdentifier, strFriendlyIdentifier) VALUES (@p0, @p1, @p2)",
                m_user.UserName, openID.ClaimedIdentifier, openID.FriendlyIdentifier);
        }

        public int Count
        {
            get { return this.Count(); }
        }

        public IEnumerator<OpenID> GetEnumerator()
        {
            foreach (object[] row in TemplatesData.Query("SELECT strClaimedIdentifier, strFriendlyIdentifier FROM tblLormeVexServerCommonOpenID WHERE strUserName = @p0 ORDER BY intID", m_user.UserName))
            {
                yield return new OpenID((string)row[0], (string)row[1]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [Serializable]
    public class OpenIDUserRealm
    {
        public OpenIDUserRealm(string realm, IUser user)
        {
            Realm = realm;
            User = user;
        }

        public string Realm { get; private set; }
        public IUser User { get; private set; }
    }
}

namespace LormeVexServer.Common.Web.Authorization
{
    /// <summary>
    /// Checks a user name and password against the default security handler, for the login controls
    /// of a site. Only the check is offered.
    /// </summary>
    public class MembershipProvider : System.Web.Security.MembershipProvider
    {
        public override bool ValidateUser(string username, string password)
        {
            IUser user;
            return Settings.DefaultSecurity.AuthenticateUser(username, password, out user) && user != null;
        }

        public override string ApplicationName { get; set; }
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        public override int MaxInvalidPasswordAttempts { get { return int.MaxValue; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override int MinRequiredPasswordLength { get { return 1; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }
        public override string PasswordStrengthRegularExpression { get { return string.Empty; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }

        public override bool ChangePassword(string username, string oldPassword, string newPassword) { throw new NotSupportedException(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(string username, bool userIsOnline) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string email) { throw new NotSupportedException(); }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
    }
}

namespace LormeVexServer.Common.Queries
{
    public enum WildCardType
    {
        None,
        AfterValue,
        BeforeValue,
        Both
    }

    public partial class StringCriterion
    {
        private WildCardType m_wildCardType;
        private StringInCriterion m_includes;

        public WildCardType WildCardType
        {
            get { return m_wildCardType; }
            set { m_wildCardType = value; }
        }

        public StringInCriterion Includes
        {
            get { return m_includes; }
            set { m_includes = value; }
        }

        /// <summary>
        /// Whether the text meets the criterion: the value (with its wildcard; no value: any text) and,
        /// when given, one of the included values. Case is ignored.
        /// </summary>
        public bool IsMatch(string text)
        {
            text = text ?? string.Empty;
            if (m_includes != null && !m_includes.Values.Any(v => string.Equals(v, text, StringComparison.OrdinalIgnoreCase)))
                return false;
            if (Value == null)
                return true;
            switch (m_wildCardType)
            {
                case WildCardType.AfterValue:
                    return text.StartsWith(Value, StringComparison.OrdinalIgnoreCase);
                case WildCardType.BeforeValue:
                    return text.EndsWith(Value, StringComparison.OrdinalIgnoreCase);
                case WildCardType.Both:
                    return text.IndexOf(Value, StringComparison.OrdinalIgnoreCase) >= 0;
                default:
                    return string.Equals(text, Value, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    [Serializable]
    public class StringInCriterion : CriterionBase
    {
        private readonly List<string> m_values = new List<string>();

        public List<string> Values
        {
            get { return m_values; }
        }
    }

    [Serializable]
    public class IntegerCriterion : CriterionBase
    {
        public int? Value { get; set; }
    }

    [Serializable]
    public class EntityStatusCriterion : CriterionBase
    {
        public EntityStatus? Value { get; set; }
    }

    /// <summary>
    /// A date criterion; without a value it selects nothing out and serves to sort by the date.
    /// </summary>
    [Serializable]
    public class DateTimeCriterion : CriterionBase
    {
        public DateTime? Value { get; set; }
    }

    [Serializable]
    public class TagCriterion : CriterionBase
    {
        public StringCriterion Name { get; set; }
    }

    [Serializable]
    public class EntityTagCriterion : CriterionBase
    {
        public TagCriterion Tag { get; set; }
    }

    /// <summary>
    /// Entities carrying a tag that meets any of the tag criteria added.
    /// </summary>
    [Serializable]
    public class MultipleEntityTagCriterion : CriterionBase
    {
        private readonly List<EntityTagCriterion> m_tags = new List<EntityTagCriterion>();

        public void AddTag(EntityTagCriterion tag)
        {
            m_tags.Add(tag);
        }

        public IList<EntityTagCriterion> Tags
        {
            get { return m_tags; }
        }

        public bool IsMatch(IEnumerable<Tag> tags)
        {
            return tags.Any(t => m_tags.Any(c => c.Tag == null || c.Tag.Name == null || c.Tag.Name.IsMatch(t.Name)));
        }
    }

    [Serializable]
    public class TagCollectionCriterion : CriterionBase
    {
        public MultipleEntityTagCriterion Containing { get; set; }
    }

    /// <summary>
    /// Sorts by the property the criterion (one of the query's) stands for.
    /// </summary>
    [Serializable]
    public class CriterionSortOrder
    {
        public CriterionSortOrder(CriterionBase criterion, SortingDirection direction)
        {
            Criterion = criterion;
            Direction = direction;
        }

        public CriterionBase Criterion { get; private set; }
        public SortingDirection Direction { get; private set; }
    }

    [Serializable]
    public class CriterionSortOrderCollection : List<CriterionSortOrder>
    {
    }

    public abstract partial class QueryBase
    {
        private readonly CriterionSortOrderCollection m_orderBy = new CriterionSortOrderCollection();

        public CriterionSortOrderCollection OrderBy
        {
            get { return m_orderBy; }
        }

        /// <summary>
        /// The items ordered by the sort orders, each sort order naming the value it sorts by.
        /// </summary>
        protected IList Order<T>(IEnumerable<T> items, Func<CriterionBase, Func<T, object>> keyOf)
        {
            IOrderedEnumerable<T> ordered = null;
            foreach (CriterionSortOrder sort in m_orderBy)
            {
                Func<T, object> key = keyOf(sort.Criterion);
                if (key == null)
                    continue;
                bool descending = sort.Direction == SortingDirection.Descending;
                if (ordered == null)
                    ordered = descending ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default);
                else
                    ordered = descending ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default);
            }
            return (ordered ?? items).Cast<object>().ToList();
        }
    }

    public partial class UserQuery
    {
        public StringCriterion Alias { get; set; }
        public EntityStatusCriterion Status { get; set; }
        public DateTimeCriterion CreateDate { get; set; }

        /// <summary>
        /// The users whose alias and status meet the criteria, in the order of OrderBy (alias, create
        /// date).
        /// </summary>
        public override IList Arrange(IList result)
        {
            IEnumerable<IUser> users = result.Cast<IUser>()
                .Where(u => Alias == null || Alias.IsMatch(u.Alias))
                .Where(u => Status == null || !Status.Value.HasValue || u.Status == Status.Value.Value)
                .Where(u => CreateDate == null || !CreateDate.Value.HasValue || ((User)u).CreateDate >= CreateDate.Value.Value);
            return Order(users, c => c == Alias ? (Func<IUser, object>)(u => u.Alias.ToLowerInvariant()) : c == CreateDate ? (Func<IUser, object>)(u => ((User)u).CreateDate) : null);
        }
    }
}

namespace LormeVexServer.Common.Configuration
{
    public partial class LormeVexServerCommonSection
    {
        [ConfigurationProperty("syndication")]
        public SyndicationElement SyndicationElement
        {
            get { return (SyndicationElement)this["syndication"]; }
        }
    }

    /// <summary>
    /// &lt;syndication feedUriProvider="Type, Assembly" /&gt;: the URI provider of the feeds.
    /// </summary>
    public class SyndicationElement : ConfigurationElement
    {
        [ConfigurationProperty("feedUriProvider", DefaultValue = "")]
        public string FeedUriProvider
        {
            get { return (string)this["feedUriProvider"]; }
        }
    }
}

namespace LormeVexServer.Common.Search
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Common.Entity
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Common.Feeds
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Common.IO
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace LormeVexServer.Search
{
    public enum IndexAction
    {
        Add,
        Update,
        Remove
    }

    /// <summary>
    /// What is sent to the search index for one entity: its categories and what to do with it.
    /// </summary>
    public class IndexRequestItem
    {
        private readonly List<string> m_categories = new List<string>();

        public IndexRequestItem(string id, string itemType, IndexAction indexAction)
        {
            Id = id;
            ItemType = itemType;
            IndexAction = indexAction;
        }

        public string Id { get; private set; }
        public string ItemType { get; private set; }
        public IndexAction IndexAction { get; set; }

        public IList<string> Categories
        {
            get { return m_categories; }
        }
    }

    /// <summary>
    /// One hit of a search: the entity's ID (a GUID) and its item type.
    /// </summary>
    public class IndexResponseItem
    {
        public IndexResponseItem(string id, string itemType, string title)
        {
            Id = id;
            ItemType = itemType;
            Title = title;
        }

        public string Id { get; private set; }
        public string ItemType { get; private set; }
        public string Title { get; private set; }
    }

    public class SearchResults
    {
        private readonly List<IndexResponseItem> m_items = new List<IndexResponseItem>();

        public IList<IndexResponseItem> IndexResponseItems
        {
            get { return m_items; }
        }

        public int TotalHits { get; set; }
    }
}
