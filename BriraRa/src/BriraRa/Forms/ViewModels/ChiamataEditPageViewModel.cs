/*
 * Edits one call entity (Chiamata) and keeps its fields consistent while the user works on it. The
 * constructor subscribes to the entity's PropertyChanged, so every field change goes through
 * Chiamata_PropertyChanged. That handler caps unpaid hours at total hours, clears the unpaid-hours
 * reason when unpaid hours drop to zero, and switches the status between Sospesa and Aperta from
 * paid hours unless the call is closed. It then calls Validate again, which refreshes HasErrors,
 * ErrorMessage and AnagStatus. Save validates first, then creates or updates the call through the
 * repository on the main thread, sends a messaging notice and refreshes any parent list view
 * models.
 */
using One.Core.Data;
using One.Forms.Commands;
using One.Forms.ViewModels;
using One.ViewModels;
using BriraRa.Constants;
using BriraRa.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Forms.Commands;
using LorleTec.Core.Data;
using LorleTec.Core.Utils;
using One.Core;
using One;
using LorleTec.Foundations;
using System.ComponentModel;

namespace BriraRa.Forms.ViewModels
{
    public class ChiamataEditPageViewModel : ViewModel
    {
        /// <summary>
        /// Backing field for CanChangeAnag; ChiamataPageViewModel sets it to the inverse of the
        /// linked document's Bloccato flag.
        /// </summary>
        bool canChangeAnag;
        public bool CanChangeAnag
        {
            get => canChangeAnag;
            set
            {
                SetAndNotifyIfChanged(ref canChangeAnag, value);
            }
        }

        BriraRa.Entities.Chiamata chiamata;
        public BriraRa.Entities.Chiamata Chiamata
        {
            get => chiamata;
            private set
            {
                SetAndNotifyIfChanged(ref chiamata, value);
            }
        }

        /// <summary>
        /// A null Chiamata counts as status 0. No change notification is raised for this property
        /// when Stato changes.
        /// </summary>
        public bool ChiamataChiusa
        {
            get
            {
                return (Chiamata?.Stato ?? 0) == (int)BriraRa.Constants.StatiChiamata.Chiusa;
            }
        }

        INavigation navigation;

        /// <summary>
        /// chiamata must not be null, because its PropertyChanged is subscribed right away; either
        /// parent view model may be null, and Save skips the ones that are.
        /// </summary>
        public ChiamataEditPageViewModel(INavigation navigation, BriraRa.Entities.Chiamata chiamata, CrmEventListPageBaseViewModel parentCrmEventListPageBaseViewModel, ChiamataBrowserPageViewModel parentChiamataBrowserPageViewModel)
        {
            this.navigation = navigation;
            this.Chiamata = chiamata;
            // Lists every StatiChiamata value as a LookupItem with a byte value;
            // SelectedStatoChiamata looks up the current status in this list.
            this.StatiChiamata = LorleTec.Core.Utils.LookupItem.NewListFromEnum<byte>(typeof(StatiChiamata)).Cast<LorleTec.Core.Utils.LookupItem>().ToList();
            // Read-only is decided once, from the state at construction; later status changes do
            // not update it.
            IsReadOnly = ChiamataChiusa;
            this.parentCrmEventListPageBaseViewModel = parentCrmEventListPageBaseViewModel;
            this.parentChiamataBrowserPageViewModel = parentChiamataBrowserPageViewModel;

            Chiamata.PropertyChanged += Chiamata_PropertyChanged;


            // The search callback gets the search view model and casts its SelectedItem to Anag. A
            // locked linked document blocks the change with an info message. An unlocked one asks
            // for confirmation first. Without a document the customer key is set directly. Setting
            // AnaTipo/AnaCod raises the entity events that ChiamataPageViewModel copies onto the
            // document.
            ChangeAnagCommand = new ViewModelCommandProxy(
                this,
                new SearchAnagCommand(this.navigation, Application.Current.One, new Command<SearchListViewModel>((viewModel) =>
                {
                    if (Chiamata.Doc?.Exists ?? false)
                    {
                        if (Chiamata.Doc?.Bloccato ?? false)
                        {
                            Services.Messages.Info(this, new DisplayMessage() { Message = "Operazione non consentita, il documento associato alla chiamata non è modificabile" });
                            return;
                        }

                        // The key assignment sits inside the callback passed to Query, so it
                        // happens only through that callback and not at once.
                        Application.Current.Messages.Query("La chiamata ha un documento associato. Procedendo verrà modificato anche l'intestatario del documento.", "Annulla", "Procedi", null, () =>
                        {
                            var key = ((Anag)viewModel.SelectedItem).Key;
                            Chiamata.AnaTipo = key.Tipo;
                            Chiamata.AnaCod = key.Cod;
                            if (Chiamata.Anag is null) // lo rileggo
                            { }
                        });
                    }
                    else
                    {
                        var key = ((Anag)viewModel.SelectedItem).Key;
                        Chiamata.AnaTipo = key.Tipo;
                        Chiamata.AnaCod = key.Cod;
                        if (Chiamata.Anag is null) // lo rileggo
                        { }
                    }
                })));

            // Sets the call's CodComm from the Cod of the selected Commessa key, with no check on
            // the linked document.
            ChangeCodCommCommand = new ViewModelCommandProxy(
                this,
                new SearchCommessaCommand(navigation, Application.Current.One, new Command<SearchListViewModel>((viewModel) =>
                {
                    Chiamata.CodComm = ((BriraRa.Entities.Commessa)viewModel.SelectedItem).Key.Cod;
                })));

            // Validates once at construction so HasErrors, ErrorMessage and AnagStatus reflect the
            // loaded data before any edit.
            HasErrors = !Validate();
        }

