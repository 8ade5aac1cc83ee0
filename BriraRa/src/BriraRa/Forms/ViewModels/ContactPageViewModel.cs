/*
 * Edits a CRM contact and keeps its map position in step with its latitude and longitude.
 * Position, a string, and Contatto.Lat/Long update each other: a Position change is parsed into
 * coordinates in OnPropertyChanged, and a coordinate change on the contact rebuilds Position
 * through the NavigationService. A location picked by the user arrives through PositionSetted and
 * is saved to the repository only for contacts that already exist. The contact's CRM events are
 * loaded separately by Update.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using One.Forms.Services;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Repositories;

namespace BriraRa.Forms.ViewModels
{
    public class ContactPageViewModel : CustomerViewModel
    {
        Contatto contatto;

		CrmEventListPageViewModel eventListViewModel;

        public ContactPageViewModel(INavigation navigation, Contatto contatto) : base(navigation)
        {
			// Built before Contatto is assigned, using the key passed in directly.
			eventListViewModel = new CrmEventListPageViewModel(navigation, contatto?.Key);

			this.Contatto = contatto;
            // Subscribed before Position is set below, so later coordinate writes caused by
            // Position parsing also reach this handler.
            this.Contatto.PropertyChanged += Contatto_PropertyChanged;
            this.Position = NavigationService.GetPosition(contatto?.Lat, contatto?.Long);
            this.PositionSetted += ContactPageViewModel_PositionSetted;

            this.ShowCel = contatto.Exists && !String.IsNullOrWhiteSpace(contatto.Cel);
            this.ShowTel = contatto.Exists && !String.IsNullOrWhiteSpace(contatto.Tel);
            this.ShowBrowser = contatto.Exists && !String.IsNullOrWhiteSpace(contatto.WebSite);

            // Coordinates 0,0 are treated as no position: Lat 45.1, Long 9.2 gives "45.1 9.2",
            // while 0,0 gives an empty string.
            if (contatto.Lat != 0 || contatto.Long != 0)
            {
                this.Position = $"{contatto.Lat} {contatto.Long}";
            }
            else
            {
                this.Position = "";
            }

            // Requires a stored contact and a non-empty position, so new contacts never show the
            // position as available.
            this.IsPositionAvailable = contatto.Exists && !String.IsNullOrEmpty(this.Position);
		}

        private void ContactPageViewModel_PositionSetted(object sender, Xamarin.Essentials.Location e)
        {
            if (this.Contatto?.Exists ?? false)
            {
                this.Contatto.Lat = e.Latitude;
                this.Contatto.Long = e.Longitude;
                // Writes to the store at once; for contacts without Exists the picked location is
                // dropped.
                new ContattiRepository(Application.Current.One).Update(this.Contatto);
            }
        }


        private void Contatto_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(this.Contatto.Lat) || e.PropertyName == nameof(this.Contatto.Long))
            {
                this.Position = NavigationService.GetPosition(this.Contatto.Lat, this.Contatto.Long);
            }
        }

        public override string Description {
            get {
                return contatto?.Des ?? "Contatto";
            }
        }

        public Contatto Contatto {
            get { return contatto; }
            set {
                SetAndNotifyIfChanged(ref contatto, value);
            }
        }

        public bool IsCodVisible
        {
            get
            {
                // The type comparison ignores case; only the Mobile type hides the code.
                return String.Compare(contatto.Tipo, TipiContatto.Mobile.GetDbCod(), true) != 0;
            }
        }

        public string TipoContatto
        {
            get
            {
                // Both the Leads and the Mobile types are shown as "Lead"; every other type reads
                // "Contatto".
                if(String.Compare(contatto.Tipo, TipiContatto.Leads.GetDbCod(), true) != 0
                    && String.Compare(contatto.Tipo, TipiContatto.Mobile.GetDbCod(), true) != 0)
                {
                    return "Contatto";
                }
                else
                {
                    return "Lead";
                }
                
            }
        }

        public bool IsValid
        {
            get
            {
                return !String.IsNullOrEmpty(contatto.Des);
            }
        }

        public CrmEventListPageViewModel CrmEventListPageViewModel {
            get { return eventListViewModel; }
        }

        public async Task Update()
        {
            // Loads events from one year before now up to the maximum SQL date, so future events
            // are included.
            await eventListViewModel.UpdateView(DateTime.Now.AddYears(-1), LorleTec.Core.Data.SqlLiterals.SqlDateMax, contatto.Key);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == nameof(Position))
            {
                // Unparsable text leaves Lat/Long untouched, while availability is still
                // recomputed from the string.
                Location l = NavigationService.GetLocation(this.Position);
                if(this.Contatto != null && l != null)
                {
                    this.Contatto.Lat = l.Latitude;
                    this.Contatto.Long = l.Longitude;
                }
                this.IsPositionAvailable = this.Contatto?.Exists == true && !String.IsNullOrEmpty(this.Position);
            }
            else if (e.PropertyName == nameof(Anag))
            {
                this.Position = NavigationService.GetPosition(this.Contatto?.Lat, this.Contatto?.Long);
            }
        }
    }
}
