/*
 * Shows the user-facing messages of One.Core.Interaction.Messages with Xamarin.Forms alerts,
 * action sheets, a modal error page and Xamarin Community Toolkit popups, mostly on
 * App.CurrentPage. Callers pass callbacks that run on the main thread through InvokeOnMainThread
 * once the user answers. Input comes in two forms: the awaitable overload waits on ShowPopupAsync
 * and reads the view model afterwards, while the callback overload shows the popup, keeps it in
 * inputPopups and finishes the work in its Dismissed handler. Both overloads choose the keyboard
 * from the device model and T.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using LorleTec.Core;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using One.Forms;
using One.Forms.Interaction;
using One;
using NavigationExtensions = Xamarin.CommunityToolkit.Extensions.NavigationExtensions;

namespace BriraRa.Forms.Interaction
{
    /// <summary>
    /// Implementazione dei messaggi di interazione per utenti.
    /// </summary>
    public class Messages : One.Core.Interaction.Messages
    {
        /// <summary>
        /// Holds each callback-style input popup from ShowPopup until its Dismissed handler removes
        /// it.
        /// </summary>
        private readonly List<PopupInputPage> inputPopups = new List<PopupInputPage>();

        /// <summary>
        /// Costruttore predefinito che consente di inizializzare una nuova innstanza di One.Messages.
        /// </summary>
        public Messages()
        {

        }

        /// <inheritdoc />
        protected override void Error(string message, string details, bool showDetails, Action onClose = default)
        {
            // The push is not awaited, so Error returns at once; onClose is handed to the dialog
            // page.
            App.CurrentPage.Navigation.PushModalAsync(new ErrorDialogPage2(message, details, showDetails, onClose));
        }

        public override void Warning(string message, Action onClose = default)
        {
            // The alert runs on the main thread, and onClose fires only after the user taps Ok.
            App.Current.InvokeOnMainThread(async () =>
            {
                try
                {
                    await App.CurrentPage.DisplayAlert("", message, "Ok");
                    onClose?.Invoke();
                }
                catch
                {
                    throw;
                }
            });
        }

        /// <inheritdoc />
        public override void Info(string message, string actionLabel1, Action action1, string actionLabel2,
            Action action2, string actionLabel3 = null, Action action3 = null)
        {
            // actionLabel1 is the action sheet's cancel button; labels 2 and 3 become extra
            // buttons only when they are non-empty.
            var options = new List<string>();

            // Aggiungo le opzioni.
            if (!string.IsNullOrEmpty(actionLabel2))
                options.Add(actionLabel2);
            if (!string.IsNullOrEmpty(actionLabel3))
                options.Add(actionLabel3);

            // Se ho altre opzioni uso DisplayActionSheet altrimenti DisplayAlert.
            if (options.Count > 0)
            {
                // ContinueWith gives no guarantee of the UI thread, so each chosen action is
                // marshalled back with InvokeOnMainThread. Labels are compared in the order 1, 2,
                // 3, so when two labels are equal the earlier action wins.
                App.CurrentPage.DisplayActionSheet(message, actionLabel1, null, options.ToArray()).ContinueWith(t =>
                {
                    if (t.Result == actionLabel1)
                    {
                        if (action1 != null)
                            Application.Current.InvokeOnMainThread(action1);
                    }
                    else if (t.Result == actionLabel2)
                    {
                        if (action2 != null)
                            Application.Current.InvokeOnMainThread(action2);
                    }
                    else if (t.Result == actionLabel3)
                    {
                        if (action3 != null)
                            Application.Current.InvokeOnMainThread(action3);
                    }
                });
            }
            else
            {
                // With no extra labels a plain alert is shown on MainPage, and action1 runs
                // whenever it closes.
                App.Current.MainPage.DisplayAlert("", message, actionLabel1).ContinueWith(t =>
                {
                    if (action1 != null)
                        Application.Current.InvokeOnMainThread(action1);
                });
            }
        }

        /// <inheritdoc />
        public override async Task<bool> Query(string message, string okLabel, string cancelLabel, Action onOk, Action onCancel = default)
        {
            // Visualizzo il DisplayAlert e chiamo anche una delle azioni.
            bool res = await App.CurrentPage.DisplayAlert("", message, okLabel, cancelLabel);
            // The callback is posted to the main thread and the bool is also returned, so callers
            // can use either.
            if (res)
            {
                if (onOk != null)
                    Application.Current.InvokeOnMainThread(onOk);
            }
            else
            {
                if (onCancel != null)
                    Application.Current.InvokeOnMainThread(onCancel);
            }
            return res;
        }

        /// <inheritdoc />
        public override async Task<T> Input<T>(string message, string okLabel, string cancelLabel, T value = default, bool isPassword = false)
        {
            // Visualizzo il DisplayInputPopup

            Keyboard keyboardType = (Device.RuntimePlatform == Device.Android && DeviceInfo.Model?.StartsWith("SM-") == true)
                ? Keyboard.Default
                : typeof(string).GetTypeInfo().IsAssignableFrom(typeof(T).GetTypeInfo())
                    ? Keyboard.Default
                    : Keyboard.Numeric;

            // The popup edits vm in place. Its Value is read after ShowPopupAsync completes, and a
            // cancelled popup yields default(T).
            var vm = new PopupInputPageViewModel(Conversions.ToString(value), message, keyboardType, okLabel, cancelLabel) { IsPassword = isPassword };
            var popup = new PopupInputPage(vm);
            var popupResult = await App.CurrentPage.Navigation.ShowPopupAsync(popup);
            if (popupResult == null)
                return default(T);

            try
            {
                // Text that does not convert, such as 'abc' for an int, also returns default(T),
                // so callers cannot tell it apart from a cancel or a typed zero.
                return (T)Convert.ChangeType(vm.Value, typeof(T));
            }
            catch
            {
                return default(T);
            }
        }


        /// <inheritdoc />
        public override void Input<T>(string message, string okLabel, string cancelLabel, Action<T> onOk, Action onCancel = null, T value = default, bool isPassword = false)
        {
            Keyboard keyboardType;

            // Android models whose name starts with 'SM-' always get the default keyboard;
            // elsewhere string, or a type that string can be assigned to such as object, gets
            // Default, and any other T, for example int or decimal, gets Numeric.
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Model?.StartsWith("SM-", StringComparison.Ordinal) == true)
            {
                keyboardType = Keyboard.Default;
            }
            else
            {
                keyboardType = typeof(string).GetTypeInfo().IsAssignableFrom(typeof(T).GetTypeInfo())
                    ? Keyboard.Default : Keyboard.Numeric;
            }

            // The view model's starting text is value converted to a string, so the popup opens
            // prefilled.
            PopupInputPage popup = new PopupInputPage(new PopupInputPageViewModel(Conversions.ToString(value), message, keyboardType, okLabel, cancelLabel) { IsPassword = isPassword });
            popup.Dismissed += async (s, e) =>
            {
                // A null Result means the popup was cancelled, and onCancel runs.
                if (e.Result == null)
                {
                    onCancel?.Invoke();
                }
                else
                {
                    // The result comes from the view model carried in e.Result and is converted to
                    // T before onOk runs.
                    T result = Conversions.ChangeType<T>(((PopupInputPageViewModel)e.Result).Value);
                    onOk?.Invoke(result);
                }

                // Removing the popup here releases the reference added before it was shown.
                this.inputPopups.Remove((PopupInputPage)s);
            };

            this.inputPopups.Add(popup);
            // ShowPopup is not awaited; the outcome arrives only through the Dismissed handler.
            App.CurrentPage.Navigation.ShowPopup(popup);
        }

        /// <inheritdoc />
        protected override bool IsWarning(Exception ex)
        {
            // Both the System.ComponentModel and the One.Core WarningException types count as
            // warnings.
            return ex is System.ComponentModel.WarningException || ex is One.Core.WarningException;
        }

        /// <inheritdoc />
        public override System.Threading.Tasks.Task<string> Choice(string title, string cancel, string destruction, params string[] buttons)
        {
            // Choice is not available here and throws whenever it is called.
            throw new NotImplementedException();
        }
    }
}
