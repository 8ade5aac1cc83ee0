/*
 * Abstract Xamarin.Forms ContentView base that adds no behavior of its own.
 */
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms.Views
{
    public abstract class DocumentBrowserDocItemCellView: Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Protected, so instances come only through derived classes.
        /// </summary>
        protected DocumentBrowserDocItemCellView()
        {
        }
    }
}
