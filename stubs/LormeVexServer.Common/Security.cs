// Stand-in for the Common framework (LormeVexServer.Common): the security model. ISecurityHandler
// and the SecurityHandler base that a security handler (e.g. the internal one) derives from: its
// events and their raisers, the bookkeeping after add/update/remove, and the check that a group
// tree has no cycle. The User and Group bases: a user built from its ID alone loads the rest on first
// use (LoadEntityData); a group's or user's related collections are read once and then kept on the
// object, and the *Changed flags tell whether they differ from what was read. Administrative access
// rights have one section here, 1 (system settings). Users carry attributes (name/value, in
// tblLormeVexServerCommonUserAttribute). PasswordProvider keeps a salted SHA-256 hash.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using LormeVexServer.Common.Cache;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Exceptions;

namespace LormeVexServer.Common.Security
{
    public partial interface IUser : IFrameworkEntity
    {
        string UserName { get; set; }
        string GivenName { get; set; }
        string SurName { get; set; }
        string EMail { get; set; }
        string Alias { get; set; }
        CultureInfo Culture { get; set; }
        DateTime BirthDate { get; set; }
        bool Removed { get; set; }
        byte[] PasswordEncrypted { get; }
        PasswordProvider PasswordProvider { get; }

        /// <summary>Sets a new password (kept encrypted by the password provider).</summary>
        string Password { set; }

        GroupCollection Groups { get; }
        AdministrativeAccessRights TotalAdministrativeAccessRights { get; }
        T GetAttributeValue<T>(string name);
        void SetAttributeValue(string name, object value);
    }

    public interface IGroup : IFrameworkEntity
    {
        string Name { get; set; }
        UserCollection Users { get; }
        GroupCollection Groups { get; }
        GroupCollection ParentGroups { get; }
    }

    [Serializable]
    public partial class UserCollection : CacheableCollectionBase<IUser, UserCollection>
    {
        public UserCollection()
        {
        }

        public UserCollection(ICollection copyCollection) : base(copyCollection)
        {
        }
    }

    [Serializable]
    public class GroupCollection : CacheableCollectionBase<IGroup, GroupCollection>
    {
        public GroupCollection()
        {
        }

        public GroupCollection(ICollection copyCollection) : base(copyCollection)
        {
        }
    }

    public partial interface ISecurityHandler
    {
        string DisplayName { get; }
        string UniqueName { get; }
        Type ProvidedUserType { get; }
        Type ProvidedGroupType { get; }
        IUser NewUser { get; }
        IGroup NewGroup { get; }
        IUser CurrentUser { get; }
        int UserCount { get; }
        int[] AdminSections { get; }
        Type GetAdminstrativeAccessRightType(int section);

        bool AuthenticateUser(string userName, string passWord, out IUser user);
        IUser AddUser(IUser user);
        IGroup AddGroup(IGroup group);
        IGroup GetGroup(int groupId);
        IGroup GetGroupByName(string name);
        IUser GetUser(int userId);
        IUser GetUser(int userId, bool loadAll);
        IUser GetUserByUserName(string userName);
        UserCollection GetUsersByEMail(string email);
        UserCollection GetUsersByAlias(string alias);
        GroupCollection GetGroups();
        UserCollection GetUsers();
        UserCollection GetGroupUsers(IGroup group);
        GroupCollection GetUserGroups(IUser user);
        GroupCollection GetParentGroups(IGroup childGroup);
        GroupCollection GetChildGroups(IGroup parentGroup);
        void RemoveGroup(IGroup group);
        void RemoveUser(IUser user);
        void RemoveUser(IUser user, bool permanent);
        void UpdateGroup(IGroup group);
        void UpdateUser(IUser user);
        GroupCollection GetModuleGroups(string module);
        UserCollection GetModuleUsers(string module);
        GroupCollection GetSiteGroups(ISite site);
        UserCollection GetSiteUsers(ISite site);
        GroupCollection FindGroups(string searchFor);
        UserCollection FindUsers(string searchFor);
        GroupCollection GetAdministrativeAccessRightGroups(int sectionId);
        UserCollection GetAdministrativeAccessRightUsers(int sectionId);
        void RemoveGroupAdministrativeAccessRights(int section, IGroup group);
        void RemoveUserAdministrativeAccessRights(int section, IUser user);
        IUser ActivateUser(Guid activationGuid);
        UserCollection GetLatestActivatedUsers(int count);
        Guid AddUserToActivate(IUser user);
        IUser GetUserToActivate(Guid activationGuid);
        void RemoveUserToActivate(Guid activationGuid);
        IUser GetUserToActivateByUserName(string userName);

