/*
 * Contract for loading a user's or a store's check-ins between two dates, and for saving a new
 * one.
 */
using System;
using System.Collections.Generic;
namespace EasyTrackerDomainModel
{
    public interface ICheckInRepository
    {
        IList<ICheckIn> FetchCheckInByUserId(int userId, DateTime fromDate, DateTime toDate);
        IList<ICheckIn> FetchCheckInByStoreId(int storeId, DateTime fromDate, DateTime toDate);

        void Insert(ICheckIn checkId);
    }
}
