/*
 * Caches the whole chain store table as an id-to-name dictionary in one lazily built instance. The
 * first read of Instance runs the query and later reads return the same dictionary, so rows added
 * to the table afterwards are not seen in this process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EasyTrackerDomainModel
{
    public class ChainStoreRepository
    {
        private static ChainStoreRepository _instance;

        private Dictionary<Int32, String> _chainStores;
        

        private ChainStoreRepository()
        {
            _chainStores = new Dictionary<Int32, String>();
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["tracker"].ConnectionString))
            using(SqlCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = "select * from [location].[chainStore]";
                cmd.CommandType = CommandType.Text;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A repeated chainStoreId would make Dictionary.Add throw and abort
                        // construction.
                        _chainStores.Add(reader.GetInt32(reader.GetOrdinal("chainStoreId")), reader.GetString(reader.GetOrdinal("chainStoreName")));
                    }
                }
            }
        }
        public static ChainStoreRepository Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ChainStoreRepository();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so any change a caller makes alters what every later caller
        /// sees.
        /// </summary>
        public Dictionary<Int32, String> ChainStores
        {
            get
            {
                return _chainStores;
            }
        }
    }
}