        event UserCreateEventHandler CreatedUser;
        event UpdateUserEventHandler UpdatedUser;
        event RemoveUserEventHandler RemovedUser;
        event RestoreUserEventHandler RestoredUser;
        event ChangeUserPasswordEventHandler ChangedUserPassword;
        event GroupCreateEventHandler CreatedGroup;
        event GroupUpdateEventHandler UpdatedGroup;
        event GroupRemoveEventHandler RemovedGroup;

        void OnCreateUser(ICreateUserEventArgs args);
        void OnUpdateUser(IUpdateUserEventArgs args);
        void OnRemoveUser(IRemoveUserEventArgs args);
        void OnRestoreUser(IRestoreUserEventArgs args);
        void OnChangeUserPassword(IChangeUserPasswordEventArgs args);
        void OnCreateGroup(ICreateGroupEventArgs args);
        void OnUpdateGroup(IUpdateGroupEventArgs args);
        void OnRemoveGroup(IRemoveGroupEventArgs args);
    }

    [Serializable]
    public abstract partial class SecurityHandler : ISecurityHandler
    {
        public const int SystemSettingsSection = 1;

        private readonly Type m_userType;
        private readonly Type m_groupType;

        protected SecurityHandler(Type userType, Type groupType)
        {
            m_userType = userType;
            m_groupType = groupType;
        }

        public Type ProvidedUserType
        {
            get { return m_userType; }
        }

        public Type ProvidedGroupType
        {
            get { return m_groupType; }
        }

        public virtual int[] AdminSections
        {
            get { return new int[] { SystemSettingsSection }; }
        }

        public virtual Type GetAdminstrativeAccessRightType(int section)
        {
            if (section == SystemSettingsSection)
                return typeof(SystemSettingsAccessRight);
            throw new ArgumentOutOfRangeException("section");
        }

        public abstract string DisplayName { get; }
        public abstract string UniqueName { get; }
        public abstract IUser NewUser { get; }
        public abstract IGroup NewGroup { get; }
        public abstract IUser CurrentUser { get; }
        public abstract int UserCount { get; }
        public abstract bool AuthenticateUser(string userName, string passWord, out IUser user);
        public abstract IUser AddUser(IUser user);
        public abstract IGroup AddGroup(IGroup group);
        public abstract IGroup GetGroup(int groupId);
        public abstract IGroup GetGroupByName(string name);
        public abstract IUser GetUser(int userId);
        public abstract IUser GetUser(int userId, bool loadAll);
        public abstract IUser GetUserByUserName(string userName);
        public abstract UserCollection GetUsersByEMail(string email);
        public abstract UserCollection GetUsersByAlias(string alias);
        public abstract GroupCollection GetGroups();
        public abstract UserCollection GetUsers();
        public abstract UserCollection GetGroupUsers(IGroup group);
        public abstract GroupCollection GetUserGroups(IUser user);
        public abstract GroupCollection GetParentGroups(IGroup childGroup);
        public abstract GroupCollection GetChildGroups(IGroup parentGroup);
        public abstract void RemoveUser(IUser user);
        public abstract GroupCollection GetModuleGroups(string module);
        public abstract UserCollection GetModuleUsers(string module);
        public abstract GroupCollection GetSiteGroups(ISite site);
        public abstract UserCollection GetSiteUsers(ISite site);
        public abstract GroupCollection FindGroups(string searchFor);
        public abstract UserCollection FindUsers(string searchFor);
        public abstract GroupCollection GetAdministrativeAccessRightGroups(int sectionId);
        public abstract UserCollection GetAdministrativeAccessRightUsers(int sectionId);
        public abstract void RemoveGroupAdministrativeAccessRights(int section, IGroup group);
        public abstract void RemoveUserAdministrativeAccessRights(int section, IUser user);
        public abstract IUser ActivateUser(Guid activationGuid);
        public abstract UserCollection GetLatestActivatedUsers(int count);
        public abstract Guid AddUserToActivate(IUser user);
        public abstract IUser GetUserToActivate(Guid activationGuid);
        public abstract void RemoveUserToActivate(Guid activationGuid);
        public abstract IUser GetUserToActivateByUserName(string userName);

