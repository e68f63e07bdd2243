using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Web.Security;
using EasyTrackerDomainModel;
using EasyTrackerDomainModel.DataAccessLayer;
using EasyTrackerDomainModel.DataAccessLayer.Repository;
using EasyTrackerDomainModel.DataAccessLayer.Service;

namespace Example
{
    /// <summary>
    /// Does what a web application's start does, then walks once through accounts, stores, tasks,
    /// check-ins, photos, issues, the update feed and e-mail, printing what comes back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.OutputEncoding = new UTF8Encoding(false);

            // The host's part, Mono-specific: once System.Web is touched (new HttpRequest), Mono
            // switches ConfigurationManager to the web configuration. Marking the AppDomain as a
            // web application rooted here keeps it reading Example.exe.config (role manager
            // included). Under IIS or mod_mono the host sets these itself.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");

            // What Application_Start and a request give the library: the current HttpContext and
            // the cached repositories in its application state.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            HttpApplicationState app = HttpContext.Current.Application;
            Reload(app);

            // Account: insert, role, device, default password.
            string userName = "zhang" + DateTime.Now.ToString("HHmmss");
            var user = new User("伟", "张", userName + "@example.com", "13800000000", userName);
            RepositoryHelper.FetchEmployee(app).Insert(user);
            Reload(app);
            Console.WriteLine("用户:     {0} (id {1}, {2})", user.FullName, user.UserId, user.UserName);

            Roles.AddUsersToRoles(new[] { userName }, new[] { "业务员" });
            Console.WriteLine("角色:     {0}", string.Join(", ", Roles.GetRolesForUser(userName)));

            string device = "imei-" + userName;
            UserHelper.Bind(userName, device);
            Console.WriteLine("设备:     {0} -> {1}", device, UserHelper.FetchByDeviceId(device).FullName);
            Console.WriteLine("默认密码: {0}", UserHelper.Validate(userName, UserHelper.DefaultPassword) ? "有效" : "无效");

            // Store, managed by the new user.
            var store = new Store("王府井店", new Address("总店", "王府井大街1号", "2层", "东城区", "北京", "北京"), new Coordinate(39.9042m, 116.4074m), "010-12345678");
            store.ManagerId = user.UserId;
            RepositoryHelper.FetchStore(app).Insert(store);
            Reload(app);
            Store read = StoreLogic.Fetch(store.StoreId).Single();
            Console.WriteLine("门店:     {0} (id {1})", read.StoreName, read.StoreId);
            Console.WriteLine("地址:     {0}", read.TheAddress);
            Console.WriteLine("连锁:     {0}", read.ChainStoreName);
            Console.WriteLine("店长:     {0}", read.ManagerName);
            Console.WriteLine("坐标:     {0}, {1}", read.Latitude, read.Longitude);

            // Task, check-in and photo.
            var task = new Task(user.UserId, store.StoreId, "巡店并检查陈列");
            new TaskRepository().Insert(task);
            Console.WriteLine("任务:     id {0}: {1}", task.TaskId, task.Description);

            var checkIn = new TaskCheckIn(task.TaskId) { Notes = "货架已补满" };
            new CheckInRepository().Insert(checkIn);
            Console.WriteLine("签到:     id {0} at {1:HH:mm:ss}", checkIn.CheckInId, checkIn.CreatedAt);

            var photo = new Photo(store.StoreId, user.UserId, 1, new Coordinate(39.9042m, 116.4074m), DateTime.Now);
            new PhotoRepository().Insert(photo);
            Console.WriteLine("照片:     id {0}: {1}", photo.PhotoId, photo.FileName);

            // Issue: the store's GPS position is wrong; resolving it moves the store.
            IIssue issue = IssueFactory.CreateIssue(IssueType.WrongGPSLocation, user.UserId, store.StoreId, store.StoreName, task.TaskId, 39.9087m, 116.3975m, DateTime.Now);
            new IssueRepository().Insert(issue);
            Console.WriteLine("问题:     id {0}: {1} ({2})", issue.IssueId, issue.IssueDescription, issue.UserFullName);
            issue.ResolveIssue();
            Reload(app);
            read = StoreLogic.Fetch(store.StoreId).Single();
            Console.WriteLine("新坐标:   {0}, {1}", read.Latitude, read.Longitude);

            // Update feed for today.
            Console.WriteLine("今日动态:");
            foreach (UpdateStream update in CheckInLogic.FetchCheckInsByDate(DateTime.Today, DateTime.Today.AddDays(1)))
            {
                Console.WriteLine("  {0,-11} {1,-19} {2} @ {3}: {4}", update.TheUpdateType, update.CreatedAt, update.UserFullName, update.StoreName,
                    update.TheUpdateType == UpdateType.Photo ? update.PhotoUrl : update.Notes);
            }

            // E-mail. Trusting the stand-in's self-signed certificate is the caller's choice.
            ServicePointManager.ServerCertificateValidationCallback = delegate { return true; };
            var template = new EmailTemplate
            {
                Subject = "门店位置已更新: " + store.StoreName,
                Message = string.Format("{0} 报告了{1}, 新坐标 {2}, {3}.", user.FullName, issue.IssueDescription, read.Latitude, read.Longitude)
            };
            using (var client = new EasyTrackerSMTPClient())
            {
                client.Send(new MailMessage("tracker@localhost", "manager@example.com", template.Subject, template.Message)
                {
                    BodyEncoding = Encoding.UTF8,
                    SubjectEncoding = Encoding.UTF8
                });
            }
            Console.WriteLine("邮件:     已发送 \"{0}\"", template.Subject);
        }

        /// <summary>
        /// The repositories hold a snapshot, so the application reloads them after its data changes.
        /// </summary>
        static void Reload(HttpApplicationState app)
        {
            RepositoryHelper.LoadEmployees(app);
            RepositoryHelper.LoadStores(app);
        }
    }
}
