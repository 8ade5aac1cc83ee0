/*
 * Loads the statistic definitions for a page and turns them into selectable items: either all of
 * them, those returned for a customer Anag, or those for an Articolo. Each Plot view becomes its
 * own item, and all Tabular views of a Stat are merged into one item. The first item is selected
 * at the start. Selecting an item, changing CurrentAnag or changing either filter view model leads
 * to ReadStatVals. That method builds a SearchStat, checks the dimensions marked as required
 * filters, fetches values on a background task and publishes them as Series.
 * CreateChartColumnSeries turns such a dictionary into aligned chart column series and sets the
 * axis label layout.
 */
using One.Forms.Platform;
using One.Forms.ViewModels;
using One.ViewModels;
using BriraRa.Entities;
using BriraRa.Forms.Controls;
using BriraRa.Repositories;
using BriraRa.Searches;
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using LorleTec.Core;
using BriraRa.Constants;

namespace BriraRa.Forms.ViewModels
{
    public class StatisticPageViewModel : ViewModel
    {
        /// <summary>
        /// Holds one entry per Plot view, plus at most one entry per Stat that bundles all of its
        /// Tabular views. It is sorted once by StatItemViewModel's own ordering, and
        /// CurrentStatItemIndex is an index into it.
        /// </summary>
        private List<StatItemViewModel> statItems = new List<StatItemViewModel>();
        private StatItemViewModel currentStatItem;
        private Anag currentAnag;
        private FilterTbAgentiViewModel filterTbAgentiViewModel;
        private FilterTbRaggrViewModel filterTbRaggrViewModel;
        /// <summary>
        /// Maps each series key to its values; the key's ToString becomes the chart series label.
        /// It starts empty, so IsEmpty is true before the first read.
        /// </summary>
        private IDictionary<object, List<StatValue>> series = new Dictionary<object, List<StatValue>>();
        private List<ColumnSeries> chartColumnSeries = new List<ColumnSeries>();
        private string isEmptyText = "Nessuna statistica presente";
        private INavigation navigation;
        /// <summary>
        /// These two axis settings are rewritten by each CreateChartColumnSeries call that has a
        /// chart item, based on how many points each series has.
        /// </summary>
        private AxisLabelsIntersectAction currentStatItemLabelsIntersectAction = AxisLabelsIntersectAction.Hide;
        private int currentStatItemLabelsRotation;
        /// <summary>
        /// Each ReadStatVals call replaces this source and cancels the previous one, so only the
        /// newest read can publish Series. It is set to null once a read completes, so the next
        /// read has nothing to cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private Articolo currentArticolo;
        private bool isFilterRequired;

        public StatisticPageViewModel(INavigation navigation)
        {
            InitializeStats(navigation, new StatRepository(Application.Current.One).GetAll(""));
        }

        /// <summary>
        /// CurrentAnag is set before any item exists, so a read triggered by this assignment finds
        /// no current item and yields an empty series.
        /// </summary>
        public StatisticPageViewModel(INavigation navigation, Anag currentAnag)
        {
            this.CurrentAnag = currentAnag;

            var stats = new StatRepository(Application.Current.One).GetAllForAnag();
            InitializeStats(navigation, stats);  
        }

        public StatisticPageViewModel(INavigation navigation, Articolo currentArticolo)
        {
            this.CurrentArticolo = currentArticolo;

            var stats = new StatRepository(Application.Current.One).GetAllForArticolo();
            InitializeStats(navigation, stats);
        }

