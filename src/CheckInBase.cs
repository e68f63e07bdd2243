/*
 * Shared base for check-in records. It holds the user, position and time, and gives the virtual
 * store, task, notes and check-out members neutral defaults that subclasses override where they
 * store real values. Instances come either from explicit values or from a data reader row.
 */
using System;
using System.Data;

namespace EasyTrackerDomainModel
{
    public abstract class CheckInBase : ICheckIn
    {
        protected Int32 _checkInId;
        protected Coordinate _checkInCoordinate;
        protected DateTime _createdAt;
        protected Int32 _userId;

        public Int32 CheckInId
        {
            get { return _checkInId; }
            set { _checkInId = value; }
        }

        public DateTime CreatedAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }

        /// <summary>
        /// Day part only, formatted as yyyy-MM-dd.
        /// </summary>
        public String Date
        {
            get { return _createdAt.ToString("yyyy-MM-dd"); }
        }

        public Int32 UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public Coordinate CheckInCoordinate
        {
            get { return _checkInCoordinate; }
        }

        public virtual CheckInType TheCheckInType
        {
            get
            {
                return CheckInType.RegularCheckIn;
            }
        }

        /// <summary>
        /// The base ignores writes and always reads back 0, so setting this on a type that does not
        /// override it has no effect. The same holds for StoreId, StoreName, Notes and CheckedOutAt
        /// below.
        /// </summary>
        public virtual Int32 TaskId
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public virtual Int32? StoreId
        {
            get
            {
                return null;
            }
            set
            {
            }
        }


        public virtual String StoreName
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public virtual String Notes
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        public virtual DateTime? CheckedOutAt
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Defaults to user 0 at coordinate (0, 0), stamped with the current local time.
        /// </summary>
        public CheckInBase()
        {
            this._userId = 0;
            this._checkInCoordinate = new Coordinate(0.00, 0.00);
            this._createdAt = DateTime.Now;
        }

        public CheckInBase(Int32 userId, Coordinate coordinate, DateTime createdAt)
        {
            this._userId = userId;
            this._checkInCoordinate = coordinate;
            this._createdAt = createdAt;
        }

        /// <summary>
        /// Expects the columns checkInId, checkInCoordinate, userId and createdAt. The coordinate
        /// must be a non-null SQL Server geography point, whose Lat and Long are cast from
        /// SqlDouble to Double.
        /// </summary>
        public CheckInBase(System.Data.IDataReader reader)
        {
            this._checkInId = reader.GetInt32(reader.GetOrdinal("checkInId"));
            Microsoft.SqlServer.Types.SqlGeography geo = (Microsoft.SqlServer.Types.SqlGeography)reader.GetValue(reader.GetOrdinal("checkInCoordinate"));
            _checkInCoordinate = new Coordinate((Double)geo.Lat, (Double)geo.Long);
            _userId = reader.GetInt32(reader.GetOrdinal("userId"));
            _createdAt = reader.GetDateTime(reader.GetOrdinal("createdAt"));
        }
    }
}
