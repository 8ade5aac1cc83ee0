/*
 * Shows one shipping destination record on a page that can be read-only or editable, and reports
 * the user's choice through the Confirm and Cancel events instead of closing or saving on its own.
 * The second constructor builds a view model over the record and, only when editing is allowed,
 * adds save and cancel toolbar items. Save runs IsValid, which reads a comma-separated list of
 * required fields from the app options and checks the matching record properties by reflection.
 * The page's owner subscribes to both events and decides what happens next.
 */
using BriraRa.Forms.ViewModels;
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingAddressPage : ContentPage {


        private ShippingAddressViewModel viewModel;
        /// <summary>
        /// Kept so the cancel handler can check it after construction.
        /// </summary>
        private bool allowEdit = false;

        /// <summary>
        /// Raised by the save item only after IsValid passes.
        /// </summary>
        public event EventHandler Confirm;
        public event EventHandler Cancel;

        /// <summary>
        /// Only loads the XAML; the record constructor chains here so the controls exist before the
        /// binding context is set.
        /// </summary>
        public ShippingAddressPage() {
            InitializeComponent();            
        }

        public ShippingAddressPage(BriraRa.Entities.AnagDest anagDest, bool allowEdit = false) : this() {

            this.Title = anagDest.Exists ? "Informazioni destinazione" : "Nuova destinazione";
            this.allowEdit = allowEdit;

            // IsFullyEditable is true only for a record that does not exist yet and may be edited,
            // while IsEditable follows allowEdit alone: allowEdit true with an existing record
            // gives false and true.
            this.BindingContext = this.viewModel = new ShippingAddressViewModel(this.Navigation, anagDest) {
                IsFullyEditable = allowEdit && anagDest.Exists == false,
                IsEditable = allowEdit
            };

            // A read-only page gets no toolbar items, so neither event can be raised from it.
            if (allowEdit)
            {
                var toolbarSave = new ToolbarItem()
                {
                    Text = "Salva"
                };
                toolbarSave.IconImageSource = "Save.png";
                toolbarSave.Clicked += (object s, EventArgs e) =>
                {

                    if (this.IsValid(anagDest, out string errorMessage) == false)
                    {
                        var msg = $"Impossibile memorizzare una destinazione, {errorMessage}";
                        Application.Current.Messages.Info(msg);
                        return;
                    }

                    this.Confirm?.Invoke(this, EventArgs.Empty);
                };
                // Inserting at index 0 puts save before any existing items; cancel is appended
                // after them.
                this.ToolbarItems.Insert(0, toolbarSave);

                var toolbarCancel = new ToolbarItem()
                {
                    Text = "Annulla"
                };
                toolbarCancel.IconImageSource = "CancelBack.png";
                toolbarCancel.Clicked += async (object s, EventArgs e) =>
                {

                    bool confirmClose = true;

                    // A record that fails validation closes without a prompt; a valid one asks
                    // first and raises Cancel only if the user confirms.
                    if (this.allowEdit && this.IsValid(anagDest, out string errorMessage))
                    {
                        confirmClose = await Application.Current.Messages.Query("Chiudo senza salvare?", "Chiudi", "Annulla");
                    }
                    
                    if(confirmClose)
                    {
                        this.Cancel?.Invoke(this, EventArgs.Empty);
                    }                
                };

                this.ToolbarItems.Add(toolbarCancel);
            }
        }

        private bool IsValid(BriraRa.Entities.AnagDest anag, out string errorMessage)
        {

            errorMessage = "";
            bool esito = true;
            var properties = anag.GetType().GetProperties();
            // Entries look like "AnagDest.Cap"; entries without exactly one dot, or for another
            // entity, are skipped.
            foreach (var item in App.Current.Options.AnagCampiObbligatori.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var split = item.Split('.');
                if(split.Length != 2)
                {
                    continue;
                }
                else if (string.Compare(split[0], "AnagDest", true) != 0)
                {
                    continue;
                }
                // Matched case-insensitively; a name with no matching property leaves the result
                // unchanged.
                var prop = properties.FirstOrDefault(item => string.Compare(item.Name, split[1], true) == 0);

                if (prop != null)
                {

                    // Unwrapping Nullable lets an int? be compared with a default int.
                    var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    var val = prop.GetValue(anag);
                    if (type == typeof(string))
                    {
                        esito = string.IsNullOrEmpty((string)val) == false;                        
                    }
                    else if(val == null)
                    {
                        esito = false;
                    }
                    else
                    {
                        // A non-string value counts as missing when it equals its type's default,
                        // so 0 for an int or false for a bool fails.
                        esito = object.Equals(val, Activator.CreateInstance(type)) == false;
                    }                    
                }

                // The first missing field decides the result; a property name not listed below
                // leaves errorMessage empty.
                if(esito == false)
                {
                    switch (prop.Name)
                    {
                        case "RagSoc":
                            errorMessage = $"Compilare la ragione sociale";
                            break;
                        case "Ind":
                            errorMessage = $"Compilare l'indirizzo";
                            break;
                        case "Cap":
                            errorMessage = $"Compilare il CAP";
                            break;
                        case "Citta":
                            errorMessage = $"Compilare la città";
                            break;
                        case "Prov":
                            errorMessage = $"Compilare la provincia";
                            break;
                        case "Tel":
                            errorMessage = $"Compilare il telefono";
                            break;
                        case "Cel":
                            errorMessage = $"Compilare il cellulare";
                            break;
                        case "Fax":
                            errorMessage = $"Compilare il fax";
                            break;
                        case "Email":
                            errorMessage = $"Compilare l'indirizzo email";
                            break;
                        case "Contatto":
                            errorMessage = $"Compilare il contatto";
                            break;
                        default:
                            break;
                    }

                    // Leaves the foreach, so later required fields are not checked.
                    break;
                }

            }
            return esito;
        }
    }
}