        /// <summary>
        /// Plot views each yield a separate non-tabular item, while Tabular views are collected and
        /// yield one tabular item per Stat. For example, views [Plot, Tabular, Plot, Tabular] give
        /// two chart items and one tabular item holding both tabular views.
        /// </summary>
        private void InitializeStats(INavigation navigation, IEnumerable<Stat> stats)
        {
            this.navigation = navigation;

            // Keeps only stats with at least one Plot or Tabular view, so a Stat whose views are
            // all of other kinds yields no item.
            this.Stats = new List<Stat>(stats.Where(item => item.StatViste.FirstOrDefault(vista => vista.Tipo == TipiStat.Plot || vista.Tipo == TipiStat.Tabular) != null));

            foreach (var stat in this.Stats)
            {
                var vistaTables = new List<StatVista>();
                foreach (var vista in stat.StatViste)
                {
                    if (vista.Tipo == TipiStat.Tabular)
                        vistaTables.Add(vista);
                    else if (vista.Tipo == TipiStat.Plot)
                        statItems.Add(new StatItemViewModel(stat, new StatVista[] { vista }, false));
                }

                if (vistaTables.Count > 0)
                    statItems.Add(new StatItemViewModel(stat, vistaTables.ToArray(), true));
            }

            statItems.Sort();

            // The filter view models are created only when there is an item to select. The
            // CurrentStatItem setter then clears each one that the first item does not support,
            // which also detaches its handler.
            var first = statItems.FirstOrDefault();
            if (first != null)
            {
                FilterTbAgentiViewModel = new FilterTbAgentiViewModel(this.navigation);
                FilterTbRaggrViewModel = new FilterTbRaggrViewModel(this.navigation);
            }

            // Assigning through the property runs the filter logic and notifications, which in
            // turn start the first read.
            CurrentStatItem = first;

        }

        public Anag CurrentAnag
        {
            get { return this.currentAnag; }
            private set { SetAndNotifyIfChanged(ref currentAnag, value); }
        }

        public Articolo CurrentArticolo
        {
            get { return this.currentArticolo; }            
            set { SetAndNotifyIfChanged(ref currentArticolo, value); }
        }

        public IList<Stat> Stats { get; private set; }

        public IList<StatItemViewModel> StatItems { get { return statItems; } }

        public bool HasStatItems { get { return statItems.Count > 0; } }

        /// <summary>
        /// This is true when there are no items, when Series is null, or when every list in Series
        /// is empty. For example, Series {"A": [], "B": []} counts as empty.
        /// </summary>
        public bool IsEmpty { get { return (statItems?.Count ?? 0) == 0 || (series?.Values.Any(values => values.Count > 0) != true); } }

        public string IsEmptyText
        {
            get { return isEmptyText; }
            private set { SetAndNotifyIfChanged(ref isEmptyText, value); }
        }

        public StatItemViewModel CurrentStatItem
        {
            get { return this.currentStatItem; }
            set
            {
                // Reassigning the same item does nothing, so it neither reloads nor replaces the
                // filters.
                if (!ReferenceEquals(this.currentStatItem, value))
                {
                    this.currentStatItem = value;
                    // An existing filter view model is kept rather than recreated, so its
                    // selection survives a switch between two items that both support that filter.
                    if (this.currentStatItem?.HasFilterTbAgenteCod == true)
                    {
                        if (this.filterTbAgentiViewModel == null)
                            this.FilterTbAgentiViewModel = new FilterTbAgentiViewModel(this.navigation);
                    }
                    else
                    {
                        this.FilterTbAgentiViewModel = null;
                    }

                    if (this.currentStatItem?.HasFilterTbRaggrCod == true)
                    {
                        if (this.filterTbRaggrViewModel == null)
                            this.FilterTbRaggrViewModel = new FilterTbRaggrViewModel(this.navigation);
                    }
                    else
                    {
                        this.FilterTbRaggrViewModel = null;
                    }

                    this.NotifyPropertyChanged(nameof(this.CurrentStatItem));
                    this.NotifyPropertyChanged(nameof(this.HasCurrentStatItem));
                    this.NotifyPropertyChanged(nameof(this.CurrentStatItemIndex));

                    this.NotifyPropertyChanged(nameof(this.IsFilterTbAgentiVisible));
                }
            }
        }

        public int CurrentStatItemLabelsRotation
        {
            get { return this.currentStatItemLabelsRotation; }
            private set { this.SetAndNotifyIfChanged(ref currentStatItemLabelsRotation, value); }
        }

        public AxisLabelsIntersectAction CurrentStatItemLabelsIntersectAction
        {
            get { return this.currentStatItemLabelsIntersectAction; }
            private set { this.SetAndNotifyIfChanged(ref currentStatItemLabelsIntersectAction, value); }
        }

