// Stand-in for the Common framework (LormeVexServer.Common): comments, ratings and visits, as the
// RelatePlus templates (019) call them. Each is kept against an entity reference (the entity's type and
// ID): comments with header, body, author, status and date (tblLormeVexServerCommonComment); one rating
// per entity and author, the latest counting (tblLormeVexServerCommonRating); one row per visit
// (tblLormeVexServerCommonVisit). The most visited entities of a type are built again through the
// entity provider configured for the type (<entityProviders>).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Sorting;
using LormeVexServer.Data.Entity;

namespace LormeVexServer.Common.Comments
{
    public enum CommentSortField
    {
        Created
    }

    [Serializable]
    public class CommentSortOrder : SortOrder<CommentSortField>
    {
        public CommentSortOrder(CommentSortField field, SortingDirection direction) : base(field, direction)
        {
        }
    }

    [Serializable]
    public class Comment : FrameworkEntityStatusBase, IComment
    {
        private readonly EntityReference m_commentedEntity;
        private string m_header;
        private string m_body;
        private readonly IAuthor m_author;
        private DateTime m_created;

        public Comment(EntityReference commentedEntity, string header, string body, IAuthor author)
            : this(-1, commentedEntity, header, body, author, EntityStatus.Active, DateTime.Now)
        {
        }

        protected internal Comment(int id, EntityReference commentedEntity, string header, string body, IAuthor author, EntityStatus status, DateTime created)
            : base(id, status, EntityStatus.None)
        {
            m_commentedEntity = commentedEntity;
            m_header = header;
            m_body = body;
            m_author = author;
            m_created = created;
        }

        public EntityReference CommentedEntityReference
        {
            get { return m_commentedEntity; }
        }

        public object CommentedEntity
        {
            get { return m_commentedEntity; }
        }

        public string Header
        {
            get { return m_header; }
            set { m_header = value; }
        }

        public string Body
        {
            get { return m_body; }
            set { m_body = value; }
        }

        public IAuthor Author
        {
            get { return m_author; }
        }

        public DateTime Created
        {
            get { return m_created; }
        }

        public override string[] CacheKey
        {
            get { return new string[] { "LormeVexServer.Common.Comments", "Comment", ID.ToString(CultureInfo.InvariantCulture) }; }
        }
    }

    [Serializable]
    public class CommentCollection : List<IComment>
    {
    }

    public class CommentHandler
    {
        private static readonly CommentHandler m_instance = new CommentHandler();

        public static CommentHandler Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// One page (from 1) of the comments on the entity with the status, written between the two
        /// dates (by the author, when one is given), and the number of all of them.
        /// </summary>
        public CommentCollection GetComments(EntityReference commentedEntity, IAuthor author, DateTime from, DateTime to, EntityStatus status,
            int page, int pageSize, out int totalItems, params CommentSortOrder[] sortOrder)
        {
            int authorId = author is UserAuthor && ((UserAuthor)author).User != null ? ((UserAuthor)author).User.ID : 0;
            List<IComment> all = Read("WHERE strEntityType = @p0 AND intEntityID = @p1 AND intStatus = @p2 AND (@p3 = 0 OR intAuthorUserID = @p3)",
                commentedEntity.TypeName, commentedEntity.ID, status, authorId)
                .Where(c => c.Created >= from && c.Created <= to).ToList();
            bool descending = sortOrder != null && sortOrder.Length > 0 && sortOrder[0].Direction == SortingDirection.Descending;
            all = (descending ? all.OrderByDescending(c => c.Created).ThenByDescending(c => c.ID) : all.OrderBy(c => c.Created).ThenBy(c => c.ID)).ToList();
            totalItems = all.Count;
            CommentCollection comments = new CommentCollection();
            comments.AddRange(all.Skip(Math.Max(0, (page - 1) * pageSize)).Take(pageSize));
            return comments;
        }

        public IComment GetComment(int id)
        {
            return Read("WHERE intID = @p0", id).FirstOrDefault();
        }

        public IComment AddComment(Comment comment)
        {
            int userId = comment.Author is UserAuthor && ((UserAuthor)comment.Author).User != null ? ((UserAuthor)comment.Author).User.ID : 0;
            int id = Convert.ToInt32(TemplatesData.Scalar(
                "INSERT INTO tblLormeVexServerCommonComment (strEntityType, intEntityID, strHeader, strBody, intAuthorUserID, intStatus, datCreated) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) RETURNING intID",
                comment.CommentedEntityReference.TypeName, comment.CommentedEntityReference.ID, comment.Header, comment.Body, userId, comment.Status, comment.Created));
            return GetComment(id);
        }

        public void RemoveComment(IComment comment)
        {
            TemplatesData.Execute("DELETE FROM tblLormeVexServerCommonComment WHERE intID = @p0", comment.ID);
        }

        private static List<IComment> Read(string where, params object[] args)
        {
            List<IComment> comments = new List<IComment>();
            foreach (object[] row in TemplatesData.Query("SELECT intID, strEntityType, intEntityID, strHeader, strBody, intAuthorUserID, intStatus, datCreated FROM tblLormeVexServerCommonComment " + where, args))
            {
                IUser user = Settings.DefaultSecurity.GetUser((int)row[5]);
                Comment comment = new Comment((int)row[0], new EntityReference((string)row[1], (int)row[2]), (string)row[3], (string)row[4], new UserAuthor(user), (EntityStatus)(int)row[6], (DateTime)row[7]);
                comment.MakeReadOnly();
                comments.Add(comment);
            }
            return comments;
        }
    }
}

namespace LormeVexServer.Common.Rating
{
    [Serializable]
    public class Rating
    {
        private readonly object m_ratedEntity;
        private readonly IAuthor m_author;
        private readonly double m_value;

