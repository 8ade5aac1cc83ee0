/*
 * Builds and prints statistic reports. Read scans, on a background task, every statistic view of
 * report type and looks for resource files whose names carry the statistic and view codes; each
 * file becomes one list item, the list is sorted by description and the first item is selected.
 * Selecting a report refreshes whether the print command can run, and OnPropertyChanged switches
 * each print filter on or off according to the dimensions the selected view has. PrintCommand
 * applies those filters to a search, loads the data set and passes it to ReportUtils.PrintReport,
 * showing any failure as an error message.
 */
namespace BriraRa.Forms.ViewModels
{
    using BriraRa.Constants;
    using BriraRa.Core;
    using BriraRa.Entities;
    using BriraRa.Repositories;
    using BriraRa.Searches;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;
    using System.IO;

    using Xamarin.Forms;
    using Application = BriraRa.Application;

    using One;
    using One.Core;
    using One.Forms;
    using One.ViewModels;
    using One.Forms.Commands;
    using LorleTec.Core.Data;

    /// <summary>
    /// Rappresenta il view model per la pagina dei report.
    /// </summary>
    public class ReportsPageViewModel : ViewModel
    {
        #region Campi

        // Oggetto che permette di effettuare il cancel di un'operazione.
        private CancellationTokenSource cancellationSource;

        // Report selezionato.
        private ReportItemViewModel selectedReport;

        // Lista dei report.
        private ObservableCollection<ReportItemViewModel> reports = new ObservableCollection<ReportItemViewModel>();

        // Opzioni per la stampa
        private ReportOptions reportOptions;

        /// <summary>
        /// Indica se non ci sono report.
        /// </summary>
        private bool isEmpty = true;

        #endregion

        #region Construttori e distruttori

        /// <summary>
        /// Costruttore della classe <see cref="ReportsPageViewModel"/>.
        /// </summary>
        /// <param name="navigation">Navigation della pagina di cui il view model fa il Binding</param>
        public ReportsPageViewModel(INavigation navigation)
        {
            // The command can run only while a report is selected. Its body is an async lambda, so
            // every exception, including the empty-data warning, is caught here and shown through
            // Services.Messages instead of escaping the command.
            this.PrintCommand = new ViewModelCommandProxy(this, (new DelegateCommand<ReportOptions>(async (sender, args) =>
            {
                try
                {
                    var repo = new StatRepository(Application.Current.One);

                    if (SelectedReport != null)
                    {
                        var search = new SearchStat(
                                SelectedReport.Stat,
                                new[] { SelectedReport.StatVista });

                        // The filters chosen in ReportOptions are copied into the search before
                        // the query, so the printed data matches the options shown for the current
                        // view.
                        this.ReportOptions.SetFilters(search);
                        var dataSet = new StatValRepository(Application.Current.One).GetAllReport(search);
                        // An empty "StatVal" table raises a WarningException instead of printing a
                        // blank report; the catch below turns it into the message shown to the
                        // user.
                        if (dataSet.Tables["StatVal"].Rows.Count == 0)
                            throw new One.Core.WarningException("Nessun dato da stampare.");
                        
                        // "StatVal" names the table in the data set that the report layout reads
                        // its rows from.
                        await ReportUtils.PrintReport(navigation, SelectedReport.ReportFilename, SelectedReport.ReportDisplayName, dataSet, "StatVal");

                    }
                }
                catch (Exception ex)
                {
                    Services.Messages.Error(this, new ErrorMessage(ex));
                }
            },
            args => this.SelectedReport != null)));

            // PrintCommand reads ReportOptions only when it runs, so assigning the options after
            // building the command is enough. The command itself must exist before SelectedReport
            // is set, because that setter calls PrintCommand.
            this.ReportOptions = new ReportOptions(navigation);
        }

        #endregion

        #region Metodi

