// Stand-in for the Community framework (LormeVexServer.Community): the blog and forum modules as the
// RelatePlus templates (019) call them. Blogs (a MyPage's blog, a club's wall) with their entries and
// the comments on entries; the entry query (by blog, blog type, status and header); forums with their
// rooms, the topics of rooms and the replies to topics. Tables in Templates.sql. Also the bases of the
// Community entities read from a row: one with an author, one written (header, body, status, date).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Data.Entity;

namespace LormeVexServer.Community
{
    /// <summary>
    /// Base of the Community entities read from a row that have an author (a user's ID; 0: none).
    /// </summary>
    [Serializable]
    public abstract class AuthoredEntity : IEntity
    {
        internal AuthoredEntity(int id, int authorUserId)
        {
            ID = id;
            AuthorUserID = authorUserId;
        }

        public int ID { get; private set; }
        internal int AuthorUserID { get; private set; }

        public IAuthor Author
        {
            get { return AuthorOf(AuthorUserID); }
        }

        internal static IAuthor AuthorOf(int userId)
        {
            return new UserAuthor(userId > 0 ? Settings.DefaultSecurity.GetUser(userId) : null);
        }
    }

    /// <summary>
    /// Base of the written entities (blog entries, forum topics, videos), read from a row of the
    /// columns ID, one of the entity's own, header, body, author, status and creation date.
    /// </summary>
    [Serializable]
    public abstract class WrittenEntity : AuthoredEntity
    {
        internal WrittenEntity(object[] row) : base((int)row[0], (int)row[4])
        {
            Header = (string)row[2];
            Body = (string)row[3];
            Status = (EntityStatus)(int)row[5];
            Created = (DateTime)row[6];
        }

        public string Header { get; private set; }
        public string Body { get; private set; }
        public EntityStatus Status { get; private set; }
        public DateTime Created { get; private set; }
    }
}

namespace LormeVexServer.Community.Blog
{
    public enum BlogType
    {
        Default,
        MyBlog,
        Wall
    }

    [Serializable]
    public class Blog : AuthoredEntity
    {
        internal Blog(object[] row) : base((int)row[0], (int)row[3])
        {
            Header = (string)row[1];
            BlogType = (BlogType)(int)row[2];
            OwnerType = (string)row[4];
            OwnerID = row[5] == null ? 0 : (int)row[5];
            OwnerContext = (string)row[6];
            Status = (EntityStatus)(int)row[7];
        }

        public string Header { get; private set; }
        public BlogType BlogType { get; private set; }
        public EntityStatus Status { get; private set; }
        internal string OwnerType { get; private set; }
        internal int OwnerID { get; private set; }
        internal string OwnerContext { get; private set; }

        public EntityOwner OwnedBy
        {
            get { return EntityOwner.Read(OwnerType, OwnerID, OwnerContext); }
        }
    }

    [Serializable]
    public class Entry : WrittenEntity
    {
        internal Entry(object[] row) : base(row)
        {
            BlogID = (int)row[1];
        }

        internal int BlogID { get; private set; }

        public Blog Blog
        {
            get { return BlogHandler.Instance.GetBlog(BlogID); }
        }
    }

    [Serializable]
    public class EntryCollection : List<Entry>
    {
    }

    [Serializable]
    public class EntryComment : AuthoredEntity
    {
        internal EntryComment(object[] row) : base((int)row[0], (int)row[4])
        {
            EntryID = (int)row[1];
            Header = (string)row[2];
            Body = (string)row[3];
            Created = (DateTime)row[5];
        }

        internal int EntryID { get; private set; }
        public string Header { get; private set; }
        public string Body { get; private set; }
        public DateTime Created { get; private set; }

        public Entry Entry
        {
            get { return BlogHandler.Instance.GetEntry(EntryID); }
        }
    }

