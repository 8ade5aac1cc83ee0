using One.Core.Services;

namespace BriraRa.Forms.Droid.Services
{
    /// <summary>
    /// Hands the request on to the activity, which holds or releases its wake lock.
    /// </summary>
    public class SuspendModeServiceImplementation : ISuspendModeService
    {
        public void EnableOrDisable(bool suspendMode)
        {
            MainActivity.Instance.EnableOrDisableSuspendMode(suspendMode);
        }
    }
}
