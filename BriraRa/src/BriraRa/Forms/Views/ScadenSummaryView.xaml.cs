/*
 * Shows totals from a bound ScadenSummaryViewModel and opens a modal list page for the category
 * whose cell is tapped. OnBindingContextChanged caches the view model that the tap handlers and
 * ShowScadenList read, so taps do nothing until a binding context of that type is set. A flag
 * stops a second page being pushed while one push is still awaited.
 */
using BriraRa.Constants;
using BriraRa.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScadenSummaryView : ContentView
    {
		ScadenSummaryViewModel viewModel;

        private bool inShowScadenList;

        public ScadenSummaryView()
        {
			InitializeComponent ();
			// With no view model, IsBusy compares as null, which is not false, so the tap is
			// ignored; a zero total is ignored too.
			cellTotScad.Tapped += async delegate {
				if (viewModel?.TotScad != 0 && viewModel?.IsBusy == false)
					await ShowScadenList(ScadenType.SoloScad);
			};
			cellTotIns.Tapped += async delegate {
				if (viewModel?.TotIns != 0 && viewModel?.IsBusy == false)
					await ShowScadenList(ScadenType.SoloIns);
			};
			cellTotRDScad.Tapped += async delegate {
				if (viewModel?.TotRDScad != 0 && viewModel?.IsBusy == false)
					await ShowScadenList(ScadenType.SoloRDScad);
			};
			cellTotDdtSosp.Tapped += async delegate {
				if (viewModel?.TotDdtSosp != 0 && viewModel?.IsBusy == false)
					await ShowScadenList(ScadenType.SoloDdtSosp);
			};
			cellTotEspos.Tapped += async delegate {
				if (viewModel?.TotEspos != 0 && viewModel?.IsBusy == false)
					await ShowScadenList(ScadenType.Tutte);
			};

		}

		public async Task ShowScadenList(ScadenType scadenType)
		{
			// Taps that arrive before the awaited push finishes are dropped, and the finally block
			// clears the flag even when the push throws.
			if (inShowScadenList)
				return;
			inShowScadenList = true;
			try
			{
				var vm = new ScadenListPage(new Forms.ViewModels.ScadenListViewModel(Navigation, scadenType, viewModel, viewModel.Anag, viewModel.Document?.Doc));
				var np = new NavigationPage(vm);
				if (Application.Current.IsWindows)
				{
					np.BarTextColor = Color.White;
					np.BarBackgroundColor = Color.FromRgb(0, 120, 215);
				}
				await Navigation.PushModalAsync(np);
			}
			catch (Exception ex)
			{
				Application.Current.Messages.Error(ex);
			}
			finally
			{
				inShowScadenList = false;
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			this.viewModel = BindingContext as ScadenSummaryViewModel; 
		}

        private void switchFiltraAgente_Toggled(object sender, ToggledEventArgs e)
        {
            // The command runs with a null parameter, and only when it reports it can execute.
            if (viewModel.FiltraAgenteToolbarCommand.CanExecute(null))
            {
                viewModel.FiltraAgenteToolbarCommand.Execute(null);
            }
        }
    }
}
