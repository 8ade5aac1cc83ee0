/*
 * Edits a document's header on a page bound to a header view model that wraps the given document
 * view model. Two date cells each open a popup calendar. A chosen date from year 2000 on is
 * written to the document's Data or sent through ChangeDataCons, and earlier dates are refused
 * with a message. A button toggles PinHeader, and every handler reports exceptions through the
 * application's message service instead of letting them escape.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentHeaderPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and used by every handler as the route to the document.
        /// </summary>
        DocumentHeaderViewModel headerViewModel;

        public DocumentHeaderPage(DocumentViewModel docViewModel)
        {
            InitializeComponent();
            // The blocked-document cell is removed from the first table section for modifiable
            // documents, so it shows only when the document can't be changed.
            if (docViewModel.IsDocumentModifiable)
                tableView.Root[0].Remove(cellDocBlocked);
            // The one assignment makes the field and BindingContext the same instance.
            this.BindingContext = headerViewModel = new DocumentHeaderViewModel(this.Navigation, docViewModel);
        }

        /// <summary>
        /// With rows present, the change is applied only if the user confirms the query, and
        /// cancelling leaves DataCons unchanged. With no rows it is applied directly, and a null
        /// DocViewModel makes it do nothing.
        /// </summary>
        async Task ChangeDataCons(DateTime newDate)
        {
            if (headerViewModel.DocViewModel != null)
            {
                if (headerViewModel.DocViewModel.Doc.HasRows)
                {
                    if (await Application.Current.Messages.Query("Aggiorno la data di consegna su tutte le righe?", "Aggiorna data", "Annulla"))
                        headerViewModel.DocViewModel.Doc.ChangeDataCons(newDate);
                }
                else
                    headerViewModel.DocViewModel.Doc.ChangeDataCons(newDate);
            }
        }

        private async void datePickerData_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Fade out, pause and fade back in take about 400 ms before the calendar is
                // created.
                var cell = (ViewCell)sender;
                await cell.View.FadeTo(0, 150);
                await Task.Delay(100);
                await cell.View.FadeTo(1, 150);
                // The fade plays on every tap, but the calendar opens only when the edit-date
                // option is not Disabilitata.
                if (Application.Current.Options.EditDataDoc != BriraRa.Constants.EditField.Disabilitata)
                {
                    BriraRa.Forms.Views.PopupCalendarPage popupCalendar = new BriraRa.Forms.Views.PopupCalendarPage(headerViewModel.DocViewModel.Doc.Data);
                    // This writes Data directly, with no question about the rows, unlike the
                    // DataCons cell.
                    popupCalendar.DateSelected += (s, dea) =>
                    {
                        try
                        {
                            // A date such as 1999-12-31 is refused with an info message and Data
                            // keeps its value.
                            if (dea.NewDate.Year < 2000)
                                Application.Current.Messages.Info("La data selezionata non è valida", null);
                            else
                                headerViewModel.DocViewModel.Doc.Data = dea.NewDate;
                        }
                        catch (Exception ex)
                        {
                            Application.Current.Messages.Error(ex);
                        }
                    };
                    await PopupNavigation.Instance.PushAsync(popupCalendar);
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private async void datePickerDataCons_Tapped(object sender, EventArgs e)
        {
            try
            {
                var cell = (ViewCell)sender;
                await cell.View.FadeTo(0, 150);
                await Task.Delay(100);
                await cell.View.FadeTo(1, 150);
                // Unlike the Data cell, this opens the calendar whatever the EditDataDoc option
                // says, starting from the current DataCons.
                BriraRa.Forms.Views.PopupCalendarPage popupCalendar = new BriraRa.Forms.Views.PopupCalendarPage(headerViewModel.DocViewModel.Doc.DataCons);
                popupCalendar.DateSelected += async (s, dea) =>
                {
                    try
                    {
                        if (dea.NewDate.Year < 2000)
                        {
                            Application.Current.Messages.Info("La data selezionata non è valida", null);
                            // Returning here skips ChangeDataCons, so a refused date never reaches
                            // the document or its rows.
                            return;
                        }
                        await ChangeDataCons(dea.NewDate);
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Messages.Error(ex);
                    }
                };
                await PopupNavigation.Instance.PushAsync(popupCalendar);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private void PinPageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each click inverts PinHeader, so two clicks restore the starting value.
                headerViewModel.DocViewModel.PinHeader = !headerViewModel.DocViewModel.PinHeader;
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
