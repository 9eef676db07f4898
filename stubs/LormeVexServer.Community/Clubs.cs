// Stand-in for the Community framework (LormeVexServer.Community): what the RelatePlus templates (019)
// call of the club module beyond MailSearch.cs: a club's description, owner, security status,
// creation date and tags (columns and tables of Templates.sql), memberships asked for and given one
// at a time, and the club query's tag criterion.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Tags;
using LormeVexServer.Data.Entity;

namespace LormeVexServer.Community.Club
{
    public enum SecurityStatus
    {
        Open,
        Closed,
        Hidden
    }

    public partial class Club : IEntity
    {
        private bool m_detailsRead;
        private string m_body;
        private IUser m_owner;
        private int m_ownerId;
        private SecurityStatus m_securityStatus;
        private EntityStatus m_status;
        private DateTime m_created;

        public string Header
        {
            get { return Name; }
        }

        public string Body
        {
            get { ReadDetails(); return m_body; }
        }

        /// <summary>
        /// The owner of the club; null when it has none.
        /// </summary>
        public IUser Owner
        {
            get
            {
                ReadDetails();
                if (m_owner == null && m_ownerId > 0)
                    m_owner = Settings.DefaultSecurity.GetUser(m_ownerId);
                return m_owner;
            }
            set
            {
                ReadDetails();
                m_owner = value;
                m_ownerId = value == null ? 0 : value.ID;
            }
        }

        public SecurityStatus SecurityStatus
        {
            get { ReadDetails(); return m_securityStatus; }
        }

        public EntityStatus Status
        {
            get { ReadDetails(); return m_status; }
        }

        public DateTime Created
        {
            get { ReadDetails(); return m_created; }
        }

        public TagCollection Tags
        {
            get { return TagHandler.Instance.GetTags(this); }
        }

        public object CreateWritableClone()
        {
            ReadDetails();
            return MemberwiseClone();
        }

        internal int OwnerId
        {
            get { ReadDetails(); return m_ownerId; }
        }

        private void ReadDetails()
        {
            if (m_detailsRead)
                return;
            foreach (object[] row in TemplatesData.Query("SELECT strBody, intOwnerUserID, intSecurityStatus, intStatus, datCreated FROM tblLormeVexServerCommunityClub WHERE intID = @p0", ID))
            {
                m_body = (string)row[0];
                m_ownerId = (int)row[1];
                m_securityStatus = (SecurityStatus)(int)row[2];
                m_status = (EntityStatus)(int)row[3];
                m_created = (DateTime)row[4];
            }
            m_detailsRead = true;
        }
    }

    public partial class Membership : IEntity
    {
        /// <summary>
        /// A full membership of the user in the club.
        /// </summary>
        public Membership(IUser user, Club club) : this(club, user, MembershipType.Full)
        {
        }
    }

    public partial class ClubHandler
    {
        /// <summary>
        /// The club, or null (also for a removed one).
        /// </summary>
        public Club GetClub(int id)
        {
            return TemplatesData.Query("SELECT intID, strName FROM tblLormeVexServerCommunityClub WHERE intID = @p0 AND intStatus <> @p1", id, EntityStatus.Deleted)
                .Select(r => new Club((int)r[0], (string)r[1])).FirstOrDefault();
        }

        /// <summary>
        /// The user's membership (or request for it) in the club, or null.
        /// </summary>
        public Membership GetMembership(Club club, IUser user)
        {
            if (club == null || user == null)
                return null;
            return TemplatesData.Query("SELECT intMembershipType FROM tblLormeVexServerCommunityClubMembership WHERE intClubID = @p0 AND intUserID = @p1", club.ID, user.ID)
                .Select(r => new Membership(club, user, (MembershipType)(int)r[0])).FirstOrDefault();
        }

        public Membership AddMembership(Membership membership)
        {
            TemplatesData.Execute("INSERT INTO tblLormeVexServerCommunityClubMembership (intClubID, intUserID, intMembershipType) VALUES (@p0, @p1, @p2) " +
                "ON CONFLICT (intClubID, intUserID) DO UPDATE SET intMembershipType = EXCLUDED.intMembershipType",
                membership.Club.ID, membership.User.ID, membership.MembershipType);
            return GetMembership(membership.Club, membership.User);
        }

        public void RemoveMembership(Membership membership)
        {
            TemplatesData.Execute("DELETE FROM tblLormeVexServerCommunityClubMembership WHERE intClubID = @p0 AND intUserID = @p1", membership.Club.ID, membership.User.ID);
        }

        /// <summary>
        /// Stores the club's owner.
        /// </summary>
        public void UpdateClub(Club club)
        {
            TemplatesData.Execute("UPDATE tblLormeVexServerCommunityClub SET intOwnerUserID = @p1 WHERE intID = @p0", club.ID, club.OwnerId);
        }

        public void RemoveClub(Club club)
        {
            TemplatesData.Execute("UPDATE tblLormeVexServerCommunityClub SET intStatus = @p1 WHERE intID = @p0", club.ID, EntityStatus.Deleted);
        }
    }
}

namespace LormeVexServer.Community.Club.Queries
{
    public partial class ClubQuery
    {
        public TagCollectionCriterion Tags { get; set; }

        /// <summary>
        /// The clubs not removed, and, with a tag criterion, those carrying one of its tags.
        /// </summary>
        public override IList Arrange(IList result)
        {
            return result.Cast<Club>()
                .Where(c => c.Status != EntityStatus.Deleted)
                .Where(c => Tags == null || Tags.Containing == null || Tags.Containing.IsMatch(c.Tags))
                .ToList();
        }
    }
}