        public FilterTbAgentiViewModel FilterTbAgentiViewModel
        {
            get { return this.filterTbAgentiViewModel; }
            // The handler is moved from the old instance to the new one, so only the filter
            // currently shown can start a read.
            private set
            {
                if (this.filterTbAgentiViewModel != null)
                    this.filterTbAgentiViewModel.FilterChanged -= FilterTbAgentiViewModel_FilterChanged;

                if (this.SetAndNotifyIfChanged(ref filterTbAgentiViewModel, value))
                {
                    if (this.filterTbAgentiViewModel != null)
                        this.filterTbAgentiViewModel.FilterChanged += FilterTbAgentiViewModel_FilterChanged;
                    NotifyPropertyChanged(() => this.IsFilterTbAgentiVisible);
                }
            }
        }

        public FilterTbRaggrViewModel FilterTbRaggrViewModel
        {
            get { return this.filterTbRaggrViewModel; }
            private set
            {
                if (this.filterTbRaggrViewModel != null)
                    this.filterTbRaggrViewModel.FilterChanged -= FilterTbRaggrViewModel_FilterChanged;

                if (this.SetAndNotifyIfChanged(ref filterTbRaggrViewModel, value))
                {
                    if (this.filterTbRaggrViewModel != null)
                        this.filterTbRaggrViewModel.FilterChanged += FilterTbRaggrViewModel_FilterChanged;
                    NotifyPropertyChanged(() => this.IsFilterTbRaggrVisible);
                }
            }
        }

        public bool IsFilterTbAgentiVisible { get { return this.filterTbAgentiViewModel != null; } }

        public bool IsFilterTbRaggrVisible { get { return this.filterTbRaggrViewModel != null; } }

        /// <summary>
        /// This is an async void event handler, so an exception cannot reach the caller and is
        /// reported here instead.
        /// </summary>
        private async void FilterTbAgentiViewModel_FilterChanged(object sender, EventArgs e)
        {
            try
            {
                await ReadStatVals();
            }
            catch (Exception ex)
            { 
                MessageService.Service.Error(this, ex);
            }
        }

        private async void FilterTbRaggrViewModel_FilterChanged(object sender, EventArgs e)
        {
            try
            {
                await ReadStatVals();
            }
            catch (Exception ex)
            { 
                MessageService.Service.Error(this, ex);
            }
        }

        public int CurrentStatItemIndex
        {
            get
            {
                // Returns -1 when nothing is selected, otherwise the item's position in the sorted
                // list.
                if (this.currentStatItem == null)
                    return -1;

                return this.statItems.IndexOf(this.currentStatItem);
            }
            set
            {
                if (this.CurrentStatItemIndex != value)
                {
                    StatItemViewModel item = null;
                    // An out-of-range index clears the selection instead of throwing. For example,
                    // setting 5 with three items sets CurrentStatItem to null.
                    if (value >= 0 && value < this.statItems.Count)
                        item = this.statItems[value];

                    this.CurrentStatItem = item;
                }
            }
        }

        public bool HasCurrentStatItem { get { return this.currentStatItem != null; } }

        public bool IsFilterRequired
        {
            get { return this.isFilterRequired; }
            private set { SetAndNotifyIfChanged<bool>(ref isFilterRequired, value); }
        }

        public IDictionary<object, List<StatValue>> Series
        {
            get { return this.series; }
            private set
            {
                // Compares by reference, so assigning a new dictionary always notifies, even if
                // its contents are equal. That notification then leads to IsEmpty being raised.
                if (!ReferenceEquals(this.series, value))
                {
                    this.series = value;
                    NotifyPropertyChanged(nameof(this.Series));
                }
            }
        }

