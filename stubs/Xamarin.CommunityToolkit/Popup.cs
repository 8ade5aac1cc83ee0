// Stand-in for Xamarin.CommunityToolkit's Popup: a box of content (a ContentView) shown above a page by
// ShowPopup and ShowPopupAsync (NavigationExtensions, which keeps the open ones in PopupStack for the host
// program) and closed by Dismiss with a result, or by LightDismiss (a tap outside, the back button) when
// IsLightDismissEnabled.
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Popup : ContentView
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Color.Default);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));

        public static readonly BindableProperty IsLightDismissEnabledProperty =
            BindableProperty.Create(nameof(IsLightDismissEnabled), typeof(bool), typeof(Popup), true);

        TaskCompletionSource<object> shown;

        public event EventHandler<PopupDismissedEventArgs> Dismissed;

        /// <summary>
        /// The colour around the content.
        /// </summary>
        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Size Size
        {
            get => (Size)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public bool IsLightDismissEnabled
        {
            get => (bool)GetValue(IsLightDismissEnabledProperty);
            set => SetValue(IsLightDismissEnabledProperty, value);
        }

        /// <summary>
        /// Closes the popup: it leaves the popup stack, the task of ShowPopupAsync ends with result and
        /// Dismissed is raised with it.
        /// </summary>
        public void Dismiss(object result = null)
        {
            NavigationExtensions.Remove(this);
            Parent = null;

            var task = shown;
            shown = null;
            task?.TrySetResult(result);

            Dismissed?.Invoke(this, new PopupDismissedEventArgs(result));
        }

        /// <summary>
        /// A tap outside the content or the back button: closes the popup with a null result when
        /// IsLightDismissEnabled.
        /// </summary>
        public void LightDismiss()
        {
            if (IsLightDismissEnabled)
                Dismiss(null);
        }

        /// <summary>
        /// Shown above parent, the page that it belongs to, until Dismiss.
        /// </summary>
        internal Task<object> Open(Element parent)
        {
            Parent = parent;
            shown = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            return shown.Task;
        }
    }

    public class PopupDismissedEventArgs : EventArgs
    {
        public PopupDismissedEventArgs(object result)
        {
            Result = result;
        }

        public object Result { get; }
    }
}
