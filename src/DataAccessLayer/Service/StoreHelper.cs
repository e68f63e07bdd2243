/*
 * Static lookups against the store and user task tables, each opening its own connection from the
 * tracker connection string and closing it before returning. They cover single-store fetches, name
 * checks and searches, task-to-store resolution and existence checks. When nothing matches they
 * return null, false or an empty list, except GetByTaskId, which throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;

namespace EasyTrackerDomainModel.DataAccessLayer.Service
{
    public class StoreHelper
    {
        /// <summary>
        /// Returns the store with this id, or null when no row matches.
        /// </summary>
        public static Store GetByStoreId(Int32 storeId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select * from [location].[store] where storeId = @storeId";
                cmd.CommandType = CommandType.Text;
                cmd.Connection.Open();
                cmd.Parameters.AddWithValue("storeId", storeId);
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (reader.Read())
                    {
                        return new Store(reader);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// The name goes into LIKE with no wildcards added around it, so it matches whole names
        /// only, but any % or _ inside storeName still acts as a pattern. Returns true as soon as
        /// one row is found.
        /// </summary>
        public static Boolean ExistsName(String storeName)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select * from [location].[store] where storeName like @StoreName";
                cmd.CommandType = CommandType.Text;
                cmd.Connection.Open();
                cmd.Parameters.AddWithValue("StoreName", storeName);
                using(IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return true;
                    }
                    return false;
                
                }
            }
        }
        /// <summary>
        /// Substring search: the parameter is wrapped in %, so "mart" matches any store name
        /// containing it, and an empty string returns every store.
        /// </summary>
        public static IList<Store> FetchByName(String storeName)
        {
            List<Store> stores = new List<Store>();
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select * from [location].[store] where storeName like '%' +@StoreName+ '%'";
                cmd.CommandType = CommandType.Text;
                cmd.Connection.Open();
                cmd.Parameters.AddWithValue("StoreName", storeName);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        stores.Add(new Store(reader));
                    }
                    return stores;
                
                }
            }
        }

        /// <summary>
        /// Resolves a user task to its store id. When no task row exists, ExecuteScalar returns
        /// null and a plain Exception is thrown.
        /// </summary>
        public static Int32 GetByTaskId(Int32 taskId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select storeId from [task].[userTask] where userTaskId = @TaskId";
                cmd.CommandType = CommandType.Text;
                cmd.Connection.Open();
                cmd.Parameters.AddWithValue("TaskId", taskId);
                object storeId = cmd.ExecuteScalar();
                if (storeId != null)
                {
                    return Int32.Parse(storeId.ToString());
                }
                else
                {
                    throw new Exception();
                }
 
            }
        }


        /// <summary>
        /// Answers the same question as GetByStoreId through the store#fetch procedure, returning
        /// true when it yields at least one row.
        /// </summary>
        public static Boolean HaveStore(Int32 storeId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "[location].[store#fetch]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("storeId", storeId);

                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (reader.Read())
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
