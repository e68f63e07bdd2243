using System;

namespace EasyTrackerDomainModel
{
    public enum UpdateType { TaskCheckIn = 1, Photo = 2 };
    public enum Role { Undefined = 0, Admin = 1, StoreManager = 2, StoreStuff = 3 }
    public enum UserStatusLevel { Active = 1, Inactive = 2 }
    public enum StoreStatusLevel { Active = 1, Suspend = 2, Cancel = 3 }
    public enum StoreImportanceLevel { ClassA = 1, ClassB = 2, ClassC = 3, ClassD = 4 }
    public enum IssueType { UnknownIssue = 0, MissingTask = 1, NewStore = 2, WrongGPSLocation=3 }

    public interface IIssue
    {
        DateTime CreatedAt { get; }
        int UserId { get; }
        String UserFullName { get; }
        int IssueId { get; set; }
        Coordinate Location { get; }
        IssueType TheIssueType { get; }
        String IssueDescription { get; }
        int? TaskId { get; }
        int? StoreId { get; }
        string StoreName { get; set; }

        void ResolveIssue();
    }
}
