/*
 * Builds a popup page in code that shows one product with its prices, quantity fields in a sale
 * unit and an optional stock unit, and three lists of promotions (percentage discount, kit, net
 * price), all bound to an InserisciRigaBViewModel. The constructor stores the view model, builds
 * the tree and then sets it as BindingContext, so the string-path bindings resolve against it. The
 * buy and buy-without-promo buttons run view model commands and are hidden while their command is
 * null. The plus and minus handlers edit the Qta and QtaMag strings on the view model directly,
 * within its increment and limit values.
 */
using Rg.Plugins.Popup.Pages;

using System;
using One.Forms.Converters;
using One.Forms.Views;
using BriraRa.Forms.Converters;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Converter;
using XLabs.Forms.Services;

namespace BriraRa.Forms
{
    public partial class PromoPage : PopupPage
    {
        /// <summary>
        /// The same instance as the BindingContext; the quantity handlers read its limits and write
        /// Qta and QtaMag through this field.
        /// </summary>
        InserisciRigaBViewModel VM;

        /// <summary>
        /// Kept as fields because the plus handler moves focus to entryMagQta or buttonDone;
        /// labelClose is a Button that runs the cancel command.
        /// </summary>
        Button labelClose;
        Button buttonDoneNoPromo;
        Button buttonDone;
        AbsoluteLayout layoutUM;
        Label labelCodUm;
        Controls.Entry entryQta;
        Controls.Entry entryMagQta;

        public PromoPage(InserisciRigaBViewModel VM)
        {
            try
            {
                // VM is stored before the page is built because the quantity handlers read it
                // directly; any error while building is shown as a message instead of being
                // thrown.
                this.VM = VM;
                InitializeComponent();
                // Set after the tree exists so every child inherits it and bindings such as Qta,
                // Des and the promo list paths resolve in one pass.
                BindingContext = VM;
            }
            catch (Exception ex) { MessageManager.MostraErrore(ex.Message); }
        }

        /// <summary>
        /// The main grid has a fixed 48 unit header in row 0 and the product block in row 1, and
        /// the three promo lists take rows 2 to 4 through the row argument of CreatePromoListView.
        /// The frame fills a fixed 540 by 560 absolute layout, and the busy view is added after it
        /// so it draws on top, centred at 400 by 200.
        /// </summary>
        void InitializeComponent()
        {
            var mainGrid = new Grid();
            mainGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "WindowBackground");
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Title bar
            var headerGrid = new Grid { ColumnSpacing = 0 };
            headerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorPrimary");
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            labelClose = new Button
            {
                Margin = new Thickness(1),
                WidthRequest = 144,
                CornerRadius = 12,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = "Annulla"
            };
            labelClose.SetDynamicResource(VisualElement.BackgroundColorProperty, "Accent");
            labelClose.Clicked += buttonCancel_Clicked;
            headerGrid.Children.Add(labelClose, 0, 0);

            var labelTitle = new Label
            {
                Text = "Promozioni",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            labelTitle.SetDynamicResource(Label.FontSizeProperty, "LargeTextSize");
            headerGrid.Children.Add(labelTitle, 1, 0);

            var layoutButtons = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            layoutButtons.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand });

            buttonDoneNoPromo = new Button
            {
                Margin = new Thickness(1),
                WidthRequest = 144,
                CornerRadius = 12,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#55AEF6"),
                HorizontalOptions = LayoutOptions.End,
                Text = "Acq. senza promo"
            };
            buttonDoneNoPromo.SetBinding(VisualElement.IsEnabledProperty, "IsDoneNoPromoEnabled");
            buttonDoneNoPromo.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddNoPromoCommand", converter: new NotNullToBoolConverter()));
            buttonDoneNoPromo.SetBinding(Button.CommandProperty, "AddNoPromoCommand");
            layoutButtons.Children.Add(buttonDoneNoPromo);

            buttonDone = new Button
            {
                Margin = new Thickness(1),
                WidthRequest = 144,
                HorizontalOptions = LayoutOptions.End,
                CornerRadius = 12,
                TextColor = Color.White,
                Text = "Acquista"
            };
            buttonDone.SetDynamicResource(VisualElement.BackgroundColorProperty, "ButtonPrimaryColor");
            buttonDone.SetBinding(VisualElement.IsEnabledProperty, "IsDoneEnabled");
            buttonDone.SetBinding(VisualElement.IsVisibleProperty, new Binding("AddPromoCommand", converter: new NotNullToBoolConverter()));
            buttonDone.SetBinding(Button.CommandProperty, "AddPromoCommand");
            layoutButtons.Children.Add(buttonDone);

            headerGrid.Children.Add(layoutButtons, 2, 0);
            mainGrid.Children.Add(headerGrid, 0, 0);

