/*
 * Holds one row of a per-user check-in report for a single store: its id, coordinates, chain and
 * store names, photo URLs, and photo and check-in counts. The counts are kept as strings, so they
 * go into a report as given and are never summed here. GetReportHeader supplies the matching title
 * row.
 */
using System.Collections.Generic;

namespace EasyTrackerDomainModel.DataAccessLayer.ValueObject
{
    public class CheckInReportItemByUser
    {
        private int _storeId;
        private decimal _latitude;
        private decimal _longitude;
        private string _chainStoreName;
        private string _storeName;
        private string _photoCount;
        private List<string> _photoUrls;
        private string _taskCheckInCount;
        private string _storeCheckInCount;

        public int StoreId { get { return _storeId; } set { _storeId = value; } }

        public decimal Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                _latitude = value;
            }
        }

        public decimal Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                _longitude = value;
            }
        }

        public string ChainStoreName { get { return _chainStoreName; } set { _chainStoreName = value; } }
        public string StoreName { get { return _storeName; } set { _storeName = value; } }
        public string PhotoCount { get { return _photoCount; } set { _photoCount = value; } }
        public List<string> PhotoUrls { get { return _photoUrls; } set { _photoUrls = value; } }
        public string TaskCheckInCount { get { return _taskCheckInCount; } set { _taskCheckInCount = value; } }
        public string StoreCheckInCount { get { return _storeCheckInCount; } set { _storeCheckInCount = value; } }

        /// <summary>
        /// Returns a single header row of five labels, as many as the class's five text columns
        /// (chain, store name, photo count and the two check-in counts). StoreId, coordinates and
        /// PhotoUrls get no column.
        /// </summary>
        public static List<string[]> GetReportHeader()
        {
            return new List<string[]> {
                 new string[] { "门店系统",    "门店名称",  "照片总数", "签到总数", "店铺签到总数" } 
            };
        }
    }
}
