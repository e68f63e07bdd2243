/*
 * Tests issues that IssueFactory.CreateIssue builds, IssueRepository stores and reads, and
 * ResolveIssue resolves. The factory picks the issue subtype from IssueType and refuses
 * UnknownIssue. Resolving changes other data: a missing-task issue adds a task, a new-store issue
 * adds a store, and a wrong-location issue moves the store. Each check therefore reads its result
 * back through TaskRepository or StoreHelper.
 */
using System;
using System.Linq;
using EasyTrackerDomainModel.DataAccessLayer.Repository;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    public class IssueTests : TrackerTest
    {
        public IssueTests(TrackerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ReportReadAndDeleteIssues()
        {
            var user = NewUser("吴", "敏");
            var store = NewStore();
            var repository = new IssueRepository();
            // The issue read back is a MissingTaskIssue with a description fixed by its type, and
            // a UserFullName that joins the two names in the order passed to NewUser.
            var issue = IssueFactory.CreateIssue(IssueType.MissingTask, user.UserId, store.StoreId, store.StoreName, 0, 39.9m, 116.4m, DateTime.Now);
            repository.Insert(issue);

            Assert.True(issue.IssueId > 0);
            var read = repository.Fetch(issue.IssueId);
            Assert.IsType<MissingTaskIssue>(read);
            Assert.Equal(store.StoreName, read.StoreName);
            Assert.Equal("未将门店加入到员工的任务列表", read.IssueDescription);
            Assert.Equal("吴敏", read.UserFullName);
            Assert.Equal(issue.IssueId, repository.FetchByUserId(user.UserId).Single().IssueId);
            Assert.Equal(issue.IssueId, repository.FetchByStoreId(store.StoreId).Single().IssueId);
            Assert.Contains(repository.FetchByDate(DateTime.Today, DateTime.Today.AddDays(1)), i => i.IssueId == issue.IssueId);

            // A null store name is stored as null and is not replaced by the store's recorded
            // name.
            var unnamed = IssueFactory.CreateIssue(IssueType.WrongGPSLocation, user.UserId, store.StoreId, null, 0, 39.9m, 116.4m, DateTime.Now);
            repository.Insert(unnamed);
            Assert.Null(repository.Fetch(unnamed.IssueId).StoreName);

            repository.Delete(issue);
            // After Delete, Fetch throws ApplicationException rather than returning null.
            Assert.Throws<ApplicationException>(() => repository.Fetch(issue.IssueId));
        }

        [Fact]
        public void UnknownIssueTypesAreRefused()
        {
            Assert.Throws<ApplicationException>(() => IssueFactory.CreateIssue(IssueType.UnknownIssue, 1, 1, "", 0, 0m, 0m, DateTime.Now));
        }

        [Fact]
        public void ResolvingIssuesAddsTasksAndStoresAndMovesStores()
        {
            var user = NewUser();
            var store = NewStore();
            var repository = new IssueRepository();

            var missingTask = IssueFactory.CreateIssue(IssueType.MissingTask, user.UserId, store.StoreId, store.StoreName, 0, 39.9m, 116.4m, DateTime.Now);
            repository.Insert(missingTask);
            repository.Fetch(missingTask.IssueId).ResolveIssue();
            Assert.Equal(store.StoreId, new TaskRepository().FetchByUserId(user.UserId).Single().StoreId);

            string name = Unique("新店");
            // With store id 0, resolving adds a new store under the issue's name, found again by
            // that name; the issue's latitude becomes the store's, and the name also fills
            // AddressLine1.
            var newStore = IssueFactory.CreateIssue(IssueType.NewStore, user.UserId, 0, name, 0, 31.2304m, 121.4737m, DateTime.Now);
            repository.Insert(newStore);
            repository.Fetch(newStore.IssueId).ResolveIssue();
            var added = StoreHelper.FetchByName(name).Single();
            Assert.Equal(31.2304m, added.Latitude);
            Assert.Equal(name, added.AddressLine1);

            // Resolving writes this issue's coordinates onto the existing store.
            var wrongPlace = IssueFactory.CreateIssue(IssueType.WrongGPSLocation, user.UserId, store.StoreId, store.StoreName, 0, 40.1234m, 116.5678m, DateTime.Now);
            repository.Insert(wrongPlace);
            repository.Fetch(wrongPlace.IssueId).ResolveIssue();
            var moved = StoreHelper.GetByStoreId(store.StoreId);
            Assert.Equal(40.1234m, moved.Latitude);
            Assert.Equal(116.5678m, moved.Longitude);
        }
    }
}
