/*
 * Builds this page's layout in code: a TableView with two sections, today and the work shift,
 * whose rows pair a bold or plain caption with a gray value label bound to a property path. Rows
 * with a forward arrow image are also stored in fields.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    /// <summary>
    /// Daily Statistics Page
    /// </summary>
    public partial class DailyStatsPage : ContentPage
    {
        private void InitializeComponent()
        {
            Title = "Attività svolta";
            Padding = new Thickness(0, 20, 0, 20);

            tableSectionToday = new TableSection { Title = "Oggi" };
            tableSectionToday.Add(CreateRow("Clienti visitati", FontAttributes.None, "DayActivity.ClientiVisitati", null));
            imageForward1 = CreateForwardImage();
            today = CreateRow("Documenti emessi", FontAttributes.Bold, "DayActivity.DocumentiEmessi", imageForward1);
            tableSectionToday.Add(today);
            imageForwardTodaySospesi = CreateForwardImage();
            todaySospesi = CreateRow("Documenti sospesi", null, "DayActivity.DocumentiSospesi", imageForwardTodaySospesi);
            tableSectionToday.Add(todaySospesi);
            tableSectionToday.Add(CreateRow("Importo totale documenti", FontAttributes.None, "DayActivity.TotDoc", null));
            tableSectionToday.Add(CreateRow("Importo totale omaggi", FontAttributes.None, "DayActivity.TotDocImpOmag", null));
            tableSectionToday.Add(CreateRow("Totale incassato", FontAttributes.None, "DayActivity.TotPag", null));
            tableSectionToday.Add(CreateRow("Totale sospesi incassati", FontAttributes.None, "DayActivity.TotPagAbb", null));
            imageForwardTodayChiam = CreateForwardImage();
            todayChiamate = CreateRow("Chiamate", null, "DayActivity.Chiamate", imageForwardTodayChiam);
            tableSectionToday.Add(todayChiamate);
            imageForwardTodayAltriDoc = CreateForwardImage();
            todayAltriDoc = CreateRow("Altri documenti (XE)", null, "DayActivity.AltriDocumentiEmessi", imageForwardTodayAltriDoc);
            tableSectionToday.Add(todayAltriDoc);

            tableSectionWorkShift = new TableSection();
            tableSectionWorkShift.Add(CreateRow("Clienti visitati", FontAttributes.None, "WorkShiftActivity.ClientiVisitati", null));
            imageForward2 = CreateForwardImage();
            workShift = CreateRow("Documenti emessi", FontAttributes.Bold, "WorkShiftActivity.DocumentiEmessi", imageForward2);
            tableSectionWorkShift.Add(workShift);
            imageForwardWorkShiftSospesi = CreateForwardImage();
            workShiftSospesi = CreateRow("Documenti sospesi", null, "WorkShiftActivity.DocumentiSospesi", imageForwardWorkShiftSospesi);
            tableSectionWorkShift.Add(workShiftSospesi);
            tableSectionWorkShift.Add(CreateRow("Importo totale documenti", FontAttributes.None, "WorkShiftActivity.TotDoc", null));
            tableSectionWorkShift.Add(CreateRow("Importo totale omaggi", FontAttributes.None, "WorkShiftActivity.TotDocImpOmag", null));
            tableSectionWorkShift.Add(CreateRow("Totale incassato", FontAttributes.None, "WorkShiftActivity.TotPag", null));
            tableSectionWorkShift.Add(CreateRow("Totale sospesi incassati", FontAttributes.None, "WorkShiftActivity.TotPagAbb", null));
            imageForwardWorkShiftChiam = CreateForwardImage();
            workShiftChiamate = CreateRow("Chiamate", null, "WorkShiftActivity.Chiamate", imageForwardWorkShiftChiam);
            tableSectionWorkShift.Add(workShiftChiamate);
            imageForwardWorkShiftAltriDoc = CreateForwardImage();
            workShiftAltriDoc = CreateRow("Altri documenti (XE)", null, "WorkShiftActivity.AltriDocumentiEmessi", imageForwardWorkShiftAltriDoc);
            tableSectionWorkShift.Add(workShiftAltriDoc);

            Content = new TableView
            {
                RowHeight = Device.Idiom == TargetIdiom.Tablet ? 48 : 32,
                Root = new TableRoot { tableSectionToday, tableSectionWorkShift }
            };
        }

        /// <summary>
        /// Each row gets its own Image instance because a view can belong to only one layout
        /// parent.
        /// </summary>
        private static Image CreateForwardImage()
        {
            return new Image
            {
                Source = "Forward.png",
                VerticalOptions = LayoutOptions.Center
            };
        }

        private static ViewCell CreateRow(string text, FontAttributes? fontAttributes, string path, Image forward)
        {
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal };

            var caption = new Label
            {
                Text = text,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            // The font size follows the "MediumTextSize" resource and updates if that resource
            // changes.
            caption.SetDynamicResource(Label.FontSizeProperty, "MediumTextSize");
            if (fontAttributes.HasValue)
                caption.FontAttributes = fontAttributes.Value;
            layout.Children.Add(caption);

            var value = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray
            };
            // Paths such as "DayActivity.TotDoc" resolve against the BindingContext the cell
            // inherits from the page.
            value.SetBinding(Label.TextProperty, path);
            value.SetDynamicResource(Label.FontSizeProperty, "SmallTextSize");
            layout.Children.Add(value);

            // Passing null for the image leaves the row without an arrow.
            if (forward != null)
                layout.Children.Add(forward);

            return new ViewCell { View = layout };
        }
    }
}
