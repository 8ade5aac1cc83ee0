using global::System;
using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;

namespace One.Forms {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ActivityPage : global::Xamarin.CommunityToolkit.UI.Views.Popup {
        public ActivityPage () => InitializeComponent ();
        void IsBusyView_Completed (object sender, EventArgs e) => Dismiss(e);
        public ActivityPage (string initialMessage) : this() => Message = initialMessage;

        public string Message {
            get => busyView.Text;
            set => busyView.Text = value;
        }
    }
}
