/*
 * Holds the customer search criteria bound to the UI: the text, the fields it is matched against,
 * the due-date filter and the distance limit. Each setter raises a change notification only when
 * the value actually differs. AnagRepository reads these flags to decide which conditions enter
 * its query.
 */
using BriraRa.Constants;
using Xamarin.Forms.Internals;

namespace BriraRa.Searches
{
	public class SearchAnagOptions : LorleTec.Foundations.ObservableObject
	{
		public SearchAnagOptions()
		{
			// After this call every field flag is on, including AnagDestRagSoc, whose field
			// otherwise starts false. Search text, FiltroScad and distance are not touched.
			this.ResetToDefaults();
		}
		
		private string searchText = "";
		public string SearchText
		{
			get => searchText;
			set
			{
				if (searchText != value)
				{
					searchText = value;
					NotifyPropertyChanged(nameof(SearchText));
				}
			}
		}

		internal void ResetToDefaults()
		{
			this.IncludiLeads = true;
			this.Cod = true;
			this.RagSoc = true;
            this.AnagDestRagSoc = true;
            this.SiglaRic = true;
			this.Ind = true;
			this.CAP = true;
			this.Citta = true;
			this.Prov = true;
			this.IncludiLeads = true;
		}



		private bool cod = true;
		public bool Cod
		{
			get => cod;
			set => this.SetAndNotifyIfChanged(ref cod, value);
		}

		private bool ragSoc = true;
		public bool RagSoc
		{
			get => ragSoc;
			set => this.SetAndNotifyIfChanged(ref ragSoc, value);
		}

		private bool anagDestRagSoc;
		public bool AnagDestRagSoc
        {
			get => anagDestRagSoc;
			set => this.SetAndNotifyIfChanged(ref anagDestRagSoc, value);
		}

		private bool siglaRic = true;
		public bool SiglaRic
		{
			get => siglaRic;
			set => this.SetAndNotifyIfChanged(ref siglaRic, value);
		}

		private bool ind = true;
		public bool Ind
		{
			get => ind;
			set => this.SetAndNotifyIfChanged(ref ind, value);
		}

		private bool cap = true;
		public bool CAP
		{
			get => cap;
			set => this.SetAndNotifyIfChanged(ref cap, value);
		}

		private bool citta = true;
		public bool Citta
		{
			get => citta;
			set => this.SetAndNotifyIfChanged(ref citta, value);
		}

		private bool prov = true;
		public bool Prov
		{
			get => prov;
			set => this.SetAndNotifyIfChanged(ref prov, value);
		}

		private bool includiLeads = true;
		public bool IncludiLeads
		{
			get => includiLeads;
			set => this.SetAndNotifyIfChanged(ref includiLeads, value);
		}

		/// <summary>
		/// The default enum value means the repository applies no due-date filtering.
		/// </summary>
		private FiltroScad filtroScad;
		public FiltroScad FiltroScad
		{
			get => filtroScad;
			set => this.SetAndNotifyIfChanged(ref filtroScad, value);
		}

		public const int DistanzaMassima = 250;
		/// <summary>
		/// Starts at the maximum, which leaves distance filtering off.
		/// </summary>
		private int distanzaKm = DistanzaMassima;
		public int DistanzaKm
		{
			get => distanzaKm;
			set => this.SetAndNotifyIfChanged(ref distanzaKm, value);
		}

		/// <summary>
		/// Both 0 and values of 250 or more disable the filter: 100 filters, 250 does not.
		/// </summary>
		public bool FilterByDistanza => (distanzaKm != 0 && distanzaKm < DistanzaMassima);

	}
}
