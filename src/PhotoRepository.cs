/*
 * Reads and writes photo records in the tracker database. Every method opens and disposes its own
 * connection, so calls share no state and can be made in any order. Reads map each row through the
 * Photo reader constructor. Store queries page through a procedure that also returns a total row
 * count. Insert writes the database-generated id back onto the photo so that a later Update or
 * Delete can target it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace EasyTrackerDomainModel
{
    public class PhotoRepository : IPhotoRepository
    {
        /// <summary>
        /// Returns the photo with this id, or null when no row matches; SingleRow makes the reader
        /// stop after the first row.
        /// </summary>
        public Photo Fetch(int photoId)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = connection.CreateCommand())
            {
                connection.Open();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select * from location.photo where photoID= @photoId";
                cmd.Parameters.AddWithValue("photoId", photoId);
                using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (reader.Read())
                    {
                        return new Photo(reader);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Both bounds are sent as text at second precision, so any milliseconds in fromDate or
        /// toDate are dropped before the procedure compares them.
        /// </summary>
        public List<Photo> FetchByDate(DateTime fromDate, DateTime toDate)
        {
            List<Photo> photos = new List<Photo>();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = connection.CreateCommand())
            {
                connection.Open();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[location].[photo#fetch]";
                cmd.Parameters.AddWithValue("FromDate", string.Format("{0:yyyy-MM-ddTHH:mm:ss}", fromDate));
                cmd.Parameters.AddWithValue("EndDate", string.Format("{0:yyyy-MM-ddTHH:mm:ss}", toDate));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        photos.Add(new Photo(reader));
                    }
                    return photos;
                }
            }
        }

        /// <summary>
        /// Uses a default window from 30 days ago up to this time tomorrow and takes the first 100
        /// rows; the total count is discarded.
        /// </summary>
        public IList<Photo> FetchByStoreId(int storeId)
        {
            int totalRows = 0;
            return FetchByStoreId(storeId, DateTime.Now.AddDays(-30), DateTime.Now.AddDays(1), 0, 100, ref totalRows);
        }

        /// <summary>
        /// Same as the paged overload starting at row 0, with the total count discarded.
        /// </summary>
        public IList<Photo> FetchByStoreId(int storeId, DateTime fromDate, DateTime toDate, int maximumItems)
        {
            int totalRows = 0;
            return FetchByStoreId(storeId, fromDate, toDate, 0, maximumItems, ref totalRows);
        }

        /// <summary>
        /// Fills one page of photos and returns the overall match count through totalRows. If the
        /// procedure sends no second result set, totalRows keeps its incoming value.
        /// </summary>
        public IList<Photo> FetchByStoreId(int storeId, DateTime fromDate, DateTime toDate, int startItemIndex, int maximumItems, ref int totalRows)
        {
            List<Photo> photos = new List<Photo>();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = connection.CreateCommand())
            {
                connection.Open();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[location].[photo#fetchByStoreId]";
                cmd.Parameters.AddWithValue("storeId", storeId);
                cmd.Parameters.AddWithValue("fromDate", fromDate);
                // An end that is not after the start is replaced by the start plus one day. So
                // fromDate == toDate at midnight asks for that whole day rather than an empty
                // range.
                if (DateTime.Compare(fromDate, toDate) < 0)
                    cmd.Parameters.AddWithValue("endDate", toDate);
                else
                    cmd.Parameters.AddWithValue("endDate", fromDate.AddDays(1));
                cmd.Parameters.AddWithValue("startRowIndex", startItemIndex);
                cmd.Parameters.AddWithValue("NumRows", maximumItems);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        photos.Add(new Photo(reader));
                    }
                    // The count comes in a separate result set after the photo rows; if that set
                    // held several rows, the last one would win.
                    if (reader.NextResult())
                    {
                        while (reader.Read())
                        {
                            totalRows = reader.GetInt32(reader.GetOrdinal("totalRows"));
                        }
                    }
                    return photos;
                }
            }
        }

        /// <summary>
        /// Only the day of each date is sent, so the time of day on either bound is dropped.
        /// </summary>
        public IList<Photo> FetchByUserId(int userId, DateTime fromDate, DateTime toDate)
        {
            List<Photo> photos = new List<Photo>();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = connection.CreateCommand())
            {
                connection.Open();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[location].[photo#fetchByUserId]";
                cmd.Parameters.AddWithValue("userId", userId);
                cmd.Parameters.AddWithValue("fromDate", fromDate.Date);
                cmd.Parameters.AddWithValue("EndDate", toDate.Date);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        photos.Add(new Photo(reader));
                    }
                    return photos;
                }
            }
        }

        /// <summary>
        /// Sends a fixed fromDate literal and no EndDate parameter.
        /// </summary>
        public IList<Photo> FetchByUserId(int userId)
        {
            List<Photo> photos = new List<Photo>();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = connection.CreateCommand())
            {
                connection.Open();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[location].[photo#fetchByUserId]";
                cmd.Parameters.AddWithValue("userId", userId);
                cmd.Parameters.AddWithValue("fromDate", "2011-12-22");
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        photos.Add(new Photo(reader));
                    }
                    return photos;
                }
            }
        }

        /// <summary>
        /// Location must be set, because its latitude and longitude are read. The scalar result is
        /// taken as the new photo id and stored on the photo, which is left unchanged if the
        /// procedure returns no row.
        /// </summary>
        public void Insert(Photo photo)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "[location].[photo#insert]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("userId", photo.UserId);
                cmd.Parameters.AddWithValue("storeId", photo.StoreId);
                cmd.Parameters.AddWithValue("createdAt", photo.CreatedAtDate);
                cmd.Parameters.AddWithValue("latitude", photo.Location.Latitude);
                cmd.Parameters.AddWithValue("longitude", photo.Location.Longitude);
                cmd.Parameters.AddWithValue("userPhotoId", photo.UserPhotoId);
                object photoId = cmd.ExecuteScalar();
                if (photoId != null)
                    photo.PhotoId = int.Parse(photoId.ToString());
            }
        }

        /// <summary>
        /// Writes every field back by PhotoId, so the photo must already carry the id assigned by
        /// Insert or read by Fetch.
        /// </summary>
        public void Update(Photo photo)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "[location].[photo#update]";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("photoId", photo.PhotoId);
                cmd.Parameters.AddWithValue("userId", photo.UserId);
                cmd.Parameters.AddWithValue("storeId", photo.StoreId);
                cmd.Parameters.AddWithValue("createdAt", photo.CreatedAtDate);
                cmd.Parameters.AddWithValue("latitude", photo.Location.Latitude);
                cmd.Parameters.AddWithValue("longitude", photo.Location.Longitude);
                cmd.Parameters.AddWithValue("userPhotoId", photo.UserPhotoId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only PhotoId is used; the photo's other fields are ignored.
        /// </summary>
        public void Delete(Photo photo)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.Connection.Open();
                cmd.CommandText = "delete [location].[photo] where photoId = @photoId";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("photoId", photo.PhotoId);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
