/*
 * Declares the kinds of check-in and the shape every check-in exposes. Task, notes, check-out time
 * and store sit beside the basic user, time and coordinate fields, with nullable types where a
 * check-in may lack a value.
 */
using System;

namespace EasyTrackerDomainModel
{
    /// <summary>
    /// The values are set explicitly, so an integer cast to or from CheckInType keeps its meaning
    /// if members are reordered.
    /// </summary>
    public enum CheckInType { RegularCheckIn = 1, TaskCheckIn = 2, StoreCheckIn = 3 }

    public interface ICheckIn
    {
        DateTime CreatedAt { get; }
        String Date { get; }
        int UserId { get; }
        int CheckInId { get; set; }
        Coordinate CheckInCoordinate { get; }
        CheckInType TheCheckInType { get; }

        int TaskId { get; }
        string Notes { get; }
        DateTime? CheckedOutAt { get; }
        int? StoreId { get; }
        string StoreName { get; set; }
        
    }
}
