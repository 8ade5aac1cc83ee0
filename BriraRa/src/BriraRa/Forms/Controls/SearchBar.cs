using System;

namespace BriraRa.Forms.Controls
{
    /// <summary>
    /// Search bar of the lists. A code confirmed with the search key (as a keyboard-wedge barcode
    /// scanner ends it) raises BarcordeInserted; MoveUp, MoveDown and Add stand for the arrow and
    /// plus keys, which only a platform keyboard handler can raise.
    /// </summary>
    public class SearchBar : Xamarin.Forms.SearchBar
    {
        public event EventHandler MoveUp;
        public event EventHandler MoveDown;
        public event EventHandler Add;
        public event EventHandler BarcordeInserted;

        public SearchBar()
        {
            SearchButtonPressed += (s, e) =>
            {
                if (!string.IsNullOrEmpty(Text))
                    BarcordeInserted?.Invoke(this, EventArgs.Empty);
            };
        }
    }
}
