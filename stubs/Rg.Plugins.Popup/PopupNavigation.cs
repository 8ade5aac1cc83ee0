// Stand-in for Rg.Plugins.Popup's PopupNavigation: the stack of open popup pages, oldest first. A popup is
// parented to the application while open, so its DynamicResources and styles resolve, and gets the page's
// Appearing and Disappearing as it is pushed and taken off. The host program shows PopupStack above the page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// The open popups, the top one last.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (popupStack)
                {
                    return popupStack.ToArray();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (popupStack)
            {
                if (popupStack.Contains(page))
                    throw new InvalidOperationException("The popup page is already open.");
                popupStack.Add(page);
            }

            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the top popup.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (popupStack)
            {
                if (popupStack.Count == 0)
                    throw new InvalidOperationException("No popup page is open.");
                page = popupStack[popupStack.Count - 1];
            }

            return RemovePageAsync(page, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (popupStack)
            {
                if (!popupStack.Remove(page))
                    throw new InvalidOperationException("The popup page is not open.");
            }

            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
