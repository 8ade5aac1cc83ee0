/*
 * Renders the statistics of the view model's current item in one of three views: a grouped
 * TableView when the item is tabular, and otherwise either a Syncfusion column chart or a
 * hand-built Grid, chosen by the StatisticPlotLastView user preference (1 selects the grid).
 * OnBindingContextChanged hooks the page to the view model's PropertyChanged, and every change of
 * Series goes through UpdateStatisticView, which clears the grid and redraws. The grid has one
 * column per series key and one row per distinct label. Beside each value it shows a figure set by
 * the calculation mode: change from the previous series, share of the column total, or a running
 * total. Header buttons switch the mode or the StatVal property used as value, and tappable row
 * labels switch to another statistic filtered on that row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Syncfusion.SfChart.XForms;
using BriraRa.Entities;
using BriraRa.Forms.Controls;
using BriraRa.Forms.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticPage : ContentPage
    {
        /// <summary>
        /// Set from BindingContext in OnBindingContextChanged and null until a
        /// StatisticPageViewModel is bound; every handler reads Series and CurrentStatItem through
        /// it.
        /// </summary>
        StatisticPageViewModel viewModel;
        readonly ImageSource imageSourceDotSelected;
        readonly ImageSource imageSourceDotUnselected;

        /// <summary>
        /// Built once in the constructor and attached to the header buttons each time
        /// UpdatePlotGridView rebuilds the grid; both commands redraw only the grid.
        /// </summary>
        readonly ICommand changeGridPlotCalcolo;
        readonly ICommand changeGridPlotValue;

        /// <summary>
        /// Calculation shown beside each grid value. Scostamento is the first member, so it is the
        /// mode in effect until the user picks another.
        /// </summary>
        enum TipoCalcolo
        {
            /// <summary>
            /// Percentage change from the same row in the previous series.
            /// </summary>
            Scostamento,
            /// <summary>
            /// Percentage of the column total.
            /// </summary>
            Incidenza,
            /// <summary>
            /// Running total down the rows, shown in currency format.
            /// </summary>
            Progressivo
        }

        /// <summary>
        /// Holds the StatVal property copied into each value and the action-sheet text it was
        /// chosen by. Both start empty, so the first choice always counts as a change, and the
        /// captions show "importo" and "Valore" until a description equal to "qta" is picked.
        /// </summary>
        string currValDimField = "";
        string currValDimFieldDes = "";
        TipoCalcolo currTipoCalcolo;

        /// <summary>
        /// Elementi per Grid da visualizzare
        /// </summary>
        class YLabel
        {
            /// <summary>
            /// Titolo
            /// </summary>
            public string Label { get; set; }

            /// <summary>
            /// Def dim associata all'elemento
            /// </summary>
            public BriraRa.Entities.StatVistaDefDim DefDim { get; set; }
        }

        /// <summary>
        /// Parametri da passare comando navigazione a sub tabella statistica
        /// </summary>
        class NavigateStatCommandArgs
        {
            /// <summary>
            /// Row whose label was tapped; its DefDim decides which filter is applied after
            /// switching statistic.
            /// </summary>
            public YLabel YLabel { get; set; }
            /// <summary>
            /// Statistics offered in the action sheet, already limited to those able to filter on
            /// this row's dimension.
            /// </summary>
            public List<StatItemViewModel> StatItems { get; set; }
        }

        /// <summary>
        /// Every statistics view starts hidden and becomes visible only when a Series change
        /// reaches UpdateStatisticView.
        /// </summary>
        public StatisticPage()
        {
            this.InitializeComponent();

            // Disabilito grafica
            this.listViewPlotTableView.IsVisible =
                this.buttonToggleTabularPlot.IsVisible = false;

            this.sfChart.IsVisible = false;
            this.sfChart.ColorModel.Palette = Syncfusion.SfChart.XForms.ChartColorPalette.Pastel;
            this.tableChart.IsVisible = false;

            // A dismissed or unmatched choice falls through the switch and keeps the current mode,
            // so nothing is redrawn. Exceptions, including those from the redraw, are reported
            // through Messages.Error instead of escaping the async lambda.
            this.changeGridPlotCalcolo = new Command(new Action(async () =>
            {
                try
                {
                    string action = await DisplayActionSheet("Seleziona una modalità di calcolo", null, null,
                    "Incidenza", "Scostamento", "Progressivo scalare");

                    var tipoCalcolo = currTipoCalcolo;
                    switch (action)
                    {
                        case "Incidenza":
                            tipoCalcolo = TipoCalcolo.Incidenza;
                            break;

                        case "Scostamento":
                            tipoCalcolo = TipoCalcolo.Scostamento;
                            break;

                        case "Progressivo scalare":
                            tipoCalcolo = TipoCalcolo.Progressivo;
                            break;
                    }

                    // Redraws only on a real change. The grid is cleared first because
                    // UpdatePlotGridView only appends rows, columns and children.
                    if (tipoCalcolo != currTipoCalcolo)
                    {
                        currTipoCalcolo = tipoCalcolo;
                        ClearGridPlotData();
                        UpdatePlotGridView(this.viewModel.Series);
                    }
                }
                catch (Exception ex)
                {
                    App.Current.Messages.Error(ex);
                }

            }));

            this.changeGridPlotValue = new Command(new Action(async () =>
            {
                try
                {
                    // Maps each Meta to the StatVal property named by ValFieldName, taken from
                    // both QtaDefDim and ValDefDim of every view of the current item. When two
                    // views share a Meta the first one seen wins, and the Meta strings become the
                    // sheet's options.
                    var dims = new Dictionary<string, string>();
                    foreach (var statVista in this.viewModel.CurrentStatItem.StatViste)
                    {
                        if (statVista.QtaDefDim != null && !dims.ContainsKey(statVista.QtaDefDim.Value.Meta))
                        {
                            dims.Add(statVista.QtaDefDim.Value.Meta, statVista.QtaDefDim.Value.ValFieldName);
                        }

                        if (statVista.ValDefDim != null && !dims.ContainsKey(statVista.ValDefDim.Value.Meta))
                        {
                            dims.Add(statVista.ValDefDim.Value.Meta, statVista.ValDefDim.Value.ValFieldName);
                        }
                    }

                    var result = await DisplayActionSheet("Seleziona una valore fra quelli disponibile", null, null, dims.Keys.ToArray());
                    // A dismissed sheet gives null or empty and leaves everything unchanged.
                    if (!String.IsNullOrEmpty(result))
                    {
                        var fieldName = dims[result];
                        if (fieldName != currValDimField)
                        {
                            // Reads the named property by reflection from each value's StatVal and
                            // overwrites Value in place, so the series held by the view model keep
                            // the new numbers after the redraw. The unboxing cast requires the
                            // property's value to be a decimal.
                            var fieldPropertyInfo = typeof(StatVal).GetProperty(fieldName);
                            foreach (var values in this.viewModel.Series.Values)
                            {
                                foreach (var value in values)
                                {
                                    value.Value = (decimal)fieldPropertyInfo.GetValue(value.StatVal);
                                }
                            }

                            currValDimField = fieldName;
                            currValDimFieldDes = result;
                            ClearGridPlotData();
                            UpdatePlotGridView(this.viewModel.Series);
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.Current.Messages.Error(ex);
                }
            }));

            this.imageSourceDotSelected = ImageSource.FromFile("DotSelected");
            this.imageSourceDotUnselected = ImageSource.FromFile("DotUnselected");
        }

        /// <summary>
        /// Unsubscribes from the previous view model and subscribes to the new one, so a page
        /// rebound several times keeps one handler and stops reacting to the old model.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (this.viewModel != null)
            {
                this.viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            base.OnBindingContextChanged();

            this.viewModel = this.BindingContext as StatisticPageViewModel;

            if (this.viewModel != null)
            {
                this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // A new Series redraws the current item; with no current item all four statistics
                // views are hidden.
                if (e.PropertyName == "Series")
                {
                    var statVista = this.viewModel.CurrentStatItem;
                    if (statVista != null)
                    {
                        UpdateStatisticView(statVista);
                    }
                    else
                    {
                        this.listViewPlotTableView.IsVisible =
                            this.buttonToggleTabularPlot.IsVisible = false;
                        this.sfChart.IsVisible = false;
                        this.tableChart.IsVisible = false;
                    }
                }
                else if(e.PropertyName == "IsFilterTbAgentiVisible" || e.PropertyName == "IsFilterTbRaggrVisible")
                {
                    // Altrimenti non viene effettuato un nuovo Layout
                    this.gridMain.ForceLayout();
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        /// <summary>
        /// Clears the grid first in every branch, so switching to the table or the chart leaves no
        /// stale grid children. Each view it shows is visible only while viewModel.IsEmpty is
        /// false.
        /// </summary>
        void UpdateStatisticView(StatItemViewModel statVista)
        {
            ClearGridPlotData();
            if (statVista.IsTablular)
            {
                this.tableChart.IsVisible = !this.viewModel.IsEmpty;
                this.listViewPlotTableView.IsVisible =
                    this.buttonToggleTabularPlot.IsVisible = false;
                this.sfChart.IsVisible = false;

                UpdateTableView(this.viewModel.Series, statVista);
            }
            else
            {
                this.tableChart.IsVisible = false;

                // Value 1 selects the grid; any other value shows the chart.
                if (Application.Current.UserPreferences.StatisticPlotLastView == 1)
                {
                    this.buttonToggleTabularPlot.Source = "GraphView.png";
                    this.listViewPlotTableView.IsVisible =
                        this.buttonToggleTabularPlot.IsVisible = !this.viewModel.IsEmpty;
                    this.sfChart.IsVisible = false;

                    UpdatePlotGridView(this.viewModel.Series);
                }
                else
                {
                    this.buttonToggleTabularPlot.Source = "GridView.png";
                    this.buttonToggleTabularPlot.IsVisible = !this.viewModel.IsEmpty;
                    this.sfChart.IsVisible = !this.viewModel.IsEmpty;
                    this.listViewPlotTableView.IsVisible = false;

                    UpdateChartView(this.viewModel.Series);
                }
            }
        }

        /// <summary>
        /// Removes all children and definitions, since UpdatePlotGridView builds on whatever the
        /// grid already holds.
        /// </summary>
        void ClearGridPlotData()
        {
            this.gridPlotTable.Children.Clear();
            this.gridPlotTable.ColumnDefinitions.Clear();
            this.gridPlotTable.RowDefinitions.Clear();
        }

        /// <summary>
        /// The series are built by the view model from viewModel.Series. BatchBegin and BatchCommit
        /// group the clear and the adds, and the finally commits even if building a series throws.
        /// </summary>
        void UpdateChartView(IDictionary<object, List<StatValue>> series)
        {
            this.sfChart.BatchBegin();
            try
            {
                this.sfChart.Series.Clear();
                foreach (var seria in this.viewModel.CreateChartColumnSeries(this.viewModel.Series))
                {
                    this.sfChart.Series.Add(seria);
                }
            }
            finally
            {
                this.sfChart.BatchCommit();
            }
        }

        /// <summary>
        /// Builds the table in two passes. The first adds one cell per view of the item, showing
        /// "0", grouped into sections keyed by lower-cased Gruppo, with a null Gruppo keyed as "".
        /// The second overwrites the text of the cell whose label matches each value's Des,
        /// ignoring case. A view with no value keeps "0", and a value with no matching cell gets a
        /// new cell in its section. When several series hold the same Des, the last one processed
        /// wins.
        /// </summary>
        void UpdateTableView(IDictionary<object, List<StatValue>> series, StatItemViewModel statVista)
        {
            var tabelSections = new Dictionary<string, TableSection>();
            foreach (var itemStat in statVista.StatViste)
            {
                TableSection section;
                var grName = (itemStat.Gruppo ?? "").ToLower();
                if (!tabelSections.TryGetValue(grName, out section))
                {
                    // The section title keeps the casing of the first Gruppo seen for that key.
                    section = new TableSection(itemStat.Gruppo);
                    tabelSections.Add(grName, section);
                }

                var cell = new ViewCell
                {
                    View = new BriraRa.Forms.Views.TextCellView
                    {
                        Label = itemStat.Des,
                        Text = "0"
                    }
                };

                section.Add(cell);
            }

            foreach (var serie in series)
            {
                var values = serie.Value;
                // Sorts the series' own list in place by the view's Key.Cod, so later readers of
                // viewModel.Series see the new order too; it also sets the order in which new
                // cells are appended.
                values.Sort((StatValue a, StatValue b) =>
                {
                    return a.StatVista.Key.Cod.CompareTo(b.StatVista.Key.Cod);
                });

                foreach (var value in values)
                {
                    var grName = (value.StatVista.Gruppo ?? "").ToLower();
                    TableSection section;
                    if (!tabelSections.TryGetValue(grName, out section))
                    {
                        section = new TableSection(value.StatVista.Gruppo);
                        tabelSections.Add(grName, section);
                    }

                    // The casts hold because every cell added to these sections is a ViewCell
                    // wrapping a TextCellView.
                    var cell = section
                      .FirstOrDefault(c => String.Compare(value.StatVista.Des, ((BriraRa.Forms.Views.TextCellView)((ViewCell)c).View).Label, true) == 0) as ViewCell;

                    if (cell == null)
                    {
                        cell = new ViewCell
                        {
                            View = new BriraRa.Forms.Views.TextCellView
                            {
                                Label = value.StatVista.Des,
                                Text = value.Value.GetValueOrDefault().ToString(Application.Current.MoneyDisplayFormat)
                            }
                        };

                        section.Add(cell);
                    }
                    else
                    {
                        ((BriraRa.Forms.Views.TextCellView)cell.View).Text = value.Value.GetValueOrDefault().ToString(Application.Current.MoneyDisplayFormat);
                    }
                }
            }

            var root = new TableRoot();
            root.Add(tabelSections.Values);

            this.tableChart.Root = root;
        }

        /// <summary>
        /// Row 0 holds the column titles and the two header buttons, row 1 the unit captions, rows
        /// from rowYOffset one per label, and then comes the totals row. Column 0 holds row labels,
        /// and each series key gets a column from 1 on. Callers clear the grid first, and
        /// BatchCommit in finally runs even if a step throws.
        /// </summary>
        void UpdatePlotGridView(IDictionary<object, List<StatValue>> series)
        {
            this.gridPlotTable.BatchBegin();
            try
            {
                var labels = new List<string>();
                var yLabels = new List<KeyValuePair<string, YLabel>>();

                View view;

                // The running-total column shows full currency amounts and gets 100 units;
                // percentages fit in 48.
                var width = currTipoCalcolo == TipoCalcolo.Progressivo ? 100 : 48;

                // Disabled when every series is empty, and also when there are no series at all.
                this.gridPlotTable.IsEnabled = series.Values.Any((List<StatValue> values) =>
                {
                    return values.Count > 0;
                });

                foreach (var serie in series)
                {
                    labels.Add(serie.Key.ToString());
                    foreach (var item in serie.Value)
                    {
                        var label = item.Label;
                        // Rows are unique by label, ignoring case. Two different labels that
                        // share an OrderKey, or that both have none (stored as ""), keep the
                        // order in which they were first seen.
                        if (!yLabels.Any(kvp => String.Compare(kvp.Value.Label, label, true) == 0))
                        {
                            // Aggiungo su orderKey per mantenere ordinamento originale
                            yLabels.Add(new KeyValuePair<string, YLabel>(item.StatVal.OrderKey ?? "", new YLabel { Label = label, DefDim = item.StatVal.LabelStatVistaDefDim }));
                        }
                    }
                }

                // Each key is padded on the left with underscores to 50 characters before a
                // case-insensitive comparison. Keys of equal length compare as usual, while for
                // keys of different length, such as "9" and "10", the shorter key's extra
                // underscores are compared against the longer key's leading characters.
                labels.Sort((string a, string b) =>
                {
                    return String.Compare(a.PadLeft(50, '_'), b.PadLeft(50, '_'), true);
                });

                // Ordered by OrderKey with the default string comparer; labels with no OrderKey
                // carry "" and so come before any that have one.
                var yLabelsOrder = yLabels
                    .OrderBy(kvp => kvp.Key)
                    .Select(kvp => kvp.Value)
                    .ToList();

                // Column 0 takes two star units and each series column one, so with three series
                // the label column gets 2/5 of the width.
                this.gridPlotTable.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                this.gridPlotTable.RowDefinitions.Add(new RowDefinition { Height = 32 });
                this.gridPlotTable.RowDefinitions.Add(new RowDefinition { Height = 24 });

                for (int col = 0; col < labels.Count; col++)
                {
                    this.gridPlotTable.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    view = new Label
                    {
                        Text = labels[col] ?? "",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.MiddleTruncation
                    };

                    Grid.SetColumn(view, col + 1);
                    Grid.SetRow(view, 0);
                    this.gridPlotTable.Children.Add(view);

                    var stackValue = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.White,
                        Spacing = 0
                    };

                    // The caption is "q.tà" only when the chosen value description equals "qta"
                    // ignoring case; otherwise it is "importo".
                    view = new Label()
                    {
                        Text = String.Compare(currValDimFieldDes, "qta", true) == 0 ? "q.tà" : "importo",
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        BackgroundColor = Color.Default,
                    };

                    stackValue.Children.Add(view);

                    // The chained assignment also sets the page's own MinimumWidthRequest to
                    // width. The unit is "€" for the running total and "%" for the other two
                    // modes.
                    view = new Label()
                    {
                        Text = currTipoCalcolo == TipoCalcolo.Progressivo ? "€" : "%",
                        WidthRequest = this.MinimumWidthRequest = width,
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        BackgroundColor = Color.Default,

                    };

                    stackValue.Children.Add(view);

                    Grid.SetColumn(stackValue, col + 1);
                    Grid.SetRow(stackValue, 1);
                    this.gridPlotTable.Children.Add(stackValue);
                }

                // rowYOffset is 2 here, so label i goes to grid row i + 2, and the row added next
                // is the one label 0 uses.
                var rowYOffset = this.gridPlotTable.RowDefinitions.Count;
                this.gridPlotTable.RowDefinitions.Add(new RowDefinition { Height = 32 });

                // Statistics other than the current one, which are the candidates for switching
                // from a row label.
                var statItemToOpen = this.viewModel.StatItems.Where(stat => stat != this.viewModel.CurrentStatItem).ToList();

                // These two cache the candidate list between consecutive rows. It is recomputed
                // only when the row's DefDim field changes, ignoring case. A row without DefDim
                // reuses the list of the row before it, or null at the top.
                string previousYFieldName = null;
                List<StatItemViewModel> statsItems = null;

                // One command is shared by all tappable labels; the row and its candidates arrive
                // as the NavigateStatCommandArgs parameter.
                var navigateStatCommand = new Command<NavigateStatCommandArgs> (async (args) =>
                {
                    try
                    {
                        // Each option is the statistic's Des plus the Des of its first view, and
                        // the choice is matched back on that same text ignoring case, so two
                        // statistics with equal text resolve to the first one. Cancelling returns
                        // "Annulla", which matches no option unless one has that text, and changes
                        // nothing.
                        var options = args.StatItems.Select(stat => stat.Stat.Des + " - " + stat.StatViste.First().Des).ToArray();
                        var statLabel = args.YLabel;
                        var selected = await DisplayActionSheet(statLabel.Label, "Annulla", null, options);
                        if (!string.IsNullOrEmpty(selected))
                        {
                            var statVista = args.StatItems.FirstOrDefault(stat => String.Compare(stat.Stat.Des + " - " + stat.StatViste.First().Des, selected, true) == 0);
                            if (statVista != null)
                            {
                                // CurrentStatItem is switched before any filter is selected. The
                                // agent filter applies only to rows whose dimension Meta is
                                // TbAgenti.Cod, matching the row label against the agent's Des
                                // ignoring case; an unmatched label leaves the filter unchanged.
                                this.viewModel.CurrentStatItem = statVista;
                                if(String.Compare(statLabel.DefDim?.Meta, "TbAgenti.Cod", true) == 0 && this.viewModel.FilterTbAgentiViewModel != null)
                                {
                                    var agente = this.viewModel.FilterTbAgentiViewModel.TbAgenti
                                        .FirstOrDefault(item => String.Compare(item.TbAgente.Des, statLabel.Label, true) == 0);

                                    if(agente != null)
                                    {
                                        this.viewModel.FilterTbAgentiViewModel.SelectTbAgente(agente);
                                    }
                                }

                                // Same matching for rows on TbRaggr.Cod; a DefDim has one Meta, so
                                // at most one of the two filters changes.
                                if (String.Compare(statLabel.DefDim?.Meta, "TbRaggr.Cod", true) == 0 && this.viewModel.FilterTbRaggrViewModel != null)
                                {
                                    var raggr = this.viewModel.FilterTbRaggrViewModel.TbRaggr
                                        .FirstOrDefault(item => String.Compare(item.TbRaggr.Des, statLabel.Label, true) == 0);

                                    if (raggr != null)
                                    {
                                        this.viewModel.FilterTbRaggrViewModel.SelectTbRaggr(raggr);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Current.Messages.Error(ex);
                    }

                });

                for (int row = 0; row < yLabelsOrder.Count; row++)
                {
                    this.gridPlotTable.RowDefinitions.Add(new RowDefinition { Height = 32 });

                    var currentYValue = yLabelsOrder[row];
                    var label = currentYValue.Label;

                    if(currentYValue.DefDim != null)
                    {
                        // A candidate qualifies only if every one of its views has a
                        // filter-supported DefDim on the same FieldName, ignoring case.
                        if(previousYFieldName == null || (String.Compare(previousYFieldName, currentYValue.DefDim.FieldName, true) != 0))
                        {
                            // Quando cambia dimensione
                            statsItems = statItemToOpen.Where(stat => stat.StatViste.All(statVista => statVista.DefDims.Any(defDim => defDim.Value.IsFilterSupported() && String.Compare(defDim.Value.FieldName, currentYValue.DefDim.FieldName, true) == 0)))
                                .ToList();

                            previousYFieldName = currentYValue.DefDim.FieldName;
                        }
                    }

                    var lblLabel = new Label
                    {
                        Text = label + " ",
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.MiddleTruncation,
                        FontSize = 12,
                        BackgroundColor = Color.White
                    };

                    // Only rows with at least one candidate become tappable and are styled as
                    // links; the others stay plain bold text.
                    if ((statsItems?.Count ?? 0) > 0)
                    {
                        lblLabel.TextColor = Color.SteelBlue;
                        lblLabel.TextDecorations = TextDecorations.Underline;
                        lblLabel.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = navigateStatCommand,
                            CommandParameter = new NavigateStatCommandArgs
                            {
                                YLabel = currentYValue,
                                StatItems = statsItems
                            }
                        });
                    }

                    view = lblLabel;

                    Grid.SetColumn(view, 0);
                    Grid.SetRow(view, row + rowYOffset);
                    this.gridPlotTable.Children.Add(view);
                }

                // After this add, the totals row is at RowDefinitions.Count - 2, one below the
                // last label. With three labels, values fill rows 2 to 4 and the totals sit in row
                // 5.
                this.gridPlotTable.RowDefinitions.Add(new RowDefinition { Height = 32 });

                // Totali
                view = new Label
                {
                    Text = "Totale ",
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    BackgroundColor = Color.WhiteSmoke
                };

                Grid.SetColumn(view, 0);
                Grid.SetRow(view, this.gridPlotTable.RowDefinitions.Count - 2);
                this.gridPlotTable.Children.Add(view);

                // Shaded background for the top-left cell, added before the header stack so the
                // stack draws over it.
                view = new BoxView { BackgroundColor = Color.WhiteSmoke };

                Grid.SetColumn(view, 0);
                Grid.SetRow(view, 0);
                this.gridPlotTable.Children.Add(view);

                var stackHeader = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                // Opens the value chooser; its caption uses the same "qta" test as the unit
                // captions.
                var dim = new Button
                {
                    Text = String.Compare(currValDimFieldDes, "qta", true) == 0 ? "Q.tà" : "Valore",
                    BackgroundColor = Color.White,
                    Margin = new Thickness(1),
                    FontSize = 12,
                    WidthRequest = 96,
                    MinimumWidthRequest = 96,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Command = changeGridPlotValue,
                    ImageSource = "Forward.png",
                    ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 2)
                };

                stackHeader.Children.Add(dim);

                // Shows the enum member name, so the running-total mode reads "Progressivo".
                dim = new Button
                {
                    Text = this.currTipoCalcolo.ToString(),
                    BackgroundColor = Color.White,
                    Margin = new Thickness(1),
                    FontSize = 12,
                    MinimumWidthRequest = 64,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Command = changeGridPlotCalcolo,
                    ImageSource = "Forward.png",
                    ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 2)
                };

                stackHeader.Children.Add(dim);

                Grid.SetColumn(stackHeader, 0);
                Grid.SetRow(stackHeader, 0);

                this.gridPlotTable.Children.Add(stackHeader);

                // Totali serie
                for (int row = 0; row < yLabelsOrder.Count; row++)
                {
                    for (int col = 0; col < labels.Count; col++)
                    {
                        view = new BoxView { BackgroundColor = Color.WhiteSmoke };

                        Grid.SetColumn(view, col + 1);
                        Grid.SetRow(view, row + rowYOffset);
                        this.gridPlotTable.Children.Add(view);
                    }
                }

                // Values of the previous series. Their CurrentGridRow was set earlier in this same
                // pass, and Scostamento uses it to find the same row.
                List<StatValue> serieYPrev = null;
                foreach (var serie in series)
                {
                    // The column is found by matching the key's text against the sorted titles
                    // ignoring case, so two keys differing only in case land in the first matching
                    // column.
                    var col = labels.FindIndex((string t) =>
                    {
                        return String.Compare(t, serie.Key.ToString(), true) == 0;
                    });

                    decimal totale = default(decimal);
                    var isLastColumn = col == this.gridPlotTable.ColumnDefinitions.Count - 1;

                    decimal totalSerie = default(decimal);

                    if (currTipoCalcolo == TipoCalcolo.Incidenza)
                    {
                        totalSerie = serie.Value.Count == 0 ? decimal.Zero : serie.Value.Sum(v => v.Value.GetValueOrDefault());
                    }
                    // Column total used by Incidenza, with null values counted as zero: values 30,
                    // 50 and 40 give 120.
                    totalSerie = serie.Value.Count == 0 ? decimal.Zero : serie.Value.Sum(v => v.Value.GetValueOrDefault());

                    // Values are visited in row order so totale accumulates top to bottom; every
                    // label was registered above, so FindIndex always finds the row.
                    foreach (var v in serie.Value.OrderBy(item => yLabelsOrder.FindIndex(t => String.Compare(t.Label, item.Label, true) == 0)).ToList())
                    {
                        var row = yLabelsOrder.FindIndex(t => String.Compare(t.Label, v.Label, true) == 0);

                        // Running sum of the column up to this row: values 10, 20 and 5 show 10,
                        // 30 and 35 in Progressivo, and the final sum is the column total.
                        totale += v.Value.GetValueOrDefault();
                        // Stores the grid position on the value so the next series can find this
                        // row for Scostamento.
                        v.CurrentGridRow = row;
                        v.CurrentGridCol = col;

                        var rowView = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.White,
                            Spacing = 0
                        };

                        if (isLastColumn)
                        {
                            rowView.BackgroundColor = Color.Red;
                            rowView.Padding = new Thickness(0, 0, 4, 0);
                        }

                        view = new Label()
                        {
                            Text = v.Value.GetValueOrDefault().ToString(App.Current.MoneyDisplayFormat) + " ",
                            HorizontalTextAlignment = TextAlignment.End,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                        };

                        rowView.Children.Add(view);

                        var serieValueText = "";
                        var serieValueColor = Color.Default;
                        switch (currTipoCalcolo)
                        {
                            case TipoCalcolo.Scostamento:
                                // The first series processed has nothing to compare with and shows
                                // 0.
                                if (serieYPrev == null)
                                {
                                    serieValueText = "0";
                                }
                                else
                                {
                                    // A row missing from the previous series, a null Value or a
                                    // zero Value all give 0 here, which shows as a green 100.
                                    var serieY = serieYPrev.FirstOrDefault((pv) =>
                                    {
                                        return pv.CurrentGridRow == row;
                                    })?.Value ?? default(decimal);

                                    if (serieY == default(decimal))
                                    {
                                        serieValueText = "100";
                                        serieValueColor = Color.Green;
                                    }
                                    else
                                    {
                                        // Percent change, rounded by decimal Math.Round with
                                        // halves to even. With a previous 200, a current 250 gives
                                        // 25 in green, 150 gives -25 in red, and 200 gives 0 in
                                        // the default color.
                                        var valueScostamento = Math.Round((v.Value.GetValueOrDefault() - serieY) / serieY * 100);
                                        if(valueScostamento > 0)
                                        {
                                            serieValueColor = Color.Green;
                                        }
                                        else if(valueScostamento < 0)
                                        {
                                            serieValueColor = Color.Red;
                                        }

                                        serieValueText = valueScostamento.ToString();
                                    }
                                }
                                break;
                            case TipoCalcolo.Incidenza:
                                if(totalSerie == decimal.Zero)
                                {
                                    serieValueText = "0";
                                }
                                else
                                {
                                    // 30 out of a total of 120 gives 25; halves round to even, so
                                    // 12.5 shows as 12.
                                    var valueIncidenza = Math.Round(v.Value.GetValueOrDefault() / totalSerie * 100); // incidenza sulla serie in quella colonna
                                    serieValueText = valueIncidenza.ToString();
                                    serieValueColor = Color.DarkBlue;
                                }
                                break;
                            case TipoCalcolo.Progressivo:
                                serieValueText = totale.ToString(App.Current.MoneyDisplayFormat);
                                serieValueColor = Color.DarkBlue;
                                break;
                        }

                        view = new Label()
                        {
                            Text = serieValueText,
                            WidthRequest = this.MinimumWidthRequest = width,
                            HorizontalTextAlignment = TextAlignment.End,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            TextColor = serieValueColor
                        };

                        rowView.Children.Add(view);

                        Grid.SetColumn(rowView, col + 1);
                        Grid.SetRow(rowView, row + rowYOffset);
                        this.gridPlotTable.Children.Add(rowView);
                    }

                    // The next series compares with this one in the dictionary's enumeration
                    // order, which need not match the sorted column order.
                    serieYPrev = serie.Value;

                    var rowTotalView = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.White,
                        Spacing = 0
                    };

                    if (isLastColumn)
                    {
                        rowTotalView.Padding = new Thickness(0, 0, 4, 0);
                    }

                    view = new Label()
                    {
                        Text = totale.ToString(App.Current.MoneyDisplayFormat) + " ",
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        BackgroundColor = Color.WhiteSmoke
                    };

                    rowTotalView.Children.Add(view);

                    // In the percentage modes an empty spacer of the same width keeps the total
                    // aligned with the values above it; in the running-total mode the total fills
                    // the cell.
                    if (currTipoCalcolo != TipoCalcolo.Progressivo)
                    {
                        view = new Label()
                        {
                            Text = "",
                            WidthRequest = this.MinimumWidthRequest = width,
                            HorizontalTextAlignment = TextAlignment.End,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.WhiteSmoke,
                            LineBreakMode = LineBreakMode.TailTruncation

                        };

                        rowTotalView.Children.Add(view);
                    }

                    Grid.SetColumn(rowTotalView, col + 1);
                    // Same totals row as the "Totale " label in column 0.
                    Grid.SetRow(rowTotalView, this.gridPlotTable.RowDefinitions.Count - 2);
                    this.gridPlotTable.Children.Add(rowTotalView);
                }
            }
            finally
            {
                this.gridPlotTable.BatchCommit();
            }
        }

        /// <summary>
        /// Flips the preference between 0 (chart) and 1 (grid); any other stored value becomes 0.
        /// The current item is then redrawn with the new choice.
        /// </summary>
        public void OnButtonToggleTabularPlot_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Application.Current.UserPreferences.StatisticPlotLastView == 0)
                {
                    Application.Current.UserPreferences.StatisticPlotLastView = 1;
                }
                else
                {
                    Application.Current.UserPreferences.StatisticPlotLastView = 0;
                }

                UpdateStatisticView(this.viewModel.CurrentStatItem);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
