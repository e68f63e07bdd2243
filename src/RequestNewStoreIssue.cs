/*
 * Issue raised when a staff member reports a shop not yet on record; resolving it adds that shop
 * to the store table at the reported position.
 */
using System;
using System.Data;
using System.Text;

namespace EasyTrackerDomainModel
{
    public class RequestNewStoreIssue : IssueBase
    {
        public override IssueType TheIssueType
        {
            get
            {
                return IssueType.NewStore;
            }
        }

        public RequestNewStoreIssue(System.Data.IDataReader reader)
            : base(reader)
        {
            // The storeName column must not be null, or GetString throws.
            StoreName = reader.GetString(reader.GetOrdinal("storeName"));
        }

        public RequestNewStoreIssue(Int32 userId, String storeName, decimal latitude, decimal longitude, DateTime createdAt)
            : base(userId, latitude, longitude, createdAt)
        {
            StoreName = storeName;
        }

        /// <summary>
        /// Builds the store from the issue's name and location, passing the name as the first two
        /// Address arguments. It then inserts the store through the store repository taken from the
        /// current request's application state.
        /// </summary>
        public override void ResolveIssue()
        {
            Store store = new Store(StoreName, new Address(StoreName, StoreName, "", "", "北京", "北京"), Location, "");
            StoreRepository storeRepository = DataAccessLayer.Service.RepositoryHelper.FetchStore(System.Web.HttpContext.Current.Application);
            storeRepository.Insert(store);
        }
    }
}
