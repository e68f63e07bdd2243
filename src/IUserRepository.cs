/*
 * Contract for fetching one user or all users, and for inserting, updating and deleting one.
 */
using System.Collections.Generic;

namespace EasyTrackerDomainModel
{
    public interface IUserRepository
    {
        User Fetch(int userId);
        IList<User> FetchAll();
        void Insert(User user);
        void Update(User user);
        void Delete(User user);
    }
}
