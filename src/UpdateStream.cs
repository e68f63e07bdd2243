/*
 * Holds one update-feed entry that links a user and a store, with an optional photo URL and notes,
 * and supplies the header row for its report.
 */
using System.Collections.Generic;
namespace EasyTrackerDomainModel
{
    public class UpdateStream
    {
        public UpdateType TheUpdateType { get; set; }
        public string CreatedAt { get; set; }
        public string UserFullName { get; set; }
        public string StoreName { get; set; }
        public int StoreId { get; set; }
        public int UserId { get; set; }
        public string PhotoUrl { get; set; }
        public string Notes { get; set; }
        public static List<string[]> GetReportHeader()
        {
            var header = new List<string[]>();
            // The labels follow the property declaration order, from update type through to notes.
            header.Add(new string[] { "更新类型", "时间", "姓名", "门店名称", "id", "uid", "照片", "备注" });
            return header;
        }
    }
}
