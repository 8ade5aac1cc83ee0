/*
 * Drives a page that lists calls filtered by a date range, a status and an optional customer, and
 * offers print, new, edit and delete actions on the selected call. The page view model owns a
 * filter view model and listens to its property changes. It reloads the list from
 * ChiamateRepository whenever a date, customer or status filter changes. Replacing the Chiamate
 * collection clears the selection, and a selection change re-raises HasSelectedItem and CanDelete.
 * The constructor sets the filter defaults before subscribing and then loads once, so the defaults
 * do not each trigger a reload.
 */
using One.Forms.Commands;
using One.Forms.ViewModels;
using One.ViewModels;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Messaging;
using BriraRa.Repositories;
using Plugin.Clipboard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LorleTec.Core;
using LorleTec.Core.Data;
using LorleTec.Core.Utils;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels {
  public class ChiamataBrowserPageViewModel : ViewModel {

    private INavigation navigation;
    private ChiamataViewModel selectedItem;
    private bool showToolbarButtons;
    private ObservableCollection<ChiamataViewModel> chiamate = new ObservableCollection<ChiamataViewModel>();

    #region Properties

    public ChiamataBrowserFilterViewModel ChiamataBrowserFilterViewModel { get; private set; }

    public ObservableCollection<ChiamataViewModel> Chiamate {
      get { return chiamate; }
      private set {
        this.SetAndNotifyIfChanged(ref chiamate, value);
      }
    }

    public bool ShowToolbarButtons {
      get { return showToolbarButtons; }
      private set {
        this.SetAndNotifyIfChanged(ref showToolbarButtons, value);
      }
    }

    public bool IsEmpty {
      // A null collection gives false here, not true, because null compared with 0 is false.
      get { return Chiamate?.Count() == 0; }
    }

    public bool IsAnagVisible {
      // True only when the filter's Anag is non-null and reports it does not exist, as with
      // Anag.Empty after a reset; UpdateChiamate passes this value to each ChiamataViewModel.
      get { return ChiamataBrowserFilterViewModel.Anag?.Exists == false; }
    }

    #endregion
    #region Selected Chiamata

    public bool HasSelectedItem {
      // False when nothing is selected, when the selection has no Chiamata, or when the call does
      // not exist.
      get { return SelectedItem?.Chiamata?.Exists ?? false; }
    }

    public ChiamataViewModel SelectedItem {
      get { return selectedItem; }
      set {
        this.SetAndNotifyIfChanged(ref selectedItem, value);
      }
    }

    public bool CanDelete {
      // Also true when nothing is selected, since a null status is not Chiusa.
      get { return SelectedItem?.Chiamata?.Stato != (byte)BriraRa.Constants.StatiChiamata.Chiusa; }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Delegates with no fixed customer, so the customer filter stays changeable.
    /// </summary>
    public ChiamataBrowserPageViewModel(INavigation navigation, bool showToolbarButtons) : this(navigation, showToolbarButtons, null) {
      
    }

    public ChiamataBrowserPageViewModel(INavigation navigation, bool showToolbarButtons, Anag filterAnag) {
      
      this.navigation = navigation;
      ShowToolbarButtons = showToolbarButtons;

      //filtri
      ChiamataBrowserFilterViewModel = new ChiamataBrowserFilterViewModel(navigation);

      // toolbar
      if (showToolbarButtons) {
        // Print and New are created only when toolbar buttons are shown and otherwise stay null;
        // Print reads the linked document only when it exists, else passes a null document.
        PrintCommand = new Command(async () => {
          Documento doc = null;
          if (selectedItem.Chiamata.Doc.Exists) {
            doc = new DocumentiRepository(Application.Current.One).Read(SelectedItem.Chiamata.Doc.Key);
          }
          await ChiamataUtils.Print(navigation, selectedItem.Chiamata, doc);
        });
        NewCommand = new Command(async () => {
          // Passes the fixed customer's key when one was given, otherwise null.
          var createChiamata = new ChiamataNewCommand(navigation, this, filterAnag?.Key);
          if(createChiamata.CanExecute(null)) {
            await createChiamata.Execute(null);
          }
        });
      }
      EditCommand = new Command(async () => {
        var editChiamata = new ChiamataEditCommand(navigation);
        // A selection without a Chiamata yields a null key rather than an exception.
        var editParameter = new ChiamataEditCommandParameter(this, SelectedItem.Chiamata?.Key);
        if (editChiamata.CanExecute(editParameter)) {
          await editChiamata.Execute(editParameter);
        }
      });
      DeleteCommand = new Command(async () => {
        // verifica se il documento associato è effettivamente esistente
        var choices = new List<string>();
        var selected = "";
        // With a linked document the user first chooses between deleting only the call or the call
        // together with its document.
        var hasDocument = this.selectedItem.Chiamata.Doc?.Exists == true;
        if(hasDocument) {
          choices.Add("Elimina solo chiamata");
          choices.Add("Elimina chiamata e documento");
          selected = await App.CurrentPage.DisplayActionSheet("", "Annulla", null, choices.ToArray());
        }
        // Stops when the action sheet was shown and the answer matches neither choice, for example
        // "Annulla" or an empty result; without a document this check is skipped.
        if (hasDocument && (string.IsNullOrEmpty(selected) || (selected != choices[0] && selected != choices[1]))) {
          return;
        }
        try {
          var delete = await Application.Current.Messages.Query(hasDocument
            ? "Eliminare definitivamente la chiamata ed il documento?"
            : "Eliminare definitivamente la chiamata?", "No", "Elimina");
          // Deletion runs when Query returns false; the document, if chosen, is removed before the
          // call, and each removal sends its own message.
          if (!delete) {
            if (hasDocument && selected == choices[1]) {
              new DocumentiRepository(Application.Current.One).Delete(selectedItem.Chiamata.Doc.Key);
              MessagingCenter.Send(Application.Current, new DocumentDeletedMessage());
            }
            new ChiamateRepository(Application.Current.One).Delete(selectedItem.Chiamata);
            MessagingCenter.Send(Application.Current, new ChiamataDeletedMessage());
            // The reload replaces the bound collection, so it runs on the main thread.
            await Device.InvokeOnMainThreadAsync(() => {
              UpdateChiamate();
            });
          }
        } catch (Exception ex) {
          // Any failure during confirmation or deletion is reported through Messages.Error instead
          // of propagating.
          Application.Current.Messages.Error(ex);
        }
      });

      // A given customer locks the customer filter; the default window is one month ending now,
      // e.g. opened on 15 March it covers 15 February to 15 March.
      ChiamataBrowserFilterViewModel.CanChangeAnag = filterAnag == null;
      if (filterAnag != null) {
        ChiamataBrowserFilterViewModel.Anag = filterAnag;
      }
      ChiamataBrowserFilterViewModel.DaData = DateTime.Now.AddMonths(-1);
      ChiamataBrowserFilterViewModel.AData = DateTime.Now;

      // monitor change
      ChiamataBrowserFilterViewModel.PropertyChanged += SearchFilters_PropertyChanged;
      UpdateChiamate();
    }

    #endregion

    #region Property Changed

    protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
      base.OnPropertyChanged(e);
      // Setting SelectedItem to null raises its own change, which in turn refreshes
      // HasSelectedItem and CanDelete below.
      if (e.PropertyName == nameof(Chiamate)) {
        NotifyPropertyChanged(() => IsEmpty);
        // azzera se è selezionato un elemento
        SelectedItem = null;
      }
      if (e.PropertyName == nameof(SelectedItem)) {
        NotifyPropertyChanged(() => HasSelectedItem);
        NotifyPropertyChanged(() => CanDelete);
      }
    }

    /// <summary>
    /// Only the four filter properties reload the list, but the title is rebuilt on every filter
    /// property change, including IsResetAnagVisible notifications.
    /// </summary>
    private void SearchFilters_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == nameof(ChiamataBrowserFilterViewModel.DaData)
        || e.PropertyName == nameof(ChiamataBrowserFilterViewModel.AData)
        || e.PropertyName == nameof(ChiamataBrowserFilterViewModel.Anag)
        || e.PropertyName == nameof(ChiamataBrowserFilterViewModel.SelectedStatoChiamata)) {
        UpdateChiamate();
      }
      var title = $"Chiamate effettuate dal {ChiamataBrowserFilterViewModel.DaData.ToShortDateString()} al {ChiamataBrowserFilterViewModel.AData.ToShortDateString()}";
      if (ChiamataBrowserFilterViewModel.CanChangeAnag) {
        // The customer part is added only when the customer filter can be changed.
        title += $" - Cliente: {ChiamataBrowserFilterViewModel.Anag.RagSoc} ({ChiamataBrowserFilterViewModel.Anag.Key.Cod})";
      }
      Title = title;
    }

    #endregion
    #region Update Chiamate

    private void UpdateChiamate() {
      NotifyPropertyChanged(() => IsAnagVisible);
      // The leading "Tutte le chiamate" entry has a null Value; when that converts to an empty
      // string, stato is null and GetAll receives no status filter.
      var statoValue = Conversions.ToString(ChiamataBrowserFilterViewModel.SelectedStatoChiamata?.Value);
      byte? stato = string.IsNullOrEmpty(statoValue) ? (byte?)null : Conversions.ToByte(statoValue);
      // A new collection is built on each reload instead of changing the existing one, so the
      // Chiamate change notification fires and clears the selection.
      Chiamate = new ObservableCollection<ChiamataViewModel>(
        new ChiamateRepository(Application.Current.One).GetAll(ChiamataBrowserFilterViewModel.DaData,
        ChiamataBrowserFilterViewModel.AData, stato, ChiamataBrowserFilterViewModel.Anag?.Key)
        .Select(chiamata => {
          return new ChiamataViewModel(chiamata, IsAnagVisible);
        }).ToList());
    }

    /// <summary>
    /// Lets code outside the class force a reload with the current filters.
    /// </summary>
    internal void RefreshView() {
      UpdateChiamate();
    }

