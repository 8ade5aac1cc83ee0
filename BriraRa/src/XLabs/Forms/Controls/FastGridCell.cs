using System.Linq;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    /// <summary>
    /// Represents a cell in a <see cref="GridView"/> view.
    /// The <see cref="BindingContext"/> of the cell holds the item to show.
    /// </summary>
    public abstract class FastGridCell : ViewCell
    {
        #region Abstract methods

        /// <summary>
        /// Performs custom initialization for the cell.
        /// </summary>
        protected abstract void InitializeCell();

        /// <summary>
        /// Sets up this instance for a new item from <see cref="BindingContext"/>
        /// </summary>
        /// <param name="isRecycled">True if the cell is being reused for another item.</param>
        protected abstract void SetupCell(bool isRecycled);
        #endregion

        #region Public methods

        /// <summary>
        /// Prepares the cell for binding.
        /// </summary>
        /// <param name="cellSize">Size of cell that will be bound.</param>
        public void PrepareCell(Size cellSize)
        {
            // CellSize is set before InitializeCell so that the initialization can size its views
            // from it.
            CellSize = cellSize;
            InitializeCell();
            // Without a BindingContext no setup runs here. The first item set later then reaches
            // SetupCell through OnBindingContextChanged with isRecycled true.
            if (BindingContext != null)
            {
                SetupCell(false);
            }

            // This is set last, so binding changes made during InitializeCell or SetupCell do not
            // trigger a second SetupCell call.
            IsInitialized = true;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Indicates whether this cell has been initialized for binding
        /// </summary>
        public bool IsInitialized
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the size of cell that will be bound next.
        /// </summary>
        public Size CellSize
        {
            get;
            private set;
        }

        #endregion

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Binding changes before PrepareCell are ignored, because PrepareCell sets up whatever
            // context is current at that time.
            if (IsInitialized)
            {
                SetupCell(true);
            }
        }

        /// <summary>
        /// Method that is called when size of Cell is changed.
        /// You can use it for example for changing size of image in your cell.
        /// </summary>
        /// <param name="size">New size of the cell.</param>
        public virtual void OnSizeChanged(Size size)
        {

        }

        /// <summary>
        /// Method that is called when inner content of the cell is scrolled.
        /// You can you it for example to show parallax current of images inside cells.
        /// </summary>
        /// <param name="contentOffset">Point of content offset current position.</param>
        /// <param name="cellLocation">Cell position on the screen.</param>
        public virtual void OnScroll(Point contentOffset, Point cellLocation)
        {

        }

    }
}
