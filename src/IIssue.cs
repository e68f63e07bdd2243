/*
 * Declares the issue kinds and the contract for a reported issue: reporter, time, location,
 * optional task and store, and a resolve action; only IssueId and StoreName can be set.
 */
using System;

namespace EasyTrackerDomainModel
{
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
