/*
 * Filter section bound to ChiamataBrowserPageViewModel: the Anag cell is removed unless
 * CanChangeAnag is true, and tapping it runs ChangeAnagCommand.
 */
using BriraRa.Forms.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChiamataBrowserFiltersView : ContentView
	{
		public ChiamataBrowserFiltersView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			if (BindingContext is ChiamataBrowserPageViewModel vm)
			{
				// A null filter view model also counts as not allowed, so the cell is removed;
				// nothing here adds it back later.
				if (vm.ChiamataBrowserFilterViewModel?.CanChangeAnag != true)
				{
					sectionFilters.Remove(viewCellAnag);
				}
			}
		}

		private void ViewCellAnag_Tapped(object sender, EventArgs e)
		{
			// Runs the command only when CanChangeAnag and CanExecute both pass.
			if (BindingContext is ChiamataBrowserPageViewModel vm &&
				vm.ChiamataBrowserFilterViewModel.CanChangeAnag &&
				vm.ChiamataBrowserFilterViewModel.ChangeAnagCommand.CanExecute(null))
			{
				vm.ChiamataBrowserFilterViewModel.ChangeAnagCommand.Execute(null);
			}
		}
	}
}
