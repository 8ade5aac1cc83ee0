/*
 * Builds a contact details page from a view model and reports the user's choice through the
 * Confirm and Cancel events instead of closing itself. In editable mode it adds Save and Cancel
 * toolbar items, removes the combined address cell and sets the title by whether the contact
 * already exists. In read-only mode it removes the separate address field cells instead. Each time
 * the page appears it checks the phone permission until the view model's flag is set.
 */
using BriraRa.Forms.Platform;
using BriraRa.Forms.ViewModels;
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactInfoPage : ContentPage {
        
        /// <summary>
        /// Kept for the toolbar handlers and OnAppearing, which read it after construction.
        /// </summary>
        private ContactPageViewModel viewModel;

        public event EventHandler Confirm;
        public event EventHandler Cancel;

        /// <summary>
        /// The public constructor chains here so the XAML controls exist before it removes cells or
        /// sets titles.
        /// </summary>
        private ContactInfoPage() 
		{
            this.InitializeComponent();
        }

        public ContactInfoPage(ContactPageViewModel viewModel) : this()
        {
            this.viewModel = viewModel;
            this.sectionProfilo.Title = viewModel.TipoContatto;

            if (viewModel.IsEditable)
            {
                 this.ToolbarItems.Insert(0,
                     new ToolbarItem
                    {
                        Text = "Salva",
                        IconImageSource = "Save.png",
                    }
                    .OnClicked((s, e) => 
                    {
                        // An invalid contact only shows the message, so the page stays open.
                        if (!this.viewModel.IsValid)
                        {
                            Application.Current.Messages.Info("Impossibile memorizzare un contatto senza descrizione");
                        }
                        else
                        {
							Confirm?.Invoke(this, EventArgs.Empty);
						}
							
                    }));
				   
                   this.ToolbarItems.Add(
                       new ToolbarItem
                      {
                          Text = "Annulla",
                          IconImageSource = "CancelBack.png",
                      }
                      .OnClicked(async (s, e) =>
                      {
						 // Starts true so an invalid contact cancels without a prompt; only a
						 // valid one asks before Cancel fires.
						 var result = true;
                         if (this.viewModel.IsValid)
                         {
							 result = await Application.Current.Messages.Query("Chiudo senza salvare?", "Chiudi", "Annulla");
                         }

						 if (result)
						 {
							Cancel?.Invoke(this, EventArgs.Empty);
						 }
						 
                      }));

                // The two branches remove complementary cells, so each mode shows only one form of
                // the address.
                this.sectionProfilo.Remove(this.viewCellIndirizzoCompleto);
                if (viewModel.Contatto.Exists)
                {
                    this.Title = "Aggiorna Contatto";
                }
                else
                {
                    this.Title = "Nuovo Contatto";
                }
            }
            else
            {
                this.sectionProfilo.Remove(this.viewCellInd);
                this.sectionProfilo.Remove(this.viewCellCAP);
                this.sectionProfilo.Remove(this.viewCellCitta);
                this.sectionProfilo.Remove(this.viewCellProv);
            }

            this.BindingContext = viewModel;
        }

        /// <summary>
        /// If the check returns false the flag stays unset, so it runs again on the next
        /// appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The phone buttons bind IsPhoneCallPermissionSet, as on the customer's page.
            if (!this.viewModel.IsPhoneCallPermissionSet)
                this.viewModel.IsPhoneCallPermissionSet = await RuntimePermissions.CheckPermission<Xamarin.Essentials.Permissions.Phone>();
        }
    }
}
