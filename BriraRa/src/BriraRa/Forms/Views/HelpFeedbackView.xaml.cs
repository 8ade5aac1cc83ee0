/*
 * Collects a feedback message and emails it to support with the agent code, agent description and
 * device id appended. Sending or closing sets the bound view model's BrowsingHelp flag, and
 * handler exceptions go to the application's error messages.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HelpFeedbackView : ContentView
	{
		public HelpFeedbackView ()
		{
			InitializeComponent ();
		}


		#region Event Handlers

		private void ButtonClose_Clicked( object sender, EventArgs e )
		{
			try
			{
				Close();
			}
			catch ( Exception ex )
			{
				Application.Current.Messages.Error( ex );
			}
		}


		private async void ButtonSend_Clicked( object sender, EventArgs e )
		{
			try
			{
				// Close runs only if Send completes without throwing, so a failed send keeps the
				// form and its text.
				await Send();
				Close();
			}
			catch ( Exception ex )
			{
				Application.Current.Messages.Error( ex );
			}
		}


		private async Task Send()
		{
			// Without email support nothing is sent, yet the caller still closes.
			if ( One.Forms.Net.Email.IsSupported )
			{
				string msg = string.Format( "{3}\r\n\r\n" +
											"BriraRa - agente: {0} {1}\r\n" +
											"Partition Id: {2}",
											Application.Current.CurrentProfile.CodAge,
											Application.Current.CurrentProfile.TbAgente != null ? Application.Current.CurrentProfile.TbAgente.Des : "n/a",
											Application.Current.Config.DeviceId,
											editorMessage.Text );

				// send message
				await One.Forms.Net.Email.SendMessage( "support@helpdesk.example", null, null,
													   "BriraRa: Richiesta Informazioni", msg );
			}
		}


		private void Close()
		{
			var vm = BindingContext as BriraRa.Forms.ViewModels.HelpBrowserPopupPageViewModel;
			if ( vm != null )
				vm.BrowsingHelp = true;
		}

		#endregion

		private void editorMessage_TextChanged( object sender, TextChangedEventArgs e )
		{
			// Enabled only when the text has a non-whitespace character; the whitespace check
			// alone already rejects null and empty.
			buttonSend.IsEnabled = !string.IsNullOrEmpty( editorMessage.Text ) && !string.IsNullOrWhiteSpace( editorMessage.Text );
		}
	}
}