#endregion

#region Commands

    public ICommand NewCommand { get; private set; }

    public ICommand EditCommand { get; private set; }

    public ICommand PrintCommand { get; private set; }

    public ICommand DeleteCommand { get; private set; }

    #endregion
  }

  public class ChiamataBrowserFilterViewModel : ViewModel {

    private Anag anag = Anag.Empty;
    /// <summary>
    /// Both dates start at SqlDateMin until the page view model sets its own defaults.
    /// </summary>
    private DateTime daData = SqlLiterals.SqlDateMin;
    private DateTime aData = SqlLiterals.SqlDateMin;
    private LookupItem selectedStatoChiamata;

    public Anag Anag {
      get { return anag; }
      set {
        this.SetAndNotifyIfChanged(ref anag, value);
      }
    }

    public DateTime DaData {
      get { return daData; }
      set {
        this.SetAndNotifyIfChanged(ref daData, value);
      }
    }

    public DateTime AData {
      get { return aData; }
      set {
        this.SetAndNotifyIfChanged(ref aData, value);
      }
    }

    public List<LookupItem> StatiChiamata { get; private set; }

    public LookupItem SelectedStatoChiamata {
      get { return selectedStatoChiamata; }
      set {
        this.SetAndNotifyIfChanged(ref selectedStatoChiamata, value);
      }
    }

    public ChiamataBrowserFilterViewModel(INavigation navigation) {

      // Status choices come from the enum, with a null-valued "all" entry inserted first and
      // selected by default.
      StatiChiamata = LookupItem.NewListFromEnum<byte>(typeof(StatiChiamata))
        .Cast<LookupItem>().ToList();
      StatiChiamata.Insert(0, new LookupItem(null, "Tutte le chiamate"));
      SelectedStatoChiamata = StatiChiamata[0];

      // commands
      ChangeAnagCommand = new SearchAnagCommand(navigation, Application.Current.One, new Command<SearchListViewModel>((viewModel) => {
        Anag = (Anag)viewModel.SelectedItem;
      }), Anag);
      // Reset assigns Anag.Empty rather than null, so Anag stays non-null after a reset.
      ResetAnagCommand = new DelegateCommand<object>((command, args) => {
        Anag = Anag.Empty;
      });
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
      base.OnPropertyChanged(e);
      if (e.PropertyName == nameof(Anag)) {
        NotifyPropertyChanged(() => IsResetAnagVisible);
      }
    }

    public bool CanChangeAnag { get; set; }
    /// <summary>
    /// Visible whenever the code is not 0; also true when Anag or its Key is null, since null
    /// differs from 0.
    /// </summary>
    public bool IsResetAnagVisible => Anag?.Key?.Cod != 0;

    #region Commands

    public ICommand ChangeAnagCommand { get; private set; }
    public ICommand ResetAnagCommand { get; private set; }

    #endregion
  }
}
