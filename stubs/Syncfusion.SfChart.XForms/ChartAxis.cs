// Stand-in for Syncfusion's chart axes: a category axis (the labels of the points) and a numerical axis (their
// values), with the label settings that the statistics page binds.
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartAxis : BindableObject
    {
        public static readonly BindableProperty LabelRotationAngleProperty =
            BindableProperty.Create(nameof(LabelRotationAngle), typeof(double), typeof(ChartAxis), 0d);

        public static readonly BindableProperty LabelsIntersectActionProperty =
            BindableProperty.Create(nameof(LabelsIntersectAction), typeof(AxisLabelsIntersectAction), typeof(ChartAxis), AxisLabelsIntersectAction.Hide);

        /// <summary>
        /// The angle of the axis labels in degrees.
        /// </summary>
        public double LabelRotationAngle
        {
            get => (double)GetValue(LabelRotationAngleProperty);
            set => SetValue(LabelRotationAngleProperty, value);
        }

        /// <summary>
        /// What happens to labels that would overlap.
        /// </summary>
        public AxisLabelsIntersectAction LabelsIntersectAction
        {
            get => (AxisLabelsIntersectAction)GetValue(LabelsIntersectActionProperty);
            set => SetValue(LabelsIntersectActionProperty, value);
        }
    }

    public class CategoryAxis : ChartAxis
    {
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public enum AxisLabelsIntersectAction
    {
        None,
        Hide
    }
}
