/*
 * Holds a latitude/longitude pair as decimals that are range-checked and rounded to four places.
 * It measures the distance between two such points by converting both to System.Device.Location
 * GeoCoordinate values. Both constructors route through the property setters, so every instance
 * obeys the same range and rounding rules.
 */
namespace EasyTrackerDomainModel
{
    using System;
    using System.Device.Location;

    /// <summary>
    /// Represents a point (latitude and longitude) on the Earth.
    /// </summary>
    [Serializable]
    public class Coordinate
    {
        decimal _latitude;
        decimal _longitude;

        public static double Distance(Coordinate src, Coordinate dst)
        {
            GeoCoordinate sCoord = new GeoCoordinate(Convert.ToDouble(src.Latitude), Convert.ToDouble(src.Longitude));
            GeoCoordinate eCoord = new GeoCoordinate(Convert.ToDouble(dst.Latitude), Convert.ToDouble(dst.Longitude));
            // GetDistanceTo returns metres. The decimals are converted to doubles first because
            // GeoCoordinate takes doubles.
            return sCoord.GetDistanceTo(eCoord);
        }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Value must be less or equal to 90.
        /// </exception>
        public decimal Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                // The range is checked before rounding, so 90.00004 throws even though it would
                // round to 90.
                if (value > 90)
                {
                    throw new ArgumentOutOfRangeException("value", "Latitude value cannot be greater than 90.");
                }
                if (value < -90)
                {
                    throw new ArgumentOutOfRangeException("value", "Latitude value cannot be less than -90.");
                }
                // decimal.Round uses banker's rounding by default: 31.23455 becomes 31.2346 and
                // 31.23445 becomes 31.2344.
                this._latitude = decimal.Round(value, 4);
            }
        }


        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Value must be less than or equal to 180 or greater than or equal to -180.
        /// </exception>
        public decimal Longitude
        {
            get
            {
                return this._longitude;
            }
            set
            {
                if (value > 180)
                {
                    throw new ArgumentOutOfRangeException("value", "Longitude value cannot be greater than 180.");
                }
                if (value < -180)
                {
                    throw new ArgumentOutOfRangeException("value", "Longitude value cannot be less than -180.");
                }
                // Longitude is rounded the same way as latitude, so an accepted value keeps at
                // most four decimal places.
                this._longitude = decimal.Round(value, 4);
            }
        }

 
        /// <summary>
        /// Initializes a new instance of the <see cref="EasyTrackerDomainModel.Coordinate"/> class.
        /// </summary>
        /// <param name="latitude">Latitude value, can have a value from -90.0 to 90.0.</param>
        /// <param name="longitude">Longitude value, can have a value from -180.0 to 180.0.</param>
        public Coordinate(decimal latitude, decimal longitude)
        {
            // Assigning through the properties rather than the fields applies the range checks and
            // rounding, so an out-of-range argument throws here.
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        /// <summary>
        /// Doubles are converted to decimal before the checks, and Convert.ToDecimal throws
        /// OverflowException for NaN or infinity.
        /// </summary>
        public Coordinate(double latitude, double longitude)
            : this(Convert.ToDecimal(latitude), Convert.ToDecimal(longitude))
        {
        }
    }
}
