/*
 * Wraps an Anag customer record as a customer-list item, mapping its fields onto the shared
 * list-item properties. The costlier values are built as Lazy factories in the constructor: the
 * row color, the outstanding totals and whether suspended documents exist. Their repository
 * queries run on the first read by a binding, and the results are reused afterwards. TotIns and
 * TotScad are gated by IsScadInfoVisible from the base class, so hidden totals report zero and do
 * not trigger their queries.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Searches;
using LorleTec.Core.Data;

namespace BriraRa.Forms.ViewModels
{
	internal class CustomerListAnagViewModel : CustomerListItemViewModel
	{
        /// <summary>
        /// Each Lazy caches its first result, so later changes to the underlying data are not
        /// reflected for the life of this item.
        /// </summary>
        private Lazy<Color> color;
        private Lazy<decimal> totInsFactory;
        private Lazy<decimal> totScadFactory;
        private Lazy<bool> suspendedDocIconVisibleFactory;

        public CustomerListAnagViewModel(Anag anag, System.Windows.Input.ICommand newDocumentCommand, System.Windows.Input.ICommand newDefaultDocumentCommand) : base (newDocumentCommand, newDefaultDocumentCommand)
		{
            if (anag == null)
                throw new ArgumentNullException("anag");

            Anag = anag;

            this.color = new Lazy<Color>(() =>
            {
                Color color;

                // Overdue entries take precedence: the row is red when HasInsolutiOrRDScadute is
                // set. Otherwise it is purple when any scadenze exist, and otherwise it keeps the
                // default color.
                if (this.Anag.Scaden.HasInsolutiOrRDScadute)
                    color = Color.Red;
                else if (this.Anag.Scaden.HasScadenze)
                    color = Color.Purple;
                else
                    color = Color.Default;

                return color;
            });

            this.totInsFactory = new Lazy<decimal>(() =>
            {
                // The current profile's PrivVisSca value, cast to FiltroScadenze, restricts which
                // open entries are read.
                var filtroScadenze = (FiltroScadenze)Application.Current.CurrentProfile.TbAgente.PrivVisSca;
                var scadenRepo = new ScadenRepository(Application.Current.One);
                var scadenze = scadenRepo.GetAllOpenScaden(anag: anag, filtroScad: filtroScadenze, limit: 0, FiltraStatoPagamento.Tutte);
                
                decimal tot = 0.0m;
                foreach (var osc in scadenze)
                {
                    // An entry is skipped when Ins is false and either Tipo is below 3 or the
                    // entry is not yet due. So Ins entries, and overdue entries with Tipo 3 or
                    // more, add their unpaid remainder; for example, Imp 100 with ImpPagSum 30
                    // adds 70.
                    if (osc.Ins == false && (osc.Tipo < 3 || osc.DataScad >= DateTime.Now.Date))
                        continue;

                    tot = tot + (osc.Imp - osc.ImpPagSum);
                }

                return tot;
            });

            this.totScadFactory = new Lazy<decimal>(() =>
            {
                var repo = new ScadenRepository(Application.Current.One);
                return repo.GetTotOpenScaden(anag, FiltraStatoPagamento.InEssere);
            });

            this.suspendedDocIconVisibleFactory = new Lazy<bool>(() =>
            {
                var repo = new DocTesRepository(Application.Current.One);
                var options = new SearchDocumentOptions();

                // Searches only the suspended documents of this customer, and any hit makes the
                // icon visible.
                options.AnagKey = anag.Key;
                options.Sospesi = true;

                var searchResults = repo.GetAll(options);

                return searchResults.Count() > 0;
            });

        }

		#region Properties

        public Anag Anag
        {
            get;
            private set;
        }

        public override object ItemSource
		{
			get => Anag;
		}

		public override string SortKey
		{
			// A null RagSoc sorts as an empty string, so the sort never compares against null.
			get => Anag.RagSoc ?? "";
		}

		public override string Des
		{
			get => Anag.RagSoc;
		}

		public override string IndirizzoCompleto
		{
			get => Anag.IndirizzoCompleto;
		}

		public override double Lat
		{
			get => Anag.Lat;
		}

		public override double Long
		{
			get => Anag.Long;
		}

		public override Color Color
		{
			get => this.color.Value;
		}

		public override bool IsMobile
		{
			get => Anag.Key?.Tipo == TipoAna.Mobile;
		}

		public override string Details
		{
			get => Anag.Details;
		}

		public override string Icon
		{
			get => Device.RuntimePlatform == "UWP" ? "Assets\\Images\\CustomerSmall.png" : "CustomerSmall.png";
		}

		public override decimal TotIns
		{
			get => IsScadInfoVisible ? totInsFactory.Value : 0.0m;
		}

		public override decimal TotScad
		{
			get => IsScadInfoVisible ? totScadFactory.Value : 0.0m;
		}

		public override bool SuspendedDocIconVisible
		{
			get => this.suspendedDocIconVisibleFactory.Value;
		}

		public override string ParIvaInfo
		{
			get => Anag.ParIvaInfo;
		}

		#endregion
	}
}
