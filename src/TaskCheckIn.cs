/*
 * Task-type check-in built either from a task id or from a database row. The task-id constructor
 * copies the first matching task's coordinates, user and store and stamps the current local time.
 * The reader constructor adds the task columns to what the base reads.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Device.Location;

namespace EasyTrackerDomainModel
{
    public class TaskCheckIn : CheckInBase
    {
        private int _taskId;
        private string _notes;
        private DateTime? _checkedOutAt;
        private int? _storeId;

        public override int TaskId
        {
            get { return _taskId; }
            set { _taskId = value; }
        }

        public override string Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }

        public override DateTime? CheckedOutAt
        {
            get { return _checkedOutAt; }
            set { _checkedOutAt = value; }
        }

        /// <summary>
        /// Reads and writes the inherited _createdAt field rather than keeping its own value.
        /// </summary>
        public DateTime CheckedInAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }

        public override int? StoreId
        {
            get { return _storeId; }
            set { _storeId = value; }
        }

        /// <summary>
        /// When Fetch returns no task, every field keeps its default, for example TaskId 0, null
        /// Notes and a default CreatedAt.
        /// </summary>
        public TaskCheckIn(int taskId)
        {
            var taskRepository = new TaskRepository();
            var tasks = taskRepository.Fetch(taskId);
            if (tasks.Count > 0)
            {
                var task = tasks.First();
                _checkInCoordinate = new Coordinate(task.Latitude, task.Longitude);
                _createdAt = DateTime.Now;
                _taskId = taskId;
                _userId = task.UserId;
                _checkedOutAt = null;
                _notes = "";
                _storeId = task.StoreId;
            }
        }

        /// <summary>
        /// taskId and notes must be non-NULL in the row, because GetInt32 and GetString are called
        /// without a NULL check. A NULL checkedOutAt or storeId becomes null.
        /// </summary>
        public TaskCheckIn(IDataReader reader) : base(reader)
        {
            _taskId = reader.GetInt32(reader.GetOrdinal("taskId"));
            _notes = reader.GetString(reader.GetOrdinal("notes"));
            if (!reader.IsDBNull(reader.GetOrdinal("checkedOutAt"))) { _checkedOutAt = reader.GetDateTime(reader.GetOrdinal("checkedOutAt")); }
            else { _checkedOutAt = null; }
           
            if (!reader.IsDBNull(reader.GetOrdinal("storeId"))) { _storeId = reader.GetInt32(reader.GetOrdinal("storeId")); }
            else { _storeId = null; }
        }

        public override CheckInType TheCheckInType { get { return CheckInType.TaskCheckIn; } }
    }
}
