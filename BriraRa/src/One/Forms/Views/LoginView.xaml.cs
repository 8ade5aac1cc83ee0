/*
 * Hosts a login form whose two entries report focus changes through MessagingCenter under
 * "loginEntryFocused", with this view as sender. The login and cancel buttons' text and background
 * colors are exposed as plain pass-through properties. Focus moves from username to password on
 * completion, and completing the password triggers the login button's command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace One.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentView, Core.Interaction.IFocusable
    {
        bool isEntryFocused = false;
        private bool IsEntryFocused
        {
            get => isEntryFocused;
            set
            {
                isEntryFocused = value;

                // Every set publishes the value, even when it equals the previous one.
                MessagingCenter.Send<object, bool>(this, "loginEntryFocused", IsEntryFocused);
            }
        }

        public LoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focus and unfocus both route through the property, so listeners get true on focus and
        /// false on unfocus.
        /// </summary>
        private void EntryFocused(object sender, FocusEventArgs e)
        {
            IsEntryFocused = true;
        }
        private void EntryUnfocused(object sender, FocusEventArgs e)
        {
            IsEntryFocused = false;
        }

        public Color LoginTextColor
        {
            get => buttonLogin.TextColor;
            set => buttonLogin.TextColor = value;
        }

        public Color LoginBackgroundColor
        {
            get => buttonLogin.BackgroundColor;
            set => buttonLogin.BackgroundColor = value;
        }
        public Color CancelTextColor
        {
            get => buttonCancel.TextColor;
            set => buttonCancel.TextColor = value;
        }

        public Color CancelBackgroundColor
        {
            get => buttonCancel.BackgroundColor;
            set => buttonCancel.BackgroundColor = value;
        }

        /// <summary>
        /// Any context other than "username", "password", null or empty returns false and moves no
        /// focus; with null or empty context, an empty username takes focus, otherwise the password
        /// does.
        /// </summary>
        public bool Focus(string context)
        {
            bool focused = false;

            if (context == "username")
                focused = entryUsername.Focus();
            else if (context == "password")
                focused = entryPassword.Focus();
            else if (string.IsNullOrEmpty(context))
            {
                if (string.IsNullOrEmpty(entryUsername.Text))
                    focused = entryUsername.Focus();
                else
                    focused = entryPassword.Focus();
            }

            return focused;
        }

        private void EntryUsername_Completed(object sender, System.EventArgs e)
        {
            entryPassword.Focus();
        }

        private void EntryPassword_Completed(object sender, System.EventArgs e)
        {
            // An empty username makes completion do nothing.
            if (!string.IsNullOrEmpty(entryUsername.Text))
            {
                // A null command yields false here, so Execute runs only when a command exists and
                // CanExecute(null) is true.
                if (buttonLogin.Command?.CanExecute(null) ?? false)
                    buttonLogin.Command?.Execute(null);
            }
        }
    }
}