        /// <summary>Bookkeeping once a group is stored: it takes the ID it was stored under.</summary>
        protected IGroup AddGroup(IGroup group, int groupId)
        {
            ((Group)group).SetID(groupId);
            ((Group)group).AcceptChanges();
            return group;
        }

        /// <summary>Bookkeeping once a user is stored: it takes the ID it was stored under.</summary>
        protected IUser AddUser(IUser user, int userId)
        {
            ((User)user).SetID(userId);
            ((User)user).AcceptChanges();
            return user;
        }

        /// <summary>Bookkeeping once a group is removed.</summary>
        public virtual void RemoveGroup(IGroup group)
        {
        }

        /// <summary>Bookkeeping once a user is removed: a soft removal marks the user removed.</summary>
        public virtual void RemoveUser(IUser user, bool permanent)
        {
            if (!permanent)
                user.Removed = true;
        }

        /// <summary>Bookkeeping once a group is stored: its collections count as unchanged.</summary>
        public virtual void UpdateGroup(IGroup group)
        {
            Group g = group as Group;
            if (g != null)
                g.AcceptChanges();
        }

        /// <summary>Bookkeeping once a user is stored: its groups count as unchanged.</summary>
        public virtual void UpdateUser(IUser user)
        {
            User u = user as User;
            if (u != null)
                u.AcceptChanges();
        }

        /// <summary>
        /// Throws when the group's child groups (as set on the object) reach the group itself or one
        /// of its parent groups (as set on the object) or their ancestors.
        /// </summary>
        protected void CheckForInfiniteIterationsInTree(IGroup group)
        {
            Dictionary<int, bool> ancestors = new Dictionary<int, bool>();
            if (group.ID > 0)
                ancestors[group.ID] = true;
            Stack<IGroup> pending = new Stack<IGroup>();
            foreach (IGroup parent in group.ParentGroups)
                pending.Push(parent);
            while (pending.Count > 0)
            {
                IGroup current = pending.Pop();
                if (ancestors.ContainsKey(current.ID))
                    continue;
                ancestors[current.ID] = true;
                foreach (IGroup parent in GetParentGroups(current))
                    pending.Push(parent);
            }

            Dictionary<int, bool> visited = new Dictionary<int, bool>();
            foreach (IGroup child in group.Groups)
                pending.Push(child);
            while (pending.Count > 0)
            {
                IGroup current = pending.Pop();
                if (ancestors.ContainsKey(current.ID))
                    throw new FrameworkException(string.Format("The group '{0}' can not be a child of '{1}': the group tree would have an infinite iteration.", current.Name, group.Name));
                if (visited.ContainsKey(current.ID))
                    continue;
                visited[current.ID] = true;
                foreach (IGroup child in GetChildGroups(current))
                    pending.Push(child);
            }
        }

        public event UserCreateEventHandler CreatedUser;
        public event UpdateUserEventHandler UpdatedUser;
        public event RemoveUserEventHandler RemovedUser;
        public event RestoreUserEventHandler RestoredUser;
        public event ChangeUserPasswordEventHandler ChangedUserPassword;
        public event GroupCreateEventHandler CreatedGroup;
        public event GroupUpdateEventHandler UpdatedGroup;
        public event GroupRemoveEventHandler RemovedGroup;

        public virtual void OnCreateUser(ICreateUserEventArgs args)
        {
            if (CreatedUser != null)
                CreatedUser(this, args);
        }

        public virtual void OnUpdateUser(IUpdateUserEventArgs args)
        {
            if (UpdatedUser != null)
                UpdatedUser(this, args);
        }

