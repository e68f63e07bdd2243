/*
 * Tests tasks, each linking a user to a store with a description. Inserts and updates go through
 * TaskRepository; reads, updates, deletes, searches and per-store stats go through TaskLogic.
 * TaskLogic.Fetch returns a list: every task for id 0, one task for an existing id, and none after
 * deletion. Reads join in the user's full name and the store's name, coordinates and chain name.
 */
using System;
using System.Linq;
using EasyTrackerDomainModel.DataAccessLayer;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    public class TaskTests : TrackerTest
    {
        public TaskTests(TrackerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void AssignEditAndRemoveTasks()
        {
            var task = new Task(NewUser().UserId, NewStore().StoreId, "盘点");
            var repository = new TaskRepository();
            repository.Insert(task);
            Assert.True(task.TaskId > 0);

            // TaskLogic.Update and TaskRepository.Update both change the description by task id.
            TaskLogic.Update(task.TaskId, "补货");
            Assert.Equal("补货", TaskLogic.Fetch(task.TaskId).Single().Description);
            repository.Update(task.TaskId, "促销");
            Assert.Equal("促销", TaskLogic.Fetch(task.TaskId).Single().Description);

            // Delete returns the rows removed: 1 the first time, 0 once the task is gone.
            Assert.Equal(1, TaskLogic.Delete(task.TaskId));
            Assert.Equal(0, TaskLogic.Delete(task.TaskId));
            Assert.Empty(TaskLogic.Fetch(task.TaskId));
        }

        [Fact]
        public void ReadAndFindTasks()
        {
            // Unique names keep each name-based search below down to this one task.
            var user = NewUser(Unique("周"), "杰");
            var store = NewStore(Unique("便利店"));
            var task = new Task(user.UserId, store.StoreId, "巡店");
            new TaskRepository().Insert(task);

            Assert.Contains(TaskLogic.Fetch(0), t => t.TaskId == task.TaskId);
            var read = TaskLogic.Fetch(task.TaskId).Single();
            Assert.Equal(user.FullName, read.UserFullName);
            Assert.Equal(store.StoreName, read.StoreName);
            Assert.Equal(39.9042m, read.Latitude);
            Assert.Equal("其他", read.ChainStoreName);
            Assert.Equal(task.TaskId, TaskLogic.FetchByUserId(user.UserId).Single().TaskId);
            Assert.Equal(task.TaskId, TaskLogic.FetchByStoreName(store.StoreName).Single().TaskId);
            Assert.Equal(task.TaskId, TaskLogic.FetchByUserFullName(user.FullName).Single().TaskId);
            // Fetch with a store name and a null user name, or the other way round, filters on the
            // one given.
            Assert.Equal(task.TaskId, TaskLogic.Fetch(store.StoreName, null).Single().TaskId);
            Assert.Equal(task.TaskId, TaskLogic.Fetch(null, user.FullName).Single().TaskId);
            // Find matches the user's last name as well as the store name.
            Assert.Equal(task.TaskId, TaskLogic.Find(user.LastName).Single().TaskId);
            Assert.Equal(task.TaskId, TaskLogic.Find(store.StoreName).Single().TaskId);
            Assert.Equal(store.StoreId, StoreHelper.GetByTaskId(task.TaskId));
            // An unknown task id throws rather than returning a default.
            Assert.ThrowsAny<Exception>(() => StoreHelper.GetByTaskId(int.MaxValue));
        }

        [Fact]
        public void StatsCountPhotosAndCheckInsPerAssignedStore()
        {
            var user = NewUser();
            var store = NewStore();
            var task = new Task(user.UserId, store.StoreId, "");
            new TaskRepository().Insert(task);
            var photos = new PhotoRepository();
            photos.Insert(new Photo(store.StoreId, user.UserId, 1, new Coordinate(39.9m, 116.4m), DateTime.Now));
            photos.Insert(new Photo(store.StoreId, user.UserId, 2, new Coordinate(39.9m, 116.4m), DateTime.Now));
            new CheckInRepository().Insert(new TaskCheckIn(task.TaskId));

            // Two photos and one task check-in today give one stat row for the assigned store,
            // with counts 2 and 1.
            var stat = TaskLogic.GetStats(user.UserId, DateTime.Today, DateTime.Today.AddDays(1)).Single();
            Assert.Equal(store.StoreId, stat.StoreId);
            Assert.Equal(2, stat.PhotoCount);
            Assert.Equal(1, stat.CheckInCount);
        }
    }
}
