/*
 * Contract for listing photos by store or by user, and for adding or updating one.
 */
using System.Collections.Generic;

namespace EasyTrackerDomainModel
{
    public interface IPhotoRepository
    {
        IList<Photo> FetchByStoreId(int storeId);
        IList<Photo> FetchByUserId(int userId);
        void Insert(Photo photo);
        void Update(Photo photo);
    }
}
