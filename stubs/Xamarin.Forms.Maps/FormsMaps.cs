// Stand-in for Xamarin.Forms.Maps' Android entry point, Xamarin.FormsMaps.Init(activity, bundle): no map renderer
// or Google Maps service runs here, so nothing is set up.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
