/*
 * Reads and writes check-in records in the "tracker" SQL Server database. Each method opens its
 * own connection from the configured connection string and closes it through using blocks, so
 * calls share no connection or state. Every read method hands each returned row to
 * CheckInFactory.CreateCheckIn, so that is where column-to-property mapping is done. Fetch runs
 * inline SQL for a single id, while the list queries and both writes call stored procedures in the
 * location schema. Insert writes the database-generated id back onto the object it was given,
 * while Update returns an affected-row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;

namespace EasyTrackerDomainModel.DataAccessLayer
{
    /// <summary>
    /// Holds no fields, so a new instance can be created for each use, as TaskLogic.GetStats does.
    /// </summary>
    public class CheckInRepository : ICheckInRepository
    {
        /// <summary>
        /// Returns the check-in with the given id, or null when no row matches. SingleRow lets the
        /// provider stop after the first row, and only that first row is mapped.
        /// </summary>
        public ICheckIn Fetch(int checkInId)
        {
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "select * from location.checkIn where checkinId = @checkInId";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("checkInId", checkInId);
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    // Returning from inside the using blocks still disposes the reader, command
                    // and connection before the value reaches the caller.
                    if (reader.Read())
                    {
                        return CheckInFactory.CreateCheckIn(reader);
                    }
                }
            }
            // Reached only when the reader produced no row.
            return null;
        }

        /// <summary>
        /// Collects every row that checkIn#FetchByTaskIdAndDate returns. Whether the date is
        /// matched exactly or by whole day is decided inside the procedure. An empty result gives
        /// an empty list, never null.
        /// </summary>
        public IList<ICheckIn> FetchTaskCheckInByTaskIdAndDate(int taskId, DateTime checkedInAt)
        {
            var list = new List<ICheckIn>();
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "[location].[checkIn#FetchByTaskIdAndDate]";
                cmd.CommandType = CommandType.StoredProcedure;
                // Stored procedure parameters are bound by name, so the order of these two lines
                // does not have to follow the procedure's declaration.
                cmd.Parameters.AddWithValue("checkedInAt", checkedInAt);
                cmd.Parameters.AddWithValue("taskId", taskId);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(CheckInFactory.CreateCheckIn(reader));
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// Lists check-ins between fromDate and endDate. Whether either bound is inclusive is
        /// decided by the procedure. An empty result gives an empty list.
        /// </summary>
        public IList<ICheckIn> FetchCheckInByDate(DateTime fromDate, DateTime endDate)
        {
            var list = new List<ICheckIn>();
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "[location].[checkIn#FetchByDate]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("fromDate", fromDate);
                cmd.Parameters.AddWithValue("endDate", endDate);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(CheckInFactory.CreateCheckIn(reader));
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// Same pattern as FetchCheckInByDate, with the user as an extra filter. TaskLogic.GetStats
        /// uses this list to count check-ins per task.
        /// </summary>
        public IList<ICheckIn> FetchCheckInByUserId(int userId, DateTime fromDate, DateTime endDate)
        {
            var list = new List<ICheckIn>();
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "[location].[checkIn#FetchByUserId]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("userId", userId);
                cmd.Parameters.AddWithValue("fromDate", fromDate);
                cmd.Parameters.AddWithValue("endDate", endDate);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(CheckInFactory.CreateCheckIn(reader));
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// Same pattern as FetchCheckInByUserId, filtered by store instead of user.
        /// </summary>
        public IList<ICheckIn> FetchCheckInByStoreId(int storeId, DateTime fromDate, DateTime endDate)
        {
            var list = new List<ICheckIn>();
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "[location].[checkIn#FetchByStoreId]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("storeId", storeId);
                cmd.Parameters.AddWithValue("fromDate", fromDate);
                cmd.Parameters.AddWithValue("endDate", endDate);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(CheckInFactory.CreateCheckIn(reader));
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// Sends the object's fields to checkIn#update and returns the row count that
        /// ExecuteNonQuery reports, which is 0 when nothing was changed. Unlike Insert, no check-in
        /// type is sent.
        /// </summary>
        public int Update(ICheckIn checkIn)
        {
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "[location].[checkIn#update]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("checkInId", checkIn.CheckInId);
                cmd.Parameters.AddWithValue("userId", checkIn.UserId);
                cmd.Parameters.AddWithValue("createdAt", checkIn.CreatedAt);
                // CheckInCoordinate is dereferenced here, so it must be set before calling.
                cmd.Parameters.AddWithValue("latitude", checkIn.CheckInCoordinate.Latitude);
                cmd.Parameters.AddWithValue("longitude", checkIn.CheckInCoordinate.Longitude);
                cmd.Parameters.AddWithValue("taskId", checkIn.TaskId);
                cmd.Parameters.AddWithValue("Notes", checkIn.Notes);
                cmd.Parameters.AddWithValue("checkedOutAt", checkIn.CheckedOutAt);
                // When StoreId is null, the storeId parameter is left out entirely. The call then
                // relies on the procedure's own default for it.
                if (checkIn.StoreId != null)
                {
                    cmd.Parameters.AddWithValue("storeId", checkIn.StoreId);
                }
                cmd.Parameters.AddWithValue("storeName", checkIn.StoreName);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts through checkIn#insert and copies the value the procedure returns into
        /// checkIn.CheckInId. If no row comes back, the id is left unchanged.
        /// </summary>
        public void Insert(ICheckIn checkIn)
        {
            using (var con = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "[location].[checkIn#insert]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("userId", checkIn.UserId);
                cmd.Parameters.AddWithValue("createdAt", checkIn.CreatedAt);
                cmd.Parameters.AddWithValue("latitude", checkIn.CheckInCoordinate.Latitude);
                cmd.Parameters.AddWithValue("longitude", checkIn.CheckInCoordinate.Longitude);
                // The enum is sent as its underlying integer value.
                cmd.Parameters.AddWithValue("checkInType", (int)checkIn.TheCheckInType);
                cmd.Parameters.AddWithValue("taskId", checkIn.TaskId);
                cmd.Parameters.AddWithValue("Notes", checkIn.Notes);
                cmd.Parameters.AddWithValue("checkedOutAt", checkIn.CheckedOutAt);
                if (checkIn.StoreId != null)
                {
                    cmd.Parameters.AddWithValue("storeId", checkIn.StoreId);
                }
                cmd.Parameters.AddWithValue("storeName", checkIn.StoreName);
                // ExecuteScalar yields the first column of the first row, or null when the
                // procedure returns no rows.
                object obj = cmd.ExecuteScalar();
                if (obj != null)
                {
                    // Going through ToString accepts any numeric column type for the new id, e.g.
                    // a bigint 42 becomes "42" and then 42.
                    checkIn.CheckInId = int.Parse(obj.ToString());
                }
            }
        }
    }
}
