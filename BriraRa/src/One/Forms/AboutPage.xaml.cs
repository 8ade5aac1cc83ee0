/*
 * Drives an about page that shows app, version and device details and lets the user request a
 * license activation or email the profile's database file to support. The constructor sets
 * per-platform padding and wires the privacy link, while OnAppearing fills the version and device
 * labels each time the page shows. A reseller-code request goes from SendDeviceId through
 * RequestLicenseActivation, which builds the request with GetLicenseActivation and reports the
 * outcome through OneApp.Current.Messages. IsBusy blocks a second request while one is still
 * running.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using LorleTec.Core.Archive;
using LorleTec.Core.License;
using One.Core;
using One.Common;
using One.Forms.Services;
using One.Forms.ViewModels;
using One.Forms.Net;

namespace One.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : ContentPage
	{
		/// <summary>
		/// Callback that fills in each activation request before it is sent; only the overload that
		/// takes an argument sets it.
		/// </summary>
		private Action<LicenseActivation> activationConfigurator;
		private string privacyPolicyUrl;
		public DiagnosticPageViewModel DiagnosticPageViewModel { get; set; }= new DiagnosticPageViewModel();

        public AboutPage()
		{
			InitializeComponent();

			switch (Device.RuntimePlatform)
			{
				case Device.UWP:
				case Device.WPF:
					// UWP and WPF hide the navigation bar; iOS gets a 20-unit top inset that the
					// other platforms do not.
					NavigationPage.SetHasNavigationBar(this, false);

					Padding = new Thickness(5, 0, 5, 0);

					break;
				case Device.iOS:
					Padding = new Thickness(5, 20, 5, 0);

					break;
				case Device.Android:
					Padding = new Thickness(5, 0, 5, 0);

					break;
				default:
					Padding = new Thickness(5, 0, 5, 0);

					break;
			}
			// The support-email button shows only where the email service can send attachments,
			// which SendDbViaEmail needs.
			buttonSendSupportEmail.IsVisible = Net.Email.AreAttachmentsSupported;
			labelPrivacyPolicy.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(async () =>
				{
					try
					{
						// When PrivacyPolicyUrl has not been set, a fixed default address opens;
						// launch failures are shown as errors rather than thrown.
						await Launcher.OpenAsync(new Uri(privacyPolicyUrl ?? "http://www.company.example/privacy.html"));
					}
					catch (Exception ex)
					{
						OneApp.Current.Messages.Error(ex);
					}
				}),
			});
		}

		public AboutPage(Action<LicenseActivation> activationConfigurator) : this()
		{
			this.activationConfigurator = activationConfigurator;
		}

		public string AppName
		{
			get { return spanAppName.Text; }
			set
			{
				spanAppName.Text = value;
				Title = $"Informazioni su {value}";
			}
		}

		public string Company
		{
			get { return spanCompany.Text; }
			set { spanCompany.Text = value; }
		}

		public bool IsActivationVisible
		{
			get { return layoutActivation.IsVisible; }
			set { layoutActivation.IsVisible = value; }
		}

		public string CustomInfo
		{
			get { return labelCustomInfo.Text; }
			set { labelCustomInfo.Text = value; }
		}

		public string PrivacyPolicyUrl
		{
			get { return privacyPolicyUrl; }
			set { privacyPolicyUrl = value; }
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			var assembly = typeof(AboutPage).GetTypeInfo().Assembly;

			labelVersion.Text = "Versione: " + assembly.GetName().Version;
			labelDeviceIdiom.Text = "Tipo dispositivo: " + Device.Idiom;
			labelDeviceManufacturer.Text = "Modello: " + DeviceInfo.Manufacturer + " - " + DeviceInfo.Name;

			var guid = OneApp.Current.Config.DeviceId.ToString("N").ToUpper();
			// The "N" format yields 32 hex digits with no dashes, so the label reads as four
			// 8-character groups plus a checksum computed from those same groups.
			labelDeviceId.Text = $"{guid.Substring(0, 8)}-{guid.Substring(8, 8)}-{guid.Substring(16, 8)}-{guid.Substring(24, 8)}-{License.ComputeChecksum(guid.Substring(0, 8), guid.Substring(8, 8), guid.Substring(16, 8), guid.Substring(24, 8))}";
		}

		private async void SendDeviceId(object sender, EventArgs e)
		{
			var id = OneApp.Current.Config.DeviceId.ToString();

			try
			{
				await RequestLicenseActivation(id);
			}
			catch (Exception ex)
			{
				OneApp.Current.Messages.Error(ex);
			}
		}

		protected LicenseActivation GetLicenseActivation(string resellerId)
		{
			var activation = new LicenseActivation(resellerId, ProductLines.BriraRa, OneApp.Current.Config.DeviceId.ToString("N"));

			activationConfigurator(activation);

			return activation;
		}

		async Task RequestLicenseActivation(string id)
		{
			// Returns at once while a request is in flight, so repeated taps send nothing extra.
			if (IsBusy)
				return;

			var resellerId = entryResellerId.Text;
			if (!string.IsNullOrEmpty(resellerId))
			{
				IsBusy = true;
				entryResellerId.IsEnabled = false;

				try
				{
					var licenseServerUrl = await PreferenceService.GetValue(PreferenceKey.LicenseServerUrl);

					// The server call is cancelled if it has not finished within 60000 ms, that is
					// 60 seconds.
					using (var cts = new System.Threading.CancellationTokenSource(60000))
					{
						var activation = GetLicenseActivation(resellerId);

						await LicenseService.RequestActivation(licenseServerUrl, activation, cts.Token);
					}

					OneApp.Current.Messages.Info("Richiesta attivazione inviata correttamente.");
				}
				catch (ArgumentException aex)
				{
					// Argument errors are shown as information messages, not as errors.
					OneApp.Current.Messages.Info(aex.Message);
				}
				catch (WebException wex)
				{
					// A socket failure inside the web error becomes a readable warning; other web
					// errors are rethrown to SendDeviceId, which shows them as errors.
					if (wex.InnerException is SocketException)
						throw new WarningException("Impossibile contattare il server");
					else
						throw;
				}
				finally
				{
					// Runs on success and on failure, so the code field and IsBusy are reset even
					// when an exception is thrown.
					entryResellerId.IsEnabled = true;
					IsBusy = false;
				}
			}
			else
				OneApp.Current.Messages.Info("Inserire il codice di indentificazione comunicato dal rivenditore.");
		}

		private async void SendDbViaEmail(object sender, EventArgs e)
		{
			if (System.IO.File.Exists(OneApp.Current.CurrentProfile.OnePath))
			{
				if (!Net.Email.IsSupported)
					return;

				try
				{
					// The zip sits beside the database file with the same base name, for example
					// "x.db" becomes "x.zip".
					var zipPath = Path.Combine(Path.GetDirectoryName(OneApp.Current.CurrentProfile.OnePath), Path.GetFileNameWithoutExtension(OneApp.Current.CurrentProfile.OnePath) + ".zip");

					try
					{
						// An old zip is removed first, and any failure to remove it is ignored.
						if (System.IO.File.Exists(zipPath))
							System.IO.File.Delete(zipPath);
					}
					catch { }

					OneApp.Current.One.Close();

					using (var archive = ZipStorer.Create(zipPath, $"Area {OneApp.Current.CurrentProfile.Area}"))
						archive.AddFile(ZipStorer.Compression.Deflate, OneApp.Current.CurrentProfile.OnePath, Path.GetFileName(OneApp.Current.CurrentProfile.OnePath), "");

					var body = $"{OneApp.Current.Info.Name} - area: {OneApp.Current.CurrentProfile.Area} - device:{OneApp.Current.Config.DeviceId}\r\n";

					await Net.Email.SendMessage("support@company.example", null, null, $"{OneApp.Current.Info.Name}: Database file", body, Net.Email.Attachment.From(zipPath));
				}
				catch (Exception ex)
				{
					OneApp.Current.Messages.Error(ex);
				}
			}
		}

		private async void ToolbarItemShowMoreInformation_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new DiagnosticPage(DiagnosticPageViewModel));
		}
		
    }
}
