// Stand-in for the AndroidX types the app names (Xamarin.AndroidX.Core's FileProvider and
// Xamarin.AndroidX.RecyclerView's RecyclerView), kept in this assembly.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content URI under the provider's authority that hands the file to another app.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.ForFile("content://" + authority + "/" + System.Uri.EscapeDataString(System.IO.Path.GetFileName(file.Path)), file.AbsolutePath);
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>A scrolling list view; on this device nothing scrolls, so the offsets stay at 0.</summary>
    public class RecyclerView : Android.Views.ViewGroup
    {
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        protected virtual int ComputeVerticalScrollOffset() => 0;

        protected virtual int ComputeHorizontalScrollOffset() => 0;

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, int itemPosition, RecyclerView parent) { }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }
    }
}
