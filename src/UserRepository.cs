/*
 * Reads and writes user accounts in the tracker database through ADO.NET, using stored procedures
 * for most operations and inline SQL for device lookup and hard deletion. The full user list is
 * loaded once when the repository is built. Fetch and FetchAll answer from that snapshot, while
 * the other reads go to the database on each call. Insert, Update, Delete and HardDelete write
 * directly and never refresh the snapshot, so a repository built before a change keeps returning
 * the old data. Every method opens and disposes its own connection from the "tracker" connection
 * string.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EasyTrackerDomainModel
{
    public class UserRepository : IUserRepository
    {
        /// <summary>
        /// Snapshot of every row returned by user#fetch at construction. Fetch and FetchAll share
        /// it, and it is never reloaded.
        /// </summary>
        List<User> _users;

        #region IUserRepository Members
        /// <summary>
        /// Initializes a new instance of the <see cref="UserRepository"/> class.
        /// </summary>
        public UserRepository()
        {
            // Building a repository therefore always costs one query plus one device lookup per
            // user, because the User reader constructor fetches each user's devices.
            _users = LoadAllUsers();
        }



        /// <summary>
        /// Loads all users.
        /// </summary>
        /// <returns></returns>
        List<User> LoadAllUsers()
        {
            List<User> users = new List<User>();

            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection.Open();
                    command.CommandText = "[accounts].[user#fetch]";
                    command.CommandType = CommandType.StoredProcedure;

                    // The list is returned only after all rows are read, so an exception on any
                    // row aborts the whole load and the constructor with it.
                    IDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        users.Add(new User(reader));
                    }

                    return users;
                }
            }
        }

        /// <summary>
        /// Fetches the specified user id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns></returns>
        public User Fetch(int userId)
        {
            try
            {
                // Single throws both when no user matches and when several share the id. The catch
                // turns either case into the same ApplicationException.
                return _users.Single(i => i.UserId == userId);
            }
            catch
            {
                throw new ApplicationException(string.Format("no user found with given userId {0}", userId));
            }
        }

        /// <summary>
        /// Fetches all.
        /// </summary>
        /// <returns></returns>
        public IList<User> FetchAll()
        {
            // Returns the cached list itself, not a copy, so a caller that adds or removes items
            // changes what later Fetch and FetchAll calls see.
            return _users;
        }

        public IList<User> FetchByDeviceId(string deviceId)
        {
            List<User> users = new List<User>();

            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection.Open();
                    // Joins users to their device links, so a device shared by several users
                    // returns all of them, newest lastypdatedAt first. An unknown device gives an
                    // empty list.
                    command.CommandText = "Select usr.* from [accounts].[user] usr JOIN [accounts].[user_device] usr_dev on usr.userId = usr_dev.userId where deviceId = @deviceId order by lastypdatedAt desc";
                    command.CommandType = CommandType.Text;

                    command.Parameters.AddWithValue("deviceId", deviceId);

                    // Each row builds a full User, which makes one device-list lookup per matching
                    // user while this reader is still open.
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            users.Add(new User(reader));
                        }

                        return users;
                    }
                }
            }
        }

        #endregion

        #region Soft Delete
        /// <summary>
        /// Deletes the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        public void Delete(User user)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection.Open();
                    // Soft delete: the procedure receives only the user id, and the cached
                    // snapshot still holds the user afterwards.
                    command.CommandText = "[accounts].[user#delete]";
                    command.CommandType = CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("userId", user.UserId);

                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Hard Delete
        public void HardDelete(User user)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection.Open();

                    // All the statements share one transaction. If any of them throws, Commit is
                    // never reached and disposing the connection rolls back the earlier deletes.
                    SqlTransaction transaction = connection.BeginTransaction();
                    command.Transaction = transaction;

                    // [location].[checkIn]
                    command.CommandText = "DELETE [location].[checkIn] where userId=  @userId";
                    command.CommandType = CommandType.Text;

                    // The userId parameter is added once and stays on the command, so every
                    // following statement reuses it without adding it again.
                    command.Parameters.AddWithValue("userId", user.UserId);

                    // Check-ins are removed first. Each ExecuteNonQuery runs inside the
                    // transaction because command.Transaction was set once above.
                    command.ExecuteNonQuery();

                    // [location].[photo]
                    command.CommandText = "DELETE [location].[photo] where userId = @userId";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // [task].[userTask]
                    command.CommandText = "DELETE [task].[userTask] where userId = @userId";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // [accounts].[user_device]
                    command.CommandText = "DELETE [accounts].[user_device] where userId = @userId";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // [accounts].[user_role]
                    command.CommandText = "DELETE [accounts].[user_role] where userId = @userId";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // [location].[issues]
                    command.CommandText = "DELETE [location].[issues] where userId = @userId";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // [location].[store]
                    command.CommandText = "UPDATE [location].[store] set storeManagerId = @defaultUserId where storeManagerID = @userId";
                    command.CommandType = CommandType.Text;
                    // Stores managed by this user are reassigned to UserHelper.DefaultManagerId
                    // instead of being deleted. The extra parameter then stays on the command for
                    // the final statement, which does not reference it.
                    command.Parameters.AddWithValue("defaultUserId", UserHelper.DefaultManagerId);
                    command.ExecuteNonQuery();

                    // finally, user
                    command.CommandText = "DELETE [accounts].[user] where userId = @userId";
                    // The user row is deleted only after the listed tables holding this userId
                    // have been cleared or repointed.
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // Only here do the changes become permanent, and the cached snapshot is not
                    // updated.
                    transaction.Commit();
                }
            }
        }
        #endregion

        #region Insert
        /// <summary>
        /// Inserts the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        public void Insert(User user)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection.Open();
                    // user#insert receives every profile field plus credentials and status. UserId
                    // is not sent and is taken from the procedure's result instead.
                    command.CommandText = "[accounts].[user#insert]";
                    command.CommandType = CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("firstName", user.FirstName);
                    command.Parameters.AddWithValue("lastName", user.LastName);
                    command.Parameters.AddWithValue("email", user.Email);
                    command.Parameters.AddWithValue("phoneNumber", user.PhoneNumber);
                    command.Parameters.AddWithValue("userName", user.UserName);
                    // The hash and salt come from the User object, and a user built with a public
                    // constructor already carries the default password hashed under a fresh salt.
                    command.Parameters.AddWithValue("hashedPassword", user.HashedPassword);
                    command.Parameters.AddWithValue("salt", user.Salt);
                    command.Parameters.AddWithValue("userStatusId", user.UserStatusId);
                    command.Parameters.AddWithValue("employeeCode", user.EmployeeCode);

                    // ExecuteScalar takes the first column of the first row returned by
                    // user#insert as the new id. If nothing comes back, UserId keeps its previous
                    // value, which is 0 for a new User.
                    object result = command.ExecuteScalar();
                    if (result != null)
                    {
                        user.UserId = int.Parse(result.ToString());
                    }
                }
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Updates the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        public void Update(User user)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection.Open();
                    command.CommandText = "[accounts].[user#update]";
                    command.CommandType = CommandType.StoredProcedure;

                    // Update sends identity, profile and status fields only; salt and hashed
                    // password are not passed to user#update.
                    command.Parameters.AddWithValue("userId", user.UserId);
                    command.Parameters.AddWithValue("firstName", user.FirstName);
                    command.Parameters.AddWithValue("lastName", user.LastName);
                    command.Parameters.AddWithValue("email", user.Email);
                    command.Parameters.AddWithValue("phoneNumber", user.PhoneNumber);
                    command.Parameters.AddWithValue("username", user.UserName);
                    command.Parameters.AddWithValue("userStatusId", user.UserStatusId);
                    command.Parameters.AddWithValue("employeeCode", user.EmployeeCode);

                    command.ExecuteNonQuery();

                }
            }
        }
        #endregion
        #region fetch by user name like
        public IList<User> FetchByUserName(string name_startwith)
        {
            List<User> users = new List<User>();

            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Connection.Open();
                    command.CommandText = "[accounts].[user#fetchByUserName]";
                    command.CommandType = CommandType.StoredProcedure;

                    // The text is passed as-is, and any matching is done by the procedure.
                    command.Parameters.AddWithValue("userName", name_startwith);


                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            users.Add(new User(reader));
                        }

                        return users;
                    }
                }
            }
        }

        public IList<User> FetchByFullName(string fullName)
        {
            List<User> users = new List<User>();
            // A null or empty name returns an empty list without opening a connection.
            if (!string.IsNullOrEmpty(fullName))
            {
                using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
                {
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.Connection.Open();
                        command.CommandText = "[accounts].[user#fetchByFullName]";
                        command.CommandType = CommandType.StoredProcedure;

                        command.Parameters.AddWithValue("fullName", fullName);


                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                users.Add(new User(reader));
                            }

                            // Returning inside the using blocks still disposes the reader, command
                            // and connection.
                            return users;
                        }
                    }
                }
            }
            return users;
        }
        #endregion
    }
}
