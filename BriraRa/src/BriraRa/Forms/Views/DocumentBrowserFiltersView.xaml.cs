/*
 * Connects the filter controls declared in XAML to the DocumentBrowserViewModel found in the
 * binding context. It listens to that view model's filter object and reloads the document list
 * when one of the listed filter properties changes. It opens the full filter page as a popup on
 * that same filter object, so edits made there reach the same handler. ViewMode shows or hides the
 * date, customer and more-filters controls. Errors from reloads and from the popup are reported
 * through Application.Current.Messages.Error.
 */
using System;
using System.ComponentModel;
using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// The filters of a DocumentBrowserViewModel; every change of a filter reads the list again.
    /// The compact mode keeps only the document type and state.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentBrowserFiltersView : ContentView
    {
        public enum Modes
        {
            Full,
            Compact
        }

        /// <summary>
        /// The default is Full, and the callback runs only when the value changes, so a view that
        /// stays Full never calls UpdateViewMode and keeps whatever visibility the XAML gives those
        /// controls.
        /// </summary>
        public static readonly BindableProperty ViewModeProperty = BindableProperty.Create(nameof(ViewMode), typeof(Modes), typeof(DocumentBrowserFiltersView), Modes.Full,
            propertyChanged: (bindable, oldValue, newValue) => ((DocumentBrowserFiltersView)bindable).UpdateViewMode());

        /// <summary>
        /// Kept so the handler can be detached from the previous view model when the binding
        /// context is replaced.
        /// </summary>
        DocumentBrowserViewModel viewModel;

        public DocumentBrowserFiltersView()
        {
            InitializeComponent();
        }

        public Modes ViewMode
        {
            get => (Modes)GetValue(ViewModeProperty);
            set => SetValue(ViewModeProperty, value);
        }

        void UpdateViewMode()
        {
            var full = ViewMode == Modes.Full;
            // One flag drives every optional control, so switching back to Full shows again
            // exactly what Compact hid.
            labelDaData.IsVisible = pickerDaData.IsVisible = labelAData.IsVisible = pickerAData.IsVisible = full;
            layoutAnag.IsVisible = buttonMoreFilters.IsVisible = full;
        }

        protected override void OnBindingContextChanged()
        {
            // Detach from the old filter object first; otherwise a replaced context would keep
            // reloading its list and keep this view referenced from it.
            if (viewModel != null)
                viewModel.DocumentBrowserFilterViewModel.PropertyChanged -= Filter_PropertyChanged;
            base.OnBindingContextChanged();
            // A context of any other type leaves viewModel null, with no handler attached and the
            // more-filters button inert.
            viewModel = BindingContext as DocumentBrowserViewModel;
            if (viewModel != null)
                viewModel.DocumentBrowserFilterViewModel.PropertyChanged += Filter_PropertyChanged;
        }

        async void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only the property names listed below trigger a reload; any other change on the
                // filter object is ignored.
                switch (e.PropertyName)
                {
                    case "Tipo":
                    case "DaData":
                    case "AData":
                    case "AnagKey":
                    case "AnagDestKey":
                    case "ArticoloKey":
                    case "SyncState":
                    case "Incassati":
                    case "Sospesi":
                    case "Evasi":
                        // Read waits briefly and drops a read that a newer one replaces, so a burst
                        // of changes reads once.
                        await viewModel.DocumentList.Read();
                        break;
                }
            }
            catch (Exception ex)
            {
                // An async void handler cannot hand an exception to a caller, so a failed read is
                // reported here.
                Application.Current.Messages.Error(ex);
            }
        }

        async void ButtonMoreFilters_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The popup page is given the same filter object, so its changes raise the
                // PropertyChanged handled above.
                if (viewModel != null)
                    await PopupNavigation.Instance.PushAsync(new DocumentBrowserFilterPage(viewModel.DocumentBrowserFilterViewModel));
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