            // Product
            var productGrid = new Grid { ColumnSpacing = 4 };
            productGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
            productGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            productGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            productGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            productGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            productGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });

            var imageProduct = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 56,
                WidthRequest = 56
            };
            imageProduct.SetBinding(Image.SourceProperty, new Binding("NomeImmagine", converter: new ProductImagePathToImageSourceConverter()));
            var layoutImage = new StackLayout();
            layoutImage.Children.Add(imageProduct);
            productGrid.Children.Add(layoutImage, 0, 0);
            Grid.SetRowSpan(layoutImage, 3);

            var layoutDescription = new StackLayout { Orientation = StackOrientation.Horizontal };
            var labelDes = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            labelDes.SetBinding(Label.TextProperty, "Des");
            labelDes.SetDynamicResource(Label.FontSizeProperty, "MediumTextSize");
            layoutDescription.Children.Add(labelDes);
            var labelCod = new Label { HorizontalOptions = LayoutOptions.End };
            labelCod.SetBinding(Label.TextProperty, "Cod");
            labelCod.SetDynamicResource(Label.FontSizeProperty, "MediumTextSize");
            layoutDescription.Children.Add(labelCod);
            productGrid.Children.Add(layoutDescription, 1, 0);

            var layoutPrices = new StackLayout { Spacing = 4, Orientation = StackOrientation.Horizontal };
            var labelListino = new Label();
            labelListino.SetBinding(Label.TextProperty, new Binding("ListinoStandard.Prz", converter: new PriceToStringConverter(), stringFormat: "Prezzo di listino € {0}"));
            labelListino.SetDynamicResource(Label.FontSizeProperty, "MediumTextSize");
            layoutPrices.Children.Add(labelListino);
            var labelSconti = new Label();
            labelSconti.SetBinding(Label.TextProperty, new Binding("ListinoStandard", converter: new ProductScontosToStringConverter()));
            labelSconti.SetDynamicResource(Label.FontSizeProperty, "MediumTextSize");
            layoutPrices.Children.Add(labelSconti);
            var labelNetto = new Label { FontAttributes = FontAttributes.Bold };
            labelNetto.SetBinding(Label.TextProperty, new Binding("PrzNettoPromo", converter: new MoneyToStringConverter(), stringFormat: "netto € {0}"));
            labelNetto.SetDynamicResource(Label.FontSizeProperty, "MediumTextSize");
            labelNetto.SetBinding(VisualElement.IsVisibleProperty, new Binding("PrzNettoPromo", converter: new NotZeroOrEmptyStringToBoolConverter()));
            layoutPrices.Children.Add(labelNetto);
            productGrid.Children.Add(layoutPrices, 1, 1);

            // Quantities
            layoutUM = new AbsoluteLayout();
            layoutUM.SetBinding(VisualElement.IsVisibleProperty, "IsInsideDoc");

            var layoutQta = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 2
            };
            AbsoluteLayout.SetLayoutBounds(layoutQta, new Rectangle(0.5, 0, 600, 32));
            AbsoluteLayout.SetLayoutFlags(layoutQta, AbsoluteLayoutFlags.XProportional);

            var layoutQtaUm = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 20, 0),
                Spacing = 2,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            labelCodUm = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            labelCodUm.SetBinding(Label.TextProperty, "CodUm");
            layoutQtaUm.Children.Add(labelCodUm);
            entryQta = new Controls.Entry
            {
                WidthRequest = 100,
                TextColor = Color.Black,
                Keyboard = Keyboard.Numeric,
                VerticalOptions = LayoutOptions.Fill
            };
            entryQta.SetDynamicResource(Xamarin.Forms.Entry.FontSizeProperty, "SmallTextSize");
            entryQta.SetBinding(Xamarin.Forms.Entry.TextProperty, "Qta");
            layoutQtaUm.Children.Add(entryQta);
            layoutQtaUm.Children.Add(CreateQtaButton("-", OnButtonRemoveClicked));
            layoutQtaUm.Children.Add(CreateQtaButton("+", OnButtonAddClicked));
            layoutQta.Children.Add(layoutQtaUm);

            var layoutQtaMag = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 2,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            layoutQtaMag.SetBinding(VisualElement.IsVisibleProperty, "ShowUmMag");
            var labelCodUmMag = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            labelCodUmMag.SetBinding(Label.TextProperty, "CodUmMag");
            layoutQtaMag.Children.Add(labelCodUmMag);
            entryMagQta = new Controls.Entry
            {
                WidthRequest = 100,
                TextColor = Color.Black,
                Keyboard = Keyboard.Numeric,
                VerticalOptions = LayoutOptions.Fill
            };
            entryMagQta.SetDynamicResource(Xamarin.Forms.Entry.FontSizeProperty, "SmallTextSize");
            entryMagQta.SetBinding(Xamarin.Forms.Entry.TextProperty, "QtaMag");
            layoutQtaMag.Children.Add(entryMagQta);
            layoutQtaMag.Children.Add(CreateQtaButton("-", OnButtonMagRemoveClicked));
            layoutQtaMag.Children.Add(CreateQtaButton("+", OnButtonMagAddClicked));
            layoutQta.Children.Add(layoutQtaMag);

            layoutUM.Children.Add(layoutQta);
            productGrid.Children.Add(layoutUM, 0, 2);
            Grid.SetColumnSpan(layoutUM, 3);

            mainGrid.Children.Add(productGrid, 0, 1);

            // Percentage discount promotions
            var listExtraSconto = CreatePromoListView(2, "PromosExtraSconto", "SelectedPromoExtraSconto", "IsPromosExtraScontoNotEmpty");
            var headerExtraSconto = new StackLayout();
            headerExtraSconto.Children.Add(CreatePromoTitleLabel("Promozioni a sconto percentuale"));
            headerExtraSconto.Children.Add(CreatePromoHeaderGrid());
            listExtraSconto.Header = headerExtraSconto;
            listExtraSconto.ItemTemplate = new DataTemplate(LoadPromoExtraScontoItemTemplate);
            mainGrid.Children.Add(listExtraSconto);

            // Kit promotions
            var listKit = CreatePromoListView(3, "PromosKit", "SelectedPromoKit", "IsPromosKitNotEmpty");
            listKit.IsGroupingEnabled = true;
            listKit.Header = CreatePromoTitleLabel("Promozioni kit a prezzo netto");
            listKit.GroupHeaderTemplate = new DataTemplate(LoadPromoKitGroupHeaderTemplate);
            listKit.ItemTemplate = new DataTemplate(LoadPromoKitItemTemplate);
            mainGrid.Children.Add(listKit);

            // Net price promotions
            var listPrezzoNetto = CreatePromoListView(4, "PromosPrezzoNetto", "SelectedPromoPrezzoNetto", "IsPromosPrezzoNettoNotEmpty");
            var headerPrezzoNetto = new StackLayout();
            headerPrezzoNetto.Children.Add(CreatePromoTitleLabel("Promozioni a prezzo netto"));
            headerPrezzoNetto.Children.Add(CreatePromoHeaderGrid());
            listPrezzoNetto.Header = headerPrezzoNetto;
            listPrezzoNetto.ItemTemplate = new DataTemplate(LoadPromoPrezzoNettoItemTemplate);
            mainGrid.Children.Add(listPrezzoNetto);

            var frame = new Frame
            {
                CornerRadius = 12,
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                HasShadow = true,
                Content = mainGrid
            };
            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.All);

            var busyView = new IsBusyView();
            AbsoluteLayout.SetLayoutFlags(busyView, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(busyView, new Rectangle(0.5, 0.5, 400, 200));

            var rootLayout = new AbsoluteLayout
            {
                WidthRequest = 540,
                HeightRequest = 560,
                Margin = new Thickness(20)
            };
            rootLayout.Children.Add(frame);
            rootLayout.Children.Add(busyView);

            Content = rootLayout;
        }

        /// <summary>
        /// Shared by the four plus and minus buttons; each caller passes the handler for the
        /// quantity it edits.
        /// </summary>
        static Button CreateQtaButton(string text, EventHandler clicked)
        {
            var button = new Button
            {
                Text = text,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#33B5E5"),
                WidthRequest = 36,
                FontAttributes = FontAttributes.Bold
            };
            button.SetDynamicResource(Button.FontSizeProperty, "LargeTextSize");
            button.Clicked += clicked;
            return button;
        }

        /// <summary>
        /// Each promotion list sits in its own main grid row, binds its selection two-way to the
        /// view model and hides when its NotEmpty flag is false.
        /// </summary>
        static ListView CreatePromoListView(int row, string itemsSourcePath, string selectedItemPath, string isVisiblePath)
        {
            // RecycleElement reuses cells while scrolling, so each item template must take all its
            // data from bindings.
            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Margin = new Thickness(8, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.Silver,
                HasUnevenRows = false
            };
            Grid.SetRow(listView, row);
            Grid.SetColumn(listView, 0);
            listView.SetBinding(ListView.ItemsSourceProperty, itemsSourcePath);
            // Two-way, so a tapped row writes the chosen promotion to the view model and a value
            // set there highlights the row.
            listView.SetBinding(ListView.SelectedItemProperty, new Binding(selectedItemPath, BindingMode.TwoWay));
            listView.SetDynamicResource(VisualElement.BackgroundColorProperty, "WindowBackground");
            listView.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            return listView;
        }

        static Label CreatePromoTitleLabel(string text)
        {
            var label = new Label
            {
                Text = text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 24
            };
            label.SetDynamicResource(Label.FontSizeProperty, "MediumTextSize");
            return label;
        }

        /// <summary>
        /// Five equal columns that line up with the columns of the percentage and net price item
        /// templates.
        /// </summary>
        static Grid CreatePromoHeaderGrid()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22) });
            for (int i = 0; i < 5; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Added before the labels so it is drawn beneath them, because later grid children are
            // drawn on top.
            var background = new BoxView { BackgroundColor = Color.WhiteSmoke };
            grid.Children.Add(background, 0, 0);
            Grid.SetColumnSpan(background, 5);

            grid.Children.Add(new Label { Text = "Promo" }, 0, 0);
            grid.Children.Add(new Label { Text = "Prezzo", HorizontalOptions = LayoutOptions.End }, 1, 0);
            grid.Children.Add(new Label { Text = "Prezzo Promo", HorizontalOptions = LayoutOptions.End }, 2, 0);
            grid.Children.Add(new Label { Text = "Da Quantità", HorizontalOptions = LayoutOptions.End }, 3, 0);
            grid.Children.Add(new Label { Text = "Valida fino al", HorizontalOptions = LayoutOptions.End }, 4, 0);
            return grid;
        }
        
        /// <summary>
        /// Goes through BindingContext rather than VM, so it follows any later change of the
        /// binding context.
        /// </summary>
        void buttonCancel_Clicked(object sender, System.EventArgs e)
        {
            (BindingContext as InserisciRigaBViewModel).CancelCommand.Execute(null);
        }
        void OnButtonAddClicked(object sender, System.EventArgs e)
        {
            // IsBusy wraps each step and is reset on every return path, so the busy view never
            // stays shown.
            VM.IsBusy = true;

            var qta = VM.Qta.ToInt();

            // A quantity of zero, or text that parses to zero, is left unchanged, so plus never
            // starts from an empty field.
            if(qta == 0)
            {
                VM.IsBusy = false;
                return;
            }

            // With two units of measure, focus moves to the stock-unit field so it can be edited
            // next; otherwise it goes to the buy button.
            if(VM.CurrentUMCollection.UMCollection.Count == 2)
            {
                entryMagQta.Focus();
            }
            else
                buttonDone.Focus();

            // The step is applied only while the new value stays within the limit; a limit of zero
            // or less means no limit. With max 10 and increment 4, 8 stays 8.
            if ((qta + VM.UMQtaIncr <= VM.UMQtaMax) || (VM.UMQtaMax <= 0))
            {
                // Qta is text, so the sum is converted back to a string.
                var newqta = qta + VM.UMQtaIncr;
                VM.Qta = newqta.ToString();
            }
            VM.IsBusy = false;
        }

        /// <summary>
        /// Unlike the sale-unit plus, this handler leaves focus where it is.
        /// </summary>
        void OnButtonMagAddClicked(object sender, System.EventArgs e)
        {
            VM.IsBusy = true;

            var qta = VM.QtaMag.ToInt();

            if (qta == 0)
            {
                VM.IsBusy = false;
                return;
            }

            // Same rule as the sale unit, but against the stock-unit limit and still using the
            // sale-unit increment.
            if ((qta + VM.UMQtaIncr <= VM.UMQtaMagMax) || (VM.UMQtaMagMax <= 0))
            {
                var newqta = qta + VM.UMQtaIncr;
                VM.QtaMag = newqta.ToString();
            }
            VM.IsBusy = false;
        }

        /// <summary>
        /// There is no zero check here: with a positive increment, an empty or zero quantity
        /// already fails the at-least-1 test and stays unchanged.
        /// </summary>
        void OnButtonRemoveClicked(object sender, System.EventArgs e)
        {
            VM.IsBusy = true;

            var qta = VM.Qta.ToInt();

            // Minus subtracts the increment only while the result stays at least 1, so with 2
            // and an increment of 5 the quantity stays 2.
            if (qta - VM.UMQtaIncr >= 1)
            {
                var newqta = qta - VM.UMQtaIncr;
                VM.Qta = newqta.ToString();
            }
            VM.IsBusy = false;
        }

        /// <summary>
        /// Mirrors the sale-unit minus on QtaMag, still stepping by the sale-unit increment.
        /// </summary>
        void OnButtonMagRemoveClicked(object sender, System.EventArgs e)
        {
            VM.IsBusy = true;

            var qta = VM.QtaMag.ToInt();

            if (qta - VM.UMQtaIncr >= 1)
            {
                var newqta = qta - VM.UMQtaIncr;
                VM.QtaMag = newqta.ToString();
            }
            VM.IsBusy = false;
        }
    }
}
