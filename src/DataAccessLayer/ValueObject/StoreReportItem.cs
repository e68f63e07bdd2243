/*
 * Holds one store row for a report (chain, codes, address, GPS description, phone and a chain of
 * manager names) and builds the Chinese header row for it.
 */
using System.Collections.Generic;

namespace EasyTrackerDomainModel.DataAccessLayer.ValueObject
{
    public class StoreReportItem
    {
        public string ChainStoreName { get; set; }
        public string StoreCode { get; set; }
        public string Alias { get; set; }
        public string StoreName { get; set; }
        public string Address { get; set; }
        public string LocationDescription { get; set; }
        public string PhoneNumber { get; set; }
        public string ManagerName { get; set; }
        public string FirstLevelManagerName { get; set; }
        public string SecondLevelManagerName { get; set; }
        public string ThirdLevelManagerName { get; set; }
        public static List<string[]> GetReportHeader()
        {
            var header = new List<string[]>();
            // A new list is built on every call, holding one row of eight labels, so callers may
            // append data rows without affecting later calls.
            header.Add(new string[] { "门店系统", "门店编码", "门店组号", "门店", "地址", "GPS点", "电话", "业务经理" });
            return header;
        }
    }
}
