// Stand-in for the Community framework (LormeVexServer.Community): what the Mail search source (011)
// calls of it. Search extensions: a search page (IExtendableSearch) hands its query to the extension
// controls it shows (ISearchExtension); ExtendsClubSearchWithAttribute marks an extension of the club
// search. The club module as far as 011 uses it: clubs, found by a club query (by name, ignoring case;
// without a name: every club), and their members (tables tblLormeVexServerCommunityClub and
// tblLormeVexServerCommunityClubMembership, MailSearch.sql). Memberships keep no approval state here:
// every membership counts as approved. The club classes are partial, so other parts can add what they
// use of clubs.

using System;
using System.Collections;
using System.Data.Common;
using LormeVexServer.Common;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Queries;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Community.Web.Extension
{
    /// <summary>
    /// A search page that shows extension controls: SearchExtensionQuery is the query of its search.
    /// </summary>
    public interface IExtendableSearch
    {
        IQuery SearchExtensionQuery { get; }
    }

    public interface ISearchExtension
    {
        void InitializeSearchExtension(IExtendableSearch search);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ExtendsClubSearchWithAttribute : Attribute
    {
        private string m_displayName;
        private string m_description;

        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
    }
}

namespace LormeVexServer.Community.Club
{
    [Serializable]
    public partial class Club : FrameworkEntityBase
    {
        private readonly string m_name;

        public Club(int id, string name) : base(id)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }

    [Serializable]
    public partial class ClubCollection : CacheableCollectionBase<Club, ClubCollection>
    {
    }

    public enum MembershipType
    {
        Full,
        RequestForMembership
    }

    public enum MembershipApproval
    {
        Approved
    }

    public partial class Membership
    {
        private readonly Club m_club;
        private readonly IUser m_user;
        private MembershipType m_membershipType;

        public Membership(Club club, IUser user, MembershipType membershipType)
        {
            m_club = club;
            m_user = user;
            m_membershipType = membershipType;
        }

        public Club Club
        {
            get { return m_club; }
        }

        public IUser User
        {
            get { return m_user; }
        }

        public MembershipType MembershipType
        {
            get { return m_membershipType; }
            set { m_membershipType = value; }
        }
    }

    [Serializable]
    public partial class MembershipCollection : CacheableCollectionBase<Membership, MembershipCollection>
    {
    }

    public partial class ClubHandler
    {
        private static readonly ClubHandler m_instance = new ClubHandler();

        public static ClubHandler Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// One page (pages count from 1) of the club's memberships, in the order of the users' IDs, and
        /// the number of all of them.
        /// </summary>
        public MembershipCollection GetMembers(Club club, MembershipApproval approval, int page, int pageSize, out int totalItems)
        {
            MembershipCollection members = new MembershipCollection();
            totalItems = 0;
            long first = (long)(page - 1) * pageSize;
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetClubMembers", club.ID))
            {
                while (reader.Read())
                {
                    if (totalItems >= first && totalItems < first + pageSize)
                        members.Add(new Membership(club, Settings.DefaultSecurity.GetUser(reader.GetInt32(0)), (MembershipType)reader.GetInt32(1)));
                    totalItems++;
                }
            }
            return members;
        }
    }
}

namespace LormeVexServer.Community.Club.Queries
{
    /// <summary>
    /// Clubs by name; without a name every club. Clubs come in the order of their IDs.
    /// </summary>
    [Serializable]
    public partial class ClubQuery : QueryBase
    {
        private StringCriterion m_name;

        public StringCriterion Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public override IList GetResult()
        {
            ArrayList clubs = new ArrayList();
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityGetClubs"))
            {
                while (reader.Read())
                {
                    if (m_name == null || m_name.Value == null || string.Equals(m_name.Value, reader.GetString(1), StringComparison.OrdinalIgnoreCase))
                        clubs.Add(new Club(reader.GetInt32(0), reader.GetString(1)));
                }
            }
            return clubs;
        }
    }
}
