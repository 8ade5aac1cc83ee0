/*
 * Hosts the editor for one lot or serial-number detail of a document row, with a quantity entry
 * beside it. Binding the view model sets the mode: serial-number items lock the quantity at 1 and
 * drop the lot entry, while other items drop the serial entry. Focus moves between the lot and
 * quantity entries after a 250 ms pause; selection changes, Completed events and the IFocusable
 * call each trigger it. The quantity entry shows a plain edit format while focused and a display
 * format afterwards, and writes each parsed edit to DocRigDetEditViewModel.Qta.
 */
using BriraRa.Forms.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class RowEditRigDetView : ContentView, One.Core.Interaction.IFocusable
  {

    /// <summary>
    /// Set only in OnBindingContextChanged; every handler below reads it, so the view needs a
    /// binding before any event fires.
    /// </summary>
    DocumentRowEditPageViewModel viewModel;
    public RowEditRigDetView()
    {
      InitializeComponent();

      // workaround per bug ANDROID 10 - problemi con Entry in Samsung
      if (Device.RuntimePlatform == Device.Android)
      {
        var model = Xamarin.Essentials.DeviceInfo.Model ?? string.Empty;
        // Only on Android devices whose model string starts with this prefix.
        if (model.StartsWith("SM-"))
        {
          var entries = new Entry[] { entryQtaDoc };
          foreach (var e in entries)
          {
            e.Keyboard = Keyboard.Default;
          }
        }
      }

    }



    protected override void OnBindingContextChanged()
    {
      // The BindingContext must be a DocumentRowEditPageViewModel whose DocRig.Articolo is set,
      // since both are dereferenced without checks.
      viewModel = BindingContext as DocumentRowEditPageViewModel;
      viewModel.PropertyChanged += ViewModel_PropertyChanged;

      // GesMatr picks serial-number mode; it also decides which of entryLotto or entryMatr stays
      // in the grid.
      if (viewModel.DocRig.Articolo.GesMatr)
      {
        labelTipo.Text = "Matricola";
        headerTipo.Text = "Matricola";
        entryQtaDoc.IsEnabled = false;
        entryQtaDoc.Text = "1";
        grid.Children.Remove(entryLotto);
      }
      else
      {
        labelTipo.Text = "Lotto";
        headerTipo.Text = "Lotto";
        grid.Children.Remove(entryMatr);
      }

      base.OnBindingContextChanged();
    }



    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {

      if (e.PropertyName == nameof(viewModel.SelectedDocRigDet))
      {
        // A selected detail sends focus to the quantity; clearing the selection sends it back to
        // the lot entry.
        if (viewModel.SelectedDocRigDet != null)
          One.Core.Try.Execute(async () =>
          {
            await Task.Delay(250);
            entryQtaDoc.Focus();
          });
        else
          One.Core.Try.Execute(async () =>
          {
            await Task.Delay(250);
            entryLotto.Focus();

          });
      }
    }



    private void EntryQtaDoc_Completed(object sender, EventArgs e)
    {

      try
      {
        // Saving happens only when the command allows it, and only then does focus return to the
        // lot entry for the next detail.
        if (viewModel != null && viewModel.SaveDocRigDetCommand.CanExecute(null))
        {
          viewModel.SaveDocRigDetCommand.Execute(null);

          One.Core.Try.Execute(async () =>
          {
            await Task.Delay(250);
            entryLotto.Focus();

          });
        }
      }
      catch (Exception err)
      {
        Application.Current.Messages.Error(err, null);
      }
    }

    private void EntryLotto_Completed(object sender, EventArgs e)
    {
      One.Core.Try.Execute(async () =>
      {
        await Task.Delay(250);
        entryQtaDoc.Focus();
      });

    }

    /// <summary>
    /// Clearing the lot text keeps focus on the lot entry.
    /// </summary>
    private void EntryLotto_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (string.IsNullOrEmpty(e.NewTextValue))
      {
        One.Core.Try.Execute(async () =>
        {
          await Task.Delay(250);
          entryLotto.Focus();

        });
      }
    }

    /// <summary>
    /// The context argument is ignored, and the method always reports success.
    /// </summary>
    public bool Focus(string context)
    {
      Application.Current.InvokeOnMainThread(async () =>
      {
        await Task.Delay(250);
        entryLotto.Focus();
      });
      
      return true;
    }

    #region entryQta

    /// <summary>
    /// Permette la modifica della Qta mostrando il formato di editazione associato all'unità di misura
    /// </summary>
    private void EntryQta_Focused(object sender, FocusEventArgs e)
    {
      var entry = sender as Entry;
      if (entry != null)
      {
        string qtaTmp;
        var qtdDecimal = viewModel.DocRigDetEditViewModel.Qta;
        // A whole number keeps no decimals. For example, 3 becomes "3", while 12.5 leaves a
        // remainder of 0.5 and becomes "12.5".
        if (qtdDecimal % 1 == 0)
        {
          qtaTmp = qtdDecimal.ToString("#############0");
        }
        else
        {
          //non visualizzo il carattere separatore di migliaia (non previsto in edit)
          qtaTmp = qtdDecimal.ToString("#############0.0##########");
        }
        entry.Text = qtaTmp;
        //seleziona il testo
        entry.CursorPosition = 0;
        // Selecting all the text lets the next keystroke replace the old value.
        entry.SelectionLength = entry.Text?.Length ?? 0;
      }
    }

    /// <summary>
    /// Aggiorna la rappresentazione della Qta secondo il formato di visualizzazione
    /// (evita numeri mostrati secondo la rappresentazione in edit)
    /// </summary>
    private void EntryQta_Unfocused(object sender, FocusEventArgs e)
    {
      //Questo codice è necessario per recuperare il caso dell'apertura del campo con formato non valido
      //bug 1019413
      if (string.IsNullOrEmpty(((Entry)sender).Text))
      {
        //in caso di testo vuoto reimposto la default value: 1
        viewModel.DocRigDetEditViewModel.Qta = 1M;
      }

      // A field left empty returns to Qta 1 here, although it held 0 while being edited.
      UpdateEntryQtaMagText();
    }

    /// <summary>
    /// Aggiorna la Qta a ogni modifica del testo durante l'editazione
    /// </summary>
    private void EntryQta_Changed(object sender, TextChangedEventArgs e)
    {
      var entry = (sender as Entry);

      // Text set in code while the entry is unfocused, as UpdateEntryQtaMagText does, does not
      // reach Qta.
      if (entry.IsFocused)
      {
        if (string.IsNullOrEmpty(entry.Text))
        {
          //è consentito l'editing del campo, ma qta = 0 per impostazione di un default
          viewModel.DocRigDetEditViewModel.Qta = 0M;

          entryQtaDoc.Placeholder = "0";
        }
        else
        {
          // The boolean result is ignored; whatever the out value holds is written to Qta.
          BriraRa.Core.StringExtensions.SmartParseDecimal(entry.Text, Application.Current.QtyNumberOfDecimals, out decimal qtaTmp);
          viewModel.DocRigDetEditViewModel.Qta = qtaTmp;
        }
      }
    }

    private void UpdateEntryQtaMagText()
    {
      string txtQta;
      var qtdQta = viewModel.DocRigDetEditViewModel.Qta;
      // With the remainder test above, 2 uses QtyIntegerDisplayFormat and 2.25 uses
      // QtyDisplayFormat, both formatted in the current UI culture.
      if (qtdQta % 1 == 0)
      {
        //mostra con zero decimali
        txtQta = qtdQta.ToString(Application.Current.QtyIntegerDisplayFormat, System.Globalization.CultureInfo.CurrentUICulture);
      }
      else
      {
        txtQta = qtdQta.ToString(Application.Current.QtyDisplayFormat, System.Globalization.CultureInfo.CurrentUICulture);
      }
      entryQtaDoc.Text = txtQta;
    }
    #endregion

    #region entryLotto
    private void EntryLottoOrMatr_Focused(object sender, FocusEventArgs e)
    {
      var entry = sender as Entry;
      if (entry != null)
      {
        //seleziona il testo
        entry.CursorPosition = 0;
        entry.SelectionLength = entry.Text?.Length ?? 0;
      }
    }
    #endregion
  }
}
