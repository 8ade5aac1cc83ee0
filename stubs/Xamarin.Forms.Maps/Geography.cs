// Stand-in for Xamarin.Forms.Maps' Position, Distance and MapSpan: a point in degrees, a length in metres, and a
// region given by its centre and its height and width in degrees (a degree of latitude taken as 111,320 m).
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    public sealed class MapSpan
    {
        const double MetersPerDegreeLatitude = 111320;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// The region around center whose half height and half width are radius; a degree of longitude is
        /// shorter by the cosine of the latitude, and the width is at most the whole globe.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Meters / MetersPerDegreeLatitude;
            double longitudeDegrees = Math.Min(360, latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180));
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}
