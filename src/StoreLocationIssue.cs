/*
 * An issue of kind WrongGPSLocation tied to a store and a task, built either from a database row
 * or from plain values. Resolving it copies the issue's Location onto the store record and saves
 * it through the repository tied to the current HTTP application.
 */
using EasyTrackerDomainModel.DataAccessLayer.Service;
using System.Data;
using System.Data.SqlClient;
using System.Device.Location;
using System;
using System.Web;

namespace EasyTrackerDomainModel
{
    public class StoreLocationIssue : IssueBase
    {
        public override IssueType TheIssueType { get { return IssueType.WrongGPSLocation; } }

        /// <summary>
        /// The reader must have storeId, taskId and storeName columns. A NULL in one of them leaves
        /// that property as the base constructor set it.
        /// </summary>
        public StoreLocationIssue(IDataReader reader)
            : base(reader)
        {
            if (!reader.IsDBNull(reader.GetOrdinal("storeId"))) { StoreId = reader.GetInt32(reader.GetOrdinal("storeId")); }
            if (!reader.IsDBNull(reader.GetOrdinal("taskId"))) { TaskId = reader.GetInt32(reader.GetOrdinal("taskId")); }
            if (!reader.IsDBNull(reader.GetOrdinal("storeName"))) { StoreName = reader.GetString(reader.GetOrdinal("storeName")); }
        }

        public StoreLocationIssue(int userId, int storeId, string storeName, int taskId, decimal latitude, decimal longitude, DateTime createdAt)
            : base(userId, latitude, longitude, createdAt)
        {
            StoreId = storeId;
            StoreName = storeName;
            TaskId = taskId;
        }

        /// <summary>
        /// Needs HttpContext.Current and a StoreId with a value, since StoreId.Value throws when it
        /// is null, for example when the issue was read from a row whose storeId was NULL.
        /// </summary>
        public override void ResolveIssue()
        {
            var storeRepository = RepositoryHelper.FetchStore(HttpContext.Current.Application);
            var store = storeRepository.Fetch(StoreId.Value);
            store.Latitude = Location.Latitude;
            store.Longitude = Location.Longitude;
            storeRepository.Update(store);
        }
    }
}
