using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using One.Forms;
using One.Forms.Converters;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using BriraRa.Forms;
using BriraRa.Forms.Converters;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocStorView : ContentView
    {
        Grid gridTitle;
        Label labelTitle;
        ListView listViewDocs;

        /// <summary>
        /// TwoWay mode means a list assigned from inside the view is written back to the bound
        /// source. The default is null, so the view has no documents until a binding supplies them.
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DocStorView), null, BindingMode.TwoWay);
        /// <summary>
        /// Defaults to false, so the title stays hidden unless a caller sets this to true.
        /// </summary>
        public static BindableProperty ShowTitleProperty = BindableProperty.Create(nameof(ShowTitle), typeof(bool), typeof(DocStorView), false, BindingMode.TwoWay);
        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DocStorView), null, BindingMode.TwoWay);
        public static BindableProperty ArticoloProperty = BindableProperty.Create("Articolo", typeof(string), typeof(ArticoloViewModel), null, BindingMode.TwoWay);
        public static BindableProperty PlusClickedCommandProperty = BindableProperty.Create("PlusClickedCommand", typeof(string), typeof(Command), null, BindingMode.TwoWay);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        public DocStorView()
		{
			InitializeComponent();
            // Applies the starting ShowTitle value, since OnPropertyChanged only runs when a
            // property changes.
            UpdateTitleGrid();
		}

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ItemsSourceProperty.PropertyName)
                listViewDocs.ItemsSource = ItemsSource;


            if (propertyName == TitleProperty.PropertyName)
                labelTitle.Text = Title;

            if (propertyName == ShowTitleProperty.PropertyName)
                UpdateTitleGrid();

        }

        void UpdateTitleGrid()
        {
            if (ShowTitle)
            {
                gridTitle.RowDefinitions[0].Height = new GridLength(23);
                gridTitle.RowDefinitions[1].Height = new GridLength(2);
            }
            else
            {
                // Both rows collapse to zero height to hide the title bar.
                gridTitle.RowDefinitions[0].Height = new GridLength(0);
                gridTitle.RowDefinitions[1].Height = new GridLength(0);

            }
        }

        public async void tapGestureRecognizerHeader_Tapped(object sender, EventArgs e)
        {
            // Looked up from the tapped layout rather than this view, so the animation uses that
            // header's own image and label.
            View imageAdd = (View)((AbsoluteLayout)sender).FindByName("imageAdd");
            View labelPlusOne = (View)((AbsoluteLayout)sender).FindByName("labelPlusOne");

            // The handler is async void, so an exception escaping it could not reach a caller; it
            // is reported here instead.
            try
            {
                // Animates only while the add image is visible.
                if (imageAdd.IsVisible)
                {
                    await ProductViewBase.AnimateProductAdd(labelPlusOne, imageAdd);
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex, null);
            }
        }

        /// <summary>
        /// The title header is bound to ProductDocStorViewModel.IsNotEmpty, so it appears only when
        /// there are documents; both spanning rows cover all seven columns.
        /// </summary>
        private void InitializeComponent()
        {
            SetDynamicResource(BackgroundColorProperty, "WindowBackground");

            var layout = new StackLayout { Orientation = StackOrientation.Vertical };

            gridTitle = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            gridTitle.SetBinding(VisualElement.IsVisibleProperty, "ProductDocStorViewModel.IsNotEmpty");
            gridTitle.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorPrimary");

            gridTitle.RowDefinitions.Add(new RowDefinition { Height = 23 });
            gridTitle.RowDefinitions.Add(new RowDefinition { Height = 2 });
            gridTitle.RowDefinitions.Add(new RowDefinition { Height = Device.Idiom == TargetIdiom.Desktop ? 16 : 24 });

            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            labelTitle = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            labelTitle.SetDynamicResource(Label.TextColorProperty, "TextColorBright");
            gridTitle.Children.Add(labelTitle, 0, 0);
            Grid.SetColumnSpan(labelTitle, 7);

            var separator = new BoxView();
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorPrimary");
            gridTitle.Children.Add(separator, 0, 1);
            Grid.SetColumnSpan(separator, 7);

            gridTitle.Children.Add(CreateHeaderLabel("Doc.", new Thickness(2, 1, 0, 1), TextAlignment.Start, "Default"), 0, 2);
            gridTitle.Children.Add(CreateHeaderLabel("Nr", new Thickness(0, 1), TextAlignment.End, "Default"), 1, 2);
            gridTitle.Children.Add(CreateHeaderLabel("Data", new Thickness(0, 1), TextAlignment.Center, "Micro"), 2, 2);
            gridTitle.Children.Add(CreateHeaderLabel("Um", new Thickness(0, 1), TextAlignment.Start, "Small"), 3, 2);
            gridTitle.Children.Add(CreateHeaderLabel("Q.tà", new Thickness(0, 1), TextAlignment.End, "Small"), 4, 2);
            gridTitle.Children.Add(CreateHeaderLabel("Cons.", new Thickness(0, 1), TextAlignment.Center, "Micro"), 5, 2);
            gridTitle.Children.Add(CreateHeaderLabel("Prz.", new Thickness(0, 1, 2, 1), TextAlignment.Start, "Small"), 6, 2);

            layout.Children.Add(gridTitle);

            listViewDocs = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.Silver,
                HasUnevenRows = true,
                RowHeight = Device.Idiom == TargetIdiom.Desktop ? 32 : 48
            };

            listViewDocs.ItemTemplate = CreateDocStorItemTemplate();

            layout.Children.Add(listViewDocs);

            Content = layout;
        }

        /// <summary>
        /// Header text sits at the bottom of its cell so labels of different font sizes share a
        /// baseline.
        /// </summary>
        private static Label CreateHeaderLabel(string text, Thickness margin, TextAlignment horizontalAlignment, string namedFontSize)
        {
            var label = new Label
            {
                Text = text,
                Margin = margin,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = horizontalAlignment,
                FontSize = GetHeaderFontSize(namedFontSize)
            };
            label.SetDynamicResource(Label.TextColorProperty, "TextColorBright");
            return label;
        }

        private static double GetHeaderFontSize(string namedFontSize)
        {
            var size = Device.Idiom == TargetIdiom.Desktop ? "10" : namedFontSize;
            // On desktop every header uses the fixed size "10" whatever name was passed, so the
            // Default/Small/Micro choice only applies on tablet and phone.
            return (double)new FontSizeToDoubleConverter().Convert(size, typeof(double), null, CultureInfo.CurrentUICulture);
        }

        private DataTemplate CreateDocStorItemTemplate()
        {
            // The factory runs for every cell the list creates, so each row gets its own controls,
            // bindings and gesture recognizers.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // Each cell gets its own name scope, so the same names registered below in every
                // row do not collide across rows.
                Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);

                var grid = new Grid { RowSpacing = 0, ColumnSpacing = 1 };

                // The row tap sends the DocStor object as the command parameter. The plus tap
                // sends ArticoloViewModel instead.
                var rowTap = new TapGestureRecognizer();
                rowTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowDocColCommand");
                rowTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "DocStor");
                grid.GestureRecognizers.Add(rowTap);

                // A single row, 32 high on desktop and 48 elsewhere.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.Idiom == TargetIdiom.Desktop ? 32 : 48) });

                // Nine columns, indices 0 to 8. The Children.Add calls below rely on these
                // indices, so insert or remove columns together with them.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                // Star widths share what is left after the fixed and Auto columns at 0.3:1 with
                // column 6. For example, 130 units left gives 30 here and 100 to column 6.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var docTypeLabel = new Label
                {
                    Margin = new Thickness(2, 1, 0, 1),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Default", "12")
                };
                docTypeLabel.SetBinding(Label.TextProperty, "DesDocTipo");
                grid.Children.Add(docTypeLabel, 0, 0);

                var docInfoLabel = new Label
                {
                    Margin = new Thickness(0, 1),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = GetIdiomFontSize("Default", "12")
                };
                docInfoLabel.SetBinding(Label.TextProperty, "DocStorInfo");
                grid.Children.Add(docInfoLabel, 1, 0);

                var dateLabel = new Label
                {
                    Margin = new Thickness(0, 1),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                dateLabel.SetBinding(Label.TextProperty, new Binding("DocStor.Data", converter: new DateToStringConverter()));
                grid.Children.Add(dateLabel, 2, 0);

                var unitLabel = new Label
                {
                    Margin = new Thickness(0, 1),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                unitLabel.SetBinding(Label.TextProperty, "DocStor.CodUmMag");
                grid.Children.Add(unitLabel, 3, 0);

                var qtyLabel = new Label
                {
                    Margin = new Thickness(0, 1, 2, 1),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                qtyLabel.SetBinding(Label.TextProperty, new Binding("DocStor.QtaMag", converter: new QtyToFormattedStringConverter()));
                grid.Children.Add(qtyLabel, 4, 0);

                var expiryLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                // Expiry and price are mutually exclusive on IsVen: when IsVen is true only the
                // price shows, otherwise only the expiry.
                expiryLabel.SetBinding(Label.TextProperty, new Binding("DocStor.DataCons", converter: new DateToStringConverter()));
                expiryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DocStor.IsVen", converter: new InverseBooleanConverter()));
                grid.Children.Add(expiryLabel, 5, 0);

                var priceLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = GetIdiomFontSize("Small", "12")
                };
                priceLabel.SetBinding(Label.TextProperty, "DocStor.InfoPrezzo");
                priceLabel.SetBinding(VisualElement.IsVisibleProperty, "DocStor.IsVen");
                grid.Children.Add(priceLabel, 6, 0);

                var forwardImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 1, 0, 0),
                    WidthRequest = 16,
                    HeightRequest = 16,
                    DownsampleToViewSize = true
                };
                forwardImage.SetBinding(CachedImage.SourceProperty, "ForwardImage");
                // The arrow is shown only when the binding context supplies ShowDocColCommand, so
                // rows without a details command show no affordance.
                forwardImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowDocColCommand", converter: new NotNullToBoolConverter()));
                grid.Children.Add(forwardImage, 7, 0);

                var plusLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 1,
                    Margin = new Thickness(0, 0, 16, 0)
                };
                // The whole plus area, badge included, is hidden when PlusClickedCommand is null.
                plusLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("PlusClickedCommand", converter: new NotNullToBoolConverter()));

                var plusAbsolute = new AbsoluteLayout { WidthRequest = 24 };
                var plusTap = new TapGestureRecognizer();
                plusTap.SetBinding(TapGestureRecognizer.CommandProperty, "PlusClickedCommand");
                plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ArticoloViewModel");
                // This handler is attached in addition to the PlusClickedCommand binding, so a tap
                // reaches both.
                plusTap.Tapped += tapGestureRecognizerHeader_Tapped;
                plusAbsolute.GestureRecognizers.Add(plusTap);

                var imageAdd = new CachedImage
                {
                    WidthRequest = 28,
                    HeightRequest = 28,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 0, 6, 0),
                    DownsampleToViewSize = true
                };
                imageAdd.SetBinding(CachedImage.SourceProperty, "PlusImage");
                plusAbsolute.Children.Add(imageAdd);

                var badgeShoppingCart = new Frame
                {
                    CornerRadius = 8,
                    Margin = new Thickness(0, 0, 1, 3),
                    Padding = new Thickness(0),
                    BackgroundColor = Color.ForestGreen,
                    Opacity = 0.8,
                    HasShadow = false
                };
                // PositionProportional makes x and y fractions of the 24-wide AbsoluteLayout while
                // width and height stay absolute: (1, 1) pins the 18x18 badge to the bottom-right
                // corner.
                AbsoluteLayout.SetLayoutBounds(badgeShoppingCart, new Rectangle(1, 1, 18, 18));
                AbsoluteLayout.SetLayoutFlags(badgeShoppingCart, AbsoluteLayoutFlags.PositionProportional);
                // The badge appears only while the article is in the cart.
                badgeShoppingCart.SetBinding(VisualElement.IsVisibleProperty, "ArticoloViewModel.InCart");

                var cartQtyLabel = new Label
                {
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 0, 1),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                cartQtyLabel.SetBinding(Label.TextProperty, "ArticoloViewModel.CartQtyFormatted");
                // A dynamic resource, so the badge text follows later changes to SmallTextSize.
                cartQtyLabel.SetDynamicResource(Label.FontSizeProperty, "SmallTextSize");
                badgeShoppingCart.Content = cartQtyLabel;
                plusAbsolute.Children.Add(badgeShoppingCart);

                plusLayout.Children.Add(plusAbsolute);

                // Starts hidden. Nothing in this template makes it visible.
                var labelPlusOne = new Label
                {
                    TextColor = Color.Green,
                    Text = "+1",
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    IsVisible = false,
                    FontSize = GetIdiomFontSize("Title", "20")
                };
                AbsoluteLayout.SetLayoutBounds(labelPlusOne, new Rectangle(0.8, 0.5, 50, 28));
                AbsoluteLayout.SetLayoutFlags(labelPlusOne, AbsoluteLayoutFlags.PositionProportional);
                plusLayout.Children.Add(labelPlusOne);

                grid.Children.Add(plusLayout, 8, 0);

                imageAdd.StyleId = "imageAdd";
                // Registered once the tree is complete, so each name resolves within this cell's
                // scope only.
                nameScope.RegisterName("imageAdd", imageAdd);
                badgeShoppingCart.StyleId = "badgeShoppingCart";
                nameScope.RegisterName("badgeShoppingCart", badgeShoppingCart);
                labelPlusOne.StyleId = "labelPlusOne";
                nameScope.RegisterName("labelPlusOne", labelPlusOne);

                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// The first argument applies on every idiom except Desktop, and the second applies on
        /// Desktop. Either may be a named size such as "Small" or a numeric string such as "12".
        /// </summary>
        private static double GetIdiomFontSize(string defaultSize, string desktopSize)
        {
            var size = Device.Idiom == TargetIdiom.Desktop ? desktopSize : defaultSize;
            // A new converter is created on each call, and its result is cast directly to double.
            return (double)new FontSizeToDoubleConverter().Convert(size, typeof(double), null, CultureInfo.CurrentUICulture);
        }
    }
}
