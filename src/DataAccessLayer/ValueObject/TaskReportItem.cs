/*
 * Holds one row of a task report, with employee, chain store, store and task text, and supplies
 * the header row for such a report.
 */
using System.Collections.Generic;

namespace EasyTrackerDomainModel.DataAccessLayer.ValueObject
{
    public class TaskReportItem
    {
        /// <summary>员工姓名</summary>
        public string EmployeeName { get; set; }

        /// <summary>连锁店的名称</summary>
        public string ChainStoreName { get; set; }

        /// <summary>店面的名称</summary>
        public string StoreName { get; set; }

        /// <summary>任务的描述</summary>
        public string TaskDescription { get; set; }

        /// <summary>
        /// Returns a new list holding one header row, so callers can append data rows to it.
        /// </summary>
        public static List<string[]> GetReportHeader()
        {
            var rows = new List<string[]>();
            rows.Add(new string[] { "员工名称", "门店系统", "门店", "任务" });
            return rows;
        }
    }
}
