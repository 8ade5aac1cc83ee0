/*
 * Drives a product catalogue page that puts one of several product views (card, list, carousel,
 * cart or document browser) into a grid, following the view model's SelectedLayout. When a
 * document view model is present, it adds cart features around that view. The private constructor
 * builds the UI and gestures, and the public constructor runs it first. The public constructor
 * then stores the view model, attaches viewModel_PropertyChanged to both the page view model and
 * its document view model, and decides whether a cart is shown. UpdateCurrentLayout is the one
 * place that removes and inserts the active view; it is reached from gridContent first becoming
 * visible, from layout notifications, and from the constructor when the document already exists.
 * Search bar events, toolbar buttons and dialog-close messages feed the view model's read methods
 * or the current view's selection methods, and exceptions are reported through
 * Application.Current.Messages.Error.
 */
using Newtonsoft.Json;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Views;
using BriraRa.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using One.Common.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    // Questa è la pagina catalogo degli acquisti
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductListPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Set once by the public constructor; every handler below dereferences it, so the page
        /// works only when built through that constructor.
        /// </summary>
        private ProductListPageViewModel viewModel;
        /// <summary>
        /// The product view currently placed in gridContent, or null before the first
        /// UpdateCurrentLayout; the search-bar navigation handlers forward to it.
        /// </summary>
        private ProductViewBase currentLayout;
        /// <summary>
        /// Becomes true the first time gridContent reports IsVisible true, so that path builds the
        /// layout only once.
        /// </summary>
        bool initialized;
        /// <summary>
        /// Lets the first IsEmpty notification rebuild the layout; viewModel_PropertyChanged
        /// ignores later IsEmpty notifications.
        /// </summary>
        bool initializedIsEmpty;

        /// <summary>
        /// Width of the toolbar's first column as defined in XAML, restored when gridContent is 400
        /// or wider again.
        /// </summary>
        GridLength defaultGridColOneWidth;
        /// <summary>
        /// XAML width request of buttonShowFilters, restored together with the column width.
        /// </summary>
        double defaultButtonShowFilterWidthRequest;
        /// <summary>
        /// Created only when a document view model exists. On Windows it stays in the toolbar;
        /// elsewhere UpdateCurrentLayout shows it only for the cart layout.
        /// </summary>
        ToolbarItem toolbarItemReorderCartRows;
        /// <summary>
        /// Side-panel cart view, set only on Windows; the row collection handler uses it to select
        /// newly added rows.
        /// </summary>
        ProductShoppingCartView cartView;
        /// <summary>
        /// Cached, so returning to the document browser reuses the same instance.
        /// </summary>
        ProductDocBrowserView catalogProductDocumentBrowserView;
        /// <summary>
        /// Cached like the browser view; the card, carousel and cart views are instead rebuilt on
        /// every layout change.
        /// </summary>
        ProductListView catalogProductListView;

        #endregion

        private ProductListPage()
        {
            // Must run first, because it creates the XAML-named elements that are read and wired
            // below.
            InitializeComponent();

            defaultGridColOneWidth = layoutToolbar.ColumnDefinitions[0].Width;
            defaultButtonShowFilterWidthRequest = buttonShowFilters.WidthRequest;

            // A tap on the filter area toggles the side search menu, using the menu's visibility
            // as the current state.
            TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Command = new Command(() => 
                                                        { 
                                                            if (!productSearchMenu.IsVisible)
                                                            { 
                                                                ShowSearchPane(); 
                                                            } 
                                                            else 
                                                            {
                                                                HideSearchPane();
                                                            }
                                                        });
            layoutShowFilters.GestureRecognizers.Add(tapGestureRecognizer2);

            // A double tap on the left toolbar cycles the cart badge mode through the values of
            // TipiProductCatalogBadgeInfo and wraps from the last value to the first; with values
            // 0, 1, 2, a stored 2 becomes 0 and a stored 1 becomes 2. viewModel is read only at
            // tap time, after the public constructor has set it.
            TapGestureRecognizer tapGestureRecognizer3 = new TapGestureRecognizer();
            tapGestureRecognizer3.NumberOfTapsRequired = 2;
            tapGestureRecognizer3.Tapped += (s, e) =>
                                            {
                                                if (viewModel.DocumentViewModel != null)
                                                {
                                                    if (Application.Current.UserPreferences.ProductCatalogBadgeInfo == (int)Enum.GetValues(typeof(TipiProductCatalogBadgeInfo)).Cast<TipiProductCatalogBadgeInfo>().Last())
                                                    {
                                                        Application.Current.UserPreferences.ProductCatalogBadgeInfo = (int)Enum.GetValues(typeof(TipiProductCatalogBadgeInfo)).Cast<TipiProductCatalogBadgeInfo>().First();
                                                    }
                                                    else
                                                    {
                                                        Application.Current.UserPreferences.ProductCatalogBadgeInfo++;
                                                    }
                                                    // These two notifications make bindings re-read the
                                                    // badge text and colour for the new mode.
                                                    viewModel.DocumentViewModel.NotifyPropertyChanged(() => viewModel.DocumentViewModel.CartIconBadge);
                                                    viewModel.DocumentViewModel.NotifyPropertyChanged(() => viewModel.DocumentViewModel.CartIconBadgeBgColor);
                                                }
                                            };
            layoutLeftToolbar.GestureRecognizers.Add(tapGestureRecognizer3);

            // The first visibility change of gridContent triggers the initial layout build in
            // GridContent_PropertyChanged.
            gridContent.PropertyChanged += GridContent_PropertyChanged;
            gridContent.SizeChanged += GridContent_SizeChanged;

            searchBarView.TextChanged += SearchBar_TextChanged;
            searchBarView.ToggleChanged += SearchBarView_ToggleChanged;

            // On every page resize the search menu is set to width 250 and a height of at least
            // 250; a page 180 high still gives it height 250.
            SizeChanged += (sender, e) =>
            {
                AbsoluteLayout.SetLayoutBounds(productSearchMenu, new Rectangle(0, 0, 250, Math.Max(250, Height)));
            };
        }

        /// <summary>
        /// Re-reads articles when the availability toggle changes, passing the current text and the
        /// OnlyDisp flag. The method is async void, so failures are caught and shown here.
        /// </summary>
        private async void SearchBarView_ToggleChanged(object sender, ToggledEventArgs e)
        {
            try
            {
                await viewModel.ReadArticoliByDisp(searchBarView.Text, searchBarView.OnlyDisp);
            }
            catch (Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        /// <summary>
        /// Chains to the private constructor, so the XAML elements exist before the view model is
        /// wired to them.
        /// </summary>
        public ProductListPage(ProductListPageViewModel viewModel) : this()
        {
            this.viewModel = viewModel;
            // The same handler is attached to the document view model further down, so it receives
            // property names from both sources.
            this.viewModel.PropertyChanged += viewModel_PropertyChanged;

            searchBarView.BindingContext = viewModel;

            // When the document carries a Chiamata, daily sales are hidden in the search menu and
            // the doc pane is closed.
            bool _chiamata = (viewModel.DocumentViewModel?.Chiamata != null);

            productSearchMenu.ShowDailySales = !_chiamata;
            if (_chiamata)
            {
                this.viewModel.IsDocStorPaneVisible = false;
            }

            if (viewModel.DocumentViewModel != null)
            {
                // On iOS the item is a primary icon with no text; on other platforms it is a
                // secondary item with text.
                toolbarItemReorderCartRows = new ToolbarItem
                {
                    Text = Xamarin.Forms.Device.RuntimePlatform != "iOS" ? "Riordina righe" : "",
                    Order = Xamarin.Forms.Device.RuntimePlatform != "iOS" ? ToolbarItemOrder.Secondary : ToolbarItemOrder.Primary,
                    IconImageSource = Xamarin.Forms.Device.RuntimePlatform != "iOS" ? null : "ReorderRows.png",
                };
                toolbarItemReorderCartRows.Clicked += toolbarItemReorderCartRows_Clicked;

                shoppingCart.IsVisible = true;

                // For an existing document the layout is built now. initialized stays false, so
                // the first visibility change builds it again; UpdateCurrentLayout removes the
                // previous view first, so only one view stays in the grid.
                if (viewModel.DocumentViewModel.Doc.Exists)
                {
                    UpdateCurrentLayout();
                }

                // On Windows the cart stays on screen in a second grid column, the reorder item is
                // added to the toolbar at once, and the side panel follows new cart rows.
                if (Application.Current.IsWindows && viewModel.DocumentViewModel != null)
                {
                    cartView = AddCartSidePanel();
                    ToolbarItems.Add(toolbarItemReorderCartRows);
                    viewModel.DocumentViewModel.DocRigViewModelCollection.CollectionChanged += DocRigViewModelCollection_CollectionChanged;
                }
                viewModel.DocumentViewModel.PropertyChanged += viewModel_PropertyChanged;
            }
            else
            {
                shoppingCart.IsVisible = false;
            }

            // The search mode is copied into the bar before BindingContext is set; later bar
            // changes flow back through searchBar_SearchModeChanged.
            searchBarView.SearchMode = viewModel.SearchMode;
            viewModel.FocusSearch += ViewModel_FocusSearch;
            BindingContext = viewModel;
        }

        private void ViewModel_FocusSearch(object sender, EventArgs e)
        {
            searchBarView.Focus();
        }

        /// <summary>
        /// Slides the menu in from the left. It starts at width 0 with a left margin of minus its
        /// width, and each 16 ms frame of a 250 ms animation grows the width and reduces the
        /// margin. With WidthRequest 250, progress 0.5 gives width 126 and margin -124, and
        /// progress 1 gives width 251 and margin 1.
        /// </summary>
        private void ShowSearchPane()
        {
            AbsoluteLayout.SetLayoutBounds(productSearchMenu, new Rectangle(0, 0, 0, Math.Max(250, Height)));
            productSearchMenu.Margin = new Thickness(-productSearchMenu.WidthRequest, 0, 0, 0);
            productSearchMenu.IsVisible = layoutSearchMenu.IsVisible = true;

            layoutContent.Animate("expand", a =>
            {
                double widthRequest = productSearchMenu.WidthRequest;
                double widthActual = widthRequest * a;
                AbsoluteLayout.SetLayoutBounds(productSearchMenu, new Rectangle(0, 0, widthActual+1, Math.Max(250, Height)));
                productSearchMenu.Margin = new Thickness(-(widthRequest - widthActual) + 1, 0, 0, 0);
            },
                            16, 250, Easing.SinIn, null, null);
        }

        /// <summary>
        /// Reverse of ShowSearchPane: the menu starts fully open, then its width shrinks to 0 while
        /// the margin goes to minus WidthRequest. With WidthRequest 250, progress 0.5 gives width
        /// 125 and margin -125. The menu and its container are hidden only in the finished
        /// callback, so the slide is seen to the end.
        /// </summary>
        private void HideSearchPane()
        {
            AbsoluteLayout.SetLayoutBounds(productSearchMenu, new Rectangle(0, 0, productSearchMenu.WidthRequest, Math.Max(250, Height)));
            productSearchMenu.Margin = new Thickness(0, 0, 0, 0);

            layoutContent.Animate("compress", a =>
            {
                double widthRequest = productSearchMenu.WidthRequest;
                double widthActual = widthRequest - widthRequest * a;
                AbsoluteLayout.SetLayoutBounds(productSearchMenu, new Rectangle(0, 0, widthActual, Math.Max(250, Height)));
                productSearchMenu.Margin = new Thickness(-(widthRequest - widthActual), 0, 0, 0);

            },
                            16, 250, Easing.SinIn, (d, b) => { productSearchMenu.IsVisible = layoutSearchMenu.IsVisible = false; }, null);
        }

        /// <summary>
        /// Subscribed only on Windows, from the constructor; new rows are followed only while the
        /// side panel exists.
        /// </summary>
        private void DocRigViewModelCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (cartView != null)
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        // new row(s) added...
                        if (Application.Current.IsWindows || viewModel.SelectedLayout == ProductListPageViewModel.Layouts.ShoppingCart)
                        {
                            // Only the last added item is selected, so a batch add moves to its
                            // final row; the call is queued on the main thread instead of running
                            // inside the change notification.
                            if (e.NewItems?.Count > 0)
                            {
                                if (e.NewItems[e.NewItems.Count - 1] is DocRigViewModel lastAdded)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        cartView.SelectAndMakeVisible(lastAdded);
                                    });
                                }
                            }
                        }
                    }
                }
                // On desktop any add, remove or reset puts focus back into the search box.
                if (Device.Idiom == TargetIdiom.Desktop)
                {
                    // Focus the searchbox when rows in the shopping cart change
                    if (e.Action == NotifyCollectionChangedAction.Add ||
                        e.Action == NotifyCollectionChangedAction.Remove ||
                        e.Action == NotifyCollectionChangedAction.Reset
                       )
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            searchBarView.Focus();
                        });
                    }
                }
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        /// <summary>
        /// Each text change starts a read using the bar's whole current Text, not e.NewTextValue.
        /// </summary>
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                await viewModel.ReadAllArticoliBySearchText(searchBarView.Text);
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        /// <summary>
        /// Below a width of 400, the toolbar's first column and the filter button shrink to 48; the
        /// column is narrowed only when a document view model exists, but the button always is. At
        /// 400 or more, both return to the XAML values saved in the constructor.
        /// </summary>
        private void GridContent_SizeChanged(object sender, EventArgs e)
        {
            if (gridContent.Width < 400)
            {
                if (viewModel.DocumentViewModel != null)
                {
                    layoutToolbar.ColumnDefinitions[0].Width = 48;
                }
                buttonShowFilters.WidthRequest = 48;
            }
            else
            {
                layoutToolbar.ColumnDefinitions[0].Width = defaultGridColOneWidth;
                buttonShowFilters.WidthRequest = defaultButtonShowFilterWidthRequest;
            }
        }

        /// <summary>
        /// Dialog-close messages are subscribed here and unsubscribed in OnDisappearing, so they
        /// are handled only while the page is on screen.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.Idiom == TargetIdiom.Desktop)
            {
                searchBarView.Focus();
            }

            MessagingCenter.Subscribe<Page>(this, "accepted", OnChildDialogPageClosed);
            MessagingCenter.Subscribe<Page>(this, "canceled", OnChildDialogPageClosed);
        }

        /// <summary>
        /// Handles the "accepted" and "canceled" messages from any Page sender; the view model
        /// decides from the current text whether the box is cleared and focused.
        /// </summary>
        private void OnChildDialogPageClosed(Page page)
        {
            // Se chiudo una maschera e la searchbox è vuota, richiedo il fuoco automaticamente
            if(viewModel.ShouldClearSearchText(searchBarView.Text))
            {
                searchBarView.Clear();
                searchBarView.Focus();
            }
        }

        protected override void OnDisappearing()
        {
            // Hides the search menu directly, without the HideSearchPane animation, so it is
            // closed the next time the page appears.
            productSearchMenu.IsVisible = false;

            MessagingCenter.Unsubscribe<Page>(this, "accepted");
            MessagingCenter.Unsubscribe<Page>(this, "canceled");

            base.OnDisappearing();
        }

        /// <summary>
        /// Reacts only to IsVisible changes; the build runs on the main thread and, guarded by
        /// initialized, happens once.
        /// </summary>
        private void GridContent_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                Application.Current.InvokeOnMainThread(() =>
                {
                    try
                    {
                        if (!initialized && gridContent.IsVisible)
                        {
                            initialized = true;
                            UpdateCurrentLayout();
                        }
                    }
                    catch (Exception e2)
                    {
                        Application.Current.Messages.Error(e2);
                    }
                });
            }
        }

        /// <summary>
        /// The item exists only with a document view model. The ReorderRowsMode change comes back
        /// through viewModel_PropertyChanged, which updates the item's text.
        /// </summary>
        private void toolbarItemReorderCartRows_Clicked(object sender, EventArgs e)
        {
            try
            {
                viewModel.DocumentViewModel.ReorderRowsMode = !viewModel.DocumentViewModel.ReorderRowsMode;
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        /// <summary>
        /// Dispatches on property names from both the page view model and the document view model.
        /// SelectedLayout always rebuilds the view, while IsEmpty rebuilds it only the first time
        /// it is raised.
        /// </summary>
        private async void viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SelectedLayout" ||
                    (e.PropertyName == "IsEmpty" && !initializedIsEmpty))
                {
                    if (!initializedIsEmpty)
                    {
                        initializedIsEmpty = true;
                    }
                    try
                    {
                        UpdateCurrentLayout();
                        // A document browser that has just been selected reloads its document
                        // list, reached through the view's BindingContext.
                        if (viewModel.SelectedLayout == ProductListPageViewModel.Layouts.DocumentBrowser)
                        {
                            if ((currentLayout as ProductDocBrowserView)?.BindingContext is DocumentBrowserViewModel documentBrowserViewModel)
                            {
                                await documentBrowserViewModel.DocumentList.Read();
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        Application.Current.Messages.Error(e2);
                    }
                }
                else if (e.PropertyName == "Articoli")
                {
                    // On desktop, a new article list puts focus back into the search box.
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        searchBarView.Focus();
                    }
                }
                else if (e.PropertyName == "IsBusy")
                {
                    // While busy, the current view ignores input and is disabled;
                    // UpdateCurrentLayout applies the same rule to a newly built view.
                    Application.Current.InvokeOnMainThread(() => 
                    {
                        if (currentLayout != null)
                        {
                            currentLayout.InputTransparent = viewModel.IsBusy;
                            currentLayout.IsEnabled = !currentLayout.InputTransparent;
                        }
                    });
                }
                else if (e.PropertyName == "CartIconBadge")
                {
                    // Pulses the cart badge: it scales to 1.3 over 200 ms, then back to 1 over
                    // another 200 ms.
                    Application.Current.InvokeOnMainThread(async () =>
                    {
                        await badgeShoppingCart.ScaleTo(1.3, 200, Easing.Linear).ContinueWith(async (t) =>
                        {
                            await badgeShoppingCart.ScaleTo(1, 200, Easing.Linear);
                        });
                    });
                }
                else if (e.PropertyName == "ReorderRowsMode")
                {
                    if (toolbarItemReorderCartRows != null)
                    {
                        // The item exists only with a document view model; its text switches
                        // between the done label and the reorder label.
                        toolbarItemReorderCartRows.Text = viewModel.DocumentViewModel.ReorderRowsMode ? "Fatto" : "Riordina righe";
                    }
                }
                else if (e.PropertyName == "SearchMode")
                {
                    // A search mode change re-runs the search for the text already in the bar.
                    await viewModel.ReadAllArticoliBySearchText(searchBarView.Text);
                }
            }
            catch(Exception ex)
            {
                // This outer catch covers every branch, including the awaited reads, and shows the
                // error through the main thread.
                Application.Current.InvokeOnMainThread(() => 
                {
                    Application.Current.Messages.Error(ex);
                });
            }
        }

        /// <summary>
        /// Replaces the view in gridContent according to SelectedLayout. It first leaves reorder
        /// mode and removes the old view, so reorder mode is not carried into the new view and two
        /// product views never share the grid. On platforms other than Windows, the reorder toolbar
        /// item is removed too, and only the cart case adds it back.
        /// </summary>
        private void UpdateCurrentLayout()
        {
            try
            {
                if (viewModel.DocumentViewModel != null)
                {
                    viewModel.DocumentViewModel.ReorderRowsMode = false;
                }
                if (currentLayout != null)
                {
                    gridContent.Children.Remove(currentLayout);
                    currentLayout = null;
                }
                if (!Application.Current.IsWindows && toolbarItemReorderCartRows != null && ToolbarItems.Contains(toolbarItemReorderCartRows))
                {
                    ToolbarItems.Remove(toolbarItemReorderCartRows);
                }
                if (currentLayout == null)
                {
                    // Select layout according to ViewModel settings
                    switch (viewModel.SelectedLayout)
                    {
                        case ProductListPageViewModel.Layouts.Card:
                            currentLayout = new ProductCollView(viewModel);
                            break;
                        case ProductListPageViewModel.Layouts.List:
                            // Created once and reused; its visibility is bound to IsNotEmpty of
                            // its binding context.
                            if (catalogProductListView == null)
                            {
                                catalogProductListView = new ProductListView(viewModel);
                                catalogProductListView.SetBinding(ProductListView.IsVisibleProperty, "IsNotEmpty");
                            }
                            currentLayout = catalogProductListView;
                            break;
                        case ProductListPageViewModel.Layouts.Carousel:
                            ProductCarouselView selectorCarousel = new ProductCarouselView(viewModel);
                            selectorCarousel.SetBinding(ProductCarouselView.IsVisibleProperty, "IsNotEmpty");
                            currentLayout = selectorCarousel;
                            break;
                        case ProductListPageViewModel.Layouts.ShoppingCart:
                            // The cart view is built on the document view model, and this case
                            // adds the reorder toolbar item.
                            ProductShoppingCartView cartsv = new ProductShoppingCartView(viewModel.DocumentViewModel);
                            cartsv.SetBinding(ProductShoppingCartView.IsVisibleProperty, "IsNotEmpty");
                            currentLayout = cartsv;
                            ToolbarItems.Add(toolbarItemReorderCartRows);
                            break;
                        case ProductListPageViewModel.Layouts.DocumentBrowser:
                            if (catalogProductDocumentBrowserView == null)
                            {
                                catalogProductDocumentBrowserView = new ProductDocBrowserView(viewModel.DocumentBrowserViewModel);
                                catalogProductDocumentBrowserView.SetBinding(ProductDocBrowserView.IsVisibleProperty, "IsNotEmpty");
                            }
                            currentLayout = catalogProductDocumentBrowserView;
                            break;
                        default:
                            // Any other value throws; the catch below reports the error and no
                            // view is left in the grid.
                            throw new NotSupportedException($"Layout non supportato {viewModel.SelectedLayout}");
                    }
                    // The document browser hides the search bar, filter button, total label and
                    // sort button and shows the document filter instead; every other layout does
                    // the reverse.
                    searchBarView.IsVisible = buttonShowFilters.IsVisible = viewModel.SelectedLayout != ProductListPageViewModel.Layouts.DocumentBrowser;
                    labelTotaleArticoli.IsVisible = searchBarView.IsVisible;
                    buttonSort.IsVisible = searchBarView.IsVisible;

                    documentFilterView.IsVisible = !searchBarView.IsVisible;

                    // Bind isTransparent
                    currentLayout.InputTransparent = viewModel.IsBusy;
                    currentLayout.IsEnabled = !currentLayout.InputTransparent;

                    // Add layout to grid
                    gridContent.Children.Insert(0, currentLayout);
                    // The view was inserted at child index 0. It sits in row 2 of column 0 with a
                    // 2-unit margin, and minimum sizes of 1 let the grid shrink it.
                    currentLayout.Margin = new Thickness(2);
                    currentLayout.MinimumHeightRequest = 1;
                    currentLayout.MinimumWidthRequest = 1;
                    Grid.SetColumn(currentLayout, 0);
                    Grid.SetRow(currentLayout, 2);

                    // Forces the grid to measure again after the child swap.
                    gridContent.ForceLayout();
                }
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        void OnButtonClickedViewList(object sender, EventArgs args)
        {
            viewModel.SelectedLayout = ProductListPageViewModel.Layouts.List;
        }
        void OnButtonClickedViewDocumentBrowser(object sender, EventArgs args)
        {
            viewModel.SelectedLayout = ProductListPageViewModel.Layouts.DocumentBrowser;
        }
        void OnButtonClickedViewCard(object sender, EventArgs args)
        {
            viewModel.SelectedLayout = ProductListPageViewModel.Layouts.Card;
        }
        void OnButtonClickedViewCarousel(object sender, EventArgs args)
        {
            viewModel.SelectedLayout = ProductListPageViewModel.Layouts.Carousel;
        }
        /// <summary>
        /// Toggles the layout: from the cart it returns to the last saved document layout, and from
        /// any other layout it switches to the cart.
        /// </summary>
        void OnButtonClickedViewShoppingCart(object sender, EventArgs args)
        {
            if (viewModel.SelectedLayout == ProductListPageViewModel.Layouts.ShoppingCart)
            {
                viewModel.SelectedLayout = GetLastDocLayout();
            }
            else
            {
                viewModel.SelectedLayout = ProductListPageViewModel.Layouts.ShoppingCart;
            }
        }

        /// <summary>
        /// Reads the saved layout as an integer preference and casts it to Layouts; any exception
        /// while reading falls back to Card.
        /// </summary>
        ProductListPageViewModel.Layouts GetLastDocLayout()
        {
            try
            {
                return (ProductListPageViewModel.Layouts)Application.Current.UserPreferences.ProductCatalogDocLastView;
            }
            catch
            {
                return ProductListPageViewModel.Layouts.Card;
            }
        }

        /// <summary>
        /// Builds the action sheet labels from the current sort and appends the sort's Description
        /// text to the active field's label. For the four known fields, the first three entries are
        /// code, description and availability. A fourth, last-sale-date entry appears when the
        /// field is UltDocData or when a document view model exists.
        /// </summary>
        private async void OnButtonSortClicked(object sender, EventArgs args)
        {
            try
            {
                var currentSort = viewModel.CurrentSort;
                List<string> buttons = new();

                // In this branch the plain availability label carries no trailing non-breaking
                // space, unlike the labels in the other branches.
                if (currentSort.FieldName == "UltDocData")
                {
                    buttons = new List<string>
                    {
                        "Codice",
                        "Descrizione",
                        "Disponibilità",
                        $"Data ultima vendita {currentSort.Description}"
                    };
                }
                else
                {
                    if (currentSort.FieldName == "Codice")
                    {
                        buttons = new List<string>
                        {
                            $"Codice{currentSort.Description}",
                            $"Descrizione",
                            $"Disponibilità\u00A0"
                        };
                    }
                    else if (currentSort.FieldName == "Descrizione")
                    {
                        buttons = new List<string>
                        {
                            "Codice",
                            $"Descrizione{currentSort.Description}",
                            $"Disponibilità\u00A0"
                        };
                    }
                    else if (currentSort.FieldName == "Disponibilita")
                    {
                        buttons = new List<string>
                        {
                            "Codice",
                            $"Descrizione",
                            $"Disponibilità\u00A0{currentSort.Description}"
                        };
                    }
                    if (viewModel.DocumentViewModel != null)
                    {
                        buttons.Add("Data ultima vendita");
                    }
                }

                // The direction on the current sort object is flipped before the sheet is shown,
                // and whichever field is picked gets the flipped direction; from Codice ascending,
                // picking Descrizione gives Descrizione descending.
                currentSort.SortDirection = currentSort.SortDirection switch
                {
                    SortDirection.Ascending => SortDirection.Descending,
                    _ => SortDirection.Ascending
                };

                var selectedAction = await DisplayActionSheet("Ordina per", "Annulla", null, buttons.ToArray());
                // The chosen label is matched by position against the list just built, so its
                // order must match the field names used here; cancelling or dismissing the sheet
                // matches no entry and leaves CurrentSort unchanged.
                if (selectedAction == $"{buttons[0]}")
                {
                    viewModel.CurrentSort = new CatalogSortInfo("Codice", currentSort.SortDirection);
                }
                else if (selectedAction == $"{buttons[1]}")
                {
                    viewModel.CurrentSort = new CatalogSortInfo("Descrizione", currentSort.SortDirection);
                }
                else if (selectedAction == $"{buttons[2]}")
                {
                    viewModel.CurrentSort = new CatalogSortInfo("Disponibilita", currentSort.SortDirection);
                }
                else if (buttons.Count > 3 && selectedAction == $"{buttons[3]}")
                {
                    viewModel.CurrentSort = new CatalogSortInfo("UltDocData", currentSort.SortDirection);
                }
            }
            catch (Exception e2)
            {
                App.Current.Messages.Error(e2);
            }
        }

        private void buttonToggleShowDocPane_Clicked(object sender, EventArgs e)
        {
            viewModel.IsDocStorPaneVisible = true;
        }

        private void productDocStorView_Hide(object sender, EventArgs e)
        {
            viewModel.IsDocStorPaneVisible = false;
        }

        private void productSearchMenu_Close(object sender, EventArgs e)
        {
            HideSearchPane();
        }

        /// <summary>
        /// Opens a document selection page filtered on the current document's Anag, using a new
        /// browser view model.
        /// </summary>
        private async void productDocStorView_BackOrderClicked(object sender, EventArgs e)
        {
            try
            {
                Anag anag = viewModel.DocumentViewModel.Doc?.Anag;
                DocumentBrowserViewModel documentBrowserViewModelForBackOrders = CreateDocumentBrowserViewModel(anag);

                var page = DocumentPage.CreateSelectDocumentPage(Navigation, documentBrowserViewModelForBackOrders, "Documenti");
                await Navigation.PushAsync(page);
            }
            catch (Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        /// <summary>
        /// Creates a browser view model on this page's Navigation and sets its filter to the given
        /// Anag's key.
        /// </summary>
        private DocumentBrowserViewModel CreateDocumentBrowserViewModel(Anag anag)
        {
            DocumentBrowserViewModel documentBrowserViewModel = new DocumentBrowserViewModel(Navigation);

            TbDocTipo tipovendita = new TbDocTipoRepository(Application.Current.One).GetAll().FirstOrDefault(item => String.Compare(item.DocTipo, "OV", true) == 0);

            documentBrowserViewModel.DocumentBrowserFilterViewModel.AnagKey = anag.Key;

            return documentBrowserViewModel;
        }

        /// <summary>
        /// Splits gridContent into two equal star columns and puts a permanent cart view in the
        /// right one, from row 2 across three rows. The toolbar, search bar and document filter
        /// then span both columns, and the toolbar cart button is hidden. The last step sets
        /// SelectedLayout to the saved layout; if the view model raises that change, it reaches
        /// viewModel_PropertyChanged, which the constructor has already subscribed.
        /// </summary>
        private ProductShoppingCartView AddCartSidePanel()
        {
            // Redefine layout to have a double column and a fixed doc panel

            gridContent.ColumnDefinitions[0].Width = new GridLength(0.5, GridUnitType.Star);
            gridContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            var docView = new ProductShoppingCartView(viewModel.DocumentViewModel);
            gridContent.Children.Add(docView);
            docView.MinimumHeightRequest = 1;
            docView.MinimumWidthRequest = 100;
            docView.BackgroundColor = Xamarin.Forms.Color.WhiteSmoke;
            Grid.SetColumn(docView, 1);
            Grid.SetRow(docView, 2);
            Grid.SetRowSpan(docView, 3);
            shoppingCart.IsVisible = false;

            Grid.SetColumnSpan(layoutToolbar, 2);
            Grid.SetColumnSpan(searchBarView, 2);
            Grid.SetColumnSpan(documentFilterView, 2);

            gridContent.ForceLayout();

            viewModel.SelectedLayout = GetLastDocLayout();

            return docView;
        }

        /// <summary>
        /// Moves the current view's selection forward; nothing happens before a view exists.
        /// </summary>
        private void searchBar_MoveDown(object sender, EventArgs e)
        {
            try
            {
                if (currentLayout != null)
                {
                    currentLayout.SelectionMoveNext();
                }
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        /// <summary>
        /// Moves the current view's selection backward; nothing happens before a view exists.
        /// </summary>
        private void searchBar_MoveUp(object sender, EventArgs e)
        {
            try
            {
                if (currentLayout != null)
                {
                    currentLayout.SelectionMovePrevious();
                }
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        /// <summary>
        /// Adds the item currently selected in the current view to the cart.
        /// </summary>
        private void searchBar_Add(object sender, EventArgs e)
        {
            try
            {
                if (currentLayout != null)
                {
                    currentLayout.AddSelectedItemToCart();
                }
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        /// <summary>
        /// Copies the bar's mode to the view model; if a SearchMode notification follows,
        /// viewModel_PropertyChanged re-runs the search.
        /// </summary>
        private void searchBar_SearchModeChanged(object sender, EventArgs e)
        {
            try
            {
                viewModel.SearchMode = searchBarView.SearchMode;
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }

        private void LayoutGesture_Tapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A tap handled here closes the search menu with the slide animation.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            HideSearchPane();
        }

        /// <summary>
        /// Looks articles up by the inserted barcode from the event's new text, not by the bar's
        /// Text.
        /// </summary>
        private async void SearchBarView_BarcodeInserted(object sender, TextChangedEventArgs e)
        {
            try
            {
                await viewModel.ReadAllArticoliByBarcodeText(e.NewTextValue);
            }
            catch(Exception e2)
            {
                Application.Current.Messages.Error(e2);
            }
        }
    }
}
