/*
 * Looks up user-to-device mappings in two directions: one delegates to UserRepository, and the
 * other queries the accounts.user_device table directly with its own connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;


namespace EasyTrackerDomainModel.DataAccessLayer.Service
{
    public class UserDeviceMappingService
    {
        /// <summary>
        /// Creates a new UserRepository on each call and returns whatever its FetchByDeviceId
        /// finds.
        /// </summary>
        public static IList<User> GetUserByDeviceId(string deviceId)
        {
            return new UserRepository().FetchByDeviceId(deviceId);
        }

        /// <summary>
        /// Returns the device ids linked to the user in the order the reader yields them, or an
        /// empty list when the user has none; the first selected column is read as a string.
        /// </summary>
        public static List<string> GetDeviceListByUserId(int userId)
        {
            List<string> listDevices = new List<string>();

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand comm = conn.CreateCommand())
                {
                    comm.Connection.Open();
                    comm.CommandText = "Select deviceId from [accounts].[user_device] where userId = @userId";
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddWithValue("userId", userId);
                    using (IDataReader reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            listDevices.Add(reader.GetString(0));
                        }
                        return listDevices;
                    }
                }
            }
        }


    }
}
