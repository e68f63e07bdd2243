/*
 * Tests photo storage through PhotoRepository and PhotoLogic: insert, read, update and delete;
 * queries by date and user; date filtering under another culture; and paging of a store's photos
 * with a total count. A Photo is built from a store id, a user id, a per-user photo number, a
 * Coordinate and the time taken. Its file name and image URL derive from these. Each test uses a
 * fresh user and store, so queries by user or store see only that test's photos.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    public class PhotoTests : TrackerTest
    {
        public PhotoTests(TrackerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void RecordEditAndRemovePhotos()
        {
            var user = NewUser();
            var store = NewStore();
            var taken = new DateTime(2026, 3, 5, 14, 30, 15);
            var photo = new Photo(store.StoreId, user.UserId, 3, new Coordinate(39.9m, 116.4m), taken);
            var repository = new PhotoRepository();
            repository.Insert(photo);

            Assert.True(photo.PhotoId > 0);
            var read = repository.Fetch(photo.PhotoId);
            Assert.Equal(taken, read.CreatedAtDate);
            Assert.Equal(39.9m, read.Location.Latitude);
            // The file name joins store id, user id, photo number and the time taken as
            // yyyyMMddHHmmss, so 2026-03-05 14:30:15 becomes 20260305143015.
            Assert.Equal(string.Format("{0}_{1}_3_20260305143015.jpg", store.StoreId, user.UserId), read.FileName);
            Assert.Equal("~/Public/Images/" + read.FileName, read.ImageUrl);
            Assert.Equal(user.FullName, read.Employee.FullName);

            // Update takes a new Photo object carrying the existing PhotoId; the changed
            // UserPhotoId 4 is read back.
            var moved = new Photo(store.StoreId, user.UserId, 4, new Coordinate(40m, 116m), taken) { PhotoId = photo.PhotoId };
            repository.Update(moved);
            Assert.Equal(4, repository.Fetch(photo.PhotoId).UserPhotoId);

            repository.Delete(moved);
            // A deleted photo reads back as null.
            Assert.Null(repository.Fetch(photo.PhotoId));
        }

        [Fact]
        public void ReadPhotosByDateAndUser()
        {
            var user = NewUser();
            var store = NewStore();
            var repository = new PhotoRepository();
            // Three days back at 09:00, this photo is outside today's range.
            var old = new Photo(store.StoreId, user.UserId, 1, new Coordinate(39.9m, 116.4m), DateTime.Today.AddDays(-3).AddHours(9));
            var recent = new Photo(store.StoreId, user.UserId, 2, new Coordinate(39.9m, 116.4m), DateTime.Today.AddHours(9));
            repository.Insert(old);
            repository.Insert(recent);

            Assert.Contains(repository.FetchByDate(DateTime.Today, DateTime.Today.AddDays(1)), p => p.PhotoId == recent.PhotoId);
            Assert.DoesNotContain(repository.FetchByDate(DateTime.Today, DateTime.Today.AddDays(1)), p => p.PhotoId == old.PhotoId);
            // Whole days: a range from and to today holds today's photo.
            Assert.Equal(new[] { recent.PhotoId }, repository.FetchByUserId(user.UserId, DateTime.Today, DateTime.Today).Select(p => p.PhotoId));
            // With no range, all of the user's photos come back, newest first.
            Assert.Equal(new[] { recent.PhotoId, old.PhotoId }, repository.FetchByUserId(user.UserId).Select(p => p.PhotoId));
        }

        [Fact]
        public void PhotoDatesHoldUnderADayFirstCulture()
        {
            var user = NewUser();
            var taken = new DateTime(2026, 3, 18, 9, 0, 0);
            var photo = new Photo(NewStore().StoreId, user.UserId, 1, new Coordinate(39.9m, 116.4m), taken);
            new PhotoRepository().Insert(photo);
            // The culture is saved so that finally restores it even when an assertion fails;
            // otherwise later code on this thread would run under en-GB.
            var culture = Thread.CurrentThread.CurrentCulture;
            // en-GB writes dates day first; both queries below must still find the 18 March photo.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                Assert.Equal(new[] { photo.PhotoId }, new PhotoRepository().FetchByUserId(user.UserId, taken.Date, taken.Date).Select(p => p.PhotoId));
                Assert.Contains(CheckInLogic.FetchCheckInsByDate(taken.Date, taken.Date.AddDays(1)), u => u.UserId == user.UserId);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StorePhotosComeOnePageAtATimeWithTheTotal()
        {
            var user = NewUser();
            var store = NewStore();
            var repository = new PhotoRepository();
            for (int i = 1; i <= 3; i++)
            {
                // Photos 1 to 3 are taken at 09:00, 10:00 and 11:00 today.
                repository.Insert(new Photo(store.StoreId, user.UserId, i, new Coordinate(39.9m, 116.4m), DateTime.Today.AddHours(8 + i)));
            }
            int total = 0;

            // After the store id come a start offset and a page size: the first page of two holds
            // the newest photos, 3 and 2, and total is set to 3; offset 2 leaves only photo 1.
            var first = PhotoLogic.FetchPhotosByStoreId(store.StoreId, 0, 2, ref total, DateTime.Today, DateTime.Today);
            Assert.Equal(new[] { 3, 2 }, first.Select(p => p.UserPhotoId));
            Assert.Equal(3, total);
            Assert.Equal(new[] { 1 }, PhotoLogic.FetchPhotosByStoreId(store.StoreId, 2, 2, ref total, DateTime.Today, DateTime.Today).Select(p => p.UserPhotoId));

            // With store id 0 the result is empty and total keeps the -1 set here, so that path
            // does not write total.
            total = -1;
            Assert.Empty(PhotoLogic.FetchPhotosByStoreId(0, 0, 2, ref total, DateTime.Today, DateTime.Today));
            Assert.Equal(-1, total);
        }
    }
}
