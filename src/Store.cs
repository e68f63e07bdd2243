/*
 * Models a store with its address, coordinate, status, importance level, chain, manager and the
 * tasks assigned to it. Many flat properties pass through to the owned Address and Coordinate so
 * the store can be bound as one record, and their setters change those shared objects. Display
 * properties turn ids and enums into text through ChainStoreRepository, UserHelper,
 * ToFriendlyString and fixed status labels. Building a store from a data row also loads its
 * Address and its task list, each with its own query.
 */
#region using

using System.Collections.Generic;
using System.Data;
using System.Linq;

#endregion

namespace EasyTrackerDomainModel
{
    public class Store
    {
        #region data members

        private int _storeId;
        private string _storeName;
        private Address _address;
        private StoreStatusLevel _status;
        private Coordinate _storeCoordinate;
        private string _phoneNumber;
        private int _chainStoreId;
        private StoreImportanceLevel _importanceLevel;
        private int _managerId;
        private string _alias;
        /// <summary>
        /// Null for a store built in code until AssignedTasks first creates an empty list; the
        /// reader constructor fills it.
        /// </summary>
        private IList<Task> _assignedTasks;
        private string _storeCode;

        #endregion


        #region properies

        public int StoreId
        {
            get { return _storeId; }
            set { _storeId = value; }
        }

        public string StoreName
        {
            get { return _storeName; }
            set { _storeName = value; }
        }

        public Coordinate StoreCoordinate
        {
            get { return _storeCoordinate; }
            set { _storeCoordinate = value; }
        }

        public string StoreCode
        {
            get { return _storeCode; }
            set { _storeCode = value; }
        }

        /// <summary>
        /// Latitude and Longitude both read and write through _storeCoordinate, so replacing
        /// StoreCoordinate also changes what they return.
        /// </summary>
        public decimal Latitude
        {
            get { return _storeCoordinate.Latitude; }
            set { _storeCoordinate.Latitude = value; }
        }

        public decimal Longitude
        {
            get { return _storeCoordinate.Longitude; }
            set { _storeCoordinate.Longitude = value; }
        }

        /// <summary>
        /// Wraps the single address in a new one-item list on every read; adding to or removing
        /// from that list does not change the store.
        /// </summary>
        public IEnumerable<Address> StoreAddress
        {
            get
            {
                return new List<Address>
                       {
                           _address
                       };
            }
        }

        public Address TheAddress
        {
            get
            {
                return _address;
            }
        }

        /// <summary>
        /// These address properties act on the same Address object that TheAddress and
        /// StoreAddressFirst return. A store given a null address throws NullReferenceException
        /// here.
        /// </summary>
        public string AddressLine1
        {
            get { return StoreAddressFirst.AddressLine1; }
            set { StoreAddressFirst.AddressLine1 = value; }
        }

        public string AddressLine2
        {
            get { return StoreAddressFirst.AddressLine2; }
            set { StoreAddressFirst.AddressLine2 = value; }
        }

        public string District
        {
            get { return StoreAddressFirst.District; }
            set { StoreAddressFirst.District = value; }
        }

        public string City
        {
            get { return StoreAddressFirst.City; }
            set { StoreAddressFirst.City = value; }
        }

        public string Provience
        {
            get { return StoreAddressFirst.Provience; }
            set { StoreAddressFirst.Provience = value; }
        }

        public Address StoreAddressFirst
        {
            get { return _address; }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }

        public int ChainStoreId
        {
            get { return _chainStoreId; }
            set { _chainStoreId = value; }
        }

        /// <summary>
        /// Looks the name up by chain id in the shared ChainStoreRepository instance on every read.
        /// </summary>
        public string ChainStoreName
        {
            get { return ChainStoreRepository.Instance.ChainStores[_chainStoreId]; }
        }

        public StoreImportanceLevel ImportanceLevel
        {
            get { return _importanceLevel; }
            set { _importanceLevel = value; }
        }

        public string ImportanceLevelDescription
        {
            get { return ImportanceLevel.ToFriendlyString(); }
        }

        public int ManagerId
        {
            get { return _managerId; }
            set { _managerId = value; }
        }

        public string ManagerName
        {
            get { return UserHelper.GetUserFullNameByUserId(_managerId); }
        }

