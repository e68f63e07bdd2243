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
            // Every value other than RegularCheckIn and StoreCheckIn, including undefined ones,
            // falls through to TaskCheckIn.
            Int32 checkInType = reader.GetInt32(reader.GetOrdinal("checkInType"));
            if (checkInType == (Int32)CheckInType.RegularCheckIn)
            {
                return new RegularCheckIn(reader);
            }
            if (checkInType == (Int32)CheckInType.StoreCheckIn)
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