        /// <summary>
        /// Returns an empty list when there is no item or the item is tabular. Otherwise each
        /// series gets one point per distinct label across all series, in the same order, so the
        /// columns line up.
        /// </summary>
        public List<ColumnSeries> CreateChartColumnSeries(IDictionary<object, List<StatValue>> series)
        {
            using (this.BeginOperation("aggiornamento grafico in corso..."))
            {
                var columnSeries = new List<ColumnSeries>();
                if (this.CurrentStatItem != null
                    && !this.CurrentStatItem.IsTablular)
                {
                    var labels = new List<KeyValuePair<string, string>>();

                    foreach (var kvp in series)
                    {
                        foreach (var value in kvp.Value)
                        {
                            // Labels are unique without regard to case. The first value seen with
                            // a label provides its order key. Two different labels that share an
                            // OrderKey, or that both have a null OrderKey (stored as ""), keep
                            // the order in which they were first seen.
                            if (labels.All(label => String.Compare(value.Label, label.Value, true) != 0))
                                labels.Add(new KeyValuePair<string, string>(value.StatVal.OrderKey ?? "", value.Label));
                        }
                    }

                    // Orders labels by their order key with the default string comparison. For
                    // example, A has Jan (key 01) and Feb (02) and B has feb (02) and Mar (03).
                    // The result is Jan, Feb, Mar, because feb matches Feb regardless of case.
                    var orderedLabels = labels.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value).ToList();

                    foreach (var kvp in series)
                    {
                        var serieValues = new List<StatValue>(labels.Count);

                        foreach (var label in orderedLabels)
                        {
                            var serieValue = kvp.Value.FirstOrDefault(serieItem => String.Compare(serieItem.Label, label, true) == 0);
                            // A label that this series lacks gets a placeholder with value 0 and
                            // the series key as text. In the example, B gets a Jan placeholder.
                            StatValue serie = serieValue ?? new StatValue(null, null, label, default(decimal), kvp.Key.ToString());

                            // Zero and missing values become null, so the chart draws no column or
                            // marker for them. StatValue is a reference type, so values taken from
                            // the passed dictionary are changed in place.
                            if ((serie.Value ?? 0) == 0)
                                serie.Value = null;
                            serieValues.Add(serie);
                        }
                        var chat = new ColumnSeries
                        {
                            ItemsSource = serieValues,
                            XBindingPath = nameof(StatValue.Label),
                            YBindingPath = nameof(StatValue.Value),
                            Label = kvp.Key.ToString(),
                        };

                        chat.DataMarker = new ChartDataMarker { ShowLabel = true };
                        columnSeries.Add(chat);
                    }
                    // Every series has exactly one point per ordered label, so checking the first
                    // series is enough. More than ten points tilts the labels by -45 and shows all
                    // of them; ten or fewer keeps them level and hides overlapping ones.
                    if (columnSeries.Count > 0
                        && ((IList<StatValue>)columnSeries[0].ItemsSource).Count > 10)
                    {
                        this.CurrentStatItemLabelsIntersectAction = AxisLabelsIntersectAction.None;
                        this.CurrentStatItemLabelsRotation = -45;
                    }
                    else
                    {
                        this.CurrentStatItemLabelsIntersectAction = AxisLabelsIntersectAction.Hide;
                        this.CurrentStatItemLabelsRotation = 0;
                    }
                }

                return columnSeries;
            }
        }

