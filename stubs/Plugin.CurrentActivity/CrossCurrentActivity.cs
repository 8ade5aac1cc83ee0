// Stand-in for Plugin.CurrentActivity: the Init call that the activity makes; nothing asks for the current
// activity afterwards, so it is not kept.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public void Init(Activity activity, Bundle bundle)
            {
            }
        }
    }
}
