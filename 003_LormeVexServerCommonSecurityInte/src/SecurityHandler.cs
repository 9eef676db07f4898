/*
 * Implements the framework's default user and group store as one handler whose reads go through
 * CacheHandler and whose writes go through SecurityFactory. Most read methods build an object
 * array in the parameter order of one of the delegate types declared at the end of the class. They
 * pair it with a static delegate bound to a SecurityFactory method and ask CacheHandler for the
 * entry under a key path that starts with "LormeVexServer.Common.Security" and usually ends with
 * the provided user or group type name. Write methods check their argument, call SecurityFactory
 * with this handler, then remove the cache entries the change could alter. The constructor
 * subscribes handlers to inherited events, and GetSecurityHandlerInstance creates one shared
 * instance lazily.
 */
using System;
using System.Web;
using System.Globalization;

using LormeVexServer.Common.Cache;

using LormeVexServer.Common.Security.Internal.Data;

namespace LormeVexServer.Common.Security.Internal
{
	/// <summary>
	/// This is the default security handler of the LormeVexServer Common Framework. It can be used
	/// for standard handling of users and groups.
	/// </summary>
	[Serializable]
	public class SecurityHandler : LormeVexServer.Common.Security.SecurityHandler
	{
		#region Delegate objects

		/// <summary>
		/// Each delegate is created once, when the class is initialised, and is bound to a static
		/// SecurityFactory method. The read methods hand these delegates to CacheHandler instead of
		/// calling SecurityFactory directly, so each object array they build must follow the
		/// parameter order of the matching delegate type.
		/// </summary>
		private static readonly GetUserCountDelegate m_getUserCountDelegate = new GetUserCountDelegate(SecurityFactory.GetUserCount);
		private static readonly GetGroupCacheObjectDelegate m_getGroupCacheObjectDelegate = new GetGroupCacheObjectDelegate(SecurityFactory.GetGroup);
		private static readonly GetGroupByNameCacheObjectDelegate m_getGroupByNameCacheObjectDelegate = new GetGroupByNameCacheObjectDelegate(SecurityFactory.GetGroupByName);
		private static readonly GetUserCacheObjectDelegate m_getUserCacheObjectDelegate = new GetUserCacheObjectDelegate(SecurityFactory.GetUser);
		private static readonly GetGroupsCacheObjectDelegate m_getGroupsCacheObjectDelegate = new GetGroupsCacheObjectDelegate(SecurityFactory.GetGroups);
		private static readonly GetUsersCacheObjectDelegate m_getUsersCacheObjectDelegate = new GetUsersCacheObjectDelegate(SecurityFactory.GetUsers);
		private static readonly GetGroupUsersCacheObjectDelegate m_getGroupUsersCacheObjectDelegate = new GetGroupUsersCacheObjectDelegate(SecurityFactory.GetGroupUsers);
		private static readonly GetUserGroupsCacheObjectDelegate m_getUserGroupsCacheObjectDelegate = new GetUserGroupsCacheObjectDelegate(SecurityFactory.GetUserGroups);
		private static readonly GetParentGroupsCacheObjectDelegate m_getParentGroupsCacheObjectDelegate = new GetParentGroupsCacheObjectDelegate(SecurityFactory.GetParentGroups);
		private static readonly GetChildGroupsCacheObjectDelegate m_getChildGroupsCacheObjectDelegate = new GetChildGroupsCacheObjectDelegate(SecurityFactory.GetChildGroups);
		private static readonly GetModuleGroupsCacheObjectDelegate m_getModuleGroupsCacheObjectDelegate = new GetModuleGroupsCacheObjectDelegate(SecurityFactory.GetModuleGroups);
		private static readonly GetModuleUsersCacheObjectDelegate m_getModuleUsersCacheObjectDelegate = new GetModuleUsersCacheObjectDelegate(SecurityFactory.GetModuleUsers);
		private static readonly GetSiteGroupsCacheObjectDelegate m_getSiteGroupsCacheObjectDelegate = new GetSiteGroupsCacheObjectDelegate(SecurityFactory.GetSiteGroups);
		private static readonly GetSiteUsersCacheObjectDelegate m_getSiteUsersCacheObjectDelegate = new GetSiteUsersCacheObjectDelegate(SecurityFactory.GetSiteUsers);
		private static readonly FindGroupsCacheObjectDelegate m_findGroupsCacheObjectDelegate = new FindGroupsCacheObjectDelegate(SecurityFactory.FindGroups);
		private static readonly FindUsersCacheObjectDelegate m_findUsersCacheObjectDelegate = new FindUsersCacheObjectDelegate(SecurityFactory.FindUsers);
		private static readonly GetAdministrativeAccessRightsGroupsObjectDelegate m_getAdministrativeAccessRightsGroupsObjectDelegate = new GetAdministrativeAccessRightsGroupsObjectDelegate(SecurityFactory.GetAdministrativeAccessRightGroups);
		private static readonly GetAdministrativeAccessRightsUsersObjectDelegate m_getAdministrativeAccessRightsUsersObjectDelegate = new GetAdministrativeAccessRightsUsersObjectDelegate(SecurityFactory.GetAdministrativeAccessRightUsers);
		private static readonly UserExistCacheObjectDelegate m_userExistCacheObjectDelegate = new UserExistCacheObjectDelegate(SecurityFactory.UserExist);
		private static readonly GetUserByUserNameCacheObjectDelegate m_getUserByUserNameDelegate = new GetUserByUserNameCacheObjectDelegate(SecurityFactory.GetUserByUserName);
		private static readonly GetUsersByEMailCacheObjectDelegate m_getUsersByEMailDelegate = new GetUsersByEMailCacheObjectDelegate(SecurityFactory.GetUsersByEMail);
		private static readonly GetUsersByAliasCacheObjectDelegate m_getUsersByAliasDelegate = new GetUsersByAliasCacheObjectDelegate(SecurityFactory.GetUsersByAlias);

		#endregion

		#region Cache keys

