/*
 * Event handlers behind the row-editing view. When one of six Sco entries loses focus, its text is
 * reformatted from the model value. Label taps play a short fade, then copy a value into
 * DocRig.Prz, open a popup page, or raise an event for the container. Almost every handler reads
 * docRowViewModel and its DocRig directly, so these must be set before the user interacts. The
 * async void handlers catch their own exceptions and pass them to
 * Application.Current.Messages.Error, because no caller awaits them.
 */
using One.Core.Interaction;
using BriraRa.Core;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    public partial class RowEditDataView : ContentView, IFocusable
    {
        /// <summary>
        /// One handler serves all six Sco entries, and sender tells it which one. The text is
        /// rebuilt from the model value, not from what was typed. A sender matching none of the six
        /// changes nothing.
        /// </summary>
        private void OnEntryScoUnfocused(object sender, FocusEventArgs e)
        {
            /* Imposto il giusto formato se la percentuale ha decimali */
            if (sender == this.entrySco1)
            {
                // A remainder of 0 from % 1 means a whole number, which keeps the base format: a
                // Sco1 of 10 uses DiscountDisplayFormat alone. A Sco1 of 12.5 gets ".##" appended,
                // which allows up to two optional decimal digits. Both use the current UI
                // culture's separator.
                if ((docRowViewModel.DocRig.Sco1 % 1) == 0)
                {
                    this.entrySco1.Text = docRowViewModel.DocRig.Sco1.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
                    return;
                }
                this.entrySco1.Text = docRowViewModel.DocRig.Sco1.ToString(Application.Current.DiscountDisplayFormat + ".##", CultureInfo.CurrentUICulture);
            }
            else if (sender == this.entrySco2)
            {
                // Sco2 to Sco6 follow the same whole-number rule against their own entries.
                if ((docRowViewModel.DocRig.Sco2 % 1) == 0)
                {
                    this.entrySco2.Text = docRowViewModel.DocRig.Sco2.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
                    return;
                }
                this.entrySco2.Text = docRowViewModel.DocRig.Sco2.ToString(Application.Current.DiscountDisplayFormat + ".##", CultureInfo.CurrentUICulture);
            }
            else if (sender == this.entrySco3)
            {
                if ((docRowViewModel.DocRig.Sco3 % 1) == 0)
                {
                    this.entrySco3.Text = docRowViewModel.DocRig.Sco3.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
                    return;
                }
                this.entrySco3.Text = docRowViewModel.DocRig.Sco3.ToString(Application.Current.DiscountDisplayFormat + ".##", CultureInfo.CurrentUICulture);
            }
            else if (sender == this.entrySco4)
            {
                if ((docRowViewModel.DocRig.Sco4 % 1) == 0)
                {
                    this.entrySco4.Text = docRowViewModel.DocRig.Sco4.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
                    return;
                }
                this.entrySco4.Text = docRowViewModel.DocRig.Sco4.ToString(Application.Current.DiscountDisplayFormat + ".##", CultureInfo.CurrentUICulture);
            }
            else if (sender == this.entrySco5)
            {
                if ((docRowViewModel.DocRig.Sco5 % 1) == 0)
                {
                    this.entrySco5.Text = docRowViewModel.DocRig.Sco5.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
                    return;
                }
                this.entrySco5.Text = docRowViewModel.DocRig.Sco5.ToString(Application.Current.DiscountDisplayFormat + ".##", CultureInfo.CurrentUICulture);
            }
            else if (sender == this.entrySco6)
            {
                if ((docRowViewModel.DocRig.Sco6 % 1) == 0)
                {
                    this.entrySco6.Text = docRowViewModel.DocRig.Sco6.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
                    return;
                }
                this.entrySco6.Text = docRowViewModel.DocRig.Sco6.ToString(Application.Current.DiscountDisplayFormat + ".##", CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Opens the listini info popup for the row's Articolo and the document's Anag, with the
        /// view model passed in. A failure while building or pushing the popup is reported, not
        /// thrown.
        /// </summary>
        private async void LabelPrz_Tapped()
        {
            try
            {
                var popup = new ProductListiniInfoPopupPage(docRowViewModel, docRowViewModel.DocRig.Articolo, docRowViewModel.DocView.Doc.Anag);
                await PopupNavigation.Instance.PushAsync(popup);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private void LabelCodUm_Tapped()
        {
            // The UM tap is only forwarded: the containing view decides what happens. With no
            // subscriber it does nothing.
            UMTapped?.Invoke(this, EventArgs.Empty);
        }

        private async void datePickerDataCons_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Tap feedback: fade out over 150 ms, hold 100 ms, then fade back in. The calendar
                // opens about 400 ms after the tap. A sender that is not a VisualElement skips the
                // animation.
                if (sender is VisualElement visualElement)
                {
                    await visualElement.FadeTo(0, 150);
                    await Task.Delay(100);
                    await visualElement.FadeTo(1, 150);
                }
                // The calendar is seeded with the current DataCons.
                PopupCalendarPage popupCalendarPage = new PopupCalendarPage(docRowViewModel.DocRig.DataCons);
                // This callback runs after the handler has returned, so the outer try does not
                // cover it and it needs its own catch.
                popupCalendarPage.DateSelected += (s, dea) =>
                {
                    try
                    {
                        // A year before 2000 is rejected with an info message, and DataCons stays
                        // unchanged.
                        if (dea.NewDate.Year < 2000) Application.Current.Messages.Info("La data selezionata non è valida");
                        else
                        {
                            docRowViewModel.DocRig.DataCons = dea.NewDate;
                            // The label is written directly with a two-digit day, two-digit month
                            // and two-digit year, using "/" separators.
                            labelDataConsValue.Text = docRowViewModel.DocRig.DataCons.ToString("dd/MM/yy");
                        }
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Messages.Error(ex);
                    }
                };
                await PopupNavigation.Instance.PushAsync(popupCalendarPage);
            }
            catch (Exception exception)
            {
                Application.Current.Messages.Error(exception);
            }
        }

        private async void LabelUltVen_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is VisualElement visualElement)
                {
                    await visualElement.FadeTo(0, 150);
                    await Task.Delay(100);
                    await visualElement.FadeTo(1, 150);
                }

                // A PrzNetto of 0 counts as no value, so a zero never overwrites the row's Prz.
                // Focus then moves to entryPrezzo.
                if (docRowViewModel.ArticoloUltVen.PrzNetto != 0)
                {
                    docRowViewModel.DocRig.Prz = docRowViewModel.ArticoloUltVen.PrzNetto;
                    entryPrezzo.Focus();
                }
            }
            catch (Exception exception)
            {
                Application.Current.Messages.Error(exception);
            }
        }

        private async void LabelUltVenPrz_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is VisualElement visualElement)
                {
                    await visualElement.FadeTo(0, 150);
                    await Task.Delay(100);
                    await visualElement.FadeTo(1, 150);
                }
                // Same rule as the PrzNetto tap, but this copies ArticoloUltVen.Prz instead.
                if (docRowViewModel.ArticoloUltVen.Prz != 0)
                {
                    docRowViewModel.DocRig.Prz = docRowViewModel.ArticoloUltVen.Prz;
                    entryPrezzo.Focus();
                }
            }
            catch (Exception exception)
            {
                Application.Current.Messages.Error(exception);
            }
        }

        private async void LabelPrzBase_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is VisualElement visualElement)
                {
                    await visualElement.FadeTo(0, 150);
                    await Task.Delay(100);
                    await visualElement.FadeTo(1, 150);
                }
                // Here the source is ListinoMin.PrzNetto, again skipped when it is 0.
                if (docRowViewModel.ListinoMin.PrzNetto != 0)
                {
                    docRowViewModel.DocRig.Prz = docRowViewModel.ListinoMin.PrzNetto;
                    entryPrezzo.Focus();
                }
            }
            catch (Exception exception)
            {
                Application.Current.Messages.Error(exception);
            }
        }

        private async void LabelDisp_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is VisualElement visualElement)
                {
                    await visualElement.FadeTo(0, 150);
                    await Task.Delay(100);
                    await visualElement.FadeTo(1, 150);
                }
                // Without an Articolo no popup opens. AnaTipo may be passed as null. AnaCod falls
                // back to its type's default through GetValueOrDefault when any link up to Doc is
                // missing.
                if (docRowViewModel?.DocRig?.Articolo != null)
                {
                    var popup = new ProductWarehouseInfoPopupPage(docRowViewModel?.DocRig?.Articolo, 
                        docRowViewModel?.DocView?.Doc?.AnaTipo, 
                        (docRowViewModel?.DocView?.Doc?.AnaCod).GetValueOrDefault()
                        );
                    await  PopupNavigation.Instance.PushAsync(popup);
                }
            }
            catch (Exception exception)
            {
                Application.Current.Messages.Error(exception);
            }
        }

        private void OnEntryAccepted(object sender, EventArgs e)
        {
            // Re-raised with this view as the sender, so subscribers never see which inner control
            // fired.
            EntryAccepted?.Invoke(this, EventArgs.Empty);
        }

        private void OnEntryCanceled(object sender, EventArgs e)
        {
            // Same forwarding as EntryAccepted, for cancellation.
            EntryCanceled?.Invoke(this, EventArgs.Empty);
        }

        private void OnEntryDesChanged(object sender, EventArgs args)
        {
            // Validation runs first, so the HasErrors and ErrorMessage notifications that follow
            // make bindings read the updated values. It repeats on every change to Des.
            docRowViewModel.ValidateData();
            docRowViewModel.NotifyPropertyChanged("HasErrors");
            docRowViewModel.NotifyPropertyChanged("ErrorMessage");
        }

        #region IFocusable

        /// <summary>
        /// The context argument is unused. True is returned at once, before the queued work runs,
        /// so it does not mean focus was actually set.
        /// </summary>
        public bool Focus(string context)
        {
            Application.Current.InvokeOnMainThread(async () =>
            {
                // The Qta entries are refreshed only when a view model exists. Focus is then
                // requested 250 ms later on the main thread.
                if (docRowViewModel != null)
                    this.UpdateAllQtaEntries();
                await Task.Delay(250);
                this.entryQta.Focus();
            });
            return true;
        }

        #endregion
    }
}
