/*
 * Holds a task that assigns a user to a store. A task can be built empty, built for a new
 * assignment, or read from a joined row that carries user, task and store columns. Coordinates are
 * rounded to four decimal places whenever they pass through the Latitude and Longitude setters.
 * The chain store name is not stored on the task but looked up on demand from the shared
 * ChainStoreRepository.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.SqlServer.Types;

namespace EasyTrackerDomainModel
{
    [Serializable]
    public class Task
    {
        private int _taskId;
        private int _userId;
        private int _storeId;
        private string _description;
        private string _userFullName;
        private string _storeName;
        private decimal _latitude;
        private decimal _longitude;
        private int _chainStoreId;
        private string _chainStoreName;

        public int TaskId
        {
            get { return _taskId; }
            set { _taskId = value; }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string UserFullName
        {
            get { return _userFullName; }
        }

        public int StoreId
        {
            get { return _storeId; }
            set { _storeId = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string StoreName
        {
            get { return _storeName; }
        }

        public string ChainStoreName
        {
            get
            {
                // Returns an empty string when the chain store id is not a key in the shared
                // dictionary; this includes the default id 0 unless the dictionary has that key.
                if (ChainStoreRepository.Instance.ChainStores.ContainsKey(_chainStoreId))
                    return ChainStoreRepository.Instance.ChainStores[_chainStoreId];
                return "";
            }
        }

        public decimal Latitude
        {
            get { return _latitude; }
            // Math.Round with 4 digits keeps four decimal places, so 31.123456 becomes 31.1235.
            set { _latitude = Math.Round(value, 4); }
        }

        public decimal Longitude
        {
            get { return _longitude; }
            set { _longitude = Math.Round(value, 4); }
        }

        /// <summary>
        /// new created task , without taskId
        /// </summary>
        public Task()
        {
            _taskId = 0;
            _userId = 0;
            _storeId = 0;
            _description = "";
            _userFullName = "";
            _storeName = "";
            _latitude = 0.0M;
            _longitude = 0.0M;
            _chainStoreId = 0;
        }

        /// <summary>
        /// Creates a task that has not been saved: TaskId stays 0, and the user name, store name
        /// and coordinates are empty or zero.
        /// </summary>
        public Task(int userId, int storeId, string description)
        {
            _taskId = 0;
            _userId = userId;
            _storeId = storeId;
            _description = description;
            _userFullName = "";
            _storeName = "";
            _chainStoreId = 0;
            _latitude = 0.0M;
            _longitude = 0.0M;
        }

        internal Task(IDataReader reader)
        {
            // A NULL userId means no user is assigned, so the id becomes 0 and the name empty;
            // otherwise the full name is lastName followed directly by firstName, with no
            // separator.
            if (reader.IsDBNull(reader.GetOrdinal("userId")))
            {
                _userId = 0;
                _userFullName = "";
            }
            else
            {
                _userId = reader.GetInt32(reader.GetOrdinal("userId"));
                _userFullName = reader.GetString(reader.GetOrdinal("lastName")) +
                    reader.GetString(reader.GetOrdinal("firstName"));
            }
            // A NULL userTaskId marks a row without a task, giving TaskId 0 and an empty
            // description.
            if (reader.IsDBNull(reader.GetOrdinal("userTaskId")))
            {
                _taskId = 0;
                _description = "";
            }
            else
            {
                _taskId = reader.GetInt32(reader.GetOrdinal("userTaskId"));
                _description = reader.GetString(reader.GetOrdinal("userTaskDescription"));

            }
            // Whether storeName is NULL decides whether the row has a store; when it does,
            // storeId, storeCoordinate and chainStoreId are all read and must be non-null.
            if (reader.IsDBNull(reader.GetOrdinal("storeName")))
            {
                _storeId = 0;
                _storeName = "";
                _latitude = 0.0M;
                _longitude = 0.0M;
                _chainStoreId = 0;
            }
            else
            {
                _storeId = reader.GetInt32(reader.GetOrdinal("storeId"));
                _storeName = reader.GetString(reader.GetOrdinal("storeName"));

                // The coordinate column is read as a SqlGeography and assigned through the
                // rounding setters rather than the fields, so coordinates read from the database
                // also get four decimal places.
                SqlGeography geo = (SqlGeography)reader.GetValue(reader.GetOrdinal("storeCoordinate"));
                Latitude = Convert.ToDecimal((double)geo.Lat);
                Longitude = Convert.ToDecimal((double)geo.Long);
                _chainStoreId = reader.GetInt32(reader.GetOrdinal("chainStoreId"));
            }
        }
    }
}
