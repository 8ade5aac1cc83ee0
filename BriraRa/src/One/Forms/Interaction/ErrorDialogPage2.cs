using System;
using Xamarin.Forms;

namespace One.Forms.Interaction
{
	/// <summary>
	/// Modal page of an error: its message, the details when asked for, and a button that closes
	/// the page and then runs onClose.
	/// </summary>
	public class ErrorDialogPage2 : ContentPage
	{
		private readonly Action onClose;
		private bool closing;

		public ErrorDialogPage2(string message, string details, bool showDetails, Action onClose = null)
		{
			this.onClose = onClose;
			Title = "Errore";

			var layout = new StackLayout { Padding = new Thickness(16), Spacing = 12 };
			layout.Children.Add(new Label { Text = message, FontAttributes = FontAttributes.Bold });
			if (showDetails && !string.IsNullOrEmpty(details))
				layout.Children.Add(new ScrollView { Content = new Label { Text = details, FontSize = 12 }, VerticalOptions = LayoutOptions.FillAndExpand });
			var buttonClose = new Button { Text = "Chiudi" };
			buttonClose.Clicked += async (s, e) => await Close();
			layout.Children.Add(buttonClose);
			Content = layout;
		}

		protected override bool OnBackButtonPressed()
		{
			_ = Close();
			return true;
		}

		private async System.Threading.Tasks.Task Close()
		{
			if (closing)
				return;
			closing = true;
			await Navigation.PopModalAsync();
			onClose?.Invoke();
		}
	}
}
