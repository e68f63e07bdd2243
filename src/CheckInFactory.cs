/*
 * Picks the check-in class for a reader row from its checkInType column.
 */
using System;
using System.Data;

namespace EasyTrackerDomainModel
{
    public class CheckInFactory
    {
        public static ICheckIn CreateCheckIn(IDataReader reader)
        {
            // A value of 1 gives RegularCheckIn and 3 gives StoreCheckIn. Every other value,
            // including undefined ones, falls through to TaskCheckIn.
            Int32 ordinal = reader.GetInt32(reader.GetOrdinal("checkInType"));
            if (ordinal == 1)
            {
                return new RegularCheckIn(reader);
            }
            if (ordinal == 3)
            {
                return new StoreCheckIn(reader);
            }
            else
            {
                return new TaskCheckIn(reader);
            }
        }

    }
}
