namespace LormeVexServer.Common.Security.Internal.Data
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.Web;

	using LormeVexServer.Common.Cache;
	using LormeVexServer.Common.Data;
	using LormeVexServer.Common.Exceptions;

	/// <summary>
	/// Database access for users, groups and users waiting for activation.
	/// </summary>
	public class SecurityFactory : FrameworkFactoryBase
	{
		/// <summary>
		/// Authenticates the user.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="passWord">The pass word.</param>
		/// <param name="user">The user.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static bool AuthenticateUser(string userName, string passWord, out IUser user, SecurityHandler securityHandler)
		{
			// Lookup goes through the security handler rather than the database directly, so a
			// removed user can still come back here and has to be filtered out below.
			user = securityHandler.GetUserByUserName(userName);

			// All three checks must pass. A removed account is refused even with the right
			// password, and the password is only checked once a user is found.
			if (user != null && ! user.Removed && user.PasswordProvider.ValidatePassword(user.PasswordEncrypted, passWord))
			{
				return true;
			}
			else
			{
				// The out value is cleared on every failure, so a caller that ignores the return
				// value still never holds a user who did not sign in.
				user = null;
				return false;
			}
		}

		/// <summary>
		/// Gets a count of total number of users.
		/// </summary>
		/// <returns>Number of total users</returns>
		internal static int GetUserCount()
		{
			return(Convert.ToInt32(DatabaseHandler.GetScalar("spLormeVexServerCommonGetUserCount")));
		}

		/// <summary>
		/// Gets the user by user name.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static User GetUserByUserName(string userName, SecurityHandler securityHandler)
		{
			// Convert.ToInt32 turns a DBNull result into 0, so an unknown user name ends up as 0
			// here and not as an exception.
			int userId = Convert.ToInt32(DatabaseHandler.GetScalar("spLormeVexServerCommonGetUserByUserName", userName));

			// Only positive ids count as found; 0 or a negative value returns null. The full user
			// is then loaded through the handler, not from this reader.
			if (userId > 0)
			{
				return((User) securityHandler.GetUser(userId));
			}

			return null;
		}

		/// <summary>
		/// Gets the users by email.
		/// </summary>
		/// <param name="email">The email.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static UserCollection GetUsersByEMail(string email, SecurityHandler securityHandler)
		{
			UserCollection userCollection=new UserCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetUserByEMail", email))
			{
				while (dataReader.Read())
				{
					User user = (User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser( securityHandler.ProvidedUserType, dataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Gets the users by alias.
		/// </summary>
		/// <param name="alias">The alias.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static UserCollection GetUsersByAlias(string alias, SecurityHandler securityHandler)
		{
			var userCollection=new UserCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetUsersByAlias", alias))
			{
				while (dataReader.Read())
				{
					var user = (User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser( securityHandler.ProvidedUserType, dataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Gets the group.
		/// </summary>
		/// <param name="groupId">The group id.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static Group GetGroup(int groupId, SecurityHandler securityHandler)
		{
			Group group=null;

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetGroup", groupId))
			{
				if (dataReader.Read())
				{
					group=(Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
				}
			}

			return group;
		}

		/// <summary>
		/// Gets the group by name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static Group GetGroupByName(string name, SecurityHandler securityHandler)
		{
			Group group=null;

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetGroupByName", name))
			{
				if (dataReader.Read())
				{
					group=(Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
				}
			}

			return group;
		}

		/// <summary>
		/// Gets the user.
		/// </summary>
		/// <param name="userId">The user id.</param>
		/// <param name="loadAll">if set to <c>true</c> [load all].</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static User GetUser(int userId, bool loadAll, SecurityHandler securityHandler)
		{
			// Without loadAll, only existence is checked and a user shell holding just the id is
			// returned. Its other fields are not read from the database here.
			if ( ! loadAll)
			{
				if (! UserExist(userId))
				{
					return null;
				}

				// This needs the provided user type to have a non-public instance constructor
				// taking a single id argument; otherwise Activator throws.
				return((User) Activator.CreateInstance(securityHandler.ProvidedUserType, (BindingFlags.NonPublic | BindingFlags.CreateInstance | BindingFlags.Instance), null, new object[1]
				                                                                                                                           	{
				                                                                                                                           		userId
				                                                                                                                           	}, null));
			}

			User user=null;

			// With loadAll, the whole row is read and the user is built from it; no row gives
			// null.
			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetUser", userId))
			{
				if (dataReader.Read())
				{
					user=(User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser( securityHandler.ProvidedUserType, dataReader);
				}
			}

			return user;
		}

		/// <summary>
		/// Gets the groups.
		/// </summary>
		/// <param name="securityHandler">The security handler.</param>
		internal static GroupCollection GetGroups(SecurityHandler securityHandler)
		{
			GroupCollection groupCollection=new GroupCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetGroups"))
			{
				while(dataReader.Read())
				{
					Group group = (Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
					groupCollection.Add(group);
				}
				return groupCollection;
			}
		}

		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <param name="securityHandler">The security handler.</param>
		internal static UserCollection GetUsers(SecurityHandler securityHandler)
		{
			UserCollection userCollection=new UserCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetUsers"))
			{
				while(dataReader.Read())
				{
					User user = (User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Gets the group users.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static UserCollection GetGroupUsers(Group group, SecurityHandler securityHandler)
		{
			UserCollection userCollection=new UserCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetGroupUsers", group.ID))
			{
				while(dataReader.Read())
				{
					User user = (User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Gets the user groups.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static GroupCollection GetUserGroups(User user, SecurityHandler securityHandler)
		{
			GroupCollection groupCollection=new GroupCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetUserGroups", user.ID))
			{
				while(dataReader.Read())
				{
					Group group = (Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Gets the parent groups.
		/// </summary>
		/// <param name="childGroup">The child group.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static GroupCollection GetParentGroups(Group childGroup, SecurityHandler securityHandler)
		{
			GroupCollection groupCollection=new GroupCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetParentGroups", childGroup.ID))
			{
				while(dataReader.Read())
				{
					Group group = (Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Gets the child groups.
		/// </summary>
		/// <param name="parentGroup">The parent group.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static GroupCollection GetChildGroups(Group parentGroup, SecurityHandler securityHandler)
		{
			GroupCollection groupCollection=new GroupCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetChildGroups", parentGroup.ID))
			{
				while(dataReader.Read())
				{
					Group group = (Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Gets the module groups.
		/// </summary>
		/// <param name="module">The module.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static GroupCollection GetModuleGroups(string module, SecurityHandler securityHandler)
		{
			GroupCollection groupCollection=new GroupCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetModuleGroups", module))
			{
				while(dataReader.Read())
				{
					Group group = (Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Gets the module users.
		/// </summary>
		/// <param name="module">The module.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static UserCollection GetModuleUsers(string module, SecurityHandler securityHandler)
		{
			UserCollection userCollection=new UserCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetModuleUsers", module))
			{
				while(dataReader.Read())
				{
					User user = (User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Gets the site groups.
		/// </summary>
		/// <param name="site">The site.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static GroupCollection GetSiteGroups(ISite site, SecurityHandler securityHandler)
		{
			GroupCollection groupCollection=new GroupCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetSiteGroups", site.ID))
			{
				while(dataReader.Read())
				{
					Group group = (Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Gets the site users.
		/// </summary>
		/// <param name="site">The site.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static UserCollection GetSiteUsers(ISite site, SecurityHandler securityHandler)
		{
			UserCollection userCollection=new UserCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetSiteUsers", site.ID))
			{
				while(dataReader.Read())
				{
					User user = (User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Finds the groups.
		/// </summary>
		/// <param name="searchFor">The search for.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static GroupCollection FindGroups(string searchFor, SecurityHandler securityHandler)
		{
			GroupCollection groupCollection=new GroupCollection();

			// The wildcard is appended, so this is a prefix match: "ann" finds "anna" and
			// "annika". An empty search string becomes "%" and matches every group.
			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonFindGroup", searchFor + "%"))
			{
				while(dataReader.Read())
				{
					Group group = (Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Finds the users.
		/// </summary>
		/// <param name="searchFor">The search for.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static UserCollection FindUsers(string searchFor, SecurityHandler securityHandler)
		{
			UserCollection userCollection=new UserCollection();

			// Same prefix match as FindGroups; an empty string returns every user the procedure
			// allows.
			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonFindUser", searchFor + "%"))
			{
				while(dataReader.Read())
				{
					User user = (User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Gets the administrative access right groups.
		/// </summary>
		/// <param name="sectionId">The section id.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static GroupCollection GetAdministrativeAccessRightGroups(int sectionId, SecurityHandler securityHandler)
		{
			GroupCollection groupCollection=new GroupCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetAdministrativeAccessRightGroups", sectionId))
			{
				while(dataReader.Read())
				{
					Group group = (Group) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructGroup(securityHandler.ProvidedGroupType, dataReader);
					groupCollection.Add(group);
				}
			}

			return groupCollection;
		}

		/// <summary>
		/// Gets the administrative access right users.
		/// </summary>
		/// <param name="sectionId">The section id.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static UserCollection GetAdministrativeAccessRightUsers(int sectionId, SecurityHandler securityHandler)
		{
			UserCollection userCollection=new UserCollection();

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetAdministrativeAccessRightUsers", sectionId))
			{
				while(dataReader.Read())
				{
					User user = (User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser(securityHandler.ProvidedUserType, dataReader);
					userCollection.Add(user);
				}
			}

			return userCollection;
		}

		/// <summary>
		/// Adds the group.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static Group AddGroup(Group group, SecurityHandler securityHandler)
		{
			// Commit and rollback below run only when no transaction was open on entry. An outer
			// transaction stays in charge of its own commit.
			bool inTransaction = DatabaseHandler.InTransaction;

			try
			{
				// The new id has to exist before any membership rows, because every link below
				// refers to it.
				var id = Convert.ToInt32(DatabaseHandler.GetScalar(true, "spLormeVexServerCommonAddGroup", group.Name));
        
				foreach (IGroup igroup in group.ParentGroups)
				{
					var parentgroup = (Group) igroup;
					// Argument order is parent id then child id, so here the new group is the
					// child.
					DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonAddChildGroup", parentgroup.ID, id);
				}
        
				foreach (IGroup igroup in group.Groups)
				{
					var childgroup = (Group) igroup;
					// Here the new group is the parent, the reverse of the loop above.
					DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonAddChildGroup", id, childgroup.ID);
				}
        
				foreach (IUser iuser in group.Users)
				{
					var user = (User) iuser;
					DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonAddGroupUsers", id, user.ID);
				}

				// The handler receives the database id at this point; the create event after it
				// sees the group with that id.
				group = securityHandler.BaseAddGroup(group, id);

				// The event is raised before commit, so an exception from a listener rolls back
				// the new group and its links.
				securityHandler.OnCreateGroup(new CreateGroupEventArgs(group));

				if(!inTransaction)
					DatabaseHandler.Commit();

				// The returned group is fetched again through the default security handler instead
				// of returning the instance passed in.
				return((Group) LormeVexServer.Common.Settings.DefaultSecurity.GetGroup(group.ID));
			}
			catch
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Adds the user.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static User AddUser(User user, SecurityHandler securityHandler)
		{
			bool inTransaction = DatabaseHandler.InTransaction;

			try
			{
        // The culture name and password provider type name are stored as strings, so Culture and
        // PasswordProvider must not be null.
        int id = Convert.ToInt32(DatabaseHandler.GetScalar(true, "spLormeVexServerCommonAddUser", user.GivenName, user.SurName, user.BirthDate, user.EMail, user.Culture.Name, user.UserName, user.PasswordEncrypted, user.PasswordProvider.TypeName, user.Alias));

				// Memberships are written with the new id, after the insert that produced it.
				foreach (IGroup igroup in user.Groups)
				{
					var group = (Group) igroup;
					DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonAddGroupUsers", group.ID, id);
				}
        
				user = securityHandler.BaseAddUser(user, id);

				// As with groups, a failing create listener rolls back the insert when this method
				// owns the transaction.
				securityHandler.OnCreateUser(new CreateUserEventArgs(user));

				if(!inTransaction)
					DatabaseHandler.Commit();

				// The caller gets a freshly loaded user for the new id, not the object that was
				// passed in.
				return((User) securityHandler.GetUser(id));
			}
			catch
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Removes the group.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static void RemoveGroup(Group group, SecurityHandler securityHandler)
		{
			bool inTransaction = DatabaseHandler.InTransaction;

			try
			{
				if(!inTransaction)
					DatabaseHandler.BeginTransaction();

				// The remove event runs inside the transaction and before any delete, so listeners
				// still see the group and its links, and a listener exception undoes everything.
				securityHandler.OnRemoveGroup(new RemoveGroupEventArgs(group));

				// The group row and all its parent, child and user links are deleted together, so
				// no link is left pointing at a missing group.
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveGroup", group.ID);
			  DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveParentGroups", group.ID);
        DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveChildGroups", group.ID);
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveGroupUsers", group.ID);

				securityHandler.BaseRemoveGroup(group);

				if(!inTransaction)
					DatabaseHandler.Commit();
			}
			catch
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Removes the user.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="permanent">if set to <c>true</c> [permanent].</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static void RemoveUser(User user, bool permanent, SecurityHandler securityHandler)
		{
			bool inTransaction = DatabaseHandler.InTransaction;

			try
			{
				if(!inTransaction)
					DatabaseHandler.BeginTransaction();

				// The event carries the permanent flag, so listeners can tell a soft removal from
				// a permanent one.
				securityHandler.OnRemoveUser(new RemoveUserEventArgs(user, permanent));

				securityHandler.BaseRemoveUser(user, permanent);

				// The permanent flag is passed on to the procedure; only for a permanent removal
				// are the group memberships deleted as well.
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveUser", user.ID, permanent);

				if (permanent)
				{
					DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveUserGroups", user.ID);
				}

				if(!inTransaction)
					DatabaseHandler.Commit();
			}
			catch
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Updates the group.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static void UpdateGroup(Group group, SecurityHandler securityHandler)
		{
			bool inTransaction = DatabaseHandler.InTransaction;

			try
			{
				if(!inTransaction)
					DatabaseHandler.BeginTransaction();

				// The change flags are read before any writes, so later steps cannot change which
				// collections get rewritten.
				bool usersChanged = group.UsersChanged;
        bool groupsChanged = group.GroupsChanged;
        bool parentGroupsChanged = group.ParentGroupsChanged;
				
        if (usersChanged)
				{
					// Memberships are replaced wholesale: every existing link is deleted, then the
					// current collection is written back. An empty collection therefore leaves the
					// group with no users.
					DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveGroupUsers", group.ID);
					foreach (IUser iuser in group.Users)
					{
						var user = (User) iuser;
						DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonAddGroupUsers", group.ID, user.ID);
					}
				}

        if (parentGroupsChanged)
        {
          // Same replace-all for parent links; the pair order (parent, this group) matches the one
          // used in AddGroup.
          DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveParentGroups", group.ID);
          foreach (IGroup igroup in group.ParentGroups)
          {
            var parentGroup = (Group) igroup;
            DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonAddChildGroup", parentGroup.ID, group.ID);
          }
        }

        if (groupsChanged)
        {
          // Same replace-all for child links, with this group as the parent.
          DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveChildGroups", group.ID);
          foreach (IGroup igroup in group.Groups)
          {
            var childGroup = (Group) igroup;
            DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonAddChildGroup", group.ID, childGroup.ID);
          }
        }

				// The name is written after the link rewrites. All of them share one transaction,
				// so a failure in any step rolls back the lot.
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonUpdateGroup", group.ID, group.Name);

				securityHandler.BaseUpdateGroup(group);

				securityHandler.OnUpdateGroup(new UpdateGroupEventArgs(group));

				if(!inTransaction)
					DatabaseHandler.Commit();
			}
			catch
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Updates the user.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="securityHandler">The security handler.</param>
		internal static void UpdateUser(User user, SecurityHandler securityHandler)
		{
			bool inTransaction = DatabaseHandler.InTransaction;

			// The stored state is loaded before anything is written. It is the only way to tell
			// below whether this update restores a removed user.
			User oldUser = GetUser(user.ID, true, securityHandler);

			try
			{
				// The group collection is taken before the update call, and that copy is what gets
				// written back.
				GroupCollection userGroups = user.Groups;

				// The removed flag is part of the update, so setting Removed to false on a loaded
				// user is what restores it.
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonUpdateUser", (int) user.ID, user.GivenName, user.SurName, user.EMail, user.BirthDate, user.Culture.Name,
        user.UserName, user.PasswordEncrypted, user.PasswordProvider.TypeName, user.Removed, user.Alias);

				bool groupsChanged = user.GroupsChanged;
				if (groupsChanged)
				{
					// Groups are replaced wholesale only when marked changed; otherwise the
					// membership rows are left untouched.
					DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveUserGroups", user.ID);

					foreach (IGroup igroup in userGroups)
					{
					    var group = (Group)igroup;
					    DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonAddGroupUsers", group.ID, user.ID);
					}
				}

				securityHandler.BaseUpdateUser(user);

				securityHandler.OnUpdateUser(new UpdateUserEventArgs(user));

				// The restore event fires only on a move from removed to not removed, compared
				// against the state loaded before the write.
				if (oldUser.Removed && ! user.Removed)
				{
					securityHandler.OnRestoreUser(new RestoreUserEventArgs(user));
				}

				// The password event fires only when the old and new values differ, after the main
				// update event.
				if (user.PasswordOld != user.PasswordNew)
				{
					securityHandler.OnChangeUserPassword(new ChangeUserPasswordEventArgs(user, user.PasswordOld, user.PasswordNew));
				}

				if(!inTransaction)
					DatabaseHandler.Commit();
			}
			catch
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Removes the group administrative access rights.
		/// </summary>
		/// <param name="section">The section.</param>
		/// <param name="group">The group.</param>
		internal static void RemoveGroupAdministrativeAccessRights(int section, Group group)
		{
			bool inTransaction = DatabaseHandler.InTransaction;

			try
			{
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveGroupAdministrativeAccessRightSection", section, group.ID);

				if(!inTransaction)
					DatabaseHandler.Commit();
			}
			catch
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
		}

		/// <summary>
		/// Removes the user administrative access rights.
		/// </summary>
		/// <param name="section">The section.</param>
		/// <param name="user">The user.</param>
		internal static void RemoveUserAdministrativeAccessRights(int section, User user)
		{
			bool inTransaction = DatabaseHandler.InTransaction;

			try
			{
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveUserAdministrativeAccessRightSection", section, user.ID);

				if(!inTransaction)
					DatabaseHandler.Commit();
			}
			catch(Exception ex)
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw ex;
			}
		}

		/// <summary>
		/// Checks whether the user exists.
		/// </summary>
		/// <param name="id">The id.</param>
		internal static bool UserExist(int id)
		{
			// No row from the procedure means the user does not exist.
			bool retVal = false;

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetUserExist", id))
			{
				if (dataReader.Read())
				{
					retVal = dataReader.GetBoolean(0);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Updates the cache for a created user.
		/// </summary>
		/// <param name="user">The user.</param>
		internal static void CreatedUser(User user)
		{
			// A created user is cached under its id.
			UpdateEntity(user, user.ID);

			// Creating from a pending user also deletes its activation row, so the same activation
			// guid cannot create a second account.
			if (user is PendingUser)
			{
				RemoveUserToActivate(((PendingUser) user).ActivationGuid);
			}
		}

		/// <summary>
		/// Updates the cache for an updated user.
		/// </summary>
		/// <param name="user">The user.</param>
		internal static void UpdatedUser(User user)
		{
			UpdateEntity(user);
		}

		/// <summary>
		/// Updates the cache for a removed user.
		/// </summary>
		/// <param name="user">The user.</param>
		internal static void RemovedUser(User user)
		{
			RemoveEntity(user);
		}

		/// <summary>
		/// Updates the cache for an updated group.
		/// </summary>
		/// <param name="group">The group.</param>
		internal static void UpdatedGroup(Group @group)
		{
			UpdateEntity(@group);
		}

		/// <summary>
		/// Updates the cache for a created group.
		/// </summary>
		/// <param name="group">The group.</param>
		internal static void CreatedGroup(Group @group)
		{
			UpdateEntity(@group, group.ID);
		}

		/// <summary>
		/// Updates the cache for a removed group.
		/// </summary>
		/// <param name="group">The group.</param>
		internal static void RemovedGroup(Group @group)
		{
			RemoveEntity(@group);
		}

		#region PendingUser

		/// <summary>
		/// Activates the pending user.
		/// </summary>
		/// <param name="activationGuid">The activation guid.</param>
		internal static IUser ActivateUser(Guid activationGuid)
		{
			bool inTransaction = DatabaseHandler.InTransaction;
			int userId = -1;

			try
			{
				PendingUser pendingUser = (PendingUser) LormeVexServer.Common.Settings.DefaultSecurity.GetUserToActivate(activationGuid);
				if (pendingUser == null)
					return null;
				pendingUser.LoadEntityData();//Load rest of user data.
				
				// The procedure returns the new user id. A value below 1 means nothing was
				// activated; that case is committed and returns null.
				userId = (int) DatabaseHandler.GetScalar(true, "spLormeVexServerCommonActivateUser", activationGuid);

				if (userId < 1)
				{
					if(!inTransaction)
						DatabaseHandler.Commit();
          
					return null;
				}

        // The pending user takes over the real id before the create event, so listeners see the
        // activated id.
        pendingUser.SetID(userId);

				// Listeners get a clone, so changes they make do not reach the pending instance.
				LormeVexServer.Common.Settings.DefaultSecurity.OnCreateUser(new CreateUserEventArgs((IUser) pendingUser.Clone()));
				
				if (!inTransaction)
					DatabaseHandler.Commit();
			}
			catch(Exception)
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
			// The activated user is loaded again by id, after the commit, and outside the try
			// block.
			return LormeVexServer.Common.Settings.DefaultSecurity.GetUser(userId);
		}

		public static UserCollection GetLatestActivatedUsers(int count)
		{
			var users = new UserCollection();
				using (DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetLatestActivatedUsers", count))
				{
					while (dataReader.Read())
					{
					// The first column is read as a user id and loaded through the default
					// handler. Ids that yield no user are skipped, so the result can hold fewer
					// than count users.
					var user = (User) LormeVexServer.Common.Settings.DefaultSecurity.GetUser(dataReader.GetInt32(0));
						if (user != null)
							users.Add(user);
					}
				}
				return users;
		}

		/// <summary>
		/// Adds the user to activate.
		/// </summary>
		/// <param name="user">The user.</param>
		internal static Guid AddUserToActivate(IUser user)
		{
			bool inTransaction = DatabaseHandler.InTransaction;
			Guid activationGuid= Guid.Empty;
			try
			{

				// The procedure creates the pending row and returns its activation guid, which the
				// caller needs to activate the account later.
				activationGuid= (Guid)DatabaseHandler.GetScalar(true, "spLormeVexServerCommonAddUserToActivate", user.GivenName, user.SurName, user.BirthDate,
				user.EMail, user.Culture.Name, user.UserName, user.PasswordEncrypted, user.PasswordProvider.TypeName, user.Alias);

				// The pending row is read back to get its id, and the entity is cached under that
				// id.
				IUser userToActivate = GetUserToActivate( activationGuid);
			    UpdateEntity((IFrameworkEntity)user, userToActivate.ID);

			    if (!inTransaction)
					DatabaseHandler.Commit();
			}
			catch(Exception)
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				throw;
			}
			return activationGuid;
		}

		/// <summary>
		/// Gets the user to activate.
		/// </summary>
		/// <param name="activationGuid">The activation guid.</param>
		internal static User GetUserToActivate(Guid activationGuid)
		{
			User user=null;

			using(DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetUserToActivate", activationGuid))
			{
				if (dataReader.Read())
				{
					// Pending users are always built as PendingUser, whatever user type the
					// handler provides.
					user=(User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser(typeof(PendingUser), dataReader);
				}
			}

			return user;
		}

		/// <summary>
		/// Removes the user to activate.
		/// </summary>
		/// <param name="activationGuid">The activation guid.</param>
		internal static void RemoveUserToActivate(Guid activationGuid)
		{
			bool inTransaction = DatabaseHandler.InTransaction;

			try
			{
				DatabaseHandler.ExecuteNonQuery(true, "spLormeVexServerCommonRemoveUserToActivate", activationGuid);

				if(!inTransaction)
					DatabaseHandler.Commit();
			}
			catch(Exception exception)
			{
				if(!inTransaction)
					DatabaseHandler.Rollback();

				// Any failure is rethrown as a FrameworkException, with the original exception
				// kept as the inner exception.
				throw new FrameworkException("Unable to remove activation user", exception);
			}
		}

		/// <summary>
		/// Gets the user to activate by user name.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		internal static User GetUserToActivateByUserName(string userName)
		{
			// A null name is refused up front, before any database call.
			if (userName == null) throw new ArgumentNullException("userName", "UserName cannot be null.");

			User user=null;

			using (DbDataReader dataReader = DatabaseHandler.GetReader("spLormeVexServerCommonGetUserToActivateByUserName", userName))
			{
				if (dataReader.Read())
				{
					user=(User) LormeVexServer.Common.Security.Data.SecurityFactory.ConstructUser(typeof(PendingUser), dataReader);
				}
			}
			
			return user;
		}
 
		#endregion
	}
}
