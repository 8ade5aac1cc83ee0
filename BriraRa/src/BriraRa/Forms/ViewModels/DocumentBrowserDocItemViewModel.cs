/*
 * Presents one document header as a row of the document list. Setting DocTes builds a display
 * caption and a lazily computed evaded total, and the three column totals are derived from the
 * document and from three flags fixed by the constructor. Selection overrides the row's background
 * with a shared resource colour, and setters raise change notifications for the properties that
 * depend on them.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using One.ViewModels;
using Xamarin.Forms;
using One.Forms.Commands;

namespace BriraRa.Forms.ViewModels
{
	public class DocumentBrowserDocItemViewModel : ViewModel
	{

		DocTes docTes;
		bool isAnagVisible;
		bool isInfoDocumentoVisible = true;
		bool isPromo;
		string infoDocumento;
		bool isSelected;
		Color backgroundColor = Color.Default;
		/// <summary>
		/// Holds the evaded total. It starts as zero and is replaced on every DocTes change, so the
		/// repository query runs at most once per document, and only when TotCol1 asks for it.
		/// </summary>
		Lazy<decimal> readTotEvas = new Lazy<decimal>(emptyInitializer);
		bool visPrzList;
		bool isDocEvadibile;
		bool isHeaderLayout;

		/// <summary>
		/// This flag and the next three properties have private setters that raise no change
		/// notification, so they keep the values the four-argument constructor gives them.
		/// </summary>
		public bool IsDocEvadibile
		{
			get { return isDocEvadibile; }
			private set { isDocEvadibile = value; }
		}

		public bool IsHeaderLayout
		{
			get { return isHeaderLayout; }
			private set { isHeaderLayout = value; }
		}

		public bool IsImpColVisible
		{
			// The amount column shows only in header layout and only for documents that cannot be
			// evaded.
			get { return IsHeaderLayout && !IsDocEvadibile; }
		}

		public bool VisPrzList
		{
			get { return visPrzList; }
			private set { visPrzList = value; }
		}

		public Color BackgroundColor
		{
			// While selected, the stored colour is ignored but kept, so deselecting brings back
			// the row's stripe colour. This is why the IsSelected setter also raises
			// BackgroundColor's change.
			get { return isSelected ? (Color)App.Current.Resources["SelectionBackgroundColor"] : backgroundColor; }
			set { SetAndNotifyIfChanged(ref backgroundColor, value ); }
		}

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				if (SetAndNotifyIfChanged(ref isSelected, value))
				{
					NotifyPropertyChanged(() => BackgroundColor);
				}
			}
		}

		public string InfoDocumento
		{
			get { return infoDocumento; }
			protected set { SetAndNotifyIfChanged(ref infoDocumento, value); }
		}

		public bool IsAnagVisible
		{
			get { return isAnagVisible; }
			set
			{
				if (SetAndNotifyIfChanged(ref isAnagVisible, value))
				{
					// IsAnagDestVisible depends on this flag, so its bindings are told to re-read
					// it.
					NotifyPropertyChanged(() => IsAnagDestVisible);
				}
			}
		}

		public bool IsAnagDestVisible
		{
			// The destination shows only when the customer is visible and the document has a
			// non-empty destination code. A null document hides it.
			get { return isAnagVisible && !String.IsNullOrEmpty(docTes?.CodDest); }
		}

		public bool IsInfoDocumentoVisible
		{
			get
			{
				return isInfoDocumentoVisible;
			}
			set
			{
				SetAndNotifyIfChanged(ref isInfoDocumentoVisible, value);
			}
		}

		public bool IsPromo
		{
			get { return isPromo; }
			set { SetAndNotifyIfChanged(ref isPromo, value); }
		}
		
		public virtual DocTes DocTes
		{
			get { return docTes; }
			protected set
			{
				if (SetAndNotifyIfChanged(ref docTes, value))
				{
					if (docTes != null)
					{
						// With Nr 15 and Serie "A" the caption ends "nr. 15/A". An empty or
						// whitespace Serie drops the slash, giving "nr. 15".
						InfoDocumento = String.Format("{0} nr. {1}{2}", TbDocTipo.GetDocTipoShortDes(docTes.DocTipo), docTes.Key.Nr, String.IsNullOrEmpty(docTes.Key.Serie) || String.IsNullOrWhiteSpace(docTes.Key.Serie) ? "" : "/" + docTes.Key.Serie);

						// The lambda reads the docTes field when it is first evaluated. Each later
						// change installs a new Lazy, so it cannot serve a stale document.
						readTotEvas = new Lazy<decimal>(() =>
						{
							var docTesRepository = new DocTesRepository(Application.Current.One);

							return docTesRepository.GetTotEvas(docTes.Key);
						});
					}
					else
					{
						InfoDocumento = "";
						readTotEvas = new Lazy<decimal>(emptyInitializer);
					}

					// All four totals are derived from docTes, so bindings are told to re-read
					// them.
					NotifyPropertyChanged(() => TotImp);
					NotifyPropertyChanged(() => TotCol1);
					NotifyPropertyChanged(() => TotCol2);
					NotifyPropertyChanged(() => TotCol3);
				}
			}
		}

		public decimal TotImp
		{
			get
			{
				return docTes?.TotImp ?? 0;
			}
		}

		public decimal TotCol1
		{
			get
			{
				// For an evadibile document whose Evas is "S" (in any case), the evaded column
				// equals TotCol3. Any other Evas, null included, uses the lazy repository total,
				// which is 0 when there is no document. For other documents the column is ImpPag,
				// or 0.
				return IsDocEvadibile
					? String.Compare(docTes?.Evas, "S", true) != 0
						? readTotEvas.Value
						: TotCol3
					: docTes?.ImpPag ?? 0;
			}
		}

		public decimal TotCol2
		{
			// With TotCol3 100 and TotCol1 40, the remainder column is 60.
			get { return TotCol3 - TotCol1; }
		}

		public decimal TotCol3
		{
			get
			{
				// For an evadibile document with price-list view, the total is TotImp when the
				// document is evaded and TotMarOp when it is not. Without price-list view it is
				// TotImp. For other documents it is Totale minus TotOmag, for example 120 - 20 =
				// 100.
				return IsDocEvadibile ?
					visPrzList ? ((docTes?.IsEvas ?? false) ? docTes?.TotImp : docTes?.TotMarOp) ?? 0
						: docTes?.TotImp ?? 0
					: ((docTes?.Totale ?? 0) - (docTes?.TotOmag ?? 0));
			}
		}

		public ICommand DeleteDocumentCommand { get; set; }

		public bool IsPromoHeader
		{
			get;
			protected set;
		}

		public DocumentBrowserDocItemViewModel()
		{
		}
		
		public DocumentBrowserDocItemViewModel(DocTes docTes, bool visPrzList, bool isEvadibile, bool isHeaderLayout)
			: this()
		{
			this.DocTes = docTes;
			this.VisPrzList = visPrzList;
			this.IsDocEvadibile = isEvadibile;
			this.IsHeaderLayout = isHeaderLayout;
		}

		static readonly Func<decimal> emptyInitializer = () => decimal.Zero;
	}
}
