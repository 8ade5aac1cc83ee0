/*
 * Hosts two customer panes and mirrors their busy state into its own operation state. The list
 * pane is built in the constructor. Changing SelectedPane builds a fresh view model for the chosen
 * pane through the private setters, which move the IsBusy subscription from the old instance to
 * the new one.
 */
using One;
using One.ViewModels;
using One.Forms.Commands;
using BriraRa.Entities;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
	internal class CustomerListPageViewModel : ViewModel
	{
		INavigation navigation;
		CustomerListPaneViewModel customerListPaneViewModel;
		CustomerListDocumentsPaneViewModel customerListDocumentsPaneViewModel;
		CustomerListPagePanes selectedPane;

		public CustomerListPageViewModel(INavigation navigation)
		{
			this.navigation = navigation;
			customerListPaneViewModel = new CustomerListPaneViewModel(navigation);
			// Subscribes directly on the field because the private setter is not used here; the
			// setter later unsubscribes this instance when it is replaced.
			customerListPaneViewModel.PropertyChanged += CustomerListDocumentsPaneViewModel_PropertyChanged;
		}

		public CustomerListPaneViewModel CustomerListPaneViewModel
		{
			get { return this.customerListPaneViewModel; }
			private set
			{
				if (this.customerListPaneViewModel != null)
					this.customerListPaneViewModel.PropertyChanged -= CustomerListDocumentsPaneViewModel_PropertyChanged;

				// Resubscribes only when the value changed; the old handler has already been
				// removed either way.
				if (this.SetAndNotifyIfChanged(ref this.customerListPaneViewModel, value))
					if (this.customerListPaneViewModel != null)
						this.customerListPaneViewModel.PropertyChanged += CustomerListDocumentsPaneViewModel_PropertyChanged;
			}
		}

		public CustomerListDocumentsPaneViewModel CustomerListDocumentsPaneViewModel
		{
			get { return this.customerListDocumentsPaneViewModel; }
			private set
			{
				if (this.customerListDocumentsPaneViewModel != null)
					this.customerListDocumentsPaneViewModel.PropertyChanged -= CustomerListDocumentsPaneViewModel_PropertyChanged;

				if (this.SetAndNotifyIfChanged(ref this.customerListDocumentsPaneViewModel, value))
					if (this.customerListDocumentsPaneViewModel != null)
						this.customerListDocumentsPaneViewModel.PropertyChanged += CustomerListDocumentsPaneViewModel_PropertyChanged;
			}
		}

		/// <summary>
		/// Mirrors a pane's IsBusy into this page's busy operation; the check reads the pane
		/// that raised the event.
		/// </summary>
		void CustomerListDocumentsPaneViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsBusy")
			{
				// Comparing the result with true treats a null pane as not busy, so that case
				// calls EndOperation.
				if ((sender == customerListPaneViewModel ? customerListPaneViewModel?.IsBusy : customerListDocumentsPaneViewModel?.IsBusy) == true)
					this.BeginOperation();
				else
					this.EndOperation();
			}
		}

		public CustomerListPagePanes SelectedPane
		{
			get { return this.selectedPane; }
			set { this.SetAndNotifyIfChanged(ref this.selectedPane, value); }
		}

		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Each selection creates a new instance, so returning to a pane replaces its earlier
			// view model. The documents pane exists only after CustomerDocuments is first
			// selected.
			if (e.PropertyName == "SelectedPane")
				switch (this.selectedPane)
				{
					case CustomerListPagePanes.CustomerList:
						this.CustomerListPaneViewModel = new CustomerListPaneViewModel(navigation);
						break;
					case CustomerListPagePanes.CustomerDocuments:
						this.CustomerListDocumentsPaneViewModel = new CustomerListDocumentsPaneViewModel(navigation);
						break;
				}

			// Runs after the pane swap, so SelectedPane listeners find the new pane already in
			// place.
			base.OnPropertyChanged(e);
		}
	}
}
