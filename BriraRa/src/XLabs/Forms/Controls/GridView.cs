using System;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    /// <summary>
    /// The grid of cells that GridViewAndroid shows; its renderer reports each scroll through
    /// RaiseOnScroll.
    /// </summary>
    public class GridView : View
    {
        /// <summary>
        /// Raised on each scroll with the vertical delta.
        /// </summary>
        public event EventHandler<GridEventArgs<int>> Scrolled;

        public void RaiseOnScroll(int delta, int offset)
        {
            Scrolled?.Invoke(this, new GridEventArgs<int>(delta));
        }
    }
}
