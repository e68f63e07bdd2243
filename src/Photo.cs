/*
 * Represents a photo a user took at a store, with its capture time and geographic location. A
 * photo built in code gets photo id 0; rows read from the database carry the stored photo id. The
 * capture time drives both the displayed text form and the image file name. The user is looked up
 * on demand through a UserRepository.
 */
#region using

using System;
using System.Data;
using System.Data.SqlClient;
using EasyTrackerDomainModel.DataAccessLayer.Service;

#endregion

namespace EasyTrackerDomainModel
{
    public class Photo
    {
        #region data members

        private int _photoId;
        private int _storeId;
        private int _userId;
        private int _userPhotoId;
        private DateTime _createdAt;
        private Coordinate _location; 

        /// <summary>
        /// The text form of CreatedAt; the update stream writes check-in times in it too and
        /// parses both kinds back with it when sorting.
        /// </summary>
        internal const string CreatedAtFormat = "MM-dd-yyyy HH:mm:ss";

        #endregion


        #region properies

        public int UserId
        {
            get{ return _userId; }
        }

        public int StoreId
        {
            get{ return _storeId; }
        }

        public int PhotoId
        {
            get {return _photoId;}
            set{ _photoId = value; }
        }

        public int UserPhotoId
        {
            get { return _userPhotoId; }
        }

        public Coordinate Location
        {
            get { return _location; }
        }

        /// <summary>
        /// Runs a repository fetch on every read and caches nothing, so repeated reads repeat the
        /// lookup.
        /// </summary>
        public User Employee
        {
            get { return new UserRepository().Fetch( _userId ); }
        }

        public string CreatedAt
        {
            get { return _createdAt.ToString( CreatedAtFormat ); }
        }

        public DateTime CreatedAtDate
        {
            get { return _createdAt; }
        }

        /// <summary>
        /// Uses the same name as FileName, placed under the app-relative ~/Public/Images/ folder.
        /// Store 12, user 5 and user photo 3 give "12_5_3_", then the 14-digit timestamp and
        /// ".jpg".
        /// </summary>
        public string ImageUrl
        {
            get {return string.Format("~/Public/Images/{0}_{1}_{2}_{3:yyyyMMddHHmmss}.jpg", _storeId, _userId, _userPhotoId, _createdAt ); }
        }

        public string FileName
        {
            get {return string.Format("{0}_{1}_{2}_{3:yyyyMMddHHmmss}.jpg", _storeId, _userId, _userPhotoId, _createdAt ); }
        }

        #endregion


        #region constructors

        public Photo(int storeId, int userId, int userPhotoId, Coordinate coordinate, DateTime createdAt)
        {
            _photoId = 0;
            _storeId = storeId;
            _userId = userId;
            _createdAt = createdAt;
            _location = coordinate;
            _userPhotoId = userPhotoId;
        }

        internal Photo(IDataReader reader)
        {
            _photoId = reader.GetInt32( reader.GetOrdinal("photoId") );
            _storeId = reader.GetInt32( reader.GetOrdinal("storeId") );
            _userId = reader.GetInt32( reader.GetOrdinal("userId") );
            _userPhotoId = reader.GetInt32( reader.GetOrdinal("userPhotoId") );
            _createdAt = reader.GetDateTime( reader.GetOrdinal("createdAt") );
            // The coordinate column holds a SqlGeography; its Lat and Long are SqlDouble values
            // cast to double for Coordinate.
            var sqlGeography = (Microsoft.SqlServer.Types.SqlGeography)reader.GetValue( reader.GetOrdinal("photoCoordinate") );
            _location = new Coordinate( (double)sqlGeography.Lat, (double)sqlGeography.Long );
        }

        #endregion
    }
}
