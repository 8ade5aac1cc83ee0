using System;
using Xamarin.Forms;

namespace BriraRa.Forms
{
    static class MenuItemExtensions
    {
        /// <summary>
        /// Adds the handler to the item's Clicked event and returns the item, so that a toolbar
        /// item can be made and wired in one expression.
        /// </summary>
        public static T OnClicked<T>(this T item, EventHandler handler) where T : MenuItem
        {
            item.Clicked += handler;
            return item;
        }
    }
}
