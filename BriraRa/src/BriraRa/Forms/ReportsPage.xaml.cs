/*
 * Code-behind for a Xamarin.Forms page that takes its view model from the binding context, reads
 * it once on first appearance and cancels it on disappearing. Taps on option cells run the
 * matching commands on the view model's report options.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using One.Forms;

using BriraRa.Forms.ViewModels;
using BriraRa.Forms.Views;


namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportsPage : ContentPage
	{
		#region Attributi
		/// <summary>
		/// Reassigned on every binding-context change; it is null when the context is not a
		/// ReportsPageViewModel, and then the read and cancel steps are skipped.
		/// </summary>
		private ReportsPageViewModel viewModel;
		#endregion

		#region Costruttori
		public ReportsPage()
		{
			this.InitializeComponent();

			this.OnFirstAppearing(async (page) =>
			{
				// Errors from Read are caught here and shown through the application's error
				// messages, so they do not escape the async lambda.
				try
				{
					if (viewModel != null)
						await viewModel.Read();
				}
				catch (System.Exception err)
				{
					Application.Current.Messages.Error(err);
				}
			});
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			viewModel = BindingContext as ReportsPageViewModel;
		}
		#endregion

		#region Metodi
		protected override void OnDisappearing()
		{
			viewModel?.Cancel();
			base.OnDisappearing();
		}
		#endregion

		private void ViewCellAnag_Tapped(object sender, System.EventArgs e)
		{
			// This handler casts the binding context directly, so it needs a ReportsPageViewModel
			// to be bound.
			var vm = (ReportsPageViewModel)BindingContext;

			if (vm.ReportOptions.ChangeAnagKeyCommand.CanExecute(null))
				vm.ReportOptions.ChangeAnagKeyCommand.Execute(null);
		}

		private void ViewCellAnagDest_Tapped(object sender, System.EventArgs e)
		{
			var vm = (ReportsPageViewModel)BindingContext;

			// The current Anag is passed to this command's CanExecute and Execute, as it is for
			// TbRaggr2 and TbRaggr3, while the Anag and TbRaggr1 commands get null.
			if (vm.ReportOptions.ChangeAnagDestKeyCommand.CanExecute(vm.ReportOptions.Anag))
				vm.ReportOptions.ChangeAnagDestKeyCommand.Execute(vm.ReportOptions.Anag);
		}

		private void ViewCellTbRaggr1_Tapped(object sender, System.EventArgs e)
		{
			var vm = (ReportsPageViewModel)BindingContext;

			if (vm.ReportOptions.ChangeTbRaggr1KeyCommand.CanExecute(null))
				vm.ReportOptions.ChangeTbRaggr1KeyCommand.Execute(null);
		}

		private void ViewCellTbRaggr2_Tapped(object sender, System.EventArgs e)
		{
			var vm = (ReportsPageViewModel)BindingContext;

			if (vm.ReportOptions.ChangeTbRaggr2KeyCommand.CanExecute(vm.ReportOptions.Anag))
				vm.ReportOptions.ChangeTbRaggr2KeyCommand.Execute(vm.ReportOptions.Anag);
		}

		private void ViewCellTbRaggr3_Tapped(object sender, System.EventArgs e)
		{
			var vm = (ReportsPageViewModel)BindingContext;

			if (vm.ReportOptions.ChangeTbRaggr3KeyCommand.CanExecute(vm.ReportOptions.Anag))
				vm.ReportOptions.ChangeTbRaggr3KeyCommand.Execute(vm.ReportOptions.Anag);
		}
	}
}
