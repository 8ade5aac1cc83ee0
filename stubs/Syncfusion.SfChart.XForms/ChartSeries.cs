// Stand-in for Syncfusion's chart series: the points are the items of ItemsSource, read through the properties
// named by XBindingPath and YBindingPath; Label names the series in the legend, and DataMarker says whether each
// point shows its value.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null);

        public static readonly BindableProperty XBindingPathProperty =
            BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty YBindingPathProperty =
            BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(ChartSeries), null);

        public static readonly BindableProperty DataMarkerProperty =
            BindableProperty.Create(nameof(DataMarker), typeof(ChartDataMarker), typeof(ChartSeries), null);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath
        {
            get => (string)GetValue(XBindingPathProperty);
            set => SetValue(XBindingPathProperty, value);
        }

        public string YBindingPath
        {
            get => (string)GetValue(YBindingPathProperty);
            set => SetValue(YBindingPathProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public ChartDataMarker DataMarker
        {
            get => (ChartDataMarker)GetValue(DataMarkerProperty);
            set => SetValue(DataMarkerProperty, value);
        }
    }

    /// <summary>
    /// This column series adds nothing to the base series and draws nothing, whereas Syncfusion's
    /// ColumnSeries renders each point of ItemsSource as a column.
    /// </summary>
    public class ColumnSeries : ChartSeries
    {
    }

    public class ChartDataMarker : BindableObject
    {
        public static readonly BindableProperty ShowLabelProperty =
            BindableProperty.Create(nameof(ShowLabel), typeof(bool), typeof(ChartDataMarker), false);

        public bool ShowLabel
        {
            get => (bool)GetValue(ShowLabelProperty);
            set => SetValue(ShowLabelProperty, value);
        }
    }
}
