/*
 * Shows a search box above a list whose rows are built in code from the bindings of a
 * SearchListViewModel taken from the BindingContext. Typing in the box runs the view model's
 * Search, and choosing a row writes it to the view model's SelectedItem. When the view model
 * reports a new Results value, the box text is brought in line with LastSearchText while the text
 * handler is detached, so that sync does not start another search. The row template reads the view
 * model each time a cell is made, so a view model must be bound before rows are built.
 */
using One.Forms.ViewModels;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace One.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchListView : ContentView
    {
        /// <summary>
        /// Static lists, so every row's label shares the same style class list.
        /// </summary>
        static readonly System.Collections.Generic.List<string> TextStyles = new System.Collections.Generic.List<string> { "SearchResultText" };
        static readonly System.Collections.Generic.List<string> DetailStyles = new System.Collections.Generic.List<string> { "SearchResultDetail" };

        object initialSelectedItem;
        SearchListViewModel viewModel;

        public SearchListView()
        {
            this.InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                this.listViewResults.RowHeight = 60;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                this.listViewResults.RowHeight = 40;
            }

            // Runs once per created cell, copying whatever TextBinding and DetailBinding the view
            // model holds at that moment.
            var mainTemplate = new DataTemplate(() =>
            {
                var viewCell = new ViewCell();

                var grid = new Grid
                {
                    Padding = new Thickness(8, 0),
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                viewCell.View = grid;

                Label label = new Label();
                Grid.SetRow(label, 0);
                grid.Children.Add(label);
                // Each label gets a fresh copy from CreateNewBinding, so the view model's template
                // binding is never applied to a target itself.
                label.SetBinding(Label.TextProperty, this.CreateNewBinding(this.viewModel.TextBinding));

                label.StyleClass = TextStyles;
                label.LineBreakMode = LineBreakMode.TailTruncation;
                label.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                label.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                label.VerticalTextAlignment = TextAlignment.Center;

                // The detail row is added only when a DetailBinding is set; otherwise the second
                // Auto row stays empty.
                if (this.viewModel.DetailBinding != null)
                {
                    label = new Label();
                    Grid.SetRow(label, 1);
                    grid.Children.Add(label);

                    label.StyleClass = DetailStyles;
                    label.HorizontalOptions = LayoutOptions.FillAndExpand;
                    label.VerticalOptions = LayoutOptions.Fill;
                    label.VerticalTextAlignment = TextAlignment.Center;
                    label.LineBreakMode = LineBreakMode.TailTruncation;
                    label.SetBinding(Label.TextProperty, this.CreateNewBinding(this.viewModel.DetailBinding));
                    // A dynamic resource, so the color follows later changes to DetailTextColor.
                    label.SetDynamicResource(Label.TextColorProperty, "DetailTextColor");
                }

                return viewCell;
            });

            this.listViewResults.ItemTemplate = mainTemplate;
            this.listViewResults.ItemSelected += ListViewResults_ItemSelected;

            this.search.TextChanged += Search_TextChanged;
        }

        /// <summary>
        /// Copies a Binding property by property, keeping its Source. A MultiBinding is copied with
        /// each child copied recursively. Any other binding type throws NotSupportedException.
        /// </summary>
        BindingBase CreateNewBinding(BindingBase template)
        {
            if (template is Binding binding)
            {
                return new Binding(binding.Path, binding.Mode, binding.Converter, binding.ConverterParameter, binding.StringFormat, binding.Source)
                {
                    TargetNullValue = binding.TargetNullValue
                };
            }
            else if (template is MultiBinding multiBinding)
            {
                // A MultiBinding over two Bindings yields a new MultiBinding over two new
                // Bindings, and nested MultiBindings recurse the same way.
                var bindings = new System.Collections.Generic.List<BindingBase>(multiBinding.Bindings.Count);
                foreach (var b in multiBinding.Bindings)
                    bindings.Add(this.CreateNewBinding(b));

                var newMultiBinding = new MultiBinding
                {
                    Bindings = bindings,
                    Converter = multiBinding.Converter,
                    ConverterParameter = multiBinding.ConverterParameter,
                    FallbackValue = multiBinding.FallbackValue,
                    Mode = multiBinding.Mode,
                    StringFormat = multiBinding.StringFormat,
                    TargetNullValue = multiBinding.TargetNullValue
                };

                return newMultiBinding;
            }

            throw new NotSupportedException($"Tipo binding non supportato {template.GetType()}: {template.ToString()}");
        }

        private void ListViewResults_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Skips deselection (null) and the item the view model already holds, so the
                // initial selection set in OnBindingContextChanged does not write back.
                if (e.SelectedItem == null || e.SelectedItem == this.viewModel.SelectedItem) return;

                this.viewModel.SelectedItem = e.SelectedItem;
            }
            catch (Exception ex)
            {
                // Errors from the view model go to the app's message service instead of escaping
                // the event handler.
                OneApp.Current?.Messages.Error(ex);
            }
        }

        /// <summary>
        /// async void, so exceptions can only be handled here, never by the caller.
        /// </summary>
        private async void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty or null text runs the parameterless Search. Otherwise the current box text
                // is passed.
                if (string.IsNullOrEmpty(e.NewTextValue))
                    await this.viewModel.Search();
                else
                    await this.viewModel.Search(this.search.Text);

            }
            catch (Exception ex)
            {
                OneApp.Current?.Messages.Error(ex);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.viewModel.Results))
            {
                try
                {
                    // Detached so that setting Text below does not re-enter Search_TextChanged.
                    // The finally block reattaches it even if the setter throws.
                    this.search.TextChanged -= Search_TextChanged;

                    // Case-insensitive, with null read as empty: box "abc" against "ABC" leaves
                    // the text alone, while "ab" against "abc" replaces it.
                    if (string.Compare(this.search.Text ?? "", this.viewModel.LastSearchText ?? "", true) != 0)
                    {
                        this.search.Text = this.viewModel.LastSearchText;
                    }
                }
                finally
                {
                    this.search.TextChanged += Search_TextChanged;
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Stops listening to the previous view model before switching.
            if (this.viewModel != null)
            {
                this.viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            this.viewModel = this.BindingContext as SearchListViewModel;

            // A context of any other type leaves viewModel null with no subscription.
            if (this.viewModel == null) return;

            // Starts the list on the view model's current selection.
            this.listViewResults.SelectedItem = this.initialSelectedItem = this.viewModel.SelectedItem;

            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Moves focus from this view to the search entry whenever IsFocused turns true.
            if (propertyName == nameof(IsFocused) && this.IsFocused)
            {
                this.search.Focus();
            }
        }

        public void FocusSearchText()
        {
            this.search.Focus();
        }
    }
}
