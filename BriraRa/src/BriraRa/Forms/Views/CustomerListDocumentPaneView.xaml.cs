/*
 * Handles the two actions on a pane listing documents: a context-menu delete and a row tap both
 * take the row's DocTes and pass its Key to a command on the CustomerListDocumentsPaneViewModel
 * binding context. Each handler catches exceptions and passes them to
 * Application.Current.Messages.Error.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerListDocumentPaneView : ContentView
    {
        public CustomerListDocumentPaneView()
        {
            InitializeComponent();
        }

        private void MenuItemDeleteDocument_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // The menu item's CommandParameter holds the row entity, and a non-DocTes value
                // gives null, which skips the delete.
                var item = (sender as MenuItem).CommandParameter as BriraRa.Entities.DocTes;

                var vm = BindingContext as ViewModels.CustomerListDocumentsPaneViewModel;

                // CanExecute is checked with the key first, so the view model can refuse deletion
                // of that document.
                if (item != null && vm != null && vm.DeleteDocumentCommand.CanExecute(item.Key))
                {   
                    vm.DeleteDocumentCommand.Execute(item.Key);
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private void TabGesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                var vm = BindingContext as ViewModels.CustomerListDocumentsPaneViewModel;
                // The tapped element takes the row's DocTes as its binding context.
                var item = (sender as BindableObject).BindingContext as BriraRa.Entities.DocTes;

                if ((sender as BindableObject) != null && item != null && item != null)
                {
                    // A null edit command is treated as missing rights and thrown as a
                    // WarningException, which the catch below reports.
                    if (vm.EditDocumentCommand == null)
                    {
                        throw new One.Core.WarningException("Non si hanno i privilegi per aprire o modificare i documenti");
                    }

                    vm.EditDocumentCommand.Execute(item.Key);                    
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
