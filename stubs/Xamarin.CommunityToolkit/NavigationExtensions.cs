// Stand-in for Xamarin.CommunityToolkit's popup extensions of INavigation: a popup shown through them is put
// above the navigation's top page and kept in PopupStack, the list that the host program shows, until Dismiss.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        static readonly List<Popup> popupStack = new List<Popup>();

        /// <summary>
        /// The open popups, the top one last.
        /// </summary>
        public static IReadOnlyList<Popup> PopupStack
        {
            get
            {
                lock (popupStack)
                {
                    return popupStack.ToArray();
                }
            }
        }

        public static void ShowPopup(this INavigation navigation, Popup popup)
        {
            _ = ShowPopupAsync(navigation, popup);
        }

        /// <summary>
        /// Shows the popup; the task ends when it is dismissed, with the result given to Dismiss.
        /// </summary>
        public static Task<object> ShowPopupAsync(this INavigation navigation, Popup popup)
        {
            lock (popupStack)
            {
                if (popupStack.Contains(popup))
                    throw new InvalidOperationException("The popup is already open.");
                popupStack.Add(popup);
            }

            var page = navigation.ModalStack.LastOrDefault()
                ?? navigation.NavigationStack.LastOrDefault()
                ?? Application.Current.MainPage;
            return popup.Open(page);
        }

        internal static void Remove(Popup popup)
        {
            lock (popupStack)
            {
                popupStack.Remove(popup);
            }
        }
    }
}
