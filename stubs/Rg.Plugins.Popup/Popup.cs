// Stand-in for Rg.Plugins.Popup's platform entry points that the Android activity calls: Init when the activity
// is created, and SendBackPressed, which gives the hardware back button to the top popup before the activity.
using System;
using Android.Content;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// The host program shows the popup stack itself, so nothing of the activity is kept.
        /// </summary>
        public static void Init(Context context)
        {
        }

        /// <summary>
        /// With a popup open, back goes to the top popup, which is closed unless its OnBackButtonPressed takes
        /// the press; returns true. With none open, backPressedHandler runs and false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var page = stack[stack.Count - 1];
                if (!page.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.RemovePageAsync(page);
                }
                return true;
            }

            backPressedHandler?.Invoke();
            return false;
        }
    }
}
