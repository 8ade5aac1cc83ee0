/*
 * Shows one document row in the document browser: it formats the price and discounts into a single
 * text, tints promotion rows, and exposes amounts that follow the list-price switch. The header is
 * read from the database on first access when none was passed in. The first expected arrival date
 * is computed once, on first read, from the article's stock or its first purchase order.
 */
using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Repositories;
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
	public class DocumentBrowserDocRigItemViewModel : DocumentBrowserDocItemViewModel
	{
		private BriraRa.Entities.DocRigEntity docRig;
		private string infoPrezzo;
		private Lazy<DateTime> primaDataArrivoPrevista;
		public DocumentBrowserDocRigItemViewModel(BriraRa.Entities.DocRigEntity docRig, bool visPrzList, bool isDocEvadibile, bool isHeaderLayout) : this(null, docRig, visPrzList, isDocEvadibile, isHeaderLayout)
		{
		}

		public DocumentBrowserDocRigItemViewModel(DocTes docTes, DocRigEntity docRig, bool visPrzList, bool isDocEvadibile, bool isHeaderLayout) : base(docTes, visPrzList, isDocEvadibile, isHeaderLayout)
		{
			this.DocRig = docRig;
			// Runs on the first read of PrimaDataArrivo and is cached after that.
			primaDataArrivoPrevista = new Lazy<DateTime>(() => {
				var articolo = new ArticoliRepository(Application.Current.One).Read(new ArticoloKey(docRig.Key.Az, docRig.CodArt));
				DateTime result;
				// When positive effective stock covers the row quantity, DateTime.MinValue is
				// returned instead of a date; for example stock 10 against quantity 4 gives
				// MinValue, while stock 2 gives the first purchase order date.
				if (articolo.DispEffettiva > 0 && articolo.DispEffettiva >= docRig.QtaMag)
					result = DateTime.MinValue;
				else
					result = new DocStorRepository(Application.Current.One).GetFirstOrdAcq(articolo.Key);
				return result;
			});
			
		}

		public BriraRa.Entities.DocRigEntity DocRig
		{
			get { return this.docRig; }
			private set
			{
				if (this.SetAndNotifyIfChanged(ref this.docRig, value))
				{
					if (this.docRig != null)
					{
						var builder = new StringBuilder();
						
						// Each nonzero discount is appended, with "+" only between entries, so
						// discounts 5 and 3 give "5+3".
						if (this.docRig.Sco1 != 0)
						{
							if (builder.Length > 0) 
								builder.Append("+");
							builder.Append(this.docRig.Sco1.ToString(Application.Current.DiscountDisplayFormat));
						}
						if (this.docRig.Sco2 != 0)
						{
							if (builder.Length > 0) 
								builder.Append("+");
							builder.Append(this.docRig.Sco2.ToString(Application.Current.DiscountDisplayFormat));
						}
						if (this.docRig.Sco3 != 0)
						{
							if (builder.Length > 0)
								builder.Append("+");
							builder.Append(this.docRig.Sco3.ToString(Application.Current.DiscountDisplayFormat));
						}
						if (this.docRig.Sco4 != 0)
						{
							if (builder.Length > 0)
								builder.Append("+");
							builder.Append(this.docRig.Sco4.ToString(Application.Current.DiscountDisplayFormat));
						}
						if (this.docRig.Sco5 != 0)
						{
							if (builder.Length > 0)
								builder.Append("+");
							builder.Append(this.docRig.Sco5.ToString(Application.Current.DiscountDisplayFormat));
						}
						if (this.docRig.Sco6 != 0)
						{
							if (builder.Length > 0)
								builder.Append("+");
							builder.Append(this.docRig.Sco6.ToString(Application.Current.DiscountDisplayFormat));
						}
						// The label goes in only when there is at least one discount.
						if (builder.Length > 0)
							builder.Insert(0, " Sc.% ");
						
						// The price goes in front; for example price 10, discounts 5 and 3 and net
						// 9.215 give "€ 10 Sc.% 5+3 netto € 9.215", each number formatted by the
						// app's display formats.
						builder.Insert(0, $"€ {this.docRig.Prz.ToString(Application.Current.PriceDisplayFormat)}");

						if (this.docRig.Prz != this.docRig.PrzNetto)
							builder.Append($" netto € {this.docRig.PrzNetto.ToString(Application.Current.PriceDisplayFormat)}");

						this.InfoPrezzo = builder.ToString();
					}
					else
						this.InfoPrezzo = "";

					// A promotion header takes precedence over a promotion row; neither flag gives
					// the default colour.
					if (this.docRig?.IsPromoHeader == true )
						this.BackgroundColor = Color.GhostWhite;
					else if(this.docRig?.IsPromoRow == true)
							this.BackgroundColor = Color.WhiteSmoke;
						 else
							this.BackgroundColor = Color.Default;

					this.IsPromoHeader = this.docRig?.IsPromoHeader == true;
				}
			}
		}

		public decimal Imp
		{
			get
			{
				// With VisPrzList set, list-price amounts are shown in place of the document
				// amounts.
				if (this.VisPrzList)
					return DocRig.ImpPrzList;
				else
					return DocRig.Imp;
			}
		}

		public decimal ImpEvas
		{
			get
			{
				return DocRig.ImpEvas;
			}
		}

		public decimal ImpNonEvas
		{
			get
			{
				if (this.VisPrzList)
					return DocRig.ImpPrzListNonEvas;
				else
					return DocRig.ImpNonEvas;
			}
		}

		public string InfoPrezzo
		{
			get { return this.infoPrezzo; }
			private set { SetAndNotifyIfChanged(ref this.infoPrezzo, value); }
		}

		public override DocTes DocTes {

			get {
				// With no header passed in, it is read by the row's key on first access and kept
				// in the base property.
				if(base.DocTes == null)
				{
					var repository = new DocTesRepository(Application.Current.One);
					base.DocTes = repository.Read(new DocTesKey(docRig.Key.Az, docRig.Key.Tipo, docRig.Key.Anno, docRig.Key.Serie, docRig.Key.Nr));
				}
				return base.DocTes;
			}
			protected set
			{
				base.DocTes = value;
			}
		}

		public DateTime PrimaDataArrivo
		{
			get => primaDataArrivoPrevista.Value;
		}
	}
}
