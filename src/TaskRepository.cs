/*
 * Stores and loads user tasks through stored procedures in the task schema, implementing
 * ITaskRepository. Each method opens its own connection from the "tracker" connection string and
 * disposes it before returning. Insert and Delete copy any scalar the procedure returns into the
 * task's TaskId. The fetch methods read every row into a list of Task objects, and Store's reader
 * constructor uses one of them to fill its assigned tasks.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace EasyTrackerDomainModel
{
    public class TaskRepository : ITaskRepository
    {
        /// <summary>
        /// Identifies the row by TaskId only; no other task field is sent.
        /// </summary>
        public void Delete(Task task)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.Connection.Open();
                command.CommandText = "[task].[userTask#delete]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("userTaskId", task.TaskId);
                
                // When the procedure returns a value, that value replaces TaskId; a non-integer
                // value makes int.Parse throw FormatException.
                var scalar = command.ExecuteScalar();
                if (null != scalar)
                {
                    task.TaskId = int.Parse(scalar.ToString());
                }
            }
        }

        /// <summary>
        /// Sends the user, store and description; the new id comes back as the scalar result.
        /// </summary>
        public void Insert(Task task)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                // The connection only has to be open before ExecuteScalar, so it can be opened
                // before the parameters are added.
                command.Connection.Open();
                command.CommandText = "[task].[userTask#insert]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("userId", task.UserId);
                command.Parameters.AddWithValue("storeId", task.StoreId);
                command.Parameters.AddWithValue("userTaskDescription", task.Description);

                // When no row comes back, TaskId keeps the value it had before the call.
                var scalar = command.ExecuteScalar();
                if (null != scalar)
                {
                    task.TaskId = int.Parse(scalar.ToString());
                }
            }
        }

        /// <summary>
        /// Only TaskId and Description are passed, so the task's user and store are not sent.
        /// </summary>
        public void Update(Task task)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.Connection.Open();
                command.CommandText = "[task].[userTask#update]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("userTaskId", task.TaskId);
                command.Parameters.AddWithValue("userTaskDescription", task.Description);
                
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Calls the same procedure as Update(Task), for callers that have the id and new text but
        /// no Task object.
        /// </summary>
        public void Update(int userTaskId, string userTaskDescription)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.Connection.Open();
                command.CommandText = "[task].[userTask#update]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("userTaskId", userTaskId);
                command.Parameters.AddWithValue("userTaskDescription", userTaskDescription);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the fetch procedure with no id parameter. FetchAll and Fetch share that procedure
        /// and differ only in whether userTaskId is passed.
        /// </summary>
        public IList<Task> FetchAll()
        {
            var tasks = new List<Task>();
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.Connection.Open();
                command.CommandText = "[task].[userTask#fetch]";
                command.CommandType = CommandType.StoredProcedure;
                // Every row is turned into a Task before the using block disposes the connection,
                // so the returned list does not depend on the closed reader.
                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    tasks.Add(new Task(reader));
                }

                return tasks;
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the user has no tasks.
        /// </summary>
        public IList<Task> FetchByUserId(int userId)
        {
            var tasks = new List<Task>();
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.Connection.Open();
                command.CommandText = "[task].[userTask#fetchByUserId]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("userId", userId);
                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    tasks.Add(new Task(reader));
                }

                return tasks;
            }
        }

        /// <summary>
        /// Store's reader constructor calls this once for each store it loads.
        /// </summary>
        public IList<Task> FetchByStoreId(int storeId)
        {
            var tasks = new List<Task>();
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.Connection.Open();
                command.CommandText = "[task].[userTask#fetchByStoreId]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("storeId", storeId);
                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    tasks.Add(new Task(reader));
                }

                return tasks;
            }
        }

        /// <summary>
        /// Returns a list even though it asks for one id: empty when the procedure finds nothing,
        /// otherwise holding every row the procedure returns.
        /// </summary>
        public IList<Task> Fetch(int taskId)
        {
            var tasks = new List<Task>();
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.Connection.Open();
                command.CommandText = "[task].[userTask#fetch]";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue( "userTaskId", taskId );
                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    tasks.Add(new Task(reader));
                }

                return tasks;
            }
        }
    }
}
