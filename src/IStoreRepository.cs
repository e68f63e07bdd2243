/*
 * Contract for adding a new store and saving changes to an existing one.
 */
namespace EasyTrackerDomainModel
{
    public interface IStoreRepository
    {
        void Insert(Store store);
        void Update(Store store);

    }
}