        /// <summary>
        /// Holds one entry per assigned task, so a user with two tasks at this store appears twice.
        /// </summary>
        public IList<string> AssignedEmployees
        {
            get { return AssignedTasks.Select(p => p.UserFullName).ToList(); }
        }

        /// <summary>
        /// Creates the list on first access, so callers can add tasks to a store built in code
        /// without a null check.
        /// </summary>
        public IList<Task> AssignedTasks
        {
            get
            {
                if(null == _assignedTasks)
                {
                    _assignedTasks = new List<Task>();
                }
                return _assignedTasks;
            }
        }

        public StoreStatusLevel Status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Maps the three known statuses to fixed labels; any other value gets the same label as
        /// Active.
        /// </summary>
        public string StoreStatusDescirption
        {
            get
            {
                if( Status == StoreStatusLevel.Active )
                {
                    return "有效";
                }

                if( Status == StoreStatusLevel.Suspend )
                {
                    return "暂停";
                }

                if( Status == StoreStatusLevel.Cancel )
                {
                    return "删除";
                }

                return "有效";
            }
        }

        public string Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        #endregion


        #region constructors

        /// <summary>
        /// Default store for forms and binding: suspended, class D, chain 1, no manager, coordinate
        /// 0,0 and an unsaved empty address.
        /// </summary>
        public Store()
        {
            _storeId = 0;
            _storeName = "";
            _address = new Address("", "", "", "", "", "");
            _status = StoreStatusLevel.Suspend;
            _storeCoordinate = new Coordinate(0.0, 0.0);
            _phoneNumber = "";
            _chainStoreId = 1;
            _managerId = 0;
            _importanceLevel = StoreImportanceLevel.ClassD;
            _alias = "";
            _storeCode = "";
        }

        /// <summary>
        /// Unlike the default constructor, this one makes the store start Active. The given address
        /// object is kept as is, not copied.
        /// </summary>
        public Store(string storeName, Address address, Coordinate coordinate, string phoneNumber)
        {
            _storeId = 0;
            _storeName = storeName;
            _address = address;
            _status = StoreStatusLevel.Active;
            _storeCoordinate = coordinate;
            _phoneNumber = phoneNumber;
            _chainStoreId = 1;
            _managerId = 0;
            _importanceLevel = StoreImportanceLevel.ClassD;
            _alias = "";
            _storeCode = "";
        }

        /// <summary>
        /// Column types must match the reads, with statusLevel as int and importanceLevel as
        /// smallint; a mismatch throws InvalidCastException.
        /// </summary>
        internal Store(IDataReader reader)
        {
            _storeId = reader.GetInt32( reader.GetOrdinal("storeId") );
            _storeName = reader.GetString( reader.GetOrdinal("storeName") );
            int addressId = reader.GetInt32( reader.GetOrdinal("addressId") );
            //store it as the geography type
            var sqlGeography = (Microsoft.SqlServer.Types.SqlGeography)reader.GetValue( reader.GetOrdinal("storeCoordinate") );
            // Runs a separate query on its own connection; a missing address row throws and stops
            // this store from loading.
            _address = Address.Fetch( addressId );
            _storeCoordinate = new Coordinate( (double)sqlGeography.Lat, (double)sqlGeography.Long );
            _phoneNumber = reader.GetString( reader.GetOrdinal("phoneNumber") );
            _status = (StoreStatusLevel)reader.GetInt32( reader.GetOrdinal("statusLevel") );
            _chainStoreId = reader.GetInt32( reader.GetOrdinal("ChainStoreId") );
            _managerId = reader.GetInt32( reader.GetOrdinal("storeManagerId") );
            _importanceLevel = (StoreImportanceLevel)reader.GetInt16( reader.GetOrdinal("importanceLevel") );
            _alias = reader.GetString( reader.GetOrdinal("alias") );
            _storeCode = reader.GetString( reader.GetOrdinal("storeCode") );
            // Loads the tasks eagerly with one more query per store, so AssignedTasks is already
            // filled for stores read from the database.
            var repository = new TaskRepository();
            _assignedTasks = repository.FetchByStoreId( _storeId );
        }

        #endregion

    }
}
