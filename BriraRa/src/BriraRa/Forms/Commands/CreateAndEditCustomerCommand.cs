using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Opens the customer in an editable form over a copy of its record; "Salva" stores it and
    /// raises Confirmed with the saved customer, "Annulla" closes without saving.
    /// </summary>
    class CreateAndEditCustomerCommand : AsyncCommand<object>
    {
        INavigation navigation;
        CustomerPageViewModel customer;

        public event EventHandler<Anag> Confirmed;

        public CreateAndEditCustomerCommand(INavigation navigation, CustomerPageViewModel customer)
        {
            this.navigation = navigation;
            this.customer = customer;
        }

        public override Task Execute(object parameter)
        {
            return OnMainThread(async () =>
            {
                var viewModel = new CustomerPageViewModel(navigation, customer.Anag);
                var page = new CustomerPage(viewModel, allowEdit: true);
                page.Cancel += async (s, e) =>
                {
                    try
                    {
                        await page.Navigation.PopModalAsync();
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Messages.Error(ex);
                    }
                };
                page.Confirm += async (s, e) =>
                {
                    try
                    {
                        viewModel.WriteAnag();
                        // The next edit starts from the customer as saved here.
                        customer = viewModel;

                        await page.Navigation.PopModalAsync();
                        Confirmed?.Invoke(this, viewModel.Anag);
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Messages.Error(ex);
                    }
                };
                await navigation.PushModalAsync(new NavigationPage(page));
            });
        }
    }
}
