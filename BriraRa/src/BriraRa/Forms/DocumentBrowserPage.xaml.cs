/*
 * A Xamarin.Forms page that lists documents and lets the user switch the list between a grouped
 * row view and a flat header view, and move the preview pane beside or below the list. The
 * constructor subscribes to the list view, the view model and the filter view model, applies both
 * layouts once, and reads the document list when the page first appears. Layout property
 * notifications from the view model drive UpdateCurrentLayout and UpdateCurrentPreviewLayout,
 * which rebind the list source and resize grid rows and columns. The nested template selector
 * reads the same CurrentLayout value when each cell is created, so cells and page layout follow
 * one setting.
 */
using One.Forms;
using BriraRa.Forms.Controls;
using BriraRa.Forms.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentBrowserPage : ContentPage
    {
        /// <summary>
        /// Set only by the public constructor; the private constructor leaves it null.
        /// </summary>
        DocumentBrowserViewModel viewModel;

        /// <summary>
        /// Builds the XAML tree only; the public constructor chains here so the named elements
        /// exist before it touches them.
        /// </summary>
        DocumentBrowserPage()
        {
            InitializeComponent();
        }

        public DocumentBrowserPage(DocumentBrowserViewModel viewModel) : this()
        {
            // Checked once at construction with a null parameter; if the command later becomes
            // executable, the print item stays removed.
            if (!viewModel.PrintCommand.CanExecute(null))
                ToolbarItems.Remove(toolBarPrint);

            // The selector keeps the view model so each template choice uses the layout current
            // when the cell is created.
            listViewDocuments.ItemTemplate = new ListViewDocumentsDatatemplateSelector(viewModel);
            // PropertyChanging fires while SelectedItem still holds the old item, so that item is
            // cleared before PropertyChanged marks the new one.
            listViewDocuments.PropertyChanging += ListViewDocuments_PropertyChanging;
            listViewDocuments.PropertyChanged += ListViewDocuments_PropertyChanged;

            // Bindings such as "DocumentList.Items" resolve against this view model.
            BindingContext = this.viewModel = viewModel;
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
            this.viewModel.DocumentBrowserFilterViewModel.PropertyChanged += DocumentBrowserFilterViewModel_PropertyChanged;


            // Both layouts are applied here because the handlers only react to later changes.
            UpdateCurrentLayout();
            UpdateCurrentPreviewLayout();

            // The first read runs on first appearance rather than in the constructor; its errors
            // are caught inside UpdateDocumentList.
            this.OnFirstAppearing(async page => await UpdateDocumentList());
        }


        /// <summary>
        /// An async void handler cannot pass exceptions to a caller, so they are caught and shown
        /// here; only a change of SelectedDocumentState re-reads the list.
        /// </summary>
        async void DocumentBrowserFilterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SelectedDocumentState")
                    await viewModel.DocumentList.Read();
            }
            catch(Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "CurrentLayout")
                    UpdateCurrentLayout();
                else if (e.PropertyName == "CurrentPreviewLayout")
                    UpdateCurrentPreviewLayout();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        void UpdateCurrentLayout()
        {
            // DocumentRows shows two 70-wide date columns and a grouped source; the other layout
            // collapses those columns to width 0 and clears their headers.
            if (viewModel.CurrentLayout == DocumentBrowserLayout.DocumentRows)
            {
                columnDataArrivo.Width = 70;
                columnDataCons.Width = 70;
                labelHeaderDataArrivo.Text = "Disp. il";
                labelHeaderDataCons.Text = "Cons.";
                labelHeaderCustProd.Text = "Articolo / Cliente";

                // The source binding is dropped before grouping mode and row height change and is
                // set again last, so the list is refilled under the new settings.
                listViewDocuments.RemoveBinding(ListView.ItemsSourceProperty);
                listViewDocuments.IsGroupingEnabled = true;

                // Row height is 20 on desktop and 32 on other idioms, the same rule in both
                // branches.
                if (Device.Idiom == TargetIdiom.Desktop)
                    listViewDocuments.RowHeight = 20;
                else
                    listViewDocuments.RowHeight = 32;

                listViewDocuments.SetBinding(ListView.ItemsSourceProperty, "DocumentList.GroupedItems");
            }
            else
            {
                columnDataArrivo.Width = 0;
                columnDataCons.Width = 0;
                labelHeaderDataArrivo.Text = "";
                labelHeaderDataCons.Text = "";
                labelHeaderCustProd.Text = "Cliente / Destinazione";

                listViewDocuments.RemoveBinding(ListView.ItemsSourceProperty);
                listViewDocuments.IsGroupingEnabled = false;

                if (Device.Idiom == TargetIdiom.Desktop)
                    listViewDocuments.RowHeight = 20;
                else
                    listViewDocuments.RowHeight = 32;

                listViewDocuments.SetBinding(ListView.ItemsSourceProperty, "DocumentList.Items");
            }
        }

        public bool IsFilterBrowserVisible
        {
            get => filterBrowser.IsVisible;
            set => filterBrowser.IsVisible = value;
        }

        async Task UpdateDocumentList()
        {
            try
            {
                await viewModel.DocumentList.Read();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Marks the newly selected item, pairing with the clear done in
        /// ListViewDocuments_PropertyChanging.
        /// </summary>
        void ListViewDocuments_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {	
			if(e.PropertyName == "SelectedItem")
			{
				var doc = listViewDocuments.SelectedItem as DocumentBrowserDocItemViewModel;
				if(doc != null)
					doc.IsSelected = true;
			}
        }

        /// <summary>
        /// Items that are not DocumentBrowserDocItemViewModel are ignored in both selection
        /// handlers.
        /// </summary>
        void ListViewDocuments_PropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {	
			if(e.PropertyName == "SelectedItem")
			{
				var doc = listViewDocuments.SelectedItem as DocumentBrowserDocItemViewModel;
				if(doc != null)
					doc.IsSelected = false;
			}
        }

        /// <summary>
        /// When the preview is shown or hidden, the data grid is laid out again so its rows and
        /// columns take the new space.
        /// </summary>
        void LayoutDocumentPreview_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
                layoutData.ForceLayout();
        }

        void ButtonChangeLayout_Clicked(object sender, EventArgs e)
        {
            // Rows becomes Columns and any other value becomes Rows; the grid changes when
            // ViewModel_PropertyChanged receives the CurrentPreviewLayout notification.
            viewModel.CurrentPreviewLayout = viewModel.CurrentPreviewLayout == DocumentBrowserPreviewLayout.Rows ? DocumentBrowserPreviewLayout.Columns : DocumentBrowserPreviewLayout.Rows;
        }

        void UpdateCurrentPreviewLayout()
        {
            // Columns puts the preview at row 0, column 1 with two equal star columns and a
            // zero-height second row; otherwise the preview sits at row 0... of column 0, row 1,
            // with rows split 0.6/0.4 and a zero-width second column.
            if (viewModel.CurrentPreviewLayout == DocumentBrowserPreviewLayout.Columns)
            {
                // The button image shows the layout the next click switches to.
                buttonChangeLayout.ImageSource = "LayoutRows.png";

                Grid.SetColumn(layoutPreview, 1);
                Grid.SetRow(layoutPreview, 0);

                layoutData.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                layoutData.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Absolute);
                layoutData.ColumnDefinitions[0].Width = new GridLength(0.5, GridUnitType.Star);
                layoutData.ColumnDefinitions[1].Width = new GridLength(0.5, GridUnitType.Star);
            }
            else
            {
                buttonChangeLayout.ImageSource = "LayoutColumns.png";

                Grid.SetColumn(layoutPreview, 0);
                Grid.SetRow(layoutPreview, 1);

                layoutData.RowDefinitions[0].Height = new GridLength(0.6, GridUnitType.Star);
                layoutData.RowDefinitions[1].Height = new GridLength(0.4, GridUnitType.Star);
                layoutData.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                layoutData.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Absolute);
            }
        }

        void GroupHeader_Tapped(object sender, EventArgs e)
        {
            // The sender must be a Grid whose first gesture recognizer is a TapGestureRecognizer,
            // or the casts throw; a parameter that is not a DocTesEntity is ignored.
            var doc = ((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter as BriraRa.Entities.DocTesEntity;
            if (doc != null)
                viewModel.DocumentList.SelectItem(doc.Key);
        }


        /// <summary>
        /// Picks a cell template per item from the view model's CurrentLayout.
        /// </summary>
        class ListViewDocumentsDatatemplateSelector : DataTemplateSelector
        {
            DataTemplate docTesDataTemplate;
            DataTemplate docRigDataTemplate;
            DataTemplate docRigPromoDataTemplate;
            DocumentBrowserViewModel viewModel;

            public ListViewDocumentsDatatemplateSelector(DocumentBrowserViewModel viewModel)
            {
                this.viewModel = viewModel;

                // Each template is built once and reused; its factory creates a new cell every
                // time the list needs one.
                docTesDataTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell { View = new BriraRa.Forms.Views.DocumentBrowserDocTesCellView(), Height = 32 };

                    var deleteAction = new MenuItem();
                    deleteAction.Text = "Elimina";
                    deleteAction.IsDestructive = true;
                    deleteAction.IconImageSource = "Minus.png";
                    // Both bindings resolve against the row item, so each row's command receives
                    // that item's DocTes.Key.
                    deleteAction.SetBinding(MenuItem.CommandProperty, "DeleteDocumentCommand");
                    deleteAction.SetBinding(MenuItem.CommandParameterProperty, "DocTes.Key");
                    cell.ContextActions.Add(deleteAction);

                    return cell;
                });

                docRigDataTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell { View = new BriraRa.Forms.Views.DocumentBrowserDocRigCellView(), Height = 32 };
                    return cell;
                });

                docRigPromoDataTemplate = new DataTemplate(() =>
                {
                    // Promo header rows get a 1-unit cell height, against 32 for the other
                    // templates.
                    var cell = new ViewCell { View = new BriraRa.Forms.Views.DocumentBrowserDocRigPromoTesCellView(), Height = 1 };
                    return cell;
                });
            }

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                // In DocumentRows, promo headers get their own template and every other item,
                // including any that is not a DocumentBrowserDocItemViewModel, gets the row
                // template; any other layout uses the header template.
                if (viewModel.CurrentLayout == DocumentBrowserLayout.DocumentRows)
                {
                    var docItem = item as DocumentBrowserDocItemViewModel;
                    if (docItem != null && docItem.IsPromoHeader)
                        return docRigPromoDataTemplate;
                    else
                        return docRigDataTemplate;
                }
                else
                    return docTesDataTemplate;
            }
        }
    }
}
