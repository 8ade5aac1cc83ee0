/*
 * View model for editing one scheduled CRM activity (an Attiv). It either loads an existing record
 * by key or builds a new one with default values. It exposes commands that open modal search pages
 * to choose the contact, activity type, campaign or opportunity, plus commands to save, cancel and
 * delete. Validation runs once at construction and again on every PropertyChanged of the entity,
 * keeping HasErrors and ErrorMessage current. Every command uses CanEdit as its can-execute test.
 * Save and Delete broadcast a data-changed message through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using One.Core;
using One.Core.Data;
using One.Forms.Commands;
using One.Forms.ViewModels;
using One.ViewModels;
using BriraRa.Entities;
using BriraRa.Messaging;
using BriraRa.Repositories;
using LorleTec.Core;
using LorleTec.Foundations;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    class CrmScheduleEventEditPageViewModel : ViewModel
    {
		#region members

		INavigation navigation;
        Attiv selectedAttiv;
        private bool isReadOnly;
        bool hasErrors;
        string errorMessage = "";
        /// <summary>
        /// May be null, for example when the page is opened from a contact only; CanEdit and the
        /// delete flow both allow for that.
        /// </summary>
        CrmEventListPageBaseViewModel parentViewModel;
		
		#endregion

		#region ctor's

		public CrmScheduleEventEditPageViewModel(INavigation navigation, CrmEventListPageBaseViewModel parentViewModel, AttivKey attivKey, bool isReadOnly)
            : this(navigation, parentViewModel, attivKey, null, null, isReadOnly)
        {
        }

		public CrmScheduleEventEditPageViewModel(INavigation navigation, CrmEventListPageBaseViewModel parentViewModel, DateTime? dataPre)
            : this(navigation, parentViewModel, null, dataPre, null, false)
		{
		}

		public CrmScheduleEventEditPageViewModel(INavigation navigation, ContattoKey contattoKey)
			: this(navigation, null, null, null, contattoKey, false)
		{
		}

		public CrmScheduleEventEditPageViewModel(INavigation navigation, CrmEventListPageBaseViewModel parentViewModel, ContattoKey contattoKey)
			: this(navigation, parentViewModel, null, null, contattoKey, false)
		{
		}

		/// <summary>
		/// Every public constructor calls this one. A non-null attivKey loads the stored activity;
		/// otherwise a new unsaved one is created, using dataPre and contattoKey as its defaults
		/// when given.
		/// </summary>
		CrmScheduleEventEditPageViewModel(INavigation navigation, CrmEventListPageBaseViewModel parentViewModel, AttivKey attivKey, DateTime? dataPre, ContattoKey contattoKey, bool isReadOnly)
        {
            Title = "Attività";
            this.parentViewModel = parentViewModel;
            this.navigation = navigation;
            IsReadOnly = isReadOnly;

            if (attivKey != null)
			{
                selectedAttiv = new AttivRepository(Application.Current.One).Read(attivKey);
            }
			else
            {
                // The new key is built from the company code and the device id formatted with "N".
                // BindTo attaches the entity to the same One context that the repositories use.
                var attiv = new Attiv(AttivKey.CreateNewKey(Application.Current.One.CodAz, Application.Current.Config.DeviceId.ToString("N")));
                attiv.BindTo(Application.Current.One);
                // Without a given date, the current time is rounded down to the half hour with
                // seconds dropped: 14:47 becomes 14:30 and 14:20 becomes 14:00. Because the test
                // is strictly greater than 30, 14:30 itself becomes 14:00.
                attiv.DataPre = dataPre ?? new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute > 30 ? 30 : 0, 0);
                // A code of 0 stands for no contact when none was supplied.
                attiv.CodCont = contattoKey == null ? 0 : contattoKey.Cod;
                attiv.TempPre = 1.0m;
                attiv.CodAge = Application.Current.CurrentProfile.CodAge;
                attiv.VisMob = true;
                selectedAttiv = attiv;
            }

            // The contact list is read once when the command runs. An empty search shows that
            // cached list. Any other text runs a fresh repository query filtered by Des.Contains,
            // with the default comparison.
            ChangeCodContCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, arg) =>
            {
                try
                {
                    var initialItems = new ContattiRepository(Application.Current.One).GetAll();
                    var searchCommand = new Command<SearchCommandArgs>(args =>
                    {
                        if (string.IsNullOrEmpty(args.SearchText))
                        {
                            args.Results = initialItems;
                        }
                        else
                        {
                            args.Results = new ContattiRepository(Application.Current.One).Query().Where(item => item.Des.Contains(args.SearchText)).ToArray();
                        }
                    });
                    var acceptCommand = new Command<SearchListViewModel>(viewModel =>
                    {
                        // Accepting a result writes only the chosen contact's code into the
                        // activity. The current contact is passed to the search page as its
                        // initial selection.
                        selectedAttiv.CodCont = ((Contatto)viewModel.SelectedItem).Key.Cod;
                    });
                    var pageContent = new SearchEntityPage(
                        new SearchListViewModel(searchCommand, acceptCommand, new Binding("Des", BindingMode.Default), initialItems, selectedAttiv.Contatto)
                        {
                            Title = "Seleziona un contatto"
                        });
                    pageContent.Cancelled += (s, a) => { };
                    await navigation.PushModalAsync(new NavigationPage(pageContent));
                }
                catch (Exception exception)
                {
                    Services.Messages.Error(this, new ErrorMessage(exception));
                }
            }, null, (args) => CanEdit));

            // Same flow as the contact picker, except that text searches filter the cached list
            // with a case-insensitive comparison instead of querying again.
            ChangeCodTipoAttCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, arg) =>
            {
                try
                {
                    var initialItems = new TbTipiAttRepository(Application.Current.One).GetAll();
                    var searchCommand = new Command<SearchCommandArgs>(args =>
                    {
                        if (string.IsNullOrEmpty(args.SearchText))
                        {
                            args.Results = initialItems;
                        }
                        else
                        {
                            args.Results = initialItems.Where(item => item.Des.Contains(args.SearchText, StringComparison.InvariantCultureIgnoreCase)).ToArray();
                        }
                    });
                    var acceptCommand = new Command<SearchListViewModel>(viewModel =>
                    {
                        selectedAttiv.CodTipoAtt = ((TbTipiAtt)viewModel.SelectedItem).Key.Cod;
                    });
                    var pageContent = new SearchEntityPage(
                        new SearchListViewModel(searchCommand, acceptCommand, new Binding("Des", BindingMode.Default), initialItems, selectedAttiv.TbTipiAtt)
                        {
                            Title = "Seleziona un tipo attività"
                        });
                    pageContent.Cancelled += (s, a) => { };
                    await navigation.PushModalAsync(new NavigationPage(pageContent));
                }
                catch (Exception exception)
                {
                    Services.Messages.Error(this, new ErrorMessage(exception));
                }
            }, null, (args) => CanEdit));

            // Unlike the pickers above, an empty search reads all campaigns again from the
            // repository rather than reusing initialItems.
            ChangeCodCampCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, arg) =>
            {
                try
                {
                    var initialItems = new TbCampRepository(Application.Current.One).GetAll();
                    var searchCommand = new Command<SearchCommandArgs>(args =>
                    {
                        if (string.IsNullOrEmpty(args.SearchText))
                        {
                            args.Results = new TbCampRepository(Application.Current.One).GetAll();
                        }
                        else
                        {
                            args.Results = new TbCampRepository(Application.Current.One).Query().Where(item => item.Des.Contains(args.SearchText)).ToArray();
                        }
                    });
                    var acceptCommand = new Command<SearchListViewModel>(viewModel =>
                    {
                        selectedAttiv.CodCamp = ((TbCamp)viewModel.SelectedItem).Key.Cod;
                    });
                    var pageContent = new SearchEntityPage(
                         new SearchListViewModel(searchCommand, acceptCommand, new Binding("Des", BindingMode.Default), initialItems, selectedAttiv.TbCamp)
                         {
                             Title = "Seleziona una campagna"
                         });
                    pageContent.Cancelled += (s, a) => { };
                    await navigation.PushModalAsync(new NavigationPage(pageContent));
                }
                catch (Exception exception)
                {
                    Services.Messages.Error(this, new ErrorMessage(exception));
                }
            }, null, (args) => CanEdit));

            // Opportunity picker. Like the campaign picker, it re-reads the repository for both
            // empty and text searches.
            ChangeCodOppCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, arg) =>
            {
                try
                {
                    var initialItems = new OpportRepository(Application.Current.One).GetAll();
                    var searchCommand = new Command<SearchCommandArgs>(args =>
                    {
                        if (string.IsNullOrEmpty(args.SearchText))
                        {
                            args.Results = new OpportRepository(Application.Current.One).GetAll();
                        }
                        else
                        {
                            args.Results = new OpportRepository(Application.Current.One).Query().Where(item => item.Des.Contains(args.SearchText)).ToArray();
                        }
                    });
                    var acceptCommand = new Command<SearchListViewModel>(viewModel =>
                    {
                        selectedAttiv.CodOpp = ((Opport)viewModel.SelectedItem).Key.Cod;
                    });
                    var pageContent = new SearchEntityPage(
                         new SearchListViewModel(searchCommand, acceptCommand, new Binding("Des", BindingMode.Default), initialItems, selectedAttiv.Opport)
                         {
                             Title = "Seleziona un'opportunità"
                         });
                    pageContent.Cancelled += (s, a) => { };
                    await navigation.PushModalAsync(new NavigationPage(pageContent));
                }
                catch (Exception exception)
                {
                    Services.Messages.Error(this, new ErrorMessage(exception));
                }
            }, null, (args) => CanEdit));

            // Save validates first and closes the page only on success. Failures are reported
            // through Application.Current.Messages, while the picker commands use
            // Services.Messages.
            SaveCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, arg) =>
            {
                try
                {
                    await this.Save();
                }
                catch (Exception exception)
                {
                    Application.Current.Messages.Error(exception, null);
                }
            }, null, (args) => CanEdit));

            // Passes confirm = true, so unsaved edits lead to a question before the page closes.
            CancelCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, arg) =>
            {
                try
                {
                    await this.ClosePage(true);
                }
                catch (Exception exception)
                {
                    Application.Current.Messages.Error(exception, null);
                }
            }, null, (args) => CanEdit));

            DeleteCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(async (command, arg) =>
            {
                try
                {
                    var question = "Eliminare l'attività?";
                    // Query returns true for the "Elimina" choice, and only then does anything get
                    // deleted.
                    if (await Application.Current.Messages.Query(question, "Elimina", "No", () => { }, null))
                    {
                        // Delete runs synchronously before the page is closed and the parent list
                        // refreshed, so the refresh sees the removal.
                        this.Delete();
                        // This pops the page directly, without asking, because the record has just
                        // been removed.
                        await navigation.PopAsync();
                        if (ParentViewModel != null)
                        {
                            await ParentViewModel.RefreshView();
                        }
                    }
                }
                catch (Exception exception)
                {
                    Application.Current.Messages.Error(exception, null);
                }
            }, null, (args) => CanEdit));
            // A new activity has an empty Des, so it starts with HasErrors set and ErrorMessage
            // filled in.
            HasErrors = !Validate();
            // Removing the handler before adding it keeps this instance subscribed only once.
            selectedAttiv.PropertyChanged -= SelectedAttiv_PropertyChanged;
            selectedAttiv.PropertyChanged += SelectedAttiv_PropertyChanged;
        }

		#endregion

		#region properties

		public CrmEventListPageBaseViewModel ParentViewModel
		{
			get
			{
				return parentViewModel;
			}
		}

		public virtual bool CanEdit
		{
			get
			{
				// True when this page is not read-only and either there is no parent or the parent
				// allows editing.
				return !isReadOnly && (parentViewModel?.CanEdit ?? true);
			}
		}

		public virtual bool CanDelete
		{
			get
			{
				// Exists limits deletion to records already stored; a new, unsaved activity cannot
				// be deleted.
				return selectedAttiv.Exists && CanEdit;
			}
		}

		/// <summary>
		/// Fields that depend on the executed state are editable only when the page is editable and
		/// the activity is marked executed.
		/// </summary>
		public virtual bool CanEditEse => CanEdit && Eseguita;

		public virtual bool HasErrors
		{
			get
			{
				return hasErrors;
			}
			set
			{
				if (SetAndNotifyIfChanged(ref hasErrors, value))
				{
					return;
				}
			}
		}

		public virtual string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
			set
			{
				if (SetAndNotifyIfChanged(ref errorMessage, value))
				{
					return;
				}
			}
		}
        public string TempEse
        {
            get
            {
                // Negative values display as "0.00". Other values are formatted with two decimals
                // in the current culture, so 1.5 displays as "1.50".
                return selectedAttiv.TempEse < 0 ? "0.00" : selectedAttiv.TempEse.ToString("0.00");
            }
            set
            {
                // ToDecimal converts the entered text, and negative results are clamped to 0, so
                // "-2" stores 0.
                var result = value.ToDecimal();
                if (result < 0)
                {
                    result = 0;
                }
                selectedAttiv.TempEse = result;
            }
        }
		#endregion

		#region methods

        /// <summary>
        /// Throws a WarningException when the page is read-only, the parent forbids editing, or the
        /// record was never saved.
        /// </summary>
        internal void Delete()
        {
            if (!CanDelete)
            {
                throw new WarningException("Non si hanno privilegi a sufficienza per eliminare l'attività");
            }

            if (selectedAttiv != null)
            {
                new AttivRepository(Application.Current.One).Delete(selectedAttiv);
                // Other view models listening for this message can reload their activity data.
                MessagingCenter.Send<object>(this, (string)DataChangedMessage.AttivDataChangedMessage);
            }
        }

        void SelectedAttiv_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            HasErrors = !Validate();
        }

        /// <summary>
        /// Validation runs again before writing. The repository call runs on a background task, and
        /// Exists decides between Update and Create. Once it completes, the change message is sent
        /// and the page closes without confirmation. The method returns false and leaves the page
        /// open when validation fails.
        /// </summary>
        internal async Task<bool> Save()
        {
            HasErrors = !Validate();

            if (!HasErrors)
            {
                await Task.Run(() =>
                    {
                        var repository = new AttivRepository(Application.Current.One);
                        if (selectedAttiv.Exists)
                        {
                            repository.Update(selectedAttiv);
                        }
                        else
                        {
                            repository.Create(selectedAttiv);
                        }
                    }
                );

                MessagingCenter.Send<object>(this, (string)DataChangedMessage.AttivDataChangedMessage);

                await ClosePage(false);
            }

            return !HasErrors;
        }

        /// <summary>
        /// With confirm set and a dirty entity, the user is asked before closing. Otherwise the
        /// page pops immediately.
        /// </summary>
        public async Task ClosePage(bool confirm)
        {
            if(confirm && selectedAttiv.IsDirty)
            {
                await Application.Current.Messages.Query("Chiudere perdendo le modifiche effettuate?", "Non chiudere", "Chiudi senza salvare", null, async () =>
                {
                    // The callback passed as the last argument copies OriginalValue back onto the
                    // entity, undoing the in-memory edits, and then pops the page.
                    await Task.Run(() => selectedAttiv.OriginalValue.CopyTo(selectedAttiv, CopyMode.Selected));
                    await navigation.PopAsync();
                });
            }
            else
            {
                await navigation.PopAsync();
            }
        }

        /// <summary>
        /// Checks are made in order and only the first failure sets ErrorMessage. Des must be
        /// non-empty. DataPre must be in year 2000 or later, so a default DateTime, which has year
        /// 1, counts as an empty date.
        /// </summary>
        bool Validate()
        {
            var valid = false;
           
            if (string.IsNullOrEmpty(selectedAttiv?.Des))
            {
                ErrorMessage = "L'oggetto non può essere vuoto";
            }
            else if (selectedAttiv?.DataPre.Year < 2000)
            {
                ErrorMessage = "La data prevista non può essere vuota";
            }
            else
            {
                valid=true;
            }
                
            return valid;
        }

        /// <summary>
        /// Set only from the constructor; it feeds CanEdit and therefore every command.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get 
            { 
                return isReadOnly; 
            }
            private set
            {
                if (SetAndNotifyIfChanged(ref isReadOnly, value))
                {
                    return;
                }
            }
        }

        public virtual Attiv SelectedAttiv
        {
            get { return selectedAttiv; }
        }

        /// <summary>
        /// A Stato of 1 means executed. Any other Stato value reads as false, and setting the
        /// property writes 1 or 0.
        /// </summary>
        public virtual bool Eseguita
        {
            get
            {
                return selectedAttiv?.Stato == 1;
            }
            set
            {
                if (Eseguita != value)
                {
                    if (selectedAttiv != null)
                    {
                        selectedAttiv.Stato = (byte)(value ? 1 : 0);
                    }
                    // CanEditEse is derived from Eseguita, so bindings on it are notified as well.
                    this.NotifyPropertyChanged("Eseguita");
                    this.NotifyPropertyChanged(() => CanEditEse);
                }
            }
        }

        /// <summary>
        /// All the command properties are assigned once in the constructor and never replaced.
        /// </summary>
        public ICommand ChangeCodContCommand
        {
            get;
            private set;
        }

        public ICommand ChangeCodTipoAttCommand
        {
            get;
            private set;
        }
        
        public ICommand ChangeCodCampCommand
        {
            get;
            private set;
        }

        public ICommand ChangeCodOppCommand
        {
            get;
            private set;
        }

		public ICommand SaveCommand
		{
			get;
			private set;
		}

		public ICommand CancelCommand
		{
			get;
			private set;
		}

		public ICommand DeleteCommand
		{
			get;
			private set;
		}
		#endregion
	}
}
