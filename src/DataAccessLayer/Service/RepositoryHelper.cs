/*
 * Caches one UserRepository and one StoreRepository in ASP.NET application state under fixed keys.
 * The Load methods create fresh instances and overwrite the cached one. Before any Load, the Fetch
 * methods return a new instance that is not stored, so each such call builds another repository.
 */
#region using

using System.Web;

#endregion

namespace EasyTrackerDomainModel.DataAccessLayer.Service
{
    public class RepositoryHelper
    {
        private static string EmployeesKey = "employees";
        private static string StoresKey = "stores";

        public static void LoadEmployees( HttpApplicationState application )
        {
            var repository = new UserRepository();
            application[EmployeesKey] = repository;
        }
        public static UserRepository FetchEmployee(HttpApplicationState application)
        {
            var repository = application[EmployeesKey];

            // The cast throws if anything other than a UserRepository is stored under the same
            // key.
            return repository == null ? new UserRepository() : (UserRepository) repository;
        }

        public static void LoadStores(HttpApplicationState application)
        {
            var repository = new StoreRepository();
            application[StoresKey] = repository;
        }

        public static StoreRepository FetchStore(HttpApplicationState application)
        {
            var repository = application[StoresKey];
            
            return repository == null ? new StoreRepository() : (StoreRepository)repository;
        }
    }
}
