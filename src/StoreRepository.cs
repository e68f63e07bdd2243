/*
 * Keeps every store in memory and writes changes through to the database. The constructor loads
 * all stores through the [location].[store#fetch] procedure, so each new instance starts from a
 * fresh snapshot, and the lookup methods then search only that list. Insert, Delete and HardDelete
 * change the database first and the cached list afterwards, so a failing command leaves the list
 * as it was. Insert saves a new address before the store, so the store row can refer to the
 * address's id.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SqlServer.Types;

namespace EasyTrackerDomainModel
{
    public class StoreRepository : IStoreRepository
    {
        /// <summary>
        /// These are the cached stores; changes made outside this instance are not seen until a new
        /// repository is built.
        /// </summary>
        List<Store> _stores;

        public StoreRepository()
        {
            _stores = LoadAllStores();
            
        }

        private List<Store> LoadAllStores()
        {
            List<Store> list = new List<Store>();

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection.Open();
                    cmd.CommandText = "[location].[store#fetch]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new Store(reader));
                        }
                        return list;
                    }
                }
            }
        }
        #region IStoreRepository Members

        public bool HaveStore(int storeId)
        {
            return _stores.Exists(i => i.StoreId == storeId);
        }

        /// <summary>
        /// Returns the cached list itself rather than a copy, so any change a caller makes to the
        /// returned list also changes this repository's cache.
        /// </summary>
        public IList<Store> FetchAll()
        {            
            return _stores;
        }

        public Store Fetch(int storeId)
        {
            // SingleOrDefault returns null when no store has the id and throws when the cache
            // holds two stores with the same id.
            return _stores.SingleOrDefault(i => i.StoreId == storeId);
        }

        public void Upsert(Store store)
        {
            // A StoreId of 0 marks a store that has not been saved yet.
            if (store.StoreId == 0)
                Insert(store);
            else
                Update(store);
        }

        public void Insert(Store store)
        {
            // An address with id 0 is saved first so that AddressId holds a real key before it is
            // passed to the procedure.
            if(store.TheAddress.AddressId == 0)
                store.TheAddress.Save();
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = conn.CreateCommand())
                {
                    command.CommandText = "[location].[store#insert]";
                    command.CommandType = CommandType.StoredProcedure;

                    command.Connection.Open();
                    command.Parameters.AddWithValue("storeName", store.StoreName);
                    command.Parameters.AddWithValue("addressId", store.TheAddress.AddressId);
                    command.Parameters.AddWithValue("statusLevel", store.Status);
                    command.Parameters.AddWithValue("latitude", store.StoreCoordinate.Latitude);
                    command.Parameters.AddWithValue("longitude", store.StoreCoordinate.Longitude);
                    command.Parameters.AddWithValue("phoneNumber", store.PhoneNumber);
                    command.Parameters.AddWithValue("chainStoreId", store.ChainStoreId);
                    command.Parameters.AddWithValue("managerId", store.ManagerId);
                    command.Parameters.AddWithValue("importanceLevel", (int)store.ImportanceLevel);
                    command.Parameters.AddWithValue("alias", store.Alias);
                    command.Parameters.AddWithValue("storeCode", store.StoreCode);
                    // The procedure's scalar result becomes the new store id; when it returns
                    // nothing, StoreId stays as it was and the store is still added to the cache.
                    object obj = command.ExecuteScalar();
                    if (obj != null)
                        store.StoreId = int.Parse(obj.ToString());
                }
            }
            _stores.Add(store);
        }

        /// <summary>
        /// Sends every editable field to [location].[store#update] keyed by StoreId. The cached
        /// list is not touched, so a cached entry reflects the change only if it is the same object
        /// that was passed in.
        /// </summary>
        public void Update(Store store)
        {
            if(store.TheAddress.AddressId != 0)
                store.TheAddress.Save();
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand command = conn.CreateCommand())
                {
                    command.CommandText = "[location].[store#update]";
                    command.CommandType = CommandType.StoredProcedure;

                    command.Connection.Open();
                    command.Parameters.AddWithValue("storeId", store.StoreId);
                    command.Parameters.AddWithValue("storeName", store.StoreName);
                    command.Parameters.AddWithValue("addressId", store.TheAddress.AddressId);
                    command.Parameters.AddWithValue("latitude", store.StoreCoordinate.Latitude);
                    command.Parameters.AddWithValue("longitude", store.StoreCoordinate.Longitude);
                    command.Parameters.AddWithValue("phoneNumber", store.PhoneNumber);
                    command.Parameters.AddWithValue("statusLevel", (int)store.Status);
                    command.Parameters.AddWithValue("chainStoreId", store.ChainStoreId);
                    command.Parameters.AddWithValue("managerId", store.ManagerId);
                    command.Parameters.AddWithValue("importanceLevel", (int)store.ImportanceLevel);
                    command.Parameters.AddWithValue("alias", store.Alias);
                    command.Parameters.AddWithValue("storeCode", store.StoreCode);
                    command.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Deletes only the store row; rows in other tables that carry this storeId are left in
        /// place, unlike in HardDelete.
        /// </summary>
        public void Delete(Store store)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE [location].[store] where storeId = @storeId";
                    cmd.CommandType = CommandType.Text;

                    cmd.Connection.Open();
                    cmd.Parameters.AddWithValue("storeId", store.StoreId);
                    cmd.ExecuteNonQuery();
                }
            }
            // The cache is updated only after the database delete has succeeded.
            _stores.RemoveAll(i => i.StoreId == store.StoreId);
        }

        /// <summary>
        /// Removes the store together with its tasks, photos, check-ins and issues inside one
        /// transaction, so either all five deletes are committed or, if one fails before Commit,
        /// none are.
        /// </summary>
        public void HardDelete(Store store)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using(SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    
                    cmd.Transaction = tran;
                    
                    // Rows keyed by the store are deleted before the store row itself. The storeId
                    // parameter added here stays in the collection and is reused by the later
                    // commands, which change only CommandText.
                    cmd.CommandText = "DELETE [task].[userTask] where storeId = @storeId";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("storeId", store.StoreId);
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE [location].[photo] where storeId = @storeId";
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE [location].[checkIn] where storeId = @storeId";
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE [location].[issues] where storeId = @storeId";
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE [location].[store] where storeId = @storeId";
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                }
            }
            _stores.RemoveAll(i => i.StoreId == store.StoreId);
        }

        //simply compare the namestring
        public IList<Store> FetchByName(string storeName)
        {
            // A store matches when its name contains the query or the query contains its name, so
            // the query "North Mall Shop 2" finds a store named "North Mall"; an empty query
            // matches every store.
            return _stores.Where(i => i.StoreName.IndexOf(storeName) >= 0|| (storeName.IndexOf(i.StoreName) >=0)).ToList();
        }


        public bool ExistsName(string storeName)
        {
            // Uses the same two-way containment test as FetchByName, so it returns true whenever a
            // cached store name overlaps the given name in this way, not only on an exact match.
            return _stores.Exists(i=>i.StoreName.IndexOf(storeName) >= 0|| (storeName.IndexOf(i.StoreName) >=0));
        }
        #endregion
    }
}