    public class BlogHandler
    {
        private const string BlogColumns = "SELECT intID, strHeader, intBlogType, intAuthorUserID, strOwnerType, intOwnerID, strOwnerContext, intStatus FROM tblLormeVexServerCommunityBlog ";
        internal const string EntryColumns = "SELECT intID, intBlogID, strHeader, strBody, intAuthorUserID, intStatus, datCreated FROM tblLormeVexServerCommunityBlogEntry ";
        private static readonly BlogHandler m_instance = new BlogHandler();

        public static BlogHandler Instance
        {
            get { return m_instance; }
        }

        public Blog GetBlog(int id)
        {
            return TemplatesData.Query(BlogColumns + "WHERE intID = @p0", id).Select(r => new Blog(r)).FirstOrDefault();
        }

        /// <summary>
        /// The blog the entity owns in the context, made (by the author) when it has none yet.
        /// </summary>
        internal Blog GetOwnedBlog(object owner, int ownerId, string context, BlogType blogType, IUser author)
        {
            string ownerType = owner.GetType().FullName;
            Blog blog = TemplatesData.Query(BlogColumns + "WHERE strOwnerType = @p0 AND intOwnerID = @p1 AND strOwnerContext = @p2", ownerType, ownerId, context)
                .Select(r => new Blog(r)).FirstOrDefault();
            if (blog == null)
            {
                int id = Convert.ToInt32(TemplatesData.Scalar(
                    "INSERT INTO tblLormeVexServerCommunityBlog (strHeader, intBlogType, intAuthorUserID, strOwnerType, intOwnerID, strOwnerContext, intStatus) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) RETURNING intID",
                    author == null ? context : author.Alias, blogType, author == null ? 0 : author.ID, ownerType, ownerId, context, EntityStatus.Active));
                blog = GetBlog(id);
            }
            return blog;
        }

        public Entry GetEntry(int id)
        {
            return TemplatesData.Query(EntryColumns + "WHERE intID = @p0", id).Select(r => new Entry(r)).FirstOrDefault();
        }

        /// <summary>
        /// One page (from 1) of the blog's active entries, the newest first, and the number of all.
        /// </summary>
        public EntryCollection GetEntries(Blog blog, int page, int pageSize, out int totalItems)
        {
            List<Entry> all = TemplatesData.Query(EntryColumns + "WHERE intBlogID = @p0 AND intStatus = @p1 ORDER BY datCreated DESC, intID DESC", blog.ID, EntityStatus.Active)
                .Select(r => new Entry(r)).ToList();
            totalItems = all.Count;
            EntryCollection entries = new EntryCollection();
            entries.AddRange(all.Skip(Math.Max(0, (page - 1) * pageSize)).Take(pageSize));
            return entries;
        }

        public Entry AddEntry(Blog blog, string header, string body, IUser author)
        {
            int id = Convert.ToInt32(TemplatesData.Scalar(
                "INSERT INTO tblLormeVexServerCommunityBlogEntry (intBlogID, strHeader, strBody, intAuthorUserID, intStatus) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING intID",
                blog.ID, header, body, author == null ? 0 : author.ID, EntityStatus.Active));
            Entry entry = GetEntry(id);
            Search.SearchHandler.UpdateIndex(entry);
            return entry;
        }

        /// <summary>
        /// Marks the entry removed; it is no longer listed, nor found by a search.
        /// </summary>
        public void RemoveEntry(Entry entry)
        {
            TemplatesData.Execute("UPDATE tblLormeVexServerCommunityBlogEntry SET intStatus = @p1 WHERE intID = @p0", entry.ID, EntityStatus.Removed);
            TemplatesData.Execute("DELETE FROM tblLormeVexServerCommunitySearchIndex WHERE strEntityType = @p0 AND intEntityID = @p1", typeof(Entry).FullName, entry.ID);
        }

        public EntryComment GetEntryComment(int id)
        {
            return TemplatesData.Query("SELECT intID, intEntryID, strHeader, strBody, intAuthorUserID, datCreated FROM tblLormeVexServerCommunityBlogEntryComment WHERE intID = @p0", id)
                .Select(r => new EntryComment(r)).FirstOrDefault();
        }
    }
}

