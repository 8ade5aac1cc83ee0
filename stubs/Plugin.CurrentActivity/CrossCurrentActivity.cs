// Stand-in for Plugin.CurrentActivity: the activity the app is running in, set by the activity's Init call.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Context AppContext { get; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public Context AppContext => Application.Context;

            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}
