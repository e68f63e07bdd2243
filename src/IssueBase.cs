/*
 * Shared base for reported issues. It stores who reported the issue, where and when, and derives
 * display text from the issue type. Subclasses fill in store data and override the type and
 * ResolveIssue. An issue is built either from a reader row or from raw values.
 */
using System;
using System.Data;

namespace EasyTrackerDomainModel
{
    public abstract class IssueBase : IIssue
    {
        #region Properties

        public Int32 IssueId { get; set; }

        /// <summary>
        /// Subclasses override this, and IssueDescription follows whichever value they return.
        /// </summary>
        public virtual IssueType TheIssueType
        {
            get
            {
                return IssueType.MissingTask;
            }
        }

        public String IssueDescription
        {
            get { return TheIssueType.ToFriendlyString(); }
        }

        public DateTime CreatedAt { get; set; }

        public Int32 UserId { get; set; }

        /// <summary>
        /// Looks up the employee through the current web request's application state on every read,
        /// so it only works inside a request. A user id of 0 gives an empty string.
        /// </summary>
        public String UserFullName
        {
            get
            {
                if (UserId != 0)
                {
                    var userRepository = DataAccessLayer.Service.RepositoryHelper.FetchEmployee(System.Web.HttpContext.Current.Application);
                    User user = userRepository.Fetch(this.UserId);
                    return user.FullName;
                }
                else
                    return "";
            }
        }

        public Int32? StoreId { get; set; }

        public String StoreName
        {
            get;
            set;
        }

        public Int32? TaskId { get; set; }

        public Coordinate Location { get; set; }

        #endregion

        /// <summary>
        /// Does nothing here; subclasses that can act on an issue override it.
        /// </summary>
        public virtual void ResolveIssue()
        {
        }

        /// <summary>
        /// Reads issueId, userId, a non-null geography coordinate and createdAt. StoreId, StoreName
        /// and TaskId are left for subclasses to set.
        /// </summary>
        public IssueBase(System.Data.IDataReader reader)
        {
            IssueId = reader.GetInt32(reader.GetOrdinal("issueId"));
            UserId = reader.GetInt32(reader.GetOrdinal("userId"));
            Microsoft.SqlServer.Types.SqlGeography geo = (Microsoft.SqlServer.Types.SqlGeography)reader.GetValue(reader.GetOrdinal("coordinate"));
            Location = new Coordinate((Double)geo.Lat, (Double)geo.Long);
            CreatedAt = reader.GetDateTime(reader.GetOrdinal("createdAt"));
        }


        public IssueBase(Int32 userId, Decimal latitude, Decimal longitude, DateTime createdAt)
        {
            UserId = userId;
            Location = new Coordinate(latitude, longitude);
            CreatedAt = createdAt;
        }
    }
}
