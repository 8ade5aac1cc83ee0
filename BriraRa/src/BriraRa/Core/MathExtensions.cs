using System;

namespace BriraRa.Core
{
    public static class MathExtensions
    {
        ///<summary>Clamp a value between a range. Usage: i = i.Clamp(0, 100);</summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // If min is greater than max, values below min return min and all others return max.
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }
}
