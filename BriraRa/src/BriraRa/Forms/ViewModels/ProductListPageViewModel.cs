/*
 * Drives the product catalog page. Articles are loaded from repositories on background tasks,
 * filtered by search text, barcode, category, class and availability, sorted by the stored sort
 * preference, and exposed as ArticoloViewModel items for the list, card or carousel layouts. When
 * built with a DocumentViewModel it becomes that document's catalog: it listens to row and
 * property events, switches between catalog, cart and document-browser layouts, and wires the
 * commands that add rows. Each load cancels the previous one through the shared
 * cancellationTokenSource, then assigns Articoli, which resets the selection and the empty state.
 * Sort and availability changes rebuild from lastResults without a new query.
 */
using One;
using One.Common.Constants;
using One.Core;
using One.Core.Data;
using One.Forms.Commands;
using One.ViewModels;
using BriraRa.Constants;
using BriraRa.Controls;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using static LorleTec.Core.Utils.Barcode;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The navigation-only constructor builds the standalone catalog. The document constructor
    /// chains to it, then replaces layout, preferences and commands with document-specific ones.
    /// </summary>
    public class ProductListPageViewModel : One.ViewModels.ViewModel
    {
        /// <summary>
        /// Root entries of the category tree built by ReadCategoryList. Sub-items are reached
        /// through SubItems.
        /// </summary>
        private IEnumerable<TbRaggrViewModel> categories;
        /// <summary>
        /// Kept in step with the tree's Selected flags by Category_PropertyChanged. It must exist
        /// before Categories is first assigned, because clearing the tree reads and edits it.
        /// </summary>
        private ObservableCollection<TbRaggrViewModel> selectedCategories;
        /// <summary>
        /// Sorted but not yet filtered sequence from the last CreateArticoliCollection call.
        /// CurrentSort and OnlyAvailableProduct rebuild from it without querying again; the
        /// ordering is re-evaluated each time it is enumerated.
        /// </summary>
        private IEnumerable<Articolo> lastResults = null;
        /// <summary>
        /// Set only by the document constructor. In the standalone catalog it stays null, so items
        /// get no add action.
        /// </summary>
        private ICommand plusClickedCommand;
        private ICommand headerDoubleClickedCommand;
        /// <summary>
        /// Null outside a document, which makes SearchOrAddProduct skip adding rows straight from a
        /// barcode.
        /// </summary>
        private ICommand addBarcodeToCartCommand;
        private ICommand showProductListiniCommand;
        private ICommand showProductDetailsCommand;
        private ICommand showPromoPromoDetailsCommand;
        private ICommand showPromoArticoloDetailsCommand;
        private ObservableCollection<ArticoloViewModel> articoli;
        private INavigation navigation;
        private bool isEmpty;
        private ArticoloViewModel selectedItem;
        private ArticoliRepository articoliRepository;
        private bool isDocStorPaneVisible;
        private ProductDocStorViewModel productDocStorViewModel;
        /// <summary>
        /// Shared by every load method. Each new load cancels and disposes the previous source
        /// before creating its own, so an older background query returns null or throws instead of
        /// overwriting newer results.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private bool onlyAvailableProduct;

        /// <summary>
        /// Raised before a full reload and after a barcode row is added, so the page can empty its
        /// search box.
        /// </summary>
        public event EventHandler ClearSearch;
        /// <summary>
        /// Raised together with ClearSearch after a barcode row is added, so scanning can continue
        /// without touching the page.
        /// </summary>
        public event EventHandler FocusSearch;

        /// <summary>
        /// Values are stored as ints in the user preferences. ShoppingCart and DocumentBrowser
        /// exist only with a document and are never saved as the last catalog view.
        /// </summary>
        public enum Layouts { List = 0, Card = 1, Carousel = 2, ShoppingCart = 3, DocumentBrowser = 4 }

        public ProductDocStorViewModel ProductDocStorViewModel
        {
            get { return this.productDocStorViewModel; }
            private set { SetAndNotifyIfChanged(ref productDocStorViewModel, value); }
        }

        private bool isPrzAcqVisible = false;
        /// <summary>
        /// Changing it is mirrored into the document and every loaded item by OnPropertyChanged.
        /// </summary>
        public bool IsPrzAcqVisible
        {
            get { return this.isPrzAcqVisible; }
            set { SetAndNotifyIfChanged(ref isPrzAcqVisible, value); }
        }

        /// <summary>
        /// Hidden only when the purchase-price list option equals "#Nascondi", ignoring case. Any
        /// other value, including empty, shows the switch.
        /// </summary>
        public bool IsSwitchPrzAcqVisible
        {
            get { return string.Compare(App.Current.Options.CodLisPrzAcq, "#Nascondi", true) != 0; }
        }

        public DocumentViewModel DocumentViewModel { get; private set; }
        public DocumentBrowserViewModel DocumentBrowserViewModel { get; private set; }

        /// <summary>
        /// Each pin image shows the favourite star only for the list pinned as the initial list,
        /// compared ignoring case. For example, with ProductCatalogInit "DailySales" only
        /// DailySalesProductPinImage returns the favourite image.
        /// </summary>
        public string AllProductPinImage
        {
            get { return string.Compare(ProductCatalogInit, "all", true) != 0 ? "Star.png" : "StarFavourite.png"; }
        }

        public string DailySalesProductPinImage
        {
            get { return string.Compare(ProductCatalogInit, "dailysales", true) != 0 ? "Star.png" : "StarFavourite.png"; }
        }

        public string AllPreferredProductPinImage
        {
            get { return string.Compare(ProductCatalogInit, "allpreferred", true) != 0 ? "Star.png" : "StarFavourite.png"; }
        }

        public string PreferredProductPinImage
        {
            get { return string.Compare(ProductCatalogInit, "preferred", true) != 0 ? "Star.png" : "StarFavourite.png"; }
        }

        public ICommand TogglePinDocInitCommand { get; private set; }

        /// <summary>
        /// Stored under a document or a catalog preference key, depending on whether a document is
        /// attached. OnPropertyChanged rebuilds the list from lastResults on each change. The
        /// constructors write the field directly, so startup neither persists nor rebuilds.
        /// </summary>
        public bool OnlyAvailableProduct
        {
            get { return this.onlyAvailableProduct; }
            set
            {
                if (SetAndNotifyIfChanged(ref onlyAvailableProduct, value))
                {
                    if (this.DocumentViewModel != null)
                    {
                        App.Current.UserPreferences.OnlyAvailableProductDoc = onlyAvailableProduct;
                    }
                    else
                    {
                        App.Current.UserPreferences.OnlyAvailableProductCatalog = onlyAvailableProduct;
                    }
                }
            }
        }
                
        /// <summary>
        /// Wraps an article to compute its availability across the warehouses named in the
        /// ShowDispCodMags option.
        /// </summary>
        private class ArticoloDisp
        {
            public ArticoloDisp(Articolo articolo)
            {
                Articolo = articolo;
            }

            public Articolo Articolo { get; private set; }
            public decimal DispEffettiva
            {
                get
                {
                    return new Lazy<decimal>(() => {
                        decimal result = 0;
                        if (Articolo != null)
                        {
                            if (string.IsNullOrEmpty(App.Current.Options.ShowDispCodMags))
                            {
                                result = Articolo.DispEffettiva;
                            }
                            else
                            {
                                // Empty entries are kept. They parse to 0 and are skipped below.
                                var codMags = App.Current.Options.ShowDispCodMags.Split(',', StringSplitOptions.None);
                                if (codMags.Any())
                                {
                                    Repositories.ProgrMagRepository progrMagRepository = new ProgrMagRepository(App.Current.One);
                                    foreach (var codMagStr in codMags)
                                    {
                                        int codMag = 0;
                                        // The "@MagAge" marker, compared ignoring case, stands for
                                        // the current agent's warehouse instead of a number.
                                        if (string.Compare(codMagStr, "@MagAge", true) == 0)
                                        {
                                            codMag = App.Current.CurrentProfile.TbAgente.CodMag;
                                        }
                                        else
                                        {
                                            // An entry that is not a number leaves codMag at 0 and
                                            // is skipped.
                                            int.TryParse(codMagStr, out codMag);
                                        }
                                        if (codMag != 0)
                                        {
                                            progrMagRepository.GetEsisMag(Articolo.Key.Az, codMag, Articolo.Key.Cod, out var effKeyEsistLorda, out var quantitaOrdinata, out var effKeyEsistNetta, out var quantitaOrdinataFut);
                                            decimal currentValue;
                                            // Only the head-office warehouse deducts future
                                            // orders. Math.Max keeps a negative future quantity
                                            // from raising the stock: gross 100 with future -5
                                            // stays 100.
                                            if (codMag == App.Current.Options.CodMagSede)
                                            {
                                                currentValue = effKeyEsistLorda - Math.Max(quantitaOrdinataFut, 0);
                                            }
                                            else
                                            {
                                                currentValue = effKeyEsistLorda;
                                            }
                                            result += currentValue;
                                        }
                                    }
                                }
                            }
                        }
                        return result;
                    }).Value;
                }
            }
        }

        /// <summary>
        /// IndexOf also returns -1 when the selected item is not in the current collection.
        /// </summary>
        public int SelectedItemIndex
        {
            get { return SelectedItem != null ? this.articoli.IndexOf(SelectedItem) : -1; }
        }

        /// <summary>
        /// Replacing the collection selects its first item, or null when it is empty, and
        /// recomputes the empty state for the current layout.
        /// </summary>
        public ObservableCollection<ArticoloViewModel> Articoli
        {
            get { return this.articoli; }
            private set
            {
                if (SetAndNotifyIfChanged(ref articoli, value))
                {
                    SelectedItem = articoli.FirstOrDefault();
                    UpdateIsEmptyValue();
                }
            }
        }

        public ICommand ClearSelectedCategoriesCommand { get; private set; }

        private string isEmptyText = "";

        /// <summary>
        /// The empty flag and its text come from a different source per layout: the document in
        /// cart layout, the browser's list in browser layout, and the loaded articles otherwise.
        /// The cart and browser branches need DocumentViewModel and DocumentBrowserViewModel, which
        /// only the document constructor sets.
        /// </summary>
        private void UpdateIsEmptyValue()
        {
            if (this.SelectedLayout == Layouts.ShoppingCart)
            {
                this.IsEmpty = DocumentViewModel.IsEmpty;
                this.IsEmptyText = "Il carrello è vuoto";
            }
            else if (this.SelectedLayout == Layouts.DocumentBrowser)
            {
                this.IsEmpty = DocumentBrowserViewModel.DocumentList.IsEmpty;
                this.IsEmptyText = "Nessun documento presente";
            }
            else
            {
                this.IsEmpty = !(this.articoli != null && this.articoli.Count > 0);
                this.IsEmptyText = "Nessun articolo visualizzato";
            }
        }

        /// <summary>
        /// Also raises IsNotEmpty, so bindings to either property update together.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.isEmpty; }
            private set
            {
                if (SetAndNotifyIfChanged(ref isEmpty, value))
                {
                    NotifyPropertyChanged(() => IsNotEmpty);
                }
            }
        }

        public bool IsNotEmpty
        {
            get { return !IsEmpty; }
        }

        public string IsEmptyText
        {
            get { return this.isEmptyText; }
            private set
            {
                SetAndNotifyIfChanged(ref isEmptyText, value);
            }
        }


        /// <summary>
        /// Moves the IsSelected flag from the previous item to the new one and raises
        /// SelectedItemIndex. Setting IsSelected on the new item makes
        /// articoloViewModel_PropertyChanged assign that same item back here.
        /// </summary>
        public ArticoloViewModel SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                var oldSelection = selectedItem;

                if (SetAndNotifyIfChanged(ref selectedItem, value))
                {
                    // Guards against clearing the flag on the item that has just been selected.
                    if (oldSelection != null && oldSelection != selectedItem)
                    {
                        oldSelection.IsSelected = false;
                    }

                    if (selectedItem != null)
                    {
                        selectedItem.IsSelected = true;
                    }

                    this.NotifyPropertyChanged(() => SelectedItemIndex);
                }
            }
        }

        private SearchMode searchMode = SearchMode.Contains;
        /// <summary>
        /// Persisted as 0 for StartWith and 1 for Contains or any other mode. The constructor reads
        /// 0 as StartWith and every other stored value as Contains.
        /// </summary>
        public SearchMode SearchMode
        {
            get { return this.searchMode; }
            set
            {
                if (SetAndNotifyIfChanged(ref searchMode, value))
                {
                    switch (this.searchMode)
                    {
                        case SearchMode.StartWith:
                            {
                                App.Current.UserPreferences.ProductCatalogSearchMode = 0; 
                                break;
                            }
                        case SearchMode.Contains:
                            {
                                App.Current.UserPreferences.ProductCatalogSearchMode = 1; 
                                break;
                            }
                        default:
                            {
                                App.Current.UserPreferences.ProductCatalogSearchMode = 1; 
                                break;
                            }
                    }
                }
            }

        }

        /// <summary>
        /// On the first assignment the field is null, so events are attached only by the Categories
        /// branch of OnPropertyChanged, which also clears any selection.
        /// </summary>
        public IEnumerable<TbRaggrViewModel> Categories
        {
            get { return this.categories; }
            private set
            {
                if (this.categories != null)
                {
                    AttachCategoriesEvents(this.categories);
                }

                SetAndNotifyIfChanged(ref categories, value);
            }
        }

        /// <summary>
        /// Walks the category tree depth-first, subscribing each node at every level, so a
        /// selection anywhere in the tree reaches Category_PropertyChanged.
        /// </summary>
        private void AttachCategoriesEvents(IEnumerable<AccordionItem> items)
        {
            foreach (var category in items)
            {
                category.PropertyChanged += Category_PropertyChanged;
                if (category.SubItemCount > 0)
                {
                    AttachCategoriesEvents(category.SubItems);
                }
            }
        }

        /// <summary>
        /// Same depth-first walk as AttachCategoriesEvents, removing the handler from every node.
        /// </summary>
        private void DetachCategoriesEvents(IEnumerable<AccordionItem> items)
        {
            foreach (var category in items)
            {
                category.PropertyChanged -= Category_PropertyChanged;
                if (category.SubItemCount > 0)
                {
                    DetachCategoriesEvents(category.SubItems);
                }
            }
        }

        /// <summary>
        /// Every node must be a TbRaggrViewModel, or the cast throws. Each node whose Selected flag
        /// changes notifies Category_PropertyChanged, which removes it from SelectedCategories, so
        /// the selection empties as a side effect.
        /// </summary>
        private void UnselectAllCategories(IEnumerable<AccordionItem> items)
        {
            foreach (var category in items)
            {
                ((TbRaggrViewModel)category).Selected = false;

                if (category.SubItemCount > 0)
                {
                    UnselectAllCategories(category.SubItems);
                }
            }
        }

        /// <summary>
        /// Only the constructor assigns it. After that the collection is edited in place by
        /// Category_PropertyChanged.
        /// </summary>
        public ObservableCollection<TbRaggrViewModel> SelectedCategories
        {
            get { return this.selectedCategories; }
            private set
            {
                if (SetAndNotifyIfChanged(ref selectedCategories, value))
                {
                    NotifyPropertyChanged(() => HasSelectedCategories);
                }
            }
        }

        /// <summary>
        /// Raised after every category toggle. OnPropertyChanged then reloads by the selected
        /// categories, so each tap on a category starts a query.
        /// </summary>
        public bool HasSelectedCategories
        {
            get { return this.selectedCategories.Count > 0; }
        }

        /// <summary>
        /// Starts as Card. The constructors overwrite the field directly from preferences without
        /// going through the setter.
        /// </summary>
        private Layouts selectedLayout = Layouts.Card;
        /// <summary>
        /// Persists catalog layouts, remembers the last catalog layout when moving to the cart or
        /// browser, triggers the deferred initial load in document mode, and clears browser results
        /// when leaving the browser.
        /// </summary>
        public Layouts SelectedLayout
        {
            get { return this.selectedLayout; }
            set
            {
                // Captured before the assignment so the branches below can tell which layout was
                // left.
                var oldValue = selectedLayout;

                if (SetAndNotifyIfChanged(ref selectedLayout, value))
                {
                    UpdateIsEmptyValue();

                    // Catalog layouts are saved under a per-mode key, so the standalone catalog
                    // and the document catalog each reopen in their own last view.
                    if (selectedLayout != Layouts.ShoppingCart && selectedLayout != Layouts.DocumentBrowser)
                    {
                        if (this.DocumentViewModel == null)
                        {
                            App.Current.UserPreferences.ProductCatalogLastView = (int)this.selectedLayout;
                        }
                        else
                        {
                            App.Current.UserPreferences.ProductCatalogDocLastView = (int)this.selectedLayout;
                            // The first move away from the cart on an existing document, other
                            // than by a search, triggers the deferred initial load.
                            if (this.preloadCatalogo)
                            {
                                this.preloadCatalogo = false;
                                InitializeProductList();
                            }
                        }
                    }
                    else if (oldValue == Layouts.Card || oldValue == Layouts.Carousel || oldValue == Layouts.List)
                    {
                        this.lastSelectedCatalogLayout = oldValue;
                    }

                    // Leaving the browser empties its list, so stale document rows are not shown
                    // when it is opened again.
                    if (oldValue == Layouts.DocumentBrowser)
                    {
                        this.DocumentBrowserViewModel.DocumentList.ClearResults();
                    }

                    // Both pane visibility properties depend on the layout, so they are refreshed
                    // on every layout change.
                    NotifyPropertyChanged(() => IsButtonDocStorPaneVisible);
                    NotifyPropertyChanged(() => IsDocStorPaneVisible);
                }
            }
        }

        /// <summary>
        /// Built fresh from preferences on every read. An empty stored field name falls back to
        /// "Descrizione", and the stored int is cast to SortDirection.
        /// </summary>
        public CatalogSortInfo CurrentSort
        {
            get
            {
                return new CatalogSortInfo(string.IsNullOrEmpty(App.Current.UserPreferences.ProductCatalogSortFieldName) ? "Descrizione" : App.Current.UserPreferences.ProductCatalogSortFieldName, (SortDirection)App.Current.UserPreferences.ProductCatalogSortDirection);
            }
            set
            {
                // A different field always restarts at ascending. Only the same field keeps the
                // requested direction. Example: from Codice ascending, setting Descrizione
                // descending stores Descrizione ascending, while a second request for Descrizione
                // descending then stores descending.
                bool setDefault = CurrentSort?.FieldName != value?.FieldName;
                // Same field and same direction: nothing is stored or reloaded.
                if (!setDefault && CurrentSort?.SortDirection == value?.SortDirection)
                    return;

                var sortDirection = value == null || setDefault ? SortDirection.Ascending : value?.SortDirection ?? SortDirection.Ascending;
                App.Current.UserPreferences.ProductCatalogSortFieldName = value.FieldName;
                App.Current.UserPreferences.ProductCatalogSortDirection = (int)sortDirection;

                // With no earlier results, all articles are reloaded on the main thread without
                // blocking the setter. With earlier results, they are re-sorted from lastResults
                // without a query.
                if (lastResults == null)
                {
                    App.Current.InvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await ReadAllArticoli();
                        }
                        catch (Exception ex)
                        {
                            App.Current.Messages.Error(ex);
                        }
                    });
                }
                else
                {
                    this.Articoli = CreateArticoliCollection(lastResults, CancellationToken.None);
                }
                // Raised by name because the getter reads preferences and has no backing field to
                // compare.
                NotifyPropertyChanged("CurrentSort");
            }
        }

        /// <summary>
        /// Always false in cart layout, whatever flag is stored, so the pane never overlaps the
        /// cart.
        /// </summary>
        public bool IsDocStorPaneVisible
        {
            get { return this.isDocStorPaneVisible && this.SelectedLayout != Layouts.ShoppingCart; }
            set
            {
                // The stored preference is updated only outside the cart, so toggling while in the
                // cart does not overwrite the saved catalog choice.
                if (SetAndNotifyIfChanged(ref isDocStorPaneVisible, value))
                {
                    if (this.SelectedLayout != Layouts.ShoppingCart)
                    {
                        App.Current.UserPreferences.ProductCatalogDocStorVisible = value;
                    }

                    NotifyPropertyChanged(() => IsButtonDocStorPaneVisible);
                }
            }
        }

        /// <summary>
        /// The open-pane button shows only while the pane is closed, the cart is not shown, and the
        /// document, if any, has no Chiamata.
        /// </summary>
        public bool IsButtonDocStorPaneVisible
        {
            get
            {
                return !this.isDocStorPaneVisible && this.SelectedLayout != Layouts.ShoppingCart && (this.DocumentViewModel?.Chiamata == null);
            }
        }

        /// <summary>
        /// Comma-separated list of article classes read by ShouldAddArticolo. Empty means no class
        /// filtering.
        /// </summary>
        private string filtroCodRaggrArticoli = "";
        /// <summary>
        /// The setter appends a trailing comma to any non-empty value. Setting "A,B" stores
        /// "A,B,". Assigning the stored value again would
        /// compare unequal and add a second comma.
        /// </summary>
        private string FiltroCodRaggrArticoli
        {
            get { return this.filtroCodRaggrArticoli; }
            set
            {
                if (SetAndNotifyIfChanged(ref filtroCodRaggrArticoli, value))
                {
                    if (!string.IsNullOrEmpty(filtroCodRaggrArticoli))
                    {
                        filtroCodRaggrArticoli += ",";
                    }
                }
            }
        }

        /// <summary>
        /// Key of the list loaded when the page opens: "all", "dailysales", "allpreferred",
        /// "preferred", or empty for none. The catalog and document modes keep separate values.
        /// </summary>
        private string ProductCatalogInit
        {
            get
            {
                if (this.DocumentViewModel == null)
                {
                    return App.Current.UserPreferences.ProductCatalogInit;
                }
                else
                {
                    return App.Current.UserPreferences.ProductCatalogDocInit;
                }
            }
            set
            {
                if (this.DocumentViewModel == null)
                {
                    App.Current.UserPreferences.ProductCatalogInit = value;
                }
                else
                {
                    App.Current.UserPreferences.ProductCatalogDocInit = value;
                }
            }
        }

        /// <summary>
        /// Does nothing in cart layout. Otherwise it starts the pinned list: after a one-second
        /// delay on a pool task, the read runs on the main thread and any error goes to the message
        /// service. Unknown or empty keys load nothing. "preferred" needs a document with a
        /// customer and uses its customer and destination keys.
        /// </summary>
        private void InitializeProductList()
        {
            if (this.selectedLayout != Layouts.ShoppingCart)
            {
                switch (this.ProductCatalogInit)
                {
                    case "all":
                        _ = Task.Run(async () => { await Task.Delay(1000); App.Current.InvokeOnMainThread(async () => { try { await ReadAllArticoli(); } catch (Exception ex) { App.Current.Messages.Error(ex); } }); });
                        break;
                    case "dailysales":
                        _ = Task.Run(async () => { await Task.Delay(1000); App.Current.InvokeOnMainThread(async () => { try { await ReadDailySalesArticoli(); } catch (Exception ex) { App.Current.Messages.Error(ex); } }); });
                        break;
                    case "allpreferred":
                        _ = Task.Run(async () => { await Task.Delay(1000); App.Current.InvokeOnMainThread(async () => { try { await ReadAllArticoliPreferred(); } catch (Exception ex) { App.Current.Messages.Error(ex); } }); });
                        break;
                    case "preferred":
                        if (this.DocumentViewModel != null)
                        {
                            if (this.DocumentViewModel.Doc.Anag != null)
                            {
                                _ = Task.Run(async () => { await Task.Delay(1000); App.Current.InvokeOnMainThread(async () => { try { await ReadArticoliPreferred(this.DocumentViewModel.Doc.Anag.Key, this.DocumentViewModel.Doc.AnagDest.Key); } catch (Exception ex) { App.Current.Messages.Error(ex); } }); });
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Layout to return to when a search leaves the cart or browser. It is updated only by the
        /// constructors and the SelectedLayout setter.
        /// </summary>
        private Layouts lastSelectedCatalogLayout = Layouts.Card;


        /// <summary>
        /// Fields such as layout, search mode and pane visibility are assigned directly here, so
        /// restoring them does not write preferences back or raise change reactions.
        /// </summary>
        public ProductListPageViewModel(INavigation navigation, bool initProductList = false)
        {
            // Catalog preference. The document constructor overwrites it with the document
            // preference afterwards.
            this.onlyAvailableProduct = App.Current.UserPreferences.OnlyAvailableProductCatalog;

            Title = "Catalogo Prodotti";
            this.navigation = navigation;

            // Goes through the setter, so SelectedItem becomes null and IsEmpty true from the
            // start.
            Articoli = new ObservableCollection<ArticoloViewModel>();

            articoliRepository = new ArticoliRepository(App.Current.One);

            // Must come before Categories is assigned. Assigning the tree clears the selection,
            // which edits this collection and reads its Count.
            SelectedCategories = new ObservableCollection<TbRaggrViewModel>();

            #region Command

            // Unselects every node. Through Category_PropertyChanged this also empties
            // SelectedCategories. It needs Categories to be non-null.
            this.ClearSelectedCategoriesCommand = new DelegateCommand<object>(
                (command, args) =>
                {
                    UnselectAllCategories(this.categories);
                });

            // Pressing the pin of the current initial list unpins it, and pressing another pin
            // moves the pin there. Example: with "all" pinned, pressing "preferred" turns the
            // first star plain and the fourth one favourite, which is why all four images are
            // refreshed.
            this.TogglePinDocInitCommand = new Xamarin.Forms.Command<string>(
                (args) =>
                {
                    try
                    {
                        if (ProductCatalogInit == args)
                        {
                            ProductCatalogInit = "";
                        }
                        else
                        {
                            ProductCatalogInit = args;
                        }

                        NotifyPropertyChanged(() => AllProductPinImage);
                        NotifyPropertyChanged(() => DailySalesProductPinImage);
                        NotifyPropertyChanged(() => AllPreferredProductPinImage);
                        NotifyPropertyChanged(() => PreferredProductPinImage);
                    }
                    catch (Exception ex)
                    {
                        App.Current.Messages.Error(ex);
                    }
                });

            #endregion

            #region init

            // Assigning the tree triggers the Categories branch of OnPropertyChanged, which
            // attaches selection handlers and clears the selection.
            Categories = this.ReadCategoryList();

            // Distinct price list codes of the current company, handed to the command that shows
            // an article's price lists.
            var codListini = new AnagRepository(App.Current.One).GetAllDistinctCodList(App.Current.CurrentProfile.CodAz);
            this.showProductListiniCommand = new ShowProductListiniCommand(navigation, codListini);

            this.showProductDetailsCommand = new ShowProductDetailsCommand(navigation);
            this.showPromoPromoDetailsCommand = new ShowPromoPromoDetailsCommand(navigation);
            this.showPromoArticoloDetailsCommand = new ShowPromoArticoloDetailsCommand(navigation);

            isDocStorPaneVisible = App.Current.UserPreferences.ProductCatalogDocStorVisible;

            // Restores the last standalone catalog view, with Card as the fallback.
            var selectedLayout = Layouts.Card;
            try
            {
                selectedLayout = (Layouts)App.Current.UserPreferences.ProductCatalogLastView;
            }
            catch
            {
                selectedLayout = Layouts.Card;
            }

            // Sets both the current and the remembered catalog layout, bypassing the setter so
            // nothing is persisted or loaded.
            lastSelectedCatalogLayout = this.selectedLayout = selectedLayout;

            productDocStorViewModel = new ProductDocStorViewModel(this.navigation);

            // Stored 0 means StartWith. Any other value means Contains.
            if (App.Current.UserPreferences.ProductCatalogSearchMode == 0)
            {
                searchMode = SearchMode.StartWith;
            }
            else
            {
                searchMode = SearchMode.Contains;
            }

            // The field is already empty, so the setter sees no change and leaves it empty.
            FiltroCodRaggrArticoli = "";

            #endregion
        }

        /// <summary>
        /// True when a document opens in cart layout. The first switch to a catalog layout then
        /// runs InitializeProductList once. RestoreProductCatalogLayout clears it because a search
        /// loads its own list.
        /// </summary>
        private bool preloadCatalogo = false;

        /// <summary>
        /// Runs the catalog constructor first. During that call DocumentViewModel is still null, so
        /// everything it restores uses the catalog preference keys. The document-specific values
        /// are applied here afterwards.
        /// </summary>
        public ProductListPageViewModel(INavigation navigation, DocumentViewModel doc) : this(navigation, false)
        {
            // Field assignments avoid OnPropertyChanged, which would otherwise push the value back
            // into the document and persist the availability flag.
            this.isPrzAcqVisible = doc.IsPrzAcqVisible;
            this.onlyAvailableProduct = App.Current.UserPreferences.OnlyAvailableProductDoc;

            #region attach events

            // Row changes in the document refresh the cart quantity shown on the matching loaded
            // article.
            doc.RowCreated += DocumentViewModel_RowChanged;
            doc.RowUpdated += DocumentViewModel_RowChanged;
            doc.RowsDeleted += DocumentViewModel_RowsDeleted;

            doc.PropertyChanged += DocumentViewModel_PropertyChanged;

            #endregion

            // Assigned only after the event hookups. From here on, ProductCatalogInit,
            // OnlyAvailableProduct and UpdateIsEmptyValue use the document branches.
            this.DocumentViewModel = doc;

            // Purchase frequency of the document's customer, queried only if sorting by last
            // document date needs it.
            this.currentCustomerArticoliFreq = CreateArticoliFreqFactory(doc);

            (showPromoPromoDetailsCommand as Commands.ShowPromoDetailsCommand).DocumentViewModel = (showPromoArticoloDetailsCommand as Commands.ShowPromoDetailsCommand).DocumentViewModel = doc;

            // Gives the side pane the document's customer.
            productDocStorViewModel.Anag = doc.Doc.Anag;

            // Set ViewModel DocRig commands
            var addDocRigToCartCommand = new AddCustomDocRigToCartCommand(navigation, doc);
            // Recording the article that was last added lets ShouldClearSearchText decide whether
            // to empty the search box.
            addDocRigToCartCommand.ExecutionCompleted += AddCustomDocRig_ExecutionCompleted;
            this.plusClickedCommand = addDocRigToCartCommand;

            // The header double-click adds a row directly. Its completion handler also notifies
            // the top page.
            var addDocRigHeaderDoubleClickedToCartCommand = new AddDocRigToCartCommand(doc);
            addDocRigHeaderDoubleClickedToCartCommand.ExecutionCompleted += AddDocRig_ExecutionCompleted;
            this.headerDoubleClickedCommand = addDocRigHeaderDoubleClickedToCartCommand;

            this.addBarcodeToCartCommand = new AddBarcodeToCartCommand(doc);

            // Header changes on the document, such as customer, price list, date or agent, update
            // filters, prices and frequencies.
            this.DocumentViewModel.Doc.PropertyChanged += Doc_PropertyChanged;

            // The browser is opened without a customer when IsDocScaricoResi is set, and for the
            // document's customer otherwise.
            if (this.DocumentViewModel.IsDocScaricoResi)
            {
                this.DocumentBrowserViewModel = new DocumentBrowserViewModel(navigation);
            }
            else
            {
                this.DocumentBrowserViewModel = new DocumentBrowserViewModel(navigation, doc.Doc.Anag);
            }

            this.DocumentBrowserViewModel.CurrentLayout = DocumentBrowserLayout.DocumentRows;

            // The browser's busy state and row selection are mirrored into this view model.
            this.DocumentBrowserViewModel.PropertyChanged += DocumentBrowser_PropertyChanged;
            this.DocumentBrowserViewModel.DocumentList.PropertyChanged += DocumentBrowserList_PropertyChanged;

            // Restores the last document catalog view, with Card as the fallback.
            var selectedLayout = Layouts.Card;
            try
            {
                selectedLayout = (Layouts)App.Current.UserPreferences.ProductCatalogDocLastView;
            }
            catch
            {
                selectedLayout = Layouts.Card;
            }

            this.lastSelectedCatalogLayout = selectedLayout;

            // A document that already exists opens on its cart. The restored catalog layout is
            // only remembered for later.
            if (this.DocumentViewModel.Doc.Exists)
            {
                this.selectedLayout = Layouts.ShoppingCart;
            }
            else
            {
                this.selectedLayout = selectedLayout;
            }

            // Only articles whose class is in the agent's CodClsArt list, or that have no class,
            // are shown.
            FiltroCodRaggrArticoli = doc.Doc.TbAgente.CodClsArt;

            // Run again now that the document and browser exist, so cart layout reads the
            // document's empty state.
            UpdateIsEmptyValue();

            // The catalog is not loaded while the cart is shown. Loading waits for the first
            // switch to a catalog layout.
            if (this.selectedLayout == Layouts.ShoppingCart)
            {
                this.preloadCatalogo = true;
            }
        }

        private void AddCustomDocRig_ExecutionCompleted(object sender, ExecutionCompletedEventArgs e)
        {
            lastEditedArticolo = e.GetCommandParameter<ArticoloViewModel>();
        }

        /// <summary>
        /// Also sends "canceled" with the top page of the navigation stack as sender. Last throws
        /// if the stack is empty.
        /// </summary>
        private void AddDocRig_ExecutionCompleted(object sender, ExecutionCompletedEventArgs e)
        {
            lastEditedArticolo = e.GetCommandParameter<ArticoloViewModel>();
            MessagingCenter.Send(this.navigation.NavigationStack.Last(), "canceled");
        }

        /// <summary>
        /// The event carries the article code of the created or updated row.
        /// </summary>
        private void DocumentViewModel_RowChanged(object sender, string codArt)
        {
            RefreshArticoloCartQty(codArt);
        }

        /// <summary>
        /// One refresh per deleted row's article code.
        /// </summary>
        private void DocumentViewModel_RowsDeleted(object sender, List<string> codArtList)
        {
            foreach (var codArt in codArtList)
            {
                RefreshArticoloCartQty(codArt);
            }
        }

        private ArticoloViewModel lastEditedArticolo;

        private void EditPageDone(object sender, string codArt)
        {
            RefreshArticoloCartQty(codArt);
        }

        /// <summary>
        /// Looks up the first loaded article whose code equals codArt, case-sensitive. Codes that
        /// are not loaded are ignored.
        /// </summary>
        private void RefreshArticoloCartQty(string codArt)
        {
            var articolo = articoli.FirstOrDefault(
                (art) =>
                {
                    return art.Cod == codArt;
                });
            if (articolo != null)
            {
                articolo.RefreshCartQty();
            }
        }

        /// <summary>
        /// When a document row is selected in the browser, its article is read on a pool task and
        /// shown in the side pane. A row without an article code is ignored. The pane update does
        /// nothing while the pane is hidden.
        /// </summary>
        private async void DocumentBrowserList_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                var item = this.DocumentBrowserViewModel.DocumentList.SelectedItem as DocumentBrowserDocRigItemViewModel;
                var codArt = item?.DocRig?.CodArt ?? "";
                if (!string.IsNullOrEmpty(codArt))
                {
                    var cap = new CancellationTokenSource();
                    var cancel = cap.Token;

                    ObservableCollection<ArticoloViewModel> result = await Task.Run(
                        () =>
                        {
                            var articoliResult = new List<Articolo>
                            {
                                articoliRepository.Read(new ArticoloKey(item.DocRig.Key.Az, codArt))
                            };

                            if (cancel.IsCancellationRequested)
                            {
                                return null;
                            }

                            // Built with showDailySales true, like the daily-sales list.
                            return CreateArticoliCollection(articoliResult, cancel, true);
                        }
                    , cancel);

                    await UpdateProductDocStor(result != null ? result.FirstOrDefault() : null);
                }
            }
        }

        /// <summary>
        /// Only while the browser layout is shown, the browser's busy state starts or ends an
        /// operation here and recomputes the empty state once loading finishes.
        /// </summary>
        private void DocumentBrowser_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.selectedLayout == ProductListPageViewModel.Layouts.DocumentBrowser && e.PropertyName == "IsBusy")
            {
                if (this.DocumentBrowserViewModel.IsBusy)
                {
                    BeginOperation();
                }
                else
                {
                    EndOperation();
                }

                UpdateIsEmptyValue();
            }
        }

        /// <summary>
        /// Loads the pinned initial list each time the document navigates to the product list page.
        /// </summary>
        private void DocumentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DocumentViewModel.CurrentPage) && (sender as DocumentViewModel).CurrentPage is ProductListPage)
            {
                InitializeProductList();
            }
        }

        /// <summary>
        /// HasRows refreshes only the empty state. Date, price list and customer changes push the
        /// new price context into loaded items and rebuild the frequency data. Agent changes reload
        /// the class filter. Destination changes rebuild the frequencies.
        /// </summary>
        private void Doc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasRows")
            {
                UpdateIsEmptyValue();
                return;
            }
            else if (e.PropertyName == "Data" || e.PropertyName == "CodList" || e.PropertyName == "Anag")
            {
                UpdateListini();

                currentCustomerArticoliFreq = CreateArticoliFreqFactory(DocumentViewModel);
            }
            else if (e.PropertyName == "CodAge")
            {
                FiltroCodRaggrArticoli = this.DocumentViewModel.Doc.TbAgente.CodClsArt;
            }
            else if (e.PropertyName == "AnagDest")
            {
                currentCustomerArticoliFreq = CreateArticoliFreqFactory(DocumentViewModel);
            }
        }

        /// <summary>
        /// Starts as an empty list until a document with a customer is attached.
        /// </summary>
        private Lazy<List<ArticoloFreq>> currentCustomerArticoliFreq = CreateArticoliFreqFactory(null);

        /// <summary>
        /// Returns an empty list when there is no document or the customer code is 0. Otherwise the
        /// customer and destination keys are captured now and queried on first Value access, so a
        /// later customer change needs a new factory, which Doc_PropertyChanged creates.
        /// </summary>
        private static Lazy<List<ArticoloFreq>> CreateArticoliFreqFactory(DocumentViewModel document)
        {
            Lazy<List<ArticoloFreq>> factory;

            if (document == null || (document.Doc?.AnaCod ?? 0) == 0)
            {
                factory = new Lazy<List<ArticoloFreq>>(() =>
                {
                    return new List<ArticoloFreq>();
                });
            }
            else
            {
                var anagKey = document.Doc.Anag.Key;
                var anagDestKey = document.Doc.AnagDest.Key;

                factory = new Lazy<List<ArticoloFreq>>(() =>
                {
                    Repositories.ArticoliFreqRepository articoliFreqRepository = new Repositories.ArticoliFreqRepository(App.Current.One);
                    return new List<ArticoloFreq>(articoliFreqRepository.GetAll(anagKey, anagDestKey));
                });
            }

            return factory;
        }

        /// <summary>
        /// Builds the category tree. A fixed "nessuno" entry comes first. Categories with no parent
        /// are roots, or all categories when none has an empty parent. With a single root, its
        /// children become the roots. Example: A with children A1 and A2, and A11 under A1, gives
        /// roots A1 and A2, with A11 nested under A1.
        /// </summary>
        private List<TbRaggrViewModel> ReadCategoryList()
        {
            var raggrRepository = new TbRaggrRepository(App.Current.One);

            var raggrList = raggrRepository.GetUsed();

            var result = new List<TbRaggrViewModel>();
            result.Add(new TbRaggrViewModel() { Cod = "nessuno", Text = "Nessuno" });

            List<TbRaggr> roots = raggrList.Where(item => string.IsNullOrEmpty(item.CodCol)).ToList();

            if (roots.Count == 0)
            {
                roots = raggrList.ToList();
            }
            else if (roots.Count == 1)
            {
                // The second OrderBy sorts by description. Because LINQ ordering is stable, Ord
                // only breaks ties between equal descriptions.
                var codParent = roots[0].Key.Cod;
                // Una sola categoria padre, quindi carico le sue sottocategorie come categorie principali
                roots = raggrList.Where(item => string.Compare(item.CodCol, codParent, true) == 0)
                            .OrderBy(item => item.Ord)
                            .OrderBy(item => item.Des)
                            .ToList();
            }

            foreach (var raggr in roots)
            {
                // Removing roots from the working list keeps AddChildren from attaching them again
                // as someone's child.
                raggrList.Remove(raggr);
                result.Add(new TbRaggrViewModel() { Cod = raggr.Key.Cod, Text = raggr.Des });
            }

            // AddChildren runs for the "nessuno" entry too, matching categories whose parent code
            // equals it ignoring case.
            foreach (var item in result)
            {
                AddChildren(item, raggrList);
            }
                    
            return result;
        }

        /// <summary>
        /// Recursively attaches every remaining category whose parent code equals item's code,
        /// ignoring case, ordered like the roots. Each child is removed from raggrList when placed,
        /// so a category appears only once in the tree.
        /// </summary>
        private void AddChildren(TbRaggrViewModel item, IList<TbRaggr> raggrList)
        {
            var children = raggrList.Where(raggr => string.Compare(item.Cod, raggr.CodCol, true) == 0)
                                    .OrderBy(raggr => raggr.Ord)
                                    .OrderBy(raggr => raggr.Des)
                                    .ToList();

            // Indentation grows with depth: a child of a Level 0 item gets (0 + 1) * 2 + 1 = 3
            // leading spaces.
            string spacer = new string(' ', (item.Level + 1) * 2 + 1);

            foreach (var c in children)
            {
                raggrList.Remove(c);
                var subItem = new TbRaggrViewModel() { Cod = c.Key.Cod, Text = spacer + c.Des };

                AddChildren(subItem, raggrList);

                if (subItem.SubItemCount > 0)
                {
                    // A sub-item with children shows its sub-category count, indented like its own
                    // text.
                    subItem.Detail = string.Format("{0}sottocategorie {1}", spacer, subItem.SubItemCount);
                }

                item.AddSubItem(subItem);
            }

            if (item.SubItemCount > 0)
            {
                // The item's own count line uses Level * 2 spaces, so a root gets none.
                item.Detail = string.Format("{0}sottocategorie {1}", new string(' ', (item.Level) * 2), item.SubItemCount);
            }
        }

        /// <summary>
        /// An empty search means no text filter, though selected categories still apply. Clearing
        /// the categories afterwards raises HasSelectedCategories, and the category reload keeps
        /// this list because none is selected anymore.
        /// </summary>
        public async Task ReadAllArticoli()
        {
            this.ClearSearch?.Invoke(this, new EventArgs());

            RestoreProductCatalogLayout();

            await SearchOrAddProduct("", false);

            ClearSelectedCategoriesCommand.Execute(null);
        }

        /// <summary>
        /// Same cancel-then-load pattern as the other reads. The query uses today's date and builds
        /// items with showDailySales true.
        /// </summary>
        public async Task ReadDailySalesArticoli()
        {
            this.ClearSearch?.Invoke(this, new EventArgs());

            using (BeginOperation())
            {
                try
                {
                    RestoreProductCatalogLayout();
                    // Cancels the previous load so its results cannot replace these.
                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                    }

                    cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancel = cancellationTokenSource.Token;

                    var data = await Task.Run(() =>
                    {
                        var articoliResult = new ArticoliRepository(App.Current.One).GetAllDailySales(DateTime.Now);

                        if (cancel.IsCancellationRequested)
                        {
                            return null;
                        }

                        return CreateArticoliCollection(articoliResult, cancel, true);
                    }, cancel);

                    // Null means this load was cancelled, and the current list is kept.
                    if (data != null)
                    {
                        this.Articoli = data;
                        ClearSelectedCategoriesCommand.Execute(null);
                    }
                }
                catch (AggregateException) { }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>
        /// The destination key is passed only when the destination exists. Otherwise preferences
        /// are read for the customer alone.
        /// </summary>
        public async Task ReadCustomerArticoliPreferred()
        {
            var anagKey = this.DocumentViewModel.Doc.Anag.Key;
            var anagDestKey = this.DocumentViewModel.Doc.AnagDest.Exists ? this.DocumentViewModel.Doc.AnagDest.Key : null;

            await ReadArticoliPreferred(anagKey, anagDestKey);
        }

        /// <summary>
        /// Null keys ask the repository for preferred articles without a customer.
        /// </summary>
        public async Task ReadAllArticoliPreferred()
        {
            await ReadArticoliPreferred(null, null);
        }

        /// <summary>
        /// Shared by both preferred reads. The task is started without the token, so cancellation
        /// is seen only by the checks inside the task and in CreateArticoliCollection.
        /// </summary>
        private async Task ReadArticoliPreferred(AnagKey anagKey, AnagDestKey anagDestKey)
        {
            this.ClearSearch?.Invoke(this, new EventArgs());

            using (BeginOperation())
            {
                try
                {
                    RestoreProductCatalogLayout();
                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                    }

                    cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancel = cancellationTokenSource.Token;

                    var data = await Task.Run(() =>
                    {
                        var articoliResult = new ArticoliRepository(App.Current.One).GetAllPreferred(anagKey, anagDestKey);

                        if (cancel.IsCancellationRequested)
                        {
                            return null;
                        }

                        return CreateArticoliCollection(articoliResult, cancel);
                    });

                    if (data != null)
                    {
                        this.Articoli = data;
                        ClearSelectedCategoriesCommand.Execute(null);
                    }
                }
                catch (AggregateException) { }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>
        /// Reloads only by the selected categories, matching CodRagr1 against each selected code.
        /// The search text is ignored here.
        /// </summary>
        public async Task ReadAllArticoliBySelectedTbRaggr()
        {
            using (BeginOperation())
            {
                try
                {
                    RestoreProductCatalogLayout();
                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                    }

                    cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancel = cancellationTokenSource.Token;

                    var data = await Task.Run(() =>
                    {
                        // With no categories selected the current list is kept.
                        if (!HasSelectedCategories)
                        {
                            return null;
                        }

                        // Starts from False and ORs in each selected category.
                        var filter = PredicateBuilder.False<Articolo>();

                        if (HasSelectedCategories)
                        {
                            // Snapshot of the selection, so toggles on the main thread cannot
                            // change the collection during the loop.
                            var categories = selectedCategories.ToArray();
                            for (int i = 0; i < categories.Length; i++)
                            {
                                // A local per iteration, so each Or captures its own category
                                // rather than the loop index.
                                var category = categories[i];
                                filter = filter.Or(articolo => articolo.CodRagr1 == category.Cod);
                            }
                        }

                        var articoliResult = new ArticoliRepository(App.Current.One).GetAll(filter, cancel);

                        if (cancel.IsCancellationRequested)
                        {
                            return null;
                        }

                        return CreateArticoliCollection(articoliResult, cancel);
                    }, cancel);

                    if (data != null)
                    {
                        this.Articoli = data;
                    }
                }
                catch (AggregateException) { }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>
        /// Matches CodRagr1 against codRaggr and every extra code. For example, ("A", "B", "C")
        /// loads articles in any of the three categories. It ignores the selection and the search
        /// text.
        /// </summary>
        public async Task ReadAllArticoliByTbRaggr(string codRaggr, params string[] codRaggrs)
        {
            using (BeginOperation())
            {
                try
                {
                    RestoreProductCatalogLayout();

                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                    }

                    cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancel = cancellationTokenSource.Token;

                    var articoli = await Task.Run(() =>
                    {
                        var filter = PredicateBuilder.False<Articolo>();

                        filter = filter.Or(articolo => articolo.CodRagr1 == codRaggr);

                        foreach (var currentCodRaggr in codRaggrs)
                        {
                            filter = filter.Or(articolo => articolo.CodRagr1 == currentCodRaggr);
                        }

                        var articoliResult = new ArticoliRepository(App.Current.One).GetAll(filter, cancel);

                        if (cancel.IsCancellationRequested)
                        {
                            return null;
                        }

                        return CreateArticoliCollection(articoliResult, cancel);
                    }, cancel);

                    if (articoli != null)
                    {
                        this.Articoli = articoli;
                    }
                }
                catch (AggregateException) { }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>
        /// Barcode input may add a row directly when it carries a lot or a quantity.
        /// </summary>
        public async Task ReadAllArticoliByBarcodeText(string barcodeText)
        {
            await SearchOrAddProduct(barcodeText, true);
        }

        public async Task ReadAllArticoliBySearchText(string searchText)
        {
            await SearchOrAddProduct(searchText, false);
        }

        /// <summary>
        /// Setting the flag may already rebuild from lastResults through OnPropertyChanged before
        /// the new search runs. Errors are reported and not rethrown.
        /// </summary>
        public async Task ReadArticoliByDisp(string searchText, bool showOnlyAvailableProducts)
        {
            try
            {
                OnlyAvailableProduct = showOnlyAvailableProducts;
                await ReadAllArticoliBySearchText(searchText);
                NotifyPropertyChanged(nameof(ReadArticoliByDisp));
            }
            catch (Exception ex)
            {
                App.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// First tries to read the input as a structured barcode. When allowed and the barcode
        /// carries a lot or quantity, a row is added and no search runs. Otherwise, after a
        /// one-second wait, articles are matched by description, code, alternative code or barcode,
        /// narrowed by the selected categories, and matching promotions are appended.
        /// </summary>
        private async Task SearchOrAddProduct(string searchText, bool canAdd)
        {
            using (BeginOperation())
            {
                try
                {
                    RestoreProductCatalogLayout();

                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Cancel();
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                    }

                    cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancel = cancellationTokenSource.Token;

                    // Customer type, customer code and document type for barcode parsing. They are
                    // empty or 0 in the standalone catalog.
                    var codAnaTipo = this.DocumentViewModel?.Doc.AnaTipo ?? "";
                    var anaCod = this.DocumentViewModel?.Doc.AnaCod ?? 0;
                    var docKeyTipo = this.DocumentViewModel?.Doc.Key.Tipo ?? "";

                    var barcode = searchText;
                    var checkArticolo = true;

                    // When parsing succeeds, the decoded barcode replaces the raw text for the
                    // barcode lookup below.
                    if (Codes.ParseBarcode(searchText, codAnaTipo, anaCod, docKeyTipo, "EAN128,TBSTRBAR,BARCODE", false))
                    {
                        if (!string.IsNullOrEmpty(Codes.Barcode))
                        {
                            barcode = Codes.Barcode;
                        }

                        if (canAdd && addBarcodeToCartCommand != null && !string.IsNullOrEmpty(Codes.CodArt))
                        {
                            // Only a barcode with a lot or a non-zero quantity is added directly.
                            // A plain product barcode falls through to a normal search.
                            if (!string.IsNullOrEmpty(Codes.Lotto) || Codes.Qta != 0)
                            {
                                // Cleared before CanExecute, so when the command refuses, neither
                                // a row nor a search results.
                                checkArticolo = false;

                                var args = new AddBarcodeCommandArgs();
                                args.ParsedBarcode = Codes;
                                if (addBarcodeToCartCommand.CanExecute(args))
                                {
                                    // The command may finish off the main thread, so clearing and
                                    // refocusing the search box is marshalled back.
                                    args.OnCommandCompleted = (row) => 
                                    {
                                        App.Current.InvokeOnMainThread(() =>
                                        {
                                            this.ClearSearch?.Invoke(this, EventArgs.Empty);
                                            this.FocusSearch?.Invoke(this, EventArgs.Empty);
                                        });
                                    };
                                    addBarcodeToCartCommand.Execute(args);
                                }
                            }                            
                        }
                    }

                    if (checkArticolo)
                    {
                        ObservableCollection<ArticoloViewModel> data = null;

                        // The one-second wait lets a newer search, for example the next keystroke,
                        // cancel this one before the repository is queried.
                        data = await Task.Run(() =>
                        {
                            { using var waiter = new ManualResetEventSlim(false); waiter.Wait(TimeSpan.FromSeconds(1)); }

                            if (cancel.IsCancellationRequested)
                            {
                                return null;
                            }

                            var filter = PredicateBuilder.False<Articolo>();

                            if (!string.IsNullOrEmpty(searchText))
                            {
                                // Trailing spaces are dropped and inner spaces become '%'. For
                                // example, "vite m6 " becomes "vite%m6". The promotion lookup
                                // below uses this changed text.
                                searchText = searchText.TrimEnd().Replace(' ', '%');

                                // Ricerca Inizio Testo o Ricerca Contenuto Testo
                                if (this.searchMode == SearchMode.StartWith)
                                {
                                    filter = filter.Or(articolo => articolo.Des.StartsWith(searchText));
                                    filter = filter.Or(articolo => articolo.Key.Cod.StartsWith(searchText));
                                    filter = filter.Or(articolo => articolo.CodAlt.StartsWith(searchText));
                                }
                                else
                                {
                                    filter = filter.Or(articolo => articolo.Des.Contains(searchText));
                                    filter = filter.Or(articolo => articolo.Key.Cod.Contains(searchText));
                                    filter = filter.Or(articolo => articolo.CodAlt.Contains(searchText));
                                }

                                // Ricerca per barcode
                                var codArtBC = new BarcodeRepository(App.Current.One).GetCodArt(new BarcodeKey(App.Current.One.CodAz, barcode));
                                if (!string.IsNullOrEmpty(codArtBC))
                                {
                                    filter = filter.Or(articolo => articolo.Key.Cod == codArtBC);
                                }
                            }
                            else
                            {
                                // No text means every article, before the category narrowing.
                                filter = PredicateBuilder.True<Articolo>();
                            }

                            if (HasSelectedCategories)
                            {
                                var categoryFilter = PredicateBuilder.False<Articolo>();
                                foreach (var category in selectedCategories)
                                {
                                    categoryFilter = categoryFilter.Or(articolo => articolo.CodRagr1 == category.Cod);
                                }
                                // Categories narrow the text match with AND, while the categories
                                // themselves combine with OR.
                                filter = filter.And(categoryFilter);
                            }

                            var articoliResult = new ArticoliRepository(App.Current.One).GetAll(filter, cancel);

                            if (cancel.IsCancellationRequested)
                            {
                                return null;
                            }

                            var articoli = CreateArticoliCollection(articoliResult, cancel);

                            // Aggiungo le promo trovate dalla ricerca
                            var promos = new PromoRepository(App.Current.One).GetAll(Constants.TipiPromo.Articoli, searchText + "%");
                            var dispCodMags = App.Current.GetDispCodMags(this.DocumentViewModel?.Doc);

                            foreach (var promo in promos)
                            {
                                // Promotions are added after CreateArticoliCollection, so they are
                                // not in lastResults and skip the class and availability filters.
                                // Their background colour continues the alternation from the
                                // current count.
                                var promoViewModel = new ArticoloViewModel(promo, true, articoli.Count % 2 == 0 ? Color.Transparent : Color.WhiteSmoke, null, null, null, null, dispCodMags)
                                {
                                    ShowPromoDetailsCommand = this.showPromoPromoDetailsCommand
                                };
                                promoViewModel.PropertyChanged += articoloViewModel_PropertyChanged;
                                articoli.Add(promoViewModel);
                            }

                            return articoli;
                        }, cancel);

                        if (data != null)
                        {
                            this.Articoli = data;
                        }
                    }
                }
                catch (AggregateException) { }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>
        /// On Windows the layout is left as it is. Elsewhere a search from the cart or browser
        /// switches back to the last catalog layout. preloadCatalogo is cleared first so the setter
        /// does not also start the initial list.
        /// </summary>
        private void RestoreProductCatalogLayout()
        {
            if (App.Current.IsWindows)
            {
                return;
            }
            if (this.selectedLayout == ProductListPageViewModel.Layouts.ShoppingCart || this.selectedLayout == ProductListPageViewModel.Layouts.DocumentBrowser)
            {
                this.preloadCatalogo = false;
                this.SelectedLayout = this.lastSelectedCatalogLayout;
            }
        }

        /// <summary>
        /// Builds items without the daily-sales flag.
        /// </summary>
        private ObservableCollection<ArticoloViewModel> CreateArticoliCollection(IEnumerable<Articolo> articoliResult, CancellationToken cancel)
        {
            return this.CreateArticoliCollection(articoliResult, cancel, false);
        }

        /// <summary>
        /// Sorts by CurrentSort, stores the sorted sequence in lastResults, then builds items,
        /// dropping those rejected by the class filter or, when OnlyAvailableProduct is set, those
        /// with availability 0 or less. An editable document that is not a read-only Chiamata gets
        /// add commands. Otherwise items are built without them. The token throws
        /// OperationCanceledException, which the load methods catch.
        /// </summary>
        private ObservableCollection<ArticoloViewModel> CreateArticoliCollection(IEnumerable<Articolo> articoliResult, CancellationToken cancel, bool showDailySales)
        {
            articoliResult = (from articoloDisp in articoliResult.Select(articolo => new ArticoloDisp(articolo)) select articoloDisp.Articolo);

            // An unknown field name leaves the repository's order.
            switch (this.CurrentSort.FieldName)
            {
                case "Descrizione":
                    articoliResult = this.CurrentSort.SortDirection == SortDirection.Ascending ? articoliResult.OrderBy(item => item.Des) : articoliResult.OrderByDescending(item => item.Des);
                    break;
                case "Codice":
                    articoliResult = this.CurrentSort.SortDirection == SortDirection.Ascending ? articoliResult.OrderBy(item => item.Key.Cod) : articoliResult.OrderByDescending(item => item.Key.Cod);
                    break;
                case "Disponibilita":
                    // Equal availability falls back to description order.
                    articoliResult = this.CurrentSort.SortDirection == SortDirection.Ascending ? articoliResult.OrderBy(item => item.DispEffettiva).ThenBy(item => item.Des) : articoliResult.OrderByDescending(item => item.DispEffettiva).ThenBy(item => item.Des);
                    break;
                case "UltDocData":
                    // Articles never bought by the customer get DateTime.MinValue, so they come
                    // first ascending and last descending.
                    articoliResult = this.CurrentSort.SortDirection == SortDirection.Ascending ? articoliResult.OrderBy(item => GetUltDocData(item)).ThenBy(item => item.Des) : articoliResult.OrderByDescending(item => GetUltDocData(item)).ThenBy(item => item.Des);
                    break;
            }

            // Stored before filtering, so a later availability change can bring back items dropped
            // here.
            lastResults = articoliResult;

            var articoli = new ObservableCollection<ArticoloViewModel>();

            if (this.DocumentViewModel?.Doc != null && this.DocumentViewModel.Doc.CanModifyRows && !this.DocumentViewModel.ChiamataReadOnly)
            {
                // Promotions are shown for "PV" documents or for customers with promotions.
                var isPromoVisible = (this.DocumentViewModel.Doc.DocTipo == "PV" || this.DocumentViewModel.Doc.Anag?.HasPromo == true);

                var dispCodMags = App.Current.GetDispCodMags(this.DocumentViewModel?.Doc);

                foreach (Articolo articolo in articoliResult)
                {
                    cancel.ThrowIfCancellationRequested();

                    if (ShouldAddArticolo(articolo))
                    {
                        // Background colour alternates by the number of items kept so far: the
                        // first is Transparent, the second WhiteSmoke.
                        var articoloViewModel = new ArticoloViewModel(articolo, isPromoVisible, articoli.Count % 2 == 0 ? Color.Transparent : Color.WhiteSmoke, headerDoubleClickedCommand, plusClickedCommand, this.showProductListiniCommand, this.showProductDetailsCommand, this.DocumentViewModel?.Doc, showDailySales, dispCodMags);
                        articoloViewModel.IsPrzAcqVisible = this.DocumentViewModel?.IsPrzAcqVisible ?? false;

                        // Availability is read from the item view model after it is built, so an
                        // article rejected here still cost a view model.
                        if (!this.OnlyAvailableProduct || articoloViewModel.DispEffettivaDec > 0)
                        {
                            articoloViewModel.ShowPromoDetailsCommand = this.showPromoArticoloDetailsCommand;
                            articoloViewModel.PropertyChanged += articoloViewModel_PropertyChanged;
                            articoli.Add(articoloViewModel);
                        }
                    }
                }
            }
            else
            {
                // Read-only branch: items get no row-adding commands, only the price list and
                // detail commands.
                var dispCodMags = App.Current.GetDispCodMags(this.DocumentViewModel?.Doc);

                foreach (Articolo articolo in articoliResult)
                {
                    cancel.ThrowIfCancellationRequested();

                    if (ShouldAddArticolo(articolo))
                    {
                        var articoloViewModel = new ArticoloViewModel(articolo, false, true, articoli.Count % 2 == 0 ? Color.Transparent : Color.WhiteSmoke, null, null, showProductListiniCommand, showProductDetailsCommand, this.DocumentViewModel?.Doc, showDailySales, dispCodMags);

                        if (!this.OnlyAvailableProduct || articoloViewModel.DispEffettivaDec > 0)
                        {
                            articoloViewModel.ShowPromoDetailsCommand = this.showPromoArticoloDetailsCommand;
                            articoloViewModel.PropertyChanged += articoloViewModel_PropertyChanged;
                            articoli.Add(articoloViewModel);
                        }
                    }
                }
            }
            return articoli;
        }

        /// <summary>
        /// First frequency row whose article code equals the item's code, ignoring case. The first
        /// call loads the customer frequencies. No match gives DateTime.MinValue.
        /// </summary>
        private DateTime GetUltDocData(Articolo item)
        {
            DateTime result = currentCustomerArticoliFreq.Value.FirstOrDefault(freq =>
                string.Compare(item.Key.Cod, freq.Key.CodArt, true) == 0
            )?.UltDocData ?? DateTime.MinValue;
            return result;
        }

        /// <summary>
        /// Class filter. An empty filter or an article with no class always passes. Otherwise the
        /// article's class must equal one of the entries of the comma-separated filter string.
        /// For example, with filter "A,B," class "B" matches, but class "AB" does not.
        /// </summary>
        private bool ShouldAddArticolo(Articolo item)
        {
            if (string.IsNullOrEmpty(filtroCodRaggrArticoli))
            {
                return true;
            }

            if (string.IsNullOrEmpty(item.CodCls))
            {
                return true;
            }

            // Entries are compared whole, ignoring surrounding spaces.
            return filtroCodRaggrArticoli.Split(',').Any(cod => cod.Trim() == item.CodCls);
        }

        /// <summary>
        /// An item that reports IsSelected true, for example from a tap in the view, becomes
        /// SelectedItem. False is ignored, since the SelectedItem setter clears the old flag
        /// itself.
        /// </summary>
        private void articoloViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                var item = ((ArticoloViewModel)sender);
                if (item.IsSelected)
                {
                    this.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Without a document nothing changes. Otherwise each loaded item receives the document's
        /// customer, price list and date for price lookup.
        /// </summary>
        public void UpdateListini()
        {
            foreach (ArticoloViewModel item in this.articoli)
            {
                if (this.DocumentViewModel?.Doc != null)
                {
                    item.Anag = this.DocumentViewModel.Doc.Anag;
                    item.CodList = this.DocumentViewModel.Doc.CodList;
                    item.DataValList = this.DocumentViewModel.Doc.Data;
                }
            }
        }

        /// <summary>
        /// Central reaction point for property changes, run after the base notification. Being
        /// async void, every exception is caught and reported here rather than reaching the caller.
        /// </summary>
        protected override async void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                base.OnPropertyChanged(e);

                // Opening the pane or changing the selection refreshes the side pane for the
                // current item.
                if (e.PropertyName == "IsDocStorPaneVisible" || e.PropertyName == "SelectedItem")
                {
                    await UpdateProductDocStor(this.selectedItem);
                }
                else if (e.PropertyName == "Categories")
                {
                    if (this.categories != null)
                    {
                        AttachCategoriesEvents(this.categories);
                    }
                    this.ClearSelectedCategoriesCommand.Execute(this);
                }
                else if (e.PropertyName == "HasSelectedCategories")
                {
                    // Each category toggle reloads by the selected categories.
                    await ReadAllArticoliBySelectedTbRaggr();
                }
                else if (e.PropertyName == "OnlyAvailableProduct")
                {
                    if (this.lastResults != null)
                    {
                        // Rebuilds from the last sorted results without cancellation support.
                        this.Articoli = CreateArticoliCollection(this.lastResults, CancellationToken.None);
                    }
                }
                else if (e.PropertyName == "IsPrzAcqVisible")
                {
                    // The document and every loaded item follow the switch.
                    if (this.DocumentViewModel != null)
                    {
                        this.DocumentViewModel.IsPrzAcqVisible = this.isPrzAcqVisible;
                    }

                    if (this.Articoli != null)
                    {
                        foreach (var articolo in this.Articoli)
                        {
                            articolo.IsPrzAcqVisible = this.isPrzAcqVisible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Keeps SelectedCategories in step with a node's Selected flag, then raises
        /// HasSelectedCategories, which starts a reload in OnPropertyChanged.
        /// </summary>
        private void Category_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Selected")
                {
                    TbRaggrViewModel category = sender as TbRaggrViewModel;

                    if (category != null)
                    {
                        if (category.Selected)
                        {
                            this.selectedCategories.Add(category);
                        }
                        else
                        {
                            this.selectedCategories.Remove(category);
                        }

                        NotifyPropertyChanged(() => HasSelectedCategories);
                    }
                }
            }
            catch (Exception ex)
            {
                One.Forms.Platform.MessageService.Service.Error(this, ex);
            }
        }

        /// <summary>
        /// Does nothing while the pane is hidden. Otherwise it gives the pane the article and the
        /// add command and reloads it. Errors are reported, not thrown.
        /// </summary>
        private async Task UpdateProductDocStor(ArticoloViewModel articoloViewModel)
        {
            if (this.isDocStorPaneVisible)
            {
                try
                {
                    this.productDocStorViewModel.ArticoloViewModel = articoloViewModel;
                    this.productDocStorViewModel.PlusClickedCommand = plusClickedCommand;

                    await this.productDocStorViewModel.Read();
                }
                catch (Exception ex)
                {
                    App.Current.Messages.Error(ex);
                }
            }
        }

        /// <summary>
        /// Follows the ClearSearchText option. Auto returns true when the search text, or the
        /// article found for it as a barcode, equals the last added article's code, ignoring case.
        /// Sempre always returns true, Mai always returns false, and any other value returns false.
        /// Example: last added "ABC" and search "abc" gives true.
        /// </summary>
        internal bool ShouldClearSearchText(string searchText)
        {
            bool result = false;

            if (this.lastEditedArticolo == null)
            {
                result = false;
            }

            if (App.Current.Options.ClearSearchText == ClearSearchText.Auto)
            {
                // The search text is also looked up as a barcode, so a scanned code that maps to
                // the last added article counts as a match.
                var barcodeCodArt = new BarcodeRepository(App.Current.One).GetCodArt(new BarcodeKey(App.Current.One.CodAz, searchText ?? ""));

                // With no last added article, both comparisons are against an empty string, so
                // Auto is true for an empty search, or when the barcode lookup yields null or
                // empty.
                result = string.Compare(searchText ?? "", lastEditedArticolo?.Cod ?? "", true) == 0
                         ||
                         string.Compare(barcodeCodArt ?? "", lastEditedArticolo?.Cod ?? "", true) == 0;

            }
            else if (App.Current.Options.ClearSearchText == ClearSearchText.Sempre)
            {
                result = true;
            }
            else if (App.Current.Options.ClearSearchText == ClearSearchText.Mai)
            {
                result = false;
            }

            return result;
        }
    }
}
