/*
 * Exercises user accounts end to end against the database shared through the TrackerFixture that
 * the base class receives. Tests create users through the employee repository and UserLogic, and
 * check profile reads, search, soft and hard deletion, passwords, device binding and the role
 * provider reached through System.Web.Security.Roles. Tests that write through UserLogic, Bind or
 * a delete call Reload before reading back. Several assertions depend on names made by Unique not
 * already existing, as in the -1 lookup and the single-row prefix matches.
 */
using System;
using System.Configuration.Provider;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Security;
using EasyTrackerDomainModel.DataAccessLayer.Repository;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    public class AccountTests : TrackerTest
    {
        public AccountTests(TrackerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void InsertGivesIdAndDefaultPassword()
        {
            // Insert gets no password here, so the assertion below shows the repository gives
            // every new account UserHelper.DefaultPassword and writes the generated id back onto
            // the object.
            var user = new User("小明", "王", "wang@example.com", "13800000000", Unique("user"));
            RepositoryHelper.FetchEmployee(Application).Insert(user);

            Assert.True(user.UserId > 0);
            Assert.True(UserHelper.Validate(user.UserName, UserHelper.DefaultPassword));
        }

        [Fact]
        public void FetchReadsAccountsWithDevicesAndStatus()
        {
            var user = NewUser();
            UserHelper.Bind(user.UserName, "phone-a,phone-b");
            Reload();

            // Fetch(0) returns all accounts, while a real id returns a one-element sequence.
            Assert.Contains(UserLogic.Fetch(0), u => u.UserId == user.UserId);
            var read = UserLogic.Fetch(user.UserId).Single();
            Assert.Equal(user.UserName, read.UserName);
            // The devices come back as one comma-joined string in no fixed order, so they are
            // split and sorted before comparing.
            Assert.Equal(new[] { "phone-a", "phone-b" }, read.DeviceId.Split(',').OrderBy(d => d));
            Assert.Equal("有效", read.UserStatusDescription);
        }

        [Fact]
        public void UpdateChangesProfileAndBindsDevices()
        {
            var user = NewUser();
            // The arguments are the first name and then the last name, and FullName puts the last
            // name first, so the read-back full name is the last name followed by the first.
            UserLogic.Update(user.UserId, "大伟", "李", "li@example.com", "13900000000", user.UserName, "E-100", "pad-1");
            Reload();

            var read = UserLogic.Fetch(user.UserId).Single();
            Assert.Equal("李大伟", read.FullName);
            Assert.Equal("E-100", read.EmployeeCode);
            Assert.Equal("pad-1", read.DeviceId);
        }

        [Fact]
        public void FindMatchesNamesEmailsAndCodes()
        {
            var user = NewUser(Unique("赵"), "四");

            // Find matches partial text: the first ten characters of the email are enough to
            // return the account.
            Assert.Contains(UserLogic.Find(user.Email.Substring(0, 10)), u => u.UserId == user.UserId);
            Assert.Contains(UserLogic.Find(user.LastName + "四"), u => u.UserId == user.UserId);
            Assert.Equal(user.UserId, UserLogic.Fetch(user.FullName).Single().UserId);
            Assert.Equal(user.UserId, UserLogic.FetchByFullName(user.LastName).Single().UserId);
            // Dropping the last character still returns exactly this account, which shows
            // FetchByUserName matches by prefix.
            Assert.Equal(user.UserId, RepositoryHelper.FetchEmployee(Application).FetchByUserName(user.UserName.Substring(0, user.UserName.Length - 1)).Single().UserId);
            // An empty search term returns no accounts rather than all of them.
            Assert.Empty(UserLogic.Find(""));
        }

        [Fact]
        public void PrefixLookupPutsTheExactNameFirst()
        {
            string name = Unique("user");
            // This name extends the exact one by one character, so both accounts match a prefix
            // search on name. The longer one is inserted first, which shows the exact match wins
            // whatever the insert order.
            var longer = new User("甲", "张", "a@example.com", "1", name + "a");
            var exact = new User("乙", "张", "b@example.com", "2", name);
            RepositoryHelper.FetchEmployee(Application).Insert(longer);
            RepositoryHelper.FetchEmployee(Application).Insert(exact);

            Assert.Equal(exact.UserId, UserHelper.FetchUserIdByUserName(name));
            // When nothing matches, the lookup returns -1 instead of throwing.
            Assert.Equal(-1, UserHelper.FetchUserIdByUserName(Unique("nobody")));
        }

        [Fact]
        public void DeleteMarksTheAccountInactive()
        {
            var user = NewUser();
            // Delete is a soft delete: the row stays readable and only its status changes to
            // Inactive.
            UserLogic.Delete(user.UserId);
            Reload();

            var read = UserLogic.Fetch(user.UserId).Single();
            Assert.Equal(UserStatusLevel.Inactive, read.UserStatusId);
            Assert.Equal("隐藏", read.UserStatusDescription);
        }

        [Fact]
        public void HardDeleteRemovesEverythingAndHandsStoresToDefaultManager()
        {
            var user = NewUser();
            // The user is linked to a store, a task, a check-in, a photo, a device, a role and an
            // issue. HardDelete must clear or reassign each of them.
            var store = NewStore(managerId: user.UserId);
            new TaskRepository().Insert(new Task(user.UserId, store.StoreId, "巡店"));
            new DataAccessLayer.CheckInRepository().Insert(new RegularCheckIn(user.UserId, new Coordinate(39.9m, 116.4m), DateTime.Now));
            new PhotoRepository().Insert(new Photo(store.StoreId, user.UserId, 1, new Coordinate(39.9m, 116.4m), DateTime.Now));
            UserHelper.Bind(user.UserName, "gone-device");
            UserHelper.AddUserToRoles(user.UserName, "Admin");
            new IssueRepository().Insert(IssueFactory.CreateIssue(IssueType.NewStore, user.UserId, 0, "新店", 0, 39.9m, 116.4m, DateTime.Now));

            RepositoryHelper.FetchEmployee(Application).HardDelete(user);
            Reload();

            Assert.DoesNotContain(UserLogic.Fetch(0), u => u.UserId == user.UserId);
            Assert.Empty(new TaskRepository().FetchByUserId(user.UserId));
            Assert.Empty(new DataAccessLayer.CheckInRepository().FetchCheckInByUserId(user.UserId, DateTime.Today, DateTime.Today.AddDays(1)));
            Assert.Empty(new IssueRepository().FetchByUserId(user.UserId));
            Assert.Empty(new PhotoRepository().FetchByUserId(user.UserId));
            Assert.Null(UserHelper.FetchByDeviceId("gone-device"));
            // The store is not removed. Its manager is reset to UserHelper.DefaultManagerId.
            Assert.Equal(UserHelper.DefaultManagerId, StoreHelper.GetByStoreId(store.StoreId).ManagerId);
        }

        [Fact]
        public void UnknownUserIdThrows()
        {
            // ToList forces the query to run, so an exception raised lazily during enumeration
            // still occurs inside Assert.Throws.
            Assert.Throws<ApplicationException>(() => UserLogic.Fetch(int.MaxValue).ToList());
        }

        [Fact]
        public void ChangePasswordNeedsTheOldOne()
        {
            var user = NewUser();

            Assert.False(UserHelper.Validate(user.UserName, "wrong"));
            Assert.False(UserHelper.Validate(Unique("nobody"), UserHelper.DefaultPassword));
            // An unknown user cannot change a password, even when given the default one.
            Assert.False(UserHelper.ChangePassword(Unique("nobody"), UserHelper.DefaultPassword, "new-secret"));
            Assert.False(UserHelper.ChangePassword(user.UserName, "wrong", "new-secret"));
            Assert.True(UserHelper.ChangePassword(user.UserName, UserHelper.DefaultPassword, "new-secret"));
            Assert.True(UserHelper.Validate(user.UserName, "new-secret"));
            // After a change the old default password no longer validates.
            Assert.False(UserHelper.Validate(user.UserName, UserHelper.DefaultPassword));
        }

        [Fact]
        public void DevicesBindFindAndUnbind()
        {
            var user = NewUser();
            string device = Unique("imei");

            // Bind returns the number of devices bound, here 1 for a single id.
            Assert.Equal(1, UserHelper.Bind(user.UserName, device));
            Assert.Equal(user.UserId, UserHelper.FetchByDeviceId(device).UserId);
            Assert.Equal(user.UserId, RepositoryHelper.FetchEmployee(Application).FetchByDeviceId(device).Single().UserId);
            Assert.Equal(user.UserId, UserDeviceMappingService.GetUserByDeviceId(device).Single().UserId);

            Assert.True(UserHelper.Unbind(user.UserName, device));
            // Unbinding an already unbound device returns false rather than throwing.
            Assert.False(UserHelper.Unbind(user.UserName, device));
            Assert.Null(UserHelper.FetchByDeviceId(device));
        }

        [Fact]
        public void RoleManagerAddsAndReadsRoles()
        {
            var user = NewUser();

            Roles.AddUsersToRoles(new[] { user.UserName }, new[] { "Admin", "业务员" });

            // The role provider accepts both forms of a role name. The second name is stored and
            // read back as StoreStuff, so results come out in the internal form.
            Assert.Equal(new[] { "Admin", "StoreStuff" }, Roles.GetRolesForUser(user.UserName).OrderBy(r => r));
            Assert.True(Roles.IsUserInRole(user.UserName, "管理员"));
            Assert.True(Roles.IsUserInRole(user.UserName, "StoreStuff"));
            Assert.False(Roles.IsUserInRole(user.UserName, "经理"));
            Assert.Equal("业务员", RoleHelper.FindRoleByRoleName("StoreStuff").ToFriendlyString());
        }

        [Fact]
        public void RoleManagerRefusesRepeatedPairsAndUnknownRoles()
        {
            var user = NewUser();
            Roles.AddUsersToRoles(new[] { user.UserName }, new[] { "经理" });

            // The first form of this role resolves to StoreManager, so this call repeats an
            // existing pair and the provider rejects it. An unknown role name is rejected the same
            // way.
            Assert.Throws<ProviderException>(() => Roles.AddUsersToRoles(new[] { user.UserName }, new[] { "StoreManager" }));
            Assert.Throws<ProviderException>(() => Roles.AddUsersToRoles(new[] { user.UserName }, new[] { "Boss" }));
            // The failed calls left nothing behind: only the original role remains.
            Assert.Equal(new[] { "StoreManager" }, Roles.GetRolesForUser(user.UserName));
            // UserHelper.AddUserToRoles skips the provider's checks, so the repeated pair is
            // rejected by the database itself as a SqlException.
            Assert.Throws<SqlException>(() => UserHelper.AddUserToRoles(user.UserName, "经理"));
        }
    }
}