        protected override async void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            try
            {
                // The base runs first, so listeners see the change before the reload starts.
                base.OnPropertyChanged(e);

                // CurrentArticolo is not listed here, so changing it after construction does not
                // reload the values.
                if (e.PropertyName == nameof(CurrentStatItem)
                    || e.PropertyName == nameof(CurrentAnag))
                    await this.ReadStatVals();

                else if (e.PropertyName == nameof(Series))
                    NotifyPropertyChanged(() => this.IsEmpty);
            }
            catch (Exception ex)
            {
                MessageService.Service.Error(this, ex);
            }
        }

        /// <summary>
        /// Shows an updating text, cancels any read still running, and builds the filter from the
        /// Anag, the Articolo and the selected agents and groups. It reads values only when every
        /// required dimension has a matching where clause. Otherwise it publishes an empty series
        /// and a text naming the missing filters.
        /// </summary>
        private async Task ReadStatVals()
        {
            var requiredFilters = new List<StatVistaDefDim>();
            bool hasAllRequiredFilters = true;
            string missingFiltersDes = "";

            this.IsEmptyText = "aggiornamento in corso...";

            using (this.BeginOperation("Aggiornamento statistica in corso..."))
            {
                try
                {
                    IDictionary<object, List<StatValue>> series;

                    if (this.CurrentStatItem != null)
                    {
                        if (this.cancellationTokenSource != null)
                            this.cancellationTokenSource.Cancel();

                        this.cancellationTokenSource = new CancellationTokenSource();
                        var cancellationToken = this.cancellationTokenSource.Token;

                        // Accessing Value on each DefDims item resolves it, and every dimension
                        // marked IsFilterRequired must be matched by a where clause below.
                        foreach (var vista in this.CurrentStatItem.StatViste)
                        {
                            foreach (var defDimLazyItem in vista.DefDims)
                            {
                                if (defDimLazyItem.Value.IsFilterRequired)
                                {
                                    requiredFilters.Add(defDimLazyItem.Value);
                                }
                            }
                        }

                        SearchStat filter = new SearchStat(this.CurrentStatItem.Stat, this.CurrentStatItem.StatViste);
                                           
                        if (this.currentAnag != null)
                            filter.WhereClauses.Add(new WhereClause("anag.cod", this.currentAnag.Key.Cod));

                        if (this.currentArticolo != null)
                            filter.WhereClauses.Add(new WhereClause("articoli.cod", this.currentArticolo.Key.Cod));

                        // Builds an IN list from the selected agent codes, each passed through
                        // ToSql and separated by ", ". Two selections give a value of the form
                        // "(x, y)".
                        if (this.filterTbAgentiViewModel?.SelectedTbAgenti?.Count > 0)
                        {
                            var tbAgenti = "";
                            foreach (var item in this.filterTbAgentiViewModel.SelectedTbAgenti)
                            {
                                if (!String.IsNullOrEmpty(tbAgenti))
                                    tbAgenti += ", ";
                                tbAgenti += string.Format("{0}", item.TbAgente.Key.Cod.ToSql());
                            }

                            filter.WhereClauses.Add(new WhereClause("tbagenti.cod", "in", $"({tbAgenti})"));
                        }

                        if (this.filterTbRaggrViewModel?.SelectedTbRaggr?.Count > 0)
                        {
                            var tbRaggr = "";

                            foreach (var item in this.filterTbRaggrViewModel.SelectedTbRaggr)
                            {
                                if (!String.IsNullOrEmpty(tbRaggr))
                                    tbRaggr += ", ";
                                tbRaggr += string.Format("{0}", item.TbRaggr.Key.Cod.ToSql());
                            }

                            filter.WhereClauses.Add(new WhereClause("tbraggr.cod", "in", $"({tbRaggr})"));
                        }

                        foreach (var requiredFilter in requiredFilters)
                        {
                            // A required dimension counts as covered when some clause's FieldName
                            // equals its Meta, ignoring case.
                            var hasRequiredFilter = filter.WhereClauses.Any(clause => String.Compare(clause.FieldName, requiredFilter.Meta, true) == 0);
                            if (!hasRequiredFilter)
                            {
                                if (!String.IsNullOrEmpty(missingFiltersDes))
                                    missingFiltersDes += ", ";
                                // Uses the description, or Meta when the description is empty, in
                                // lower case. Two missing dimensions give "first, second" inside
                                // the message.
                                missingFiltersDes += (String.IsNullOrEmpty(requiredFilter.Des) ? requiredFilter.Meta : requiredFilter.Des).ToLower();
                            }

                            hasAllRequiredFilters = hasAllRequiredFilters && hasRequiredFilter;
                        }

                        if (hasAllRequiredFilters)
                        {
                            // The token only stops the task from starting if it is already
                            // cancelled; a query already running still completes.
                            series = await Task.Run(() => new StatValRepository(Application.Current.One).GetAll(filter), cancellationToken);

                            // If a newer read started during the await, this throws. The catch
                            // below then drops the stale result and leaves Series and IsEmptyText
                            // for the newer read.
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        else
                            series = new Dictionary<object, List<StatValue>>();

                        // Clearing the source tells the next read that no query is pending.
                        this.cancellationTokenSource = null;
                        cancellationToken = default;
                    }
                    else
                        series = new Dictionary<object, List<StatValue>>();

                    // A completed read replaces the updating text, either with the plain empty
                    // text or with the list of missing filters.
                    if (hasAllRequiredFilters)
                        this.IsEmptyText = "Nessuna statistica presente";
                    else
                        this.IsEmptyText = $"Impostare i filtri {missingFiltersDes} per visualizzare la statistica";
                    this.Series = series;
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
    }
}