        /// <summary>
        /// Carica l'elenco dei report.
        /// </summary>
        public async Task Read()
        {
            using (BeginOperation())
            {
                try
                {
                    // A new source is made on every call and disposed in the finally block below,
                    // whether or not loading succeeds.
                    this.cancellationSource = new CancellationTokenSource();

                    // Clearing the selection first disables printing while the list is rebuilt.
                    this.SelectedReport = null;
                    var reports = await Task.Run(() =>
                    {
                        var statRepo = new StatRepository(Application.Current.One);
                        var statVisteRepo = new StatVisteRepository(Application.Current.One);

                        List<ReportItemViewModel> items = new List<ReportItemViewModel>();
                        foreach (var stat in statRepo.GetAll())
                        {
                            foreach (var vista in stat.StatViste)
                            {
                                if (vista.Tipo == TipiStat.Report)
                                {
                                    // The search pattern is "stat_", then the statistic code, a
                                    // dash, the view code, an underscore and any text ending in
                                    // ".xml". For codes X and Y it is "stat_X-Y_*.xml". Each
                                    // matching file in the profile's resource folder adds one
                                    // item.
                                    foreach (var file in System.IO.Directory.GetFiles(Application.Current.CurrentProfile.ResourceFilesPath, String.Format("stat_{0}-{1}_*.xml",stat.Key.Cod,vista.Key.Cod)))
                                    {
                                        var report = new ReportItemViewModel(stat, vista, file);
                                        // The description is the third underscore-separated part
                                        // of the file name. "stat_X-Y_Vendite.xml" gives
                                        // "Vendite"; if the name has more underscores after that
                                        // part, the rest is dropped.
                                        report.Des = Path.GetFileNameWithoutExtension(file).Split('_')[2];

                                        // A DataAgg later than the SQL minimum date counts as a
                                        // recorded update time and is shown as "dd/MM/yy HH.mm".
                                        // Otherwise the info line repeats the description.
                                        if (stat.DataAgg > SqlLiterals.SqlDateMin)
                                            report.Info = $"Aggiornata al {stat.DataAgg:dd/MM/yy HH.mm}";
                                        else
                                            report.Info = report.Des;
                                        items.Add(report);
                                    }
                                }
                            }
                        }
                        // String.Compare uses the current culture, so the list order follows
                        // culture rules rather than raw character codes.
                        items.Sort(((a, b) => String.Compare(a.Des, b.Des)));
                        return new ObservableCollection<ReportItemViewModel>(items);
                    });
                    // Each call assigns a new collection, so the setter always detects a change
                    // and recomputes IsEmpty.
                    this.Reports = reports;

                    if (this.Reports.Count > 0)
                        this.SelectedReport = this.Reports[0];
                }
                finally
                {
                    this.cancellationSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Annulla la ricerca.
        /// </summary>
        public void Cancel()
        {
            Try.Execute(() => this.cancellationSource.Cancel());
        }
        #endregion

        #region Proprietà

        /// <summary>
        /// Ottiene il comando per stampare il report.
        /// </summary>
        public IDelegateCommand PrintCommand { get; private set; }

        /// <summary>
        /// Ottiene il report selezionato.
        /// </summary>
        public ReportItemViewModel SelectedReport
        {
            get { return this.selectedReport; }
            set
            {
                // The command re-checks whether it can run only when the selection really changes,
                // so the print button follows the null check in its predicate.
                if (this.SetAndNotifyIfChanged(ref this.selectedReport, value))
                    this.PrintCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Ottiene l'elenco dei report.
        /// </summary>
        public ObservableCollection<ReportItemViewModel> Reports
        {
            get { return this.reports; }
            set
            {
                // IsEmpty is recomputed only when the collection reference is replaced. Adding to
                // or removing items from the same collection leaves it unchanged.
                if (this.SetAndNotifyIfChanged(ref this.reports, value))
                    this.IsEmpty = this.reports.Count == 0;
            }
        }

        /// <summary>
        /// Ottiene un valore indicante se non ci sono report.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.isEmpty; }
            private set
            {
                // IsNotEmpty has no field of its own, so its change is raised by hand whenever
                // IsEmpty changes.
                if (this.SetAndNotifyIfChanged(ref this.isEmpty, value))
                    this.NotifyPropertyChanged(() => this.IsNotEmpty);
            }
        }
        
        /// <summary>
        /// Ottiene un valore indicante se ci sono report.
        /// </summary>
        public bool IsNotEmpty
        {
            get { return !this.IsEmpty; }
        }

        /// <summary>
        /// Ottiene o imposta le opzioni che si abilitano alla stampa.
        /// </summary>
        public ReportOptions ReportOptions
        {
            get { return this.reportOptions;  }
            set { this.SetAndNotifyIfChanged(ref this.reportOptions, value); }
        }

        #endregion
        #region Metodi (eventi)

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The flags are recomputed only for a non-null selection. Clearing the selection keeps
            // the flags of the previous report.
            if (e.PropertyName == nameof(SelectedReport) && SelectedReport != null)
            {
                // Each filter is enabled only if the view has a dimension under either of the two
                // names given; FindDim returns null when neither is present.
                this.ReportOptions.CanFilterAnag = SelectedReport.StatVista.FindDim("Anag.Cod", "AnaCod") != null;
                this.ReportOptions.CanFilterAnagDest = SelectedReport.StatVista.FindDim("AnagDest.Cod", "CodDest") != null;
                this.ReportOptions.CanFilterTbRaggr1 = SelectedReport.StatVista.FindDim("TbRaggr1.Cod", "CodRagr1") != null;
                this.ReportOptions.CanFilterTbRaggr2 = SelectedReport.StatVista.FindDim("TbRaggr2.Cod", "CodRagr2") != null;
                this.ReportOptions.CanFilterTbRaggr3 = SelectedReport.StatVista.FindDim("TbRaggr3.Cod", "CodRagr3") != null;
                this.ReportOptions.CanFilterDate = SelectedReport.StatVista.FindDim("DocTes.Data", "Data") != null;
            }
        }
        #endregion

    }

}
