/*
 * Keeps two layout buttons in step with a DocumentBrowserViewModel's CurrentLayout and writes a
 * clicked layout back to it. When the binding context changes, the view unhooks from the old view
 * model, hooks PropertyChanged on the new one, and repaints. After that, each CurrentLayout change
 * repaints the buttons again. Clicks go through a guarded setter that reports exceptions through
 * the app's message service rather than letting them escape the handler.
 */
using System;
using System.ComponentModel;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentBrowserLayoutSelectorView : ContentView
    {
        /// <summary>
        /// The highlight colours are read from application resources once, when the class is first
        /// used, so App.Current must already hold both keys by then.
        /// </summary>
        static readonly Color selectedBackgroundColor = (Color)App.Current.Resources["ButtonPrimaryColor"];
        static readonly Color selectedTextColor = (Color)App.Current.Resources["SelectionTextColor"];

        /// <summary>
        /// Null whenever the binding context is not a DocumentBrowserViewModel; each method that
        /// reads it checks for null first.
        /// </summary>
        DocumentBrowserViewModel? viewModel = null;

        public DocumentBrowserLayoutSelectorView()
        {
            InitializeComponent();
        }

#pragma warning disable CS8765
        protected override void OnBindingContextChanged()
#pragma warning restore CS8765
        {
            // Unsubscribe first so a replaced view model no longer calls into this view when its
            // properties change.
            if( viewModel != null )
            {
                viewModel.PropertyChanged -= viewModel_PropertyChanged;
                viewModel = null;
            }
            base.OnBindingContextChanged();
            viewModel = this.BindingContext as DocumentBrowserViewModel;
            if( viewModel != null )
            {
                viewModel.PropertyChanged += viewModel_PropertyChanged;
            }
            // Repaint even when no view model is bound, so both buttons fall back to the
            // unselected look.
            UpdateLayoutIndicator();
        }

        void UpdateLayoutIndicator()
        {
            // A null view model gives a null switch value, which lands in default and clears both
            // buttons. Otherwise exactly one button is highlighted and the other reset.
            switch (viewModel?.CurrentLayout)
            {
                case DocumentBrowserLayout.DocumentHeaders:
                    buttonLayoutDocumentHeaders.FontAttributes = FontAttributes.Bold;
                    buttonLayoutDocumentHeaders.BackgroundColor = selectedBackgroundColor;
                    buttonLayoutDocumentHeaders.TextColor = selectedTextColor;

                    buttonLayoutDocumentRows.FontAttributes = FontAttributes.None;
                    buttonLayoutDocumentRows.BackgroundColor = Color.Default;
                    buttonLayoutDocumentRows.TextColor = Color.Default;

                    break;
                case DocumentBrowserLayout.DocumentRows:
                    buttonLayoutDocumentHeaders.FontAttributes = FontAttributes.None;
                    buttonLayoutDocumentHeaders.BackgroundColor = Color.Default;
                    buttonLayoutDocumentHeaders.TextColor = Color.Default;

                    buttonLayoutDocumentRows.FontAttributes = FontAttributes.Bold;
                    buttonLayoutDocumentRows.BackgroundColor = selectedBackgroundColor;
                    buttonLayoutDocumentRows.TextColor = selectedTextColor;

                    break;
                default:
                    buttonLayoutDocumentHeaders.FontAttributes = FontAttributes.None;
                    buttonLayoutDocumentHeaders.BackgroundColor = Color.Default;
                    buttonLayoutDocumentHeaders.TextColor = Color.Default;

                    buttonLayoutDocumentRows.FontAttributes = FontAttributes.None;
                    buttonLayoutDocumentRows.BackgroundColor = Color.Default;
                    buttonLayoutDocumentRows.TextColor = Color.Default;
                    
                    break;
            }
        }

        void viewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch( e.PropertyName )
            {
                // Other property changes are ignored; this string must match the view model's
                // property name exactly.
                case "CurrentLayout":
                    UpdateLayoutIndicator();
                    break;
            }
        }

        void buttonLayoutDocumentHeaders_Clicked(object sender, EventArgs e)
        {
            TrySetViewModelLayout(DocumentBrowserLayout.DocumentHeaders);
        }

        void buttonLayoutDocumentRows_Clicked(object sender, EventArgs e)
        {
            TrySetViewModelLayout(DocumentBrowserLayout.DocumentRows);
        }

        void TrySetViewModelLayout(DocumentBrowserLayout newLayout)
        {
            try
            {
                // With no view model bound, a click does nothing.
                if (viewModel != null)
                    viewModel.CurrentLayout = newLayout;
            }
            catch (Exception ex) 
            {
                // An exception thrown while setting the layout is shown through the app's message
                // service rather than raised from the click handler.
                App.Current.Messages.Error(ex, null);
            }
        }
    }
}
