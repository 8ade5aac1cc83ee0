/*
 * Shows errors, warnings, prompts and input requests as dialogs on the current Xamarin.Forms page.
 * Each method reads OneApp.Current.CurrentPage when it is called and shows an alert, an action
 * sheet or a pushed modal page. Once the user answers, the caller's callbacks run through
 * InvokeOnMainThread, because dialog continuations may not be on the UI thread. The input dialog
 * builds its modal page in code and shares the closing flag among its handlers, and the task-based
 * Input overload wraps the callback version so callers can await the answer.
 */
using One.Core.Interaction;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using LorleTec.Core;
using Xamarin.Forms;

namespace One.Forms.Interaction
{
	public class Messages2 : Messages
	{
		/// <summary>
		/// Set by whichever input handler acts first, so a second tap or the Enter key cannot pop
		/// the modal page twice; it is reset at each Input call.
		/// </summary>
		bool closing;

		protected override void Error(string message, string details, bool showDetails, Action onClose = null)
		{
			// The push is not awaited, so Error returns before the dialog is on screen.
			OneApp.Current.CurrentPage.Navigation.PushModalAsync(new ErrorDialogPage2(message, details, showDetails, onClose));
		}

		public override void Warning(string message, Action onClose = null)
		{
			// The continuation may run off the UI thread, so after the alert is dismissed the work
			// is posted to the main thread; focus returns to the page so input resumes there.
			OneApp.Current.CurrentPage.DisplayAlert("", message, "Ok").ContinueWith((task) =>
			{
				OneApp.Current.InvokeOnMainThread(() =>
				{
					if (OneApp.Current.CurrentPage as IFocusable is IFocusable focusable)
						focusable.Focus("messages.warning: " + message);
					onClose?.Invoke();
				});
			});
		}

		public override void Info(string message, string actionLabel1, Action action1, string actionLabel2, Action action2, string actionLabel3 = null, Action action3 = null)
		{
			var actions = new List<string>();
			if (!String.IsNullOrEmpty(actionLabel2))
				actions.Add(actionLabel2);
			if (!String.IsNullOrEmpty(actionLabel3))
				actions.Add(actionLabel3);
			// actionLabel1 serves as the sheet's cancel button and the other labels become its
			// choices; with no other labels, an alert with one button is shown instead.
			if (actions.Count > 0)
				OneApp.Current.CurrentPage.DisplayActionSheet(message, actionLabel1, null, actions.ToArray()).ContinueWith(t =>
								{
										// The result is the text of the tapped button, so when two
										// labels are equal only the first matching action runs.
										if (t.Result == actionLabel1)
									{
											if (action1 != null)
												OneApp.Current.InvokeOnMainThread(action1);
									}
										else if (t.Result == actionLabel2)
									{
											if (action2 != null)
												OneApp.Current.InvokeOnMainThread(action2);
									}
										else if (t.Result == actionLabel3)
									{
											if (action3 != null)
												OneApp.Current.InvokeOnMainThread(action3);
									}
								});
			else
				OneApp.Current.CurrentPage.DisplayAlert("", message, actionLabel1).ContinueWith(t =>
				{
					if (action1 != null)
						OneApp.Current.InvokeOnMainThread(action1);
				});
		}

		public override async Task<bool> Query(string message, string okLabel, string cancelLabel, Action onOk, Action onCancel = null)
		{
			var result = await OneApp.Current.CurrentPage.DisplayAlert("", message, okLabel, cancelLabel);
			if (result)
			{
				if (onOk != null)
					OneApp.Current.InvokeOnMainThread(onOk);
			}
			else
			{
				if (onCancel != null)
					OneApp.Current.InvokeOnMainThread(onCancel);
			}
			return result;
		}

		public override void Input<T>(string message, string okLabel, string cancelLabel, Action<T> onOk, Action onCancel = null, T value = default(T), bool isPassword = false)
		{
			closing = false;
			var label = new Label { Text = message };
			// Any T that string is not assignable to, such as int, gets the numeric keyboard.
			var numeric = !typeof(string).GetTypeInfo().IsAssignableFrom(typeof(T).GetTypeInfo());
			var entryInput = new Entry
			{
				Text = Conversions.ToString(value),
				Keyboard = numeric ? Keyboard.Numeric : Keyboard.Default,
			};
			entryInput.CursorPosition = 0;
			// Selecting all of the preset text lets typing replace it.
			entryInput.SelectionLength = entryInput.Text.Length;
			entryInput.IsPassword = isPassword;

			var btnOk = new Button { Text = okLabel, WidthRequest = 100, TextColor = Color.White, BackgroundColor = Color.Accent };
			btnOk.Clicked += async (s, e) =>
			{
				if (!closing)
				{
					closing = true;
					// The text is converted to T before the page closes, and the callback runs
					// only after the modal pop has finished.
					var result = entryInput.Text.ChangeType<T>();
					await OneApp.Current.CurrentPage.Navigation.PopModalAsync();
					onOk?.Invoke(result);
				}
			};

			entryInput.Completed += async (s, e) =>
			{
				// Pressing Enter on empty text is ignored, while the OK button accepts empty text.
				if (entryInput.Text.Length > 0 && !closing)
				{
					closing = true;
					var result = entryInput.Text.ChangeType<T>();
					await OneApp.Current.CurrentPage.Navigation.PopModalAsync();
					onOk?.Invoke(result);
				}
			};

			var btnCancel = new Button { Text = cancelLabel, WidthRequest = 100 };
			btnCancel.Clicked += async (s, e) =>
			{
				if (!closing)
				{
					closing = true;
					await OneApp.Current.CurrentPage.Navigation.PopModalAsync();
					onCancel?.Invoke();
				}
			};

			var entryButtons = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					btnOk,
					btnCancel
				},
			};

			StackLayout stackLayout = new StackLayout
			{
				Padding = new Thickness(0, 40, 0, 0),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					label,
					entryInput,
					entryButtons
				}
			};

			// Focus is set only after the push has finished, and on the main thread because the
			// continuation may run elsewhere.
			OneApp.Current.CurrentPage.Navigation.PushModalAsync(new ContentPage { Content = stackLayout }).ContinueWith(task => 
			{
				OneApp.Current.InvokeOnMainThread(() => 
				{
					entryInput.Focus();
				});
			});
		}

		public override async Task<T> Input<T>(string message, string okLabel, string cancelLabel, T value = default(T), bool isPassword = false)
		{
			// Completed by whichever callback fires, so cancel yields default(T), for example 0
			// for int or null for string.
			TaskCompletionSource<T> tsc = new TaskCompletionSource<T>();
			try
			{

				Input(message, okLabel, cancelLabel,
					(T newValue) =>
					{
						tsc.SetResult(newValue);
					},
					() =>
					{
						tsc.SetResult(default(T));
					},
					value,
					isPassword);
			}
			catch (Exception ex)
			{
				// Only exceptions thrown while building and showing the dialog reach this handler;
				// failures inside the button callbacks happen later and do not.
				tsc.SetException(ex);
			}
			return await tsc.Task;
		}

		/// <summary>
		/// Both the System.ComponentModel and One.Core warning types count as warnings.
		/// </summary>
		protected override bool IsWarning(Exception ex) => ex is System.ComponentModel.WarningException || ex is One.Core.WarningException;

		public override async Task<string> Choice(string title, string cancel, string destruction, params string[] buttons)
		{
			return await OneApp.Current.CurrentPage.DisplayActionSheet(title, cancel, destruction, buttons);
		}
	}
}