namespace LormeVexServer.Community.Blog.Queries
{
    [Serializable]
    public class BlogTypeCriterion : CriterionBase
    {
        public BlogType? Value { get; set; }
    }

    [Serializable]
    public class BlogCriterion : CriterionBase
    {
        public BlogTypeCriterion BlogType { get; set; }
        public IntegerCriterion ID { get; set; }
        public EntityStatusCriterion Status { get; set; }
    }

    /// <summary>
    /// Blog entries by their blog (type, ID, status) and header; the newest first.
    /// </summary>
    [Serializable]
    public class EntryQuery : QueryBase
    {
        public BlogCriterion Blog { get; set; }
        public StringCriterion Header { get; set; }

        public override IList GetResult()
        {
            List<Entry> entries = TemplatesData.Query(BlogHandler.EntryColumns + "ORDER BY datCreated DESC, intID DESC").Select(r => new Entry(r)).ToList();
            return entries.Where(e => Header == null || Header.IsMatch(e.Header)).Where(e => Blog == null || Matches(e.Blog)).ToList();
        }

        private bool Matches(Blog blog)
        {
            if (blog == null)
                return false;
            if (Blog.BlogType != null && Blog.BlogType.Value.HasValue && blog.BlogType != Blog.BlogType.Value.Value)
                return false;
            if (Blog.ID != null && Blog.ID.Value.HasValue && blog.ID != Blog.ID.Value.Value)
                return false;
            return Blog.Status == null || !Blog.Status.Value.HasValue || blog.Status == Blog.Status.Value.Value;
        }
    }
}

namespace LormeVexServer.Community.Forum
{
    public enum TopicSortField
    {
        CreationDate
    }

    [Serializable]
    public class TopicSortOrder : SortOrder<TopicSortField>
    {
        public TopicSortOrder(TopicSortField field, SortingDirection direction) : base(field, direction)
        {
        }
    }

    [Serializable]
    public class Forum : IEntity
    {
        internal Forum(object[] row)
        {
            ID = (int)row[0];
            Header = (string)row[1];
            OwnerType = (string)row[2];
            OwnerID = row[3] == null ? 0 : (int)row[3];
        }

        public int ID { get; private set; }
        public string Header { get; private set; }
        internal string OwnerType { get; private set; }
        internal int OwnerID { get; private set; }

        /// <summary>
        /// The owner of the forum (a club's forum), or an owner without entity.
        /// </summary>
        public EntityOwner OwnedBy
        {
            get { return EntityOwner.Read(OwnerType, OwnerID, null); }
        }

        public RoomCollection Rooms
        {
            get { return ForumHandler.Instance.GetRooms(this); }
        }
    }

    [Serializable]
    public class RoomBase : IEntity
    {
        internal RoomBase(object[] row)
        {
            ID = (int)row[0];
            ForumID = (int)row[1];
            Header = (string)row[2];
            Description = (string)row[3];
        }

        public int ID { get; private set; }
        internal int ForumID { get; private set; }
        public string Header { get; private set; }
        public string Description { get; private set; }

        public Forum Forum
        {
            get { return ForumHandler.Instance.GetForum(ForumID); }
        }
    }

    [Serializable]
    public class RoomCollection : List<RoomBase>
    {
    }

    [Serializable]
    public class Reply : AuthoredEntity
    {
        internal Reply(object[] row) : base((int)row[0], (int)row[1])
        {
            Created = (DateTime)row[2];
            Modified = (DateTime)row[3];
        }

        public DateTime Created { get; private set; }
        public DateTime Modified { get; private set; }

        public bool Changed
        {
            get { return Modified > Created; }
        }
    }

    [Serializable]
    public class Topic : WrittenEntity
    {
        internal Topic(object[] row) : base(row)
        {
            RoomID = (int)row[1];
        }