        private void Chiamata_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OreTotali" || e.PropertyName == "OreNonPag")
            {
                // Caps unpaid hours at total hours, e.g. total 3 and unpaid 5 sets unpaid to 3.
                if (Chiamata.OreNonPag > Chiamata.OreTotali)
                {
                    Chiamata.OreNonPag = Chiamata.OreTotali;
                }
                else
                {
                    base.NotifyPropertyChanged(() => ShowMotivoOreNonPag);

                    // Zero unpaid hours need no reason, so any earlier reason text is cleared.
                    if (Chiamata.OreNonPag == 0)
                        Chiamata.MotivoOreNonPag = "";
                }
            }
            else if (e.PropertyName == "OrePag")
            {
                // A closed call keeps its status. Otherwise, e.g. OrePag 2 gives Sospesa and
                // OrePag 0 gives Aperta.
                if (Chiamata.Stato != (byte)BriraRa.Constants.StatiChiamata.Chiusa)
                {
                    Chiamata.Stato = (byte)(Chiamata.OrePag > 0 ? BriraRa.Constants.StatiChiamata.Sospesa : BriraRa.Constants.StatiChiamata.Aperta);
                    base.NotifyPropertyChanged(() => SelectedStatoChiamata);
                }
            }

            // Runs after every entity property change, whichever branch ran.
            HasErrors = !Validate();
        }


        public virtual bool CanDelete => Chiamata.Exists;

        public virtual bool CanEdit => !isReadOnly;
        /// <summary>
        /// True only when the call has a date later than SqlDateMin; a null Chiamata gives
        /// DateTime.MinValue and so false.
        /// </summary>
        public virtual bool CanSign => (Chiamata?.Data ?? DateTime.MinValue) > SqlLiterals.SqlDateMin;

        bool hasErrors;
        public virtual bool HasErrors
        {
            get => this.hasErrors;
            set => this.SetAndNotifyIfChanged(ref this.hasErrors, value);
        }
        string errorMessage = "";
        public virtual string ErrorMessage
        {
            get => this.errorMessage;
            set => this.SetAndNotifyIfChanged(ref this.errorMessage, value);
        }

