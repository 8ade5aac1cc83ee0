/*
 * Shows a popup bound to a document view model, reads the document collection for the given key
 * when the popup first appears, and dismisses itself on a tap.
 */
using System;
using One.Forms;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Sync;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocStorPopupPage : PopupPage
	{
		private DocStorPopupPage()
		{
			InitializeComponent();

			Content.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => await PopupNavigation.Instance.PopAsync()) });
		}

		DocStorPageViewModel viewModel;

		public DocStorPopupPage(DocStorPageViewModel viewModel, DocStorKey key) : this()
		{
			// The same model is both the binding source and the object that performs the load.
			BindingContext = this.viewModel = viewModel;

			this.OnFirstAppearing(async (sender) =>
			{
				try
				{
					await this.viewModel.ReadDocCol(key);
				}
				catch (Exception ex)
				{
					// Load failures are shown through the application's error messages instead of
					// escaping the async handler.
					Application.Current.Messages.Error(ex);
				}
			});
		}
	}
}
