/*
 * Shows one customer record either read-only or as an editable form, and hands the outcome to its
 * opener through the Confirm and Cancel events. The constructor chooses the mode: it sets the view
 * model's edit flags, adds the save and cancel toolbar items, and removes the address cells that
 * do not fit the mode. Before the save and cancel actions complete, IsValid checks the record
 * against the mandatory fields listed in the app options. Tapping a row runs view model commands
 * or opens the shipping address pages, and CreateAnagDest can also be called by other pages to
 * create an address in a modal dialog.
 */
using BriraRa;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using BriraRa.Repositories;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class CustomerPage : ContentPage
  {
    /// <summary>
    /// Set once in the constructor and used as the BindingContext, so the bindings and the
    /// code-behind share one instance.
    /// </summary>
    private CustomerPageViewModel viewModel;
    private bool isInitialized;
    private bool allowEdit;

    public event EventHandler Confirm;
    public event EventHandler Cancel;

    public CustomerPageViewModel ViewModel => this.viewModel;

    private CustomerPage()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The opener subscribes to Confirm and Cancel and handles saving or closing the page; this
    /// page does neither.
    /// </summary>
    public CustomerPage(CustomerPageViewModel customerPageViewModel, bool allowEdit = false)
      : this()
    {
      this.allowEdit = allowEdit;
      // The record can only be edited as a new one when edit mode is on and Anag is not null and
      // does not exist yet. A null Anag gives null here, which is not equal to false.
      customerPageViewModel.IsEditableOnCreate = allowEdit && customerPageViewModel.Anag?.Exists == false;
      customerPageViewModel.IsFullyEditable = allowEdit;
      customerPageViewModel.IsEditable = allowEdit;
      BindingContext = viewModel = customerPageViewModel;
      if (allowEdit)
      {
        ToolbarItem save = new ToolbarItem
        {
          Text = "Salva",
          IconImageSource = "Save.png",
        };
        save.Clicked += (s, e) => {
          // Saving is blocked at the first mandatory field that is missing, and the user sees the
          // message IsValid built for it.
          if (!IsValid(viewModel.Anag, out var message))
          {
            Application.Current.Messages.Info($"Impossibile memorizzare l'anagrafica, {message}");
            return;
          }
          else 
          { 
            Confirm?.Invoke(this, EventArgs.Empty); 
          }
        };
        // Inserted at index 0 so save comes before any toolbar items declared in XAML.
        ToolbarItems.Insert(0, save);
        ToolbarItem cancel = new ToolbarItem
        {
          Text = "Annulla",
          IconImageSource = "CancelBack.png",
        };
        cancel.Clicked += async (s, e) => {
          bool close = true;
          // An invalid record closes without asking. A valid one closes only if the view model
          // allows cancelling and the user confirms, so when CanCancel is false the page stays
          // open.
          if (IsValid(viewModel.Anag, out var message))
          {
            close = viewModel.CanCancel && await Application.Current.Messages.Query("Chiudo senza salvare?", "Chiudi", "Annulla");
          }

          if (close)
            Cancel?.Invoke(this, EventArgs.Empty);
        };
        ToolbarItems.Add(cancel);
        // Edit mode shows the separate address fields, so the combined address row is removed.
        // Read-only mode does the opposite.
        sectionProfilo.Remove(viewCellIndirizzoCompleto);
        if (viewModel.Anag?.Exists ?? false)
          this.Title = "Aggiorna cliente";
        else
          this.Title = "Nuovo cliente";
      }
      else
      {
        sectionProfilo.Remove(viewCellInd);
        sectionProfilo.Remove(viewCellCAP);
        sectionProfilo.Remove(viewCellCitta);
        sectionProfilo.Remove(viewCellProv);
      }
    }

    /// <summary>
    /// Reads AnagCampiObbligatori as a comma list of "Class.Property" entries and checks only those
    /// whose class is Anag, ignoring case. For example, "Anag.RagSoc,Anag.Cap,Altro.X" checks
    /// RagSoc and then Cap and skips Altro.X. The check stops at the first failure, so errorMessage
    /// describes only one field.
    /// </summary>
    private bool IsValid(Anag anag, out string errorMessage)
    {
      errorMessage = "";
      bool isValid = true;
      var properties = anag.GetType().GetProperties();
      foreach (var anagDatiObbligatoriItem in App.Current.Options.AnagCampiObbligatori.Split(',',StringSplitOptions.RemoveEmptyEntries))
      {
        var nomeClasseCampo = anagDatiObbligatoriItem.Split('.');
        if (nomeClasseCampo.Length == 2)
        {
          if (String.Compare(nomeClasseCampo[0], "Anag", true) == 0)
          {
            // Names that match no property leave isValid unchanged. Because the loop has already
            // stopped on any false value, isValid is still true at that point.
            var item = properties.FirstOrDefault(property => String.Compare(property.Name, nomeClasseCampo[1], true) == 0);

            if (item != null)
            {
              // Nullable types are compared on their underlying type. A missing int? value fails
              // because it is null, and a value of 0 fails because it equals default(int).
              var type = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType;
              var oggetto = item.GetValue(anag);
              if (type == typeof(string))
                isValid = !(String.IsNullOrEmpty((string)oggetto));
              else if (oggetto == null)
                isValid = false;
              else
                isValid = !Object.Equals(oggetto, Activator.CreateInstance(type));
            }

            if (!isValid)
            {
              switch (item.Name)
              {
                case "RagSoc":
                  errorMessage = "Compilare la ragione sociale";
                  break;
                case "Ind":
                  errorMessage = "Compilare l'indirizzo";
                  break;
                case "Cap":
                  errorMessage = "Compilare il CAP";
                  break;
                case "Citta":
                  errorMessage = "Compilare la città";
                  break;
                case "Prov":
                  errorMessage = "Compilare la provincia";
                  break;
                case "CodFis":
                  errorMessage = "Compilare il codice fiscale";
                  break;
                case "ParIva":
                  errorMessage = "Compilare la partita iva";
                  break;
                case "Iban":
                  errorMessage = "Compilare l'IBAN";
                  break;
                case "CodPag":
                  errorMessage = "Compilare il tipo di pagamento";
                  break;
                case "CodCanComm":
                  errorMessage = "Compilare il canale commerciale";
                  break;
                case "Tel":
                  errorMessage = "Compilare il telefono";
                  break;
                case "Cel":
                  errorMessage = "Compilare il cellulare";
                  break;
                case "Fax":
                  errorMessage = "Compilare il fax";
                  break;
                case "Email":
                  errorMessage = "Compilare l'indirizzo email";
                  break;
                case "EmailPec":
                  errorMessage = "Compilare l'email Pec";
                  break;
                case "WebSite":
                  errorMessage = "Compilare il sito web";
                  break;
                case "FECodUffPA":
                  errorMessage = "Compilare il codice univoco";
                  break;
                // Properties not listed here still fail validation, but errorMessage stays empty.
                default:
                  break;
              }
              break;
            }
          }
        }
      }
      return isValid;
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // The record is loaded through the view model command only while isInitialized is false.
      if (!isInitialized)
      {
        this.viewModel.LoadAnagCommand.Execute(null);
      }
    }

    private void OnViewCellPagamento_Tapped(object sender, EventArgs e)
    {
      // Payment and sales channel can be changed only in edit mode and only when the command
      // exists and reports that it can run.
      if (allowEdit && viewModel.ChangeCodPagCommand != null  && viewModel.ChangeCodPagCommand.CanExecute(null))
        viewModel.ChangeCodPagCommand?.Execute(null);
    }

    private void OnViewCellCanComm_Tapped(object sender, EventArgs e)
    {
      if (allowEdit && viewModel.ChangeCodCanCommCommand != null && viewModel.ChangeCodCanCommCommand.CanExecute(null))
        viewModel.ChangeCodCanCommCommand?.Execute(null);
    }

    private void OnViewCellDestinazioni_Tapped(object sender, EventArgs e)
    {
      // If there are no shipping addresses and the agent's PrivGeAnagra is not zero, the create
      // dialog opens straight away instead of an empty list. In both branches the count is
      // refreshed afterwards.
      if (viewModel.CountShippingAddreses == 0 && Application.Current.CurrentProfile.TbAgente.PrivGeAnagra != 0)
      {
        CreateAnagDest(this.Navigation, viewModel.Anag.Key, newAnagDest =>
        {
          this.viewModel.RefreshShippingAddresses();
        });
      }
      else
      {
        var shippingAddressListPage = new ShippingAddressListPage(viewModel.Anag);
        // Refreshing on Disappearing updates the count after any changes made on the list page.
        shippingAddressListPage.Disappearing += (s, evt) =>
        {
          this.viewModel.RefreshShippingAddresses();
        };
        this.Navigation.PushAsync(shippingAddressListPage);
      }
    }

    public static void CreateAnagDest(INavigation navigation, AnagKey anagKey, Action<AnagDest> confirm = null, Action cancel = null)
    {
      try
      {
        // The new address gets a temporary key built from the company code and the customer's type
        // and code. Its agent is the current profile's.
        var tmpKey = AnagDestKey.CreateNewTempKey(Application.Current.One.CodAz, anagKey.Tipo, anagKey.Cod);
        var anagDest = new AnagDest(tmpKey) { CodAge = Application.Current.CurrentProfile.CodAge };
        var page = new ShippingAddressPage(anagDest, true);
        page.Cancel += async (ps, pe) =>
        {
          // The modal is closed before the caller's cancel callback runs.
          await page.Navigation.PopModalAsync();
          cancel?.Invoke();
        };
        page.Confirm += async (ps, pe) =>
        {
          try
          {
            var anagDestRepository = new AnagDestRepository(Application.Current.One);
            // If Create throws, the error is shown and the modal stays open, so the user can
            // correct the data or cancel.
            anagDestRepository.Create(anagDest);
            confirm?.Invoke(anagDest);
            await page.Navigation.PopModalAsync();
          }
          catch (Exception ex)
          {
            Application.Current.Messages.Error(ex);
          }
        };
        // Wrapped in a NavigationPage so the modal has its own bar, where ShippingAddressPage can
        // place its toolbar items.
        NavigationPage shippingAddressTempPage = new NavigationPage(page)
        {
          HeightRequest = 22d,
          BarTextColor = Color.White,
          BarBackgroundColor = Color.FromRgb(0, 120, 215)
        };

        navigation.PushModalAsync(shippingAddressTempPage);
      }
      catch (Exception ex)
      {
        // Only errors raised while the page is being built are caught here. Errors in the Confirm
        // and Cancel handlers are handled inside those handlers.
        Application.Current.Messages.Error(ex);
      }
    }

  }
}
