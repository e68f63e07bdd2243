/*
 * Represents an issue of type MissingTask that is tied to a store through both of its
 * constructors, and resolves it by creating a task for that store.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.SqlServer.Types;

namespace EasyTrackerDomainModel
{
    public class MissingTaskIssue: IssueBase
    {
        public override IssueType TheIssueType
        {
            get { return IssueType.MissingTask; }
        }

        public MissingTaskIssue(IDataReader reader)
            : base(reader)
        {
            // The row must have a non-null storeId and storeName, since GetInt32 and GetString
            // fail on NULL.
            StoreId = reader.GetInt32(reader.GetOrdinal("storeId"));
            StoreName = reader.GetString(reader.GetOrdinal("storeName"));
        }

        public MissingTaskIssue(int userId, int storeId, string storeName,decimal latitude, decimal longitude, DateTime createdAt)
            : base(userId, latitude, longitude, createdAt)
        {
            StoreId = storeId;
            StoreName = storeName;
        }

        public override void ResolveIssue()
        {
            // The new task links the issue's user and store with an empty description;
            // TaskRepository performs the insert.
            Task task = new Task(UserId, StoreId.Value, "");
            TaskRepository rep = new TaskRepository();
            rep.Insert(task);
        }


    }
}