		/// <summary>
		/// These strings are segments of cache key paths. A getter and the removals meant to clear
		/// its entry use the same segments in the same order, so changing a constant changes both
		/// sides together. For example, GetGroupUsers for group 7 reads under "Group", "7",
		/// "GroupUsers" and the user type name.
		/// </summary>
		internal const string USER_COUNT_CACHE_KEY                = "UserCount";
		internal const string USER_CACHE_KEY                      = "User";
		internal const string GROUP_CACHE_KEY                     = "Group";
		internal const string GROUP_BY_NAME_CACHE_KEY             = "GroupByName";
		internal const string USERS_CACHE_KEY                     = "Users";
		internal const string GROUPS_CACHE_KEY                    = "Groups";
		internal const string USER_EXISTS_CACHE_KEY               = "UserExists";
		internal const string GROUP_USERS_CACHE_KEY               = "GroupUsers";
		internal const string USER_GROUPS_CACHE_KEY               = "UserGroups";
		internal const string PARENT_GROUPS_CACHE_KEY             = "ParentGroups";
		internal const string CHILD_GROUPS_CACHE_KEY              = "ChildGroups";
		/// <summary>
		/// SITE_CACHE_KEY is followed by a site ID and then SITE_USERS_CACHE_KEY or
		/// SITE_GROUPS_CACHE_KEY. SECTION_CACHE_KEY is followed by a section ID and an admin
		/// segment, and AddGroup and UpdateGroup remove the bare "Section" path.
		/// </summary>
		internal const string SITE_CACHE_KEY                      = "Site";
		internal const string SITE_USERS_CACHE_KEY                = "SiteUsers";
		internal const string SITE_GROUPS_CACHE_KEY               = "SiteGroups";
		internal const string SECTION_CACHE_KEY                   = "Section";
		internal const string ADMIN_GROUPS_CACHE_KEY              = "AdminGroups";
		internal const string ADMIN_USERS_CACHE_KEY               = "AdminUsers";
		internal const string USER_BY_USERNAME_CACHE_KEY          = "UserByUsername";
		internal const string USERS_BY_EMAIL_CACHE_KEY            = "UsersByEmail";
		internal const string USERS_BY_ALIAS_CACHE_KEY            = "UsersByAlias";

		#endregion

		#region Private Members
		/// <summary>
		/// Stays null until the first GetSecurityHandlerInstance call assigns it, and then holds
		/// the handler returned by every later call.
		/// </summary>
		private static SecurityHandler m_instance = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Should not be used, default constructor has been made private.
		/// </summary>
		private SecurityHandler()
			: this(typeof(User), typeof(Group))
		{ }

		/// <param name="userType"></param>
		/// <param name="groupType"></param>
		protected SecurityHandler(Type userType, Type groupType) : base(userType, groupType) 
		{
			// Every instance subscribes these handlers, including one built by a subclass with its
			// own user and group types; the private constructor passes User and Group as those
			// types.
			CreatedUser += new UserCreateEventHandler(SecurityHandler_CreatedUser);
			UpdatedUser += new UpdateUserEventHandler(SecurityHandler_UpdatedUser);
			RemovedUser += new RemoveUserEventHandler(SecurityHandler_RemovedUser);
			ChangedUserPassword += new ChangeUserPasswordEventHandler(SecurityHandler_ChangedUserPassword);
			CreatedGroup += new GroupCreateEventHandler(SecurityHandler_CreatedGroup);
			UpdatedGroup += new GroupUpdateEventHandler(SecurityHandler_UpdatedGroup);
			RemovedGroup += new GroupRemoveEventHandler(SecurityHandler_RemovedGroup);
			RestoredUser += new RestoreUserEventHandler(SecurityHandler_RestoredUser);
		}

