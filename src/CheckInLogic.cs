using EasyTrackerDomainModel.DataAccessLayer;
using EasyTrackerDomainModel.DataAccessLayer.ValueObject;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EasyTrackerDomainModel
{
    public class CheckInLogic
    {
        /// <summary>获取任务签到记录和任务上传图片记录(Web端专用)</summary>
        public static IEnumerable<UpdateStream> FetchCheckInsByDate(DateTime from, DateTime to)
        {
            CheckInRepository checkInRoDu = new CheckInRepository();
            TaskRepository taskRoDu = new TaskRepository();
            PhotoRepository photoRoDu = new PhotoRepository();
            var checkInsOfDate = checkInRoDu.FetchCheckInByDate(from, to).Where(i => i.TheCheckInType == CheckInType.TaskCheckIn).Cast<TaskCheckIn>();
            var tasks = taskRoDu.FetchAll();
            var stores = RepositoryHelper.FetchStore(System.Web.HttpContext.Current.Application).FetchAll();
            var updates1 = checkInsOfDate.Join(tasks, (TaskCheckIn checkIn) => checkIn.TaskId, (Task task) => task.TaskId, (checkIn, task) => new UpdateStream
                {
                    TheUpdateType = UpdateType.TaskCheckIn,
                    CreatedAt = string.Format("{0:MM-dd-yyyy HH:mm:ss}", checkIn.CreatedAt),
                    PhotoUrl = "",
                    StoreId = task.StoreId,
                    StoreName = task.StoreName,
                    UserFullName = task.UserFullName,
                    UserId = task.UserId,
                    Notes = checkIn.Notes
                });
            var photos = photoRoDu.FetchByDate(from, to);
            var updates2 = photos.Join(stores, photo => photo.StoreId, (store => store.StoreId), (photo, store) => new { photo = photo, store = store })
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
            return updates1.Union(updates2).OrderByDescending(i => DateTime.ParseExact(i.CreatedAt, "MM-dd-yyyy HH:mm:ss", null));
        }

        /// <summary>获取指定店面内部的签到记录(手机后台专用)</summary>
        public static int FetchTaskCheckInsCountByStoreId(int storeId, DateTime from, DateTime to)
        {
            CheckInRepository checkInRoDu = new CheckInRepository();
            TaskRepository taskRoDu = new TaskRepository();
            var tasks = taskRoDu.FetchByStoreId(storeId);
            PhotoRepository photoRoDu = new PhotoRepository();
            var checkInsOfDate = checkInRoDu.FetchCheckInByDate(from, to).Where(i => i.TheCheckInType == CheckInType.TaskCheckIn && !string.IsNullOrEmpty(i.Notes));
            var updates1 = checkInsOfDate.Join(tasks, (ICheckIn checkIn) => checkIn.TaskId, (Task task) => task.TaskId, (checkIn, task) => new UpdateStream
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
            var photos = photoRoDu.FetchByDate(from, to);
            var updates2 = photos.Where(photo => photo.StoreId == storeId).OrderByDescending(photo => photo.CreatedAt)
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
            return updates1.Count() + updates2.Count();
        }

        /// <summary>获取指定员工签到情况</summary>
        public static IEnumerable<CheckInReportItemByUser> FetchCheckInsStatByUserId(int userId, DateTime from, DateTime to)
        {
            CheckInRepository checkInRoDu = new CheckInRepository();
            TaskRepository taskRoDu = new TaskRepository();
            var tasks = taskRoDu.FetchByUserId(userId);
            PhotoRepository photoRoDu = new PhotoRepository();
            var checkIns = checkInRoDu.FetchCheckInByUserId(userId, from, to).Where(i => i.TheCheckInType != CheckInType.RegularCheckIn);
            var user = RepositoryHelper.FetchEmployee(System.Web.HttpContext.Current.Application).Fetch(userId);
            var photos = photoRoDu.FetchByUserId(userId, from, to);

            var result = tasks.GroupJoin(checkIns, task => (int?)task.StoreId, checkIn => checkIn.StoreId, (task, c) => new { task = task, c = c }).GroupJoin(photos, c => c.task.StoreId, photo => photo.StoreId, (c, d) => new { hp = c, d = d })
                .GroupBy(
                    c => new { StoreId = c.hp.task.StoreId, StoreName = c.hp.task.StoreName, ChainStoreName = c.hp.task.ChainStoreName, Latitude = c.hp.task.Latitude, Longitude = c.hp.task.Longitude },
                    c => new { c = c.hp.c, d = c.d })
                .Select(storeId => new CheckInReportItemByUser
                {
                    PhotoUrls = storeId.Select(i => string.Join(",", i.d.Where(j => j.PhotoId != 0).Select(k => k.ImageUrl.Replace("~", "")).ToList())).ToList(),
                    PhotoCount = storeId.Count(i => i.d.Where(j => j.PhotoId != 0).Count() > 0).ToString(),
                    ChainStoreName = storeId.Key.ChainStoreName,
                    StoreName = storeId.Key.StoreName,
                    StoreId = storeId.Key.StoreId,
                    Latitude = storeId.Key.Latitude,
                    Longitude = storeId.Key.Longitude,
                    TaskCheckInCount = storeId.Count(i => i.c.Where(j => j.TheCheckInType == CheckInType.TaskCheckIn).Count() > 0).ToString(),
                    StoreCheckInCount = storeId.Count(i => i.c.Where(j => j.TheCheckInType == CheckInType.StoreCheckIn).Count() > 0).ToString()
                });
            return result;
        }

        /// <summary>获取指定员工指定店面签到情况</summary>
        public static IEnumerable<UpdateStream> FetchTaskCheckInByUserId(int userId, DateTime from, DateTime to)
        {
            CheckInRepository checkInRoDu = new CheckInRepository();
            TaskRepository taskRoDu = new TaskRepository();
            var tasks = taskRoDu.FetchByUserId(userId);
            PhotoRepository photoRoDu = new PhotoRepository();
            var checkIns = checkInRoDu.FetchCheckInByUserId(userId, from, to).Where(i => i.TheCheckInType == CheckInType.TaskCheckIn && !string.IsNullOrEmpty(i.Notes));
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
            CheckInRepository checkInRoDu = new CheckInRepository();
            TaskRepository taskRoDu = new TaskRepository();
            var tasks = taskRoDu.FetchByStoreId(storeId);
            PhotoRepository photoRoDu = new PhotoRepository();
            var checkIns = checkInRoDu.FetchCheckInByDate(from, to).Where(i => i.TheCheckInType == CheckInType.TaskCheckIn && !string.IsNullOrEmpty(i.Notes));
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
            return result.ToList();
        }
    }
}