        public Rating(object ratedEntity, IAuthor author, double ratingValue)
        {
            m_ratedEntity = ratedEntity;
            m_author = author;
            m_value = ratingValue;
        }

        public object RatedEntity
        {
            get { return m_ratedEntity; }
        }

        public IAuthor Author
        {
            get { return m_author; }
        }

        public double RatingValue
        {
            get { return m_value; }
        }
    }

    public class RatingHandler
    {
        private static readonly RatingHandler m_instance = new RatingHandler();

        public static RatingHandler Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// The author's rating of the entity, or null when the author has not rated it.
        /// </summary>
        public Rating GetRating(object ratedEntity, IAuthor author)
        {
            EntityReference reference = new EntityReference(ratedEntity.GetType().FullName, EntityReference.EntityId(ratedEntity));
            object value = TemplatesData.Scalar("SELECT fltValue FROM tblLormeVexServerCommonRating WHERE strEntityType = @p0 AND intEntityID = @p1 AND intAuthorUserID = @p2",
                reference.TypeName, reference.ID, AuthorId(author));
            return value == null ? null : new Rating(ratedEntity, author, (double)value);
        }

        /// <summary>
        /// Stores the rating; it replaces the author's earlier rating of the entity.
        /// </summary>
        public void Rate(Rating rating)
        {
            EntityReference reference = new EntityReference(rating.RatedEntity.GetType().FullName, EntityReference.EntityId(rating.RatedEntity));
            TemplatesData.Execute("INSERT INTO tblLormeVexServerCommonRating (strEntityType, intEntityID, intAuthorUserID, fltValue) VALUES (@p0, @p1, @p2, @p3) " +
                "ON CONFLICT (strEntityType, intEntityID, intAuthorUserID) DO UPDATE SET fltValue = EXCLUDED.fltValue, datRated = now()",
                reference.TypeName, reference.ID, AuthorId(rating.Author), rating.RatingValue);
        }

        public double GetAverageRating(object ratedEntity)
        {
            object value = TemplatesData.Scalar("SELECT avg(fltValue) FROM tblLormeVexServerCommonRating WHERE strEntityType = @p0 AND intEntityID = @p1",
                ratedEntity.GetType().FullName, EntityReference.EntityId(ratedEntity));
            return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static int AuthorId(IAuthor author)
        {
            UserAuthor userAuthor = author as UserAuthor;
            return userAuthor != null && userAuthor.User != null ? userAuthor.User.ID : 0;
        }
    }
}

namespace LormeVexServer.Common.Visits
{
    public enum VisitableEntitySortField
    {
        VisitCount
    }

    [Serializable]
    public class VisitableEntitySortOrder : SortOrder<VisitableEntitySortField>
    {
        public VisitableEntitySortOrder(VisitableEntitySortField field, SortingDirection direction) : base(field, direction)
        {
        }
    }

    [Serializable]
    public class Visit
    {
        private readonly object m_visitedEntity;
        private readonly IAuthor m_visitor;

        public Visit(object visitedEntity, IAuthor visitor)
        {
            m_visitedEntity = visitedEntity;
            m_visitor = visitor;
        }

        public object VisitedEntity
        {
            get { return m_visitedEntity; }
        }

        public IAuthor Visitor
        {
            get { return m_visitor; }
        }
    }

    public class VisitHandler
    {
        private static readonly VisitHandler m_instance = new VisitHandler();

        public static VisitHandler Instance
        {
            get { return m_instance; }
        }

        public void AddVisit(Visit visit)
        {
            UserAuthor visitor = visit.Visitor as UserAuthor;
            TemplatesData.Execute("INSERT INTO tblLormeVexServerCommonVisit (strEntityType, intEntityID, intUserID) VALUES (@p0, @p1, @p2)",
                visit.VisitedEntity.GetType().FullName, EntityReference.EntityId(visit.VisitedEntity), visitor != null && visitor.User != null ? visitor.User.ID : 0);
        }

        public int GetNumVisits(object visitedEntity)
        {
            return Convert.ToInt32(TemplatesData.Scalar("SELECT count(*) FROM tblLormeVexServerCommonVisit WHERE strEntityType = @p0 AND intEntityID = @p1",
                visitedEntity.GetType().FullName, EntityReference.EntityId(visitedEntity)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One page (from 1) of the visited entities of the type, the most visited first (or last), and
        /// the number of all of them. Entities whose provider no longer gives them are left out.
        /// </summary>
        public List<object> GetVisitedItems(Type type, EntityStatus status, int page, int pageSize, TimeSpan cacheTime, out int totalItems, params VisitableEntitySortOrder[] sortOrder)
        {
            // status and cacheTime are not used here: visits to entities of every status are
            // counted, and each call queries again. The framework's handler filters by status and
            // caches the result for cacheTime.
            bool ascending = sortOrder != null && sortOrder.Length > 0 && sortOrder[0].Direction == SortingDirection.Ascending;
            List<object[]> rows = TemplatesData.Query("SELECT intEntityID, count(*) FROM tblLormeVexServerCommonVisit WHERE strEntityType = @p0 GROUP BY intEntityID ORDER BY count(*) " +
                (ascending ? "ASC" : "DESC") + ", intEntityID", type.FullName);
            totalItems = rows.Count;
            List<object> items = new List<object>();
            LormeVexServer.Common.Data.IEntityProvider provider = LormeVexServer.Common.Data.EntityProviderHandler.GetEntityProvider(type);
            foreach (object[] row in rows.Skip(Math.Max(0, (page - 1) * pageSize)).Take(pageSize))
            {
                object entity = provider.GetEntityInstance(type, (int)row[0]);
                if (entity != null)
                    items.Add(entity);
            }
            return items;
        }
    }
}
