/*
 * Holds one postal address and stores it through stored procedures on the "tracker" connection
 * string. A new instance starts with id 0. Save then inserts it and keeps the id the insert
 * procedure returns, while a nonzero id makes Save run the update procedure instead. Fetch and the
 * internal reader constructor rebuild an address from a result row, and the static Update writes a
 * row by id without an instance. Each database call opens and disposes its own connection.
 */
#region using

using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

#endregion

namespace EasyTrackerDomainModel
{
    [Serializable]
    public class Address
    {
        #region data members

        /// <summary>
        /// Zero until the object is read from a row or Insert stores the returned id; Save uses it
        /// to choose between insert and update.
        /// </summary>
        private int _addressId;
        private string _addressName;
        private string _addressLine1;
        private string _addressLine2;
        private string _district;
        private string _city;
        private string _provience;

        #endregion


        #region properies

        /// <summary>
        /// Read-only: only the reader constructor and Insert assign the id, so callers cannot point
        /// Save at a different row.
        /// </summary>
        public int AddressId
        {
            get{ return _addressId; }
        }

        public string AddressName
        {
            get {return _addressName;}
            set{ _addressName = value; }
        }

        public string AddressLine1
        {
            get {return _addressLine1;}
            set{ _addressLine1 = value; }
        }

        public string AddressLine2
        {
            get {return _addressLine2;}
            set{ _addressLine2 = value; }
        }

        public string District
        {
            get {return _district;}
            set{ _district = value; }
        }

        public string City
        {
            get {return _city;}
            set{ _city = value; }
        }

        public string Provience
        {
            get {return _provience;}
            set{ _provience = value; }
        }

        #endregion


        #region constructors

        /// <summary>
        /// Builds an unsaved address; id 0 makes the first Save insert it. Store's default
        /// constructor passes six empty strings here.
        /// </summary>
        public Address( string addressName, string addressLine1, string addressLine2, string district, string city,  string provience )
        {
            _addressId = 0;
            _addressName = addressName;
            _addressLine1 = addressLine1;
            _addressLine2 = addressLine2;
            _district = district;
            _city = city;
            _provience = provience;
        }

        /// <summary>
        /// Each column must be present and non-null, because GetString and GetInt32 throw on a
        /// DBNull value; one null address line fails the whole load.
        /// </summary>
        internal Address(IDataReader reader)
        {
            _addressId = reader.GetInt32( reader.GetOrdinal("addressId") );
            _addressName = reader.GetString( reader.GetOrdinal("addressName") );
            _addressLine1 = reader.GetString( reader.GetOrdinal("addressLine1") );
            _addressLine2 = reader.GetString( reader.GetOrdinal("addressLine2") );
            _district = reader.GetString( reader.GetOrdinal("district") );
            _city = reader.GetString( reader.GetOrdinal("city") );
            _provience = reader.GetString( reader.GetOrdinal("provience") );
        }

        #endregion


        #region public methods

        /// <summary>
        /// Decides by id: 0 means never stored, so Insert runs. After an Insert that returns 57, a
        /// second Save updates row 57 instead of adding another.
        /// </summary>
        public void Save()
        {
            if (_addressId != 0)
                Update();
            else
                Insert();
        }

        #endregion


        #region private methods

