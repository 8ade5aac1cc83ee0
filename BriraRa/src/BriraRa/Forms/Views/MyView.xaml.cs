/*
 * A Xamarin.Forms content view that exposes a bindable string, TextInfo, and copies each change of
 * it into the labelInfo label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyView : ContentView {
        /// <summary>
        /// Bindings default to one-way, and the initial value is "Hello".
        /// </summary>
        public static readonly BindableProperty TextInfoProperty = BindableProperty.Create(nameof(TextInfo), typeof(string), typeof(MyView), "Hello", BindingMode.OneWay);
        public MyView() {
            InitializeComponent();
        }

        public string TextInfo {
            get { return (string)GetValue(TextInfoProperty); }
            set { SetValue(TextInfoProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName) {
            base.OnPropertyChanged(propertyName);
            // Every property change reaches this override, so the name check limits the label
            // update to TextInfo changes.
            if (propertyName == nameof(TextInfo)) {
                labelInfo.Text = TextInfo;
            }
        }

    }
}
