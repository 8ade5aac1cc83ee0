/*
 * Holds the filter choices for a statistics report and turns them into query clauses. Each key
 * setter raises a property change, OnPropertyChanged passes it to UpdateDependencyProperties, and
 * that method reads the matching record through a repository built on Application.Current.One,
 * then refreshes the reset-button flags. The Change commands open search pages and write the
 * chosen key back through the same setters, while the Reset commands assign Empty; both routes
 * therefore end in the same reload. The CanFilter switches only clear their key or reset the
 * dates. SetFilters is called separately to copy whatever keys and dates are currently set into a
 * SearchStat.
 */
using One.Forms.Commands;
using One.Forms.ViewModels;
using BriraRa.Entities;
using BriraRa.Searches;
using System.Windows.Input;
using LorleTec.Core.Data;
using LorleTec.Foundations;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// Report filters. Changing a key reloads its record and updates the reset-button visibility;
    /// only filters with a value are added to the query.
    /// </summary>
    public class ReportOptions : ObservableObject
    {
        /// <summary>
        /// Empty marks "no filter"; SetFilters and IsResetAnagKeyVisible treat a Cod of 0 as unset.
        /// </summary>
        private AnagKey anagKey = AnagKey.Empty;

        /// <summary>
        /// Filled by UpdateDependencyProperties whenever AnagKey changes; assigning Anag directly
        /// does not change the key or the filters.
        /// </summary>
        private Anag anag;

        /// <summary>
        /// Every AnagKey change resets this to Empty, so a destination picked for one Anag is
        /// dropped when another Anag is chosen.
        /// </summary>
        private AnagDestKey anagDestKey = AnagDestKey.Empty;

        private AnagDest anagDest;

        public AnagKey AnagKey
        {
            get
            {
                return anagKey;
            }
            set
            {
                // The reload in UpdateDependencyProperties runs only when SetAndNotifyIfChanged
                // raises a notification.
                SetAndNotifyIfChanged(ref anagKey, value);
            }
        }

        public Anag Anag
        {
            get
            {
                return anag;
            }
            set
            {
                SetAndNotifyIfChanged(ref anag, value);
            }
        }

        public AnagDestKey AnagDestKey
        {
            get
            {
                return anagDestKey;
            }
            set
            {
                SetAndNotifyIfChanged(ref anagDestKey, value);
            }
        }

        public AnagDest AnagDest
        {
            get
            {
                return anagDest;
            }
            set
            {
                SetAndNotifyIfChanged(ref anagDest, value);
            }
        }

        /// <summary>
        /// The three grouping slots are independent; the number matches the level passed to
        /// SearchTbRaggrCommand and the Articoli.CodRagr column used in SetFilters.
        /// </summary>
        private TbRaggrKey tbRaggrKey1 = TbRaggrKey.Empty;

        private TbRaggr tbRaggr1;

        private TbRaggrKey tbRaggrKey2 = TbRaggrKey.Empty;

        private TbRaggr tbRaggr2;

        private TbRaggrKey tbRaggrKey3 = TbRaggrKey.Empty;

        private TbRaggr tbRaggr3;

        public TbRaggrKey TbRaggrKey1
        {
            get
            {
                return tbRaggrKey1;
            }
            set
            {
                SetAndNotifyIfChanged(ref tbRaggrKey1, value);
            }
        }

        public TbRaggr TbRaggr1
        {
            get
            {
                return tbRaggr1;
            }
            set
            {
                SetAndNotifyIfChanged(ref tbRaggr1, value);
            }
        }

        public TbRaggrKey TbRaggrKey2
        {
            get
            {
                return tbRaggrKey2;
            }
            set
            {
                SetAndNotifyIfChanged(ref tbRaggrKey2, value);
            }
        }

        public TbRaggr TbRaggr2
        {
            get
            {
                return tbRaggr2;
            }
            set
            {
                SetAndNotifyIfChanged(ref tbRaggr2, value);
            }
        }

        public TbRaggrKey TbRaggrKey3
        {
            get
            {
                return tbRaggrKey3;
            }
            set
            {
                SetAndNotifyIfChanged(ref tbRaggrKey3, value);
            }
        }

        public TbRaggr TbRaggr3
        {
            get
            {
                return tbRaggr3;
            }
            set
            {
                SetAndNotifyIfChanged(ref tbRaggr3, value);
            }
        }

        /// <summary>
        /// Defaults to 1 January of the current year.
        /// </summary>
        private System.DateTime daData = new System.DateTime(System.DateTime.Now.Year, 1, 1);

        public System.DateTime DaData
        {
            get
            {
                return daData;
            }
            set
            {
                SetAndNotifyIfChanged(ref daData, value);
            }
        }

        /// <summary>
        /// Because DaData starts on 1 January of the current year, a year that passes the range
        /// check in SetFilters, a lower date bound is added by default even though CanFilterDate
        /// starts false.
        /// </summary>
        private System.DateTime aData = SqlLiterals.SqlDateMax;

        public System.DateTime AData
        {
            get
            {
                return aData;
            }
            set
            {
                SetAndNotifyIfChanged(ref aData, value);
            }
        }

        /// <summary>
        /// Setters are internal, so these commands are assigned only from within the assembly; the
        /// constructor creates all ten.
        /// </summary>
        public ICommand ChangeAnagKeyCommand { get; internal set; }

        public ICommand ResetAnagKeyCommand { get; internal set; }

        public ICommand ChangeAnagDestKeyCommand { get; internal set; }

        public ICommand ResetAnagDestKeyCommand { get; internal set; }

        public ICommand ChangeTbRaggr1KeyCommand { get; internal set; }

        public ICommand ResetTbRaggr1KeyCommand { get; internal set; }

        public ICommand ChangeTbRaggr2KeyCommand { get; internal set; }

        public ICommand ResetTbRaggr2KeyCommand { get; internal set; }

        public ICommand ChangeTbRaggr3KeyCommand { get; internal set; }

        public ICommand ResetTbRaggr3KeyCommand { get; internal set; }

        /// <summary>
        /// SetFilters never reads this flag; a clause depends only on the key, and switching the
        /// flag either way just clears the key through the reset command.
        /// </summary>
        private bool canFilterAnag;

        public bool CanFilterAnag
        {
            get
            {
                return canFilterAnag;
            }
            set
            {
                // Turning a filter on or off clears its key, so a stale value never survives a
                // toggle.
                if (SetAndNotifyIfChanged(ref canFilterAnag, value))
                {
                    // Reset commands are created in the constructor; setting this before then
                    // throws.
                    ResetAnagKeyCommand.Execute(null);
                }
            }
        }

        private bool canFilterAnagDest;

        public bool CanFilterAnagDest
        {
            get
            {
                return canFilterAnagDest;
            }
            set
            {
                if (SetAndNotifyIfChanged(ref canFilterAnagDest, value))
                {
                    // Clearing the destination key goes back through the AnagDestKey setter, so
                    // AnagDest is read again for the empty key.
                    ResetAnagDestKeyCommand.Execute(null);
                }
            }
        }

        private bool canFilterTbRaggr1;

        public bool CanFilterTbRaggr1
        {
            get
            {
                return canFilterTbRaggr1;
            }
            set
            {
                if (SetAndNotifyIfChanged(ref canFilterTbRaggr1, value))
                {
                    ResetTbRaggr1KeyCommand.Execute(null);
                }
            }
        }

        private bool canFilterTbRaggr2;

        public bool CanFilterTbRaggr2
        {
            get
            {
                return canFilterTbRaggr2;
            }
            set
            {
                if (SetAndNotifyIfChanged(ref canFilterTbRaggr2, value))
                {
                    ResetTbRaggr2KeyCommand.Execute(null);
                }
            }
        }

        private bool canFilterTbRaggr3;

        public bool CanFilterTbRaggr3
        {
            get
            {
                return canFilterTbRaggr3;
            }
            set
            {
                if (SetAndNotifyIfChanged(ref canFilterTbRaggr3, value))
                {
                    ResetTbRaggr3KeyCommand.Execute(null);
                }
            }
        }

        private bool canFilterDate;

        public bool CanFilterDate
        {
            get
            {
                return canFilterDate;
            }
            set
            {
                if (SetAndNotifyIfChanged(ref canFilterDate, value))
                {
                    // Turning the date filter off sets the limits to the SQL extremes, which
                    // SetFilters then skips.
                    DaData = (value ? new System.DateTime(System.DateTime.Now.Year, 1, 1) : SqlLiterals.SqlDateMin);
                    // The upper limit goes to SqlDateMax in both directions, so turning the filter
                    // on leaves the end of the range open until a date is picked.
                    AData = SqlLiterals.SqlDateMax;
                }
            }
        }

        /// <summary>
        /// AnagKey marks "empty" with a numeric Cod of 0, while the other keys use a null or empty
        /// string Cod.
        /// </summary>
        public bool IsResetAnagKeyVisible
        {
            get
            {
                return AnagKey.Cod != 0;
            }
        }

        public bool IsResetAnagDestKeyVisible
        {
            get
            {
                return !string.IsNullOrEmpty(AnagDestKey.Cod);
            }
        }

        public bool IsResetTbRaggr1KeyVisible
        {
            get
            {
                return !string.IsNullOrEmpty(TbRaggrKey1.Cod);
            }
        }

        public bool IsResetTbRaggr2KeyVisible
        {
            get
            {
                return !string.IsNullOrEmpty(TbRaggrKey2.Cod);
            }
        }

        public bool IsResetTbRaggr3KeyVisible
        {
            get
            {
                return !string.IsNullOrEmpty(TbRaggrKey3.Cod);
            }
        }



        /// <summary>
        /// Each Change command gets its own callback that writes the selected key back, so choosing
        /// an item in a search page starts the reload path.
        /// </summary>
        public ReportOptions(INavigation navigation)
        {
            // The Anag, AnagDest and TbRaggr values passed here are read at construction, when
            // they are still null.
            ChangeAnagKeyCommand = new Commands.SearchAnagCommand(navigation, Application.Current.One, new Command<SearchListViewModel>(viewModel =>
            {
                // SelectedItem is cast straight to Anag, so a search list holding another item
                // type throws InvalidCastException here.
                AnagKey = ((Anag)viewModel.SelectedItem).Key;
            }), Anag);

            ChangeAnagDestKeyCommand = new Forms.Commands.SearchAnagDestCommand(navigation, Application.Current.One, new Command<SearchListViewModel>(viewModel =>
            {
                AnagDestKey = ((AnagDest)viewModel.SelectedItem).Key;
            }), AnagDest);

            // The second argument selects grouping level 1; the commands below pass 2 and 3 for
            // the matching slots.
            ChangeTbRaggr1KeyCommand = new Commands.SearchTbRaggrCommand(navigation, 1, Application.Current.One, new Command<SearchListViewModel>(viewModel =>
            {
                TbRaggrKey1 = ((TbRaggr)viewModel.SelectedItem).Key;
            }), TbRaggr1);

            ChangeTbRaggr2KeyCommand = new Commands.SearchTbRaggrCommand(navigation, 2, Application.Current.One, new Command<SearchListViewModel>(viewModel =>
            {
                TbRaggrKey2 = ((TbRaggr)viewModel.SelectedItem).Key;
            }), TbRaggr2);

            ChangeTbRaggr3KeyCommand = new Commands.SearchTbRaggrCommand(navigation, 3, Application.Current.One, new Command<SearchListViewModel>(viewModel =>
            {
                TbRaggrKey3 = ((TbRaggr)viewModel.SelectedItem).Key;
            }), TbRaggr3);

            ResetAnagKeyCommand = new DelegateCommand<object>((cmd, o) =>
            {
                // Goes through the AnagKey setter, so clearing also reloads Anag for the empty key
                // and resets the destination in UpdateDependencyProperties.
                AnagKey = AnagKey.Empty;
            });

            ResetAnagDestKeyCommand = new DelegateCommand<object>((cmd, o) =>
            {
                AnagDestKey = AnagDestKey.Empty;
            });

            ResetTbRaggr1KeyCommand = new DelegateCommand<object>((cmd, o) =>
            {
                TbRaggrKey1 = TbRaggrKey.Empty;
            });

            ResetTbRaggr2KeyCommand = new DelegateCommand<object>((cmd, o) =>
            {
                TbRaggrKey2 = TbRaggrKey.Empty;
            });
            ResetTbRaggr3KeyCommand = new DelegateCommand<object>((cmd, o) =>
            {
                TbRaggrKey3 = TbRaggrKey.Empty;
            });
        }

        /// <summary>
        /// Every property change goes through UpdateDependencyProperties, including the ones it
        /// raises itself, which then match no branch.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base raises the event first, so bindings see the key change before the dependent
            // record is reloaded and its own notification follows.
            base.OnPropertyChanged(e);

            UpdateDependencyProperties(e.PropertyName);
        }

        /// <summary>
        /// Each key change reloads its record from the repository; the record properties are not
        /// meant to be set on their own.
        /// </summary>
        private void UpdateDependencyProperties(string propertyName)
        {
            if (propertyName == nameof(AnagKey))
            {
                // A new repository is built for every change, and Read receives whatever key was
                // set, including Empty after a reset.
                Anag = new Repositories.AnagRepository(Application.Current.One).Read(AnagKey);

                // se cambio la chiave reposiziono anche la destinazione
                AnagDestKey = AnagDestKey.Empty;
                // The AnagDestKey assignment above can itself re-enter this method and read
                // AnagDest from the repository; this line then overwrites that result, so after
                // any Anag change AnagDest always ends as AnagDest.Empty.
                AnagDest = AnagDest.Empty;
                // Both flags are raised here because the destination key was cleared as well as
                // the Anag key changed.
                NotifyPropertyChanged(() => IsResetAnagKeyVisible);
                NotifyPropertyChanged(() => IsResetAnagDestKeyVisible);
            }
            else if (propertyName == nameof(AnagDestKey))
            {
                // Only this branch handles a destination change on its own, for example after
                // ChangeAnagDestKeyCommand, and it leaves Anag untouched.
                AnagDest = new Repositories.AnagDestRepository(Application.Current.One).Read(AnagDestKey);
                NotifyPropertyChanged(() => IsResetAnagDestKeyVisible);
            }
            else if (propertyName == nameof(TbRaggrKey1))
            {
                // Each grouping slot reloads only its own record; the other two slots and the Anag
                // fields are not touched.
                TbRaggr1 = new Repositories.TbRaggrRepository(Application.Current.One).Read(TbRaggrKey1);
                NotifyPropertyChanged(() => IsResetTbRaggr1KeyVisible);
            }
            else if (propertyName == nameof(TbRaggrKey2))
            {
                TbRaggr2 = new Repositories.TbRaggrRepository(Application.Current.One).Read(TbRaggrKey2);
                NotifyPropertyChanged(() => IsResetTbRaggr2KeyVisible);
            }
            else if (propertyName == nameof(TbRaggrKey3))
            {
                TbRaggr3 = new Repositories.TbRaggrRepository(Application.Current.One).Read(TbRaggrKey3);
                NotifyPropertyChanged(() => IsResetTbRaggr3KeyVisible);
            }
        }

        /// <summary>
        /// Clauses are appended to filters.WhereClauses without clearing it first, so calling this
        /// twice on the same SearchStat adds every clause twice. Example: AnagKey.Cod 42 and
        /// TbRaggrKey2.Cod "A" with dates outside the year window give two clauses, Anag.Cod = 42
        /// and Articoli.CodRagr2 = "A".
        /// </summary>
        internal void SetFilters(SearchStat filters)
        {
            // Only the keys are read here; the loaded records and the CanFilter flags play no part
            // in the query.
            if (AnagKey.Cod != 0)
            {
                filters.WhereClauses.Add(new WhereClause("Anag.Cod", AnagKey.Cod));
            }

            if (!string.IsNullOrEmpty(AnagDestKey.Cod))
            {
                filters.WhereClauses.Add(new WhereClause("AnagDest.Cod", AnagDestKey.Cod));
            }

            // The grouping keys filter article columns, CodRagr1 to CodRagr3, by their slot
            // number.
            if (!string.IsNullOrEmpty(TbRaggrKey1.Cod))
            {
                filters.WhereClauses.Add(new WhereClause("Articoli.CodRagr1", TbRaggrKey1.Cod));
            }
            
            if (!string.IsNullOrEmpty(TbRaggrKey2.Cod))
            {
                filters.WhereClauses.Add(new WhereClause("Articoli.CodRagr2", TbRaggrKey2.Cod));
            }

            if (!string.IsNullOrEmpty(TbRaggrKey3.Cod))
            {
                filters.WhereClauses.Add(new WhereClause("Articoli.CodRagr3", TbRaggrKey3.Cod));
            }
            
            // Only dates strictly between 1900 and 3999 become filters, so the SQL min and max
            // limits add no clause.
            if (DaData.Year > 1900 && DaData.Year < 3999)
            {
                // Dates are compared as yyyyMMdd text, e.g. 1 March 2024 becomes "20240301".
                filters.WhereClauses.Add(new WhereClause("DocTes.Data", ">=", DaData.ToString("yyyyMMdd")));
            }
            
            // The same year window guards the upper limit; with ">=" and "<=" both ends are
            // inclusive, so a range from 1 to 31 March keeps documents dated on either day.
            if (AData.Year > 1900 && AData.Year < 3999)
            {
                // The format drops the time of day, so any AData on the last day gives the same
                // text, for example "20240331".
                filters.WhereClauses.Add(new WhereClause("DocTes.Data", "<=", AData.ToString("yyyyMMdd")));
            }
        }
    }
}
