/*
 * Exercises CheckInRepository and CheckInLogic against the fixture's database with three check-in
 * kinds: RegularCheckIn with a Coordinate, TaskCheckIn tied to a task, and StoreCheckIn tied to a
 * store id or a typed store name. Tests create a user and store, add tasks through NewTask and
 * insert check-ins. They then read them back by id, date, user, store and task, and through report
 * queries that join check-ins, tasks and photos. Fetch returns the concrete subtype, so tests cast
 * the result or assert on its type.
 */
using System;
using System.Linq;
using EasyTrackerDomainModel.DataAccessLayer;
using EasyTrackerDomainModel.DataAccessLayer.ValueObject;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    public class CheckInTests : TrackerTest
    {
        public CheckInTests(TrackerFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Inserts the task so a TaskCheckIn, which takes only a task id, can be tied to it; the
        /// returned task carries the TaskId set by Insert.
        /// </summary>
        Task NewTask(User user, Store store)
        {
            var task = new Task(user.UserId, store.StoreId, "巡店");
            new TaskRepository().Insert(task);
            return task;
        }

        [Fact]
        public void RecordAndCheckOut()
        {
            var user = NewUser();
            var store = NewStore();
            var repository = new CheckInRepository();
            var regular = new RegularCheckIn(user.UserId, new Coordinate(31.2304m, 121.4737m), DateTime.Now);
            // Only the task id is given; the assertions below show that UserId and StoreId are
            // filled from the task once the check-in is stored.
            var taskCheckIn = new TaskCheckIn(NewTask(user, store).TaskId) { Notes = "到店" };
            // An empty name with a known store id: the stored check-in reads back with the store's
            // recorded name.
            var atStore = new StoreCheckIn(store.StoreId, "", user.UserId, 39.9, 116.4) { CheckedInAt = DateTime.Now };
            repository.Insert(regular);
            repository.Insert(taskCheckIn);
            repository.Insert(atStore);

            Assert.True(regular.CheckInId > 0);
            Assert.Equal(user.UserId, taskCheckIn.UserId);
            Assert.Equal(store.StoreId, ((TaskCheckIn)repository.Fetch(taskCheckIn.CheckInId)).StoreId);
            Assert.Null(repository.Fetch(taskCheckIn.CheckInId).CheckedOutAt);
            Assert.Equal(store.StoreName, repository.Fetch(atStore.CheckInId).StoreName);

            // Checking out means setting CheckedOutAt and calling Update, which reports one
            // changed row; the time read back must equal 18:00 today exactly.
            taskCheckIn.CheckedOutAt = DateTime.Today.AddHours(18);
            Assert.Equal(1, repository.Update(taskCheckIn));
            Assert.Equal(DateTime.Today.AddHours(18), repository.Fetch(taskCheckIn.CheckInId).CheckedOutAt);
        }

        [Fact]
        public void StoreCheckInKeepsTheTypedNameOfAStoreNotOnRecord()
        {
            // Store id 0 means no store on record: the typed name is kept and StoreId reads back
            // as null.
            var checkIn = new StoreCheckIn(0, "路边小店", NewUser().UserId, 39.9, 116.4) { CheckedInAt = DateTime.Now };
            new CheckInRepository().Insert(checkIn);

            var read = new CheckInRepository().Fetch(checkIn.CheckInId);
            Assert.IsType<StoreCheckIn>(read);
            Assert.Equal("路边小店", read.StoreName);
            Assert.Null(read.StoreId);

            // With no CheckedInAt set, the stored CreatedAt still falls on today.
            var unstamped = new StoreCheckIn(0, "路边小店", checkIn.UserId, 39.9, 116.4);
            new CheckInRepository().Insert(unstamped);
            Assert.Equal(DateTime.Today, new CheckInRepository().Fetch(unstamped.CheckInId).CreatedAt.Date);
        }

        [Fact]
        public void ReadCheckInsByDateUserStoreAndTask()
        {
            var user = NewUser();
            var store = NewStore();
            var task = NewTask(user, store);
            var repository = new CheckInRepository();
            var today = new TaskCheckIn(task.TaskId);
            // One day back, this check-in is outside today's windows but inside the user query,
            // which starts two days back.
            var yesterday = new TaskCheckIn(task.TaskId) { CheckedInAt = DateTime.Now.AddDays(-1) };
            var regular = new RegularCheckIn(user.UserId, new Coordinate(39.9m, 116.4m), DateTime.Now);
            repository.Insert(today);
            repository.Insert(yesterday);
            repository.Insert(regular);

            Assert.IsType<RegularCheckIn>(repository.Fetch(regular.CheckInId));
            Assert.Contains(repository.FetchCheckInByDate(DateTime.Today, DateTime.Today.AddDays(1)), c => c.CheckInId == today.CheckInId);
            // The user query returns all three kinds; the expected order is yesterday's check-in
            // first, then today's two in the order they were created.
            Assert.Equal(new[] { yesterday.CheckInId, today.CheckInId, regular.CheckInId },
                repository.FetchCheckInByUserId(user.UserId, DateTime.Today.AddDays(-2), DateTime.Today.AddDays(1)).Select(c => c.CheckInId));
            // The store and task-and-date queries each yield only today's task check-in: the
            // regular one has no store and yesterday's is out of range.
            Assert.Equal(new[] { today.CheckInId }, repository.FetchCheckInByStoreId(store.StoreId, DateTime.Today, DateTime.Today.AddDays(1)).Select(c => c.CheckInId));
            Assert.Equal(new[] { today.CheckInId }, repository.FetchTaskCheckInByTaskIdAndDate(task.TaskId, DateTime.Today).Select(c => c.CheckInId));
            // An unknown id gives null here, whereas IssueRepository.Fetch throws.
            Assert.Null(repository.Fetch(int.MaxValue));
        }

        [Fact]
        public void ReportsJoinCheckInsTasksAndPhotos()
        {
            var user = NewUser();
            var store = NewStore();
            var task = NewTask(user, store);
            var repository = new CheckInRepository();
            // Ten minutes back, this check-in comes before the photo taken five minutes back and
            // the task check-in made now, giving the feed order checked below.
            repository.Insert(new TaskCheckIn(task.TaskId) { Notes = "缺货", CheckedInAt = DateTime.Now.AddMinutes(-10) });
            repository.Insert(new TaskCheckIn(task.TaskId));
            repository.Insert(new StoreCheckIn(store.StoreId, "", user.UserId, 39.9, 116.4) { CheckedInAt = DateTime.Now });
            new PhotoRepository().Insert(new Photo(store.StoreId, user.UserId, 7, new Coordinate(39.9m, 116.4m), DateTime.Now.AddMinutes(-5)));
            DateTime from = DateTime.Today, to = DateTime.Today.AddDays(1);

            // Filtering on this user keeps other tests' rows out of the feed.
            var feed = CheckInLogic.FetchCheckInsByDate(from, to).Where(u => u.UserId == user.UserId).ToList();
            // The feed holds three entries; the store check-in inserted above is not among them.
            Assert.Equal(new[] { UpdateType.TaskCheckIn, UpdateType.Photo, UpdateType.TaskCheckIn }, feed.Select(u => u.TheUpdateType).ToArray());
            // The photo entry's URL starts with the store id, the user id and the photo's per-user
            // number 7.
            Assert.StartsWith(string.Format("Public/Images/{0}_{1}_7_", store.StoreId, user.UserId), feed[1].PhotoUrl);
            Assert.Equal(2, CheckInLogic.FetchTaskCheckInsCountByStoreId(store.StoreId, from, to));
            Assert.Equal("缺货", CheckInLogic.FetchTaskCheckInByUserId(user.UserId, from, to).Single().Notes);
            Assert.Equal(store.StoreName, CheckInLogic.FetchTaskCheckInByStoreId(store.StoreId, from, to).Single().StoreName);

            // The per-user stat row gives its counts as strings.
            var stat = CheckInLogic.FetchCheckInsStatByUserId(user.UserId, from, to).Single();
            Assert.Equal(store.StoreId, stat.StoreId);
            Assert.Equal("1", stat.PhotoCount);
            Assert.Equal("1", stat.TaskCheckInCount);
            Assert.Equal("1", stat.StoreCheckInCount);

            // Each report header is a single row; its length is the column count.
            Assert.Equal(8, UpdateStream.GetReportHeader().Single().Length);
            Assert.Equal(5, CheckInReportItemByUser.GetReportHeader().Single().Length);
            Assert.Equal(8, StoreReportItem.GetReportHeader().Single().Length);
            Assert.Equal(4, TaskReportItem.GetReportHeader().Single().Length);
        }
    }
}
