/*
 * Persists and reads issue records in the location.issues table. Each call opens its own SQL
 * connection from the "tracker" connection string and closes it before returning, so no state is
 * kept between calls and the methods can be called in any order. Insert writes an issue and puts
 * the generated key back onto the same object. The fetch methods turn each matching row into an
 * issue through IssueFactory.CreateIssue, so the columns returned by select * must be the ones
 * that factory reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Configuration;
using Microsoft.SqlServer.Types;

namespace EasyTrackerDomainModel.DataAccessLayer.Repository
{
    public class IssueRepository
    {
        /// <summary>
        /// Writes the issue and then sets issue.IssueId from the new row's identity, so the
        /// caller's own object gains the key; nothing is returned.
        /// </summary>
        public void Insert(IIssue issue)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection.Open();
                    // The point is built with SRID 4326 from the latitude and longitude
                    // parameters, and the trailing SELECT SCOPE_IDENTITY() returns the identity
                    // generated by this insert as the single scalar result.
                    cmd.CommandText = "insert into location.issues(issueTypeId, userId, storeId, taskId, storeName, coordinate, createdAt) values(@issueTypeId, @userId, @storeId, @taskID, @storeName,geography::Point(@Latitude, @Longitude, 4326), @createdAt) SELECT SCOPE_IDENTITY()";
                    cmd.CommandType = CommandType.Text;
                    // The issue type is stored as the enum's integer value.
                    cmd.Parameters.AddWithValue("issueTypeId", (int)issue.TheIssueType);
                    cmd.Parameters.AddWithValue("userId", issue.UserId);
                    // A missing store id is sent as DBNull so the column is written as NULL; a
                    // parameter whose value is a plain null would not be sent to the server at
                    // all.
                    if (issue.StoreId.HasValue)
                    {
                        cmd.Parameters.AddWithValue("storeId", issue.StoreId);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("storeId", DBNull.Value);
                    }
                    // The cast to object lets ?? choose between the string and DBNull.Value, so a
                    // null store name is also stored as NULL.
                    cmd.Parameters.AddWithValue("storeName", (object)issue.StoreName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("latitude", issue.Location.Latitude);
                    cmd.Parameters.AddWithValue("longitude", issue.Location.Longitude);
                    if (issue.TaskId.HasValue)
                    {
                        cmd.Parameters.AddWithValue("taskId", issue.TaskId);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("taskId", DBNull.Value);
                    }
                    cmd.Parameters.AddWithValue("createdAt", issue.CreatedAt);
                    // SCOPE_IDENTITY() comes back as a decimal, so Convert.ToInt32 turns it into
                    // the int key; for example, a returned 42 becomes IssueId 42.
                    object obj = cmd.ExecuteScalar();
                    issue.IssueId = Convert.ToInt32(obj);

                }
            }
        }

        /// <summary>
        /// Removes the row whose issueId matches issue.IssueId; if no row matches, nothing is
        /// deleted and no error is raised, and the in-memory issue is left unchanged.
        /// </summary>
        public void Delete(IIssue issue)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection.Open();
                    cmd.CommandText = "delete location.issues where issueId = @issueId";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("issueId", issue.IssueId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public IIssue Fetch(int issueId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection.Open();
                    cmd.CommandText = "select * from location.issues where issueId = @issueId";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("issueId", issueId);
                    // SingleRow tells the provider that only the first row is needed, since
                    // issueId is expected to identify at most one row.
                    using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            // Returning from inside the using blocks still disposes the reader,
                            // the command and the connection.
                            return IssueFactory.CreateIssue(reader);
                        }
                    }
                }
            }
            // Reached only when no row matched, so an unknown id fails with an
            // ApplicationException instead of returning null.
            throw new ApplicationException(string.Format("can not find issue with issueID {0}", issueId));
        }

        /// <summary>
        /// Returns every issue recorded for the user, or an empty list when there are none; the
        /// list is filled while the reader is open and returned after the connection has closed.
        /// </summary>
        public List<IIssue> FetchByUserId(int userId)
        {
            List<IIssue> issueList = new List<IIssue>();
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection.Open();
                    cmd.CommandText = "select * from location.issues where userId = @userId";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("userId", userId);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            issueList.Add(IssueFactory.CreateIssue(reader));
                        }
                    }
                }
            }
            return issueList;
        }

        /// <summary>
        /// Follows the same pattern as FetchByUserId but filters on storeId, so issues stored with
        /// a NULL storeId are never returned here.
        /// </summary>
        public List<IIssue> FetchByStoreId(int storeId)
        {
            List<IIssue> issueList = new List<IIssue>();

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection.Open();
                    cmd.CommandText = "select * from location.issues where storeId = @storeId";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("storeId", storeId);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            issueList.Add(IssueFactory.CreateIssue(reader));
                        }
                    }
                }
            }
            return issueList;
        }

        public List<IIssue> FetchByDate(DateTime dateFrom, DateTime dateTo)
        {
            List<IIssue> issueList = new List<IIssue>();

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection.Open();
                    // BETWEEN includes both ends, so a row whose createdAt equals dateFrom or
                    // dateTo is returned; a dateTo set to midnight leaves out later times on that
                    // day.
                    cmd.CommandText = "select * from location.issues where createdAt between @dateFrom and @dateTo";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("dateFrom", dateFrom);
                    cmd.Parameters.AddWithValue("dateTo", dateTo);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            issueList.Add(IssueFactory.CreateIssue(reader));
                        }
                    }
                }
            }
            return issueList;
        }
    }
}