        public virtual void OnRemoveUser(IRemoveUserEventArgs args)
        {
            if (RemovedUser != null)
                RemovedUser(this, args);
        }

        public virtual void OnRestoreUser(IRestoreUserEventArgs args)
        {
            if (RestoredUser != null)
                RestoredUser(this, args);
        }

        public virtual void OnChangeUserPassword(IChangeUserPasswordEventArgs args)
        {
            if (ChangedUserPassword != null)
                ChangedUserPassword(this, args);
        }

        public virtual void OnCreateGroup(ICreateGroupEventArgs args)
        {
            if (CreatedGroup != null)
                CreatedGroup(this, args);
        }

        public virtual void OnUpdateGroup(IUpdateGroupEventArgs args)
        {
            if (UpdatedGroup != null)
                UpdatedGroup(this, args);
        }

        public virtual void OnRemoveGroup(IRemoveGroupEventArgs args)
        {
            if (RemovedGroup != null)
                RemovedGroup(this, args);
        }
    }

    [Serializable]
    public partial class User : FrameworkEntityBase, IUser
    {
        public const string CacheModule = "LormeVexServer.Common.Security";

        [NonSerialized]
        private ISecurityHandler m_handler;
        private bool m_loaded;
        private string m_userName;
        private byte[] m_password;
        private PasswordProvider m_passwordProvider;
        private string m_passwordOld;
        private string m_passwordNew;
        private string m_givenName;
        private string m_surName;
        private string m_email;
        private DateTime m_birthDate;
        private CultureInfo m_culture;
        private bool m_removed;
        private DateTime m_removeDate;
        private string m_alias;
        private DateTime m_createDate;
        private GroupCollection m_groups;
        private List<int> m_storedGroupIds = new List<int>();
        private Hashtable m_siteAccessRights = new Hashtable();

        /// <summary>A user known by its ID only; the rest is loaded on first use. A new user (no ID yet)
        /// starts with the current culture.</summary>
        protected User(int id, ISecurityHandler securityHandler) : base(id)
        {
            m_handler = securityHandler;
            m_loaded = id < 1;
            m_passwordProvider = PasswordProvider.Default;
            if (id < 1)
                m_culture = CultureInfo.CurrentCulture;
        }

        protected User(int id, string userName, byte[] passWord, PasswordProvider passwordProvider, string givenName, string surName,
            string email, DateTime birthDate, CultureInfo culture, bool removed, DateTime removeDate, string alias, DateTime createDate,
            ISecurityHandler securityHandler) : base(id)
        {
            m_handler = securityHandler;
            m_loaded = true;
            m_userName = userName;
            m_password = passWord;
            m_passwordProvider = passwordProvider;
            m_givenName = givenName;
            m_surName = surName;
            m_email = email;
            m_birthDate = birthDate;
            m_culture = culture;
            m_removed = removed;
            m_removeDate = removeDate;
            m_alias = alias;
            m_createDate = createDate;
        }

        /// <summary>
        /// A user row: ID, user name, password, password provider, given name, surname, e-mail, birth
        /// date, culture, removed, remove date, alias, create date. A pending user's row has its
        /// activation GUID in column 1, the fields up to culture after it, then the alias.
        /// </summary>
        protected User(DbDataReader reader, ISecurityHandler securityHandler, bool isPendingUserType) : base(reader.GetInt32(0))
        {
            int o = isPendingUserType ? 1 : 0;
            m_handler = securityHandler;
            m_loaded = true;
            m_userName = reader.GetString(1 + o);
            m_password = (byte[])reader.GetValue(2 + o);
            m_passwordProvider = PasswordProvider.GetProvider(reader.GetString(3 + o));
            m_givenName = reader.GetString(4 + o);
            m_surName = reader.GetString(5 + o);
            m_email = reader.GetString(6 + o);
            m_birthDate = reader.GetDateTime(7 + o);
            m_culture = CultureInfo.GetCultureInfo(reader.GetString(8 + o));
            if (isPendingUserType)
            {
                m_alias = reader.GetString(10);
                return;
            }
            m_removed = reader.GetBoolean(9);
            m_removeDate = reader.IsDBNull(10) ? DateTime.MinValue : reader.GetDateTime(10);
            m_alias = reader.GetString(11);
            m_createDate = reader.GetDateTime(12);
        }

