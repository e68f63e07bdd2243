/*
 * Static store operations for the web layer. Most of them work through the store repository that
 * RepositoryHelper hands out for the current HTTP application, so they run only while
 * HttpContext.Current is set. Task checks create a new TaskRepository each time, and keyword
 * search queries SQL Server directly through the "tracker" connection string. Update and Delete
 * fetch the store first and do nothing when no store comes back.
 */
using EasyTrackerDomainModel.DataAccessLayer.Service;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Device.Location;
using System.Linq;
using System.Web;
using System;
using System.Data;
using System.Configuration;
using Microsoft.SqlServer.Types;
namespace EasyTrackerDomainModel
{
    public class StoreLogic
    {
        /// <summary>
        /// Overwrites every editable field of the stored record with the arguments, then saves.
        /// importanceLevel is cast straight to StoreImportanceLevel, and an unknown storeId leaves
        /// everything unchanged.
        /// </summary>
        public static void Update(string storeName, string addressLine1, string addressLine2, string district, string city,
            string provience, decimal latitude, decimal longitude, string phoneNumber, int storeId,
            int importanceLevel, int chainStoreId, int managerId, string alias, string storeCode)
        {
            var storeRepository = RepositoryHelper.FetchStore(HttpContext.Current.Application);
            var store = storeRepository.Fetch(storeId);

            if (store != null)
            {
                store.StoreName = storeName;
                store.AddressLine1 = addressLine1;
                store.AddressLine2 = addressLine2;
                store.District = district;
                store.City = city;
                store.Provience = provience;
                store.Latitude = latitude;
                store.Longitude = longitude;
                store.PhoneNumber = phoneNumber;
                store.ImportanceLevel = (StoreImportanceLevel)importanceLevel;
                store.ChainStoreId = chainStoreId;
                store.ManagerId = managerId;
                store.Alias = alias;
                store.StoreCode = storeCode;

                storeRepository.Update(store);
            }
        }

        /// <summary>
        /// A positive id gives a one-item list holding whatever the repository returns for that id,
        /// added even when it is null. Zero or a negative id gives every store.
        /// </summary>
        public static IEnumerable<Store> Fetch(int storeId)
        {
            var stores = new List<Store>();
            var storeRepository = RepositoryHelper.FetchStore(HttpContext.Current.Application);

            if (storeId > 0)
            {
                var store = storeRepository.Fetch(storeId);
                stores.Add(store);
            }
            else
            {
                stores.AddRange(storeRepository.FetchAll());
            }

            return stores;
        }

        public static IEnumerable<Store> Fetch(string storeName) { return FetchByStoreName(storeName); }
        /// <summary>
        /// storeName must not be null, because Trim is called on it. For example, " Mall " is
        /// looked up as "Mall".
        /// </summary>
        public static IEnumerable<Store> FetchByStoreName(string storeName)
        {
            var repository = RepositoryHelper.FetchStore(HttpContext.Current.Application);
            return repository.FetchByName(storeName.Trim());
        }

        /// <summary>
        /// Splits all stores by whether one of this user's tasks names them. excludeExsiting true
        /// returns stores without such a task and false returns stores with one. The task ids are
        /// scanned once for each store, and the result is evaluated lazily.
        /// </summary>
        public static IEnumerable<Store> FetchByUserId(int userId, bool excludeExsiting)
        {
            var taskRepository = new TaskRepository();
            var stores = taskRepository.FetchByUserId(userId).Select(i => i.StoreId);
            var repository = RepositoryHelper.FetchStore(HttpContext.Current.Application);
            if (excludeExsiting) return repository.FetchAll().Where(i => stores.Contains(i.StoreId) == false);
            return repository.FetchAll().Where(i => stores.Contains(i.StoreId));
        }

        /// <summary>
        /// Returns stores where any store, chain or address text column contains the keyword. For
        /// example, "Rd" matches an addressLine1 of "12 Park Rd". The inner joins drop stores that
        /// have no matching chain or address row.
        /// </summary>
        public static IEnumerable<Store> Find(string keyword)
        {
            var stores = new List<Store>();
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"select * from [location].[store] store
                                        join location.chainStore chain
                                        on chain.chainStoreId = store.chainStoreID
                                        join location.[address] addr
                                        on store.addressId =  addr.addressId
                                        where storeName like '%' +@Keyword+ '%'
                                          or chainStoreName like '%' +@Keyword+ '%'
                                          or alias like '%' + @Keyword + '%'
                                          or storeCode like '%' + @Keyword + '%'
                                          or addressLine1 like '%' +@Keyword+ '%'
                                          or addressLine2 like '%' + @Keyword + '%'
                                          or city like '%' + @Keyword + '%'
                                          or provience like '%' +@Keyword+ '%'
                                          or district like '%' + @Keyword + '%'";

                    command.CommandType = System.Data.CommandType.Text;
                    command.Connection.Open();

                    // The keyword travels as a parameter, never spliced into the SQL text. A null
                    // keyword is sent as an empty string.
                    command.Parameters.AddWithValue("Keyword", keyword == null ? "" : keyword);
                    using (var reader = command.ExecuteReader())
                    {
                        // Each Store is built from the joined row, which select * returns with
                        // store, chain and address columns together.
                        while (reader.Read())
                            stores.Add(new Store(reader));
                        return stores;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the store and hard-deletes it with no task check and no null check. It returns
        /// true whenever the call completes.
        /// </summary>
        public static bool HardDelete(int storeId)
        {
            var storeRepository = RepositoryHelper.FetchStore(HttpContext.Current.Application);
            var store = storeRepository.Fetch(storeId);
            storeRepository.HardDelete(store);
            return true;
        }

        /// <summary>
        /// Deletes the store only when no task references it. The result equals affectedRows: 1
        /// when the store was deleted, 0 when it was missing or still had tasks.
        /// </summary>
        public static int Delete(int storeId, ref int affectedRows)
        {
            affectedRows = 0;
            var storeRepository = RepositoryHelper.FetchStore(HttpContext.Current.Application);
            var store = storeRepository.Fetch(storeId);
            if (store != null)
            {
                var taskRepository = new TaskRepository();
                if (taskRepository.FetchByStoreId(storeId).Count > 0)
                {
                    affectedRows = 0;
                }
                else
                {
                    storeRepository.Delete(store);
                    affectedRows = 1;
                }
            }

            return affectedRows;
        }

        /// <summary>
        /// Loads all stores, then filters lazily by chain and importance level, where 0 for either
        /// means "any". For example, (name, 0, 5) yields every store in chain 5 at any level.
        /// </summary>
        public static IEnumerable<Store> FetchByCategory(string storeName, int storeImportanceLevel, int chainStoreId)
        {
            var storeRepository = RepositoryHelper.FetchStore(HttpContext.Current.Application);
            var all = storeRepository.FetchAll();
            var result = all.Where(store => chainStoreId == 0 || chainStoreId == store.ChainStoreId)
            .Where(store => storeImportanceLevel == 0 || (int)store.ImportanceLevel == storeImportanceLevel);
            return result;
        }
    }
}