        bool isReadOnly;
        public virtual bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                SetAndNotifyIfChanged(ref isReadOnly, value);
            }
        }

        /// <summary>
        /// Annulla le modifiche.
        /// </summary>
        internal async Task CancelEdit()
        {
            await Task.Run(() =>
            {
                // Copies the saved original values back onto the same entity instance, keeping its
                // identity, skipping blob and image properties and building new instances for
                // sub-entity collections.
                this.Chiamata.OriginalValue.CopyTo(this.Chiamata, CopyMode.CreateNewInstancesForSubEntitiesCollections | CopyMode.DoNotCopyIdentity | CopyMode.DoNotCopyBlobAndImageProperties);
            });
        }

        /// <summary>
        /// Elimina l'attività.
        /// </summary>
        internal void Delete()
        {
            // Deletion is allowed only for a call that already exists in storage; otherwise a
            // WarningException reaches the caller.
            if (!CanDelete) throw new One.Core.WarningException("Non si hanno privilegi a sufficienza per eliminare l'attività");
            if (Chiamata is not null)
            {
                var repos = new ChiamateRepository(Application.Current.One);
                repos.Delete(Chiamata);
            }
        }

        /// <summary>
        /// Salva i dati.
        /// </summary>
        internal async Task<bool> Save()
        {
            HasErrors = !Validate();
            if (!HasErrors)
            {
                await Task.Run(async () =>
               {
                   // The repository write is sent to the main thread and awaited, so the return
                   // value is given only after the write has finished.
                   await Device.InvokeOnMainThreadAsync(async () =>
                  {
                      var repos = new ChiamateRepository(Application.Current.One);
                      // Exists decides between update and create, and each path sends its own
                      // message so listeners can tell the two apart.
                      if (Chiamata.Exists)
                      {
                          repos.Update(Chiamata);
                          MessagingCenter.Send<Application>(Application.Current, (new ChiamataUpdatedMessage()));
                      }
                      else
                      {
                          repos.Create(Chiamata);
                          MessagingCenter.Send<Application>(Application.Current, (new ChiamataCreatedMessage()));
                      }

                      // The parents are refreshed only after the repository write, so they reload
                      // the saved data.
                      if (parentCrmEventListPageBaseViewModel != null)
                      {
                          await parentCrmEventListPageBaseViewModel.RefreshView();
                      }
                      if (parentChiamataBrowserPageViewModel != null)
                      {
                          parentChiamataBrowserPageViewModel.RefreshView();
                      }
                  });
               });
            }
            // False means validation failed. A repository exception is not caught here; it
            // propagates through the awaited tasks to the caller.
            return !HasErrors;

        }

        CrmEventListPageBaseViewModel parentCrmEventListPageBaseViewModel;
        ChiamataBrowserPageViewModel parentChiamataBrowserPageViewModel;

        /// <summary>
        /// Checks the rules in a fixed order and keeps only the first failing message: customer
        /// code 0, date before year 2000, unpaid hours above total hours, then unpaid hours without
        /// a reason.
        /// </summary>
        bool Validate()
        {
            var valid = false;

            if (Chiamata.AnaCod == 0)
                ErrorMessage = "Il cliente non può essere vuoto";
            else if (Chiamata.Data.Year < 2000)
                ErrorMessage = "La data di inizio non può essere vuota";
            else if (Chiamata.OreNonPag > Chiamata.OreTotali)
                ErrorMessage = "Le ore non a pagamento non possono essere maggiori di quelle totali";
            else if (Chiamata.OreNonPag > 0 && string.IsNullOrEmpty(Chiamata.MotivoOreNonPag))
                ErrorMessage = "Inserire la motivazione per le ore non a pagamento";
            else
                valid = true;


            // AnagStatus is recomputed even when validation fails, with one customer issue message
            // per line.
            AnagStatus = string.Join(Environment.NewLine, Chiamata.GetValidationIssuesCliente()?.Select(vIssue => vIssue.Message));


            return valid;
        }

        public ICommand ChangeAnagCommand { get; private set; }
        public ICommand ChangeCodCommCommand { get; private set; }
        /// <summary>
        /// HasIssues depends on AnagStatus, so it is notified whenever AnagStatus changes.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName == nameof(AnagStatus))
                NotifyPropertyChanged(() => HasIssues);
        }

        /// <summary>
        /// False when Chiamata is null, because the lifted comparison with null gives false.
        /// </summary>
        public bool ShowMotivoOreNonPag => Chiamata?.OreNonPag > 0;

        public bool HasIssues => !string.IsNullOrEmpty(AnagStatus);

        string anagStatus = "";
        public string AnagStatus
        {
            get => anagStatus;
            private set => SetAndNotifyIfChanged(ref anagStatus, value);
        }

        public List<LookupItem> StatiChiamata { get; private set; }

        /// <summary>
        /// The getter finds the item whose Value equals the current Stato. The setter converts the
        /// item's Id through a string to a byte, and it writes and notifies only when the status
        /// actually changes.
        /// </summary>
        public LookupItem SelectedStatoChiamata
        {
            get
            {
                return StatiChiamata.FirstOrDefault(x => x.Value.Equals(Chiamata.Stato));
            }
            set
            {
                var v = LorleTec.Core.Conversions.ToByte(LorleTec.Core.Conversions.ToString(value?.Id));
                if (Chiamata.Stato != v)
                {
                    Chiamata.Stato = v;
                    NotifyPropertyChanged("SelectedStatoChiamata");
                }
            }
        }

        /// <summary>
        /// Opens the signature page modally, inside a NavigationPage. On Windows its bar is
        /// recoloured. Any failure is shown through Messages.Error instead of being thrown.
        /// </summary>
        public async Task AcqureSignature()
        {
            try
            {
                var navPage = new NavigationPage(new AcquireSignaturePage(new AcquireSignatureChiamPageViewModel(this.navigation, this.Chiamata)));

                if (Application.Current.IsWindows)
                {
                    navPage.BarTextColor = Color.White;
                    navPage.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                }

                await navigation.PushModalAsync(navPage);
            }
            catch (Exception e)
            {
                Application.Current.Messages.Error(e);
            }
        }
    }
}
