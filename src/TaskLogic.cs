/*
 * Static task operations built on TaskRepository. Most methods create a repository per call, then
 * filter or reshape the tasks it returns in memory. Find instead runs its own keyword search
 * against the database and maps rows with the Task constructor. GetStats combines a user's tasks,
 * photos and check-ins from three repositories into per-store statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using EasyTrackerDomainModel.DataAccessLayer;
using System.Web.Security;
using EasyTrackerDomainModel.DataAccessLayer.ValueObject;

namespace EasyTrackerDomainModel
{
    /// <summary>
    /// Summary description for TaskLogic
    /// </summary>
    public class TaskLogic
    {
        /// <summary>
        /// A taskId of 0 means all tasks, and any other value goes to repo.Fetch. In both cases the
        /// result is copied into a new list the caller owns.
        /// </summary>
        public static IEnumerable<Task> Fetch(int taskId)
        {
            var repo = new TaskRepository();
            var tasks = new List<Task>();
            if (taskId == 0)
                tasks.AddRange(repo.FetchAll());
            else
                tasks.AddRange(repo.Fetch(taskId));
            return tasks;
        }

        /// <summary>
        /// Changes only the first task found for the id. An unknown id makes the call do nothing
        /// and report nothing.
        /// </summary>
        public static void Update(int taskId, string description)
        {
            var repo = new TaskRepository();
            var list = repo.Fetch(taskId);
            if (list.Count > 0)
            {
                var task = list.First();
                task.Description = description;
                repo.Update(task);
            }
        }

        /// <summary>
        /// Finds tasks whose store name, chain name, store alias, store code or username contains
        /// the keyword. It also matches first and last name joined without a space in either order:
        /// for first name X and last name Y, both "XY" and "YX" match. Because the joins are inner,
        /// a task whose store or chain row is missing is never returned. The keyword travels as a
        /// parameter, but % and _ inside it still act as LIKE wildcards.
        /// </summary>
        public static IEnumerable<Task> Find(string keyword)
        {
            var list = new List<Task>();

            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = @"select tsk.userTaskId, tsk.userTaskDescription,usr.*, store.* from task.userTask tsk
    join [accounts].[user] usr
    on usr.userId = tsk.userId
    JOIN (
        SELECT usr.firstname + usr.lastname as 'fullname1', usr.lastname + usr.firstname as 'fullname2', usr.userId
       FROM [accounts].[user] usr ) AS usr2
    ON usr.userId = usr2.userId
     join [location].[store] store
    on store.storeId = tsk.storeId
    join [location].[chainstore] chain
   on chain.chainStoreId = store.chainStoreId
                                        where store.storeName like '%' +@Keyword+ '%'
                                          or chain.chainStoreName like '%' +@Keyword+ '%'
                                          or store.alias like '%' + @Keyword + '%'
                                          or store.storeCode like '%' + @Keyword + '%'
                                          or usr.username like '%' +@Keyword+ '%'
                                          or usr2.fullname1 like '%' + @Keyword + '%'
                                          or usr2.fullname2 like '%' + @Keyword + '%'";

                cmd.CommandType = CommandType.Text;
                cmd.Connection.Open();

                cmd.Parameters.AddWithValue("Keyword", keyword);

                using(var reader = cmd.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        list.Add(new Task(reader));
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// Returns the repository's result directly, without copying it.
        /// </summary>
        public static IEnumerable<Task> FetchByUserId(int userId)
        {
            var repo = new TaskRepository();
            var tasks = repo.FetchByUserId(userId);
            return tasks;
        }

        /// <summary>
        /// The first group join pairs each task with all photos sharing its StoreId, and the second
        /// attaches the check-ins whose TaskId matches. Group joins keep tasks that have no
        /// matches, with counts of 0. Photos are counted per store, not per task: two tasks at
        /// store 5 with three store-5 photos both get PhotoCount 3. Tasks are not date-limited,
        /// while photos and check-ins are. The joins are deferred, so they run each time the result
        /// is enumerated.
        /// </summary>
        public static IEnumerable<UserStat> GetStats(int userId, DateTime fromDate, DateTime toDate)
        {
            var taskRepo = new TaskRepository();
            var photoRepo = new PhotoRepository();
            var checkInRepo = new CheckInRepository();
            var tasks = taskRepo.FetchByUserId(userId);
            var photos = photoRepo.FetchByUserId(userId, fromDate, toDate);
            var checkIns = checkInRepo.FetchCheckInByUserId(userId, fromDate, toDate);

            var tasksWithPhotos = from t in tasks
                                  join p in photos
                                  on t.StoreId equals p.StoreId into taskPhotos
                                  select new
                                  {
                                      task = t,
                                      photos = taskPhotos
                                  };

            var stats = from c in tasksWithPhotos
                        join checkIn in checkIns
                        on c.task.TaskId equals checkIn.TaskId into checkInResult
                        select new UserStat
                        {
                            StoreId = c.task.StoreId,
                            StoreName = c.task.StoreName,
                            PhotoCount = c.photos.Count(),
                            CheckInCount = checkInResult.Count(),
                            Latitude = c.task.Latitude,
                            Longitude = c.task.Longitude
                        };
            return stats;
        }

        /// <summary>
        /// Loads every task and filters in memory with string.Contains, which is ordinal and
        /// case-sensitive. userFullName must not be null.
        /// </summary>
        public static IList<Task> FetchByUserFullName(string userFullName)
        {
            var repo = new TaskRepository();
            IList<Task> tasks = repo.FetchAll();
            return tasks.Where(t => t.UserFullName.Contains(userFullName)).ToList();
        }

        /// <summary>
        /// storeName takes precedence: if both filters are given, only the store filter applies. If
        /// neither is given, all tasks are returned.
        /// </summary>
        public static IEnumerable<Task> Fetch(string storeName, string userFullName)
        {
            var repo = new TaskRepository();
            IList<Task> tasks = repo.FetchAll();

            if (!string.IsNullOrEmpty(storeName))
                return tasks.Where(t => t.StoreName.Contains(storeName)).ToList();
            else if (!string.IsNullOrEmpty(userFullName))
                return tasks.Where(t => t.UserFullName.Contains(userFullName)).ToList();
            return tasks.ToList();
        }

        /// <summary>
        /// Same in-memory, case-sensitive substring filter as FetchByUserFullName, applied to
        /// StoreName.
        /// </summary>
        public static IList<Task> FetchByStoreName(string storeName)
        {
            var repo = new TaskRepository();
            IList<Task> tasks = repo.FetchAll();
            return tasks.Where(t => t.StoreName.Contains(storeName)).ToList();
        }

        /// <summary>
        /// Returns 1 when a task with the id was found and handed to repo.Delete, and 0 otherwise.
        /// The 1 is not a row count reported by the database.
        /// </summary>
        public static int Delete(int taskId)
        {
            var repo = new TaskRepository();
            var list = repo.Fetch(taskId);
            if (list != null && list.Count > 0)
            {
                repo.Delete(list.First());
                return 1;
            }
            return 0;
        }
    }
}
