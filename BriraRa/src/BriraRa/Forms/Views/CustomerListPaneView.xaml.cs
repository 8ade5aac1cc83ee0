/*
 * Shows a customer list next to an optional map, laid out in a two-column grid that is either
 * list-only or split between list and map. ToggleMap checks location permission, copies the view
 * model's pins into a map built on first use, binds its position and shows it. Resizing then keeps
 * the split matched to orientation. The bound view model drives list selection and pin refreshes
 * through its events. Tap and selection handlers either center the map on the item or run the
 * customer or contact info command, and errors are reported through the app's message service.
 */
using BriraRa.Forms.Platform;
using BriraRa.Forms.ViewModels;
using BriraRa.Searches;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerListPaneView : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Set from BindingContext in OnBindingContextChanged; stays null when the context is not a
        /// CustomerListPaneViewModel.
        /// </summary>
        CustomerListPaneViewModel viewModel;
        /// <summary>
        /// Becomes true after the first successful location check and is never reset, so later
        /// toggles skip the check; a failed check leaves it false so the next toggle checks again.
        /// </summary>
        bool isLocationPermissionSet;
        /// <summary>
        /// Lazy, so the map view is only built the first time a handler or ToggleMap needs it.
        /// </summary>
        Lazy<MapView> map;
        MapType mapType;
        public CustomerListPaneView()
        {
            InitializeComponent();

            map = new Lazy<MapView>(() =>
            {
                var mapView = new MapView()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                // Binds through the inherited BindingContext, so the map hides itself whenever the
                // view model clears IsMapVisible.
                mapView.SetBinding(IsVisibleProperty, "IsMapVisible");
                return mapView;
            });

            // Only matters while the map is showing; in list-only mode the widths set by ToggleMap
            // stay as they are.
            SizeChanged += (sender, e) =>
            {
                if (viewModel != null && viewModel.IsMapVisible)
                {
                    SetGridLength();
                }
            };

            listViewCustomers.ItemTapped += ListViewTapped;
            listViewCustomers.PropertyChanged += ListViewCustomers_PropertyChanged;
            // Set before the handler is attached, so this initial index raises no filter change
            // while no view model may be bound.
            pickerFilterCustScad.SelectedIndex = 0;
            pickerFilterCustScad.SelectedIndexChanged += PickerFilterCustScad_SelectedIndexChanged;
        }

        private void PickerFilterCustScad_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 selects SoloConScadenzeAperte and index 2 SoloDaRiscuotere; any other index,
            // including -1 for no selection, falls back to Tutti.
            switch (pickerFilterCustScad.SelectedIndex)
            {
                case 1:
                    viewModel.SearchOptions.FiltroScad = FiltroScad.SoloConScadenzeAperte;
                    break;
                case 2:
                    viewModel.SearchOptions.FiltroScad = FiltroScad.SoloDaRiscuotere;
                    break;
                default:
                    viewModel.SearchOptions.FiltroScad = FiltroScad.Tutti;
                    break;
            }
        }

        static bool IsPortrait(View view)
        {
            // A square view counts as landscape.
            return view.Width < view.Height;
        }

        public MapType MapType
        {
            get => mapType;
            set
            {
                if (mapType != value)
                    mapType = value;
            }
        }

        public void OnAppearing()
        {
            // The search bar gets focus on appearing only on the desktop idiom.
            if (Device.Idiom == TargetIdiom.Desktop)
            {
                FocusSearch();
            }
        }

        public void OnDisappearing()
        {

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = BindingContext as CustomerListPaneViewModel;
            if (viewModel != null)
            {
                // A pin selected on the map is mirrored into the list and scrolled into view, but
                // only while the list is visible.
                viewModel.PinSelected += (object sender, CustomerListItemViewModel e) =>
                {
                    if (viewModel.IsListVisible)
                    {
                        listViewCustomers.SelectedItem = e;
                        listViewCustomers.ScrollTo(e, ScrollToPosition.MakeVisible, true);
                    }
                };
                // Rebuilds every pin on any change instead of applying the change itself; while
                // the map is hidden this is skipped, and ToggleMap copies the pins when it next
                // shows the map.
                viewModel.MapPins.CollectionChanged += (sender, e) =>
                {
                    if (viewModel.IsMapVisible)
                    {
                        map.Value.Map.Pins.Clear();
                        foreach (var pin in viewModel.MapPins)
                        {
                            map.Value.Map.Pins.Add(pin);
                        }
                    }
                };
                viewModel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(viewModel.SelectedItem))
                    {
                        listViewCustomers.SelectedItem = viewModel.SelectedItem;
                    }
                };
            }
        }

        void ListViewTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(sender is ListView list))
                return;
            // In list-only mode the tap clears the selection, so the row does not stay highlighted
            // and tapping it again selects it anew.
            if (!viewModel.IsMapVisible)
            {
                list.SelectedItem = null;
            }
        }

        void ListViewCustomers_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(listViewCustomers.SelectedItem) && listViewCustomers.SelectedItem != null)
            {
                // Centers the new selection without animation; null selections are skipped, since
                // ScrollTo needs an item.
                listViewCustomers.ScrollTo(listViewCustomers.SelectedItem, ScrollToPosition.Center, false);
            }
        }

        void SetGridLength()
        {
            // Portrait gives the map 65% of the width and landscape 60%; for example, a 600-wide
            // portrait pane gets a 210-wide list and a 390-wide map.
            if (IsPortrait(this))
            {
                columnListViewCustomers.Width = new GridLength(0.35, GridUnitType.Star);
                columnMapViewCustomers.Width = new GridLength(0.65, GridUnitType.Star);
            }
            else
            {
                columnListViewCustomers.Width = new GridLength(0.4, GridUnitType.Star);
                columnMapViewCustomers.Width = new GridLength(0.6, GridUnitType.Star);
            }
        }

        void searchBar_MoveDown(object sender, EventArgs e)
        {
            try
            {
                // Moves the selection from the search bar; any exception is shown as an error
                // message instead of escaping the event handler.
                viewModel.MoveNext();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        void searchBar_MoveUp(object sender, EventArgs e)
        {
            try
            {
                viewModel.MovePrevious();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        void searchBar_Add(object sender, EventArgs e)
        {
            try
            {
                viewModel.NewDocument();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        public async Task ToggleMap()
        {
            // The toggle is ignored while the view model is busy.
            if (viewModel.IsBusy)
                return;
            if (!isLocationPermissionSet)
            {
                isLocationPermissionSet = await RuntimePermissions.CheckPermission<Permissions.LocationWhenInUse>();
            }
            if (!isLocationPermissionSet)
                return;

            if (!viewModel.IsMapVisible)
            {
                // Pins are copied here because the CollectionChanged handler does nothing while
                // the map is hidden.
                map.Value.Map.Pins.Clear();
                foreach (var pin in viewModel.MapPins)
                {
                    map.Value.Map.Pins.Add(pin);
                }
                map.Value.SetBinding(MapView.MyPositionProperty, nameof(viewModel.MyPosition));
                // The same map view is reused across toggles, so it is added to mapContainer only
                // the first time.
                if (!mapContainer.Children.Contains(map.Value))
                    mapContainer.Children.Add(map.Value);
                viewModel.IsMapVisible = !viewModel.IsMapVisible;
                SetGridLength();

            }
            else
            {
                // Hiding collapses the map column to zero absolute width, so the list takes the
                // full width.
                columnListViewCustomers.Width = new GridLength(1.0, GridUnitType.Star);
                columnMapViewCustomers.Width = new GridLength(0, GridUnitType.Absolute);
                viewModel.IsMapVisible = !viewModel.IsMapVisible;
                // Clears the selection left over from map mode.
                listViewCustomers.SelectedItem = null;
            }
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The item comes from the sender's BindingContext rather than from the event args;
            // items of any other type are ignored.
            if (!(((View)sender).BindingContext is CustomerListItemViewModel item))
                return;

            try
            {
                // With the map shown, a selection only centers the map on the item's Lat and Long
                // and opens nothing.
                if (viewModel.IsMapVisible)
                {
                    viewModel.SelectedItem = item;
                    map.Value.MoveTo(item.Lat, item.Long);
                }
                else
                {
                    if (item is CustomerListAnagViewModel anag)
                    {
                        // A missing command counts as not executable, so nothing is selected or
                        // opened.
                        if (viewModel?.OpenCustomerInfoCommand?.CanExecute(anag.Anag) ?? false)
                        {
                            viewModel.SelectedItem = item;
                            viewModel?.OpenCustomerInfoCommand.Execute(anag.Anag);
                        }
                    }
                    else
                    {
                        // Any item that is not a CustomerListAnagViewModel is handled as a
                        // contact.
                        var cont = item as CustomerListContattoViewModel;
                        if (viewModel?.OpenContactInfoCommand?.CanExecute(cont.Contatto) ?? false)
                        {
                            viewModel.SelectedItem = item;
                            viewModel?.OpenContactInfoCommand.Execute(cont.Contatto);
                        }
                    }
                }
                // In list-only mode the selection is cleared after opening, so the same row can be
                // chosen again.
                if (!viewModel.IsMapVisible)
                {
                    listViewCustomers.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        internal void ScrollTo(CustomerListItemViewModel newItem)
        {
            // Scrolls with animation, unlike the unanimated scroll on selection changes.
            listViewCustomers.ScrollTo(newItem, ScrollToPosition.Center, true);
        }

        public void FocusSearch()
        {
            this.searchBar.Focus();
        }
    }
}
