// Stand-in for the Community contact module (LormeVexServer.Community.Contact): a user's contact
// container holds relations to other users, each of a type (a friend or a plain contact), in
// tblLormeVexServerCommunityContactRelation. Adding, changing and removing a relation raise
// ContactRelationAdded/Updated/Removed with the relation as the event object.

using System;
using System.Collections;
using System.Data.Common;
using LormeVexServer.Common;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Security;
using LormeVexServer.Common.Sorting;

namespace LormeVexServer.Community.Contact
{
    public enum ContactType
    {
        Contact = 0,
        Friend = 1
    }

    /// <summary>Mine: the user's own relations; Theirs: other users' relations to the user.</summary>
    public enum Perspective
    {
        Mine = 0,
        Theirs = 1,
        // The later name of Mine (the RelatePlus templates use it).
        FromInitiator = Mine
    }

    public enum ContactRelationSortField
    {
        ContactUserName,
        AliasFriend,
        DateCreated
    }

    public class ContactRelationSortOrder : SortOrder<ContactRelationSortField>
    {
        public ContactRelationSortOrder(ContactRelationSortField field, SortingDirection direction) : base(field, direction)
        {
        }
    }

    public class ContactContainer
    {
        private readonly IUser m_user;

        public ContactContainer(IUser user)
        {
            m_user = user;
        }

        public IUser User
        {
            get { return m_user; }
        }
    }

    public partial class ContactRelation
    {
        private int m_id;
        private readonly ContactContainer m_container;
        private readonly IUser m_contactUser;
        private ContactType m_contactType;

        public ContactRelation(ContactContainer contactContainer, IUser contactUser, ContactType contactType) : this(-1, contactContainer, contactUser, contactType)
        {
        }

        protected internal ContactRelation(int id, ContactContainer contactContainer, IUser contactUser, ContactType contactType)
        {
            m_id = id;
            m_container = contactContainer;
            m_contactUser = contactUser;
            m_contactType = contactType;
        }

        public int ID
        {
            get { return m_id; }
        }

        public ContactContainer ContactContainer
        {
            get { return m_container; }
        }

        public IUser ContactUser
        {
            get { return m_contactUser; }
        }

        public ContactType ContactType
        {
            get { return m_contactType; }
            set { m_contactType = value; }
        }

        internal void SetID(int id)
        {
            m_id = id;
        }
    }

    public partial class ContactRelationCollection : CollectionBase
    {
        public void Add(ContactRelation relation)
        {
            List.Add(relation);
        }

        public ContactRelation this[int index]
        {
            get { return (ContactRelation)List[index]; }
        }
    }

    public class ContactModule : NamedModule
    {
        public ContactModule() : base("Contact", "Contact")
        {
        }
    }

    public partial class ContactHandler
    {
        private const string SENDER = "Contact";

        public static event LormeVexServerCommonEventHandler ContactRelationAdded;
        public static event LormeVexServerCommonEventHandler ContactRelationUpdated;
        public static event LormeVexServerCommonEventHandler ContactRelationRemoved;

        public static ContactContainer GetContactContainer(IUser user)
        {
            return new ContactContainer(user);
        }

        public static ContactRelation AddContactRelation(ContactRelation relation)
        {
            relation.SetID(Convert.ToInt32(DatabaseHandler.GetScalar("spLormeVexServerCommunityContactAddRelation",
                relation.ContactContainer.User.ID, relation.ContactUser.ID, relation.ContactType)));
            if (ContactRelationAdded != null)
                ContactRelationAdded(SENDER, new LormeVexServerCommonEventArgs(relation));
            return relation;
        }

        public static void UpdateContactRelation(ContactRelation relation)
        {
            DatabaseHandler.ExecuteNonQuery(false, "spLormeVexServerCommunityContactUpdateRelation", relation.ID, relation.ContactType);
            if (ContactRelationUpdated != null)
                ContactRelationUpdated(SENDER, new LormeVexServerCommonEventArgs(relation));
        }

        public static void RemoveContactRelation(ContactRelation relation)
        {
            DatabaseHandler.ExecuteNonQuery(false, "spLormeVexServerCommunityContactRemoveRelation", relation.ID);
            if (ContactRelationRemoved != null)
                ContactRelationRemoved(SENDER, new LormeVexServerCommonEventArgs(relation));
        }

        /// <summary>
        /// The user's relations of one type, ordered by the contact's user name; page is 1-based.
        /// </summary>
        public static ContactRelationCollection GetContacts(IUser user, ContactType contactType, Perspective perspective, int page, int pageSize, ContactRelationSortOrder[] sortOrder)
        {
            ContactRelationCollection relations = new ContactRelationCollection();
            using (DbDataReader reader = DatabaseHandler.GetReader("spLormeVexServerCommunityContactGetRelations", user.ID, contactType, perspective, (page - 1) * pageSize, pageSize))
            {
                while (reader.Read())
                {
                    IUser container = Settings.DefaultSecurity.GetUser(reader.GetInt32(1));
                    IUser contact = Settings.DefaultSecurity.GetUser(reader.GetInt32(2));
                    relations.Add(new ContactRelation(reader.GetInt32(0), new ContactContainer(container), contact, (ContactType)reader.GetInt32(3)));
                }
            }
            return relations;
        }
    }
}
