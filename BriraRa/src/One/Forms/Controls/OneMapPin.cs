using Xamarin.Forms.Maps;

namespace One.Forms.Controls
{
    /// <summary>
    /// A map pin that keeps the item it marks.
    /// </summary>
    public class OneMapPin<T> : Pin
    {
        public T DataSource { get; set; }
    }
}
