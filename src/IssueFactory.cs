/*
 * Chooses the concrete issue class from an issue type, either read from a row's issueTypeId column
 * or passed in with raw values, so callers can handle every issue through IIssue.
 */
using System;

namespace EasyTrackerDomainModel
{
    public class IssueFactory
    {
        /// <summary>
        /// Each subclass constructor then reads its own extra columns from the same row; an unknown
        /// type id throws ApplicationException.
        /// </summary>
        public static IIssue CreateIssue(System.Data.IDataReader reader)
        {
            IssueType issueType = (IssueType)reader.GetInt32(reader.GetOrdinal("issueTypeId"));
            switch (issueType)
            {
                case IssueType.MissingTask:
                    return new MissingTaskIssue(reader);
                case IssueType.NewStore:
                    return new RequestNewStoreIssue(reader);
                case IssueType.WrongGPSLocation:
                    return new StoreLocationIssue(reader);
                default:
                    throw new ApplicationException("Can not find issue with given type Id");
            }
        }

        /// <summary>
        /// Not every argument is used: NewStore ignores storeId and taskId, MissingTask ignores
        /// taskId, and checkedInAt becomes the issue's creation time.
        /// </summary>
        public static IIssue CreateIssue(IssueType issueType, Int32 userId, Int32 storeId, String storeName, Int32 taskId, Decimal latitude, Decimal longitude, DateTime checkedInAt)
        {
            switch (issueType)
            {
                case IssueType.MissingTask:
                    return new MissingTaskIssue(userId, storeId, storeName, latitude, longitude, checkedInAt);
                case IssueType.NewStore:
                    return new RequestNewStoreIssue(userId, storeName, latitude, longitude, checkedInAt);
                case IssueType.WrongGPSLocation:
                    return new StoreLocationIssue(userId, storeId, storeName, taskId, latitude, longitude, checkedInAt);
                default:
                    throw new ApplicationException("Can not find issue with given type Id");
            }
        }
    }
}
