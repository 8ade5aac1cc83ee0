/*
 * Provides a popup page for adding or editing one document row. Its carousel holds a general-data
 * view and, when row details are enabled, a details view, and both are bound to one view model
 * built from either an article or an existing row. Page buttons and carousel swipes change the
 * selected index. When the user returns to the first page, the page offers to set the row quantity
 * to the details' total. Accept and cancel, from the data view's events or the page buttons, both
 * lead to OnDone and OnCancel, which guard on IsBusy, close the popup and send "accepted" or
 * "canceled" through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Views;

using Xamarin.Forms;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using One.Core;
using One.Core.Interaction;

namespace BriraRa.Forms
{
    public partial class DocumentRowEditPage : PopupPage
    {
        /// <summary>
        /// The view model shared by both carousel views through BindingContext; each public
        /// constructor creates it before calling InitDetailViews, which reads it.
        /// </summary>
        DocumentRowEditPageViewModel docRowViewModel;
        /// <summary>
        /// The row passed in for editing, which stays null when the page is opened from an article;
        /// OnDone uses it to find the row index to replace.
        /// </summary>
        DocRig selectedDocRig;

	    /// <summary>
	    /// Only loads the XAML; both public constructors chain here so named controls such as
	    /// carouselView exist before InitDetailViews uses them.
	    /// </summary>
	    private DocumentRowEditPage()
		{			
			InitializeComponent();            			
        }

        public DocumentRowEditPage(DocumentViewModel viewModel, ArticoloViewModel articolo): this() 
        {
            docRowViewModel = new DocumentRowEditPageViewModel(viewModel, articolo);
            // InitDetailViews must run after the view model is assigned, because it reads
            // IsRigDetEnabled and DocRig.
            InitDetailViews();
            BindingContext = docRowViewModel;
        }

        public DocumentRowEditPage(DocumentViewModel viewModel, DocRig docRig, bool copyRig = false) : this()
        {            
            selectedDocRig = docRig;
            docRowViewModel = new DocumentRowEditPageViewModel(viewModel, docRig, copyRig);
            InitDetailViews();
            BindingContext = docRowViewModel;
        }

        private void InitDetailViews()
        {
            List<View> children = new List<View>();

            RowEditDataView rowDataView = new RowEditDataView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The data view's accept and cancel events lead to the same OnDone and OnCancel paths
            // as the page buttons.
            rowDataView.EntryAccepted += OnEntryAccepted;
            rowDataView.EntryCanceled += OnEntryCanceled;
            rowDataView.UMTapped += UMTapped;            
            children.Add(rowDataView);

            // The second page is added only when details are enabled; otherwise the carousel has
            // one child and the page selector is hidden.
            if (docRowViewModel.IsRigDetEnabled)
            {
                // For articles with GesMatr set, the details tab gets a different label;
                // CarouselView_PropertyChanged checks the same flag to choose the title.
                if (docRowViewModel.DocRig.Articolo.GesMatr)
                {
                    buttonPageDocRigDet.Text = "Matricola";
                }

                RowEditRigDetView rowDetailsView = new RowEditRigDetView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                children.Add(rowDetailsView);
            }

            carouselView.ItemsSource = children;

            // The selector buttons appear only when both pages exist.
            layoutPageSelector.IsVisible = children.Count > 1;

        }

        /// <summary>
        /// Overwrites the row quantity and warehouse quantity with the totals from its details; it
        /// runs only when the user accepts the mismatch prompt.
        /// </summary>
        private void AlignQta()
        {
            docRowViewModel.DocRig.Qta = docRowViewModel.DocRig.GetTotQtaDocRigDet();
            docRowViewModel.DocRig.QtaMag = docRowViewModel.DocRig.GetTotQtaMagRigDet();
        }

        private void CarouselView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(carouselView.SelectedIndex))
            {
                // The lookup runs inside Try.Execute with a null default, and the null-conditional
                // call below skips focusing when no IFocusable view is found.
                var focusableView = Try.Execute(() => ((List<View>)carouselView.ItemsSource)[carouselView.SelectedIndex] as IFocusable, null);
                focusableView?.Focus();
                string title;
                if(carouselView.SelectedIndex == 0)
                {
                    title = "Dati generali riga";
                    var rig = docRowViewModel.DocRig;
                    // Only rows that have details are checked. For example, Qta 5 with details
                    // totalling 7 shows the prompt: accepting sets Qta to 7 and QtaMag to the
                    // details' warehouse total, while cancelling leaves both unchanged.
                    if (rig.DocRigDets.Count > 0)
                    {
                        var qta = rig.GetTotQtaDocRigDet();
                        if (rig.Qta != qta)
                        {
                            Services.Messages.Query(this,
                                new QueryMessage
                                {
                                    Message = $"La qta della riga ({rig.Qta}) è diversa da quella dei dettagli riga ({qta}). Aggiornarla?",
                                    AcceptLabel = "Aggiorna",
                                    OnAccept = () => { AlignQta(); focusableView?.Focus(); },
                                    OnCancel = () => { }
                                });
                        }
                    }
                    // Highlights the active tab with app resource colors and resets the other tab
                    // to default colors.
                    buttonPageDocRig.BackgroundColor = (Color)App.Current.Resources["ButtonPrimaryColor"];
                    buttonPageDocRig.TextColor = (Color)App.Current.Resources["SelectionTextColor"];
                    buttonPageDocRigDet.BackgroundColor = Color.Default;
                    buttonPageDocRigDet.TextColor = Color.Default;
                }
                else
                {                    
                    title = docRowViewModel.DocRig.Articolo.GesMatr ? "Matricola" : "Lotti riga";
                    buttonPageDocRig.BackgroundColor = Color.Default;
                    buttonPageDocRig.TextColor = Color.Default;
                    buttonPageDocRigDet.BackgroundColor = (Color)App.Current.Resources["ButtonPrimaryColor"];
                    buttonPageDocRigDet.TextColor = (Color)App.Current.Resources["SelectionTextColor"];
                    // Entering the details page resets the detail editing state in the view model.
                    docRowViewModel.ResetDocRigDetEditViewModel();
                }

                // Sets both the page Title and the visible label to the same text.
                Title = labelTitle.Text = title;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only RowEditDataView children are told that the parent appeared; other views are
            // ignored.
            foreach (View child in carouselView.Children)
            {
                if (child is RowEditDataView dataView)
                {
                    dataView.ParentAppearing();
                }
            }
        }

        protected override void OnDisappearing()
        {
            foreach (View child in carouselView.Children)
            {
                if (child is RowEditDataView dataView)
                {
                    dataView.ParentDisappearing();
                }
            }

            // Clears the owning document view's open-row flag on every disappearance, whether the
            // popup closed through accept or cancel.
            docRowViewModel.DocView.IsDocumentRowOpened = false;
            base.OnDisappearing();
        }


        async void OnEntryAccepted(object sender, EventArgs e)
        {
            await OnDone();
        }

        async void OnEntryCanceled(object sender, EventArgs e)
        {
            await OnCancel();
        }

        async void UMTapped(object sender, EventArgs e)
        {
            // The string chosen in the action sheet is passed unchanged to ChangeSelectedUM,
            // including when the sheet is dismissed.
            var umStr = await DisplayActionSheet("UM", "Annulla", null, docRowViewModel.GetAvailableUMsStringList());
            docRowViewModel.ChangeSelectedUM(umStr);
        }

        async void buttonCancel_Clicked(object sender, EventArgs e)
        {
            await OnCancel();
        }

        async void ButtonDone_Clicked(object sender, EventArgs e)
        { 
            await OnDone();
        }

        async Task OnCancel()
        {
            // The IsBusy guard ignores a second accept or cancel while one is running, so the
            // popup is not popped twice.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                await PopupNavigation.Instance.PopAsync(true);
                // "canceled" is sent only after the pop completes; if the pop throws, the message
                // is skipped and the error is shown instead.
                MessagingCenter.Send<Page>(this, "canceled");
            }
            catch (Exception ex)
            {                
                Application.Current.Messages.Error(ex, null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnDone()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // When rows are locked, the page shows a notice and returns; the finally block
                // still clears IsBusy, and the popup stays open.
                if(!docRowViewModel.DocView.Doc.CanModifyRows)
                {
                    Application.Current.Messages.Info("Documento bloccato, impossibile aggiungere o modificare una riga", null);
                    return;
                }
                else if (!docRowViewModel.HasErrors)
                {
                    // A row already in the cart is replaced at the position of the row originally
                    // passed in.
                    if (docRowViewModel.InShoppingCart)
                    {
                        int rowIndex = docRowViewModel.DocView.Doc.Rows.IndexOf(selectedDocRig);
                        docRowViewModel.DocView.UpdateRow(docRowViewModel.DocRig, rowIndex);
                    }
                    else
                    {
                        // Otherwise the row is appended to the document as a new row.
                        docRowViewModel.DocView.AddRow(docRowViewModel.DocRig);
                    }
                   
                    await PopupNavigation.Instance.PopAsync(true);
                    MessagingCenter.Send<Page>(this, "accepted");                    
                }
            }
            catch (Exception ex)
            {                
                Application.Current.Messages.Error(ex, null);
            }
            finally
            {
                IsBusy = false;
            }
        }

        void ButtonGenerale_Clicked(object sender, EventArgs e)
        {
            // Setting SelectedIndex is what drives the tab styling and title logic in
            // CarouselView_PropertyChanged when that handler is attached.
            carouselView.SelectedIndex = 0;
        }

        void ButtonLotti_Clicked(object sender, EventArgs e)
        {
            // Index 1 exists only when InitDetailViews added the details page.
            carouselView.SelectedIndex = 1;
        }

        void ButtonRowMove_Clicked(object sender, EventArgs e)
        {
        }
    }
}
