/*
 * Static helpers for user accounts: password checking and changing, device binding and unbinding,
 * role assignment, and simple lookups. Most methods issue SQL directly against the "tracker"
 * connection string, each on its own connection. Passwords are stored as a salted hash.
 * GetSaltByUserName reads the user's salt, CreatePasswordHash combines it with the plain text, and
 * Validate compares the result with hashedPassword, so the stored hash must have been built with
 * that same salt. FetchUserIdByUserName and AddUserToRoles go through a UserRepository taken from
 * HttpContext.Current.Application, so they need a current HTTP request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.Security;
using System.Security.Cryptography;
using EasyTrackerDomainModel.DataAccessLayer;
using System.Web;
using EasyTrackerDomainModel.DataAccessLayer.Service;

namespace EasyTrackerDomainModel
{
    /// <summary>
    /// Summary description for UserHelper
    /// </summary>
    public class UserHelper
    {
        public static string DefaultPassword = "123456";
        /// <summary>
        /// Reads defaultManagerId from appSettings on every access. Convert.ToInt16 turns a missing
        /// setting into 0 and throws for values outside -32768..32767.
        /// </summary>
        public static int DefaultManagerId
        {
            get
            {
                return Convert.ToInt16(ConfigurationManager.AppSettings["defaultManagerId"]);
            }
        }

        /// <summary>
        /// Force break bind
        /// </summary>
        public static bool Unbind(string userName, string deviceId)
        {
            // Returns true only when user#unbindDevice reports at least one affected row.
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "[accounts].[user#unbindDevice]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("userName", userName);
                cmd.Parameters.AddWithValue("deviceId", deviceId);

                int affectedRow = cmd.ExecuteNonQuery();
                if(affectedRow > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Hashes the given text with the user's stored salt and looks for a row matching both name
        /// and hash. Success also requires a userId that parses and is positive. For an unknown
        /// name the salt is null, which string concatenation treats as empty, and no row can match.
        /// </summary>
        public static bool Validate(string userName, string passwordText)
        {
            string salt = GetSaltByUserName(userName);
            string hashed = CreatePasswordHash(passwordText, salt);

            using(var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using( var cmd = con.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "select userId from accounts.[user] where userName = @userName and hashedPassword = @passwordHash";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("userName", userName);
                cmd.Parameters.AddWithValue("passwordHash", hashed);
                object obj = cmd.ExecuteScalar();
                if (obj != null)
                {
                    int userId;
                    if (int.TryParse(obj.ToString(), out userId))
                    {
                        return userId > 0;
                    }
                }
                return false;
            }            

        }

        /// <summary>
        /// The new hash reuses the user's existing salt rather than creating a new one. Returns
        /// true only if the old password validates and the update touches a row.
        /// </summary>
        public static bool ChangePassword(string userName, string oldPassword, string newPassword)
        {
            string salt = GetSaltByUserName(userName);
            if(Validate(userName, oldPassword))
            {
                string newHashed = CreatePasswordHash(newPassword, salt);

                using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
                using (var cmd = con.CreateCommand())
                {
                    cmd.Connection.Open();
                    cmd.CommandText = "update accounts.[user] set hashedPassword = @password where username = @userName";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("password", newHashed);
                    cmd.Parameters.AddWithValue("username", userName);
                    int affectedRows = cmd.ExecuteNonQuery();
                    return affectedRows > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits a comma-separated list of device ids and skips empty entries, so "a,,b" binds "a"
        /// and then "b", each on its own connection. Only the last procedure result is returned: -1
        /// when no id was given, otherwise the parsed value for the final id.
        /// </summary>
        public static int Bind(string userName, string deviceId)
        {
            string[] allDeviceIds = deviceId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int result = -1;
            foreach (var singleDeviceId in allDeviceIds)
            {
                using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
                using (var cmd = con.CreateCommand())
                {
                    cmd.Connection.Open();
                    cmd.CommandText = "[accounts].[user#bindDevice]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("userName", userName);
                    cmd.Parameters.AddWithValue("deviceId", singleDeviceId);

                    object o = cmd.ExecuteScalar();
                    // TryParse overwrites result on every pass and sets it to 0 when the text is
                    // not an integer.
                    int.TryParse(o.ToString(), out result);

                }
            }
            return result;
        }

        /// <summary>
        /// Several users can share a device. Rows are ordered by lastLoggedInAt descending and only
        /// the first is read, so the most recent login wins. Returns null when the device is bound
        /// to no user.
        /// </summary>
        public static User FetchByDeviceId(string deviceId)
        {
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "Select usr.* from [accounts].[user] usr JOIN [accounts].[user_device] usr_dev on usr.userId = usr_dev.userId where deviceId = @deviceId order by lastLoggedInAt desc";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("deviceId", deviceId);

                using(var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if(reader.Read())
                    {
                        return new User(reader);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the first user with that name, or -1 when none exists.
        /// </summary>
        public static int FetchUserIdByUserName(string userName)
        {
            UserRepository userRepository = RepositoryHelper.FetchEmployee(HttpContext.Current.Application);
            IList<User> users = userRepository.FetchByUserName(userName);
            if (users.Count > 0)
                return users.First().UserId;

            return -1;
        }

        /// <summary>
        /// Returns false when no user has that name, when the role name resolves to Role.Undefined,
        /// or when the insert affects no row.
        /// </summary>
        public static bool AddUserToRoles(string userName, string roleName)
        {
            UserRepository userRepository = RepositoryHelper.FetchEmployee(HttpContext.Current.Application);
            IList<User> users = userRepository.FetchByUserName(userName);
            if (users.Count > 0)
            {
                var user = users.First();
                var role = RoleHelper.FindRoleByRoleName(roleName);
                if(role.CompareTo(Role.Undefined) != 0)
                {
                    using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.Connection.Open();
                        cmd.CommandText = "insert into [accounts].[user_role] (roleId, userId) values (@roleId, @userId)";
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("userId", user.UserId);
                        cmd.Parameters.AddWithValue("roleId", (int)role);

                        int affectedRow = cmd.ExecuteNonQuery();
                        return affectedRow > 0;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Returns null when no user has that name, because ExecuteScalar yields null when there
        /// are no rows.
        /// </summary>
        public static string GetSaltByUserName(string userName)
        {
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "Select salt from [accounts].[user] where userName = @userName";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("userName", userName);
                object obj = cmd.ExecuteScalar();
                if(obj != null)
                {
                    return obj.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Appends the salt to the password, takes the uppercase hex SHA1 of that text, then
        /// appends the salt again. For example, "pw" with salt "s" hashes "pws" into 40 hex
        /// characters followed by "s".
        /// </summary>
        public static string CreatePasswordHash(string passwordText, string salt)
        {
            string tmp = passwordText + salt;
            string hashed = FormsAuthentication.HashPasswordForStoringInConfigFile(tmp, "SHA1");
            hashed += salt;
            return hashed;
        }

        /// <summary>
        /// Fills size bytes from the cryptographic generator and returns them as Base64. For
        /// example, size 16 gives 24 characters.
        /// </summary>
        public static string CreateSalt(int size)
        {
            var rng = new RNGCryptoServiceProvider();
            byte[] buffer = new byte[size];
            rng.GetBytes(buffer);
            return Convert.ToBase64String(buffer);
        }

        /// <summary>
        /// Returns the last name followed directly by the first name, with no separator. Returns an
        /// empty string when no user has that id.
        /// </summary>
        public static string GetUserFullNameByUserId(int userId)
        {
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "Select lastName+firstName as fullName from [accounts].[user] where userId = @userId";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("userId", userId);
                object obj = cmd.ExecuteScalar();
                if (obj != null)
                {
                    return obj.ToString();
                }
                return "";
            }
        }
    }
}
