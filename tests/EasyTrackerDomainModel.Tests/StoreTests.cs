/*
 * Tests stores through three entry points: the cached store repository from RepositoryHelper,
 * StoreLogic for queries, updates and deletes, and StoreHelper for lookups by id, name and task.
 * Stores come from NewStore unless a test builds one from an Address and a Coordinate. After
 * changes made outside the cache, Reload refreshes the Application state before the reads. Two
 * kinds of delete are checked: Delete refuses while a task refers to the store, and HardDelete
 * removes the store's tasks and photos along with it.
 */
using System;
using System.Linq;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    public class StoreTests : TrackerTest
    {
        public StoreTests(TrackerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void InsertSavesStoreWithItsAddress()
        {
            var store = new Store(Unique("店"), new Address("总店", "建国路8号", "", "朝阳区", "北京", "北京"), new Coordinate(39.9m, 116.4m), "010-1");
            // Upsert on a new store assigns a StoreId and saves the address with its own
            // AddressId; the cache then holds this same object.
            RepositoryHelper.FetchStore(Application).Upsert(store);

            Assert.True(store.StoreId > 0);
            Assert.Same(store, RepositoryHelper.FetchStore(Application).Fetch(store.StoreId));
            Assert.True(store.TheAddress.AddressId > 0);
            Assert.Equal("建国路8号", Address.Fetch(store.TheAddress.AddressId).AddressLine1);
        }

        [Fact]
        public void FetchReadsStoreWithAddressManagerTasksAndLabels()
        {
            var manager = NewUser("钱", "经理");
            var worker = NewUser("孙", "员工");
            var store = NewStore(managerId: manager.UserId);
            new TaskRepository().Insert(new Task(worker.UserId, store.StoreId, "陈列"));
            // Reload after adding the task, so the cached state matches what was written.
            Reload();

            // Fetch(0) returns all stores; a positive id returns that store alone.
            Assert.Contains(StoreLogic.Fetch(0), s => s.StoreId == store.StoreId);
            var read = StoreLogic.Fetch(store.StoreId).Single();
            // Address, coordinates and the default labels come from NewStore; the manager name and
            // assigned employees are joined in from users and tasks.
            Assert.Equal("朝阳路1号", read.AddressLine1);
            Assert.Equal(39.9042m, read.Latitude);
            Assert.Equal(116.4074m, read.Longitude);
            Assert.Equal("其他", read.ChainStoreName);
            Assert.Equal("钱经理", read.ManagerName);
            Assert.Equal(new[] { "孙员工" }, read.AssignedEmployees);
            Assert.Equal("有效", read.StoreStatusDescirption);
            Assert.Equal("D类", read.ImportanceLevelDescription);
            Assert.True(RepositoryHelper.FetchStore(Application).HaveStore(store.StoreId));
            Assert.Equal(store.StoreName, StoreHelper.GetByStoreId(store.StoreId).StoreName);
            Assert.True(StoreHelper.HaveStore(store.StoreId));
        }

        [Fact]
        public void UnknownStoreIsNotFound()
        {
            Assert.Null(StoreHelper.GetByStoreId(int.MaxValue));
            Assert.False(StoreHelper.HaveStore(int.MaxValue));
            Assert.False(RepositoryHelper.FetchStore(Application).HaveStore(int.MaxValue));
            // The ref count starts at -1; the return value 0 shows nothing was deleted.
            int affectedRows = -1;
            Assert.Equal(0, StoreLogic.Delete(int.MaxValue, ref affectedRows));
        }

        [Fact]
        public void UpdateChangesStoreAndAddress()
        {
            var store = NewStore();
            // The importance level is passed as an int cast from the enum; ClassA reads back
            // through its description.
            StoreLogic.Update("新名", "新路2号", "3层", "海淀区", "北京", "北京", 40.0001m, 116.3m, "010-2", store.StoreId,
                (int)StoreImportanceLevel.ClassA, 1, 0, "别名", "S-9");
            Reload();

            var read = StoreHelper.GetByStoreId(store.StoreId);
            Assert.Equal("新名", read.StoreName);
            Assert.Equal("新路2号", read.AddressLine1);
            Assert.Equal("海淀区", read.District);
            Assert.Equal(40.0001m, read.Latitude);
            Assert.Equal("A类", read.ImportanceLevelDescription);
            Assert.Equal("S-9", read.StoreCode);

            // Address.Update writes the address row directly by its id.
            Address.Update(store.TheAddress.AddressId, "分店", "西路", "", "西城区", "北京", "北京");
            Assert.Equal("西城区", Address.Fetch(store.TheAddress.AddressId).District);
        }

        [Fact]
        public void FindAndFilterStores()
        {
            string name = Unique("超市");
            var store = NewStore(name);
            var user = NewUser();
            new TaskRepository().Insert(new Task(user.UserId, store.StoreId, ""));

            // Find matches a name from its third character on, and also an address fragment.
            Assert.Contains(StoreLogic.Find(name.Substring(2)), s => s.StoreId == store.StoreId);
            Assert.Contains(StoreLogic.Find("朝阳路"), s => s.StoreId == store.StoreId);
            // Fetch by name trims the spaces around it.
            Assert.Equal(store.StoreId, StoreLogic.Fetch(" " + name + " ").Single().StoreId);
            Assert.Equal(store.StoreId, StoreLogic.FetchByStoreName(name).Single().StoreId);
            Assert.True(RepositoryHelper.FetchStore(Application).ExistsName(name));
            // FetchByName matches part of a name, while ExistsName needs the whole name.
            Assert.Equal(store.StoreId, StoreHelper.FetchByName(name.Substring(2)).Single().StoreId);
            Assert.True(StoreHelper.ExistsName(name));
            Assert.False(StoreHelper.ExistsName(name.Substring(2)));
            // NewStore's store is found under ClassD and not under ClassA.
            Assert.Contains(StoreLogic.FetchByCategory("", (int)StoreImportanceLevel.ClassD, 1), s => s.StoreId == store.StoreId);
            Assert.DoesNotContain(StoreLogic.FetchByCategory("", (int)StoreImportanceLevel.ClassA, 0), s => s.StoreId == store.StoreId);
            // The boolean flips the result: false lists the user's assigned store, true leaves it
            // out.
            Assert.Equal(store.StoreId, StoreLogic.FetchByUserId(user.UserId, false).Single().StoreId);
            Assert.DoesNotContain(StoreLogic.FetchByUserId(user.UserId, true), s => s.StoreId == store.StoreId);
        }

        [Fact]
        public void DeleteIsRefusedWhileTheStoreHasTasks()
        {
            var store = NewStore();
            var task = new Task(NewUser().UserId, store.StoreId, "");
            new TaskRepository().Insert(task);
            int affectedRows = -1;

            // While a task refers to the store, Delete returns 0 and the store stays; once the
            // task is deleted, it returns 1.
            Assert.Equal(0, StoreLogic.Delete(store.StoreId, ref affectedRows));
            Assert.True(StoreHelper.HaveStore(store.StoreId));

            TaskLogic.Delete(task.TaskId);
            Assert.Equal(1, StoreLogic.Delete(store.StoreId, ref affectedRows));
            Assert.False(StoreHelper.HaveStore(store.StoreId));
            // A deleted store also drops out of Fetch(0).
            Assert.DoesNotContain(StoreLogic.Fetch(0), s => s.StoreId == store.StoreId);
        }

        [Fact]
        public void HardDeleteRemovesTheStoreAndWhatHangsOnIt()
        {
            var store = NewStore();
            var user = NewUser();
            new TaskRepository().Insert(new Task(user.UserId, store.StoreId, ""));
            new PhotoRepository().Insert(new Photo(store.StoreId, user.UserId, 1, new Coordinate(39.9m, 116.4m), DateTime.Now));

            // HardDelete succeeds even with a task and a photo on the store, and removes both.
            Assert.True(StoreLogic.HardDelete(store.StoreId));
            Assert.False(StoreHelper.HaveStore(store.StoreId));
            Assert.DoesNotContain(StoreLogic.Fetch(0), s => s.StoreId == store.StoreId);
            Assert.Empty(new TaskRepository().FetchByStoreId(store.StoreId));
            Assert.Empty(new PhotoRepository().FetchByUserId(user.UserId));
        }
    }
}
