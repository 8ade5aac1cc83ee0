/*
 * Android RecyclerView helpers for GridView. One item decoration sets the spacing between items,
 * and a RecyclerView subclass exposes its computed scroll offsets. A scroll listener holds both
 * the GridView and that subclass, and on every scroll callback passes the delta and the absolute
 * offset to the GridView.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidX.RecyclerView.Widget;
using Rect = Android.Graphics.Rect;

namespace XLabs.Forms.Controls
{
    public class HorizontalSpacesItemDecoration : RecyclerView.ItemDecoration
    {
        readonly int _rowSpacing;
        readonly int _columnSpacing;

        public HorizontalSpacesItemDecoration(int columnSpacing, int rowSpacing)
        {
            this._rowSpacing = rowSpacing;
            this._columnSpacing = columnSpacing;
            this._columnSpacing = columnSpacing;
        }

        /// <summary>
        /// Each item gets half the column spacing on its left and right, so neighbours end up a
        /// full spacing apart: a spacing of 10 gives 5 + 5. Only the bottom gets row spacing, and
        /// top is not set here.
        /// </summary>
        public override void GetItemOffsets(Rect outRect, int itemPosition, RecyclerView parent)
        {
            outRect.Left = _columnSpacing / 2;
            outRect.Right = _columnSpacing / 2;
            outRect.Bottom = _rowSpacing;
        }
    }

    public class ScrollRecyclerView : RecyclerView
    {
        /// <summary>
        /// JNI constructor, used when the Android runtime wraps an existing Java object.
        /// </summary>
        public ScrollRecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public ScrollRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {

        }
        
        public ScrollRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            
        }

        public ScrollRecyclerView(Context context) : base(context)
        {

        }

        public int GetVerticalScrollOffset()
        {
            return this.ComputeVerticalScrollOffset();
        }

        public int GetHorizontalScrollOffset()
        {
            return this.ComputeHorizontalScrollOffset();
        }

    }

    public class GridViewScrollListener : RecyclerView.OnScrollListener
    {
        GridView _gridView;
        ScrollRecyclerView _recyclerView;

        public GridViewScrollListener(GridView gridView, ScrollRecyclerView recyclerView)
        {
            _gridView = gridView;
            _recyclerView = recyclerView;
        }

        /// <summary>
        /// dy is the vertical change since the previous callback, while the second value is the
        /// absolute offset from the top of the content.
        /// </summary>
        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            this._gridView.RaiseOnScroll(dy, _recyclerView.GetVerticalScrollOffset());
            System.Console.WriteLine(">>>>>>>>> {0},{1}", dy, _recyclerView.GetVerticalScrollOffset());
        }


    }
}
