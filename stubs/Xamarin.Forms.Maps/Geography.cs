// Stand-in for Xamarin.Forms.Maps' Position, Distance and MapSpan: a point in degrees, a length in metres, and a
// region known by its centre (nothing reads its size, so the radius it is made with is not kept).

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
        }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    public sealed class MapSpan
    {
        MapSpan(Position center)
        {
            Center = center;
        }

        public Position Center { get; }

        /// <summary>
        /// The region around center whose half height and half width are radius.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center);
        }
    }
}
