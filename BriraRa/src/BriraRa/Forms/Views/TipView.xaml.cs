/*
 * Shows a tip overlay above a page's existing content. AddTip moves the page's content into a new
 * full-size AbsoluteLayout and stacks a 40% black TipView holding a new TTipView on top of it. It
 * also records the page and its original content in the two fields. The close button fades the
 * overlay out, puts the original content back on the page, clears both fields and raises Closed.
 * Any exception is passed to Application.Current.Messages.Error.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipView : ContentView
    {
        /// <summary>
        /// Set by AddTip and nulled by RemoveTip once the page's content has been restored.
        /// </summary>
        View originalView;
        ContentPage parentPage;

        /// <summary>
        /// Inilizialize the TipView
        /// </summary>
        public TipView()
        {
            InitializeComponent();
        }

        #region Static Methods

        /// <summary>
        /// Create a tipview and add it to the specified page
        /// </summary>
        public static TipView AddTip<TTipView>(ContentPage page) where TTipView : ContentView, new()
        {
            // The overlay is always a plain TipView; TTipView only decides the type of the content
            // placed inside it.
            TipView tipView = new TipView();
            TTipView content = new TTipView()
            {
                BackgroundColor = Color.Transparent
            };
            AbsoluteLayout internalTipContent = new AbsoluteLayout();

            // Touches go through the tip content to whatever lies beneath it, so the content never
            // consumes them.
            content.InputTransparent = true;

            tipView.originalView = page.Content;
            tipView.parentPage = page;
            tipView.TipContent.Children.Add(content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);


            // Clears the page's content first so the original view has no parent when it is added
            // to the wrapper layout.
            page.Content = null;

            // A page with no content gets a wrapper that holds only the overlay.
            if (tipView.originalView != null)
            {
                internalTipContent.Children.Add(tipView.originalView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }

            tipView.BackgroundColor = new Color(0, 0, 0, 0.4);

            // The overlay is added after the original view, so it is drawn on top of it.
            internalTipContent.Children.Add(tipView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            page.Content = internalTipContent;

            return tipView;
        }

        /// <summary>
        /// Remove the specified tipview
        /// </summary>
        static async Task RemoveTip(TipView tipView)
        {
            await tipView.FadeTo(0, 250);

            // Takes the original view out of the wrapper layout so it can become the page's
            // content again.
            if (tipView.originalView?.Parent is Layout<View> layout)
            {
                layout.Children.Remove(tipView.originalView);
            }
            tipView.parentPage.Content = tipView.originalView;
            tipView.originalView = null;
            tipView.parentPage = null;
        }

        #endregion


        #region Events

        /// <summary>
        /// Raised when the tipview is closed
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Handles the button close clicked event
        /// </summary>
        async void ButtonClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Closed is raised after RemoveTip finishes, whether or not it faulted.
                try
                {
                    await RemoveTip(this);
                }
                finally
                {
                    Closed?.Invoke(this, EventArgs.Empty);
                }

            }
            catch (Exception ex)
            {
                // The handler is async void, so no caller can catch its errors, including ones
                // thrown by Closed handlers.
                Application.Current.Messages.Error(ex);
            }
        }

        #endregion
    }
}
