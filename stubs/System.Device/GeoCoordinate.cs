/*
 * Stand-in for the .NET Framework's System.Device assembly, which Mono does not have: only the
 * GeoCoordinate members that Coordinate.Distance calls. On Windows the framework's own
 * System.Device is used instead.
 */
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        const double EarthRadiusInMetres = 6376500.0;

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Great-circle distance in metres on a sphere (haversine formula).
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double lat1 = Latitude * Math.PI / 180.0;
            double lat2 = other.Latitude * Math.PI / 180.0;
            double dLat = lat2 - lat1;
            double dLon = (other.Longitude - Longitude) * Math.PI / 180.0;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            return EarthRadiusInMetres * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h));
        }
    }
}
