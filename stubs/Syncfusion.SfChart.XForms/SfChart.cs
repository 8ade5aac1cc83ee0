// Stand-in for Syncfusion's SfChart: a plain view that holds its series, its two axes, its legend and its colour
// palette; nothing is drawn. The axes and the legend take the chart's BindingContext, so their bindings in the
// XAML resolve against the page's view model.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        public static readonly BindableProperty LegendProperty =
            BindableProperty.Create(nameof(Legend), typeof(ChartLegend), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty PrimaryAxisProperty =
            BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty SecondaryAxisProperty =
            BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart), null, propertyChanged: OnPartChanged);

        public ChartLegend Legend
        {
            get => (ChartLegend)GetValue(LegendProperty);
            set => SetValue(LegendProperty, value);
        }

        public ChartAxis PrimaryAxis
        {
            get => (ChartAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        public ChartAxis SecondaryAxis
        {
            get => (ChartAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        public ChartColorModel ColorModel { get; } = new ChartColorModel();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            foreach (BindableObject part in new BindableObject[] { Legend, PrimaryAxis, SecondaryAxis })
            {
                if (part != null)
                    SetInheritedBindingContext(part, BindingContext);
            }
        }

        static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is BindableObject part)
                SetInheritedBindingContext(part, bindable.BindingContext);
        }
    }

    public class ChartLegend : BindableObject
    {
        public static readonly BindableProperty ToggleSeriesVisibilityProperty =
            BindableProperty.Create(nameof(ToggleSeriesVisibility), typeof(bool), typeof(ChartLegend), false);

        /// <summary>
        /// Whether a tap on a legend item hides and shows its series.
        /// </summary>
        public bool ToggleSeriesVisibility
        {
            get => (bool)GetValue(ToggleSeriesVisibilityProperty);
            set => SetValue(ToggleSeriesVisibilityProperty, value);
        }
    }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }
    }

    public enum ChartColorPalette
    {
        Default,
        Pastel
    }
}