		private void SecurityHandler_UpdatedUser(ISecurityHandler sender, IUpdateUserEventArgs args)
		{
			// Only this assembly's User is forwarded to SecurityFactory.UpdatedUser, but the alias
			// and e-mail lookups are cleared for any user type.
			if(args.User is User)
			{
				SecurityFactory.UpdatedUser((User)args.User);
			}
			// The removals use the alias and address the user holds now and name them without the
			// provided-type part that GetUsersByAlias and GetUsersByEMail append to their keys;
			// for alias "jd" the path begins "UsersByAlias", "jd".
			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USERS_BY_ALIAS_CACHE_KEY, args.User.Alias);
			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USERS_BY_EMAIL_CACHE_KEY, args.User.EMail);
		}

		private void SecurityHandler_CreatedUser(ISecurityHandler sender, ICreateUserEventArgs args)
		{
			// A null user is rejected by SecurityValidator before Alias or EMail is read below.
			SecurityValidator.ValidateIsNotNull(args.User, "args.User");

			if(args.User is User)
			{
				SecurityFactory.CreatedUser((User)args.User);
			}
			// Clearing by the new user's alias and address keeps a later GetUsersByAlias or
			// GetUsersByEMail call for those values from being served a collection stored before
			// the user existed.
			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USERS_BY_ALIAS_CACHE_KEY, args.User.Alias);
			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USERS_BY_EMAIL_CACHE_KEY, args.User.EMail);
		}
		#endregion

		#region Static Members

		public static ISecurityHandler GetSecurityHandlerInstance()
		{
			// The first call builds the handler with the private constructor, so its types are
			// User and Group; every later call returns that same object.
			if (m_instance == null)
				m_instance = new SecurityHandler();

			return m_instance;
		}
		#endregion

		#region Public Members

		public override string DisplayName 
		{
			get { return "LormeVexServer Common Internal";}
		}

		public override string UniqueName
		{
			get { return "LormeVexServerCommon";}
		}

		public override IUser NewUser
		{
			// An ID of -1 marks an entity that is not stored yet; the update and remove methods
			// reject IDs below 1, and the getters return null or an empty collection for them.
			get { return new User(-1);}
		}

		public override IUser CurrentUser
		{
			get 
			{ 
				// Each missing layer of the HTTP context (no request, no principal, no identity,
				// no name) yields null instead of an exception, so the property can be read
				// outside a web request.
				if (HttpContext.Current == null)
					return null;
				if (HttpContext.Current.User == null)
					return null;
				if (HttpContext.Current.User.Identity == null)
					return null;

				string userName = HttpContext.Current.User.Identity.Name;
				
				if (userName != null)
				{
					// The login name is resolved through the cached GetUserByUserName, which also
					// returns null for an empty name, and a user flagged Removed counts as no
					// current user.
					IUser user = GetUserByUserName(userName);
					if (user != null && !user.Removed)
						return user;
					else
						return null;
				}
				else
					return null;
			}
		}

		public override IGroup NewGroup
		{
			// The new group has ID -1 and a null name; AddGroup's duplicate check calls
			// GetGroupByName, which returns null for a null name, so that check passes for an
			// unnamed group.
			get { return new Group(-1, (string)null);}
		}

		public override int UserCount
		{
			get
			{	
				// The user-count delegate takes no arguments, so the array is empty. The entry
				// lives under "LormeVexServer.Common.Security", "UserCount", is removed by AddUser
				// and RemoveUser, and is unboxed by the int cast.
				object[] parameters = new object[]{};
				
				return (int)CacheHandler.GetCachedObject(m_getUserCountDelegate, parameters, "LormeVexServer.Common.Security", USER_COUNT_CACHE_KEY);

			}
		}

		public override bool AuthenticateUser(string userName, string passWord, out IUser user)
		{
			// A null or empty user name or a null password returns false with user set to null and
			// never reaches SecurityFactory; an empty password is still passed on.
			if(userName != null && userName != "" && passWord != null)
				return SecurityFactory.AuthenticateUser(userName, passWord, out user, this);

			user = null;
			return false;
		}

		/// <param name="group"></param>
		/// <returns></returns>
		public override IGroup AddGroup(IGroup group)
		{
			// Checks run in this order: null, concrete Group type, unique name, then the inherited
			// tree check, so a name clash is reported before the tree check runs.
			if(group == null)
				throw new ArgumentNullException("group");

			if(!(group is Group))
				throw new ArgumentException(String.Format("The group must inherit '{0}' for this operation to be successful.", typeof(Group)), "group");

			// The duplicate test reads through the cache, so it sees whatever GetGroupByName has
			// stored for that name.
			IGroup otherGroup = GetGroupByName(group.Name);
			if(otherGroup != null)
				throw new ArgumentException(String.Format("There is already a group with the name '{0}'.", group.Name), "group");

			this.CheckForInfiniteIterationsInTree(group);
			
			Group newGroup = SecurityFactory.AddGroup((Group)group, this);
			
			// After the group is stored, the section branch, the "Groups" path and the site-group
			// lists are removed. The "Groups" removal names only that segment, without the type
			// name GetGroups appends.
			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SECTION_CACHE_KEY);

			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", GROUPS_CACHE_KEY);
			
			Group g = group as Group;
			if(g != null)
			{
				// There is one removal per site in the group's SiteAccessRights; for site 5 the
				// path is "LormeVexServer.Common.Security", "Site", "5", "SiteGroups". Sites the
				// group has no rights for keep their entries.
				foreach(int siteId in g.SiteAccessRights.Keys)
				{
					CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SITE_CACHE_KEY, siteId.ToString(CultureInfo.CurrentCulture), SITE_GROUPS_CACHE_KEY);
				}
			}
			return newGroup;
		}

		/// <param name="user"></param>
		/// <returns></returns>
		public override IUser AddUser(IUser user)
		{
			// Every required string property must be non-null, while empty strings pass these
			// checks. Each failure throws ArgumentNullException for "user" with a message naming
			// the property.
			if(user == null) 
				throw new ArgumentNullException("user");
				
			if(user.GivenName == null) 
				throw new ArgumentNullException("user", "GivenName can not be null for a user");

			if(user.SurName == null) 
				throw new ArgumentNullException("user", "SurName can not be null for a user");

			if(user.EMail == null) 
				throw new ArgumentNullException("user", "EMail can not be null for a user");

			if(user.Culture == null) 
				throw new ArgumentNullException("user", "Culture can not be null for a user");

			if(user.UserName == null) 
				throw new ArgumentNullException("user", "UserName can not be null for a user");

			if(user.PasswordEncrypted == null) 
				throw new ArgumentNullException("user", "PassWord can not be null for a user");
			
			if(user.Alias == null)
				throw new ArgumentNullException("user", "Alias can not be null for a user");

			// The lower bound is 1753-01-01 at midnight, so a BirthDate of 1752-12-31 throws
			// ArgumentException.
			if(user.BirthDate < new DateTime(1753, 1, 1, 0, 0, 0, 0))
				throw new ArgumentException("BirthDate can not be less than 1753-01-01", "user");

			// The user-name check comes before the type check, so a duplicate name is reported
			// even for an object that is not a User.
			if(GetUserByUserName(user.UserName) != null)
				throw new ArgumentException("A user with that name already exists", "user");

			if(!(user is User))
				throw new ArgumentException(String.Format("The user must inherit '{0}' for this operation to be successful.", typeof(User)), "user");

			// A PendingUser has its entity data loaded through IFrameworkEntity before
			// SecurityFactory stores it; if it does not implement that interface, the cast throws
			// InvalidCastException.
			if(user is PendingUser)
				((IFrameworkEntity)user).LoadEntityData();

			IUser newUser = SecurityFactory.AddUser((User)user, this);

			// The count, the "Users" path and each of the user's site-user lists are removed after
			// the insert, so the next reads are not served entries from before it.
			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USER_COUNT_CACHE_KEY);

			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USERS_CACHE_KEY);
			
			User su = user as User;
			if(su != null)
			{
				foreach(int siteId in su.SiteAccessRights.Keys)
				{
					CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SITE_CACHE_KEY, siteId.ToString(
						CultureInfo.CurrentCulture), SITE_USERS_CACHE_KEY);
				}
			}
			return newUser;
		}

		/// <param name="groupId"></param>
		/// <returns></returns>
		public override IGroup GetGroup(int groupId)
		{
			// IDs below 1 give null without touching the cache. The key ends with
			// ProvidedGroupType, so handlers with different group types keep separate entries for
			// one ID; group 7 reads under "Group", "7" and the type name.
			if(groupId < 1)
				return null;

			object[] parameters = new object[2];
			parameters[0] = groupId;
			parameters[1] = this;

			return (IGroup)CacheHandler.GetCachedObject(m_getGroupCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", GROUP_CACHE_KEY, groupId.ToString(CultureInfo.CurrentCulture), this.ProvidedGroupType.ToString());
		}

		/// <param name="name"></param>
		/// <returns></returns>
		public override IGroup GetGroupByName(string name)
		{
			// Null or empty names give null without a lookup; any other name is used exactly as
			// given, both as the delegate argument and as a key part.
			if(name == "" || name == null)
				return null;

			object[] parameters = new object[2];
			parameters[0] = name;
			parameters[1] = this;

			return (IGroup)CacheHandler.GetCachedObject(m_getGroupByNameCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", GROUP_BY_NAME_CACHE_KEY, name, this.ProvidedGroupType.ToString());
		}
		
		/// <param name="userId"></param>
		/// <returns></returns>
		public override IUser GetUser(int userId)
		{
			// Passes loadAll as false, which is cached apart from the entry for a full load of the
			// same ID.
			return GetUser(userId, false);	
		}

		/// <param name="userName"></param>
		/// <returns></returns>
		public override IUser GetUserByUserName(string userName)
		{
			// CurrentUser and AddUser's duplicate check both go through here; null or empty names
			// give null without a lookup.
			if(userName == "" || userName == null)
				return null;

			object[] parameters = new object[2];
			parameters[0] = userName;
			parameters[1] = this;

			return (IUser)CacheHandler.GetCachedObject(m_getUserByUserNameDelegate, parameters, "LormeVexServer.Common.Security", USER_BY_USERNAME_CACHE_KEY, userName, this.ProvidedUserType.ToString());
		}

		/// <param name="email"></param>
		/// <returns></returns>
		public override UserCollection GetUsersByEMail(string email)
		{
			// Returns a fresh empty collection, not null, for a null or empty address. The
			// "UsersByEmail" path with the address is what the created and updated user handlers
			// remove.
			if(email == "" || email == null)
				return new UserCollection();

			object[] parameters = new object[2];
			parameters[0] = email;
			parameters[1] = this;

			return (UserCollection)CacheHandler.GetCachedObject(m_getUsersByEMailDelegate, parameters, "LormeVexServer.Common.Security", USERS_BY_EMAIL_CACHE_KEY, email, this.ProvidedUserType.ToString());
		}

		public override UserCollection GetUsersByAlias(string alias)
		{
			// As with e-mail, a null or empty alias yields a new empty collection, and other
			// aliases are keyed exactly as given.
			if(alias == "" || alias == null)
				return new UserCollection();

			object[] parameters = new object[2];
			parameters[0] = alias;
			parameters[1] = this;

			return (UserCollection)CacheHandler.GetCachedObject(m_getUsersByAliasDelegate, parameters, "LormeVexServer.Common.Security", USERS_BY_ALIAS_CACHE_KEY, alias, this.ProvidedUserType.ToString());
		}

		/// <param name="id"></param>
		/// <returns></returns>
		private bool UserExist(int id)
		{
			// IDs below 1 are answered false without a lookup. The entry sits in the user's own
			// branch as "User", ID, "UserExists", and its delegate takes only the ID, so the array
			// has one element.
			if(id < 1)
				return false;

			object[] parameters = new object[1];
			parameters[0] = id;

			return (bool)CacheHandler.GetCachedObject(m_userExistCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", USER_CACHE_KEY, id.ToString(CultureInfo.CurrentCulture), USER_EXISTS_CACHE_KEY);
		}

		/// <param name="userId"></param>
		/// <param name="loadAll"></param>
		/// <returns></returns>
		public override IUser GetUser(int userId, bool loadAll)
		{
			// loadAll becomes "True" or "False" in the key, so user 12 can have two entries, one
			// under "User", "12", "False" and one under "User", "12", "True", each ending with the
			// user type name. The array order of ID, loadAll, then handler matches
			// GetUserCacheObjectDelegate.
			if(userId < 1)
				return null;
			
			object[] parameters = new object[3];
			parameters[0] = userId;
			parameters[1] = loadAll;
			parameters[2] = this;

			return (IUser)CacheHandler.GetCachedObject(m_getUserCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", USER_CACHE_KEY, userId.ToString(CultureInfo.CurrentCulture), loadAll.ToString(), this.ProvidedUserType.ToString());
		}

		public override GroupCollection GetGroups()
		{
			// The one-element array carries only the handler. The key adds the group type, so each
			// provided type keeps its own list, while AddGroup removes "Groups" without that last
			// part.
			object[] parameters = new object[1];
			parameters[0] = this;

			return (GroupCollection)CacheHandler.GetCachedObject(m_getGroupsCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", GROUPS_CACHE_KEY, this.ProvidedGroupType.ToString());
		}

		public override UserCollection GetUsers()
		{
			// As with groups, the key adds the user type, and AddUser removes the "Users" path
			// without it.
			object[] parameters = new object[1];
			parameters[0] = this;

			return (UserCollection)CacheHandler.GetCachedObject(m_getUsersCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", USERS_CACHE_KEY, this.ProvidedUserType.ToString());
		}

		/// <param name="group"></param>
		/// <returns></returns>
		public override UserCollection GetGroupUsers(IGroup group)
		{
			// A null group throws, but a group with an ID below 1 gets an empty collection. The
			// entry is nested in the group's own ID branch, which
			// RemoveGroupAdministrativeAccessRights removes as a whole.
			if(group == null)
				throw new ArgumentNullException("group");

			if(group.ID < 1)
				return new UserCollection();

			object[] parameters = new object[2];
			parameters[0] = group;
			parameters[1] = this;

			return (UserCollection)CacheHandler.GetCachedObject(m_getGroupUsersCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", GROUP_CACHE_KEY, group.ID.ToString(CultureInfo.CurrentCulture), GROUP_USERS_CACHE_KEY, this.ProvidedUserType.ToString());
		}
		
		/// <param name="user"></param>
		/// <returns></returns>
		public override GroupCollection GetUserGroups(IUser user)
		{
			// A null user throws and an unstored one gets an empty collection. The entry sits in
			// the user's branch as "User", ID, "UserGroups", which UpdateGroup removes for the
			// group's old and new members.
			if(user == null)
				throw new ArgumentNullException("user");

			if(user.ID < 1)
				return new GroupCollection();

			object[] parameters = new object[2];
			parameters[0] = user;
			parameters[1] = this;

			return (GroupCollection)CacheHandler.GetCachedObject(m_getUserGroupsCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", USER_CACHE_KEY, user.ID.ToString(CultureInfo.CurrentCulture), USER_GROUPS_CACHE_KEY, this.ProvidedGroupType.ToString());

		}

		/// <param name="childGroup"></param>
		/// <returns></returns>
		public override GroupCollection GetParentGroups(IGroup childGroup)
		{
			// The entry is keyed in the child's branch with PARENT_GROUPS_CACHE_KEY; UpdateGroup
			// removes it for each old and new child of the updated group.
			if(childGroup == null)
				throw new ArgumentNullException("childGroup");

			if(childGroup.ID < 1)
				return new GroupCollection();

			object[] parameters = new object[2];
			parameters[0] = childGroup;
			parameters[1] = this;

			return (GroupCollection)CacheHandler.GetCachedObject(m_getParentGroupsCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", GROUP_CACHE_KEY, childGroup.ID.ToString(CultureInfo.CurrentCulture), PARENT_GROUPS_CACHE_KEY, this.ProvidedGroupType.ToString());
		}

		/// <param name="parentGroup"></param>
		/// <returns></returns>
		public override GroupCollection GetChildGroups(IGroup parentGroup)
		{
			// The mirror of GetParentGroups: the entry is keyed in the parent's branch with
			// CHILD_GROUPS_CACHE_KEY, and UpdateGroup removes it for each old and new parent.
			if(parentGroup == null)
				throw new ArgumentNullException("parentGroup");

			if(parentGroup.ID < 1)
				return new GroupCollection();

			object[] parameters = new object[2];
			parameters[0] = parentGroup;
			parameters[1] = this;

			return (GroupCollection)CacheHandler.GetCachedObject(m_getChildGroupsCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", GROUP_CACHE_KEY, parentGroup.ID.ToString(CultureInfo.CurrentCulture), CHILD_GROUPS_CACHE_KEY, this.ProvidedGroupType.ToString());
		}

		/// <param name="group"></param>
		public override void RemoveGroup(IGroup group)
		{
			// Only stored groups of the concrete Group type are accepted. SecurityFactory runs
			// before any cache removal, so an exception from it leaves the cached entries in
			// place.
			if(group == null)
				throw new ArgumentNullException("group");

			if(group.ID < 1)
				throw new ArgumentException("The group object has not been commited to the database.", "group");

			if(!(group is Group))
				throw new ArgumentException(String.Format("The group must inherit '{0}' for this operation to be successful.", typeof(Group)), "group");

			SecurityFactory.RemoveGroup((Group)group, this);

			CacheHandler.RemoveCachedObject(group);

			Group g = group as Group;
			if(g != null)
			{
				// Each site the group holds rights for has its site-group list removed, keyed as
				// in AddGroup.
				foreach(int siteId in g.SiteAccessRights.Keys)
				{
					CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SITE_CACHE_KEY, siteId.ToString(CultureInfo.CurrentCulture), SITE_GROUPS_CACHE_KEY);
				}
			}
		}

		/// <param name="user"></param>
		public override void RemoveUser(IUser user)
		{
			// Defaults to a soft removal; the RemovedUser handler acts only when PermanentRemove
			// is set.
			this.RemoveUser(user, false);
		}

		/// <param name="user"></param>
		/// <param name="permanent"></param>
		public override void RemoveUser(IUser user, bool permanent)
		{
			if(user == null)
				throw new ArgumentNullException("user");

			if(user.ID < 1)
				throw new ArgumentException("The user object has not been commited to the database.", "user");

			if(!(user is User))
				throw new ArgumentException(String.Format("The user must inherit '{0}' for this operation to be successful.", typeof(User)), "user");

			// permanent is passed to SecurityFactory as given. Afterwards the user's object entry,
			// the site-user list of each site in its rights and the user count are removed.
			SecurityFactory.RemoveUser((User)user, permanent, this);

			CacheHandler.RemoveCachedObject(user);

			User u = user as User;
			if(u != null)
			{
				foreach(int siteId in u.SiteAccessRights.Keys)
				{
					CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SITE_CACHE_KEY, siteId.ToString(CultureInfo.CurrentCulture), SITE_USERS_CACHE_KEY);
				}
			}

			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USER_COUNT_CACHE_KEY);

		}

		/// <param name="group"></param>
		public override void UpdateGroup(IGroup group)
		{
			// An update needs a stored group (ID at least 1) of the concrete Group type.
			if(group == null)
				throw new ArgumentNullException("group");

			if(group.ID < 1)
				throw new ArgumentException("The group object has not been commited to the database.", "group");

			if(!(group is Group))
				throw new ArgumentException(String.Format("The group must inherit '{0}' for this operation to be successful.", typeof(Group)), "group");

			// Check if another group has the specified name.
			IGroup otherGroup = GetGroupByName(group.Name);
			// A match is a conflict only when it is a different group, so a group that keeps its
			// own name passes.
			if(otherGroup != null && otherGroup.ID != group.ID)
				throw new ArgumentException(String.Format("There is already a group with the name '{0}'.", group.Name), "group");

			this.CheckForInfiniteIterationsInTree(group);

			// Relations are captured before the update, so users and groups that the update drops
			// still have their cached lists removed, alongside those in the group's new Users,
			// Groups and ParentGroups.
			UserCollection oldUsers = GetGroupUsers(group);
			GroupCollection oldChildGroups = GetChildGroups(group);
			GroupCollection oldParentGroups = GetParentGroups(group);

			SecurityFactory.UpdateGroup((Group)group, this);
			// A user that left the group loses its cached group list here; users now in
			// group.Users are handled by the later loop.
			foreach(IUser u in oldUsers)
			{
				CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USER_CACHE_KEY, u.ID.ToString(CultureInfo.CurrentCulture), USER_GROUPS_CACHE_KEY);
			}

			// The old children's parent lists and the old parents' child lists are removed, since
			// each was stored with this group in it.
			foreach(IGroup g in oldChildGroups)
			{
				CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", GROUP_CACHE_KEY, g.ID.ToString(CultureInfo.CurrentCulture), PARENT_GROUPS_CACHE_KEY);		
			}

			foreach(IGroup g in oldParentGroups)
			{
				CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", GROUP_CACHE_KEY, g.ID.ToString(CultureInfo.CurrentCulture), CHILD_GROUPS_CACHE_KEY);		
			}

			// The second set of loops walks the relations the group object carries now, so newly
			// added members, children and parents also lose their cached lists.
			foreach(IUser u in group.Users)
			{
				CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USER_CACHE_KEY, u.ID.ToString(CultureInfo.CurrentCulture), USER_GROUPS_CACHE_KEY);
			}

			foreach(IGroup g in group.Groups)
			{
				CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", GROUP_CACHE_KEY, g.ID.ToString(CultureInfo.CurrentCulture), PARENT_GROUPS_CACHE_KEY);
			}

			foreach(IGroup g in group.ParentGroups)
			{
				CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", GROUP_CACHE_KEY, g.ID.ToString(CultureInfo.CurrentCulture), CHILD_GROUPS_CACHE_KEY);
			}

			// As in AddGroup, the whole section branch is removed; then the group's own entry is
			// removed through the object overload.
			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SECTION_CACHE_KEY);

			CacheHandler.RemoveCachedObject(group);

			Group g1 = group as Group;
			if(g1 != null)
			{
				foreach(int siteId in g1.SiteAccessRights.Keys)
				{
					CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SITE_CACHE_KEY, siteId.ToString(CultureInfo.CurrentCulture), SITE_GROUPS_CACHE_KEY);
				}
			}
		}

		/// <param name="user"></param>
		public override void UpdateUser(IUser user)
		{
			// An update applies the same field rules as AddUser and also requires a stored ID, but
			// does not check that the user name is unique.
			if(user == null)
				throw new ArgumentNullException("user");

			if(user.ID < 1)
				throw new ArgumentException("The user object has not been commited to the database.", "user");

			if(user.GivenName == null) 
				throw new ArgumentNullException("user", "GivenName can not be null for a user");

			if(user.SurName == null) 
				throw new ArgumentNullException("user", "SurName can not be null for a user");

			if(user.EMail == null) 
				throw new ArgumentNullException("user", "EMail can not be null for a user");

			if(user.Culture == null) 
				throw new ArgumentNullException("user", "Culture can not be null for a user");

			if(user.UserName == null) 
				throw new ArgumentNullException("user", "UserName can not be null for a user");

			if(user.PasswordEncrypted == null) 
				throw new ArgumentNullException("user", "PassWord can not be null for a user");

			if(user.Alias == null) 
				throw new ArgumentNullException("user", "Alias can not be null for a user");

			if(user.BirthDate < new DateTime(1753, 1, 1, 0, 0, 0, 0))
				throw new ArgumentException("BirthDate can not be less than 1753-01-01", "user");

			if(!(user is User))
				throw new ArgumentException(String.Format("The user must inherit '{0}' for this operation to be successful.", typeof(User)), "user");

			SecurityFactory.UpdateUser((User)user, this);

			CacheHandler.RemoveCachedObject(user);

			User u = user as User;
			if(u != null)
			{
				// Each site in the user's SiteAccessRights has its site-user list removed, keyed
				// as in AddUser.
				foreach(int siteId in u.SiteAccessRights.Keys)
				{
					CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SITE_CACHE_KEY, siteId.ToString(CultureInfo.CurrentCulture), SITE_USERS_CACHE_KEY);
				}
			}
			User u1 = user as User;
			if(u1 != null)
			{
				// Only when GroupsChanged is set are the groups in user.Groups removed from the
				// cache; each entry must be a Group, or the cast throws InvalidCastException.
				if(u1.GroupsChanged)
				{
					foreach(IGroup group in user.Groups)
					{
						Group g = (Group)group;
						CacheHandler.RemoveCachedObject(g);
					}
				}
			}
		}

		/// <param name="module"></param>
		public override GroupCollection GetModuleGroups(string module)
		{
			// There is no null or empty check: the module string is used as given, both as the
			// delegate's first argument and as a key part between the literal segments "Module"
			// and "ModuleGroups".
			object[] parameters = new object[2];
			parameters[0] = module;
			parameters[1] = this;

			return (GroupCollection)CacheHandler.GetCachedObject(m_getModuleGroupsCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", "Module", module, "ModuleGroups", this.ProvidedGroupType.ToString());
		}

		/// <param name="module"></param>
		public override UserCollection GetModuleUsers(string module)
		{
			// The user counterpart is keyed the same way, ending in "ModuleUsers" and the user
			// type name.
			object[] parameters = new object[2];
			parameters[0] = module;
			parameters[1] = this;

			return (UserCollection)CacheHandler.GetCachedObject(m_getModuleUsersCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", "Module", module, "ModuleUsers", this.ProvidedUserType.ToString());
		}

		/// <param name="site"></param>
		/// <returns></returns>
		public override GroupCollection GetSiteGroups(LormeVexServer.Common.ISite site)
		{
			// A null site throws and an unstored site gets an empty collection. The "Site", ID,
			// "SiteGroups" path is what AddGroup, RemoveGroup and UpdateGroup remove for each site
			// in a group's SiteAccessRights.
			if(site == null)
				throw new ArgumentNullException("site");

			if(site.ID < 1)
				return new GroupCollection();

			object[] parameters = new object[2];
			parameters[0] = site;
			parameters[1] = this;

			return (GroupCollection)CacheHandler.GetCachedObject(m_getSiteGroupsCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", SITE_CACHE_KEY, site.ID.ToString(CultureInfo.CurrentCulture), SITE_GROUPS_CACHE_KEY, this.ProvidedGroupType.ToString());
		}

		/// <param name="site"></param>
		/// <returns></returns>
		public override UserCollection GetSiteUsers(LormeVexServer.Common.ISite site)
		{
			// The "Site", ID, "SiteUsers" path is what AddUser, RemoveUser and UpdateUser remove
			// for each site in a user's SiteAccessRights.
			if(site == null)
				throw new ArgumentNullException("site");

			if(site.ID < 1)
				return new UserCollection();

			object[] parameters = new object[2];
			parameters[0] = site;
			parameters[1] = this;

			return (UserCollection)CacheHandler.GetCachedObject(m_getSiteUsersCacheObjectDelegate, parameters, "LormeVexServer.Common.Security", SITE_CACHE_KEY, site.ID.ToString(CultureInfo.CurrentCulture), SITE_USERS_CACHE_KEY, this.ProvidedUserType.ToString());
		}

		/// <param name="searchFor"></param>
		/// <returns></returns>
		public override GroupCollection FindGroups(string searchFor)
		{
			// Searches are not cached here: each call goes to SecurityFactory with the search text
			// as given.
			return SecurityFactory.FindGroups(searchFor, this);
		}

		/// <param name="searchFor"></param>
		/// <returns></returns>
		public override UserCollection FindUsers(string searchFor)
		{
			return SecurityFactory.FindUsers(searchFor, this);
		}

		public override GroupCollection GetAdministrativeAccessRightGroups(int sectionId)
		{
			// sectionId has no range check; any integer, including 0 or a negative value, becomes
			// a key part under "Section", which AddGroup and UpdateGroup remove as a whole.
			object[] parameters = new object[2];
			parameters[0] = sectionId;
			parameters[1] = this;

			return (GroupCollection)CacheHandler.GetCachedObject(m_getAdministrativeAccessRightsGroupsObjectDelegate, parameters, "LormeVexServer.Common.Security", SECTION_CACHE_KEY, sectionId.ToString(CultureInfo.CurrentCulture), ADMIN_GROUPS_CACHE_KEY, this.ProvidedGroupType.ToString());
		}

		public override UserCollection GetAdministrativeAccessRightUsers(int sectionId)
		{
			object[] parameters = new object[2];
			parameters[0] = sectionId;
			parameters[1] = this;

			return (UserCollection)CacheHandler.GetCachedObject(m_getAdministrativeAccessRightsUsersObjectDelegate, parameters, "LormeVexServer.Common.Security", SECTION_CACHE_KEY, sectionId.ToString(CultureInfo.CurrentCulture), ADMIN_USERS_CACHE_KEY, this.ProvidedUserType.ToString());
		}

		/// <param name="section"></param>
		/// <param name="group"></param>
		public override void RemoveGroupAdministrativeAccessRights(int section, IGroup group)
		{
			// The type test also rejects null, which therefore throws ArgumentException rather
			// than ArgumentNullException. Afterwards the section's admin-group list and the
			// group's whole ID branch are removed.
			if(!(group is Group))
				throw new ArgumentException(String.Format("The group must inherit '{0}' for this operation to be successful.", typeof(Group)), "group");

			SecurityFactory.RemoveGroupAdministrativeAccessRights(section, (Group)group);

			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SECTION_CACHE_KEY, section.ToString(CultureInfo.CurrentCulture), ADMIN_GROUPS_CACHE_KEY);

			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", GROUP_CACHE_KEY, group.ID.ToString(CultureInfo.CurrentCulture));
		}

		/// <param name="section"></param>
		/// <param name="user"></param>
		public override void RemoveUserAdministrativeAccessRights(int section, IUser user)
		{
			// As with groups, null fails the type test, and afterwards the section's admin-user
			// list and the user's whole ID branch are removed.
			if(!(user is User))
				throw new ArgumentException(String.Format("The user must inherit '{0}' for this operation to be successful.", typeof(User)), "user");

			SecurityFactory.RemoveUserAdministrativeAccessRights(section, (User)user);

			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", SECTION_CACHE_KEY, section.ToString(CultureInfo.CurrentCulture), ADMIN_USERS_CACHE_KEY);

			CacheHandler.RemoveCachedObject("LormeVexServer.Common.Security", USER_CACHE_KEY, user.ID.ToString(CultureInfo.CurrentCulture));
		}
		#endregion

		#region Internal Members

		/// <param name="group"></param>
		/// <param name="groupId"></param>
		/// <returns></returns>
		internal Group BaseAddGroup(Group group, int groupId)
		{
			// These internal wrappers reach the base class implementations that this class
			// overrides, so calls through them skip the checks and cache removals of the public
			// overrides. BaseAddGroup passes groupId along to the base AddGroup.
			return (Group)base.AddGroup(group, groupId);
		}

		/// <param name="group"></param>
		internal void BaseRemoveGroup(Group group)
		{
			base.RemoveGroup(group);
		}

		/// <param name="user"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		internal User BaseAddUser(User user, int userId)
		{
			return (User)base.AddUser(user, userId);
		}

		/// <param name="user"></param>
		/// <param name="permanent"></param>
		internal void BaseRemoveUser(User user, bool permanent)
		{
			base.RemoveUser(user, permanent);
		}

		/// <param name="group"></param>
		internal void BaseUpdateGroup(Group group)
		{
			base.UpdateGroup(group);
		}

		/// <param name="user"></param>
		internal void BaseUpdateUser(User user)
		{
			base.UpdateUser(user);
		}
		#endregion

		#region Security event handlers

		private void SecurityHandler_RestoredUser(ISecurityHandler sender, IRestoreUserEventArgs args)
		{
		}

		private void SecurityHandler_RemovedUser(ISecurityHandler sender, IRemoveUserEventArgs args)
		{
			// Only permanent removals of a concrete User are forwarded; after a soft removal,
			// SecurityFactory.RemovedUser is not called.
			if((args.User is User) && args.PermanentRemove)
				SecurityFactory.RemovedUser((User)args.User);
		}

		private void SecurityHandler_ChangedUserPassword(ISecurityHandler sender, IChangeUserPasswordEventArgs args)
		{
		}

		private void SecurityHandler_CreatedGroup(ISecurityHandler sender, ICreateGroupEventArgs args)
		{
			// Group events are forwarded only for this assembly's Group type; for any other IGroup
			// the handler does nothing.
			if(args.Group is Group)
				SecurityFactory.CreatedGroup((Group)args.Group);
		}

		private void SecurityHandler_UpdatedGroup(ISecurityHandler sender, IUpdateGroupEventArgs args)
		{
			if(args.Group is Group)
				SecurityFactory.UpdatedGroup((Group)args.Group);
		}

		private void SecurityHandler_RemovedGroup(ISecurityHandler sender, IRemoveGroupEventArgs args)
		{
			if(args.Group is Group)
				SecurityFactory.RemovedGroup((Group)args.Group);
		}
		#endregion

		#region User Self Registration Public Members

		/// <param name="activationGuid"></param>
		/// <returns></returns>
		public override IUser ActivateUser(Guid activationGuid)
		{
			// Activation and the other self-registration calls go straight to SecurityFactory and
			// remove no cache entries in this class.
			return SecurityFactory.ActivateUser(activationGuid);
		}

		private const string LATEST_ACTIVATED_USERS_CACHE_KEY = "LatestActivatedUsers";
		/// <summary>
		/// This delegate is bound once like those at the top, but it takes only the count, with no
		/// handler argument.
		/// </summary>
		private static readonly GetLatestActivatedUsersCacheObjectDelegate m_getLatestActivatedUsersDelegate = new GetLatestActivatedUsersCacheObjectDelegate(SecurityFactory.GetLatestActivatedUsers);

		/// <param name="count"></param>
		/// <returns></returns>
		public override UserCollection GetLatestActivatedUsers(int count)
		{
			object[] parameters = new object[1];
			parameters[0] = count;

			// This key has no "LormeVexServer.Common.Security" prefix, so clearing that branch does not
			// touch it. Each count has its own entry, for example "LatestActivatedUsers" and "10".
			return (UserCollection)CacheHandler
				.GetCachedObject(m_getLatestActivatedUsersDelegate, parameters, LATEST_ACTIVATED_USERS_CACHE_KEY, count.ToString());
		}

		/// <param name="user"></param>
		/// <returns></returns>
		public override Guid AddUserToActivate(IUser user)
		{
			return SecurityFactory.AddUserToActivate(user);
		}

		/// <param name="activationGuid"></param>
		/// <returns></returns>
		public override IUser GetUserToActivate(Guid activationGuid)
		{
			return SecurityFactory.GetUserToActivate(activationGuid);
		}

		/// <param name="activationGuid"></param>
		public override void RemoveUserToActivate(Guid activationGuid)
		{
			SecurityFactory.RemoveUserToActivate(activationGuid);
		}

		/// <param name="userName"></param>
		/// <returns></returns>
		public override IUser GetUserToActivateByUserName(string userName)
		{
			// SecurityValidator checks the user name before SecurityFactory is asked.
			SecurityValidator.ValidateGetUserToActivateByUserName(userName, "userName");

			return SecurityFactory.GetUserToActivateByUserName(userName);
		}
		#endregion

		#region Cache delegates classes
		/// <summary>
		/// Each delegate type mirrors a SecurityFactory method signature, and the object arrays
		/// built by the read methods list their values in these parameter orders.
		/// </summary>
		internal delegate int GetUserCountDelegate();  

		/// <param name="groupId"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate Group GetGroupCacheObjectDelegate(int groupId, SecurityHandler securityHandler);

		/// <param name="name"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate Group GetGroupByNameCacheObjectDelegate(string name, SecurityHandler securityHandler);
		
		/// <param name="userId"></param>
		/// <param name="loadAll"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate User GetUserCacheObjectDelegate(int userId, bool loadAll, SecurityHandler securityHandler);

		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate GroupCollection GetGroupsCacheObjectDelegate(SecurityHandler securityHandler);

		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate UserCollection GetUsersCacheObjectDelegate(SecurityHandler securityHandler);

		/// <param name="group"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate UserCollection GetGroupUsersCacheObjectDelegate(Group group, SecurityHandler securityHandler);

		/// <param name="user"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate GroupCollection GetUserGroupsCacheObjectDelegate(User user, SecurityHandler securityHandler);

		/// <param name="group"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate GroupCollection GetParentGroupsCacheObjectDelegate(Group group, SecurityHandler securityHandler);

		/// <param name="group"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate GroupCollection GetChildGroupsCacheObjectDelegate(Group group, SecurityHandler securityHandler);

		/// <param name="module"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate GroupCollection GetModuleGroupsCacheObjectDelegate(string module, SecurityHandler securityHandler);

		/// <param name="module"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate UserCollection GetModuleUsersCacheObjectDelegate(string module, SecurityHandler securityHandler);

		/// <param name="site"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate GroupCollection GetSiteGroupsCacheObjectDelegate(LormeVexServer.Common.ISite site, SecurityHandler securityHandler);

		/// <param name="site"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate UserCollection GetSiteUsersCacheObjectDelegate(LormeVexServer.Common.ISite site, SecurityHandler securityHandler);

		/// <param name="searchFor"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate GroupCollection FindGroupsCacheObjectDelegate(string searchFor, SecurityHandler securityHandler);

		/// <param name="searchFor"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate UserCollection FindUsersCacheObjectDelegate(string searchFor, SecurityHandler securityHandler);

		/// <param name="sectionId"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate GroupCollection GetAdministrativeAccessRightsGroupsObjectDelegate(int sectionId, SecurityHandler securityHandler);

		/// <param name="sectionId"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate UserCollection GetAdministrativeAccessRightsUsersObjectDelegate(int sectionId, SecurityHandler securityHandler);

		/// <param name="userName"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate User GetUserByUserNameCacheObjectDelegate(string userName, SecurityHandler securityHandler);

		/// <param name="email"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate UserCollection GetUsersByEMailCacheObjectDelegate(string email, SecurityHandler securityHandler);

		/// <param name="alias"></param>
		/// <param name="securityHandler"></param>
		/// <returns></returns>
		internal delegate UserCollection GetUsersByAliasCacheObjectDelegate(string alias, SecurityHandler securityHandler);

		/// <param name="id"></param>
		/// <returns></returns>
		internal delegate bool UserExistCacheObjectDelegate(int id);

		/// <param name="count"></param>
		/// <returns></returns>
		internal delegate UserCollection GetLatestActivatedUsersCacheObjectDelegate(int count);
		#endregion
	}
}
