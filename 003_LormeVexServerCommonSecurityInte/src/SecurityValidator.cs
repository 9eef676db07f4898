/*
 * Guard checks for security operations on users and groups. The public Validate methods route
 * their arguments to two shared helpers: a null check and a positive-id check. On failure, these
 * throw standard argument exceptions that carry the caller-supplied argument name. They return
 * nothing on success, so callers run them before doing the real work. IsValidId and IsValidEmail
 * report a bool instead of throwing, and the class keeps no state.
 */
using System;
using System.Text.RegularExpressions;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Common.Security.Internal
{
    static class SecurityValidator
    {
        public static void ValidateAdd(User user, string argumentName)
        {
            ValidateIsNotNull(user, argumentName);
        }

        public static void ValidateAdd(Group group, string argumentName)
        {
            ValidateIsNotNull(group, argumentName);
        }

        /// <summary>
        /// The user name is checked before the password, so when both are null only the user name
        /// is reported. Empty strings pass because only null is tested.
        /// </summary>
        public static void ValidateAuthenticateUser(string userName, string userNameArgumentName, string passWord, string passWordArgumentName)
        {
            ValidateIsNotNull(userName, userNameArgumentName);
            ValidateIsNotNull(passWord, passWordArgumentName);
        }

        public static void ValidateFindUser(string searchFor, string argumentName)
        {
            // Only null is rejected; an empty search string passes through to the caller.
            ValidateIsNotNull(searchFor, argumentName);
        }

        public static void ValidateFindGroup(string searchFor, string argumentName)
        {
            ValidateIsNotNull(searchFor, argumentName);
        }

        public static void ValidateGetModuleUsers(string module, string argumentName)
        {
            ValidateIsNotNull(module, argumentName);
        }

        public static void ValidateGetModuleGroups(string module, string argumentName)
        {
            ValidateIsNotNull(module, argumentName);
        }

        public static void ValidateGetSiteUsers(int siteId, string argumentName)
        {
            // A site id of 0 or below throws ArgumentOutOfRangeException through ValidateId.
            ValidateId(siteId, argumentName);
        }

        public static void ValidateGetSiteGroups(int siteId, string argumentName)
        {
            ValidateId(siteId, argumentName);
        }

        public static void ValidateGetGroupUsers(int groupId, string argumentName)
        {
            ValidateId(groupId, argumentName);
        }

        public static void ValidateGetChildGroups(int parentGroupId, string argumentName)
        {
            ValidateId(parentGroupId, argumentName);
        }

        public static void ValidateGetParentGroups(int childGroupId, string argumentName)
        {
            ValidateId(childGroupId, argumentName);
        }

        public static void ValidateGetUserGroups(int userId, string argumentName)
        {
            ValidateId(userId, argumentName);
        }

        public static void ValidateGetUser(int id, string argumentName)
        {
        }

        public static void ValidateGetUserByUserName(string userName, string argumentName)
        {
            ValidateIsNotNull(userName, argumentName);
        }

        public static void ValidateGetUsersByEMail(string email, string argumentName)
        {
            ValidateIsNotNull(email, argumentName);
        }

        public static void ValidateGetUserToActivateByUserName(string userName, string argumentName)
        {
            ValidateIsNotNull(userName, argumentName);
        }

        public static void ValidateGetGroup(int id, string argumentName)
        {
            ValidateId(id, argumentName);
        }

        public static void ValidateUpdate(User user, string argumentName)
        {
            ValidateIsNotNull(user, argumentName);
        }

        public static void ValidateUpdate(Group group, string argumentName)
        {
            ValidateIsNotNull(group, argumentName);
        }

        public static void ValidateRemoveUser(User user, string argumentName)
        {
            // The null check must come before reading user.ID; otherwise a null user would raise
            // NullReferenceException rather than ArgumentNullException. Both failures report the
            // same argumentName.
            ValidateIsNotNull(user, argumentName);
            ValidateId(user.ID, argumentName);
        }

        public static void ValidateRemoveGroup(Group group, string argumentName)
        {
            // The same order as ValidateRemoveUser applies: null first, then the id read from the
            // group.
            ValidateIsNotNull(group, argumentName);
            ValidateId(group.ID, argumentName);
        }

        private static void ValidateId(int id, string argumentName)
        {
            // The rule is delegated to IsValidId so the throwing check and the bool check cannot
            // drift apart.
            if (!IsValidId(id))
            {
                throw new ArgumentOutOfRangeException(argumentName);
            }
        }

        public static void ValidateIsNotNull(object entity, string argumentName)
        {
            if (entity == null)
            {
                // A null argumentName falls back to "entity", so the exception still names
                // something.
                throw new ArgumentNullException(argumentName ?? "entity");
            }
        }

        public static void ValidateIsValidDateTime(DateTime dateTime, string argumentName)
        {
            // The comparison is strict less-than, so 1753-01-01 00:00 passes while
            // default(DateTime) throws.
            if (dateTime < new DateTime(1753, 1, 1, 0, 0, 0, 0))
            {
                throw new ArgumentException("A DateTime value must be at least 1753-01-01 to be stored.", argumentName ?? "dateTime");
            }
        }

        public static bool IsValidId(int id)
        {
            // For example, 1 is valid, while 0 and -5 are not.
            return id > 0;
        }

        public static bool IsValidEmail(string email)
        {
            // Regex.IsMatch throws ArgumentNullException for a null input, so callers must
            // null-check first. The ^ and $ anchors require the whole string to match, not a
            // substring.
            return Regex.IsMatch(email, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }

        public static void ValidatePagingArguments(int page, string pageArgName, int pageSize, string pageSizeArgName)
        {
            // The page is checked before pageSize, so when both are 0 only the page error is
            // raised.
            if (page <= 0)
            {
                throw new ArgumentException("The page number must be at least 1.", pageArgName ?? "page");
            }

            if (pageSize <= 0)
            {
                // A null argument name falls back to "pageSize", as "page" does above.
                throw new ArgumentException("The page size must be at least 1.", pageSizeArgName ?? "pageSize");
            }
        }
    }
}
