// The device's screen as text: what is on it (the page title, toolbar, the closed drawer's entries, the visible
// labels, fields, buttons, switches, pickers, list rows with their context actions, the current card or carousel
// item, a chart's points, a map's pins, a calendar, a drawing area; then open popups, toasts and dialogs above the
// page) and what can be touched on it. A screen is taken on the main thread, after it is laid out as Android's
// renderers would (the device's screen size, a list's rows at its width), and a touch acts on the screen it was
// taken from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    sealed class Screen
    {
        const int MaxRows = 200;

        /// <summary>Something that can be touched: by one of its names, with tap, or with type when it takes text.</summary>
        sealed class Target
        {
            public string[] Names;
            public Func<string> Tap;
            public Func<string, string> Type;
        }

        readonly StringBuilder text = new StringBuilder();
        readonly List<Target> targets = new List<Target>();
        /// <summary>The text of the first label shown.</summary>
        string firstText;
        /// <summary>The line written last.</summary>
        string lastLine;
        string lastLabel;
        string section;
        /// <summary>The column headings over the list whose row is visited (a grid above the rows).</summary>
        Grid columns;
        /// <summary>The column headings over the rows of the list being visited.</summary>
        Grid headings;
        bool busy;

        public string Text => text.ToString();

        /// <summary>A page is busy or an activity indicator runs, on top (an open dialog waits for the user).</summary>
        public bool Busy => busy;

        public static Screen Take()
        {
            LayOut(Xamarin.Forms.Application.Current);
            var screen = new Screen();
            screen.Draw(Xamarin.Forms.Application.Current);
            return screen;
        }

        void Draw(Xamarin.Forms.Application app)
        {
            text.AppendLine(new string('=', 60));
            var pages = FormsAppCompatActivity.DisplayedPages(app);
            if (pages.Count == 0)
            {
                text.AppendLine("(no page)");
                return;
            }

            var layer = new List<Target>();
            var title = pages.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
            busy = pages.Any(p => p.IsBusy);
            text.AppendLine((title ?? "") + (busy ? "  (busy)" : ""));

            var toolbar = new List<string>();
            var drawer = new List<Target>();
            string menu = null;
            foreach (var page in pages)
            {
                if (page is MasterDetailPage mdp && !mdp.IsPresented && !((IMasterDetailPageController)mdp).ShouldShowSplitMode
                    && !(mdp.Detail is NavigationPage nav && nav.StackDepth > 1))
                {
                    toolbar.Add("[☰]");
                    Add(layer, () => { mdp.IsPresented = true; return null; }, null, "☰");
                    // The closed drawer's entries are named on one line; tapping one opens the drawer and taps it.
                    var closed = new Screen();
                    var inDrawer = new List<Target>();
                    closed.Visit(mdp.Master, inDrawer, null);
                    menu = string.Join(" | ", closed.Text.Split(Environment.NewLine).Where(l => l.StartsWith("- ")).Select(l => l.Substring(2).Split(" | ")[0]));
                    foreach (var target in inDrawer.Where(t => t.Tap != null))
                    {
                        var tap = target.Tap;
                        Add(drawer, () => { mdp.IsPresented = true; return tap(); }, null, target.Names);
                    }
                }
                if (page is TabbedPage tabs)
                {
                    text.AppendLine("tabs: " + string.Join(" ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"[*{c.Title}*]" : $"[{c.Title}]")));
                    foreach (var child in tabs.Children)
                        Add(layer, () => { tabs.CurrentPage = child; return null; }, null, child.Title);
                }
            }
            foreach (var item in pages.SelectMany(p => p.ToolbarItems).Distinct())
            {
                toolbar.Add(Bracket(item.Text, item.IsEnabled));
                Add(layer, () => Enabled(item.IsEnabled, item.Text) ?? Do(() => ((IMenuItemController)item).Activate()), null, item.Text);
            }
            if (toolbar.Count > 0)
                text.AppendLine("toolbar: " + string.Join(" ", toolbar));
            if (!string.IsNullOrEmpty(menu))
                text.AppendLine("menu ☰: " + menu);
            text.AppendLine(new string('-', 60));

            var contentPages = pages.Where(p => !(p is IPageContainer<Page>) && !(p is FlyoutPage)).ToList();
            foreach (var page in contentPages)
            {
                if (contentPages.Count > 1 && page != contentPages.Last())
                    text.AppendLine($"-- {page.Title} --");
                Visit(page, layer, null);
            }
            layer.AddRange(drawer);

            // Above the page: the popup pages, then the toolkit's popups (dialogs of the page); only the top one takes touches.
            targets.AddRange(layer);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                text.AppendLine($"=== popup {popup.Title} ===".Replace("  ", " "));
                Cover(popup);
            }
            foreach (var popup in Xamarin.CommunityToolkit.Extensions.NavigationExtensions.PopupStack)
            {
                text.AppendLine("=== popup ===");
                Cover(popup);
            }
            var toasts = Xamarin.CommunityToolkit.Extensions.ToastExtensions.ShownToasts.Select(t => t.MessageOptions?.Message);
            foreach (var toast in toasts.Where(t => t != null))
                text.AppendLine("toast: " + toast);

            foreach (var dialog in FormsDialog.Open)
            {
                busy = false;
                text.AppendLine($"*** {dialog.Title}".TrimEnd());
                if (!string.IsNullOrEmpty(dialog.Message))
                    text.AppendLine("    " + dialog.Message.Replace("\n", "\n    "));
                targets.Clear();
                text.AppendLine("    " + string.Join(" ", dialog.Buttons.Select(b => $"[{b}]")));
                foreach (var button in dialog.Buttons)
                    Add(targets, () => Do(() => dialog.Press(button)), null, button);
            }
        }

        /// <summary>
        /// Lays the screen out as Android's renderers do: every view on it is on the platform, and each page, popup
        /// page and popup takes its place on the device's screen (then they lay themselves out again as they change).
        /// </summary>
        static void LayOut(Xamarin.Forms.Application app)
        {
            var main = app?.MainPage;
            if (main == null)
                return;
            var screen = new Rectangle(Point.Zero, Xamarin.Forms.Device.Info.ScaledScreenSize);
            foreach (var page in new[] { main }.Concat(main.Navigation.ModalStack).Concat(PopupNavigation.Instance.PopupStack))
                Frame(page, screen);
            // A toolkit popup has the size its XAML gives it, in the middle of the screen.
            foreach (var popup in Xamarin.CommunityToolkit.Extensions.NavigationExtensions.PopupStack)
                Place(popup, new Rectangle(new Point((screen.Width - popup.Size.Width) / 2, (screen.Height - popup.Size.Height) / 2), popup.Size));
        }

        /// <summary>
        /// A page in its bounds, with the room its renderer gives what it holds: a flyout's menu 320 wide on the left
        /// (beside the detail in split mode, else over it), and a navigation page's pages under its bar 56 high.
        /// </summary>
        static void Frame(Page page, Rectangle bounds)
        {
            Enable(page);
            var moved = false;
            if (page is FlyoutPage flyout)
            {
                var split = ((IFlyoutPageController)flyout).ShouldShowSplitMode;
                var menu = new Rectangle(0, 0, Math.Min(320, bounds.Width - 56), bounds.Height);
                var detail = split ? new Rectangle(menu.Width, 0, bounds.Width - menu.Width, bounds.Height) : new Rectangle(Point.Zero, bounds.Size);
                moved = flyout.FlyoutBounds != menu || flyout.DetailBounds != detail;
                flyout.FlyoutBounds = menu;
                flyout.DetailBounds = detail;
            }
            if (page.Bounds != bounds)
                page.Layout(bounds);
            else if (moved)
                page.ForceLayout();
            switch (page)
            {
                case FlyoutPage holder:
                    Frame(holder.Flyout, holder.FlyoutBounds);
                    Frame(holder.Detail, holder.DetailBounds);
                    break;
                case NavigationPage navigation when navigation.CurrentPage != null:
                    var area = new Rectangle(0, 0, bounds.Width, Math.Max(0, bounds.Height - (NavigationPage.GetHasNavigationBar(navigation.CurrentPage) ? 56 : 0)));
                    if (navigation.ContainerArea != area)
                        navigation.ContainerArea = area;
                    break;
            }
        }

        static void Place(VisualElement element, Rectangle bounds)
        {
            Enable(element);
            if (element.Bounds != bounds)
                element.Layout(bounds);
        }

        static void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                Enable(child);
        }

        /// <summary>A list's row, header or footer takes the list's width, and the row's height (else what it asks for).</summary>
        static void Fit(View view, VisualElement list, double height = -1)
        {
            if (list == null || list.Width <= 0)
                return;
            Enable(view);
            if (height <= 0)
                height = view.Measure(list.Width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
            Place(view, new Rectangle(0, 0, list.Width, height));
        }

        /// <summary>
        /// Shows a popup above what is shown so far: its targets take the place of those below it, and what is below
        /// waits for it, so only the popup can be busy.
        /// </summary>
        void Cover(Element popup)
        {
            busy = false;
            var layer = new List<Target>();
            Visit(popup, layer, null);
            targets.Clear();
            targets.AddRange(layer);
        }

        void Visit(Element element, List<Target> layer, View tappable)
        {
            if (element is VisualElement ve && !ve.IsVisible)
                return;
            if (element is View view && Tappable(view))
                tappable = view;

            switch (element)
            {
                case Label label:
                    var caption = TextOf(label);
                    if (caption == null)
                        return;
                    firstText ??= caption;
                    if (tappable != null)
                    {
                        Line(Bracket(caption, tappable.IsEnabled));
                        Add(layer, () => Enabled(tappable.IsEnabled, caption) ?? Do(() => SendTapped(tappable)), null, caption);
                    }
                    else
                    {
                        Line(caption);
                        lastLabel = caption;
                    }
                    return;
                case Button button:
                    var buttonName = string.IsNullOrEmpty(button.Text) ? FileOf(button.ImageSource) ?? "button" : button.Text;
                    Line(Bracket(buttonName, button.IsEnabled));
                    Add(layer, () => Enabled(button.IsEnabled, buttonName) ?? Do(button.SendClicked), null,
                        string.IsNullOrEmpty(button.Text) ? Pictured(button, buttonName) : new[] { buttonName });
                    return;
                case ImageButton imageButton:
                    var name = FileOf(imageButton.Source) ?? "image";
                    Line(Bracket(name, imageButton.IsEnabled));
                    Add(layer, () => Enabled(imageButton.IsEnabled, name) ?? Do(imageButton.SendClicked), null, Pictured(imageButton, name));
                    return;
                case SearchBar search:
                    Field(layer, search, search.Placeholder, search.Text, false, () => search.OnSearchButtonPressed());
                    return;
                case Entry entry:
                    Field(layer, entry, entry.Placeholder, entry.Text, entry.IsPassword, entry.SendCompleted);
                    return;
                case Editor editor:
                    Field(layer, editor, editor.Placeholder, editor.Text, false, editor.SendCompleted);
                    return;
                case Switch toggle:
                    Toggle(layer, toggle, toggle.IsToggled, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox check:
                    Toggle(layer, check, check.IsChecked, () => check.IsChecked = !check.IsChecked);
                    return;
                case Picker picker:
                    var choices = picker.Items.ToList();
                    var pickerLabel = LabelOf(picker);
                    var pickerName = picker.Title ?? pickerLabel ?? "picker";
                    var shown = choices.Count <= 10 ? string.Join(" | ", choices) : string.Join(" | ", choices.Take(10)) + $" | ... ({choices.Count})";
                    Line($"{pickerName}: <{(picker.SelectedIndex >= 0 && picker.SelectedIndex < choices.Count ? choices[picker.SelectedIndex] : "")}>  (one of: {shown})");
                    Add(layer, null, value =>
                    {
                        var index = choices.FindIndex(i => Same(i, value));
                        if (index < 0)
                            return $"{pickerName} has no item {value}";
                        picker.SelectedIndex = index;
                        return null;
                    }, pickerName, picker.Title, pickerLabel);
                    return;
                case DatePicker date:
                    var dateName = LabelOf(date) ?? "date";
                    var dateFormat = string.IsNullOrEmpty(date.Format) ? "d" : date.Format;
                    Line($"{dateName}: <{date.Date.ToString(dateFormat)}>");
                    Add(layer, null, value => Parse(value, dateFormat, out DateTime d) ? Do(() => date.Date = d) : "not a date: " + value, dateName);
                    return;
                case TimePicker time:
                    var timeName = LabelOf(time) ?? "time";
                    Line($"{timeName}: <{time.Time}>");
                    Add(layer, null, value => TimeSpan.TryParse(value, out var t) ? Do(() => time.Time = t) : "not a time: " + value, timeName);
                    return;
                case Slider slider:
                    Number(layer, slider);
                    return;
                case Image image when tappable != null:
                    Picture(layer, image, image.Source, tappable);
                    return;
                case FFImageLoading.Forms.CachedImage cached when tappable != null:
                    Picture(layer, cached, cached.Source, tappable);
                    return;
                case Xamarin.Plugin.Calendar.Controls.Calendar calendar:
                    var calendarName = LabelOf(calendar) ?? "calendar";
                    Line($"{calendarName}: <{calendar.SelectedDate:d}>  (a day from {calendar.MinimumDate:d} to {calendar.MaximumDate:d})");
                    Add(layer, null, value => Parse(value, "d", out DateTime day) ? Do(() => calendar.TapDay(day)) : "not a date: " + value, calendarName, "calendar");
                    return;
                case SkiaSharp.Views.Forms.SKCanvasView canvas when canvas.EnableTouchEvents:
                    Line("[drawing area]");
                    Add(layer, () => Do(() => Stroke(canvas)), null, "drawing area");
                    return;
                case PanCardView.CarouselView cards when cards.Children.Count > 0:
                    // Only the card at SelectedIndex is visible; a swipe shows the one before or after it.
                    Line($"(card {cards.SelectedIndex + 1} of {cards.Children.Count})  [previous card] [next card]");
                    Add(layer, () => cards.SelectedIndex > 0 ? Do(() => cards.SelectedIndex--) : "this is the first card", null, "previous card");
                    Add(layer, () => cards.SelectedIndex < cards.Children.Count - 1 ? Do(() => cards.SelectedIndex++) : "this is the last card", null, "next card");
                    break;
                case Syncfusion.SfChart.XForms.SfChart chart:
                    foreach (var series in chart.Series)
                    {
                        var points = series.ItemsSource?.Cast<object>().Select(p => $"{Value(p, series.XBindingPath)} {Value(p, series.YBindingPath)}").ToList() ?? new List<string>();
                        Line($"(chart {series.Label}: {string.Join("; ", points.Take(24))}{(points.Count > 24 ? "; ..." : "")})".Replace("chart :", "chart:"));
                    }
                    return;
                case Xamarin.Forms.Maps.Map map:
                    VisitMap(map, layer);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        busy = true;
                        Line("(working...)");
                    }
                    return;
                case ListView list:
                    VisitList(list, layer);
                    return;
                case ItemsView items:
                    VisitItems(items, layer);
                    return;
                case TableView table:
                    var model = ((ITableViewController)table).Model;
                    foreach (var tableSection in table.Root)
                    {
                        if (!string.IsNullOrEmpty(tableSection.Title))
                            Line("# " + tableSection.Title);
                        section = lastLabel = string.IsNullOrEmpty(tableSection.Title) ? null : tableSection.Title;
                        foreach (var cell in tableSection)
                            Row(layer, cell, () => Do(() => model.RowSelected(cell)));
                    }
                    section = null;
                    return;
            }
            // In a grid a field takes the label beside it in its row, else the one above it in its column, else the
            // label met before the grid.
            var grid = element as Grid;
            var outer = lastLabel;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                if (grid != null && child is View cell)
                    lastLabel = Beside(grid, cell) ?? outer;
                Visit(child, layer, tappable);
            }
        }

        /// <summary>A control's label: in a list's row under column headings, the heading over it; else the label met last.</summary>
        string LabelOf(View control)
        {
            if (columns == null || control.Width <= 0)
                return lastLabel;
            var middle = Left(control) + control.Width / 2;
            return columns.Children.Where(h => h.IsVisible && h.Width > 0 && Left(h) <= middle && middle < Left(h) + h.Width).Select(Caption).LastOrDefault(c => c != null)
                ?? lastLabel;
        }

        /// <summary>Where a view stands from the left of the screen.</summary>
        static double Left(Element element)
        {
            double x = 0;
            for (; element != null; element = element.Parent)
                if (element is VisualElement visual)
                    x += visual.X;
            return x;
        }

        /// <summary>The caption of the nearest view on the left of a grid's cell, on its rows; else of the nearest above it, on its columns.</summary>
        static string Beside(Grid grid, View cell)
        {
            int row = Grid.GetRow(cell), column = Grid.GetColumn(cell);
            int rows = Math.Max(1, Grid.GetRowSpan(cell)), columns = Math.Max(1, Grid.GetColumnSpan(cell));
            var others = grid.Children.Where(v => v != cell && v.IsVisible).ToList();
            var left = others.Where(v => Grid.GetRow(v) < row + rows && Grid.GetRow(v) + Math.Max(1, Grid.GetRowSpan(v)) > row
                && Grid.GetColumn(v) + Math.Max(1, Grid.GetColumnSpan(v)) <= column).ToList();
            var above = others.Where(v => Grid.GetColumn(v) < column + columns && Grid.GetColumn(v) + Math.Max(1, Grid.GetColumnSpan(v)) > column
                && Grid.GetRow(v) + Math.Max(1, Grid.GetRowSpan(v)) <= row).ToList();
            string Nearest(List<View> views, Func<View, int> end)
            {
                if (views.Count == 0)
                    return null;
                var edge = views.Max(end);
                return views.Where(v => end(v) == edge).Select(Caption).LastOrDefault(c => c != null);
            }
            return Nearest(left, v => Grid.GetColumn(v) + Math.Max(1, Grid.GetColumnSpan(v)))
                ?? Nearest(above, v => Grid.GetRow(v) + Math.Max(1, Grid.GetRowSpan(v)));
        }

        /// <summary>What a view says as a label: a plain label's text, or the last text of a layout of plain labels only.</summary>
        static string Caption(View view)
        {
            if (view == null || !view.IsVisible || Tappable(view))
                return null;
            switch (view)
            {
                case Label label:
                    return TextOf(label);
                case Layout layout when Plain(layout):
                    return layout.Children.OfType<View>().Select(Caption).LastOrDefault(c => c != null);
                default:
                    return null;
            }
        }

        /// <summary>A label's text, its formatted text if it has one; null where it shows none.</summary>
        static string TextOf(Label label)
        {
            var text = label.FormattedText?.ToString() ?? label.Text;
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }

        /// <summary>A view that shows only text and pictures, nothing to touch.</summary>
        static bool Plain(View view) => !view.IsVisible || !Tappable(view)
            && (view is Label || view is Image || view is BoxView || view is Layout layout && layout.Children.All(c => c is View v && Plain(v)));

        void VisitList(ListView list, List<Target> layer)
        {
            headings = Headings(list, VisitHeader(list, layer));
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int rows = 0;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count && rows < MaxRows; g++)
                {
                    var group = templated.GetGroup(g);
                    var header = group.HeaderContent;
                    if (header is ViewCell headerCell && headerCell.View != null)
                        Fit(headerCell.View, list, RowHeight(header));
                    var headerText = header != null ? CellText(header, layer) : null;
                    if (!string.IsNullOrEmpty(headerText))
                        Line("# " + headerText);
                    section = string.IsNullOrEmpty(headerText) ? null : headerText;
                    for (int i = 0; i < group.Count && rows < MaxRows; i++, rows++)
                    {
                        var cell = group[i];
                        int gi = g, ii = i;
                        Row(layer, cell, () => Do(() => list.NotifyRowTapped(gi, ii, cell)));
                    }
                }
                section = null;
            }
            else
            {
                for (int i = 0; i < templated.Count && rows < MaxRows; i++, rows++)
                {
                    var cell = templated[i];
                    int ii = i;
                    Row(layer, cell, () => Do(() => list.NotifyRowTapped(ii, cell)));
                }
            }
            if (rows == MaxRows)
                Line($"  ... (more rows)");
            headings = null;
        }

        /// <summary>Shows a list's header (a view); answers it.</summary>
        View VisitHeader(ListView list, List<Target> layer)
        {
            if (!(list.Header is View view))
                return null;
            Fit(view, list);
            Visit(view, layer, null);
            return view;
        }

        /// <summary>The grid of column headings above a list's rows: its header, else the view just above it.</summary>
        static Grid Headings(View list, View header)
        {
            if (header != null)
                return header as Grid;
            var siblings = (list.Parent as Layout)?.Children.OfType<View>().ToList();
            return siblings?.Take(siblings.IndexOf(list)).LastOrDefault(v => v.IsVisible) as Grid;
        }

        /// <summary>CollectionView and CarouselView: each item made from the item template with the item as its binding context.</summary>
        void VisitItems(ItemsView items, List<Target> layer)
        {
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (source.Count == 0)
                return;
            // A carousel shows one item at a time: as its renderer does, the host makes the item at Position current.
            if (items is CarouselView carousel && carousel.CurrentItem == null)
                carousel.CurrentItem = source[Math.Clamp(carousel.Position, 0, source.Count - 1)];
            headings = Headings(items, null);
            foreach (var item in source.Take(MaxRows))
                ItemRow(items, item, layer);
            if (source.Count > MaxRows)
                Line($"  ... (more rows)");
            section = null;
            headings = null;
        }

        void ItemRow(ItemsView items, object item, List<Target> layer)
        {
            var view = (View)items.ItemTemplate.CreateContent();
            view.BindingContext = item;
            view.Parent = items;
            Fit(view, items);
            Func<string> tap = () =>
            {
                // A tap on a carousel's other item is a swipe to it.
                if (items is CarouselView carousel)
                    return Do(() =>
                    {
                        carousel.Position = carousel.ItemsSource.Cast<object>().ToList().IndexOf(item);
                        carousel.CurrentItem = item;
                    });
                return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? Do(() => SendTapped(view)) : "this row does nothing when tapped";
            };
            RowOf(layer, view, tap, true, items is CarouselView c && Equals(c.CurrentItem, item) ? " (current)" : "");
        }

        /// <summary>A cell's height as the list gives it: its own, else the list's for even rows; else what it asks for.</summary>
        static double RowHeight(Cell cell)
        {
            if (cell.Height > 0)
                return cell.Height;
            switch (cell.Parent)
            {
                case ListView list when !list.HasUnevenRows && list.RowHeight > 0:
                    return list.RowHeight;
                case TableView table when !table.HasUnevenRows && table.RowHeight > 0:
                    return table.RowHeight;
                default:
                    return -1;
            }
        }

        void Row(List<Target> layer, Cell cell, Func<string> tap)
        {
            if (!cell.IsEnabled)
                tap = () => "this row is disabled";
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    Fit(viewCell.View, cell.Parent as VisualElement, RowHeight(cell));
                    RowOf(layer, viewCell.View, tap, cell.IsEnabled);
                    break;
                case SwitchCell switchCell:
                    Line($"- {switchCell.Text}: {(switchCell.On ? "on" : "off")}" + (cell.IsEnabled ? "" : " (disabled)"));
                    Add(layer, () => Enabled(cell.IsEnabled, switchCell.Text) ?? Do(() => switchCell.On = !switchCell.On), null, switchCell.Text);
                    break;
                case EntryCell entryCell:
                    Line($"- {(string.IsNullOrEmpty(entryCell.Label) ? entryCell.Placeholder : entryCell.Label)}: \"{entryCell.Text}\"");
                    Add(layer, null, value => { entryCell.Text = value; entryCell.SendCompleted(); return null; }, entryCell.Label, entryCell.Placeholder);
                    break;
                default:
                    var line = CellText(cell, layer);
                    Line("- " + line + (cell.IsEnabled ? "" : " (disabled)"));
                    Add(layer, tap, null, line);
                    break;
            }
            // The cell's context actions (a long press shows them): named by their text, also after the row's first text.
            if (cell.ContextActions.Count > 0)
            {
                var shown = lastLine?.TrimEnd() ?? "";
                var head = shown.StartsWith("- ") ? shown.Substring(2).Split(" | ")[0].Trim('[', ']') : "";
                Line("  actions: " + string.Join(" ", cell.ContextActions.Select(a => Bracket(a.Text, a.IsEnabled))));
                foreach (var action in cell.ContextActions.ToList())
                    Add(layer, () => Enabled(action.IsEnabled, action.Text) ?? Do(((IMenuItemController)action).Activate), null, action.Text, head + " " + action.Text);
            }
        }

        /// <summary>A row made of a view: one line of its texts; what it holds can be touched, and the rest of it taps the row.</summary>
        void RowOf(List<Target> layer, View view, Func<string> tap, bool enabled = true, string note = "")
        {
            // Under column headings a row's controls are named by them and its own labels, not by the headings' last.
            var inner = headings != null && headings.Width > 0 ? new Screen { section = section, columns = headings } : new Screen { lastLabel = lastLabel, section = section };
            var first = layer.Count;
            inner.Visit(view, layer, null);
            busy |= inner.busy;
            var parts = inner.Text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            var line = string.Join(" | ", parts);
            if (line.Length == 0)
                return;
            // What the row holds is also named after the row's first text (a label's, else the first thing shown):
            // tap "Cellulare Phone.png", tap "CAFM25 switch".
            var head = inner.firstText != null ? inner.firstText.Split('\n')[0].Trim()
                : parts[0].StartsWith("[") && parts[0].Contains(']') ? parts[0].Substring(1, parts[0].IndexOf(']') - 1) : parts[0];
            foreach (var held in layer.Skip(first))
                held.Names = held.Names.Concat(held.Names.Where(n => !Same(n, head)).Select(n => head + " " + n)).ToArray();
            Line("- " + line + (enabled ? "" : " (disabled)") + note);
            Add(layer, tap, null, new[] { line }.Concat(parts).ToArray());
        }

        static string CellText(Cell cell, List<Target> layer)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " | " + textCell.Detail;
                case ViewCell viewCell when viewCell.View != null:
                    return CellText(viewCell.View, layer);
                default:
                    return cell.ToString();
            }
        }

        static string CellText(View view, List<Target> layer)
        {
            var inner = new Screen();
            inner.Visit(view, layer, null);
            return string.Join(" | ", inner.Text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        void Field(List<Target> layer, InputView input, string placeholder, string value, bool password, Action complete)
        {
            var label = LabelOf(input);
            var shown = password && !string.IsNullOrEmpty(value) ? new string('*', value.Length) : value;
            Line($"{placeholder ?? label ?? "field"}: \"{shown}\"" + (input.IsEnabled && !input.IsReadOnly ? "" : " (read only)"));
            Add(layer, null, typed =>
            {
                if (!input.IsEnabled || input.IsReadOnly)
                    return (placeholder ?? label) + " is read only";
                var controller = (IElementController)input;
                controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                input.Text = typed;
                complete();
                controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                return null;
            }, placeholder, label);
        }

        /// <summary>A picture that takes a tap (an Image, or FFImageLoading's CachedImage): named by its file.</summary>
        void Picture(List<Target> layer, View picture, ImageSource source, View owner)
        {
            var file = FileOf(source) ?? "image";
            Line(Bracket(file, owner.IsEnabled));
            Add(layer, () => Enabled(owner.IsEnabled, file) ?? Do(() => SendTapped(owner)), null, Pictured(picture, file));
        }

        /// <summary>A picture's file, without the folder (a catalogue's picture lies in the data folder).</summary>
        static string FileOf(ImageSource source) =>
            source is FileImageSource picture && !string.IsNullOrEmpty(picture.File) ? System.IO.Path.GetFileName(picture.File) : null;

        /// <summary>
        /// A picture's names: its file, and the text beside it followed by its file, so that two alike on one screen
        /// can be told apart (tap "Tutti i raggruppamenti FilterSettings.png").
        /// </summary>
        static string[] Pictured(View picture, string file)
        {
            var beside = TextBeside(picture);
            return beside == null ? new[] { file } : new[] { file, beside + " " + file };
        }

        /// <summary>
        /// The text beside a view: the first label of the nearest view before it, among the views it stands with, that
        /// shows one, else after it; a view alone in its frame stands where its frame does.
        /// </summary>
        static string TextBeside(View view)
        {
            for (; view.Parent is Layout holder; view = holder)
            {
                var others = ((IElementController)holder).LogicalChildren.OfType<View>().Where(v => v.IsVisible).ToList();
                var at = others.IndexOf(view);
                var beside = others.Take(at).Reverse().Concat(others.Skip(at + 1)).Select(FirstText).FirstOrDefault(t => t != null);
                if (beside != null || others.Count > 1)
                    return beside;
            }
            return null;
        }

        /// <summary>The first line of the first visible label in a view.</summary>
        static string FirstText(View view)
        {
            switch (view)
            {
                case Label label when label.IsVisible:
                    return TextOf(label)?.Split('\n')[0].Trim();
                case Layout layout when layout.IsVisible:
                    return ((IElementController)layout).LogicalChildren.OfType<View>().Select(FirstText).FirstOrDefault(t => t != null);
                default:
                    return null;
            }
        }

        void Toggle(List<Target> layer, View view, bool on, Action flip)
        {
            var label = LabelOf(view) ?? "switch";
            Line($"{label}: [{(on ? "on" : "off")}]");
            Add(layer, () => Enabled(view.IsEnabled, label) ?? Do(flip), null, label);
        }

        void Number(List<Target> layer, Slider slider)
        {
            var label = LabelOf(slider) ?? "value";
            Line($"{label}: <{slider.Value}>");
            Add(layer, null, typed => double.TryParse(typed, NumberStyles.Float, CultureInfo.CurrentCulture, out var v) || double.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                ? Do(() => slider.Value = v) : "not a number: " + typed, label);
        }

        void Line(string line)
        {
            text.AppendLine(line);
            lastLine = line;
        }

        /// <summary>Under a section heading (a table section or a list group) a target is also named "SECTION NAME".</summary>
        void Add(List<Target> layer, Func<string> tap, Func<string, string> type, params string[] names)
        {
            var named = names.Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
            if (section != null)
                named.AddRange(named.Where(n => !Same(n, section)).Select(n => section + " " + n).ToList());
            layer.Add(new Target { Names = named.ToArray(), Tap = tap, Type = type });
        }

        static string Bracket(string caption, bool enabled) => $"[{caption}]" + (enabled ? "" : " (disabled)");

        static string Enabled(bool enabled, string caption) => enabled ? null : caption + " is disabled";

        static string Do(Action action)
        {
            action();
            return null;
        }

        /// <summary>A view that takes a tap: it has a tap gesture or a touch effect's command.</summary>
        static bool Tappable(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || Xamarin.CommunityToolkit.Effects.TouchEffect.GetCommand(view) != null;

        static void SendTapped(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
            Xamarin.CommunityToolkit.Effects.TouchEffect.Tap(view);
        }

        /// <summary>A finger drawn across the canvas from its left to its right, up and down, as one stroke.</summary>
        static void Stroke(SkiaSharp.Views.Forms.SKCanvasView canvas)
        {
            var size = canvas.CanvasSize;
            float width = size.Width > 0 ? size.Width : 400, height = size.Height > 0 ? size.Height : 200;
            void Touch(SkiaSharp.Views.Forms.SKTouchAction action, int step) =>
                canvas.SendTouch(new SkiaSharp.Views.Forms.SKTouchEventArgs(action,
                    new SkiaSharp.SKPoint(width * (0.1f + 0.08f * step), height * (step % 2 == 0 ? 0.6f : 0.4f))));
            Touch(SkiaSharp.Views.Forms.SKTouchAction.Pressed, 0);
            for (int step = 1; step <= 10; step++)
                Touch(SkiaSharp.Views.Forms.SKTouchAction.Moved, step);
            Touch(SkiaSharp.Views.Forms.SKTouchAction.Released, 10);
        }

        /// <summary>The value at a binding path of a chart's item: the app's series name a property of their items.</summary>
        static object Value(object item, string path) => item.GetType().GetProperty(path).GetValue(item);

        /// <summary>The pin whose marker was tapped last: its info window is open.</summary>
        static Xamarin.Forms.Maps.Pin infoWindow;

        /// <summary>A map's pins: a tap on one is a tap on its marker, which opens its info window, which can be tapped too.</summary>
        void VisitMap(Xamarin.Forms.Maps.Map map, List<Target> layer)
        {
            var region = map.VisibleRegion;
            Line($"(map{(region == null ? "" : $" at {region.Center.Latitude:0.####},{region.Center.Longitude:0.####}")}, {map.Pins.Count} pins)");
            foreach (var pin in map.Pins.ToList())
            {
                Line($"- pin [{pin.Label}] {pin.Address} ({pin.Position.Latitude:0.####},{pin.Position.Longitude:0.####})");
                Add(layer, () => Do(() => { infoWindow = pin; pin.SendMarkerClick(); }), null, pin.Label, "pin " + pin.Label);
                if (pin == infoWindow)
                {
                    Line($"  info window: [{pin.Label} - {pin.Address}]");
                    Add(layer, () => Do(pin.SendInfoWindowClick), null, "info window", $"{pin.Label} - {pin.Address}");
                }
            }
        }

        /// <summary>
        /// A date typed as the screen shows it (in the format shown, with the device's culture; a day or month of one
        /// digit too), or in ISO form (2026-12-01).
        /// </summary>
        static bool Parse(string value, string format, out DateTime date)
        {
            var culture = CultureInfo.CurrentCulture;
            var shown = format.Length == 1 ? culture.DateTimeFormat.GetAllDateTimePatterns(format[0]).First() : format;
            var loose = shown.Contains("ddd") || shown.Contains("MMM") ? shown : shown.Replace("dd", "d").Replace("MM", "M");
            return DateTime.TryParseExact(value, new[] { shown, loose }, culture, DateTimeStyles.AllowWhiteSpaces, out date)
                || DateTime.TryParseExact(value, new[] { "yyyy-MM-dd", "yyyy-M-d" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date);
        }

        static string Normal(string s) => string.Join(" ", (s ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).TrimEnd(':', '*', ' ').ToLowerInvariant();

        static bool Same(string a, string b) => Normal(a) == Normal(b);

        /// <summary>The first target with this name, else the first whose name starts with it.</summary>
        Target Find(string name, Func<Target, bool> can)
        {
            var wanted = Normal(name);
            if (wanted.Length == 0)
                return null;
            return targets.FirstOrDefault(t => can(t) && t.Names.Any(n => Normal(n) == wanted))
                ?? targets.FirstOrDefault(t => can(t) && t.Names.Any(n => Normal(n).StartsWith(wanted, StringComparison.Ordinal)));
        }

        public string Tap(string name)
        {
            var target = Find(name, t => t.Tap != null);
            return target == null ? $"nothing to tap called \"{name}\"" : target.Tap();
        }

        /// <summary>LABEL TEXT, or "LABEL" TEXT: the longest label that names a field takes the rest as its text.</summary>
        public string Type(string rest)
        {
            if (rest.StartsWith("\""))
            {
                var end = rest.IndexOf('"', 1);
                if (end > 0)
                {
                    var quoted = Find(rest.Substring(1, end - 1), t => t.Type != null);
                    return quoted == null ? $"no field called \"{rest.Substring(1, end - 1)}\"" : quoted.Type(rest.Substring(end + 1).Trim());
                }
            }
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int n = words.Length; n >= 1; n--)
            {
                var label = string.Join(" ", words.Take(n));
                var target = targets.FirstOrDefault(t => t.Type != null && t.Names.Any(x => Normal(x) == Normal(label)));
                if (target != null)
                    return target.Type(string.Join(" ", words.Skip(n)));
            }
            return $"no field called \"{rest}\"";
        }
    }
}
