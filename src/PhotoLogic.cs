    /*
     * Pages a store's photos within a date range by delegating to PhotoRepository, and rejects
     * non-positive store ids up front.
     */
    using System;
    using System.Collections.Generic;

    namespace EasyTrackerDomainModel
    {
        public class PhotoLogic
        {
            public static List<Photo> FetchPhotosByStoreId(int storeId, int startItemIndex, int maximumItems, ref int storePhotosCount, DateTime fromDate, DateTime toDate)
            {
                List<Photo> photoList = new List<Photo>();
                // A store id of zero or less returns an empty list without creating a repository,
                // and storePhotosCount keeps the value the caller passed in.
                if (storeId <= 0)
                {
                    return photoList;
                }

                PhotoRepository photoRepository = new PhotoRepository();
                // The repository takes the dates before the paging values, so the arguments are
                // reordered here.
                photoList.AddRange(photoRepository.FetchByStoreId(storeId, fromDate, toDate, startItemIndex, maximumItems, ref storePhotosCount));
                return photoList;
            }
        }
    }
