/*
 * Builds the view in code: a themed header grid, shown only while
 * ProductDocStorViewModel.IsNotEmpty holds, with a title row, a thin separator and seven column
 * captions, above a recycling ListView whose rows come from CreateDocStorItemTemplate.
 */
using System;
using System.Globalization;
using One.Forms.Converters;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BriraRa.Forms.Views
{
    public partial class DocStorView : ContentView
    {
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
            // On desktop every caption gets the string "10", whatever named size was requested;
            // elsewhere the name (Default, Small, Micro) goes to the converter.
            var size = Device.Idiom == TargetIdiom.Desktop ? "10" : namedFontSize;
            return (double)new FontSizeToDoubleConverter().Convert(size, typeof(double), null, CultureInfo.CurrentUICulture);
        }
    }
}
