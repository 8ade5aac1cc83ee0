/*
 * Holds the state for a popup text prompt: the editable value, the prompt message, the button
 * labels, the keyboard type and whether input is masked as a password.
 */
using System.Windows.Input;

using One.Core.Interaction;
using One.ViewModels;
using Xamarin.Forms;

namespace One.Forms {
	public class PopupInputPageViewModel : ViewModel {
		public string Value {
			get {
				return value;
			}
			set {
				// Going through SetAndNotifyIfChanged raises a property change only when the text
				// actually differs.
				SetAndNotifyIfChanged(ref this.value, value);
			}
		}

		public string Message { get; private set; }
		public string OkLabel { get; private set; }
		public string CancelLabel { get; private set; }
		public Keyboard Keyboard { get; private set; }
		public bool IsPassword { get; set; } = false;

		private string value;

		public PopupInputPageViewModel(string value, string message, Keyboard keyboard, string okLabel = "Prosegui", string cancelLabel = "Annulla") {

			Value = value;
			Message = message;
			OkLabel = okLabel;
			CancelLabel = cancelLabel;
			Keyboard = keyboard;
		}
	}
}
