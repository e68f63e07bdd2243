/*
 * Check-in made at a shop, adding a store id, store name and notes to the base fields. A new
 * check-in resolves a known store id against the store repository, while a stored check-in is
 * rebuilt from a reader row.
 */
using System;
using System.Text;

namespace EasyTrackerDomainModel
{
    public class StoreCheckIn : CheckInBase
    {
        private Int32 _taskId;
        private Int32? _storeId;
        private String _storeName;
        private String _notes;

        public override Int32? StoreId
        {
            get { return _storeId; }
            set { _storeId = value; }
        }

        public override String StoreName
        {
            get { return _storeName; }
            set { _storeName = value; }
        }

        public override String Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }

        /// <summary>
        /// Another name for the same field as CreatedAt, so setting either one changes both.
        /// </summary>
        public DateTime CheckedInAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }

        /// <summary>
        /// A non-zero storeId is looked up; when the store is found it supplies the name and
        /// storeName is ignored, and when it is not found both id and name stay null. A storeId of
        /// zero stores a null id with the given name.
        /// </summary>
        public StoreCheckIn(Int32 storeId, String storeName, Int32 userId, Double latitude, Double longitude)
        {
            if (storeId != 0)
            {
                var storeRepository = DataAccessLayer.Service.RepositoryHelper.FetchStore(System.Web.HttpContext.Current.Application);
                Store store = storeRepository.Fetch(storeId);
                if (store != null)
                {
                    _storeId = storeId;
                    _storeName = store.StoreName;
                }
            }
            else 
            {
                _storeId = null;
                _storeName = storeName;
            }
            _checkInCoordinate = new Coordinate(latitude, longitude);
            _createdAt = DateTime.Now;
            _userId = userId;
            _notes = "";
        }

        /// <summary>
        /// storeId may be NULL in the row and then stays null; taskId, storeName and notes must be
        /// present.
        /// </summary>
        public StoreCheckIn(System.Data.IDataReader reader)
            : base(reader)
        {
            _taskId = reader.GetInt32(reader.GetOrdinal("taskId"));
            if (!reader.IsDBNull(reader.GetOrdinal("storeId")))
            {
                _storeId = reader.GetInt32(reader.GetOrdinal("storeId"));
            }
            _storeName = reader.GetString(reader.GetOrdinal("storeName"));
            _notes = reader.GetString(reader.GetOrdinal("notes"));
        }

        public override CheckInType TheCheckInType
        {
            get { return CheckInType.StoreCheckIn; }
        }
    }
}
