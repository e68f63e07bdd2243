/*
 * Backs ASP.NET role checks with the tracker database. Each check first resolves a user name to a
 * numeric id through UserHelper and then queries the user_role table. GetRolesForUser and
 * IsUserInRole open their own connection on every call and treat an id of -1 as no such user.
 * AddUsersToRoles validates every role name before writing anything. It then checks each user-role
 * pair with IsUserInRole before handing the pair to UserHelper.AddUserToRoles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Security;
using System.Security.Permissions;

namespace EasyTrackerDomainModel
{
    public class EasyTrackerRoleProvider : RoleProvider
    {
        public override void AddUsersToRoles(string[] usernames, string[] rolenames)
        {
            // All role names are checked before any user is touched, so one bad role name stops
            // the call with nothing written.
            foreach (string rolename in rolenames)
            {
                if (!RoleExists(rolename))
                {
                    throw new System.Configuration.Provider.ProviderException("Role name not found.");
                }
            }

            foreach (string username in usernames)
            {
                // The comma check runs per user inside the outer loop, so users earlier in the
                // array may already have had their roles added when a later name is refused.
                if (username.Contains(","))
                {
                    throw new System.ArgumentException("User names cannot contain commas.");
                }

                foreach (string rolename in rolenames)
                {
                    // A pair that already exists throws rather than being skipped, and nothing
                    // wraps the loops in a transaction, so pairs added earlier stay in the
                    // database.
                    if (IsUserInRole(username, rolename))
                    {
                        throw new System.Configuration.Provider.ProviderException("User is already in role.");
                    }

                    UserHelper.AddUserToRoles(username, rolename);
                }
            }
        }

        public override string[] GetRolesForUser(string username)
        {
            List<string> roleList = new List<string>();
            // An id of -1 is treated as an unknown user and yields an empty array without opening
            // a connection.
            int userId = EasyTrackerDomainModel.UserHelper.FetchUserIdByUserName(username);
            if (userId != -1)
            {
                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
                {
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.Connection.Open();
                        // Role names come from joining user_role to roles on roleId, one row per
                        // assigned role, in whatever order the server returns them.
                        command.CommandText = "select roleName from [accounts].[user_role] au JOIN [accounts].[roles] ar ON ar.roleId = au.roleId where au.userId = @userId";
                        command.CommandType = CommandType.Text;
                        command.Parameters.AddWithValue("userId", userId);
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                roleList.Add(reader.GetString(0));
                            }
                        }
                    }
                }
            }

            return roleList.ToArray();
        }

        public override bool IsUserInRole(string username, string rolename)
        {
            int userId = EasyTrackerDomainModel.UserHelper.FetchUserIdByUserName(username);
            Role role = EasyTrackerDomainModel.RoleHelper.FindRoleByRoleName(rolename);
            // Either an id of -1 or Role.Undefined short-circuits to false without touching the
            // database.
            if (userId != -1 && role != Role.Undefined)
            {
                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection.Open();
                    command.CommandText = "select 1 from [accounts].[user_role]  where userId = @userId and roleId = @roleId";
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("userId", userId);
                    // The enum value is sent as roleId, so Role members must carry the same
                    // numbers as the roles table.
                    command.Parameters.AddWithValue("roleId", (int)role);
                    // ExecuteScalar returns null when the select finds no row, so any returned
                    // value means the pair exists.
                    object result = command.ExecuteScalar();
                    if (result != null)
                    {
                        return true;
                    }
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// A role exists when RoleHelper knows its name, in Chinese or in English.
        /// </summary>
        public override bool RoleExists(string roleName)
        {
            return RoleHelper.FindRoleByRoleName(roleName) != Role.Undefined;
        }

        #region Unimplemented interface
        public override string ApplicationName
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override void CreateRole(string roleName)
        {
            throw new NotImplementedException();
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new NotImplementedException();
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            throw new NotImplementedException();
        }

        public override string[] GetAllRoles()
        {
            throw new NotImplementedException();
        }

        public override string[] GetUsersInRole(string roleName)
        {
            throw new NotImplementedException();
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
