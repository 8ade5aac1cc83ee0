/*
 * Shows an unrecoverable exception's full text and offers a button to reset stored user
 * preferences.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnrecoverableCrashPage : ContentPage
	{
		UnrecoverableCrashPage()
		{
			InitializeComponent();
		}

		public UnrecoverableCrashPage(Exception ex) :this()
		{
			// ToString includes the exception's type, message and stack trace.
			labelInfo.Text = ex.ToString();
		}

		void buttonResetUserPreference_Clicked(object sender, System.EventArgs e)
		{
			// Any exception from the reset is swallowed, so pressing the button never throws from
			// this page.
			try
			{
				Application.Current.UserPreferences.ResetValues();
			}
			catch (Exception)
			{
			}
		}
	}
}
