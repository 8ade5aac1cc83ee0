// Stand-in for Acr.UserDialogs' UserDialogs: the loading indicator (LoadingTitle while shown) and the error toast
// (ErrorMessage for ErrorDuration) that the host program shows above the page.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public static readonly TimeSpan ErrorDuration = TimeSpan.FromSeconds(3);

        /// <summary>
        /// The title of the loading indicator; null when it is hidden.
        /// </summary>
        public string LoadingTitle { get; private set; }

        /// <summary>
        /// The error toast on screen; null when none is.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public void ShowLoading(string title = null)
        {
            LoadingTitle = title ?? "";
        }

        public void HideLoading()
        {
            LoadingTitle = null;
        }

        public void ShowError(string message)
        {
            ErrorMessage = message;
            _ = Task.Delay(ErrorDuration).ContinueWith(_ =>
            {
                if (ErrorMessage == message)
                    ErrorMessage = null;
            });
        }
    }
}