        /// <summary>
        /// Sends every field except the id to the insert procedure and reads the new id from the
        /// first column of the first row.
        /// </summary>
        private void Insert()
        {
            using(var connection = new SqlConnection( ConfigurationManager.ConnectionStrings["tracker"].ConnectionString ) )
            using(var command = new SqlCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[location].[address#insert]";
                command.Connection = connection;
                command.Connection.Open();
                command.Parameters.AddWithValue( "addressName", _addressName );
                command.Parameters.AddWithValue( "addressLine1", _addressLine1 );
                command.Parameters.AddWithValue( "addressLine2", _addressLine2 );
                command.Parameters.AddWithValue( "city", _city );
                command.Parameters.AddWithValue( "district", _district );
                command.Parameters.AddWithValue( "provience", _provience );
                command.Connection = connection;

                // If the procedure returns no row, the scalar is null and the id stays 0, so a
                // later Save inserts again. TryParse also sets the id to 0 when the value is not
                // an integer.
                var addressId = command.ExecuteScalar();
                if( null != addressId )
                    int.TryParse(addressId.ToString(), out _addressId );
            }
        }

        /// <summary>
        /// Needs the id set by Insert or the reader constructor; the procedure receives it with all
        /// six text fields, so the whole row is overwritten.
        /// </summary>
        private void Update()
        {
            using(var connection = new SqlConnection( ConfigurationManager.ConnectionStrings["tracker"].ConnectionString ) )
            using(var command = new SqlCommand() )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[location].[address#update]";
                command.Parameters.AddWithValue( "addressId", _addressId );
                command.Parameters.AddWithValue( "addressName", _addressName );
                command.Parameters.AddWithValue( "addressLine1", _addressLine1 );
                command.Parameters.AddWithValue( "addressLine2", _addressLine2 );
                command.Parameters.AddWithValue( "city", _city );
                command.Parameters.AddWithValue( "district", _district );
                command.Parameters.AddWithValue( "provience", _provience );
                command.Connection = connection;
                connection.Open();

                command.ExecuteNonQuery();
            }
        }

        #endregion


        #region static methods

        /// <summary>
        /// Loads one address by id over its own connection and builds it from the first row; any
        /// further rows are ignored.
        /// </summary>
        public static Address Fetch(int addressId)
        {
            using( var connection = new SqlConnection( ConfigurationManager.ConnectionStrings["tracker"].ConnectionString ) )
            using( var command = connection.CreateCommand() )
            {
                command.CommandType = CommandType.StoredProcedure;
                // CreateCommand has already set Connection, so it can be opened before the text
                // and parameters are filled in.
                command.Connection.Open();
                command.CommandText = "[location].[address#fetch]";
                command.Parameters.AddWithValue( "addressId", addressId );
                command.Connection = connection;

                using( var reader = command.ExecuteReader() )
                {
                    if( reader.Read() )
                    {
                        return new Address( reader );
                    }
                    else
                    {
                        // No row means no address with that id. Callers such as Store's reader
                        // constructor get this exception instead of a null.
                        throw new ApplicationException( string.Format( "can not find address with id = {0}", addressId ) );
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same procedure and parameters as the instance Update, but takes its values from
        /// the arguments, so a row can be changed without loading an Address first.
        /// </summary>
        public static void Update(int addressId, string addressName, string addressLine1,
                                      string addressLine2, string district, string city, string provience)
        {
            using( var connection = new SqlConnection( ConfigurationManager.ConnectionStrings["tracker"].ConnectionString ) )
            using( var command = connection.CreateCommand() )
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[location].[address#update]";
                command.Parameters.AddWithValue( "addressId", addressId );
                command.Parameters.AddWithValue( "addressName", addressName );
                command.Parameters.AddWithValue( "addressLine1", addressLine1 );
                command.Parameters.AddWithValue( "addressLine2", addressLine2 );
                command.Parameters.AddWithValue( "city", city );
                command.Parameters.AddWithValue( "district", district );
                command.Parameters.AddWithValue( "provience", provience );
                command.Connection = connection;
                connection.Open();

                command.ExecuteNonQuery();
            }
        }

        #endregion


        #region override methods

        /// <summary>
        /// Leaves out the province when it equals the city. Province "X" with city "X" gives "X
        /// district line1 line2". Different values put province and city first, then a line break,
        /// then the rest.
        /// </summary>
        public override string ToString()
        {
            // string.Compare is case-sensitive and culture-aware; two nulls also compare equal and
            // take the shorter format.
            return (0 == string.Compare(_provience, _city) ?
                        string.Format("{0} {1} {2} {3}", _city, _district, _addressLine1, _addressLine2) :
                        string.Format("{0} {1} \n {2} {3} {4}", _provience, _city, _district, _addressLine1, _addressLine2));
        }

        #endregion
    }
}
