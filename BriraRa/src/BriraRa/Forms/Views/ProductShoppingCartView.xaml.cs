/*
 * Shows a document's rows as a shopping cart list and sends the actions taken on each row back to
 * the DocumentViewModel. A private template selector picks a cell layout for each row, attaches
 * the cell events through weak listeners and raises them again as its own events. The page
 * subscribes to those events each time its binding context changes, and it rebuilds the selector
 * at that point. Deleting a row asks for confirmation first and is refused for secondary rows. The
 * footer buttons switch the visibility flags of the totals.
 */
using System;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms.ViewCells;
using BriraRa.Forms.ViewModels;
using WeakEventListener;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductShoppingCartView : ProductViewBase
    {
        /// <summary>
        /// Replaced on every binding context change; the field keeps the previous instance so its
        /// events can be detached first.
        /// </summary>
        ListViewShoppingCartDatatemplateSelector dataTemplateSelector;

        /// <summary>
        /// Reuses three templates, builds cells from them, and raises the cells' minus, move and
        /// copy actions as its own events for the page.
        /// </summary>
        private class ListViewShoppingCartDatatemplateSelector : DataTemplateSelector
        {
            private DataTemplate docRigPromoTesKitDataTemplate;
            private DataTemplate docRigPromoRigKitDataTemplate;
            private DataTemplate docRigDataTemplate;
            private DocumentViewModel viewModel;

            /// <summary>
            /// Cell events are attached to these listeners, not to the selector's methods directly;
            /// each listener's OnEventAction forwards to the matching View_ handler.
            /// </summary>
            WeakEventListener<ListViewShoppingCartDatatemplateSelector, object, EventArgs> minusClickListener;
            WeakEventListener<ListViewShoppingCartDatatemplateSelector, object, EventArgs> moveDownListener;
            WeakEventListener<ListViewShoppingCartDatatemplateSelector, object, EventArgs> moveUpListener;

            public event EventHandler MinusClicked;
            public event EventHandler MoveDown;
            public event EventHandler MoveUp;
            public event EventHandler CopyRow;

            public ListViewShoppingCartDatatemplateSelector(DocumentViewModel viewModel)
            {
                this.viewModel = viewModel;

                minusClickListener = new WeakEventListener<ListViewShoppingCartDatatemplateSelector, object, EventArgs>(this);
                minusClickListener.OnEventAction = (instance, source, eventArgs) => View_MinusClicked(source, eventArgs);
                moveDownListener = new WeakEventListener<ListViewShoppingCartDatatemplateSelector, object, EventArgs>(this);
                moveDownListener.OnEventAction = (instance, source, eventArgs) => View_MoveDown(source, eventArgs);
                moveUpListener = new WeakEventListener<ListViewShoppingCartDatatemplateSelector, object, EventArgs>(this);
                moveUpListener.OnEventAction = (instance, source, eventArgs) => View_MoveUp(source, eventArgs);

                // Each factory runs once per cell it creates, so every new cell gets its own
                // subscriptions. Kit header cells get minus and move events but no copy action.
                // Kit component cells below get no event hooks at all.
                docRigPromoTesKitDataTemplate = new DataTemplate(() =>
                {
                    var view = new ProductShoppingCartPromoTesKitViewCell();
                    view.MinusClicked += minusClickListener.OnEvent;
                    view.MoveDown += moveDownListener.OnEvent;
                    view.MoveUp += moveUpListener.OnEvent;
                    return new ViewCell() { View = view };
                });
                docRigPromoRigKitDataTemplate = new DataTemplate(() =>
                {
                    var view = new ProductShoppingCartPromoRigKitViewCell();
                    view.BackgroundColor = Color.WhiteSmoke;
                    return new ViewCell() { View = view };
                });
                // This cell is returned as is rather than wrapped in a ViewCell, because it
                // carries the ContextActions itself.
                docRigDataTemplate = new DataTemplate(() =>
                {
                    var view = new ProductShoppingCartViewCell();
                    view.MinusClicked += minusClickListener.OnEvent;
                    view.MoveDown += moveDownListener.OnEvent;
                    view.MoveUp += moveUpListener.OnEvent;

                    var copyAction = new MenuItem
                    {
                        Text = "Duplica"
                    };
                    // Binding "." makes the menu item's parameter the row object itself, which
                    // identifies the row to copy when the item is clicked.
                    copyAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    copyAction.Clicked += CopyAction_Clicked;

                    view.ContextActions.Add(copyAction);

                    return view;
                });
            }

            /// <summary>
            /// Raises CopyRow with the row object as sender instead of the menu item, and
            /// OnCopyRowClicked casts it back to DocRigViewModel.
            /// </summary>
            private void CopyAction_Clicked(object sender, EventArgs e)
            {
                var item = sender as MenuItem;
                if (item != null)
                {
                    CopyRow?.Invoke(item.CommandParameter, EventArgs.Empty);
                }
            }

            private void View_MoveUp(object sender, EventArgs e)
            {
                MoveUp?.Invoke(sender, e);
            }

            private void View_MoveDown(object sender, EventArgs e)
            {
                MoveDown?.Invoke(sender, e);
            }

            private void View_MinusClicked(object sender, EventArgs e)
            {
                MinusClicked?.Invoke(sender, e);
            }

            /// <summary>
            /// A kit promotion header (RigaCol 0, PromoCod set, type Kit) gets the kit header
            /// template. A secondary row (RigaCol above 0, PromoCod set) gets the normal template
            /// when its promo is ExtraSconto or PrezzoNetto, and the kit component template
            /// otherwise. For example, RigaCol 1 with PromoCod set and type Kit gives
            /// docRigPromoRigKitDataTemplate. All other rows use the normal template.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                var vm = item as DocRigViewModel;
                if (vm != null && vm.DocRig.Promo.Tipo == TipiPromo.Kit && vm.DocRig.RigaCol == 0 && !string.IsNullOrEmpty(vm.DocRig.PromoCod))
                    return this.docRigPromoTesKitDataTemplate;
                else if (vm != null && vm.DocRig.RigaCol > 0 && !string.IsNullOrEmpty(vm.DocRig.PromoCod))
                {
                    if (vm.DocRig.Promo.Tipo == TipiPromo.ExtraSconto || vm.DocRig.Promo.Tipo == TipiPromo.PrezzoNetto)
                        return this.docRigDataTemplate;
                    else
                        return this.docRigPromoRigKitDataTemplate;
                }
                else
                    return this.docRigDataTemplate;
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because setting BindingContext triggers
        /// OnBindingContextChanged, which uses listViewDocRigs.
        /// </summary>
        public ProductShoppingCartView(DocumentViewModel docViewModel)
        {
            InitializeComponent();
            this.docViewModel = docViewModel;
            BindingContext = this.docViewModel;
        }

        /// <summary>
        /// The sender is the cell view, and its BindingContext is the row. A secondary row of an
        /// ExtraSconto or PrezzoNetto promotion is replaced by its parent row. If the resulting row
        /// still has RigaCol above 0, as a kit component does, deletion is refused.
        /// </summary>
        protected virtual void OnMinusClicked(object sender, EventArgs e)
        {
            var viewCell = ((VisualElement)sender).BindingContext as DocRigViewModel;

            if (viewCell != null)
            {
                var selectedDocRig = viewCell.DocRig;
                if (viewCell.DocRig.RigaCol > 0)
                {
                    var parent = docViewModel.FindParentRow(viewCell.DocRig);
                    if (parent != null)
                    {
                        if (parent.Promo.Tipo == TipiPromo.ExtraSconto || parent.Promo.Tipo == TipiPromo.PrezzoNetto)
                            selectedDocRig = parent;
                    }
                }

                if (selectedDocRig.RigaCol > 0)
                {
                    Application.Current.Messages.Info($"Non è possibile eliminare una riga secondaria, eliminare quella principale.");
                    return;
                }
                string title;
                // A promo header row asks about removing the whole promotion, not a single line.
                if (selectedDocRig.IsPromoHeader)
                    title = "Eliminare la promozione dal carrello?";
                else
                    title = "Eliminare la riga dal carrello?";

                // The confirmation callback passes the originally tapped row view model to
                // DeleteRow.
                Application.Current.Messages.Query(title, "Si", "No", () =>
                {
                    docViewModel.DeleteRow(viewCell);
                });
            }
        }

        /// <summary>
        /// Moving is handed entirely to the view model; senders whose context is not a
        /// DocRigViewModel are ignored.
        /// </summary>
        private void OnMoveUpClicked(object sender, EventArgs e)
        {
            var cell = ((VisualElement)sender).BindingContext as DocRigViewModel;
            if (cell != null)
            {
                docViewModel.MoveUp(cell);
            }
        }

        private void OnMoveDownClicked(object sender, EventArgs e)
        {
            var cell = ((VisualElement)sender).BindingContext as DocRigViewModel;

            if (cell != null)
            {
                docViewModel.MoveDown(cell);
            }
        }

        /// <summary>
        /// Detaching from the old selector first stops the page from handling each action twice and
        /// from keeping the old selector referenced. When BindingContext is not a
        /// DocumentViewModel, the new selector receives null.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (dataTemplateSelector != null)
            {
                dataTemplateSelector.MinusClicked -= OnMinusClicked;
                dataTemplateSelector.MoveUp -= OnMoveUpClicked;
                dataTemplateSelector.MoveDown -= OnMoveDownClicked;
                dataTemplateSelector.CopyRow -= OnCopyRowClicked;
            }

            dataTemplateSelector = new ListViewShoppingCartDatatemplateSelector(BindingContext as DocumentViewModel);
            dataTemplateSelector.MinusClicked += OnMinusClicked;
            dataTemplateSelector.MoveUp += OnMoveUpClicked;
            dataTemplateSelector.MoveDown += OnMoveDownClicked;
            dataTemplateSelector.CopyRow += OnCopyRowClicked;

            listViewDocRigs.ItemTemplate = dataTemplateSelector;
        }

        /// <summary>
        /// A null item, a null command or a false CanExecute all turn into false through
        /// GetValueOrDefault, and each of these shows the message that only non-promotion articles
        /// can be copied.
        /// </summary>
        private void OnCopyRowClicked(object sender, EventArgs e)
        {
            var item = sender as DocRigViewModel;

            if ((item?.CopyDocRigInCartCommand?.CanExecute(item?.DocRig)).GetValueOrDefault())
            {
                if (item != null)
                    item.CopyDocRigInCartCommand?.Execute(item?.DocRig);
            }
            else
            {
                Application.Current.Messages.Info("E' possibile copiare solo articoli non in promozione");
            }
        }

        /// <summary>
        /// Selects the row, then scrolls it to the top of the list without animation.
        /// </summary>
        internal void SelectAndMakeVisible(DocRigViewModel item)
        {
            listViewDocRigs.SelectedItem = item;
            listViewDocRigs.ScrollTo(item, ScrollToPosition.Start, false);
        }

        /// <summary>
        /// Each footer button flips one visibility flag of the totals on the view model.
        /// </summary>
        void buttonFootersHideTotImp_Clicked(object sender, EventArgs e)
        {
            docViewModel.IsCartTotImpVisible = !docViewModel.IsCartTotImpVisible;
        }

        void buttonFootersHideTotIva_Clicked(object sender, EventArgs e)
        {
            docViewModel.IsCartTotIvaVisible = !docViewModel.IsCartTotIvaVisible;
        }

        void buttonFootersHideTotDoc_Clicked(object sender, EventArgs e)
        {
            docViewModel.IsCartTotDocVisible = !docViewModel.IsCartTotDocVisible;
        }
    }
}