        public override string[] CacheKey
        {
            get { return new string[] { CacheModule, "User", ID.ToString(CultureInfo.CurrentCulture) }; }
        }

        public override void LoadEntityData()
        {
            if (m_loaded)
                return;
            m_loaded = true;
            User stored = m_handler.GetUser(ID, true) as User;
            if (stored == null)
                return;
            m_userName = stored.m_userName;
            m_password = stored.m_password;
            m_passwordProvider = stored.m_passwordProvider;
            m_givenName = stored.m_givenName;
            m_surName = stored.m_surName;
            m_email = stored.m_email;
            m_birthDate = stored.m_birthDate;
            m_culture = stored.m_culture;
            m_removed = stored.m_removed;
            m_removeDate = stored.m_removeDate;
            m_alias = stored.m_alias;
            m_createDate = stored.m_createDate;
        }

        public virtual string UserName
        {
            get { LoadEntityData(); return m_userName; }
            set { LoadEntityData(); m_userName = value; }
        }

        public virtual string GivenName
        {
            get { LoadEntityData(); return m_givenName; }
            set { LoadEntityData(); m_givenName = value; }
        }

        public virtual string SurName
        {
            get { LoadEntityData(); return m_surName; }
            set { LoadEntityData(); m_surName = value; }
        }

        public virtual string EMail
        {
            get { LoadEntityData(); return m_email; }
            set { LoadEntityData(); m_email = value; }
        }

        public virtual string Alias
        {
            get { LoadEntityData(); return m_alias; }
            set { LoadEntityData(); m_alias = value; }
        }

        public virtual CultureInfo Culture
        {
            get { LoadEntityData(); return m_culture; }
            set { LoadEntityData(); m_culture = value; }
        }

        public virtual DateTime BirthDate
        {
            get { LoadEntityData(); return m_birthDate; }
            set { LoadEntityData(); m_birthDate = value; }
        }

        public virtual bool Removed
        {
            get { LoadEntityData(); return m_removed; }
            set { LoadEntityData(); m_removed = value; }
        }

        public virtual DateTime RemoveDate
        {
            get { LoadEntityData(); return m_removeDate; }
        }

        public virtual DateTime CreateDate
        {
            get { LoadEntityData(); return m_createDate; }
        }

        public virtual byte[] PasswordEncrypted
        {
            get { LoadEntityData(); return m_password; }
        }

        public virtual PasswordProvider PasswordProvider
        {
            get { LoadEntityData(); return m_passwordProvider; }
        }

        public virtual string Password
        {
            set
            {
                LoadEntityData();
                m_password = m_passwordProvider.EncryptPassword(value);
                m_passwordNew = value;
            }
        }

        /// <summary>The password before the last change (null when it was not set on this object).</summary>
        public virtual string PasswordOld
        {
            get { return m_passwordOld; }
        }

        /// <summary>The password set since the user was read or stored (null when none was).</summary>
        public virtual string PasswordNew
        {
            get { return m_passwordNew; }
        }

        public virtual GroupCollection Groups
        {
            get
            {
                if (m_groups == null)
                {
                    m_groups = new GroupCollection();
                    if (ID > 0 && m_handler != null)
                    {
                        foreach (IGroup group in m_handler.GetUserGroups(this))
                        {
                            m_groups.Add(group);
                            m_storedGroupIds.Add(group.ID);
                        }
                    }
                }
                return m_groups;
            }
        }

        public virtual bool GroupsChanged
        {
            get { return m_groups != null && Group.Differs(m_groups, m_storedGroupIds); }
        }

        /// <summary>Site IDs (keys) the user has access rights on.</summary>
        public virtual IDictionary SiteAccessRights
        {
            get { return m_siteAccessRights; }
        }

        public virtual AdministrativeAccessRights TotalAdministrativeAccessRights
        {
            get { return new AdministrativeAccessRights(this, m_handler); }
        }

