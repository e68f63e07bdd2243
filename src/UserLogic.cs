/*
 * Offers static user operations for the web layer. Lookups, updates and deletes go through a
 * UserRepository taken from the application state of the current request. The keyword search
 * instead runs its own SQL query against accounts.user.
 */
using System.Collections.Generic;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using System.Web;
namespace EasyTrackerDomainModel
{
    public class UserLogic
    {
        /// <summary>
        /// Resolved again on every access through RepositoryHelper.FetchEmployee, and usable only
        /// during a web request, because HttpContext.Current is null outside one.
        /// </summary>
        public static UserRepository UserRepo
        {
            get 
            {
                return RepositoryHelper.FetchEmployee(HttpContext.Current.Application);
            }
        }

        public static IEnumerable<User> Fetch(int userId)
        {
            List<User> users = new List<User>();

            // An id of 0 means all users; any other id yields a list holding the single result of
            // UserRepo.Fetch.
            if (userId == 0)  
            {
                users.AddRange(UserRepo.FetchAll()) ;
            }
            else
                users.Add(UserRepo.Fetch(userId));

            return users;
        }

        public static IEnumerable<User> Fetch(string fullName)
        {
            return UserRepo.FetchByFullName(fullName);
        }
        public static IEnumerable<User> FetchByFullName(string fullName)
        {
            return UserRepo.FetchByFullName(fullName);
        }

        public static void Update(int userId, string firstName, string lastName, string email,
            string phoneNumber, string userName, string employeeCode, string deviceId)
        {
            // When no user is found the whole call does nothing, including the device binding.
            User user = UserRepo.Fetch(userId);
            
            if (user != null)
            {
                user.FirstName = firstName;
                user.LastName = lastName;
                user.Email = email;
                user.PhoneNumber = phoneNumber;
                user.UserName = userName;
                user.EmployeeCode = employeeCode;

                UserRepo.Update(user);
                // Binding runs after the update and uses the user name just assigned, so the
                // device is bound under the new name.
                UserHelper.Bind(user.UserName,deviceId);
            }
        }

        /// <summary>
        /// 搜索姓名，用户名，邮箱，手机号，工号包含关键词的员工
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static IEnumerable<User> Find(string keyword)
        {
            List<User> list = new List<User>();
            // A null or empty keyword returns an empty list without opening a connection.
            if (!string.IsNullOrEmpty(keyword))
            {

                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
                {
                    using (SqlCommand comm = conn.CreateCommand())
                    {
                        comm.Connection.Open();

                        // The self-join builds first-plus-last and last-plus-first name strings,
                        // so for first name Ann and last name Lee both "LeeAnn" and "AnnLee"
                        // match. The keyword sits inside LIKE, so any % or _ in it acts as a
                        // wildcard.
                        comm.CommandText = @"SELECT usr1.* 
	                                        FROM [accounts].[user] usr1 
	                                        INNER JOIN (
	                                        SELECT usr.firstname + usr.lastname as 'fullname1', usr.lastname + usr.firstname as 'fullname2', usr.userId
	                                        FROM [accounts].[user] usr ) AS usr2
	                                        ON usr1.userId = usr2.userId
	                                        WHERE usr2.fullname1 like '%'+@keyword+'%' OR
		                                        usr2.fullname2 like '%'+@keyword+'%' OR
                                                usr1.username like '%'+@keyword+'%' OR 
                                                usr1.username like '%'+@keyword+'%' OR 
                                                usr1.email like '%'+@keyword+'%' OR usr1.phoneNumber like '%'+@keyword+'%' OR usr1.employeeCode like '%'+@keyword+'%'";

                        comm.CommandType = CommandType.Text;
                        comm.Parameters.AddWithValue("keyword", keyword);

                        using (IDataReader reader = comm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Rows are mapped by the User constructor, so the columns this
                                // query returns must be the ones it reads.
                                list.Add(new User(reader));
                            }
                            return list;
                        }
                    }
                }
            }
            return list;
        }

        public static void Delete(int userId)
        {
            // Deleting an unknown id does nothing.
            User user = UserRepo.Fetch(userId);
            if (user != null)
                UserRepo.Delete(user);
        }
    }
}
