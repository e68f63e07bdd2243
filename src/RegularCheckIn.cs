/*
 * Plain check-in carrying only the base user, position and time, reported as
 * CheckInType.RegularCheckIn.
 */
using System;

namespace EasyTrackerDomainModel
{
    public class RegularCheckIn : CheckInBase
    {
        public RegularCheckIn(Int32 userId, Coordinate coordinate, DateTime createdAt)
            : base(userId, coordinate, createdAt)
        {
        }

        /// <summary>
        /// Reads only the base columns from the row.
        /// </summary>
        public RegularCheckIn(System.Data.IDataReader reader)
            : base(reader)
        {
        }

        public override CheckInType TheCheckInType
        {
            get { return CheckInType.RegularCheckIn; }
        }
    }
}
