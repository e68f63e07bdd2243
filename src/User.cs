/*
 * Represents a staff account: profile fields, a comma-joined list of linked devices, an active or
 * inactive status with a Chinese label, and a salted password hash. The public constructors start
 * every new account with UserHelper.DefaultPassword hashed under a fresh salt of length 8, and
 * SetPassword replaces both values. The repository uses the internal reader constructor, which
 * copies a database row by column name and pulls device links from UserDeviceMappingService.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using EasyTrackerDomainModel.DataAccessLayer.Service;

namespace EasyTrackerDomainModel
{
    public class User
    {
        #region Variables
        private int _userId;
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _phoneNumber;
        private string _userName;
        private string _salt;
        private string _hashedPassword;
        private string _employeeCode;
        #endregion
        #region Accessors
        public int UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }

        public UserStatusLevel UserStatusId { get; set; }
        /// <summary>
        /// Maps Active and Inactive to their Chinese report labels. Any other status value,
        /// including one cast from an unknown database number, yields an empty string.
        /// </summary>
        public string UserStatusDescription
        {
            get
            {
                if (UserStatusId == UserStatusLevel.Active)
                {
                    return "有效";
                }
                else if (UserStatusId == UserStatusLevel.Inactive)
                {
                    return "隐藏";
                }
                else return "";
            }

        }

        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
            }
        }
        public string FullName
        {
            get
            {
                // Last name comes first with no separator, so LastName "A" and FirstName "B" give
                // "AB".
                return _lastName + _firstName;
            }
        }
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                _phoneNumber = value;
            }
        }

        /// <summary>
        /// Backing list for DeviceId. It starts empty, so a user with no devices reports an empty
        /// string.
        /// </summary>
        List<string> _deviceList = new List<string>();
        public string DeviceId
        {
            get
            {
                // Joins with bare commas, so entries d1 and d2 give "d1,d2".
                return string.Join(",",_deviceList);
            }
            set
            {
                // Splitting keeps empty pieces, so "d1,,d2" gives three entries and "" gives one
                // empty entry. A null value throws NullReferenceException.
                _deviceList = value.Split(',').ToList();
            }
        }
        /// <summary>
        /// Salt and HashedPassword have no setters, so only the constructors and SetPassword assign
        /// them.
        /// </summary>
        public string Salt
        {
            get
            {
                return _salt;
            }
        }

        public string HashedPassword
        {
            get
            {
                return _hashedPassword;
            }
        }

        public string EmployeeCode
        {
            get
            {
                return _employeeCode;
            }
            set
            {
                _employeeCode = value;
            }
        }
        #endregion

        #region Set password
        public void SetPassword(string passwordText)
        {
            // A fresh salt is made on every call, so the old hash no longer matches and both
            // values have to be stored together.
            _salt = UserHelper.CreateSalt(8);
            _hashedPassword = UserHelper.CreatePasswordHash(passwordText, _salt);
        }
        #endregion
        #region Constructors
        public User()
        {
            _userId = 0;
            _firstName = string.Empty;
            _lastName = string.Empty;
            _email = string.Empty;
            _phoneNumber = string.Empty;
            _userName = string.Empty;
            // Even a blank user gets the default password hashed under a fresh salt, ready to be
            // sent by Insert.
            _salt = UserHelper.CreateSalt(8);
            _hashedPassword = UserHelper.CreatePasswordHash(UserHelper.DefaultPassword, _salt);
            _deviceList = new List<string>();
            UserStatusId = UserStatusLevel.Active;
            _employeeCode = "";
        }

        public User(string firstName, string lastName, string email, string phoneNumber, string userName)
        {
            _userId = 0;
            _firstName = firstName;
            _lastName = lastName;
            _email = email;
            _phoneNumber = phoneNumber;
            _userName = userName;
            _salt = UserHelper.CreateSalt(8);
            _hashedPassword = UserHelper.CreatePasswordHash(UserHelper.DefaultPassword, _salt);
            _deviceList = new List<string>();
            UserStatusId = UserStatusLevel.Active;
            _employeeCode = "";
        }

        /// <summary>
        /// Reads columns by name, so their order in the result set does not matter. A NULL in any
        /// string column makes GetString throw, and a missing column makes GetOrdinal throw.
        /// </summary>
        internal User(IDataReader reader)
        {
            _userId = reader.GetInt32(reader.GetOrdinal("userId"));
            _firstName = reader.GetString(reader.GetOrdinal("firstName"));
            _lastName = reader.GetString(reader.GetOrdinal("lastName"));
            _email = reader.GetString(reader.GetOrdinal("email"));
            _phoneNumber = reader.GetString(reader.GetOrdinal("phoneNumber"));
            _userName = reader.GetString(reader.GetOrdinal("userName"));
            _salt = reader.GetString(reader.GetOrdinal("salt"));
            _hashedPassword = reader.GetString(reader.GetOrdinal("hashedPassword"));
            // Device links are not part of the row. They come from a separate service call per
            // user, made while the caller's reader is still open.
            _deviceList = UserDeviceMappingService.GetDeviceListByUserId(_userId);
            _employeeCode = reader.GetString(reader.GetOrdinal("employeeCode"));
            // The stored number is cast straight to the enum without a range check.
            UserStatusId = (UserStatusLevel)reader.GetInt32(reader.GetOrdinal("userStatusId"));
        }
        #endregion
    }
}
