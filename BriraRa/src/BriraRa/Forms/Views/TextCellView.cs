/*
 * Builds a four-column row in code and binds every child to this view's own bindable properties
 * with source set to this. That way the row's look follows those properties, while its
 * BindingContext stays free for the caller's bindings. IsEditable chooses between a read-only line
 * (text plus detail) and an Entry over the same Text. The caption stays visible either way and
 * also serves as the entry's placeholder. Typing writes back into Text only while the entry has
 * focus. The two right-hand columns hold an optional forward arrow and an image button that runs
 * ImageButtonCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.Views
{
    /// <summary>
    /// A field of a form: its label over its text (and detail), which can be edited when IsEditable
    /// holds; on the left an optional colour marker, on the right an optional forward arrow and an
    /// optional image button.
    /// </summary>
    public class TextCellView : ContentView
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(TextCellView), null);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCellView), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCellView), null);
        /// <summary>
        /// The caption above the text defaults to size 12, smaller than the text below it.
        /// </summary>
        public static readonly BindableProperty LabelFontSizeProperty = BindableProperty.Create(nameof(LabelFontSize), typeof(double), typeof(TextCellView), 12.0);
        public static readonly BindableProperty TextHorizontalAlignmentProperty = BindableProperty.Create(nameof(TextHorizontalAlignment), typeof(TextAlignment), typeof(TextCellView), TextAlignment.Start);
        public static readonly BindableProperty MarkerColorProperty = BindableProperty.Create(nameof(MarkerColor), typeof(Color), typeof(TextCellView), Color.Transparent);
        public static readonly BindableProperty IsEditableProperty = BindableProperty.Create(nameof(IsEditable), typeof(bool), typeof(TextCellView), false);
        /// <summary>
        /// int.MaxValue by default, which puts no practical limit on what can be typed in the
        /// entry.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TextCellView), int.MaxValue);
        public static readonly BindableProperty LabelTextColorProperty = BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(TextCellView), Color.Gray);
        /// <summary>
        /// Color.Default leaves the colour to the platform, and it applies to both the read-only
        /// text and the entry.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCellView), Color.Default);
        public static readonly BindableProperty LabelFontAttributesProperty = BindableProperty.Create(nameof(LabelFontAttributes), typeof(FontAttributes), typeof(TextCellView), FontAttributes.None);
        public static readonly BindableProperty TextFontAttributesProperty = BindableProperty.Create(nameof(TextFontAttributes), typeof(FontAttributes), typeof(TextCellView), FontAttributes.None);
        public static readonly BindableProperty IsForwardIconVisibleProperty = BindableProperty.Create(nameof(IsForwardIconVisible), typeof(bool), typeof(TextCellView), false);
        public static readonly BindableProperty ImageButtonIconProperty = BindableProperty.Create(nameof(ImageButtonIcon), typeof(ImageSource), typeof(TextCellView), null);
        public static readonly BindableProperty ImageButtonIsVisibleProperty = BindableProperty.Create(nameof(ImageButtonIsVisible), typeof(bool), typeof(TextCellView), false);
        /// <summary>
        /// The image button starts enabled; only its visibility is off by default.
        /// </summary>
        public static readonly BindableProperty ImageButtonIsEnableProperty = BindableProperty.Create(nameof(ImageButtonIsEnable), typeof(bool), typeof(TextCellView), true);
        public static readonly BindableProperty ImageButtonCommandProperty = BindableProperty.Create(nameof(ImageButtonCommand), typeof(ICommand), typeof(TextCellView), null);
        public static readonly BindableProperty ImageButtonCommandParameterProperty = BindableProperty.Create(nameof(ImageButtonCommandParameter), typeof(object), typeof(TextCellView), null);

        public TextCellView()
        {
            // Tail truncation keeps a long caption on one line, ending in an ellipsis, instead of
            // growing the row.
            var label = new Label { LineBreakMode = LineBreakMode.TailTruncation };
            label.SetBinding(Xamarin.Forms.Label.FontSizeProperty, new Binding(nameof(LabelFontSize), source: this));
            label.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Label), source: this));
            label.SetBinding(Xamarin.Forms.Label.TextColorProperty, new Binding(nameof(LabelTextColor), source: this));
            label.SetBinding(Xamarin.Forms.Label.FontAttributesProperty, new Binding(nameof(LabelFontAttributes), source: this));

            // FillAndExpand lets the text take the free width of the line, leaving the detail at
            // its natural size on the right.
            var text = new Label { LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.FillAndExpand };
            text.SetBinding(Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new Binding(nameof(TextHorizontalAlignment), source: this));
            text.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Text), source: this));
            text.SetBinding(Xamarin.Forms.Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            text.SetBinding(Xamarin.Forms.Label.FontAttributesProperty, new Binding(nameof(TextFontAttributes), source: this));

            var detail = new Label { FontSize = 12, TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center };
            detail.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Detail), source: this));
            detail.SetBinding(IsVisibleProperty, new Binding(nameof(Detail), source: this, converter: new One.Forms.Converters.NotNullToBoolConverter()));

            var textLine = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Children = { text, detail } };
            // Visibility comes from IsEditable through InverseBooleanConverter, while the entry
            // below binds to the same property directly.
            textLine.SetBinding(IsVisibleProperty, new Binding(nameof(IsEditable), source: this, converter: new One.Forms.Converters.InverseBooleanConverter()));

            var entry = new Entry();
            // The entry shows Text and writes back only what the user types: a binding of its own back
            // into Text would replace a one-way binding of Text with the value it shows.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.OneWay, source: this));
            // Setting Text from code also raises TextChanged through the one-way binding, so the
            // IsFocused check stops that value from being written back into Text. For example,
            // when code sets Text to "abc" while the entry is unfocused, the entry shows "abc" and
            // Text is not set again. Only typing while focused changes Text.
            entry.TextChanged += (s, e) => { if (entry.IsFocused) Text = e.NewTextValue; };
            // The caption doubles as the placeholder, which shows while the entry is empty.
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Label), source: this));
            entry.SetBinding(Entry.MaxLengthProperty, new Binding(nameof(MaxLength), source: this));
            entry.SetBinding(Entry.TextColorProperty, new Binding(nameof(TextColor), source: this));
            entry.SetBinding(Entry.HorizontalTextAlignmentProperty, new Binding(nameof(TextHorizontalAlignment), source: this));
            // True shows the entry; the default false keeps it hidden.
            entry.SetBinding(IsVisibleProperty, new Binding(nameof(IsEditable), source: this));

            // The arrow loads Forward.png from the app's resources and stays hidden until
            // IsForwardIconVisible is true.
            var forwardIcon = new Image { Source = "Forward.png", WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center };
            forwardIcon.SetBinding(IsVisibleProperty, new Binding(nameof(IsForwardIconVisible), source: this));

            // The transparent background shows only the icon. A tap runs ImageButtonCommand with
            // ImageButtonCommandParameter; with no command bound, a tap does nothing.
            var imageButton = new ImageButton { WidthRequest = 32, HeightRequest = 32, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.Center };
            imageButton.SetBinding(ImageButton.SourceProperty, new Binding(nameof(ImageButtonIcon), source: this));
            imageButton.SetBinding(IsVisibleProperty, new Binding(nameof(ImageButtonIsVisible), source: this));
            imageButton.SetBinding(IsEnabledProperty, new Binding(nameof(ImageButtonIsEnable), source: this));
            imageButton.SetBinding(ImageButton.CommandProperty, new Binding(nameof(ImageButtonCommand), source: this));
            imageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding(nameof(ImageButtonCommandParameter), source: this));

            // The 4-unit strip always takes its column, even in its default Transparent colour.
            // The text is therefore always indented by the strip plus the column spacing.
            var marker = new BoxView { WidthRequest = 4 };
            marker.SetBinding(BoxView.ColorProperty, new Binding(nameof(MarkerColor), source: this));

            // Column 0 holds the marker, column 1 (Star) the text block, and columns 2 and 3
            // (Auto) the arrow and the image button. A hidden arrow or button leaves its Auto
            // column empty.
            var grid = new Grid
            {
                Padding = new Thickness(8, 2),
                ColumnSpacing = 4,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };
            grid.Children.Add(marker, 0, 0);
            // Caption, read-only line and entry are stacked with no spacing in the Star column,
            // centred vertically.
            grid.Children.Add(new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { label, textLine, entry } }, 1, 0);
            grid.Children.Add(forwardIcon, 2, 0);
            grid.Children.Add(imageButton, 3, 0);
            Content = grid;
        }

        /// <summary>
        /// This property hides the Xamarin.Forms Label type in expressions inside the class, which
        /// is why the constructor writes Xamarin.Forms.Label wherever it names the control's
        /// bindable properties.
        /// </summary>
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public double LabelFontSize { get => (double)GetValue(LabelFontSizeProperty); set => SetValue(LabelFontSizeProperty, value); }
        public TextAlignment TextHorizontalAlignment { get => (TextAlignment)GetValue(TextHorizontalAlignmentProperty); set => SetValue(TextHorizontalAlignmentProperty, value); }
        public Color MarkerColor { get => (Color)GetValue(MarkerColorProperty); set => SetValue(MarkerColorProperty, value); }
        public bool IsEditable { get => (bool)GetValue(IsEditableProperty); set => SetValue(IsEditableProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public Color LabelTextColor { get => (Color)GetValue(LabelTextColorProperty); set => SetValue(LabelTextColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public FontAttributes LabelFontAttributes { get => (FontAttributes)GetValue(LabelFontAttributesProperty); set => SetValue(LabelFontAttributesProperty, value); }
        public FontAttributes TextFontAttributes { get => (FontAttributes)GetValue(TextFontAttributesProperty); set => SetValue(TextFontAttributesProperty, value); }
        public bool IsForwardIconVisible { get => (bool)GetValue(IsForwardIconVisibleProperty); set => SetValue(IsForwardIconVisibleProperty, value); }
        public ImageSource ImageButtonIcon { get => (ImageSource)GetValue(ImageButtonIconProperty); set => SetValue(ImageButtonIconProperty, value); }
        public bool ImageButtonIsVisible { get => (bool)GetValue(ImageButtonIsVisibleProperty); set => SetValue(ImageButtonIsVisibleProperty, value); }
        public bool ImageButtonIsEnable { get => (bool)GetValue(ImageButtonIsEnableProperty); set => SetValue(ImageButtonIsEnableProperty, value); }
        public ICommand ImageButtonCommand { get => (ICommand)GetValue(ImageButtonCommandProperty); set => SetValue(ImageButtonCommandProperty, value); }
        public object ImageButtonCommandParameter { get => GetValue(ImageButtonCommandParameterProperty); set => SetValue(ImageButtonCommandParameterProperty, value); }
    }
}
