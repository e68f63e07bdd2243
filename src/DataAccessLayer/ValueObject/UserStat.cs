/*
 * Carries a store's identity, coordinates, and photo and check-in counts as plain settable values.
 */
namespace EasyTrackerDomainModel.DataAccessLayer.ValueObject
{
    public class UserStat
    {
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public int PhotoCount { get; set; }
        public int CheckInCount { get; set; }
    }
}
