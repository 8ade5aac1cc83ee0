// Stand-in for Xamarin.CommunityToolkit's toasts: DisplayToastAsync keeps the toast in ShownToasts, the list that
// the host program shows above the page, for its Duration.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class ToastOptions
    {
        public MessageOptions MessageOptions { get; set; } = new MessageOptions();

        public Color BackgroundColor { get; set; } = Color.Default;

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
    }

    public class MessageOptions
    {
        public string Message { get; set; }

        public Color Foreground { get; set; } = Color.Default;

        public Thickness Padding { get; set; }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class ToastExtensions
    {
        static readonly List<ToastOptions> shownToasts = new List<ToastOptions>();

        /// <summary>
        /// The toasts on screen, the newest last.
        /// </summary>
        public static IReadOnlyList<ToastOptions> ShownToasts
        {
            get
            {
                lock (shownToasts)
                {
                    return shownToasts.ToArray();
                }
            }
        }

        /// <summary>
        /// The visualElement argument is ignored and nothing reaches the screen; the toast is only
        /// listed for its Duration, whereas the toolkit shows a native toast over the given
        /// element.
        /// </summary>
        public static async Task DisplayToastAsync(this VisualElement visualElement, ToastOptions toastOptions)
        {
            lock (shownToasts)
            {
                shownToasts.Add(toastOptions);
            }

            try
            {
                await Task.Delay(toastOptions.Duration);
            }
            finally
            {
                lock (shownToasts)
                {
                    shownToasts.Remove(toastOptions);
                }
            }
        }
    }
}