        internal int RoomID { get; private set; }

        public RoomBase Room
        {
            get { return ForumHandler.Instance.GetRoom(RoomID); }
        }

        /// <summary>
        /// The latest reply, or null when the topic has none.
        /// </summary>
        public Reply LastReply
        {
            get
            {
                return TemplatesData.Query("SELECT intID, intAuthorUserID, datCreated, datModified FROM tblLormeVexServerCommunityForumReply WHERE intTopicID = @p0 ORDER BY datCreated DESC, intID DESC LIMIT 1", ID)
                    .Select(r => new Reply(r)).FirstOrDefault();
            }
        }

        public int NumReplies
        {
            get { return Convert.ToInt32(TemplatesData.Scalar("SELECT count(*) FROM tblLormeVexServerCommunityForumReply WHERE intTopicID = @p0", ID)); }
        }
    }

    [Serializable]
    public class MessageCollection : List<Topic>
    {
    }

    public class ForumHandler
    {
        private const string TopicColumns = "SELECT intID, intRoomID, strHeader, strBody, intAuthorUserID, intStatus, datCreated FROM tblLormeVexServerCommunityForumTopic ";
        private static readonly ForumHandler m_instance = new ForumHandler();

        public static ForumHandler Instance
        {
            get { return m_instance; }
        }

        public Forum GetForum(int id)
        {
            return TemplatesData.Query("SELECT intID, strHeader, strOwnerType, intOwnerID FROM tblLormeVexServerCommunityForum WHERE intID = @p0", id).Select(r => new Forum(r)).FirstOrDefault();
        }

        public RoomBase GetRoom(int id)
        {
            return TemplatesData.Query("SELECT intID, intForumID, strHeader, strDescription FROM tblLormeVexServerCommunityForumRoom WHERE intID = @p0", id).Select(r => new RoomBase(r)).FirstOrDefault();
        }

        public RoomCollection GetRooms(Forum forum)
        {
            RoomCollection rooms = new RoomCollection();
            rooms.AddRange(TemplatesData.Query("SELECT intID, intForumID, strHeader, strDescription FROM tblLormeVexServerCommunityForumRoom WHERE intForumID = @p0 ORDER BY intID", forum.ID).Select(r => new RoomBase(r)));
            return rooms;
        }

        public Topic GetTopic(int id)
        {
            return TemplatesData.Query(TopicColumns + "WHERE intID = @p0 AND intStatus <> @p1", id, EntityStatus.Removed).Select(r => new Topic(r)).FirstOrDefault();
        }

        /// <summary>
        /// Marks the topic removed.
        /// </summary>
        public void RemoveTopic(Topic topic)
        {
            TemplatesData.Execute("UPDATE tblLormeVexServerCommunityForumTopic SET intStatus = @p1 WHERE intID = @p0", topic.ID, EntityStatus.Removed);
        }

        /// <summary>
        /// One page (from 1) of the topics of the rooms with the status, by creation date, and the
        /// number of all of them.
        /// </summary>
        public MessageCollection GetTopics(RoomCollection rooms, EntityStatus status, int page, int pageSize, out int totalItems, params TopicSortOrder[] sortOrder)
        {
            int[] roomIds = rooms.Select(r => r.ID).ToArray();
            bool ascending = sortOrder != null && sortOrder.Length > 0 && sortOrder[0].Direction == SortingDirection.Ascending;
            List<Topic> all = TemplatesData.Query(TopicColumns + "WHERE intRoomID = ANY(@p0) AND intStatus = @p1 ORDER BY datCreated " + (ascending ? "ASC" : "DESC") + ", intID", roomIds, status)
                .Select(r => new Topic(r)).ToList();
            totalItems = all.Count;
            MessageCollection topics = new MessageCollection();
            topics.AddRange(all.Skip(Math.Max(0, (page - 1) * pageSize)).Take(pageSize));
            return topics;
        }
    }
}
