/*
 * Builds activity feeds, counts and per-store statistics from check-in, task, photo and store
 * data. Each public static method creates its own repositories and pulls rows for a date range. It
 * then combines them with LINQ: task check-ins are joined to tasks by TaskId to get store and user
 * names, and photos are joined to stores or filtered by store. Most results are deferred LINQ
 * queries, so the joins run only when the caller enumerates them. Two methods read
 * HttpContext.Current.Application and therefore need a live web request.
 */
using EasyTrackerDomainModel.DataAccessLayer;
using EasyTrackerDomainModel.DataAccessLayer.ValueObject;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EasyTrackerDomainModel
{
    /// <summary>
    /// Holds no state; every method builds fresh repository instances per call, so the calls do not
    /// depend on each other or on call order.
    /// </summary>
    public class CheckInLogic
    {
        /// <summary>获取任务签到记录和任务上传图片记录(Web端专用)</summary>
        public static IEnumerable<UpdateStream> FetchCheckInsByDate(DateTime from, DateTime to)
        {
            CheckInRepository checkInRepository = new CheckInRepository();
            TaskRepository taskRepository = new TaskRepository();
            PhotoRepository photoRepository = new PhotoRepository();
            // Keeps only task check-ins. Cast then requires each of them to be a TaskCheckIn
            // instance, otherwise enumeration throws InvalidCastException.
            var checkInsOfDate = checkInRepository.FetchCheckInByDate(from, to).Where(i => i.TheCheckInType == CheckInType.TaskCheckIn).Cast<TaskCheckIn>();
            var tasks = taskRepository.FetchAll();
            // Reads HttpContext.Current, so calling this outside an ASP.NET request throws.
            var stores = RepositoryHelper.FetchStore(System.Web.HttpContext.Current.Application).FetchAll();
            // This is an inner join, so a check-in whose TaskId matches no task is dropped.
            // CreatedAt is written with Photo.CreatedAtFormat so the final sort can parse it back.
            var checkInUpdates = checkInsOfDate.Join(tasks, (TaskCheckIn checkIn) => checkIn.TaskId, (Task task) => task.TaskId, (checkIn, task) => new UpdateStream
                {
                    TheUpdateType = UpdateType.TaskCheckIn,
                    CreatedAt = checkIn.CreatedAt.ToString(Photo.CreatedAtFormat),
                    PhotoUrl = "",
                    StoreId = task.StoreId,
                    StoreName = task.StoreName,
                    UserFullName = task.UserFullName,
                    UserId = task.UserId,
                    Notes = checkIn.Notes
                });
            var photos = photoRepository.FetchByDate(from, to);
            // This is an inner join on StoreId, so photos whose store is not in the store list are
            // dropped. Stripping "~/" turns an app-relative path such as ~/img/a.jpg into
            // img/a.jpg.
            var photoUpdates = photos.Join(stores, photo => photo.StoreId, (store => store.StoreId), (photo, store) => new { photo = photo, store = store })
                .OrderByDescending(c => c.photo.CreatedAt)
                .Select(c => new UpdateStream
                {
                    TheUpdateType = UpdateType.Photo,
                    CreatedAt = c.photo.CreatedAt,
                    UserId = c.photo.UserId,
                    UserFullName = c.photo.Employee.FullName,
                    StoreName = c.store.StoreName,
                    StoreId = c.photo.StoreId,
                    PhotoUrl = c.photo.ImageUrl.Replace("~/", ""),
                    Notes = ""
                });
            // Union also removes items that compare equal. The merged feed is sorted newest first
            // by parsing CreatedAt with Photo.CreatedAtFormat, so a photo CreatedAt in any other
            // format makes ParseExact throw FormatException during enumeration.
            return checkInUpdates.Union(photoUpdates).OrderByDescending(i => DateTime.ParseExact(i.CreatedAt, Photo.CreatedAtFormat, null));
        }

        /// <summary>获取指定店面内部的签到记录(手机后台专用)</summary>
        public static int FetchTaskCheckInsCountByStoreId(int storeId, DateTime from, DateTime to)
        {
            CheckInRepository checkInRepository = new CheckInRepository();
            TaskRepository taskRepository = new TaskRepository();
            var tasks = taskRepository.FetchByStoreId(storeId);
            PhotoRepository photoRepository = new PhotoRepository();
            // Check-ins are fetched for every store. Only task check-ins with non-empty notes are
            // kept.
            var checkInsOfDate = checkInRepository.FetchCheckInByDate(from, to).Where(i => i.TheCheckInType == CheckInType.TaskCheckIn && !string.IsNullOrEmpty(i.Notes));
            // The join keeps only check-ins whose TaskId belongs to one of this store's tasks,
            // which is what limits them to the store.
            var checkInUpdates = checkInsOfDate.Join(tasks, (ICheckIn checkIn) => checkIn.TaskId, (Task task) => task.TaskId, (checkIn, task) => new UpdateStream
            {
                TheUpdateType = UpdateType.TaskCheckIn,
                CreatedAt = checkIn.Date,
                UserId = checkIn.UserId,
                UserFullName = task.UserFullName,
                StoreId = task.StoreId,
                StoreName = task.StoreName,
                PhotoUrl = "",
                Notes = checkIn.Notes
            });
            var photos = photoRepository.FetchByDate(from, to);
            // Photos are limited by comparing StoreId directly, with no store join.
            var photoUpdates = photos.Where(photo => photo.StoreId == storeId).OrderByDescending(photo => photo.CreatedAt)
                .Select(photo => new UpdateStream
                {
                    TheUpdateType = UpdateType.Photo,
                    CreatedAt = photo.CreatedAt,
                    UserId = photo.UserId,
                    UserFullName = photo.Employee.FullName,
                    StoreName = "",
                    StoreId = photo.StoreId,
                    PhotoUrl = photo.ImageUrl.Replace("~/", ""),
                    Notes = ""
                });
            // Returns the sum of both counts; for example, 3 joined check-ins and 2 photos return
            // 5.
            return checkInUpdates.Count() + photoUpdates.Count();
        }

        /// <summary>获取指定员工签到情况</summary>
        public static IEnumerable<CheckInReportItemByUser> FetchCheckInsStatByUserId(int userId, DateTime from, DateTime to)
        {
            CheckInRepository checkInRepository = new CheckInRepository();
            TaskRepository taskRepository = new TaskRepository();
            var tasks = taskRepository.FetchByUserId(userId);
            PhotoRepository photoRepository = new PhotoRepository();
            // Regular check-ins are excluded; the counts below look only for task and store
            // check-ins.
            var checkIns = checkInRepository.FetchCheckInByUserId(userId, from, to).Where(i => i.TheCheckInType != CheckInType.RegularCheckIn);
            var user = RepositoryHelper.FetchEmployee(System.Web.HttpContext.Current.Application).Fetch(userId);
            var photos = photoRepository.FetchByUserId(userId, from, to);

            // Each task receives every check-in and every photo of its store, not of that task,
            // and tasks are then grouped by store. Each count below therefore counts tasks in the
            // group, not items: a store with 2 tasks and 3 photos gets PhotoCount "2", and
            // PhotoUrls holds 2 identical comma-joined lists. Photos with PhotoId 0 are left out
            // of both the URLs and the photo count.
            var result = tasks.GroupJoin(checkIns, task => (int?)task.StoreId, checkIn => checkIn.StoreId, (task, c) => new { task = task, checkIns = c }).GroupJoin(photos, c => c.task.StoreId, photo => photo.StoreId, (c, storePhotos) => new { taskCheckIns = c, storePhotos = storePhotos })
                .GroupBy(
                    c => new { StoreId = c.taskCheckIns.task.StoreId, StoreName = c.taskCheckIns.task.StoreName, ChainStoreName = c.taskCheckIns.task.ChainStoreName, Latitude = c.taskCheckIns.task.Latitude, Longitude = c.taskCheckIns.task.Longitude },
                    c => new { checkIns = c.taskCheckIns.checkIns, photos = c.storePhotos })
                .Select(store => new CheckInReportItemByUser
                {
                    PhotoUrls = store.Select(i => string.Join(",", i.photos.Where(j => j.PhotoId != 0).Select(k => k.ImageUrl.Replace("~", "")).ToList())).ToList(),
                    PhotoCount = store.Count(i => i.photos.Where(j => j.PhotoId != 0).Count() > 0).ToString(),
                    ChainStoreName = store.Key.ChainStoreName,
                    StoreName = store.Key.StoreName,
                    StoreId = store.Key.StoreId,
                    Latitude = store.Key.Latitude,
                    Longitude = store.Key.Longitude,
                    TaskCheckInCount = store.Count(i => i.checkIns.Where(j => j.TheCheckInType == CheckInType.TaskCheckIn).Count() > 0).ToString(),
                    StoreCheckInCount = store.Count(i => i.checkIns.Where(j => j.TheCheckInType == CheckInType.StoreCheckIn).Count() > 0).ToString()
                });
            // The query is deferred, so the data is combined only when the caller enumerates it.
            return result;
        }

        /// <summary>获取指定员工指定店面签到情况</summary>
        public static IEnumerable<UpdateStream> FetchTaskCheckInByUserId(int userId, DateTime from, DateTime to)
        {
            CheckInRepository checkInRepository = new CheckInRepository();
            TaskRepository taskRepository = new TaskRepository();
            var tasks = taskRepository.FetchByUserId(userId);
            PhotoRepository photoRepository = new PhotoRepository();
            var checkIns = checkInRepository.FetchCheckInByUserId(userId, from, to).Where(i => i.TheCheckInType == CheckInType.TaskCheckIn && !string.IsNullOrEmpty(i.Notes));
            // The join drops check-ins whose TaskId is not one of the user's tasks. Rows are
            // ordered newest first by CreatedAt, while the time written to the output comes from
            // Date.
            var result = checkIns.Join(tasks, (ICheckIn checkIn) => checkIn.TaskId, (Task task) => task.TaskId, (checkIn, task) => new { checkIn = checkIn, task = task })
                .OrderByDescending(c => c.checkIn.CreatedAt)
                .Select(c => new UpdateStream
                {
                    TheUpdateType = UpdateType.TaskCheckIn,
                    CreatedAt = c.checkIn.Date,
                    UserId = c.checkIn.UserId,
                    UserFullName = c.task.UserFullName,
                    StoreId = c.task.StoreId,
                    StoreName = c.task.StoreName,
                    PhotoUrl = "",
                    Notes = c.checkIn.Notes
                });
            return result;
        }

        /// <summary>获取指定店面任务签到情况</summary>
        public static IEnumerable<UpdateStream> FetchTaskCheckInByStoreId(int storeId, DateTime from, DateTime to)
        {
            CheckInRepository checkInRepository = new CheckInRepository();
            TaskRepository taskRepository = new TaskRepository();
            var tasks = taskRepository.FetchByStoreId(storeId);
            PhotoRepository photoRepository = new PhotoRepository();
            // Check-ins are fetched for all stores; the join with this store's tasks below
            // restricts them to the store.
            var checkIns = checkInRepository.FetchCheckInByDate(from, to).Where(i => i.TheCheckInType == CheckInType.TaskCheckIn && !string.IsNullOrEmpty(i.Notes));
            var result = checkIns.Join(tasks, (ICheckIn checkIn) => checkIn.TaskId, (Task task) => task.TaskId, (checkIn, task) => new { checkIn = checkIn, task = task })
                .OrderByDescending(c => c.checkIn.CreatedAt)
                .Select(c => new UpdateStream
                {
                    TheUpdateType = UpdateType.TaskCheckIn,
                    CreatedAt = c.checkIn.Date,
                    UserId = c.checkIn.UserId,
                    UserFullName = c.task.UserFullName,
                    StoreId = c.task.StoreId,
                    StoreName = c.task.StoreName,
                    PhotoUrl = "",
                    Notes = c.checkIn.Notes
                });
            // ToList runs the query immediately, unlike the per-user variant, which returns it
            // deferred.
            return result.ToList();
        }
    }
}