        public virtual T GetAttributeValue<T>(string name)
        {
            object value = DatabaseHandler.GetScalar("spLormeVexServerCommonGetUserAttribute", ID, name);
            if (value == null || value is DBNull)
                return default(T);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>Stores the attribute value at once (null removes it).</summary>
        public virtual void SetAttributeValue(string name, object value)
        {
            DatabaseHandler.ExecuteNonQuery(false, "spLormeVexServerCommonSetUserAttribute", ID, name,
                value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public virtual object Clone()
        {
            LoadEntityData();
            User clone = (User)MemberwiseClone();
            clone.m_groups = m_groups == null ? null : new GroupCollection(m_groups);
            clone.m_storedGroupIds = new List<int>(m_storedGroupIds);
            clone.m_siteAccessRights = new Hashtable(m_siteAccessRights);
            return clone;
        }

        protected internal override void SetID(int id)
        {
            base.SetID(id);
        }

        internal void AcceptChanges()
        {
            m_storedGroupIds = m_groups == null ? new List<int>() : Group.Ids(m_groups);
        }
    }

    [Serializable]
    public class Group : FrameworkEntityBase, IGroup
    {
        [NonSerialized]
        private ISecurityHandler m_handler;
        private string m_name;
        private UserCollection m_users;
        private GroupCollection m_groups;
        private GroupCollection m_parentGroups;
        private List<int> m_storedUserIds = new List<int>();
        private List<int> m_storedGroupIds = new List<int>();
        private List<int> m_storedParentGroupIds = new List<int>();
        private Hashtable m_siteAccessRights = new Hashtable();

        protected Group(int id, string name, ISecurityHandler securityHandler) : base(id)
        {
            m_handler = securityHandler;
            m_name = name;
        }

        /// <summary>A group row: ID, name.</summary>
        protected Group(DbDataReader reader, ISecurityHandler securityHandler) : this(reader.GetInt32(0), reader.GetString(1), securityHandler)
        {
        }

        public override string[] CacheKey
        {
            get { return new string[] { User.CacheModule, "Group", ID.ToString(CultureInfo.CurrentCulture) }; }
        }

        public virtual string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public virtual UserCollection Users
        {
            get
            {
                if (m_users == null)
                {
                    m_users = new UserCollection();
                    if (ID > 0 && m_handler != null)
                    {
                        foreach (IUser user in m_handler.GetGroupUsers(this))
                            m_users.Add(user);
                    }
                    m_storedUserIds = Ids(m_users);
                }
                return m_users;
            }
        }

        public virtual GroupCollection Groups
        {
            get
            {
                if (m_groups == null)
                {
                    m_groups = ID > 0 && m_handler != null ? new GroupCollection(m_handler.GetChildGroups(this)) : new GroupCollection();
                    m_storedGroupIds = Ids(m_groups);
                }
                return m_groups;
            }
        }

        public virtual GroupCollection ParentGroups
        {
            get
            {
                if (m_parentGroups == null)
                {
                    m_parentGroups = ID > 0 && m_handler != null ? new GroupCollection(m_handler.GetParentGroups(this)) : new GroupCollection();
                    m_storedParentGroupIds = Ids(m_parentGroups);
                }
                return m_parentGroups;
            }
        }

        public virtual bool UsersChanged
        {
            get { return m_users != null && Differs(m_users, m_storedUserIds); }
        }

        public virtual bool GroupsChanged
        {
            get { return m_groups != null && Differs(m_groups, m_storedGroupIds); }
        }

        public virtual bool ParentGroupsChanged
        {
            get { return m_parentGroups != null && Differs(m_parentGroups, m_storedParentGroupIds); }
        }

        /// <summary>Site IDs (keys) the group has access rights on.</summary>
        public virtual IDictionary SiteAccessRights
        {
            get { return m_siteAccessRights; }
        }

        protected internal override void SetID(int id)
        {
            base.SetID(id);
        }

        internal void AcceptChanges()
        {
            if (m_users != null)
                m_storedUserIds = Ids(m_users);
            if (m_groups != null)
                m_storedGroupIds = Ids(m_groups);
            if (m_parentGroups != null)
                m_storedParentGroupIds = Ids(m_parentGroups);
        }

        internal static List<int> Ids(IEnumerable entities)
        {
            List<int> ids = new List<int>();
            foreach (IFrameworkEntity entity in entities)
                ids.Add(entity.ID);
            ids.Sort();
            return ids;
        }

        internal static bool Differs(IEnumerable entities, List<int> storedIds)
        {
            List<int> ids = Ids(entities);
            List<int> stored = new List<int>(storedIds);
            stored.Sort();
            if (ids.Count != stored.Count)
                return true;
            for (int i = 0; i < ids.Count; i++)
            {
                if (ids[i] != stored[i])
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Keeps passwords as a salted SHA-256 hash: 16 bytes of salt, then the hash of salt and password.
    /// </summary>
    [Serializable]
    public class PasswordProvider
    {
        public static readonly PasswordProvider Default = new PasswordProvider();

        public virtual string TypeName
        {
            get { return GetType().FullName + ", " + GetType().Assembly.GetName().Name; }
        }

        public static PasswordProvider GetProvider(string typeName)
        {
            Type type = Type.GetType(typeName, false);
            if (type == null || type == typeof(PasswordProvider))
                return Default;
            return (PasswordProvider)Activator.CreateInstance(type);
        }

        public virtual byte[] EncryptPassword(string password)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            return Hash(salt, password);
        }

        public virtual bool ValidatePassword(byte[] encrypted, string password)
        {
            if (encrypted == null || encrypted.Length < 16 || password == null)
                return false;
            byte[] salt = new byte[16];
            Array.Copy(encrypted, salt, 16);
            byte[] hash = Hash(salt, password);
            if (hash.Length != encrypted.Length)
                return false;
            int difference = 0;
            for (int i = 0; i < hash.Length; i++)
                difference |= hash[i] ^ encrypted[i];
            return difference == 0;
        }

        private static byte[] Hash(byte[] salt, string password)
        {
            byte[] text = Encoding.UTF8.GetBytes(password);
            byte[] input = new byte[salt.Length + text.Length];
            salt.CopyTo(input, 0);
            text.CopyTo(input, salt.Length);
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(input);
                byte[] result = new byte[salt.Length + hash.Length];
                salt.CopyTo(result, 0);
                hash.CopyTo(result, salt.Length);
                return result;
            }
        }
    }

    public class AccessRight
    {
        private readonly bool m_read;

        public AccessRight(bool read)
        {
            m_read = read;
        }

        public bool Read
        {
            get { return m_read; }
        }
    }

    public class SystemSettingsAccessRight : AccessRight
    {
        public SystemSettingsAccessRight(bool read) : base(read)
        {
        }
    }

    /// <summary>
    /// What a user may do in the administration: granted to the user or to one of its groups.
    /// </summary>
    public class AdministrativeAccessRights
    {
        private readonly IUser m_user;
        private readonly ISecurityHandler m_handler;

        public AdministrativeAccessRights(IUser user, ISecurityHandler securityHandler)
        {
            m_user = user;
            m_handler = securityHandler;
        }

        public SystemSettingsAccessRight SystemSettings
        {
            get { return new SystemSettingsAccessRight(HasSection(SecurityHandler.SystemSettingsSection)); }
        }

        private bool HasSection(int section)
        {
            foreach (IUser user in m_handler.GetAdministrativeAccessRightUsers(section))
            {
                if (user.ID == m_user.ID)
                    return true;
            }
            List<int> groupIds = Group.Ids(m_user.Groups);
            foreach (IGroup group in m_handler.GetAdministrativeAccessRightGroups(section))
            {
                if (groupIds.Contains(group.ID))
                    return true;
            }
            return false;
        }
    }

    public interface ICreateUserEventArgs { IUser User { get; } }
    public interface IUpdateUserEventArgs { IUser User { get; } }
    public interface IRemoveUserEventArgs { IUser User { get; } bool PermanentRemove { get; } }
    public interface IRestoreUserEventArgs { IUser User { get; } }
    public interface IChangeUserPasswordEventArgs { IUser User { get; } string OldPassword { get; } string NewPassword { get; } }
    public interface ICreateGroupEventArgs { IGroup Group { get; } }
    public interface IUpdateGroupEventArgs { IGroup Group { get; } }
    public interface IRemoveGroupEventArgs { IGroup Group { get; } }

    public delegate void UserCreateEventHandler(ISecurityHandler sender, ICreateUserEventArgs args);
    public delegate void UpdateUserEventHandler(ISecurityHandler sender, IUpdateUserEventArgs args);
    public delegate void RemoveUserEventHandler(ISecurityHandler sender, IRemoveUserEventArgs args);
    public delegate void RestoreUserEventHandler(ISecurityHandler sender, IRestoreUserEventArgs args);
    public delegate void ChangeUserPasswordEventHandler(ISecurityHandler sender, IChangeUserPasswordEventArgs args);
    public delegate void GroupCreateEventHandler(ISecurityHandler sender, ICreateGroupEventArgs args);
    public delegate void GroupUpdateEventHandler(ISecurityHandler sender, IUpdateGroupEventArgs args);
    public delegate void GroupRemoveEventHandler(ISecurityHandler sender, IRemoveGroupEventArgs args);

    public class UserEventArgs : EventArgs
    {
        private readonly IUser m_user;

        public UserEventArgs(IUser user)
        {
            m_user = user;
        }

        public IUser User
        {
            get { return m_user; }
        }
    }

    public class GroupEventArgs : EventArgs
    {
        private readonly IGroup m_group;

        public GroupEventArgs(IGroup group)
        {
            m_group = group;
        }

        public IGroup Group
        {
            get { return m_group; }
        }
    }

    public class CreateUserEventArgs : UserEventArgs, ICreateUserEventArgs
    {
        public CreateUserEventArgs(IUser user) : base(user) { }
    }

    public class UpdateUserEventArgs : UserEventArgs, IUpdateUserEventArgs
    {
        public UpdateUserEventArgs(IUser user) : base(user) { }
    }

    public class RestoreUserEventArgs : UserEventArgs, IRestoreUserEventArgs
    {
        public RestoreUserEventArgs(IUser user) : base(user) { }
    }

    public class RemoveUserEventArgs : UserEventArgs, IRemoveUserEventArgs
    {
        private readonly bool m_permanent;

        public RemoveUserEventArgs(IUser user, bool permanent) : base(user)
        {
            m_permanent = permanent;
        }

        public bool PermanentRemove
        {
            get { return m_permanent; }
        }
    }

    public class ChangeUserPasswordEventArgs : UserEventArgs, IChangeUserPasswordEventArgs
    {
        private readonly string m_oldPassword;
        private readonly string m_newPassword;

        public ChangeUserPasswordEventArgs(IUser user, string oldPassword, string newPassword) : base(user)
        {
            m_oldPassword = oldPassword;
            m_newPassword = newPassword;
        }

        public string OldPassword
        {
            get { return m_oldPassword; }
        }

        public string NewPassword
        {
            get { return m_newPassword; }
        }
    }

    public class CreateGroupEventArgs : GroupEventArgs, ICreateGroupEventArgs
    {
        public CreateGroupEventArgs(IGroup group) : base(group) { }
    }

    public class UpdateGroupEventArgs : GroupEventArgs, IUpdateGroupEventArgs
    {
        public UpdateGroupEventArgs(IGroup group) : base(group) { }
    }

    public class RemoveGroupEventArgs : GroupEventArgs, IRemoveGroupEventArgs
    {
        public RemoveGroupEventArgs(IGroup group) : base(group) { }
    }
}

namespace LormeVexServer.Common.Security.Data
{
    /// <summary>
    /// Builds users and groups of a security handler's types from data rows, through the entity
    /// provider configured for them.
    /// </summary>
    public static class SecurityFactory
    {
        public static IUser ConstructUser(Type userType, DbDataReader reader)
        {
            return (IUser)EntityProviderHandler.GetEntityProvider(userType).GetEntityInstance(userType, reader);
        }

        public static IGroup ConstructGroup(Type groupType, DbDataReader reader)
        {
            return (IGroup)EntityProviderHandler.GetEntityProvider(groupType).GetEntityInstance(groupType, reader);
        }
    }
}
